/*
 * A script command that writes literal text, or the value of a variable expression, to the script
 * output window. CreateCommand builds a command from an XML element's attributes and content. Run
 * formats the text, adds leading tabs and trailing line breaks, reports it through LogAndReport,
 * and can pause the script with a message box. The option properties are stored in the base
 * class's Attributes collection under the attribute-name constants, so XML attribute names and
 * stored keys are the same strings.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Windows;
using ObvaVo.Properties;

namespace ObvaVo.Scripts
{
    public class OutputTextCommand : ScriptCommand
    {
        public const string CommandName = "OutputText";
        
        public const string AttributeEnterCount = "enterCount";
        public const string AttributeTabCount = "tabCount";
        public const string AttributeShowVariableName = "showVarName";
        public const string AttributePause = "pause";
        public const string AttributeFormat = "format";

        /// <summary>
        /// Markup for an element with one line break and no content; running it outputs only a
        /// newline, that is, an empty line.
        /// </summary>
        public const string EnterTag = "<" + CommandName + " " + AttributeEnterCount + "=\"1\"" + "/>";

        /// <summary>
        /// The constructor replaces this initial value with the ScriptOutputDelay setting; Run
        /// sleeps for it after each output.
        /// </summary>
        private int OutputDelay = 25; //ms

        #region Properties
        /// <summary>
        /// The getters cast the stored object back; the constructor stores an int, bool or string
        /// under each key, matching these casts.
        /// </summary>
        public int EnterCount
        {
            get { return (int)Attributes[AttributeEnterCount]; }
            set { Attributes[AttributeEnterCount] = value; }
        }

        public int TabCount
        {
            get { return (int)Attributes[AttributeTabCount]; }
            set { Attributes[AttributeTabCount] = value; }
        }

        public bool ShowVariableName
        {
            get { return (bool)Attributes[AttributeShowVariableName]; }
            set { Attributes[AttributeShowVariableName] = value; }
        }

        public bool Pause
        {
            get { return (bool)Attributes[AttributePause]; }
            set { Attributes[AttributePause] = value; }
        }

        public string Format
        {
            get { return (string)Attributes[AttributeFormat]; }
            set { Attributes[AttributeFormat] = value; }
        }

        public string Text { get; set; }

        #endregion
        
        public OutputTextCommand(int line, Script script)
            : base(script, CommandName, line, "Output Text in script output window")
        {
            Attributes[AttributeEnterCount] = 1;
            Attributes[AttributeTabCount] = 0;
            Attributes[AttributeShowVariableName] = false;
            Attributes[AttributePause] = false;
            Attributes[AttributeFormat] = "";
            Text = "";
            OutputDelay = Settings.Default.ScriptOutputDelay;
        }

        #region Static 
        public static OutputTextCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            // GetAttribute returns an empty string for an absent attribute; GetAttributeValue's
            // result is cast to the type passed in, and the last argument equals the constructor's
            // default. Format is taken raw.
            int enterCount = (int)script.GetAttributeValue(line, CommandName, AttributeEnterCount, nav.GetAttribute(AttributeEnterCount, ""), "", typeof(int), 1);
            int tabCount = (int)script.GetAttributeValue(line, CommandName, AttributeTabCount, nav.GetAttribute(AttributeTabCount, ""), "", typeof(int), 0);
            bool showVarName = (bool)script.GetAttributeValue(line, CommandName, AttributeShowVariableName, nav.GetAttribute(AttributeShowVariableName, ""), "", typeof(bool), false);
            bool pause = (bool)script.GetAttributeValue(line, CommandName, AttributePause, nav.GetAttribute(AttributePause, ""), "", typeof(bool), false);
            string format = nav.GetAttribute(AttributeFormat, "");
            string value = nav.Value;
			
            // The initializer assigns in order, so ValueString = nav.InnerXml overwrites Text =
            // value through its setter; Text ends up as the inner markup, where a < in the content
            // stays written as &lt;.
            return new OutputTextCommand(line, script) 
            { 
                EnterCount = enterCount, 
                TabCount = tabCount, 
                ShowVariableName = showVarName,
                Text = value, 
                ValueString = nav.InnerXml,
                Pause = pause,
                Format = format
            };
        }

        /// <summary>
        /// Default markup for a new element, with attribute values equal to the constructor's
        /// defaults plus a trailing line break.
        /// </summary>
        public static string XmlElementTemplate =
            @"<" + CommandName + " " + AttributeEnterCount + "=\"1\" " + AttributeTabCount + "=\"0\" " + AttributeShowVariableName +"=\"false\" "+ AttributePause +"=\"false\" "+AttributeFormat+"=\"\"></" + CommandName + ">" + Environment.NewLine;
        #endregion
        
        public override void Run(BackgroundWorker worker)
        {
            BreakPending = false;
            _log.Clear();
            Success = false; // default
            string outputText = "";
            // Only text containing $ is evaluated; any other text is output verbatim, even when a
            // format is set.
            if (Text.Contains("$"))
            {
                var v = Script.EvaluateVariableExpression(Line, CommandName, Text, "");
                // With a format, the value's type decides the output: an h anywhere in the format,
                // in either case, gives zero-padded upper-case hex sized to the type, otherwise
                // decimal. An Int32 of 255 becomes "000000FF" with "h" and "255" with "d"; a type
                // other than the five checked leaves the text empty.
                if (Format != null && Format.Count() > 0)
                {
                    bool hex = Format.Contains("h", StringComparison.InvariantCultureIgnoreCase);
                    if (v is Int64)
                    {
                        var val = (Int64)v;
                        outputText = val.ToString(hex ? "X16" : "");
                    }
                    if (v is Int32)
                    {
                        var val = (Int32)v;
                        outputText = val.ToString(hex ? "X8" : "");
                    }
                    else if (v is Int16)
                    {
                        var val = (Int16)v;
                        outputText = val.ToString(hex ? "X4" : "");
                    }
                    else if (v is Byte)
                    {
                        var val = (Byte)v;
                        outputText = val.ToString(hex ? "X2" : "");
                    }
                    else if (v is string)
                        outputText = (string)v;
                    // The expression text becomes a label, e.g. "$x= 0x000000FF" for the hex case
                    // above.
                    if (ShowVariableName)
                        outputText = Text + "= " + (hex ? "0x" : "") + outputText;
                }
                else if( ShowVariableName)
                    outputText = Text + "= " + v.ToString();
                else
                    outputText = v.ToString();
            }
            else
            {
                outputText = Text;
            }

            // Applied after formatting: TabCount 2 and EnterCount 1 turn "abc" into two tabs, abc
            // and one Environment.NewLine; zero or negative counts add nothing.
            for (int tabCount = 0; tabCount < TabCount; tabCount++)
                outputText = outputText.Insert(0, "\t");
            for (int enterCount = 0; enterCount < EnterCount; enterCount++)
                outputText += Environment.NewLine;

            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Output, null, outputText);
            if (Pause)
            {
                // Suspend is set before the message box, which blocks this thread until the user
                // closes it.
                Suspend = true;
                System.Windows.MessageBox.Show("Press Enter to continue", "Pause script");
            }
            Thread.Sleep(OutputDelay); // workaround to make sure the text added to the ExeuctionLog is shown correctly. For some cases it is not showned correctly.
            Success = true;
        }


        #region Properties
        /// <summary>
        /// ValueString is an alias for Text, so setting either changes what Run outputs.
        /// </summary>
        public override string ValueString
        {
            get { return Text; }
            set { Text = value; }
        }

        #endregion

    }
}
