/*
 * Defines the script's Break element, which takes no attributes. When run, it only clears its own
 * log, reports an in-progress "Function Break" message and marks itself successful. It sets no
 * loop state of its own; the For and ForEach commands stop iterating when BreakPending is set
 * after their body runs.
 */
using System.ComponentModel;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
    public class ScriptBreakCommand : ScriptCommand
    {
        #region Construction & Destruction
        /// <summary>
        /// The navigator is not read because the element carries no attributes, and line is passed
        /// on unchanged.
        /// </summary>
        public static ScriptBreakCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            ScriptBreakCommand retVal = new ScriptBreakCommand(line, script);
            return retVal;
        }

        public ScriptBreakCommand(int line, Script script)
            : base(script, CommandName, line, "Break If <condition> xml element")
        {
        }
        #endregion //Construction & Destruction

        #region Public Const, Statics & Helpers
        public const string CommandName = "Break";
        public static string XmlElementTemplate = @"<Break/>" + System.Environment.NewLine;
        #endregion //Public Const, Statics & Helpers

        #region ScriptCommand Methods
        public override void Run(BackgroundWorker worker)
        {
            _log.Clear();
            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Function Break");
            Success = true;
        }
        public override string ToString()
        {
            return CommandName;
        }
        #endregion //ScriptCommand Methods
    }
}
