/*
 * Builds, simulates and parses one switch configuration command that reads or writes a single
 * attribute selected by SwitchConfigAttributes. The constructor picks Get or Set from whether a
 * value is supplied, and for Set it formats that value into OutputText. Simulate applies the same
 * Get/Set against a VirtualSwitch in place of a device. ProcessSpecificCommandAnswer splits the
 * device reply and stores the value in the property that matches the attribute. Only the property
 * tied to the chosen attribute carries meaning; the constructor allocates the rest so the parser
 * can write into their members.
 */
#region USING

using System;
using System.Linq;

#endregion

namespace ObvaVo.Switch
{
	public class SwitchCommandSwitchConfig : SwitchCommand
	{
		#region FIELDS

		/// <summary>
		/// Prefix of the command identifier; the constructor appends the attribute's integer value
		/// to it, so an attribute whose value is 4 yields "%SC4".
		/// </summary>
		public const string IDStr = "%SC";

		/// <summary>
		/// Defaults here are overwritten in the constructor: a null data argument gives Get,
		/// anything else gives Set.
		/// </summary>
		public SwitchCommand.EMode CommandMode = EMode.Get;
		public SwitchConfigAttributes Attribute = SwitchConfigAttributes.SerialNumber;

		#region ATTRIBUTE SPECIFIC FIELDS

		/// <summary>
		/// Each property below holds the value for one or more attributes; which one is read or
		/// written depends on Attribute.
		/// </summary>
		public MacAddress MacAddress { get; set; }
		public bool DhcpEnable { get; set; }
		public IpAddress IpAddress { get; set; }
		public IpAddress IpMask { get; set; }
		public IpAddress IpGateway { get; set; }
		public IpAddress DhcpAddress { get; set; }
		public IpAddress DhcpMask { get; set; }
		public IpAddress DhcpGateway { get; set; }
		public ushort HttpPort { get; set; }
		public ushort TelnetPort { get; set; }
		public string SerialNumber { get; set; }
		public EDeviceType Model { get; set; }
		/// <summary>
		/// Shared by Com1Settings through Com4Settings; the attribute alone tells which port the
		/// values belong to.
		/// </summary>
		public ComPortInfo ComSettings { get; set; }
		public bool AppendLf { get; set; }
		/// <summary>
		/// Shared by Com1InterfaceType and Com2InterfaceType.
		/// </summary>
		public EComInterfaceType InterfaceType { get; set; }
		/// <summary>
		/// Shared by ReportSolicitedMessage and all five Unsolicited* attributes, so its meaning
		/// depends on Attribute.
		/// </summary>
		public bool UnsolicitedState { get; set; }
		public bool BuzzerEnabled { get; set; }
		public int FilterDayReplacement { get; set; }

		#endregion

		#endregion

		/// <summary>
		/// data must be the exact runtime type each attribute's case casts to, or the cast throws
		/// InvalidCastException; HttpPort, TelnetPort and FilterDayReplacement expect a boxed int.
		/// The DHCP address, mask and gateway attributes have no case here, so passing data for
		/// them reaches the default branch and throws.
		/// </summary>
		public SwitchCommandSwitchConfig(SwitchConfigAttributes attribute, object data = null, bool waitForResult = true)
			: base(SwitchCommandSwitchConfig.IDStr + ((int) attribute), "Switch Config", waitForResult)
		{
			CommandMode = data == null ? EMode.Get : EMode.Set;
			Attribute = attribute;
			// The address, port and COM objects are created before the Get/Set split so the parser
			// can assign their members directly without null checks.
			MacAddress = new MacAddress();
			IpAddress = new IpAddress();
			IpMask = new IpAddress();
			IpGateway = new IpAddress();
			DhcpAddress = new IpAddress();
			DhcpMask = new IpAddress();
			DhcpGateway = new IpAddress();
			ComSettings = new ComPortInfo();

			// A Get leaves OutputText as the base class set it and only waits for the reply.
			if (data == null)
				return;

			// A Set message is CommandName, a dot, the formatted value and a carriage return.
			OutputText = CommandName + ".";

			switch (Attribute)
			{
				case SwitchConfigAttributes.SerialNumber:
					SerialNumber = (string) data;
					OutputText += SerialNumber;
					break;
				case SwitchConfigAttributes.Model:
					Model = (EDeviceType) data;
					OutputText += ((int) Model).ToString();
					break;
				case SwitchConfigAttributes.MacAddress:
					MacAddress = (MacAddress) data;
					// X2 gives two uppercase hex digits per byte, so bytes 0, 26, 43, 60, 77, 94
					// print as "00:1A:2B:3C:4D:5E".
					OutputText += MacAddress.A.ToString("X2") + ":" + MacAddress.B.ToString("X2") + ":" + MacAddress.C.ToString("X2") + ":" + MacAddress.D.ToString("X2") + ":" +
					              MacAddress.E.ToString("X2") + ":" + MacAddress.F.ToString("X2");
					break;
				case SwitchConfigAttributes.DhcpEnable:
					DhcpEnable = (bool) data;
					OutputText += DhcpEnable ? "1" : "0";
					break;
				case SwitchConfigAttributes.HttpPort:
					// The boxed int is unboxed first, then narrowed; in the default unchecked
					// context values above 65535 wrap, so 70000 becomes 4464.
					HttpPort = (ushort) (int) data;
					OutputText += HttpPort.ToString();
					break;
				case SwitchConfigAttributes.TelnetPort:
					TelnetPort = (ushort) (int) data;
					OutputText += TelnetPort.ToString();
					break;
				case SwitchConfigAttributes.IpAddress:
					IpAddress = (IpAddress) data;
					// Octets are written in decimal, e.g. 192.168.1.10.
					OutputText += IpAddress.A + "." + IpAddress.B + "." + IpAddress.C + "." + IpAddress.D;
					break;
				case SwitchConfigAttributes.IpMask:
					IpMask = (IpAddress) data;
					OutputText += IpMask.A + "." + IpMask.B + "." + IpMask.C + "." + IpMask.D;
					break;
				case SwitchConfigAttributes.IpGateway:
					IpGateway = (IpAddress) data;
					OutputText += IpGateway.A + "." + IpGateway.B + "." + IpGateway.C + "." + IpGateway.D;
					break;
				case SwitchConfigAttributes.Com1Settings:
				case SwitchConfigAttributes.Com2Settings:
				case SwitchConfigAttributes.Com3Settings:
				case SwitchConfigAttributes.Com4Settings:
					ComSettings = (ComPortInfo) data;
					// All four fields go out as their numeric enum values, comma separated, in the
					// order baud rate, data bits, parity, stop bits; the parser reads them back in
					// the same order.
					OutputText += (int) ComSettings.BaudRate + "," + (int) ComSettings.DataBits + "," +
					              (int) ComSettings.PortParity + "," + (int) ComSettings.StopBit;
					break;
				case SwitchConfigAttributes.Com1InterfaceType:
				case SwitchConfigAttributes.Com2InterfaceType:
					InterfaceType = (EComInterfaceType) data;
					OutputText += (int) InterfaceType;
					break;
				case SwitchConfigAttributes.Com1AppendLf:
				case SwitchConfigAttributes.Com2AppendLf:
				case SwitchConfigAttributes.Com3AppendLf:
				case SwitchConfigAttributes.Com4AppendLf:
				case SwitchConfigAttributes.LanAppendLf:
					AppendLf = (bool) data;
					OutputText += AppendLf ? "1" : "0";
					break;
				case SwitchConfigAttributes.ReportSolicitedMessage:
				case SwitchConfigAttributes.UnsolicitedCom1:
				case SwitchConfigAttributes.UnsolicitedCom2:
				case SwitchConfigAttributes.UnsolicitedCom3:
				case SwitchConfigAttributes.UnsolicitedCom4:
				case SwitchConfigAttributes.UnsolicitedEthernet:
					UnsolicitedState = (bool) data;
					OutputText += UnsolicitedState ? "1" : "0";
					break;
				case SwitchConfigAttributes.Buzzer:
					BuzzerEnabled = (bool) data;
					OutputText += BuzzerEnabled ? "1" : "0";
					break;
				case SwitchConfigAttributes.FilterDayReplacement:
					FilterDayReplacement = (int) data;
					// Formats the original boxed value, which equals the stored int.
					OutputText += data.ToString();
					break;
				// Reached by attributes with no Set format, including DhcpAddress, DhcpMask and
				// DhcpGateway.
				default:
					throw new SwitchCommandException(string.Format("%SC Unknown or not implemented attribute: {0}",
					                                               Attribute.ToString()));
			}

			// Terminates the Set message; a Get never reaches this line.
			OutputText += "\r";
		}

		#region OVERRIDES

		public override bool IsSupportedByFirmware
		{
			// No attribute is gated by firmware.
			get { return true; }
		}

		/// <summary>
		/// In Get mode each case copies the matrix value into this command's property; in Set mode
		/// it copies the property into the matrix. Com1 to Com4 map to ComPorts indices 0 to 3, so
		/// the matrix needs at least four ports for the Com3 and Com4 attributes. Attributes with
		/// no case, such as the DHCP ones, change nothing.
		/// </summary>
		public override void Simulate(VirtualSwitch matrix)
		{
			switch (Attribute)
			{
				case SwitchConfigAttributes.SerialNumber:
					if (CommandMode == EMode.Get)
					{
						SerialNumber = matrix.SerialNumber;
					}
					else
					{
						matrix.SerialNumber = SerialNumber;
					}
					break;

				case SwitchConfigAttributes.Model:
					if (CommandMode == EMode.Get)
					{
						Model = matrix.DeviceType;
					}
					else
					{
						matrix.DeviceType = Model;
					}
					break;

				case SwitchConfigAttributes.MacAddress:
					if (CommandMode == EMode.Get)
					{
						MacAddress = matrix.Ethernet.MacAddress;
					}
					else
					{
						matrix.Ethernet.MacAddress = MacAddress;
					}
					break;

				case SwitchConfigAttributes.DhcpEnable:
					if (CommandMode == EMode.Get)
					{
						DhcpEnable = matrix.Ethernet.DhcpEnable;
					}
					else
					{
						matrix.Ethernet.DhcpEnable = DhcpEnable;
					}
					break;

				case SwitchConfigAttributes.HttpPort:
					if (CommandMode == EMode.Get)
					{
						HttpPort = matrix.Ethernet.HttpPort;
					}
					else
					{
						matrix.Ethernet.HttpPort = HttpPort;
					}
					break;

				case SwitchConfigAttributes.TelnetPort:
					if (CommandMode == EMode.Get)
					{
						TelnetPort = matrix.Ethernet.TelnetPort;
					}
					else
					{
						matrix.Ethernet.TelnetPort = TelnetPort;
					}
					break;

				case SwitchConfigAttributes.IpAddress:
					if (CommandMode == EMode.Get)
					{
						IpAddress = matrix.Ethernet.Address;
					}
					else
					{
						matrix.Ethernet.Address = IpAddress;
					}
					break;

				case SwitchConfigAttributes.IpMask:
					if (CommandMode == EMode.Get)
					{
						IpMask = matrix.Ethernet.IpMask;
					}
					else
					{
						matrix.Ethernet.IpMask = IpMask;
					}
					break;

				case SwitchConfigAttributes.IpGateway:
					if (CommandMode == EMode.Get)
					{
						IpGateway = matrix.Ethernet.IpGateway;
					}
					else
					{
						matrix.Ethernet.IpGateway = IpGateway;
					}
					break;

				case SwitchConfigAttributes.Com1Settings:
					if (CommandMode == EMode.Get)
					{
						ComSettings = matrix.ComPorts[0].ComSettings;
					}
					else
					{
						matrix.ComPorts[0].ComSettings = ComSettings;
					}
					break;

				case SwitchConfigAttributes.Com2Settings:
					if (CommandMode == EMode.Get)
					{
						ComSettings = matrix.ComPorts[1].ComSettings;
					}
					else
					{
						matrix.ComPorts[1].ComSettings = ComSettings;
					}
					break;

				case SwitchConfigAttributes.Com3Settings:
					if (CommandMode == EMode.Get)
					{
						ComSettings = matrix.ComPorts[2].ComSettings;
					}
					else
					{
						matrix.ComPorts[2].ComSettings = ComSettings;
					}
					break;

				case SwitchConfigAttributes.Com4Settings:
					if (CommandMode == EMode.Get)
					{
						ComSettings = matrix.ComPorts[3].ComSettings;
					}
					else
					{
						matrix.ComPorts[3].ComSettings = ComSettings;
					}
					break;

				case SwitchConfigAttributes.Com1InterfaceType:
					if (CommandMode == EMode.Get)
					{
						// Interface type is stored inside the port's ComSettings object, not on
						// the port itself.
						InterfaceType = matrix.ComPorts[0].ComSettings.ComInterfaceType;
					}
					else
					{
						matrix.ComPorts[0].ComSettings.ComInterfaceType = InterfaceType;
					}
					break;


				case SwitchConfigAttributes.Com2InterfaceType:
					if (CommandMode == EMode.Get)
					{
						InterfaceType = matrix.ComPorts[1].ComSettings.ComInterfaceType;
					}
					else
					{
						matrix.ComPorts[1].ComSettings.ComInterfaceType = InterfaceType;
					}
					break;

				case SwitchConfigAttributes.Com1AppendLf:
					if (CommandMode == EMode.Get)
					{
						AppendLf = matrix.ComPorts[0].ComSettings.AppendLf;
					}
					else
					{
						matrix.ComPorts[0].ComSettings.AppendLf = AppendLf;
					}
					break;

				case SwitchConfigAttributes.Com2AppendLf:
					if (CommandMode == EMode.Get)
					{
						AppendLf = matrix.ComPorts[1].ComSettings.AppendLf;
					}
					else
					{
						matrix.ComPorts[1].ComSettings.AppendLf = AppendLf;
					}
					break;

				case SwitchConfigAttributes.Com3AppendLf:
					if (CommandMode == EMode.Get)
					{
						AppendLf = matrix.ComPorts[2].ComSettings.AppendLf;
					}
					else
					{
						matrix.ComPorts[2].ComSettings.AppendLf = AppendLf;
					}
					break;

				case SwitchConfigAttributes.Com4AppendLf:
					if (CommandMode == EMode.Get)
					{
						AppendLf = matrix.ComPorts[3].ComSettings.AppendLf;
					}
					else
					{
						matrix.ComPorts[3].ComSettings.AppendLf = AppendLf;
					}
					break;

				case SwitchConfigAttributes.LanAppendLf:
					if (CommandMode == EMode.Get)
					{
						// LAN line-feed setting lives on the Ethernet object under a different
						// name than the per-port AppendLf.
						AppendLf = matrix.Ethernet.AppendLineFeed;
					}
					else
					{
						matrix.Ethernet.AppendLineFeed = AppendLf;
					}
					break;

				case SwitchConfigAttributes.ReportSolicitedMessage:
					if (CommandMode == EMode.Get)
					{
						// ReportSolicitedMessage is a switch-wide flag, unlike the per-port
						// unsolicited flags below.
						UnsolicitedState = matrix.ReportSolicitedMessage;
					}
					else
					{
						matrix.ReportSolicitedMessage = UnsolicitedState;
					}
					break;

				case SwitchConfigAttributes.UnsolicitedCom1:
					if (CommandMode == EMode.Get)
					{
						UnsolicitedState = matrix.ComPorts[0].ReportUnsolicited;
					}
					else
					{
						matrix.ComPorts[0].ReportUnsolicited = UnsolicitedState;
					}
					break;

				case SwitchConfigAttributes.UnsolicitedCom2:
					if (CommandMode == EMode.Get)
					{
						UnsolicitedState = matrix.ComPorts[1].ReportUnsolicited;
					}
					else
					{
						matrix.ComPorts[1].ReportUnsolicited = UnsolicitedState;
					}
					break;

				case SwitchConfigAttributes.UnsolicitedCom3:
					if (CommandMode == EMode.Get)
					{
						UnsolicitedState = matrix.ComPorts[2].ReportUnsolicited;
					}
					else
					{
						matrix.ComPorts[2].ReportUnsolicited = UnsolicitedState;
					}
					break;

				case SwitchConfigAttributes.UnsolicitedCom4:
					if (CommandMode == EMode.Get)
					{
						UnsolicitedState = matrix.ComPorts[3].ReportUnsolicited;
					}
					else
					{
						matrix.ComPorts[3].ReportUnsolicited = UnsolicitedState;
					}
					break;

				case SwitchConfigAttributes.UnsolicitedEthernet:
					if (CommandMode == EMode.Get)
					{
						UnsolicitedState = matrix.Ethernet.ReportUnsolicited;
					}
					else
					{
						matrix.Ethernet.ReportUnsolicited = UnsolicitedState;
					}
					break;

				case SwitchConfigAttributes.Buzzer:
					if (CommandMode == EMode.Get)
					{
						BuzzerEnabled = matrix.BuzzerEnabled;
					}
					else
					{
						matrix.BuzzerEnabled = BuzzerEnabled;
					}
					break;

				case SwitchConfigAttributes.FilterDayReplacement:
					if (CommandMode == EMode.Get)
					{
						FilterDayReplacement = matrix.FilterDayReplacement;
					}
					else
					{
						matrix.FilterDayReplacement = FilterDayReplacement;
					}
					break;
			}

			// Success is set for every attribute, including those with no case above.
			Success = true;
		}

		/// <summary>
		/// Reads the reply in InputText. A failure is reported by storing an Exception and
		/// returning with Success still false; the method does not throw one of its own. Parse
		/// calls such as byte.Parse, ushort.Parse and int.Parse can still throw if a field is not
		/// numeric or is out of range.
		/// </summary>
		protected override void ProcessSpecificCommandAnswer()
		{
			// Both flags are set first so every early return leaves the message marked as handled
			// but failed.
			Success = false;
			MessageProcessed = true;

			if (InputText.Count() == 0)
			{
				Exception = new SerialException(string.Format("Switch Config: Empty Input string."));

				return;
			}

			// A reply equal to End_ok_r alone is the plain acknowledgement and counts as success
			// without parsing.
			if (InputText == End_ok_r)
			{
				Success = true;

				return;
			}

			// Splitting on comma, dot, colon and the end marker, with empty entries dropped,
			// leaves whatever precedes the first separator at index 0 and the values after it. An
			// IP reply therefore gives five parts and a MAC reply gives seven. A value that itself
			// contains one of these separators, such as a serial number with a dot, yields extra
			// parts and fails the count check.
			var parsed = InputText.Split(new string[] { ",", End_r_ok_r, ".", ":" }, StringSplitOptions.RemoveEmptyEntries);

			// The mode is not checked here, so any reply other than the bare acknowledgement is
			// parsed as a value for the current attribute.
			switch (Attribute)
			{
				case SwitchConfigAttributes.MacAddress:
					if (parsed.Count() != 7)
					{
						Exception = new SerialException(string.Format("Switch Config [MAC ADDRESS]: Invalid return string: '{0}'", InputText));

						return;
					}
					// Octets arrive as hex text, so "1A" parses to 26.
					MacAddress.A = byte.Parse(parsed[1], System.Globalization.NumberStyles.HexNumber);
					MacAddress.B = byte.Parse(parsed[2], System.Globalization.NumberStyles.HexNumber);
					MacAddress.C = byte.Parse(parsed[3], System.Globalization.NumberStyles.HexNumber);
					MacAddress.D = byte.Parse(parsed[4], System.Globalization.NumberStyles.HexNumber);
					MacAddress.E = byte.Parse(parsed[5], System.Globalization.NumberStyles.HexNumber);
					MacAddress.F = byte.Parse(parsed[6], System.Globalization.NumberStyles.HexNumber);
					break;
				case SwitchConfigAttributes.DhcpEnable:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [DHCP ENABLE]: Invalid return string: '{0}'", InputText));

						return;
					}

					// Only the exact text "1" means enabled; any other token reads as false.
					DhcpEnable = parsed[1] == "1";
					break;

				case SwitchConfigAttributes.IpAddress:
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [IP ADDRESS]: Invalid return string: '{0}'", InputText));

						return;
					}

					// Decimal octets; byte.Parse throws OverflowException for values above 255
					// rather than setting Exception.
					IpAddress.A = byte.Parse(parsed[1]);
					IpAddress.B = byte.Parse(parsed[2]);
					IpAddress.C = byte.Parse(parsed[3]);
					IpAddress.D = byte.Parse(parsed[4]);
					break;

				case SwitchConfigAttributes.IpMask:
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [IP MASK]: Invalid return string: '{0}'", InputText));

						return;
					}

					IpMask.A = byte.Parse(parsed[1]);
					IpMask.B = byte.Parse(parsed[2]);
					IpMask.C = byte.Parse(parsed[3]);
					IpMask.D = byte.Parse(parsed[4]);
					break;

				case SwitchConfigAttributes.IpGateway:
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [IP GATEWAY]: Invalid return string: '{0}'", InputText));

						return;
					}

					IpGateway.A = byte.Parse(parsed[1]);
					IpGateway.B = byte.Parse(parsed[2]);
					IpGateway.C = byte.Parse(parsed[3]);
					IpGateway.D = byte.Parse(parsed[4]);
					break;

				// The DHCP attributes can only be read: the constructor has no Set format for
				// them.
				case SwitchConfigAttributes.DhcpAddress:
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [HDCP ADDRESS]: Invalid return string: '{0}'", InputText));

						return;
					}

					DhcpAddress.A = byte.Parse(parsed[1]);
					DhcpAddress.B = byte.Parse(parsed[2]);
					DhcpAddress.C = byte.Parse(parsed[3]);
					DhcpAddress.D = byte.Parse(parsed[4]);
					break;

				case SwitchConfigAttributes.DhcpMask:
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [HDCP MASK]: Invalid return string: '{0}'", InputText));

						return;
					}

					DhcpMask.A = byte.Parse(parsed[1]);
					DhcpMask.B = byte.Parse(parsed[2]);
					DhcpMask.C = byte.Parse(parsed[3]);
					DhcpMask.D = byte.Parse(parsed[4]);
					break;

				case SwitchConfigAttributes.DhcpGateway:
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [HDCP GATEWAY]: Invalid return string: '{0}'", InputText));

						return;
					}

					DhcpGateway.A = byte.Parse(parsed[1]);
					DhcpGateway.B = byte.Parse(parsed[2]);
					DhcpGateway.C = byte.Parse(parsed[3]);
					DhcpGateway.D = byte.Parse(parsed[4]);
					break;

				case SwitchConfigAttributes.HttpPort:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [HTTP PORT]: Invalid return string: '{0}'", InputText));

						return;
					}

					// ushort.Parse rejects anything outside 0 to 65535 by throwing.
					HttpPort = ushort.Parse(parsed[1]);
					break;

				case SwitchConfigAttributes.TelnetPort:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [TELNET PORT]: Invalid return string: '{0}'", InputText));

						return;
					}

					TelnetPort = ushort.Parse(parsed[1]);
					break;

				case SwitchConfigAttributes.SerialNumber:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [SERIAL NUMBER]: Invalid return string: '{0}'", InputText));

						return;
					}

					// Taken verbatim, so a serial containing a separator character never reaches
					// this line.
					SerialNumber = parsed[1];
					break;

				case SwitchConfigAttributes.Model:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [MODEL]: Invalid return string: '{0}'", InputText));

						return;
					}

					EDeviceType model;
					// Enum.TryParse accepts a member name or a number; a numeric reply such as "2"
					// succeeds even if no member has that value.
					if (!Enum.TryParse<EDeviceType>(parsed[1], out model))
					{
						Exception = new SerialException(string.Format("Switch Config [MODEL]: Unknown model: '{0}'", InputText));

						return;
					}

					Model = model;
					break;

				case SwitchConfigAttributes.Com1Settings:
				case SwitchConfigAttributes.Com2Settings:
				case SwitchConfigAttributes.Com3Settings:
				case SwitchConfigAttributes.Com4Settings:
					// Five parts are the prefix plus the four values, which is why the message
					// says four are expected.
					if (parsed.Count() != 5)
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parameter count: {1} (expecting 4)", Attribute.ToString(), parsed.Count()));

						return;
					}

					int baud;
					if (!int.TryParse(parsed[1], out baud))
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid baud rate: {1}", Attribute.ToString(), parsed[1]));

						return;
					}

					// The integer is cast to the enum without checking that a matching member
					// exists.
					ComSettings.BaudRate = (EBaudRate) baud;

					int dbits;
					if (!int.TryParse(parsed[2], out dbits))
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid data bits: {1}", Attribute.ToString(), parsed[2]));

						return;
					}

					ComSettings.DataBits = (EDataBits) dbits;

					int par;
					if (!int.TryParse(parsed[3], out par))
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parity: {1}", Attribute.ToString(), parsed[3]));

						return;
					}

					// The numbers follow the System.IO.Ports Parity and StopBits enum values, the
					// same numbering the constructor writes.
					ComSettings.PortParity = (System.IO.Ports.Parity) par;

					int stop;
					if (!int.TryParse(parsed[4], out stop))
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid stop bit: {1}", Attribute.ToString(), parsed[4]));

						return;
					}

					ComSettings.StopBit = (System.IO.Ports.StopBits) stop;
					break;

				case SwitchConfigAttributes.Com1InterfaceType:
				case SwitchConfigAttributes.Com2InterfaceType:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parameter count: {1} (expecting 2)", Attribute.ToString(), parsed.Count()));

						return;
					}

					int iface;
					if (!int.TryParse(parsed[1], out iface))
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid interface type: {1}", Attribute.ToString(), parsed[1]));

						return;
					}

					InterfaceType = (EComInterfaceType) iface;
					break;

				case SwitchConfigAttributes.Com1AppendLf:
				case SwitchConfigAttributes.Com2AppendLf:
				case SwitchConfigAttributes.Com3AppendLf:
				case SwitchConfigAttributes.Com4AppendLf:
				case SwitchConfigAttributes.LanAppendLf:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parameter count: {1} (expecting 2)", Attribute.ToString(), parsed.Count()));

						return;
					}

					AppendLf = parsed[1] == "1";
					break;

				case SwitchConfigAttributes.ReportSolicitedMessage:
				case SwitchConfigAttributes.UnsolicitedCom1:
				case SwitchConfigAttributes.UnsolicitedCom2:
				case SwitchConfigAttributes.UnsolicitedCom3:
				case SwitchConfigAttributes.UnsolicitedCom4:
				case SwitchConfigAttributes.UnsolicitedEthernet:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parameter count: {1} (expecting 2)", Attribute.ToString(), parsed.Count()));

						return;
					}

					UnsolicitedState = parsed[1] == "1";
					break;

				case SwitchConfigAttributes.Buzzer:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parameter count: {1} (expecting 2)", Attribute.ToString(), parsed.Count()));

						return;
					}

					BuzzerEnabled = parsed[1] == "1";
					break;

				case SwitchConfigAttributes.FilterDayReplacement:
					if (parsed.Count() != 2)
					{
						Exception = new SerialException(string.Format("Switch Config [{0}]: Invalid parameter count: {1} (expecting 2)", Attribute.ToString(), parsed.Count()));

						return;
					}

					// int.Parse throws on a non-numeric token instead of setting Exception.
					FilterDayReplacement = int.Parse(parsed[1]);
					break;
			}

			// Attributes with no case in this switch still end here as successful, with no
			// property updated.
			Success = true;
		}

		#endregion
	}
}
