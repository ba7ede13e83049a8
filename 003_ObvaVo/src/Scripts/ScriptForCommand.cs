/*
 * Builds and runs a counted loop from a For script element. CreateCommand reads indexName, from,
 * to and inc through Script.GetAttributeValue and stores them in the base Attributes table, and
 * the typed properties cast them back out. Run walks the index from From up to but not including
 * To, publishes it to the script as a variable, and runs the nested Commands on each pass. It
 * stops early on cancellation or when BreakPending is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
    public class ScriptForCommand : ScriptCommand
    {
        #region Construction & Destruction

        public static ScriptForCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            string forIndexName = (string)nav.GetAttribute(AttributeIndexName, "");
            // Defaults come from the last argument: from falls back to 0 and inc to 1, while to
            // passes null and so has no default here.
            int forFrom = (int) script.GetAttributeValue(line, CommandName, AttributeFrom, nav.GetAttribute(AttributeFrom, ""), "d#", typeof(int), 0);
            int forTo = (int) script.GetAttributeValue(line, CommandName, AttributeTo, nav.GetAttribute(AttributeTo, ""), "d#", typeof(int), null);
            int forInc = (int) script.GetAttributeValue(line, CommandName, AttributeInc, nav.GetAttribute(AttributeInc, ""), "d#", typeof(int), 1);
            ScriptForCommand retVal = new ScriptForCommand(line, script)
            {
                IndexName = forIndexName,
                From = forFrom,
                To = forTo,
                Inc = forInc,
            };
            return retVal;
        }

        protected ScriptForCommand(int line, Script script)
            : base(script, CommandName, line, "For xml element")
        {
            // Starts empty, and nothing in this class adds to it; Run hands the whole list to
            // RunCommands on every pass.
            Commands = new List<ScriptCommand>();
        }
        #endregion //Construction & Destruction

        #region Public Const, Statics & Helpers
        public const string CommandName = "For";
        public const string AttributeIndexName = "indexName";
        public const string AttributeFrom = "from";
        public const string AttributeTo = "to";
        public const string AttributeInc = "inc";
        public const string EnterTag = @"<For from=""1""to=""2""inc=""3"" />";
        public static string XmlElementTemplate = @"<For indexName=""$index"" from=""0"" to=""10"" inc=""1"">" + Environment.NewLine + Environment.NewLine + @"</For>" + Environment.NewLine;
        #endregion //Public Const, Statics & Helpers

        #region Public Properties

        /// <summary>
        /// Each value is kept in Attributes under its XML attribute name, so the getters cast
        /// directly and rely on the setters having stored the matching type.
        /// </summary>
        public string IndexName
        {
            get { return (string)Attributes[AttributeIndexName]; }
            set { Attributes[AttributeIndexName] = value; }
        }

        public int From
        {
            get { return (int)Attributes[AttributeFrom]; }
            set { Attributes[AttributeFrom] = value; }
        }

        public int To
        {
            get { return (int)Attributes[AttributeTo]; }
            set { Attributes[AttributeTo] = value; }
        }

        public int Inc
        {
            get { return (int)Attributes[AttributeInc]; }
            set { Attributes[AttributeInc] = value; }
        }
        public List<ScriptCommand> Commands { get; set; }
        #endregion //Public Properties

        #region ScriptCommand Methods
        public override void Run(BackgroundWorker worker)
        {
            // Cleared first so that a break left over from an earlier run cannot cut this loop
            // short after its first pass.
            BreakPending = false;
            _log.Clear();
            Success = false;
            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "For statement from {0} (0x{1}) to {2} (0x{3}) with increment {4}", new object[] { From, From.ToString("X"), To, To.ToString("X"), Inc });
            int forIndex;
            // The range is half-open: from 0 to 10 with inc 3 runs with 0, 3, 6 and 9. When From
            // is not below To, the body never runs. An inc of 0 repeats the same index until a
            // cancel or break ends the loop.
            for (forIndex = From; forIndex < To; forIndex += Inc)
            {
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "{0} = {1} (0x{2})", new object[] { IndexName, forIndex, forIndex.ToString("X") });
                // Checked after the index is logged but before the variable is set, so a cancelled
                // pass leaves the variable at the previous index.
                if (worker.CancellationPending)
                {
                    LogAndReport(worker, EScriptStatus.Cancelling, EMessageOutput.Log, null, "Cancelling (exitting For statement)");
                    break;
                }
                // After a normal finish the variable holds the last index that ran (9 in the
                // example above), not To.
                Script.SetVariable(IndexName, forIndex, null);
                RunCommands(Commands, worker);
                if (BreakPending)
                {
                    LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Leaving For statement");
                    break;
                }
            }
            // A break still counts as success; only a pending cancellation makes Success false.
            Success = !worker.CancellationPending;
        }
        #endregion //ScriptCommand Methods
    }
}
