/*
 * Runs a named script function when a script reaches a Call element. CreateCommand reads the
 * function name from the element's name attribute and keeps the element's inner XML as the value
 * string. The constructor takes the function table from the owning script, and Run looks the name
 * up in that table only when the command executes. A name that is not in the table therefore fails
 * at run time, not when the script is parsed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
	public class ScriptCallCommand : ScriptCommand
	{
		public const string CommandName = "Call";
		public const string AttributeName = "name";

		public static readonly string NewScriptBaseCode =
			Script.BeginScript +
				Environment.NewLine +
			Script.EndScript;

		public static string XmlElementTemplate =
			"<Call name=\"(enter function name here)\"/>" + Environment.NewLine;

		public string FunctionName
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

		/// <summary>
		/// Script functions
		/// </summary>
		public Dictionary<string, ScriptFunction> Functions { get; set; }

		public static ScriptCallCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
		{
			string functionName = nav.GetAttribute(AttributeName, "");
			// GetAttribute returns an empty string when the attribute is absent, so a missing name
			// and an empty name both throw here.
			if (functionName == string.Empty)
			{
				throw new ScriptException(string.Format("Call: no function 'name=' specified"));
			}
			ScriptCallCommand c = new ScriptCallCommand(line, script)
				{
					FunctionName = functionName,
					ValueString = nav.InnerXml
				};
			return c;
		}

		public ScriptCallCommand(int line, Script script)
			:base(script, CommandName, line, "Script call function command")
		{
			Functions = script.Functions;
		}

		public override void Run(BackgroundWorker worker)
		{
			// Success is set to false before the lookup, so a thrown exception leaves the command
			// marked as failed.
			BreakPending = false;
			_log.Clear();

			Success = false;

			if (Functions.ContainsKey(FunctionName))
			{
				LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "*** {0} ***", FunctionName);
				Functions[FunctionName].Run(worker);
			}
			else
			{
				throw new ScriptException(string.Format("Function {0} not found", FunctionName));
			}

			// Success only records whether cancellation was requested while the function ran.
			// Exceptions from the function propagate instead of being recorded here.
			Success = !worker.CancellationPending;
		}

		public override string ToString()
		{
			return "Call: " + FunctionName;
		}
	}
}
