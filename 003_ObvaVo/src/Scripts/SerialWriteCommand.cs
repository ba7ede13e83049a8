/*
 * Script command that sends text out of a serial port. CreateCommand reads the XML element and
 * decodes the [[r]], [[n]] and [[0]] placeholders in its text. It resolves formatOut right away
 * but keeps the port, end-token and wait-time attribute text so that they are resolved on each
 * Run. Run evaluates variables in the text, resolves the port and opens it if needed, and adds the
 * end token. It writes the result either as given or, with formatOut "h", after a byte-to-ASCII
 * conversion. The text sent is kept with CR/LF made visible for logging and ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.XPath;
using System.Windows.Controls;
using System.Windows;
using ObvaVo.Scripts;

namespace ObvaVo.Scripts
{
    public class SerialWriteCommand : ScriptCommand
    {
        /// <summary>
        /// Template snippet for the editor; "$port" is left for the caller to replace.
        /// </summary>
        public static string XmlTag = "<SerialWrite port=\"$port\">enter data to send here</SerialWrite>" + Environment.NewLine;
        public const string CommandName = "SerialWrite";

        // Attributes
        public const string AttributePort = "port";
        /// <summary>
        /// Port, OutputEndToken, WaitTime and FormatOut are all stored in the Attributes
        /// dictionary, so reading one before it is set throws KeyNotFoundException; CreateCommand
        /// sets all four.
        /// </summary>
        public ICommPort Port
        {
            get { return (ICommPort)Attributes[AttributePort]; }
            set { Attributes[AttributePort] = value; }
        }
        public const string AttributeOutputEndToken = "outputEndToken";
        public string OutputEndToken
        {
            get { return (string)Attributes[AttributeOutputEndToken]; }
            set { Attributes[AttributeOutputEndToken] = value; }
        }
        public const string AttributeWaitTime = "waitTime";
        public int WaitTime
        {
            get { return (int)Attributes[AttributeWaitTime]; }
            set { Attributes[AttributeWaitTime] = value; }
        }
        public const string AttributeFormatOut = "formatOut";
        public string FormatOut
        {
            get { return (string)Attributes[AttributeFormatOut]; }
            set { Attributes[AttributeFormatOut] = value; }
        }

        public string OutputString { get; set; }
        public string OutputStringFormatted { get; set; }
        /// <summary>
        /// Raw attribute text from the XML, kept so that Run can resolve the port, end token and
        /// wait time each time it executes.
        /// </summary>
        public string PortVariable { get; set; }
        public string OutputEndTokenVar { get; set; }
        public string WaitTimeVar { get; set; }

        public static SerialWriteCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            var portAttr = nav.GetAttribute(AttributePort, "");
            var portValue = (ICommPort)script.GetAttributeValue(line, CommandName, AttributePort, nav.GetAttribute(AttributePort, ""), "", typeof(ICommPort), null);

            var outputEndTokenAttr = nav.GetAttribute(AttributeOutputEndToken, "");

            string waitTimeAttr = nav.GetAttribute(AttributeWaitTime, "");

            // Resolved once at parse time with "s" as the default; only "h" changes what Run does.
            string formatOutValue = (string)script.GetAttributeValue(line, CommandName, AttributeFormatOut, nav.GetAttribute(AttributeFormatOut, ""), "", typeof(string), "s");

            var value = nav.Value;
            // Replace \r\n wherever they are !
            if (value != string.Empty)
            {
                // Placeholders become control characters, so "AT[[r]][[n]]" becomes "AT\r\n", and
                // "[[0]]" is dropped.
                value = value.Replace("[[r]]", "\r");
                value = value.Replace("[[n]]", "\n");
                value = value.Replace("[[0]]", "");
            }

            // Port, OutputEndToken and WaitTime get initial values here that Run overwrites from
            // the stored attribute text.
            return new SerialWriteCommand(line, script)
            {
                Port = null,
                PortVariable = portAttr,
                OutputEndToken = "",
                OutputEndTokenVar = outputEndTokenAttr,
                WaitTime = 5000,
                WaitTimeVar = waitTimeAttr,
                OutputString = value,
                FormatOut = formatOutValue

            };
        }

        protected SerialWriteCommand(int line, Script script)
            : base(script, CommandName, line, "Script Serial Port WRITE command")
        {
            // A fresh dictionary gives the attribute-backed properties their storage before the
            // object initializer in CreateCommand assigns them.
            this.Attributes = new Dictionary<string, object>();
            this.OutputString = "";
        }
        
        public override void Run(BackgroundWorker worker)
        {
            this.BreakPending = false;
            _log.Clear();
            this.Success = false;

            // Variables in the stored text are evaluated on every run, so the same command can
            // send different data each time.
            string output = this.Script.EvaluateVariableExpression(this.Line, Name, OutputString, "").ToString();

            this.Success = false;
            this.TimeOut = false;

            // We give only the port name here, let GetAttributeValue decide if the port is good for us
            this.Port = (ICommPort)this.Script.GetAttributeValue(this.Line, SerialWriteCommand.CommandName, SerialWriteCommand.AttributePort, this.PortVariable, "", typeof(ICommPort), null);

            // The port is resolved from its name on every run; if that gives null, the run stops
            // here before anything is opened or written.
            if( this.Port == null ) 
            {
                throw new ScriptException(string.Format("Invalid Port {0}", this.PortVariable));
            }

            // Null tokens on the port become empty strings so they can serve as fallbacks and be
            // concatenated without null checks.
            if (this.Port.OutputEndToken == null) 
                this.Port.OutputEndToken = "";
            if (this.Port.InputEndToken == null) 
                this.Port.InputEndToken = "";

            // The port's own OutputEndToken is passed as the default argument when the command's
            // outputEndToken attribute is resolved.
            this.OutputEndToken = (string)this.Script.GetAttributeValue(this.Line
                , SerialWriteCommand.CommandName
                , SerialWriteCommand.AttributeOutputEndToken
                , this.OutputEndTokenVar, ""
                , typeof(string)
                , this.Port.OutputEndToken
                );

            this.WaitTime = (int)this.Script.GetAttributeValue(this.Line
                , SerialWriteCommand.CommandName
                , SerialWriteCommand.AttributeWaitTime
                , this.WaitTimeVar, "d#"
                , typeof(int)
                , this.Port.WaitTime
                );

            try
            {
                // The port is opened only if it is closed; any failure is rethrown as a
                // CommandException that names the port, with the original exception inside.
                if (!this.Port.IsOpen)
                {
                    this.Port.Open();
                }
            }
            catch (Exception e)
            {
                throw new CommandException(string.Format("Com port error: {0}", Port.ToString()), e);
            }

            // Adding CRLF
            string toSend = "";

            // In "h" mode the data and the end token go through the same byte-then-ASCII
            // conversion, so the end token must be written in the same notation as the data.
            if(FormatOut == "h")
            {
                // DEC
                // \0xFF\0xFF
                byte[] temp1 = ConversionHelper.StringToByteArray(output, true);
                // ASCII
                // <255><255>
                string temp2 = ConversionHelper.BytesArrayToStringAscii(temp1);

                // DEC
                // <13><10>
                byte[] temp12 = ConversionHelper.StringToByteArray(this.OutputEndToken, true);
                // ASCII
                // CRLF
                string temp22 = ConversionHelper.BytesArrayToStringAscii(temp12);

                // Write string
                toSend = temp2 + temp22;

                // Data and end token go out in one Write call.
                Port.Write(toSend); 
            }
            else
            {
                // Write string
                toSend = output + this.OutputEndToken;

                // Plain mode sends the text as evaluated, for example "AT" plus an end token of
                // "\r\n".
                Port.Write(toSend); 
            }


            
            // CR and LF are shown as markers, so "AT\r\n" is logged as "AT<r><n>".
            this.OutputStringFormatted = toSend.Replace("\n", "<n>");
            this.OutputStringFormatted = this.OutputStringFormatted.Replace("\r", "<r>");

            // The sent text is logged only when advanced logging is switched on.
            if (ObvaVo.Scripts.Script.Mvm.Logger.ShowAdvancedLogging)
                this.LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Data send: '{0}' ",this.OutputStringFormatted);


            // Success was cleared at the start and becomes true only here, so any exception thrown
            // earlier leaves it false.
            this.Success = true;
        }

        #region Display

        /// <summary>
        /// Exposes the unevaluated text, with variables not yet substituted, not what was last
        /// sent.
        /// </summary>
        public override string ValueString
        {
            get
            {
                return this.OutputString;
            }
            set
            {
                this.OutputString = value;
            }
        }

        /// <summary>
        /// Shows the last text sent, or "(empty)" if the command has not written anything yet.
        /// </summary>
        public override string ToString()
        {
            string temp = "";
            
            if (this.OutputStringFormatted != null && this.OutputStringFormatted.Count() > 0)
                temp += string.Format("Write: {0}", this.OutputStringFormatted);
            else
                temp += "Write: (empty)";

            return temp;
        }
        #endregion
    }
}
