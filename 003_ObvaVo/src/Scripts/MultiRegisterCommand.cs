/*
 * Builds, sends and decodes script commands that read or write a run of device registers through a
 * HID packet. The factory methods turn an XML script element, or direct arguments, into a command:
 * they resolve the product and hardware component and parse any literal write value. The address
 * text is kept as an expression and resolved only when Run executes. Run then settles the address,
 * byte count and direction from script variables. Pack serialises the header, address, length and
 * write bytes into DataOut, the HID exchange fills DataIn, and Unpack checks the echoed address
 * and error byte before copying read bytes into Data. The DataAs* and RevDataAs* properties view
 * Data as big-endian or byte-reversed numbers and carry read values back into script variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Scripts
{
    /// <summary>
    /// Register access command whose settings live in the inherited Attributes dictionary. The
    /// typed properties below, Pack and Run all read and write those same entries, so a change made
    /// through one path is seen by the others.
    /// </summary>
    public class MultiRegisterCommand : HardwareCommand
    {
        /// <summary>
        /// Name of script command that reads one or more bytes
        /// </summary>
        public const string ReadCommandName = "Read";

        /// <summary>
        /// Name of script command that writes a byte array starting from a device address. Auto incremented addresses on multi-byte registers.
        /// </summary>
        public const string WriteCommandName = "Write";

        /// <summary>
        /// Name of script command that reads one or more bytes
        /// </summary>
        public const string MultiReadCommandName = "MultiRead";

        /// <summary>
        /// Name of script command that writes a byte array starting from a device address. No address increment on multi-byte registers.
        /// </summary>
        public const string MultiWriteCommandName = "MultiWrite";

        /// <summary>
        /// Attribute keys shared by the XML script parser and the Attributes dictionary. The
        /// constructor fills these entries, and Pack and Run read them back.
        /// </summary>
        public const string AttributeProduct = "product";
        public const string AttributeInterface = "interface";
        public const string AttributeComponent = "component";
        public const string AttributeAddress = "address";
        public const string AttributeCount = "count";
        public const string AttributeDirection = "direction";
        public const string AttributeExternalComponentId = "externalComponentId";

        /// <summary>
        /// Holds the product's serial number as a hex string without spaces, or "selection" when
        /// the constructor was given no product.
        /// </summary>
        public string ProductPolicy
        {
            set { Attributes[AttributeProduct] = value; }
            get { return (string)Attributes[AttributeProduct]; }
        }


        /// <summary>
        /// Typed accessors over Attributes. Each getter unboxes the stored object, so the value
        /// stored under a key must be exactly the cast type, or the getter throws
        /// InvalidCastException.
        /// </summary>
        public byte Interface
        {
            set { Attributes[AttributeInterface] = value; }
            get { return (byte)Attributes[AttributeInterface]; }
        }

        /// <summary>
        /// Reads and writes the entry under the component key, which is the same entry Pack copies
        /// into HardwareComponent.ComponentAddress.
        /// </summary>
        public byte TabCount
        {
            set { Attributes[AttributeComponent] = value; }
            get { return (byte)Attributes[AttributeComponent]; }
        }

        /// <summary>
        /// Base register address. Pack encodes it into the packet, and Unpack compares the address
        /// echoed by the device against it.
        /// </summary>
        public short Address
        {
            set { Attributes[AttributeAddress] = value; }
            get { return (short)Attributes[AttributeAddress]; }
        }

        /// <summary>
        /// Length stored under the count key. After the XML factory and Run, it holds a byte count,
        /// that is, registers times RegisterDataSize.
        /// </summary>
        public byte Count
        {
            set { Attributes[AttributeCount] = value; }
            get { return (byte)Attributes[AttributeCount]; }
        }
        /// <summary>
        /// Right selects the big-endian DataAs* views and the helper's byte order for literal
        /// values. Left selects the byte-reversed RevDataAs* views and reversed literal arrays.
        /// </summary>
        public EDirection Direction
        {
            set { Attributes[AttributeDirection] = value; }
            get { return (EDirection)Attributes[AttributeDirection]; }
        }

        /// <summary>
        /// The constructor sets this only when the component supports sub-components. Pack then
        /// sends it right after the length byte.
        /// </summary>
        public byte ExternalComponentId
        {
            set { Attributes[AttributeExternalComponentId] = value; }
            get { return (byte)Attributes[AttributeExternalComponentId]; }
        }

        /// <summary>
        /// Register bytes: the outgoing payload for writes, and the bytes filled from the response
        /// for reads. Its length drives Pack's length byte and decides which typed view applies.
        /// </summary>
        public List<byte> Data { get; set; }
        /// <summary>
        /// Address text from the script: a literal, a variable name or an "a:b" range, resolved by
        /// Run before each execution. It stays null for commands built by the direct factories, so
        /// Run then keeps the constructor's address.
        /// </summary>
        public string AddressVariableName { get; set; }

        /// <summary>
        /// Text form of Data, used by DataAsString. Setting it replaces Data with the bytes
        /// ConversionHelper parses from the text, so Data's length follows the text.
        /// </summary>
        public override string ValueString
        {
            get
            {
                return ConversionHelper.BytesArrayToString(Data.ToArray(), 0, 0, " ");
            }
            set
            {
                Data = ConversionHelper.StringToByteArray(value, true).ToList();
            }
        }

        /// <summary>
        /// Script path for Read elements. It delegates to the XML-driven CreateCommand with the
        /// read command id and description.
        /// </summary>
        public static MultiRegisterCommand CreateReadCommand(
            ValvalinViewModel mvm,
            XPathNavigator nav,
            ref int line,
            LandeNex currentProduct,
            Script script)
        {
            return CreateCommand(mvm, nav, ref line, currentProduct, ReadCommandName, "Read one or more register(s)", ECommandId.Read, script);
        }

        /// <summary>
        /// Direct path used from code. The count is taken as a byte count as given, not multiplied
        /// by RegisterDataSize, and Data starts as that many zero bytes.
        /// </summary>
        public static MultiRegisterCommand CreateReadCommand(LandeNex product, HardwareComponent hardwareComponent, short address, int count, Script script = null)
        {
            return CreateCommand(ReadCommandName, "Read one or more register(s)", product, hardwareComponent, ECommandId.Read, address, count, null, script);
        }

        public static MultiRegisterCommand CreateWriteCommand(
            ValvalinViewModel mvm,
            XPathNavigator nav,
            ref int line,
            LandeNex currentProduct,
            Script script)
        {
            return CreateCommand(mvm, nav, ref line, currentProduct, WriteCommandName, "Write one or multiple register(s)", ECommandId.Write, script);
        }

        /// <summary>
        /// Returns null instead of a command when no data is given. Otherwise the payload length
        /// becomes the byte count.
        /// </summary>
        public static MultiRegisterCommand CreateWriteCommand(LandeNex product, HardwareComponent hardwareComponent, short address, byte[] data, Script script = null)
        {
            if (data == null) { return null; }
            return CreateCommand(WriteCommandName, "Write one ore multiple register(s)", product, hardwareComponent, ECommandId.Write, address, data.Count(), data, script);
        }

        public static MultiRegisterCommand CreateCommand(string commandName, string description, LandeNex product, HardwareComponent hardwareComponent, ECommandId commandId, short baseAddress, int size, byte[] data, Script script)
        {
            MultiRegisterCommand intelCommand = new MultiRegisterCommand(commandName, 0, description, product, hardwareComponent, commandId, baseAddress, size, EDirection.Right, script);
            if (commandId == ECommandId.Write)
            {
                intelCommand.Data = data.ToList();
            }
            return intelCommand;
        }

        /// <summary>
        /// Parses one script element into a command in a fixed order: product, hardware component,
        /// address text, count and direction, then the write value. Attribute values pass through
        /// the script's GetAttributeValue before use. Lookup failures throw exceptions that carry
        /// the script line.
        /// </summary>
        public static MultiRegisterCommand CreateCommand(
            ValvalinViewModel mvm,
            XPathNavigator nav,
            ref int line,
            LandeNex currentProduct,
            string commandName,
            string description,
            ECommandId commandId,
            Script script)
        {
            //----------------------------------------------------------------
            // Get product
            //----------------------------------------------------------------
            string productString = nav.GetAttribute(AttributeProduct, "");
            // An empty product attribute means the currently selected product. A non-empty value
            // is first resolved through the script before being matched below.
            if (productString.Count() > 0)
            {
                productString = (string)script.GetAttributeValue(line, commandName, AttributeProduct, productString, "", typeof(string));
            }
            else
            {
                productString = "selection";
            }
            LandeNex product = null;
            // The keywords RX, TX and switch pick the first cached product with the matching
            // family flag. Any other text must equal a product's serial number string exactly, or
            // the lookup yields null and throws.
            if (productString == "selection")
            {
                product = currentProduct;
            }
            else if (productString == "RX")
            {
                product = mvm.ProductFactory.CachedLandeNexs.Find(p => p.IsRubyFamily == true);
            }
            else if (productString == "TX")
            {
                product = mvm.ProductFactory.CachedLandeNexs.Find(p => p.IsTitanFamily == true);
            }
            else if (productString == "switch")
            {
                product = mvm.ProductFactory.CachedLandeNexs.Find(p => p.IsSwitchMain == true);
            }
            else
            {
                product = mvm.ProductFactory.CachedLandeNexs.Find(p => p.SerialNumber.SerialNumberString == productString);
            }
            if (product == null)
            {
                throw new CommandException(commandName, line, AttributeProduct, "Not found");
            }

            //----------------------------------------------------------------
            // Get hardware component
            //----------------------------------------------------------------
            int componentInterface = (int)script.GetAttributeValue(line, commandName, AttributeInterface, nav.GetAttribute(AttributeInterface, ""), "", typeof(int));
            // The component attribute is the component's bus address. The external component id
            // falls back to -1 when absent. All three values are cast to byte and together select
            // the component on the product.
            int mainAddress = (int)script.GetAttributeValue(line, commandName, AttributeComponent, nav.GetAttribute(AttributeComponent, ""), "", typeof(int));
            int externalId = (int)script.GetAttributeValue(line, commandName, AttributeExternalComponentId, nav.GetAttribute(AttributeExternalComponentId, ""), "", typeof(int), -1);
            HardwareComponent hardwareComponent = product.FindHardwareComponent((byte)componentInterface, (byte)mainAddress, (byte)externalId);
            if (hardwareComponent == null)
            {
                throw new ScriptException(string.Format("Script Fail line {0}: Unrecognized hardware component (interface: {1} address: {2} external component id: {3})", line, componentInterface, mainAddress, externalId));
            }

            //----------------------------------------------------------------
            // Address Management
            //----------------------------------------------------------------
            string mainAddressString = nav.GetAttribute(AttributeAddress, "");
            // The address is required but kept as text. It may be a variable or a range
            // expression, which Run resolves when the command executes.
            if (mainAddressString.Count() == 0)
            {
                throw new CommandException(commandName, line, AttributeAddress, "<empty>");
            }

            // When component = 24c64 or 24AA64 the address in memory is multi page. So we need to insert our offset at attribute bit 8 in order to have
            // the proper address.
            if (hardwareComponent.IsMultiPage && hardwareComponent.ComponentAddress != mainAddress)
            {
                // Runs only for a multi-page component whose script component value differs from
                // its own ComponentAddress. The address text is parsed as a plain decimal short,
                // InsertOffset merges the component value into it, and the result replaces the
                // text as four uppercase hex digits. Text that is not a decimal short, such as a
                // variable name, is left untouched.
                short address = 0;
                if (short.TryParse(mainAddressString, out address))
                {
                    Eeprom.InsertOffset((byte)mainAddress, (byte)address, out address);
                    mainAddressString = address.ToString("X4");
                }
            }

            short baseAddress = 0;
            string mainAddressVariableName = "";
            // count starts at 1, so the count attribute (default 1) is read here. The direction
            // attribute is parsed only when more than one register is requested. Direction stays
            // Right if the text is not an EDirection name.
            int count = 1;
            EDirection direction = EDirection.Right;
            mainAddressVariableName = mainAddressString;
            if (count == 1)
            {
                count = (int)script.GetAttributeValue(line, commandName, AttributeCount, nav.GetAttribute(AttributeCount, ""), "", typeof(int), 1);
                if (count > 1)
                {
                    string directionString = (string)script.GetAttributeValue(line, commandName, AttributeDirection, nav.GetAttribute(AttributeDirection, ""), "", typeof(string), "Right");
                    if (directionString.Count() > 0)
                    {
                        Enum.TryParse<EDirection>(directionString, out direction);
                    }
                }
            }
            // Converts registers to bytes. For example, count 2 on a component with
            // RegisterDataSize 2 gives 4 bytes, which then picks the numeric width for a $ write
            // value.
            count *= hardwareComponent.RegisterDataSize;

            byte[] staticData = null;
            // For writes, the element's text is the value. A $ expression is evaluated, d and h
            // prefixes give decimal or hex numbers of 32, 24 or 16 bits, and anything else is
            // parsed as a byte string. For Left, the bytes the helper produces are reversed.
            if (commandId == ECommandId.Write)
            {
                try
                {
                    // $ is tested first, so any text containing $ is treated as an expression even
                    // if it also contains a prefix such as d16:.
                    if (nav.Value.Contains("$"))
                    {
                        int varValue = (int)script.EvaluateVariableExpression(line, commandName, nav.Value, "");
                        // The width follows the byte count: 1 gives a byte, 2 a short and 3 an
                        // Int24. A count of 4 or more still yields the 4-byte Int32 array.
                        switch (count)
                        {
                            case 1:
                                staticData = new byte[] { (byte)varValue };
                                break;
                            case 2:
                                staticData = direction == EDirection.Right ? ConversionHelper.Int16ToByteArray((short)varValue) : ConversionHelper.Int16ToByteArray((short)varValue).Reverse().ToArray();
                                break;
                            case 3:
                                staticData = direction == EDirection.Right ? ConversionHelper.Int24ToByteArray(varValue) : ConversionHelper.Int24ToByteArray(varValue).Reverse().ToArray();
                                break;
                            default:
                                staticData = direction == EDirection.Right ? ConversionHelper.Int32ToByteArray(varValue) : ConversionHelper.Int32ToByteArray(varValue).Reverse().ToArray();
                                break;
                        }
                    }
                    else if (nav.Value.Contains("d32:"))
                    {
                        // The value after the four-character prefix is parsed; for example,
                        // "d16:300" parses 300 into a 16-bit array.
                        string decString = nav.Value.Substring(4);
                        staticData = direction == EDirection.Right ? ConversionHelper.Int32ToByteArray(int.Parse(decString)) : ConversionHelper.Int32ToByteArray(int.Parse(decString)).Reverse().ToArray();
                    }
                    else if (nav.Value.Contains("h32:"))
                    {
                        string hexString = nav.Value.Substring(4);
                        staticData = direction == EDirection.Right ? ConversionHelper.Int32ToByteArray(int.Parse(hexString, NumberStyles.HexNumber)) : ConversionHelper.Int32ToByteArray(int.Parse(hexString, NumberStyles.HexNumber)).Reverse().ToArray();
                    }
                    else if (nav.Value.Contains("d24:"))
                    {
                        string decString = nav.Value.Substring(4);
                        staticData = direction == EDirection.Right ? ConversionHelper.Int24ToByteArray(int.Parse(decString)) : ConversionHelper.Int24ToByteArray(int.Parse(decString)).Reverse().ToArray();
                    }
                    else if (nav.Value.Contains("h24:"))
                    {
                        string hexString = nav.Value.Substring(4);
                        staticData = direction == EDirection.Right ? ConversionHelper.Int24ToByteArray(int.Parse(hexString, NumberStyles.HexNumber)) : ConversionHelper.Int24ToByteArray(int.Parse(hexString, NumberStyles.HexNumber)).Reverse().ToArray();
                    }
                    else if (nav.Value.Contains("d16:"))
                    {
                        string decString = nav.Value.Substring(4);
                        staticData = direction == EDirection.Right ? ConversionHelper.Int16ToByteArray(short.Parse(decString)) : ConversionHelper.Int16ToByteArray(short.Parse(decString)).Reverse().ToArray();
                    }
                    else if (nav.Value.Contains("h16:"))
                    {
                        string hexString = nav.Value.Substring(4);
                        staticData = direction == EDirection.Right ? ConversionHelper.Int16ToByteArray(short.Parse(hexString, NumberStyles.HexNumber)) : ConversionHelper.Int16ToByteArray(short.Parse(hexString, NumberStyles.HexNumber)).Reverse().ToArray();
                    }
                    else
                    {
                        // Plain byte string. Its parsed length becomes Data's length, whatever the
                        // count attribute says.
                        staticData = ConversionHelper.StringToByteArray(nav.Value, true);
                    }
                }
                catch (Exception)
                {
                    // Any parse, overflow or evaluation error is reported as an invalid write
                    // value for this line. For example, "h16:12345" exceeds a short and lands
                    // here.
                    throw new CommandException(commandName, line, "value", "Invalid byte array for write command");
                }
            }

            // COMMAND
            MultiRegisterCommand command = new MultiRegisterCommand(commandName, line, description, product, hardwareComponent, commandId, baseAddress, count, direction, script);
            // The constructor was given address 0. The real address comes from AddressVariableName
            // in Run, which overwrites the address, count and direction attributes before packing.
            command.AddressVariableName = mainAddressVariableName;

            if (commandId == ECommandId.Write)
            {
                // For writes, Data is the parsed value, so its length can differ from the count
                // attribute. A $ value is also remembered, so Run can re-read the variable at
                // execution time.
                command.Data = staticData.ToList();
                if (nav.Value.Contains("$")) { command.ValueVariableName = nav.Value; }
            }
            else
            {
                // A read into a $ variable declares that variable with 0, so later script lines
                // can reference it before the value arrives. Indexed targets containing [ are
                // rejected.
                if (nav.Value.Contains("$"))
                {
                    if (nav.Value.Contains("[")) { throw new CommandException("Can't assign an array"); }
                    command.ValueVariableName = nav.Value.Trim();
                    script.SetVariable(command.ValueVariableName, 0);
                }
            }

            return command;
        }

        /// <summary>
        /// Seeds every attribute the accessors and Pack rely on, with display formats for script
        /// output, and sizes Data to registerCount zero bytes. The sub-component id entry exists
        /// only when the component supports sub-components, which Pack tests with ContainsKey.
        /// </summary>
        protected MultiRegisterCommand(string commandName, int line, string description, LandeNex product, HardwareComponent hardwareComponent, ECommandId commandId, short baseAddress, int registerCount, EDirection direction, Script script)
            : base(commandName, line, description, product, hardwareComponent, commandId, script)
        {
            string serialNumberString = product == null ? "selection" : ConversionHelper.BytesArrayToStringNoSpace(product.SerialNumber.Binary);
            Attributes[AttributeProduct] = serialNumberString;
            Attributes[AttributeInterface] = hardwareComponent.ComponentInterface;
            AttributesFormat[AttributeInterface] = ":x2";
            Attributes[AttributeComponent] = hardwareComponent.ComponentAddress;
            AttributesFormat[AttributeComponent] = ":x2";
            if (hardwareComponent.SupportsSubComponents)
            {
                Attributes[AttributeExternalComponentId] = hardwareComponent.SubComponentId;
                AttributesFormat[AttributeExternalComponentId] = ":x2";
            }
            Attributes[AttributeAddress] = baseAddress;
            AttributesFormat[AttributeAddress] = ":x4";
            Attributes[AttributeCount] = registerCount;
            AttributesFormat[AttributeCount] = ":d";
            Attributes[AttributeDirection] = direction;
            Data = new List<byte>(new byte[registerCount]);
        }

        public override bool Pack()
        {
            // An empty Data leaves nothing to send or receive, so packing fails before touching
            // DataOut.
            if (Data.Count() < 1)
            {
                return false;
            }

            // Take care of command input
            {
                // Copies the attribute values onto the HardwareComponent object before base.Pack,
                // so edits made to the attributes reach the component. This mutates the component
                // object itself, not a copy held by the command.
                if (Attributes.ContainsKey(AttributeComponent))
                {
                    HardwareComponent.ComponentAddress = Convert.ToByte(Attributes[AttributeComponent]);
                }

                if (Attributes.ContainsKey(AttributeExternalComponentId))
                {
                    HardwareComponent.SubComponentId = Convert.ToByte(Attributes[AttributeExternalComponentId]);
                }

                if (Attributes.ContainsKey(AttributeInterface))
                {
                    HardwareComponent.ComponentInterface = Convert.ToByte(Attributes[AttributeInterface]);
                }
            }

            if (!base.Pack())
            {
                return false;
            }


            // Two address bytes follow base.Pack's output. A multi-page part splits Address with
            // ExtractOffset. A part with 1-byte register addresses sends its component address,
            // then the low byte. Others send Address high byte first, so 0x1234 goes out as 0x12,
            // 0x34. Unpack reads these back from DataIn[2] and DataIn[3].
            if (HardwareComponent.IsMultiPage || HardwareComponent.RegisterAddressSize == 1)
            {
                if (HardwareComponent.IsMultiPage)
                {
                    // straitforward for now. I decided to use two byte always.
                    byte i2cid, address;
                    Eeprom.ExtractOffset(Address, out i2cid, out address);
                    DataOut.Add(i2cid);
                    DataOut.Add(address);
                }
                else
                {
                    DataOut.Add(HardwareComponent.ComponentAddress);
                    DataOut.Add((byte)Address);
                }
            }
            else
            {
                DataOut.Add((byte)(Address >> 8));
                DataOut.Add((byte)Address);
            }

            // The length byte counts Data plus the sub-component id byte when there is one; for
            // example, 4 data bytes give 5, followed by the id. The count is cast to byte.
            if (HardwareComponent.SupportsSubComponents)
            {
                DataOut.Add((byte)(Data.Count() + 1));
                DataOut.Add((byte)HardwareComponent.SubComponentId);
            }
            else
            {
                DataOut.Add((byte)Data.Count());
            }
            // Only writes carry the payload. A read sends just the length, and the device returns
            // the bytes.
            if (CommandId == ECommandId.Write)
            {
                foreach (byte b in Data)
                {
                    DataOut.Add(b);
                }
            }
            // PreparePacket finishes the packet from DataOut, so every byte must already be added.
            PreparePacket();
            return true;
        }

        public override bool Unpack()
        {
            // Decodes DataIn with the same layout Pack uses: echoed address at indices 2 and 3,
            // error byte at index 4, and data after the header.
            if (Data.Count() < 1)
            {
                return false;
            }

            if (!base.Unpack())
            {
                return false;
            }
            short registerAddress = 0;
            // Rebuilds the echoed address the way Pack split it. For 1-byte register addresses,
            // DataIn[2] holds the component address, so only DataIn[3] is the register.
            if (HardwareComponent.IsMultiPage || HardwareComponent.RegisterAddressSize == 1)
            {
                if (HardwareComponent.IsMultiPage)
                {
                    Eeprom.InsertOffset(DataIn[2], DataIn[3], out registerAddress);
                }
                else
                {
                    registerAddress = (byte)DataIn[3];
                }
            }
            else
            {
                registerAddress = ConversionHelper.ByteArrayToInt16(new byte[] { DataIn[2], DataIn[3] });
            }

            // An echoed address that differs from Address logs both values and fails the command.
            if (registerAddress != Address)
            {
                _log.AppendFormatLine("Register Address received ({0}) is not the same as the register address send ({1})", registerAddress, Address);
                return false;
            }
            // DataIn[4] is the device's status byte; ValidateErrorByte decides whether it counts
            // as a failure.
            byte error = DataIn[4];

            if (!ValidateErrorByte(error))
            {
                return false;
            }
            // byteCount is the number of non-data bytes included in the response total at
            // DataIn[0]: 6, or 7 with a sub-component id. Data starts at index 5 or 6. For
            // example, DataIn[0] = 8 with no sub-component gives 2 data bytes, at DataIn[5] and
            // DataIn[6].
            int byteCount = 6;
            int dataIndex = 5;
            if (HardwareComponent.SupportsSubComponents)
            {
                byteCount++;
                dataIndex++;
            }
            if (CommandId == ECommandId.Read)
            {
                int byteCountIn = DataIn[0];

                // A count that differs from Data's size is logged as an error but does not fail
                // the command. The loop still copies dataCountExpected bytes into Data.
                int dataCountExpected = byteCountIn - byteCount;
                if (dataCountExpected != Data.Count())
                {
                    if (!Log.EndsWith(Environment.NewLine))
                    {
                        _log.AppendLine();
                    }
                    _log.AppendFormatLine("Error: Input Read data count ({0}) is not the desired one ({1})", dataCountExpected, Data.Count());
                }
                for (int i = 0; i < dataCountExpected; i++)
                {
                    Data[i] = DataIn[dataIndex + i];
                }
            }
            return true;
        }

        /// <summary>
        /// Formats Data as two-digit uppercase hex bytes separated by spaces; for example, {0x01,
        /// 0xAB} gives "01 AB". An empty Data gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            foreach (byte b in Data)
            {
                if (result.Count() != 0)
                {
                    result += " ";
                }
                result += b.ToString("X2");
            }
            return result;
        }

        /// <summary>
        /// Turns an address expression into a base address, register count and direction. "a:b" or
        /// "a-&gt;b" evaluates both ends: "4:7" gives base 4, count 4, Right, and "7-&gt;4" gives
        /// base 4, count 4, Left. Equal ends take the Left branch with count 1. Any other text is
        /// one evaluated address, with count 1 and Right. The count is in registers, not bytes.
        /// </summary>
        protected void NormalizeAddress(int line, string commandName, string addressExpression, out short baseAddress, out int count, out EDirection direction)
        {
            if (addressExpression.Contains(":") || addressExpression.Contains("->"))
            {
                string[] adds = addressExpression.Split(new string[] { ":", "->" }, StringSplitOptions.RemoveEmptyEntries);
                int a = (int)Script.EvaluateVariableExpression(line, commandName, adds[0], "");
                int b = (int)Script.EvaluateVariableExpression(line, commandName, adds[1], "");
                if (a < b)
                {
                    direction = EDirection.Right;
                    baseAddress = (short)a;
                    count = b - a + 1;
                }
                else
                {
                    direction = EDirection.Left;
                    baseAddress = (short)b;
                    count = a - b + 1;
                }
                return;
            }
            direction = EDirection.Right;
            int baseAdd = (int)Script.EvaluateVariableExpression(line, commandName, addressExpression, "");
            baseAddress = (short)baseAdd;
            count = 1;
        }

        public override void Run(BackgroundWorker worker)
        {
            // Resets the break flag, log and success flag, so nothing from an earlier execution of
            // this object carries into this one.
            BreakPending = false;
            _log.Clear();
            Success = false;
            // variables is null for commands without a script. In that case, neither the address
            // resolution nor the value variable step below runs.
            Dictionary<string, object> variables = Script != null ? Script.GetVariables() : null;

            // Address resolution runs only when AddressVariableName is set and variables exist. A
            // variable holding a string is read as a range or a single address, and a variable
            // holding a number is the address itself. Text that is not a variable name is
            // evaluated directly.
            if (AddressVariableName != null && AddressVariableName.Count() > 0 && variables != null)
            {
                short baseAddress;
                int count;
                EDirection direction;
                if (variables.ContainsKey(AddressVariableName))
                {
                    if (variables[AddressVariableName] is string)
                    {
                        string str = (string)variables[AddressVariableName];
                        NormalizeAddress(0, Name, str, out baseAddress, out count, out direction);
                        // A single address keeps the length from the count attribute, which is in
                        // bytes, so it is divided by RegisterDataSize back to registers before the
                        // multiplication below. For example, 4 bytes with a register size of 2
                        // gives 2 registers.
                        if (count == 1)
                        {
                            count = (int)(Attributes[AttributeCount]) / HardwareComponent.RegisterDataSize;
                            direction = (EDirection)(Attributes[AttributeDirection]);
                        }
                    }
                    else
                    {
                        // Convert.ToInt32 accepts any numeric variable type. The direction is
                        // forced to Right on this branch.
                        baseAddress = (short)Convert.ToInt32(variables[AddressVariableName]);
                        count = (int)(Attributes[AttributeCount]) / HardwareComponent.RegisterDataSize;
                        direction = EDirection.Right;
                    }
                }
                else
                {
                    NormalizeAddress(0, Name, AddressVariableName, out baseAddress, out count, out direction);
                    if (count == 1)
                    {
                        count = (int)(Attributes[AttributeCount]) / HardwareComponent.RegisterDataSize;
                        direction = (EDirection)(Attributes[AttributeDirection]);
                    }
                }
                // Converts back to bytes, then stores the result so Pack sees the resolved values.
                // For example, range "4:5" with RegisterDataSize 2 gives 4 bytes at base 4. Reads
                // resize Data to that length, while writes keep the Data built from the value.
                count *= HardwareComponent.RegisterDataSize;

                Attributes[AttributeAddress] = baseAddress;
                Attributes[AttributeCount] = count;
                Attributes[AttributeDirection] = direction;
                if (CommandId == ECommandId.Read)
                {
                    Data = new List<byte>(new byte[count]);
                }
            }


            // For writes with a bound value variable, the variable's current value is converted to
            // int. It is then written into Data through the view that matches Data's length and
            // Direction. Data lengths other than 1 to 4 keep their parsed bytes.
            if (ValueVariableName.Count() > 0 && variables != null && variables.ContainsKey(ValueVariableName) && CommandId == ECommandId.Write)
            {
                int val = 0;
                if (variables[ValueVariableName] is string)
                {
                    val = (int)Script.EvaluateVariableExpression(0, Name, (string)variables[ValueVariableName], "");
                }
                else if (variables[ValueVariableName] is int)
                {
                    val = (int)variables[ValueVariableName];
                }
                else if (variables[ValueVariableName] is short)
                {
                    val = (short)variables[ValueVariableName];
                }
                else if (variables[ValueVariableName] is byte)
                {
                    val = (byte)variables[ValueVariableName];
                }
                else
                {
                    // Only string, int, short and byte variables are accepted; any other type,
                    // such as a long, throws here.
                    throw new ScriptException(string.Format("The value variable {0} for command {1} is not an decimal number ({2}). Because it is used for a register value, it must be an resolved as a decimal at this stage", Name, ValueVariableName, variables[ValueVariableName]));
                }

                switch (Data.Count())
                {
                    case 1:
                        // Narrowing casts keep the low bytes; for example, val 300 on a 1-byte
                        // Data writes 0x2C.
                        DataAsByte = (byte)val;
                        break;
                    case 2:
                        if (Direction == EDirection.Right)
                        {
                            DataAsShort = (short)val;
                        }
                        else
                        {
                            RevDataAsShort = (short)val;
                        }
                        break;
                    case 3:
                        if (Direction == EDirection.Right)
                        {
                            DataAsInt24 = val;
                        }
                        else
                        {
                            RevDataAsInt24 = val;
                        }
                        break;
                    case 4:
                        if (Direction == EDirection.Right)
                        {
                            DataAsInt32 = val;
                        }
                        else
                        {
                            RevDataAsInt32 = val;
                        }
                        break;
                    default:
                        break;
                }
            }

            Success = false;
            // Cancellation is checked once, before any packet is built or sent.
            if (worker.CancellationPending)
            {
                Success = false;
                Log = "Script cancelled" + Environment.NewLine;
                return;
            }

            // A failed Pack returns without logging or reporting, leaving Success false.
            if (!Pack())
            {
                return;
            }

            // The packet goes out through the product's HID handle. The component's LatencyWait,
            // when positive, is slept first. The response bytes are copied into DataIn for Unpack.
            HidCommand packetCommand = new HidCommand(Product.Hid, DataOut.ToArray(), 0, WaitOverride);
            packetCommand.Compile();



            if (HardwareComponent.LatencyWait > 0)
            {
                Thread.Sleep(HardwareComponent.LatencyWait);
            }
            packetCommand.Execute();
            Log = packetCommand.TxtLog;
            DataIn = new List<byte>(packetCommand.Input);

            // A failed Unpack still reports the command as completed, with Success false and the
            // log gathered so far.
            if (!Unpack())
            {
                LogAndReport(worker, EScriptStatus.CommandCompleted, EMessageOutput.Log, null, Log);
                return;
            }

            if ((ValueVariableName.Count() > 0 && variables != null) || CommandId == ECommandId.Read)
            {
                // A read bound to a variable stores the number from the view that matches Data's
                // length and Direction, typed as byte, short or int. Other lengths leave the
                // variable unchanged.
                if (CommandId == ECommandId.Read && ValueVariableName.Count() > 0 && variables != null)
                {
                    switch (Data.Count())
                    {
                        case 1:
                            variables[ValueVariableName] = DataAsByte;
                            break;
                        case 2:
                            variables[ValueVariableName] = Direction == EDirection.Right ? DataAsShort : RevDataAsShort;
                            break;
                        case 3:
                            variables[ValueVariableName] = Direction == EDirection.Right ? DataAsInt24 : RevDataAsInt24;
                            break;
                        case 4:
                            variables[ValueVariableName] = Direction == EDirection.Right ? DataAsInt32 : RevDataAsInt32;
                            break;
                        default:
                            break;
                    }
                }

                // A read bound to a variable logs "name = value" through DataToString. Otherwise
                // it outputs the raw bytes, reversed for Left.
                if (CommandId == ECommandId.Read)
                {
                    if (ValueVariableName.Count() > 0)
                    {
                        Log = string.Format("\t{0} = {1}", ValueVariableName, DataToString());
                    }
                    else
                    {
                        string result = (Direction == EDirection.Right ? DataAsString : RevDataAsString);

                        LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Output, null, "{0}", result);
                    }
                }
                else
                {
                    // Writes log only a warning, and only when the HID layer needed retries.
                    if (RetryCount > 0)
                    {
                        Log = string.Format("Warning: Usb retry count is {0}.", RetryCount);
                    }
                }
            }
            // Success is set only after Pack, the HID exchange and Unpack have all succeeded.
            Success = true;
            LogAndReport(worker, EScriptStatus.CommandCompleted, EMessageOutput.Log, null, Log);
        }

        /// <summary>
        /// Formats the value as hex, with its decimal in parentheses, at a width set by Data's
        /// size. For example, bytes {0x12, 0x34} give "1234(4660)" for Right and "3412(13330)" for
        /// Left. Other sizes fall back to the byte string, reversed for Left.
        /// </summary>
        public string DataToString()
        {
            switch (Data.Count())
            {
                case 1:
                    return DataAsByte.ToString("X2") + "(" + DataAsByte.ToString() + ")";
                case 2:
                    if (Direction == EDirection.Right)
                    {
                        return DataAsShort.ToString("X4") + "(" + DataAsShort.ToString() + ")";
                    }
                    else
                    {
                        return RevDataAsShort.ToString("X4") + "(" + RevDataAsShort.ToString() + ")";
                    }
                case 3:
                    if (Direction == EDirection.Right)
                    {
                        return DataAsInt24.ToString("X6") + "(" + DataAsInt24.ToString() + ")";
                    }
                    else
                    {
                        return RevDataAsInt24.ToString("X6") + "(" + RevDataAsInt24.ToString() + ")";
                    }
                case 4:
                    if (Direction == EDirection.Right)
                    {
                        return DataAsInt32.ToString("X8") + "(" + DataAsInt32.ToString() + ")";
                    }
                    else
                    {
                        return RevDataAsInt32.ToString("X8") + "(" + RevDataAsInt32.ToString() + ")";
                    }
                default:
                    if (Direction == EDirection.Right)
                    {
                        return DataAsString;
                    }
                    else
                    {
                        return RevDataAsString;
                    }
            }
        }

        /// <summary>
        /// Alias of ValueString, kept in step with the RevDataAsString and DataAsStringNoSpace
        /// views.
        /// </summary>
        public string DataAsString
        {
            get
            {
                return ValueString;
            }

            set
            {
                ValueString = value;
            }
        }

        /// <summary>
        /// The same bytes as DataAsString without separators. Setting it replaces Data with the
        /// parsed bytes, so Data's length can change.
        /// </summary>
        public string DataAsStringNoSpace
        {
            get
            {
                return ConversionHelper.BytesArrayToStringNoSpace(Data.ToArray());
            }

            set
            {
                Data = ConversionHelper.StringNoSpaceToByteArray(value).ToList();
            }
        }

        /// <summary>
        /// Byte-reversed text view: Data {0x12, 0x34} reads as "34 12". Text set here is stored in
        /// reverse order.
        /// </summary>
        public string RevDataAsString
        {
            get
            {
                byte[] reversed = Data.ToArray().Reverse().ToArray();
                return ConversionHelper.BytesArrayToString(reversed, 0, 0, " ");
            }

            set
            {
                byte[] tmp = ConversionHelper.StringToByteArray(value, true);
                Data = tmp.Reverse().ToList();
            }
        }

        /// <summary>
        /// Each typed view requires Data to have exactly its width and throws ScriptException
        /// otherwise. Run and DataToString pick the view by Data's length, which keeps them within
        /// this rule.
        /// </summary>
        public byte DataAsByte
        {
            get
            {
                if (Data.Count() != 1)
                {
                    throw new ScriptException("Unable to convert Data to byte because the data array must have a size of 1");
                }
                return Data[0];
            }

            set
            {
                if (Data.Count() != 1)
                {
                    throw new ScriptException("Unable to convert Data to byte because the data array must have a size of 1");
                }
                Data[0] = value;
            }
        }

        /// <summary>
        /// Big-endian: Data[0] is the high byte, so {0xFF, 0xFE} reads as -2. The setter stores the
        /// high byte first.
        /// </summary>
        public short DataAsShort
        {
            get
            {
                if (Data.Count() != 2)
                {
                    throw new ScriptException("Unable to convert Data to short because the data array must have a size of 2");
                }
                int t1 = (int)Data[0] << 8;
                int t2 = (int)Data[1];
                return (short)(t1 | t2);
            }

            set
            {
                if (Data.Count() != 2)
                {
                    throw new ScriptException("Unable to convert Data to short because the data array must have a size of 2");
                }
                Data[0] = (byte)(value >> 8);
                Data[1] = (byte)value;
            }
        }

        /// <summary>
        /// the first byte is the LSB. Opposed to the most significat byte first used by .net
        /// </summary>
        public short RevDataAsShort
        {
            get
            {
                if (Data.Count() != 2)
                {
                    throw new ScriptException("Unable to convert Data to short because the data array must have a size of 2");
                }
                // For example, {0x34, 0x12} reads as 0x1234 here, the reverse of DataAsShort.
                int t1 = (int)Data[1] << 8;
                int t2 = (int)Data[0];
                return (short)(t1 | t2);
            }

            set
            {
                if (Data.Count() != 2)
                {
                    throw new ScriptException("Unable to convert Data to short because the data array must have a size of 2");
                }
                Data[1] = (byte)(value >> 8);
                Data[0] = (byte)value;
            }
        }

        /// <summary>
        /// Big-endian 24-bit value with no sign extension: {0xFF, 0xFF, 0xFF} reads as 16777215,
        /// never a negative number. The setter keeps only the low 24 bits of value.
        /// </summary>
        public int DataAsInt24
        {
            get
            {
                if (Data.Count() != 3)
                {
                    throw new ScriptException("Unable to convert Data to Int24 because the data array must have a size of 3");
                }
                int t1 = (int)Data[0] << 16;
                int t2 = (int)Data[1] << 8;
                int t3 = (int)Data[2];
                int result = t1 | t2 | t3;
                return result;
            }

            set
            {
                if (Data.Count() != 3)
                {
                    throw new ScriptException("Unable to convert Data to Int24 because the data array must have a size of 3");
                }
                Data[0] = (byte)(value >> 16);
                Data[1] = (byte)(value >> 8);
                Data[2] = (byte)(value);
            }
        }

        /// <summary>
        /// Byte-reversed counterpart of DataAsInt24: Data[2] is the high byte, so {0x56, 0x34,
        /// 0x12} reads as 0x123456.
        /// </summary>
        public int RevDataAsInt24
        {
            get
            {
                if (Data.Count() != 3)
                {
                    throw new ScriptException("Unable to convert Data to Int24 because the data array must have a size of 3");
                }
                int t1 = (int)Data[2] << 16;
                int t2 = (int)Data[1] << 8;
                int t3 = (int)Data[0];
                int result = t1 | t2 | t3;
                return result;
            }

            set
            {
                if (Data.Count() != 3)
                {
                    throw new ScriptException("Unable to convert Data to Int24 because the data array must have a size of 3");
                }
                Data[2] = (byte)(value >> 16);
                Data[1] = (byte)(value >> 8);
                Data[0] = (byte)(value);
            }
        }

        /// <summary>
        /// Big-endian 32-bit view. A first byte of 0x80 or more gives a negative result; for
        /// example, {0x80, 0, 0, 0} reads as int.MinValue.
        /// </summary>
        public int DataAsInt32
        {
            get
            {
                if (Data.Count() != 4)
                {
                    throw new ScriptException("Unable to convert Data to Int32 because the data array must have a size of 4");
                }
                int t1 = (int)Data[0] << 24;
                int t2 = (int)Data[1] << 16;
                int t3 = (int)Data[2] << 8;
                int t4 = (int)Data[3];
                int result = t1 | t2 | t3 | t4;
                return result;
            }

            set
            {
                if (Data.Count() != 4)
                {
                    throw new ScriptException("Unable to convert Data to Int32 because the data array must have a size of 4");
                }
                Data[0] = (byte)(value >> 24);
                Data[1] = (byte)(value >> 16);
                Data[2] = (byte)(value >> 8);
                Data[3] = (byte)(value);
            }
        }

        /// <summary>
        /// Byte-reversed 32-bit view: Data[0] is the low byte. Run and DataToString use it when
        /// Direction is Left.
        /// </summary>
        public int RevDataAsInt32
        {
            get
            {
                if (Data.Count() != 4)
                {
                    throw new ScriptException("Unable to convert Data to Int32 because the data array must have a size of 4");
                }
                int t1 = (int)Data[3] << 24;
                int t2 = (int)Data[2] << 16;
                int t3 = (int)Data[1] << 8;
                int t4 = (int)Data[0];
                int result = t1 | t2 | t3 | t4;
                return result;
            }

            set
            {
                if (Data.Count() != 4)
                {
                    throw new ScriptException("Unable to convert Data to Int32 because the data array must have a size of 4");
                }
                Data[3] = (byte)(value >> 24);
                Data[2] = (byte)(value >> 16);
                Data[1] = (byte)(value >> 8);
                Data[0] = (byte)(value);
            }
        }

    }
}
