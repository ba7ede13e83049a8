/*
 * Runs one script "Set" step, which assigns a value to a named script variable or, when that
 * variable already holds a ScriptArray, edits the array in place. CreateCommand builds the step
 * from an XML element by reading the var and arrayCmd attributes and the element text. Run
 * evaluates that text through the owning Script, applies it, logs the outcome and sets Success.
 * ValueEval keeps the last evaluated value, so ToString shows what the most recent Run assigned.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
    public class ScriptSetVariableCommand : ScriptCommand
    {
        public const string CommandName = "Set";
        public const string AttributeVarName = "var";

        /*
        Actions:
        "Replace" the list
        "Add" a new item to the list
        "Insert" a new item at the list’s front
        "RemoveItemAt" remove an item at the specified index, valid type is only int
        "Clear" the entire list
        */
        public string VariableName { get { return (string)Attributes[AttributeVarName]; } set { Attributes[AttributeVarName] = value; } }

        public const string AttributeArrayCmd = "arrayCmd";
        public string ArrayCmd { get { return (string)Attributes[AttributeArrayCmd]; } set { Attributes[AttributeArrayCmd] = value; } }
        
        /// <summary>
        /// Null until Run evaluates ValueString, and reset to null at the start of every Run.
        /// </summary>
        public object ValueEval { get; set; } //Value after convertion from string


        public const string XmlTemplate = "<Set var=\"$\"></Set>";

        /// <summary>
        /// The element's text becomes ValueString, and a missing or empty arrayCmd attribute
        /// becomes "Replace".
        /// </summary>
        public static ScriptSetVariableCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            string varName = nav.GetAttribute(ScriptSetVariableCommand.AttributeVarName, "");
            // GetAttribute returns an empty string, not null, when the attribute is absent, so
            // this test covers both a missing and an empty var attribute.
            if (varName == string.Empty)
                throw new ScriptException("Set function has no specified 'name=' attribute");
            // Passes the name to the script with a null value while the script is being read,
            // before any Run takes place.
            script.AddVariable(varName, null);
            string arrayCmd = nav.GetAttribute(ScriptSetVariableCommand.AttributeArrayCmd, "");
            if (arrayCmd == string.Empty)
                arrayCmd = "Replace";
            // For an element node, XPathNavigator.Value is the concatenated text of all its
            // descendants.
            string valueString = nav.Value;
            ScriptSetVariableCommand result = new ScriptSetVariableCommand(line, script)
            {
                VariableName = varName,
                ArrayCmd = arrayCmd,
                ValueString = valueString,
            };
            return result;
        }

        protected ScriptSetVariableCommand(int line, Script script)
            : base(script, ScriptSetVariableCommand.CommandName, line, "Set variable value Command")
        {
            // CreateCommand overwrites this, so an empty string is only seen on instances built
            // another way.
            ValueString = "";
        }

        public override void Run(BackgroundWorker worker)
        {
            //Clear previous log
            _log.Clear();

            //Reset the variable values
            ValueEval = null;
            // Run resets these values first so a repeated run never reports the previous result,
            // and Success stays false if evaluation or an array action throws.
            BreakPending = false;
            Success = false;

            //Fetch before state - both types
            object varBefore = Script.GetVariable(VariableName);

            //evaluate the new set value
            ValueEval = Script.EvaluateVariableExpression(this.Line, ScriptSetVariableCommand.CommandName, ValueString, "");
            // The array actions depend on what the variable holds before this step, so for a
            // non-array variable arrayCmd is ignored and the value is simply assigned.
            if (!(varBefore is ScriptArray))
            {
                //Assign the result value - normal method
                Script.SetVariable(VariableName, ValueEval, null);
            }
            else
            {
                //Arrays load
                ScriptArray arr = (ScriptArray)varBefore;
                switch (ArrayCmd)
                {
                    // Any arrayCmd text not listed below falls through to Replace, which assigns
                    // the whole value as for a plain variable.
                    default:
                    case "Replace":
                        Script.SetVariable(VariableName, ValueEval, null);
                        break;
                    case "Clear":
                        arr.ArrayElements.Clear();
                        break;
                    case "Add":
                        // Array elements are stored as strings, so an evaluated number 5 is added
                        // as "5".
                        arr.ArrayElements.Add(ValueEval.ToString());
                        break;
                    case "Insert":
                        arr.ArrayElements.Insert(0, ValueEval.ToString());
                        break;
                    // With three elements, index 2 removes the last one, while index 3, or a value
                    // that is not an int, throws.
                    case "RemoveItemAt":
                        //Eval string is the index, index must exist
                        if (ValueEval is int && arr.ArrayElements.Count() > (int)ValueEval)
                        {
                            arr.ArrayElements.RemoveAt((int)ValueEval);
                        }
                        else
                        {
                            throw new ScriptException("Can only remove at an existing index");
                        }
                        break;
                }
            }

            //Report status
            if (ValueEval is ScriptArray)
            {
                // An array result is written through ToStringOutput(false) instead of its default
                // ToString.
                this.LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "{0} = {1}", VariableName, (ValueEval as ScriptArray).ToStringOutput(false));
            }
            else
            {
                this.LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "{0} = {1}", VariableName, ValueEval.ToString());
            }

            //Report success
            Success = worker.CancellationPending ? false : true;
        }

        public override string ValueString { get; set; }

        /// <summary>
        /// Carriage returns and line feeds are shown as markers so the text stays on one line, for
        /// example "a\r\nb" becomes "a&lt;r&gt;&lt;n&gt;b".
        /// </summary>
        public override string ToString()
        {
            if (ValueEval == null)
                return string.Format("{0} = null", VariableName);
            string s = ValueEval.ToString();
            s = s.Replace("\r", "<r>");
            s = s.Replace("\n", "<n>");
            return string.Format("{0} = {1}", VariableName, s);
        }


    }
}
