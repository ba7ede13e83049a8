/*
 * Models one function element of a script and runs the commands it holds. CreateCommand builds an
 * instance from an XPath node: a missing or empty name attribute becomes "main", and the node's
 * inner XML is kept as ValueString. The Commands list starts empty and is filled elsewhere. Run
 * resets the shared log and result flags, runs the list through RunCommands, and then reports
 * completion under the function's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
    public class ScriptFunction : ScriptCommand
    {
        public const string CommandName = "Function";

        public const string AttributeName = "name";

        public static readonly string NewScriptBaseCode =
            Script.BeginScript + Environment.NewLine +
            Script.EndScript;

        public static string XmlElementTemplate =
            "<Function name=\"(enter function name here)\">" + Environment.NewLine +
            "</Function>" + Environment.NewLine;

        public string VariableName
        {
            get
            {
                return (string)Attributes[AttributeName];
            }

            set
            {
                Attributes[AttributeName] = value;
            }
        }

        public List<ScriptCommand> Commands
        {
            get;
            set;
        }

        public static ScriptFunction CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            var name = nav.GetAttribute(AttributeName, "");
            // XPathNavigator.GetAttribute returns an empty string when the attribute is absent, so
            // this covers both a missing name and an empty one.
            if (name == string.Empty)
            {
                name = "main";
            }

            // Only Name and the raw inner XML are set here, so Commands is still empty when this
            // method returns.
            var fct = new ScriptFunction(line, script) { Name = name, ValueString = nav.InnerXml };

            // Done.
            return fct;
        }

        public ScriptFunction(int line, Script script)
            : base(script, CommandName, line, description: "Script definition")
        {
            Commands = new List<ScriptCommand>();
        }

        public override void Run(BackgroundWorker worker)
        {
            // Clearing the break flag, the log and Success first means a second run does not carry
            // over the outcome of the first.
            BreakPending = false;
            _log.Clear();
            Success = false;

            RunCommands(Commands, worker);

            // Success depends only on whether cancellation was requested. A run cut short by the
            // worker is reported as unsuccessful, even though completion is still logged.
            Success = !worker.CancellationPending;
            LogAndReport(worker, EScriptStatus.FunctionCompleted, EMessageOutput.Log, null, Name);
        }
    }
}
