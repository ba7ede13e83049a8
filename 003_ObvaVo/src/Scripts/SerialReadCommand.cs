/*
 * Implements the script SerialRead element. CreateCommand keeps the raw port, end-token and
 * wait-time attribute texts, plus the element's text as ValueString. Run resolves these against
 * the script on every execution and opens the port if needed. It then polls ReadExisting until the
 * end token or "ER>" appears in the accumulated data, or until the wait time runs out. Finally it
 * logs the data and, when ValueString names a variable, stores the data there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.ComponentModel;
using System.Threading;
using System.IO.Ports;

namespace ObvaVo.Scripts
{
	public class SerialReadCommand : ScriptCommand
	{
		//Related xml element name
		public const string CommandName = "SerialRead";
		public const string AttributePort				= "port";
		public const string AttributeInputEndToken		= "inputEndToken";
		public const string AttributeWaitTime			= "waitTime";
		public const string AttributeFormatIn			= "formatIn";

		public ICommPort Port
		{
			get{ return (ICommPort)this.Attributes[SerialReadCommand.AttributePort];}
			set{ this.Attributes[SerialReadCommand.AttributePort] = value; }
		}
		public string InputEndToken
		{
			get{ return (string)this.Attributes[SerialReadCommand.AttributeInputEndToken];}
			set{ this.Attributes[SerialReadCommand.AttributeInputEndToken] = value; }
		}
		public int WaitTime
		{
			get{ return (int)this.Attributes[SerialReadCommand.AttributeWaitTime];}
			set{ this.Attributes[SerialReadCommand.AttributeWaitTime] = value; }
		}

		public string FormatIn
		{
			get{ return (string)this.Attributes[SerialReadCommand.AttributeFormatIn];}
			set{ this.Attributes[SerialReadCommand.AttributeFormatIn] = value; }
		}
		//Used to buffer output, result and end token in string form. 
		//Output and input end token can be variables or explicit values to read/write.
		//Wait time can also be a variable or and explict value. Duplicate values of what is defined in the Comport object.
		public string OutputString { get; set; }
		public string InputString { get; protected set; }
		public string InputStringFormatted { get; set; }

		public string PortVariable { get; set; }
		public string OutputEndTokenVar { get; set; }
		public string InputEndTokenVar { get; set; }
		public string WaitTimeVar { get; set; }

		static public SerialReadCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
		{
			//Parse Attributes
			string portVar = nav.GetAttribute(SerialReadCommand.AttributePort, "");

            var dummyPort = ((ICommPort)(script.GetAttributeValue(line, CommandName, AttributePort, nav.GetAttribute(AttributePort, ""), "", typeof(ICommPort), null)));

			string inputEndTokenVal = nav.GetAttribute(SerialReadCommand.AttributeInputEndToken, "");
			string waitTimeVal = nav.GetAttribute(SerialReadCommand.AttributeWaitTime, "");

			//Get format attributes
			string formatInVal = (string)script.GetAttributeValue(line, SerialReadCommand.CommandName, SerialReadCommand.AttributeFormatIn, nav.GetAttribute(SerialReadCommand.AttributeFormatIn, ""), "", typeof(string), "s");

			string value = nav.Value;
            if (value.Contains("$"))
            {
                Object dummy = script.EvaluateVariableExpression(line, CommandName, value);
            }

            // Port, InputEndToken and WaitTime are placeholders here, because Run replaces them
            // from PortVariable, InputEndTokenVar and WaitTimeVar. ValueString is the element's
            // text and later names the target variable.
            SerialReadCommand command = new SerialReadCommand(line, script) {Port = null, PortVariable = portVar, InputEndToken = "", InputEndTokenVar = inputEndTokenVal, WaitTime = 5000, WaitTimeVar = waitTimeVal, FormatIn=formatInVal, ValueString=value};

			return(command);
		}

		public SerialReadCommand(int line, Script script) : base(script, CommandName, line, "Script Serial Port READ command")
		{
			// The attribute-backed properties read and write this dictionary. The constructor runs
			// before CreateCommand's object initializer sets them, so the dictionary must exist
			// first.
			this.Attributes = new Dictionary<string, object>();
		}
								
		public override void Run(BackgroundWorker worker)
		{
			this.BreakPending = false;
			this._log.Clear();
			this.Success = false;
			this.TimeOut = false;

			this.InputString = "";
			// ValueString is stored under the script variable VLCP before any reading starts.
			Script.SetVariable("VLCP", this.ValueString, "", null);

			//Get the valid port from the settings or the script default
			this.Port = (ICommPort)this.Script.GetAttributeValue(this.Line, SerialReadCommand.CommandName, SerialReadCommand.AttributePort, this.PortVariable, "", typeof(ICommPort), null);
			if(this.Port == null)
			{
				throw new ScriptException(string.Format("Invalid Port {0}", this.PortVariable));
			}

			//Set the input and output endtokens to something to prevent errors on other attribute getting functions.
			if(this.Port.OutputEndToken == null)
				this.Port.OutputEndToken = "";
			if(this.Port.InputEndToken == null)
				this.Port.InputEndToken = "";
            // Both values are resolved from the stored attribute text on every run. The port's own
            // end token and wait time are passed as the last argument.
            InputEndToken = (string)this.Script.GetAttributeValue(this.Line, SerialReadCommand.CommandName, SerialReadCommand.AttributeInputEndToken, this.InputEndTokenVar, "", typeof(string), this.Port.InputEndToken);
            WaitTime = (int)this.Script.GetAttributeValue(this.Line, SerialReadCommand.CommandName, SerialReadCommand.AttributeWaitTime, this.WaitTimeVar, "d#", typeof(int), this.Port.WaitTime);

			//Open port
			try
			{
				// An already open port is reused. A failure while opening is wrapped, together
				// with the port's text, in a CommandException.
				if(!this.Port.IsOpen)
					this.Port.Open();
			}
			catch(Exception ex)
			{
				throw new CommandException(string.Format("Com port error: {0}", this.Port.ToString()), ex);
			}


			//Start reading
			LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Listening for {0} millisecond(s) or until end token.", this.WaitTime);
			
			string currentResult = "";
			bool inputEndTokenFound = false;

			// The deadline counts wall-clock time from the start of listening, not from the last
			// data received.
			DateTime timeStarted = DateTime.Now;

			while(!inputEndTokenFound && (!this.TimeOut))
			{
				TimeSpan period = DateTime.Now - timeStarted;

				if(period.TotalMilliseconds > this.WaitTime)
				{
					this.TimeOut = true;
					// With no end token the loop can only end by time, so a full wait is the
					// normal outcome and is logged as done.
					if(this.InputEndToken == "")
					{
						LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Done.");
					}
					else
					{
						LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Time out");
					}
				}
				else
				{
					string read = this.Port.ReadExisting();

                    if (read.Count() == 0)
					{
						// The port is polled every 20 ms while nothing arrives, and the
						// elapsed-time check at the top of the loop still ends the loop.
						Thread.Sleep(20);
						continue;
					}

					// Format "h" only changes the echoed output, which shows space-separated
					// bytes. currentResult always keeps the raw text, and the echo happens only
					// when ValueString is empty.
					if(FormatIn == "h")
					{
						byte[] bytes = null;
                        ConversionHelper.StringAsciiToBytesArray(read, ref bytes);

                        if (this.ValueString.Count() == 0)
                        {
                            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Output, null, ConversionHelper.BytesArrayToString(bytes, 0, 0, " "));
                        }
					}
					else
					{
                        if (this.ValueString.Count() == 0)
                        {
                            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Output, null, read);
                        }
					}

					currentResult += read;

					if(this.InputEndToken != "")
					{
						// Searching the whole accumulated string also finds a token split across
						// reads. For example, with token "OK", reads "O" and then "K" end the loop
						// after the second read. "ER>" also stops the loop, but only when an end
						// token is set.
						if(currentResult.Contains(this.InputEndToken) || currentResult.Contains("ER>"))
							inputEndTokenFound = true;
					}
				}
			}

			this.InputString = currentResult;
			// Line breaks are made visible as <n> and <r> for the log and for ToString, while
			// InputString keeps the raw data.
			this.InputStringFormatted = currentResult.Replace("\n", "<n>");
			this.InputStringFormatted = this.InputStringFormatted.Replace("\r", "<r>");
			LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Data read: '{0}' ",  this.InputStringFormatted);

            // If ValueString has no "$", the data stays only in InputString.
            if(this.ValueString.Contains("$")) //if this is a variable
            {
                if(this.ValueString.Contains("[")) //if this is an array variable
                {
                    // For example, "$buf[$i]" splits into "$buf" and "$i". The index expression
                    // must evaluate to a boxed int, or the cast throws.
                    string[] split = this.ValueString.Split(new string[] {"[", "]"}, StringSplitOptions.RemoveEmptyEntries);
                    string name = split[0];
                    string indexExpression = split[1];
                    int index = (int)this.Script.EvaluateVariableExpression(this.Line, SerialReadCommand.CommandName, indexExpression);
                    this.Script.SetVariableArrayItem(name, index, this.InputString);
                }
                else
                {
                    this.Script.SetVariable(this.ValueString, this.InputString, new[] { this.InputEndToken });
                }
            }

			this.Success = true;
		}

        public override string ValueString
        {
            get;
            set;
        }
         
		/// <summary>
		/// Summarises the last read for display, and shows "(empty)" before any run or after a read
		/// that got nothing.
		/// </summary>
		public override string ToString()
		{
			string txt = "";
			if(this.InputStringFormatted != null && this.InputStringFormatted.Count() > 0)
			{
				txt += string.Format("Read: {0}", this.InputStringFormatted);
			}
			else
			{
				txt += "Read: (empty)";
			}
			return(txt);
		}

		#region Standard Strings
		static public string XmlTag = "<SerialRead port=\"$port\"/>" +
										Environment.NewLine;
		#endregion
	}
}
