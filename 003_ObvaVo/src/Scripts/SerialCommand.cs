/*
 * Implements a script command that writes text to a port and collects the reply. CreateCommand
 * reads the XML element once and keeps the port, the end tokens and the wait time as raw attribute
 * text. Run resolves these against the script's variables on every execution, writes the payload
 * plus the output end token, and then polls the port. Polling stops when the input end token
 * appears in the accumulated reply or when the wait time runs out. The reply is stored in
 * InputString and, when resultVar names a variable or array item, copied into the script. Display
 * copies with visible line breaks feed the log and ToString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
   public class SerialCommand : ScriptCommand
    {
        #region Xml definition

        //<SendSerialCommand port="$port" formatOut="s" formatIn="s" resultVar="">enter data to send here</SendSerialCommand> 

        public const string CommandName = "SendSerialCommand";

        public const string AttributePort = "port"; // can be both string or variable ({$}) string
        public const string AttributeOutputEndToken = "outputEndToken";
        public const string AttributeInputEndToken = "inputEndToken";
        public const string AttributeWaitTime = "waitTime"; //can be both int or variable ({$}) int

        public const string AttributeFormatOut = "formatOut"; //evaluates while i write to port
        public const string AttributeFormatIn = "formatIn"; //while reading from port / can be string or variable {$}
        public const string AttributeResultVar = "resultVar";

        #endregion

        #region Properties

        /// <summary>
        /// Typed attribute values live in the Attributes dictionary under their XML attribute
        /// names, so each getter casts and would throw if its key had never been set.
        /// CreateCommand's initializer sets all seven keys.
        /// </summary>
        public ICommPort Port
        {
            get { return (ICommPort)Attributes[AttributePort]; }
            set { Attributes[AttributePort] = value; }
        }

        public string OutputEndToken
        {
            get { return (string)Attributes[AttributeOutputEndToken]; }
            set { Attributes[AttributeOutputEndToken] = value; }
        }

        public string InputEndToken
        {
            get { return (string)Attributes[AttributeInputEndToken]; }
            set { Attributes[AttributeInputEndToken] = value; }
        }

        public int WaitTime
        {
            get { return (int)Attributes[AttributeWaitTime]; }
            set { Attributes[AttributeWaitTime] = value; }
        }

        public string FormatOut
        {
            get { return (string)Attributes[AttributeFormatOut]; }
            set { Attributes[AttributeFormatOut] = value; }
        }

        public string FormatIn
        {
            get { return (string)Attributes[AttributeFormatIn]; }
            set { Attributes[AttributeFormatIn] = value; }
        }

        public string ResultVar
        {
            get { return (string)Attributes[AttributeResultVar]; }
            set { Attributes[AttributeResultVar] = value; }
        }

        /// <summary>
        /// OutputString is the raw element text and may hold variable expressions. The Formatted
        /// variants are display copies built in Run, in which CR and LF are shown as &lt;r&gt; and
        /// &lt;n&gt;.
        /// </summary>
        public string OutputString { get; set; }
        public string OutputStringFormatted { get; set; }
        public string InputString { get; protected set; }
        public string InputStringFormatted { get; set; }

        /// <summary>
        /// These hold the unresolved attribute text from the XML. Run resolves them again on every
        /// execution, so a variable changed earlier in the script is picked up.
        /// </summary>
        public string PortVariable { get; set; }
        public string OutputEndTokenVar { get; set; }
        public string InputEndTokenVar { get; set; }
        public string WaitTimeVar { get; set; }

        public static string XmlTag = string.Format(@"<SendSerialCommand port=""$port"" formatOut=""s"" formatIn=""s"" resultVar="""">enter data to send here</SendSerialCommand>{0}", Environment.NewLine);
        #endregion

        #region Constructor
        /// <summary>
        /// The line number is passed to every Script call here and into the new command. For
        /// formatOut and formatIn, "s" is handed over as the last argument.
        /// </summary>
        public static SerialCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            string attrPort = nav.GetAttribute(AttributePort, ""); 
            ICommPort port = (ICommPort)script.GetAttributeValue(line, CommandName, AttributePort, nav.GetAttribute(AttributePort,""), "", typeof(ICommPort));

            string attrOutputEndToken = nav.GetAttribute(AttributeOutputEndToken, "");
            string attrinputEndToken = nav.GetAttribute(AttributeInputEndToken, "");
            string attrWaitTime = nav.GetAttribute(AttributeWaitTime, "");

            string formatOut = (string)script.GetAttributeValue(line, CommandName, AttributeFormatOut,nav.GetAttribute(AttributeFormatOut,""), "", typeof(string), "s");
            string formatIn = (string)script.GetAttributeValue(line, CommandName, AttributeFormatIn, nav.GetAttribute(AttributeFormatIn,""), "", typeof(string), "s");

            string resultVar = nav.GetAttribute(AttributeResultVar, "");

            script.EvaluateVariableExpression(line, CommandName, resultVar, "");

            //The method returns the string value of all of the text and element node children of the current node.  
            string outputString = nav.Value;

            // Port, both tokens and the 5000 wait time are placeholders only. Run overwrites all
            // four from the *Var texts before any of them is used.
            SerialCommand sc = new SerialCommand(line, script)
            {
                Port = null,  //this will be set at run time, in case it's a variable \ evaluated expression
                PortVariable = attrPort,  //holds unresolved variable - must be resolved and assigned to port at run time!
                OutputEndToken = "", //this will be set at runtime, may hold unresolved variable expression
                OutputEndTokenVar = attrOutputEndToken, //holds unresolved variable - must be resolved and assigned to OutputEndToken at run time!

                InputEndToken = "", //this will be set at runtime, may hold unresolved variable expression
                InputEndTokenVar = attrinputEndToken, //holds unresolved variable - must be resolved and assigned to InputEndToken at run time!

                WaitTime = 5000,
                WaitTimeVar = attrWaitTime, //holds unresolved variable - must be resolved and assigned to waitTime at run time!
                OutputString = outputString,
                FormatOut = formatOut,
                FormatIn = formatIn,
                ResultVar = resultVar

            };

            return sc;
        }



        public SerialCommand(int line, Script script)
            : base(script, CommandName, line, "Script Serial Port command")
        {
            // The dictionary must exist before CreateCommand's object initializer runs the
            // property setters, because every setter writes into it.
            Attributes = new Dictionary<string, object>();
            OutputString = "";
        }
        #endregion

        #region Methods

        /// <summary>
        /// The steps run in a fixed order: evaluate the payload, resolve the port and its settings,
        /// open the port, write, then read the reply. Success turns true only if every step
        /// finishes without an exception. A timeout still counts as success and is reported through
        /// TimeOut.
        /// </summary>
        public override void Run(BackgroundWorker worker)
        {
            BreakPending = false;

            _log.Clear();
            Success = false;
            InputStringFormatted = "";
            OutputStringFormatted = "";

            // The payload is evaluated from the raw text on each run, so variables in the element
            // body take their current values.
            string outputStringToSend = Script.EvaluateVariableExpression(Line, Name, OutputString, "").ToString();

            Success = false;
            TimeOut = false;
            InputString = "";

            //Try to assign port to task:
            Port = (ICommPort)Script.GetAttributeValue(Line, CommandName, AttributePort, PortVariable, "", typeof(ICommPort));

            // A port attribute that does not resolve to an ICommPort stops the command, and the
            // raw attribute text appears in the message.
            if (Port == null)
                throw new ScriptException(string.Format("Invalid Port {0}", PortVariable));

            // Null tokens on the port become empty strings. They are passed as the last argument
            // when the command's own tokens are resolved next, and the resolved tokens are later
            // concatenated and searched.
            if (Port.OutputEndToken == null)
                Port.OutputEndToken = "";

            if (Port.InputEndToken == null)
                Port.InputEndToken = "";

            OutputEndToken = (string)Script.GetAttributeValue(Line,
                                                                   CommandName,
                                                                   AttributeOutputEndToken,
                                                                   OutputEndTokenVar,
                                                                   "",
                                                                   typeof(string), Port.OutputEndToken);

            InputEndToken = (string)Script.GetAttributeValue(Line,
                                                                   CommandName,
                                                                   AttributeInputEndToken,
                                                                   InputEndTokenVar,
                                                                   "",
                                                                   typeof(string), Port.InputEndToken);

            // The wait time is resolved the same way, with the port's WaitTime as the last
            // argument.
            WaitTime = (int)Script.GetAttributeValue(Line,
                                                                   CommandName,
                                                                   AttributeWaitTime,
                                                                   WaitTimeVar,
                                                                   "d#",
                                                                   typeof(int), Port.WaitTime);


            /* Ensure port is open */
            try
            {
                // The port is opened only when it is closed, so it stays open across commands. Any
                // failure is wrapped together with the port's description.
                if (!Port.IsOpen)
                    Port.Open();
            }
            catch (Exception e)
            {
                throw new CommandException(string.Format("Com port error: {0}", Port.ToString()), e);
            }

            /* Send data */
            string dataToSend = "";
            // In hex mode the payload and the output end token go through the same conversion, so
            // the token must also be written in hex notation.
            if (FormatOut == "h")
            {
                /* Convert output data from a string of hex bytes into an actual string before writing it to port*/
                var bytes = ConversionHelper.StringToByteArray(outputStringToSend, true);
                string outputAscii = ConversionHelper.BytesArrayToStringAscii(bytes);
                var tokenBytes = ConversionHelper.StringToByteArray(OutputEndToken, true);
                string endTokenAscii = ConversionHelper.BytesArrayToStringAscii(tokenBytes);

                /* Write to port*/
                dataToSend = outputAscii + endTokenAscii;
                Port.Write(dataToSend);
            }
            else
            {
                // In text mode the token is appended unchanged. With payload ver and a
                // carriage-return token, ver plus CR is sent and logged as ver<r>.
                dataToSend = outputStringToSend + OutputEndToken;
                Port.Write(dataToSend);
            }

            // Display debug info
            OutputStringFormatted = dataToSend.Replace("\n", "<n>");
            OutputStringFormatted = OutputStringFormatted.Replace("\r", "<r>");

            if (Script.Mvm.Logger.ShowAdvancedLogging)
            {
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Data send: '{0}'", OutputStringFormatted);
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Listening for {0} millisecond(s) or until end token.", WaitTime);
            }

            /* Receive message */
            string inputStringReceivedSoFar = "";
            string inputStringFormattedSoFar = "";
            bool endTokenFound = false;
            // The timer starts after the write, so WaitTime measures only the listening phase.
            DateTime Start = DateTime.Now;

            // With an empty input end token, endTokenFound never becomes true, so the loop always
            // listens for the full WaitTime and then logs Done. With a token set, reaching the
            // limit is logged as Time Out instead.
            while (!endTokenFound && !TimeOut)
            {
                TimeSpan got = DateTime.Now - Start;
                if (got.TotalMilliseconds > WaitTime)
                {
                    this.TimeOut = true;
                    if (InputEndToken == "")
                        LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Done.");
                    else
                        LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Time Out.");
                }
                else
                {
                    // check if something was sent back - this method returns immediately
                    string inputStringReadAfterWrite = Port.ReadExisting();

                    // ReadExisting returns at once. An empty read sleeps 20 ms, so with WaitTime
                    // 5000 an idle port is polled roughly 250 times.
                    if (inputStringReadAfterWrite.Count() == 0)
                        Thread.Sleep(20); //wait a bit and continue
                    else
                    {
                        string inputStringReadAfterWriteFormatted = "";

                        if (FormatIn == "h")
                        {
                            /* Convert input data from a string of ascii characters into an string of hex bytes */
                            byte[] bytes = null;
                            ConversionHelper.StringAsciiToBytesArray(inputStringReadAfterWrite, ref bytes);
                            inputStringReadAfterWriteFormatted = ConversionHelper.BytesArrayToString(bytes, 0, 0, " ");
                            // Keeps successive hex chunks separated by a space, in the same way as
                            // the bytes within one chunk.
                            if (inputStringFormattedSoFar != "")
                                inputStringFormattedSoFar += " ";
                        }
                        else
                            inputStringReadAfterWriteFormatted = inputStringReadAfterWrite;

                        inputStringFormattedSoFar += inputStringReadAfterWriteFormatted;
                        inputStringReceivedSoFar += inputStringReadAfterWrite;

                        //Check if we found the end token:
                        if (InputEndToken != "")
                        {
                            // The token is searched in the raw accumulated text, not in the hex
                            // display. It is therefore found even when split across two reads, and
                            // it must be given as raw characters whatever formatIn is.
                            if (inputStringReceivedSoFar.Contains(InputEndToken))
                                endTokenFound = true;
                        }
                    }
                }
            }

            // The reply is stored as read, as SerialRead does; formatIn only changes the log.
            InputString = inputStringReceivedSoFar;

            // Display debug info
            InputStringFormatted = inputStringFormattedSoFar.Replace("\n", "<n>");
            InputStringFormatted = InputStringFormatted.Replace("\r", "<r>");
            LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Data read: '{0}'", InputStringFormatted);

            // Nothing is stored unless resultVar contains $. For an array target such as $buf[$i],
            // the split yields $buf and $i, the index is evaluated to an int, and the reply is
            // stored at that item. Otherwise the whole variable is set, with the input end token
            // passed along.
            if (ResultVar.Contains("$"))
            {
                if (ResultVar.Contains("["))
                {
                    string[] vars = ResultVar.Split(new string[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries);
                    string arrayVariable = vars[0];
                    string arrayIndex = vars[1];
                    int i = (int)Script.EvaluateVariableExpression(Line, CommandName, arrayIndex, "");

                    Script.SetVariableArrayItem(arrayVariable, i, InputString);
                }
                else
                    Script.SetVariable(ResultVar, InputString, new[] { InputEndToken });
            }

            Success = true;
        }

        #endregion

        #region ScriptCommand Methods
        /// <summary>
        /// The editable value is the raw element text, not the evaluated payload.
        /// </summary>
        public override string ValueString
        {
            get { return OutputString; }
            set { OutputString = value; }
        }

        /// <summary>
        /// Shows the display strings from the last Run. Before any run both are null and print as
        /// (empty).
        /// </summary>
        public override string ToString()
        {
            string ret = "";

            if (OutputStringFormatted != null && OutputStringFormatted.Count() > 0)
                ret += string.Format("Write: {0}{1}", OutputStringFormatted, Environment.NewLine);
            else
                ret += string.Format("Write: (empty){0}", Environment.NewLine);

            if (InputStringFormatted != null && InputStringFormatted.Count() > 0)
                ret += string.Format("Read: {0}", InputStringFormatted);
            else
                ret += "Read: (empty)";

            return ret;
        }
        #endregion
    }
}
