/*
 * Exposes a USB-attached product to scripts as a communication port. CreateType reads one script
 * element, resolves a product through the main window's view model, and stores the settings in the
 * inherited Attributes dictionary. When OpenAtRun is set, Init and Clean connect and disconnect
 * the product's Hid link around a run. Write and ReadExisting each build a byte packet ending in a
 * checksum, send it as a HidCommand with the arguments 0 and 5000, and check the reply the same
 * way before they return. Open, Close and the other port members do nothing, so the link state is
 * set only by Init and Clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Windows;
using System.ComponentModel;

namespace ObvaVo.Scripts
{
    public class SerialScriptUsbPortType : ScriptType, ICommPort
    {
        public const string TypeName = "UsbPort";
        public const string AttributeSerial = "addr";
        public const string AttributeOutputEndToken = "outputEndToken";
        public const string AttributeInputEndToken = "inputEndToken";
        public const string AttributeWaitTime = "waitTime";
        public const string AttributeOpenAtRun = "openAtRun";

        /// <summary>
        /// &lt;UsbPort name="$port" openAtRun="true" serial="selection" outputEndToken="[[r]]" inputEndToken="OK&gt;[[r]]" waitTime="5" /&gt;
        /// </summary>
        public const string XmlTemplate = "<UsbPort name=\"$port\" openAtRun=\"true\" serial=\"selection\" outputEndToken=\"[[r]]\" inputEndToken=\"OK>[[r]]\" waitTime=\"5\" />";

        /// <summary>
        /// Each setting property reads and writes the Attributes dictionary under its key constant.
        /// A getter throws if its key was never set, and the WaitTime and OpenAtRun getters need a
        /// boxed int and a boxed bool.
        /// </summary>
        public string SerialNumber
        {
            get { return (string)Attributes[AttributeSerial]; }
            set { Attributes[AttributeSerial] = value; }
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

        /// <summary>
        /// Set by CreateType. Write, ReadExisting, Init, Clean and ToString all go through it, so
        /// it must be set before any of them run.
        /// </summary>
        private LandeNex Product { get; set; }

        public override void Init(BackgroundWorker worker)
        {
            // Connects only when OpenAtRun is set and the link is not already up. An open link is
            // left as it is, and no message is logged.
            if (OpenAtRun && !Product.Hid.SpecialIsConnected())
            {
                Product.Hid.SpecialConnect();
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Port '{0}' is now open", Product.ToString());
            }
        }

        public override void Clean(BackgroundWorker worker)
        {
            // Works like Init in reverse: it disconnects only when OpenAtRun is set and the link
            // is still connected.
            if (OpenAtRun && (Product.Hid.SpecialIsConnected()))
            {
                Product.Hid.SpecialDisconnect();
                LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Port '{0}' is now closed", Product.ToString());
            }
        }

        public bool IsEthernet
        {
            get { return false; }
        }

        /// <summary>
        /// Builds the port from one script element. The name attribute is required, and the addr
        /// value picks the product. The other attributes fall back to the last argument passed to
        /// GetAttributeValue: openAtRun true, both end tokens "[[0]]", and waitTime 5000.
        /// </summary>
        public static SerialScriptUsbPortType CreateType(XPathNavigator nav, ref int line, Script script)
        {
            string variableName = nav.GetAttribute(AttributeName, "");
            if (variableName == string.Empty)
            {
                throw new CommandException(TypeName, line, AttributeName, "<empty>");
            }
            string serial = (string)script.GetAttributeValue(line, TypeName, AttributeSerial, nav.GetAttribute(AttributeSerial, ""), "", typeof (string), null);
            LandeNex cp = null;

            if (Application.Current.MainWindow.DataContext is ObvaVo.SydaLix.ViewModel.ValvalinViewModel)
            {
                ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm = Application.Current.MainWindow.DataContext as ObvaVo.SydaLix.ViewModel.ValvalinViewModel;
                // The keywords selection, RX, TX and switch pick the current product or the first
                // product of that kind. Any other value is compared with each product's serial
                // number string. For example, addr="12345" selects the first product whose
                // SerialNumberString is 12345.
                if (serial == "selection")
                {
                    cp = mvm.CurrentProduct;
                }
                else if (serial == "RX")
                {
                    cp = mvm.Products.FirstOrDefault(item => item.IsRubyFamily);
                }
                else if (serial == "TX")
                {
                    cp = mvm.Products.FirstOrDefault(item => item.IsTitanFamily);
                }
				else if (serial == "switch")
                {
                    cp = mvm.Products.FirstOrDefault(item => item.IsSwitchMain);
                }
                else
                {
                    cp = mvm.Products.FirstOrDefault(item => item.SerialNumber.SerialNumberString == serial);
                }
            }
            // No matching product, or a main window without a ValvalinViewModel, stops the script
            // here instead of failing later at run time.
            if (cp == null)
            {
                throw new CommandException(String.Format("Usb product {0} not found", serial));
            }

            bool openAtRun = (bool) script.GetAttributeValue(line, TypeName, AttributeOpenAtRun, nav.GetAttribute(AttributeOpenAtRun, ""), "", typeof (bool), true);

            string outputEndToken = (string)script.GetAttributeValue(line, TypeName, AttributeOutputEndToken, nav.GetAttribute(AttributeOutputEndToken, ""), "", typeof(string), "[[0]]");
            string inputEndToken = (string)script.GetAttributeValue(line, TypeName, AttributeInputEndToken, nav.GetAttribute(AttributeInputEndToken, ""), "", typeof(string), "[[0]]");
            int waitTime = (int)script.GetAttributeValue(line, TypeName, AttributeWaitTime, nav.GetAttribute(AttributeWaitTime, ""), "d#", typeof (int), 5000);
            // The constructor is protected, so instances are made through this factory. It sets
            // Product together with the attribute-backed settings.
            SerialScriptUsbPortType serialPortType = new SerialScriptUsbPortType(line, script)
                                               {
                                                   Product = cp,
                                                   VariableName = variableName,
                                                   SerialNumber = serial,
                                                   OpenAtRun = openAtRun,
                                                   OutputEndToken = outputEndToken,
                                                   InputEndToken = inputEndToken,
                                                   WaitTime = waitTime
                                               };
            serialPortType.Refresh();
            return serialPortType;
        }
        
        protected SerialScriptUsbPortType(int line, Script script)
            : base(script, TypeName, line, "Script TCP/IP Type")
        {
            // Each instance gets its own dictionary, which the setting properties read and write.
            Attributes = new Dictionary<string, object>();
        }

        private void Refresh()
        {
            
        }

        public bool HasPing()
        {
            return true;
        }
        #region ICommPort
        /// <summary>
        /// IsOpen always reports true, and Open, Restart and Close do nothing; the connection is
        /// opened and closed in Init and Clean instead.
        /// </summary>
        public bool IsOpen    { get { return true; }}
        public void Open()    {;}
        public void Restart() {;}
        public void Close()   {;}
        public int Available { get { return 0; } }
        public int BytesToRead { get { return 0; } }
        public int ReadByte()
        {
            return 0;
        }

        /// <summary>
        /// Sends a fixed four-byte request plus its checksum. It returns the reply's payload as
        /// ASCII text, or an empty string when the reply carries no payload.
        /// </summary>
        public string ReadExisting()
        {
			List<byte> inputData = new List<byte>();
            inputData.AddRange(new byte[] {(byte)0x05, (byte)0x08, 0x00, 0x00 });
			inputData.Add(Checksum.CalculateChecksum(inputData));

			DateTime startDate = DateTime.Now;
			HidCommand command = new HidCommand(Product.Hid, inputData.ToArray(), 0, 5000);

            command.Compile();
			command.Execute();
			byte[] receivedData = command.Input.ToArray();
			string log = command.TxtLog;
			if (receivedData == null)
				throw new ScriptException("no data received");

            // A usable reply has at least seven bytes, so indices 0 to 5 and a trailing checksum
            // exist. The checks then run in this order: byte 0 must be nonzero, the last byte must
            // match the checksum, byte 1 must be 8, and byte 4 must be zero. If byte 4 is not
            // zero, its value is reported as a USB error code.
            if (receivedData.Count() <= 6)
                throw new ScriptException("corrupted data received");

            if (receivedData[0] == 0)
                throw new ScriptException("no data received");

            // ValidateChecksum receives the whole reply and the index of its last byte, and its
            // result must equal that last byte.
            byte checksum = Checksum.ValidateChecksum(new List<byte>(receivedData), (byte)(receivedData.Count() - 1));

            if (checksum != receivedData[receivedData.Count() - 1])
                throw new ScriptException("corrupted data received");

            if (receivedData[1] != 8)
                throw new ScriptException("corrupted data received");

            if (receivedData[4] != 0)
                throw new ScriptException(String.Format("USB Error code received: {0}", receivedData[4]));

            if (receivedData[5] == 0)
                return "";

            // Byte 5 gives the payload length, and the payload starts at byte 6. For example, if
            // byte 5 is 3, bytes 6, 7 and 8 are copied.
            List<byte> result = new List<byte>();
            for (int i = 0; i < receivedData[5]; i++)
                result.Add(receivedData[6+i]);

            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetString(result.ToArray());
        }

        public void BeginStackWrite()
        {
                
        }

        /// <summary>
        /// Sends the text as one packet and checks the reply, but takes no data from it.
        /// </summary>
        public void Write(string text)
        {
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] data = encoding.GetBytes(text);
			List<byte> inputData = new List<byte>(data);
            // For the text "AB" the payload is 2 bytes, so the first byte is 8: five header bytes,
            // two text bytes and one checksum byte make an eight-byte packet. The byte casts keep
            // only the low eight bits of each length.
            byte payloadSize = (byte)(inputData.Count() + 6); // packet overhead for payload length = 6

            // The header is inserted in front of the text before the checksum is computed, so the
            // checksum covers both header and text.
            inputData.InsertRange(0, new byte[] {payloadSize, (byte)0x18, 0x00, 0x00, (byte)inputData.Count() });
			inputData.Add(Checksum.CalculateChecksum(inputData));

			HidCommand command = new HidCommand(Product.Hid, inputData.ToArray(), 0, 5000);

            command.Compile();
			command.Execute();
			byte[] receivedData = command.Input.ToArray();
			string log = command.TxtLog;
			// The reply goes through the same checks as in ReadExisting, but no payload is read
			// from it.
			if (receivedData == null)
				throw new ScriptException("no data received");

            if (receivedData.Count() <= 6)
                throw new ScriptException("corrupted data received");

            if (receivedData[0] == 0)
                throw new ScriptException("no data received");

            byte checksum = Checksum.ValidateChecksum(new List<byte>(receivedData), (byte)(receivedData.Count() - 1));

            if (checksum != receivedData[receivedData.Count() - 1])
                throw new ScriptException("corrupted data received");

            if (receivedData[1] != 8)
                throw new ScriptException("corrupted data received");

            if (receivedData[4] != 0)
                throw new ScriptException(String.Format("USB Error code received: {0}", receivedData[4]));
        }

        public void Write(byte[] data, int indexStart, int length)
        {
            ;
        }

        public void EndStackWrite()
        {
            ;
        }

        /// <summary>
        /// Flush reads once through ReadExisting and discards the returned text. A failed read
        /// throws here just as it does there.
        /// </summary>
        public void Flush()
        {
            ReadExisting();
        }
        #endregion

        /// <summary>
        /// Serves as the port label in the Init and Clean log messages.
        /// </summary>
        public override string ToString()
        {
            return Product.SerialNumber.SerialNumberString;
        }
    }
}
