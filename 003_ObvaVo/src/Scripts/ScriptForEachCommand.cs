/*
 * Builds and runs a loop over a script array from a ForEach element. CreateCommand resolves the
 * var attribute to a ScriptArray when the element is created, keeps that array's ArrayElements
 * list, and registers the item and index variable names on the script with empty values. Run
 * assigns each element and its zero-based position to those variables and runs the nested
 * Commands. It stops on cancellation or when BreakPending is set after a pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;
using System.Linq;

namespace ObvaVo.Scripts
{
    public class ScriptForEachCommand : ScriptCommand
    {
        #region Construction & Destruction
        public static ScriptForEachCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            // The array is looked up at creation, so VarArray holds the ArrayElements list found
            // at that moment, and Run enumerates that list.
            ScriptArray foreachArray = (ScriptArray)script.GetAttributeValue(line, CommandName, AttributeVar, nav.GetAttribute(AttributeVar, ""), "", typeof(ScriptArray), null);
            string foreachItemName = (string)nav.GetAttribute(AttributeItemName, "");
            script.SetVariable(foreachItemName, "", null);
            string foreachIndexName = (string)nav.GetAttribute(AttributeIndexName, "");
            // A missing or empty indexName falls back to the fixed name "$ForEachCurrentIndex", so
            // ForEach elements without their own indexName all write that same variable.
            if ((foreachIndexName == null) || (foreachIndexName.Length == 0))
            {
                foreachIndexName = "$ForEachCurrentIndex";
            }
            script.SetVariable(foreachIndexName, "", null);
            // Only VarArray is stored in Attributes. The two names go to CurrentItemName and
            // CurrentIndexName, which Run uses, so the ItemName and IndexName properties read
            // attribute slots that CreateCommand never sets.
            ScriptForEachCommand retVal = new ScriptForEachCommand(line, script)
            {
                VarArray = foreachArray.ArrayElements,
                CurrentItemName = foreachItemName,
                CurrentIndexName = foreachIndexName,
            };
            return retVal;
        }

        protected ScriptForEachCommand(int line, Script script)
            : base(script, CommandName, line, "ForEach xml element")
        {
            Commands = new List<ScriptCommand>();
        }
        #endregion //Construction & Destruction

        #region Public Const, Statics & Helpers
        public const string CommandName = "ForEach";
        public const string AttributeVar = "var";
        public const string AttributeItemName = "itemName";
        public const string AttributeIndexName = "indexName";
        public const string EnterTag = "<ForEach var=\"1\"itemName=\"2\"indexName />";
        public static string XmlElementTemplate = @"<ForEach var=""$(enter var array name here)"" itemName=""$item"" >" + Environment.NewLine + Environment.NewLine + @"</ForEach>" + Environment.NewLine;
        #endregion //Public Const, Statics & Helpers

        #region Public Properties
        public List<string> VarArray
        {
            get { return (List<string>)Attributes[AttributeVar]; }
            set { Attributes[AttributeVar] = value; }
        }

        public string ItemName
        {
            get { return (string)Attributes[AttributeItemName]; }
            set { Attributes[AttributeItemName] = value; }
        }

        public string IndexName
        {
            get { return (string)Attributes[AttributeIndexName]; }
            set { Attributes[AttributeIndexName] = value; }
        }


        public List<ScriptCommand> Commands { get; set; }

        public string CurrentItemName { get; set; }
        public string CurrentIndexName { get; set; }
        #endregion //Public Properties

        #region ScriptCommand Methods
        public override void Run(BackgroundWorker worker)
        {
            // Reset first so that a break from a previous run does not end this loop after its
            // first pass.
            BreakPending = false;
            _log.Clear();
            Success = false;
            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Foreach statement from array {0}", new object[] { AttributeVar });
            int forEachIndex = 0;
            // Example: elements "a", "b", "c" run the body with item a and index 0, then b and 1,
            // then c and 2.
            foreach (var forEachItem in this.VarArray)
            {
                // Checked before the variables are set, so a cancelled pass leaves them holding
                // the previous element's values.
                if (worker.CancellationPending)
                {
                    LogAndReport(worker, EScriptStatus.Cancelling, EMessageOutput.Log, null, "Cancelling...");
                    break;
                }
                Script.SetVariable(CurrentItemName, forEachItem, null);
                Script.SetVariable(CurrentIndexName, forEachIndex, null);
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Executing Foreach command with item: '{0}'", new object[] { forEachItem });
                RunCommands(Commands, worker);
                if (BreakPending)
                {
                    LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Leaving Foreach loop");
                    break;
                }
                // Advanced only after a pass that did not break, which keeps the index equal to
                // the position of the item just run.
                ++forEachIndex;
            }
            // As in For, a break still counts as success; only a pending cancellation sets Success
            // to false.
            Success = !worker.CancellationPending;
        }
        #endregion //ScriptCommand Methods
    }
}
