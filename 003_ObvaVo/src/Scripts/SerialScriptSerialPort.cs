using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ObvaVo.Switch;
using System.Xml.XPath;
using System.ComponentModel;
using ObvaVo.Switch.ViewModel;
using ObvaVo.SydaLix.ViewModel;
using System.Windows;

namespace ObvaVo.Scripts
{
    public class SerialScriptSerialPort : ScriptType, ICommPort
    {
        public const string TypeName = "SerialPort"; 
        // Attributes
        public const string AttributeCom = "com"; 
        public const string AttributeBaud = "baud"; 
        public const string AttributeParity = "parity"; 
        public const string AttributeDataBits = "dataBits"; 
        public const string AttributeStopBits = "stopBits"; 
        public const string AttributeOutputEndToken = "outputEndToken"; 
        public const string AttributeInputEndToken = "inputEndToken"; 
        public const string AttributeWaitTime = "waitTime"; 
        public const string AttributeOpenAtRun = "openAtRun"; 
        // Xml Template
        public const string XmlTemplate = @"<SerialPort name=""$port"" openAtRun=""true"" com=""COM1"" baud=""9600"" parity=""None"" dataBits=""8"" stopBits=""One"" outputEndToken=""[[r]]"" inputEndToken=""OK>[[r]]"" waitTime=""5000"" />";

        #region Attributes
        private SerialPort _Port; 

        public string ComPort
        {
            // The typed getters cast the stored object directly, so each value must be stored with
            // exactly this type, as CreateType does.
            get { return (string)Attributes[AttributeCom]; }
            set { Attributes[AttributeCom] = value; }
        }

        public int Baud
        {
            get { return (int)Attributes[AttributeBaud]; }
            set { Attributes[AttributeBaud] = value; }
        }

        public Parity Parity
        {
            get { return (Parity)Attributes[AttributeParity]; }
            set { Attributes[AttributeParity] = value; }
        }

        public int DataBits
        {
            get { return (int)Attributes[AttributeDataBits]; }
            set { Attributes[AttributeDataBits] = value; }
        }

        public StopBits StopBits
        {
            get { return (StopBits)Attributes[AttributeStopBits]; }
            set { Attributes[AttributeStopBits] = value; }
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

        public bool OpenAtRun
        {
            get { return (bool)Attributes[AttributeOpenAtRun]; }
            set { Attributes[AttributeOpenAtRun] = value; }
        }
        #endregion

        #region ScriptType Overrides
        /// <summary>
        /// Init function for the script run.
        /// </summary>
        /// <param name="worker"></param>
        public override void Init(BackgroundWorker worker)
        {
            // Look for actual object
            Refresh();

            // Check for switch
            if (ComPort == "switch")
            {
                // In "switch" mode the port belongs to the switch connection, so Init neither
                // opens it nor logs.
                return;
            }

            // The port is opened only when openAtRun is true; otherwise script commands must call
            // Open themselves. Refresh has just replaced _Port, so the IsOpen check sees the new
            // instance.
            if (OpenAtRun && !_Port.IsOpen)
            {
                _Port.Open();
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Port '{0}' is now open", _Port.PortName);
            }
        }

        /// <summary>
        /// Clean for the script run
        /// </summary>
        /// <param name="worker"></param>
        public override void Clean(BackgroundWorker worker)
        {
            if (ComPort == "switch")
            {
                // Clean never closes a switch-owned port, which matches Init never opening it.
                return;
            }

            // Closing is tied to OpenAtRun, so a port the script opened by hand with openAtRun
            // false stays open after the run. The null check covers a Refresh that threw or found
            // no switch.
            if (OpenAtRun && _Port != null && _Port.IsOpen)
            {
                _Port.Close();
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Port '{0}' is now closed", _Port.PortName);
            }
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Function to create a script type for a serial port
        /// </summary>
        /// <param name="nav">input reader</param>
        /// <returns>serial script command. this keeps the open port throughout</returns>
        public static SerialScriptSerialPort CreateType(XPathNavigator nav, ref int line, Script script)
        {
            // Get the port name. This is the global name of this serial port
            string name = nav.GetAttribute(AttributeName, "");
            // The name is the global variable name of the port, so it is required and has no
            // default.
            if (name == string.Empty)
            {
                throw new CommandException(TypeName, line, AttributeName, "<empty>");
            }

            // Com port to connect to 
            string com = (string)script.GetAttributeValue(line, TypeName, AttributeCom, nav.GetAttribute(AttributeCom, ""), "", typeof(string), null);

            // Open at run
            bool open = (bool)script.GetAttributeValue(line, TypeName, AttributeOpenAtRun, nav.GetAttribute(AttributeOpenAtRun, ""), "", typeof(bool), true);

            // Baud Rate
            int baud = (int)script.GetAttributeValue(line, TypeName, AttributeBaud, nav.GetAttribute(AttributeBaud, ""), "d#", typeof(int), 9600);

            // Parity
            string parityText = (string)script.GetAttributeValue(line, TypeName, AttributeParity, nav.GetAttribute(AttributeParity, ""), "", typeof(string), "None");
            Parity parity;
            // Parity text must be a Parity member name such as None, Odd, Even, Mark or Space;
            // anything else stops the parse with the offending text.
            if (!Enum.TryParse<Parity>(parityText, out parity))
            {
                throw new CommandException(TypeName, line, AttributeParity, parityText);
            }

            // Data Bits
            int dataBits = (int)script.GetAttributeValue(line, TypeName, AttributeDataBits, nav.GetAttribute(AttributeDataBits, ""), "d#", typeof(int), 8);

            // Stop Bits
            string stopBitsText = (string)script.GetAttributeValue(line, TypeName, AttributeStopBits, nav.GetAttribute(AttributeStopBits, ""), "", typeof(string), "One");
            StopBits stopBits;
            // Stop bits text must be a StopBits member name such as One, Two or OnePointFive.
            if (!Enum.TryParse<StopBits>(stopBitsText, out stopBits))
            {
                throw new CommandException(TypeName, line, AttributeStopBits, stopBitsText);
            }

            // Output End Token
            string outputEnd = (string)script.GetAttributeValue(line, TypeName, AttributeOutputEndToken, nav.GetAttribute(AttributeOutputEndToken, ""), "", typeof(string), CrLf);

            // Input End Token
            string inputEnd = (string)script.GetAttributeValue(line, TypeName, AttributeInputEndToken, nav.GetAttribute(AttributeInputEndToken, ""), "", typeof(string), "OK>" + CrLf);

            // Wait Time
            int wait = (int)script.GetAttributeValue(line, TypeName, AttributeWaitTime, nav.GetAttribute(AttributeWaitTime, ""), "d#", typeof(int), 5000);

            // Nothing is opened here; the port object is only created by Refresh when the run
            // starts.
            SerialScriptSerialPort serial = new SerialScriptSerialPort(line, script)
            {
                VariableName = name,
                ComPort = com,
                OpenAtRun = open,
                Baud = baud,
                Parity = parity,
                DataBits = dataBits,
                StopBits = stopBits,
                OutputEndToken = outputEnd,
                InputEndToken = inputEnd,
                WaitTime = wait
            };

            return serial;
        }
        #endregion

        #region ICommPort Members

        public bool IsEthernet
        {
            get { return false; }
        }

        /// <summary>
        /// Constructor for an serial port in the script
        /// </summary>
        /// <param name="line">line number</param>
        /// <param name="script">parent script</param>
        protected SerialScriptSerialPort(int line, Script script)
            : base(script, TypeName, line, "Script Serial Port command")
        {
            // Attributes must exist before the object initializer in CreateType sets the typed
            // properties, since each setter writes into this dictionary.
            Attributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// Function to refresh the serial port
        /// </summary>
        private void Refresh()
        {
            // Check for switch
            if (ComPort != "switch")
            {
                // Look for actual port
                if (!SerialPort.GetPortNames().Contains(ComPort))
                {
                    // Port names are matched exactly against the ports present at run time, so
                    // "com1" does not match "COM1".
                    throw new ScriptException(string.Format("Invalid Port Name '{0}'", ComPort));
                }

                // A fresh SerialPort is built on every Refresh, so attribute changes made after
                // parsing take effect at the next Init. The 1000 ms read and write timeouts are
                // fixed here; WaitTime is not applied to the port.
                if (_Port != null)
                {
                    _Port.Dispose();
                }
                _Port = new SerialPort(ComPort, Baud, Parity, DataBits, StopBits)
                {
                    ReadTimeout = 1000,
                    WriteTimeout = 1000
                };
            }
            else
            {
                // In "switch" mode the port comes from the one attached product. Without a view
                // model or with not exactly one product the script is stopped.
                ValvalinViewModel viewModel = Application.Current.MainWindow.DataContext as ValvalinViewModel;
                if (viewModel != null && viewModel.Msvm.Products.Count() == 1)
                {
                    SwitchViewModel svm = viewModel.Msvm.Products[0];
                    // A null result means the switch is not attached over COM, and the script is
                    // stopped rather than left with no port.
                    _Port = svm.Product.SwitchInfo.CreateSerialPort();

                    if (_Port == null)
                    {
                        throw new ScriptException("The 'switch' is used for a Serial Connection when it is not connected as a COM.");
                    }
                }
                else
                {
                    throw new ScriptException("The 'switch' is used for a Serial Connection when not exactly one switch is attached.");
                }
            }
        }

        /// <summary>
        /// Solicit a ping back from the hardware.
        /// </summary>
        /// <returns>true if Comm port has a ping</returns>
        public bool HasPing()
        {
            // No hardware is queried; a serial port always reports a ping.
            return true;
        }

        /// <summary>
        /// True if Comm port is open
        /// </summary>
        public bool IsOpen
        {
            // Before the first Init, _Port is null, so this and the other port members below need
            // Init to have run.
            get { return _Port.IsOpen; }
        }

        /// <summary>
        /// Function to open the serial port
        /// </summary>
        public void Open()
        {
            if (!_Port.IsOpen)
            {
                _Port.Open();
            }
        }

        /// <summary>
        /// Function to restart the serial port
        /// </summary>
        public void Restart()
        {
            // A restart only reopens the port if it is closed; an open port is not cycled.
            Open();
        }

        /// <summary>
        /// Close port if open.
        /// </summary>
        public void Close()
        {
            if (_Port.IsOpen)
            {
                _Port.Close();
            }
        }

        /// <summary>
        /// Peek number of bytes available
        /// </summary>
        public int Available
        {
            // This is the same count as BytesToRead, kept for the ICommPort contract.
            get { return _Port.BytesToRead; }
        }

        /// <summary>
        /// Read all that exists in the read stream
        /// </summary>
        /// <returns></returns>
        public string ReadExisting()
        {
            return _Port.ReadExisting();
        }

        /// <summary>
        /// Number of bytes in input stream.
        /// </summary>
        public int BytesToRead
        {
            get { return _Port.BytesToRead; }
        }

        /// <summary>
        /// Read a Byte from input
        /// </summary>
        /// <returns></returns>
        public int ReadByte()
        {
            return _Port.ReadByte();
        }

        /// <summary>
        /// Option for user programmers to specify the beginning of an output stream
        /// </summary>
        public void BeginStackWrite()
        {
        }

        /// <summary>
        /// Write a string out the output stream
        /// </summary>
        /// <param name="text"></param>
        public void Write(string text)
        {
            _Port.Write(text);
        }

        /// <summary>
        /// Write bytes out the current output stream index positions
        /// </summary>
        /// <param name="data"></param>
        /// <param name="indexStart"></param>
        /// <param name="length"></param>
        public void Write(byte[] data, int indexStart, int length)
        {
            _Port.Write(data, indexStart, length);
        }

        /// <summary>
        /// Write the output stream out the port.
        /// </summary>
        public void EndStackWrite()
        {
        }

        /// <summary>
        /// Flush the input stream
        /// </summary>
        public void Flush()
        {
            // Flush discards pending input by reading it and dropping the text. Output is not
            // flushed.
            _Port.ReadExisting();
        }
        #endregion
        public override string ToString()
        {
            // This is the name of the port actually in use, which in "switch" mode comes from the
            // switch rather than the com attribute.
            return _Port.PortName;
        }
    }
}
