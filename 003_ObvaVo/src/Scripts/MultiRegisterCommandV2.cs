/*
 * Sends one register read or write to a hardware component over HID and decodes the reply, driven
 * by a script element. CreateCommand stores the element's raw attribute text, and Run later
 * resolves that text through Script into typed values, finds the product and hardware component,
 * and collects the write data or the read count. Run then calls Pack, executes a HidCommand and
 * feeds the reply to Unpack, which checks the echoed address and error byte and copies read bytes
 * into Data. The typed properties live in the inherited Attributes store under the Attribute*
 * keys, so their getters only give values after Run has set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo;
using System.ComponentModel;
using ObvaVo.Scripts;
using FreescaleHelper;
using System.Threading;
using System.Windows;
using System.Xml.XPath;
using ObvaVo.SydaLix;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Scripts
{
    public class MultiRegisterCommandV2 : HardwareCommand
    {
        public const string ReadCommandName = "ReadReg";
        public const string WriteCommandName = "WriteReg";
        /// <summary>
        /// Passed to every Script lookup in Run as the command label.
        /// </summary>
        public const string CommandName = "ReadWriteRegister";
        public const string CommandDescription = "Read/Write register(s)";

        /// <summary>
        /// Each name is both the XML attribute read in CreateCommand and the key under which the
        /// resolved value is stored in Attributes.
        /// </summary>
        public const string AttributeProduct = "product";
        public const string AttributeInterface = "interface";
        public const string AttributeComponent = "component";
        public const string AttributeAddress = "address";
        public const string AttributeCount = "count";
        public const string AttributeDirection = "direction";
        public const string AttributeExternalComponentId = "externalComponentId";

        /// <summary>
        /// Reset to 0 at the start of each Run and incremented after every ReportProgress call, so
        /// each message gets the next step number.
        /// </summary>
        private int progress;

        /// <summary>
        /// The *Var properties hold unresolved attribute text, which may be a variable reference,
        /// until Run evaluates it.
        /// </summary>
        public string ProductVar { get; set; }
        public string InterfaceVar { get; set; }
        public string ComponentVar { get; set; }
        public string ExternalComponentIdVar { get; set; }
        public string AddressVar { get; set; }
        public string CountVar { get; set; }
        public string DirectionVar { get; set; }
        public string DataVar { get; set; }

        public byte Interface
        {
            // The unboxing cast needs the stored object to be exactly a byte, which the setter
            // guarantees.
            get { return (byte)Attributes[AttributeInterface]; }
            set { Attributes[AttributeInterface] = value; }
        }

        public byte Component
        {
            get { return (byte)Attributes[AttributeComponent]; }
            set { Attributes[AttributeComponent] = value; }
        }

        public byte ExternalComponentId
        {
            get { return (byte)Attributes[AttributeExternalComponentId]; }
            set { Attributes[AttributeExternalComponentId] = value; }
        }

        public Int16 Address
        {
            get { return (Int16)Attributes[AttributeAddress]; }
            set { Attributes[AttributeAddress] = value; }
        }

        public byte Count
        {
            get { return (byte)Attributes[AttributeCount]; }
            set { Attributes[AttributeCount] = value; }
        }

        public EDirection Direction
        {
            get { return (EDirection)Attributes[AttributeDirection]; }
            set { Attributes[AttributeDirection] = value; }
        }

        /// <summary>
        /// For writes, the bytes to send. For reads, the bytes that Unpack extracts from the reply.
        /// </summary>
        public List<byte> Data { get; set; }

        public static string XmlElementReadTemplate
        {
            get
            {
                return "<ReadReg " + Environment.NewLine +
                    "\t\t\tproduct=\"[selection|RX|TX|switch]\" " + Environment.NewLine +
                     "\t\t\tinterface=\"0\" " + Environment.NewLine +
                     "\t\t\tcomponent=\"0\" " + Environment.NewLine +
                     "\t\t\texternalComponentId=\"-1\" " + Environment.NewLine +
                     "\t\t\taddress=\"0000\" " + Environment.NewLine +
                     "\t\t\tcount=\"1\" " + Environment.NewLine +
                    "/>" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Has no count attribute, because for writes Run takes the count from the number of data
        /// bytes.
        /// </summary>
        public static string XmlElementWriteTemplate
        {
            get
            {
                return "<WriteReg " + Environment.NewLine +
                    "\t\t\tproduct=\"[selection|RX|TX|switch]\" " + Environment.NewLine +
                     "\t\t\tinterface=\"0\" " + Environment.NewLine +
                     "\t\t\tcomponent=\"0\" " + Environment.NewLine +
                     "\t\t\texternalComponentId=\"-1\" " + Environment.NewLine +
                     "\t\t\taddress=\"0000\" " + Environment.NewLine +
                    "/>" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Copies attribute text without checking it. XPathNavigator.GetAttribute returns an empty
        /// string for a missing attribute. The element's text value becomes DataVar: the data
        /// expression for a write, or the target variable for a read. Any exception, including the
        /// constructor's ScriptException, is shown in a message box and turns into a null result.
        /// </summary>
        public static MultiRegisterCommandV2 CreateCommand(XPathNavigator nav, ref int line, ECommandId commandId, Script script)
        {
            try
            {
                MultiRegisterCommandV2 command = new MultiRegisterCommandV2(script, line, commandId);
                command.ProductVar = nav.GetAttribute(AttributeProduct, "");
                command.InterfaceVar = nav.GetAttribute(AttributeInterface, "");
                command.ComponentVar = nav.GetAttribute(AttributeComponent, "");
                command.AddressVar = nav.GetAttribute(AttributeAddress, "");
                command.CountVar = nav.GetAttribute(AttributeCount, "");
                command.DirectionVar = nav.GetAttribute(AttributeDirection, "");
                command.ExternalComponentIdVar = nav.GetAttribute(AttributeExternalComponentId, "");
                command.DataVar = nav.Value;
                return command;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "MagUI");
                return null;
            }
        }

        public ValvalinViewModel Mvm { get; set; }

        /// <summary>
        /// readWrite picks the description. The command cannot be built unless the main window's
        /// DataContext is a ValvalinViewModel.
        /// </summary>
        public MultiRegisterCommandV2(Script script, int line, ECommandId readWrite) :
            base("MultiRegisterCommandV2", line, readWrite == ECommandId.Read ? "Read register(s)" : "Write register(s)", null, null, readWrite, script)
        {
            if (App.Current.MainWindow.DataContext is ValvalinViewModel)
            {
                Mvm = App.Current.MainWindow.DataContext as ValvalinViewModel;
            }
            else
            {
                throw new ScriptException("Unable to run this command, a required binding (mvm) is missing");
            }

            this.Data = new List<byte>();
        }
        public override void Run(BackgroundWorker worker)
        {
            this.Worker = worker;
            // Success is set true only at the very end, so every early return leaves it false.
            this.Success = false;

            this.progress = 0;

            ReportProgress(this.progress++, "Script Item: Read/Write Register(s)");
            ReportProgress(this.progress++, "Validating Parameters...");
            ReportProgress(this.progress++, "Register Action: {0}", this.CommandId);

            // A product that cannot be resolved is reported and ends the run without an exception,
            // unlike an unknown hardware component below.
            this.Product = (LandeNex)Script.GetAttributeValue(this.Line, CommandName, AttributeProduct, this.ProductVar, "", typeof(LandeNex), null);

            if (Product == null)
            {
                ReportProgress(this.progress++, "Product not found: {0}", this.ProductVar);
                return;
            }

            this.Interface = (byte)Script.GetAttributeValue(this.Line, CommandName, AttributeInterface, this.InterfaceVar, "", typeof(byte), null);
            this.Component = (byte)Script.GetAttributeValue(this.Line, CommandName, AttributeComponent, this.ComponentVar, "", typeof(byte), null);

            // The external component id is resolved only for switch-main products, defaulting to
            // 0.
            if (this.Product.IsSwitchMain)
            {
                this.ExternalComponentId = (byte)Script.GetAttributeValue(this.Line, CommandName, AttributeExternalComponentId, this.ExternalComponentIdVar, "", typeof(byte), 0);
            }

            this.HardwareComponent = Product.FindHardwareComponent(this.Interface, this.Component, this.ExternalComponentId);

            if (HardwareComponent == null)
            {
                // This message labels Component as "address".
                throw new ScriptException(string.Format("Script Fail line {0}: Unrecognized hardware component (interface: {1} address: {2} external component id: {3})", Line, Interface, Component, ExternalComponentId));
            }

            this.Address = (Int16)Script.GetAttributeValue(this.Line, CommandName, AttributeAddress, this.AddressVar, "", typeof(Int16), null);
            
            // Cleared so that a rerun does not append to bytes left from an earlier run.
            this.Data.Clear();
            if (this.CommandId == ECommandId.Write)
            {
                // The runtime type of the evaluated value decides the conversion. A string is
                // parsed by StringToByteArray, a byte becomes one byte, and Int16 and Int32 go
                // through their helpers. Any other type ends the run.
                object val = Script.EvaluateVariableExpression(this.Line, CommandName, this.DataVar, "");

                if (val is string)
                {
                    this.Data.AddRange(ConversionHelper.StringToByteArray((string)val, true));
                }
                else if (val is byte)
                {
                    this.Data.Add((byte)val);
                }
                else if (val is Int16)
                {
                    this.Data.AddRange(ConversionHelper.Int16ToByteArray((Int16)val));
                }
                else if (val is Int32)
                {
                    this.Data.AddRange(ConversionHelper.Int32ToByteArray((Int32)val, false));
                }
                else
                {
                    ReportProgress(this.progress++, "Unable to convert data to an array of bytes");
                    return;
                }

                ReportProgress(this.progress++, "Data to write found: {0}", ConversionHelper.BytesArrayToString(Data.ToArray(), 0, 0, " "));

                // For a write, Count is the number of data bytes. Three data bytes give Count 3.
                this.Count = (byte)this.Data.Count();
            }
            else
            {
                // For a read, Count defaults to 1 register and Direction defaults to Right.
                this.Count = (byte)Script.GetAttributeValue(this.Line, CommandName, AttributeCount, this.CountVar, "", typeof(byte), 1);
                this.Direction = (EDirection)Script.GetAttributeValue(this.Line, CommandName, AttributeDirection, this.DirectionVar, "", typeof(EDirection), EDirection.Right);
            }

            ReportProgress(this.progress++, "Parameters Validation Successful!");

            // Pack must run before the HidCommand is built, because it fills DataOut.
            this.Pack();

            HidCommand command = new HidCommand(Product.Hid, this.DataOut.ToArray(), 0, this.WaitOverride);

            command.Compile();

            // Waits LatencyWait milliseconds before sending, but only when the value is positive.
            if (HardwareComponent.LatencyWait > 0)
            {
                Thread.Sleep(HardwareComponent.LatencyWait);
            }

            command.Execute();

            this.Log = command.TxtLog;

            // Replaced rather than appended, because Unpack reads DataIn at fixed indexes from 0.
            this.DataIn.Clear();
            this.DataIn.AddRange(command.Input);

            // An address or error-byte failure in Unpack is reported and leaves Success false.
            if (this.Unpack() == false)
            {
                ReportProgress(this.progress++, "Unable to unpack the device reply");
                return;
            }

            string data;

            if (this.CommandId == ECommandId.Read)
            {
                // The read bytes are formatted in chunks of RegisterDataSize bytes, one chunk per
                // register.
                data = ConversionHelper.BytesArrayChunkToString(this.Data.ToArray(), HardwareComponent.RegisterDataSize);
                ReportProgress(progress++, "Data Read: {0}", data);

                // The result goes into a script variable only when DataVar contains "$". Otherwise
                // it is only reported.
                if(DataVar.Contains("$"))
                {
                    Script.SetVariable(this.DataVar, data, null);
                }
            }
            else //Write
            {
                ReportProgress(progress++, "Data Written.");
            }

            this.Success = true;

            return;
        }

        /// <summary>
        /// base.Pack lays down the header first, and the fields below are appended after it in the
        /// order the device expects.
        /// </summary>
        public override bool Pack()
        {
            if (base.Pack() == false)
            {
                return false;
            }

            //Byte@7 = AddressHigh
            //Byte@8 = AddressLow
            //If register address is Int8 (and not Int16 or uses multiple pages (15-8 is offset)) than we will have Byte@7 = Offset and Byte@8 = Register, if address is single data byte, we also copy address to Byte@7

            if (this.HardwareComponent.IsMultiPage || this.HardwareComponent.RegisterAddressSize == 1)
            {
                // A multi-page address is split by Eeprom.ExtractOffset into an offset byte and an
                // address byte. A one-byte address is sent as the component address followed by
                // the low byte of Address.
                if (HardwareComponent.IsMultiPage)
                {
                    byte offset;
                    byte address;

                    Eeprom.ExtractOffset(this.Address, out offset, out address);

                    DataOut.Add(offset);
                    DataOut.Add(address);
                }
                else
                {
                    DataOut.Add(HardwareComponent.ComponentAddress);
                    DataOut.Add((byte)this.Address);
                }
            }
            else
            {
                // A two-byte address is sent high byte first. Address 0x1234 gives 0x12 then 0x34.
                DataOut.Add((byte)(this.Address >> 8));
                DataOut.Add((byte)this.Address);
            }

            //Byte@DataSize = DataLength Read (If HardwareComponent.SupportsSubComponents) + 1 bytes of subcomponent id
            //Byte@DataSize = DataLength Read (If !HardwareComponent.SupportsSubComponents)

            if (HardwareComponent.SupportsSubComponents)
            {
                // The length counts the subcomponent id byte too. Count 2 with RegisterDataSize 2
                // gives 5. The cast keeps only the low 8 bits.
                DataOut.Add((byte)((Count * HardwareComponent.RegisterDataSize) + 1));
                DataOut.Add((byte)HardwareComponent.SubComponentId);
            }
            else
            {
                if (CommandId == ECommandId.Read)
                {
                    // The read length is in bytes, not registers. Count 3 with RegisterDataSize 2
                    // gives 6.
                    DataOut.Add((byte)(Count * HardwareComponent.RegisterDataSize));
                }
                else
                {
                    // The write length is the actual number of data bytes.
                    DataOut.Add((byte)Data.Count());
                }
            }
            
            if (CommandId == ECommandId.Write)
            {
                DataOut.AddRange(this.Data);
            }

            // Called after every field is appended, so it sees the complete DataOut.
            PreparePacket();

            return true;
        }

        public override bool Unpack()
        {
            // The base checks run first. If they fail, none of the fixed-index reads below happen.
            if (base.Unpack() == false)
            {
                return false;
            }

            int InputCount = this.DataIn[0]; //Number of Bytes in Payload (DataIn[0]) includes Register Address High, Register Address Low and Status Errors bytes (First 5 Bytes of DataIn) and system counts the data ends with checksum

            Int16 registerAddress = 0;

            // The address is rebuilt from DataIn[2] and DataIn[3] the same way Pack split it. For
            // a one-byte address only DataIn[3] is compared, so the component address byte is not
            // checked.
            if (this.HardwareComponent.IsMultiPage || this.HardwareComponent.RegisterAddressSize == 1)
            {
                if (this.HardwareComponent.IsMultiPage)
                {
                    Eeprom.InsertOffset(this.DataIn[2], this.DataIn[3], out registerAddress);
                }
                else
                {
                    registerAddress = this.DataIn[3];
                }
            }
            else
            {
                registerAddress = ConversionHelper.ByteArrayToInt16(new byte[] { this.DataIn[2], this.DataIn[3] });
            }

            // A reply for a different register is logged and rejected.
            if (registerAddress != this.Address)
            {
                this._log.AppendFormatLine("Register Address received ({0}) is not the same as the register address send ({1})", registerAddress, this.Address);
                return false;
            }

            // DataIn[4] is the device's error byte. ValidateErrorByte decides whether the reply is
            // accepted.
            byte SelfTestErrByte1 = this.DataIn[4];

            if (this.ValidateErrorByte(SelfTestErrByte1) == false)
            {
                return false;
            }

            // The data starts at index 5, but the payload length counts one more header byte than
            // precedes the data. With InputCount 10 and no subcomponent, 4 data bytes are read
            // from DataIn[5] to DataIn[8].
            int HeaderLength = 6; //Byte[0] = PayloadLength, Byte[1] = Status, Byte[2] = RegAddressHigh
            int ReceivedDataStartOffset = 5;

            // A subcomponent id byte shifts both values by one: the header becomes 7 and the data
            // starts at 6.
            if (this.HardwareComponent.SupportsSubComponents)
            {
                HeaderLength++;
                ReceivedDataStartOffset++;
            }

            if (this.CommandId == ECommandId.Read)
            {
                int ReceivedDataLength = InputCount - HeaderLength;

                // A length mismatch is only logged and does not fail Unpack. The bytes actually
                // received are still copied.
                if (ReceivedDataLength != (Count * HardwareComponent.RegisterDataSize))
                {
                    // Makes the error message start on its own log line.
                    if (Log.EndsWith(Environment.NewLine) == false)
                    {
                        this._log.AppendLine();
                    }

                    this._log.AppendFormatLine("Error: Input Read data count ({0}) is not the desired one ({1})", ReceivedDataLength, Count * HardwareComponent.RegisterDataSize);
                }

                this.Data.Clear();

                // If ReceivedDataLength is zero or negative, nothing is copied and Data stays
                // empty.
                for (int i = 0; i < ReceivedDataLength; i++)
                {
                    this.Data.Add(this.DataIn[ReceivedDataStartOffset + i]);
                }
            }

            // Writes reach this point with Data unchanged, because only reads copy reply bytes.
            return true;
        }
    }
}
