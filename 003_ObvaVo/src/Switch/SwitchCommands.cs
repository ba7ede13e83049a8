/*
 * Defines switch commands, each a SwitchCommand with a command string and a description. Every
 * command fills its properties in one of two ways: Simulate copies them from a VirtualSwitch, and
 * ProcessSpecificCommandAnswer parses the device's text reply in InputText. Most parse failures
 * set Exception and return early without setting Success, so properties assigned before the
 * failure keep their new values. Some parse calls throw instead. The air filter and fan commands
 * also derive a traffic-light Status from the parsed values. CardData is a plain record that the
 * card-info command collects, one per slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    /// <summary>
    /// Reads the device's family, frame size, port counts, serial number, firmware version and
    /// last-update date from one comma-separated reply.
    /// </summary>
    public class SwitchCommandDeviceInfo : SwitchCommand
    {
        /// <summary>
        /// Passed to the base constructor as the command string; it is also quoted in every error
        /// message below.
        /// </summary>
        protected const string DeviceInfo = "%DI";

        public ProductFamilyType ProductFamily { get; protected set; }

        public EFrameSize FrameSize { get; protected set; }

        public int TotalPortAvailable { get; protected set; }

        public int TotalPortInstalled { get; protected set; }

        public string SerialNumber { get; protected set; }

        public Version SwitchVersion { get; protected set; }

        public DateTime LatestUpdate { get; protected set; }

        public SwitchCommandDeviceInfo()
            : base(DeviceInfo, "Get Device Information")
        {
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        /// <summary>
        /// Copies each value straight from the virtual switch, so simulation never goes through the
        /// text parsing below.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            ProductFamily = matrix.ProductFamily;
            FrameSize = matrix.FrameSize;
            TotalPortAvailable = matrix.TotalPortAvailable;
            TotalPortInstalled = matrix.TotalPortInstalled;
            SerialNumber = matrix.SerialNumber;
            SwitchVersion = matrix.SwitchVersion;
            LatestUpdate = matrix.LatestUpdate;
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // An empty reply stops here with a SerialException rather than a
            // SwitchCommandException, so the field checks below never see an empty array.
            if (InputText.Count() == 0)
            {
                Exception = new SerialException(string.Format("Invalid Serial Input text: {0}", InputText));
                return;
            }

            // Commas, the End_ok_r terminator and bare carriage returns all act as separators, and
            // empty pieces are dropped. The six remaining fields are read in order: family, frame
            // size, installed ports, quoted serial, version and quoted date.
            string[] values4 =
                InputText.Split(new[] { ",", End_ok_r, "\r" }, StringSplitOptions.RemoveEmptyEntries);

            if (values4.Count() != 6)
            {
                Exception = new SwitchCommandException("DeviceInfo (" + DeviceInfo + ")",
                                                       string.Format("Invalid parameter size: {0} instead of {1}",
                                                                     values4.Count(), 6), OutputText, InputText);
                return;
            }

            ProductFamilyType prod;

            // Enum.TryParse accepts either a member name or a numeric string, so the family field
            // may arrive in either form.
            if (!Enum.TryParse(values4[0 ], out prod))
            {
                Exception = new SwitchCommandException("DeviceInfo (" + DeviceInfo + ")",
                    string.Format("Invalid Device Family Type: {0}", values4[0 ]),
                    OutputText, InputText);
                return;
            }
            ProductFamily = prod;

            EFrameSize frame;
            if (!Enum.TryParse(values4[1 ], out frame))
            {
                Exception = new SwitchCommandException("DeviceInfo (" + DeviceInfo + ")",
                    string.Format("Invalid Frame Size: {0}", values4[1 ]),
                    OutputText, InputText);
                return;
            }
            FrameSize = frame;

            int portInstalled;
            if (!int.TryParse (values4 [2], out portInstalled)) {
                Exception = new SwitchCommandException("DeviceInfo (" + DeviceInfo + ")",
													   string.Format("Invalid installed port variable: {0}",  values4 [2]),
													   OutputText , InputText);
				
				return;
			}
						// The available port count is not read from the reply. It is the integer
						// value of the parsed FrameSize enum, while the installed count comes from
						// field 2.
						TotalPortAvailable = (int)FrameSize;
			TotalPortInstalled = portInstalled;


			// Splitting on the double quote strips the surrounding quotes. Exactly one piece must
			// remain, so an empty serial or one that contains a quote is rejected.
			string[] sn = values4 [3].Split (new [] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
			if (sn.Count () != 1) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                       string.Format("Invalid Serial Number: {0}", values4[3]),
														OutputText, InputText);
				return;
			}
			SerialNumber = sn[0 ];


			// Dots, the letter v and quotes all separate the parts, so "v1.2.3" yields
			// ["1","2","3"] and "v1.2" yields ["1","2"].
			string[] ver = values4 [4].Split (new[] { ".","v","\"" }, StringSplitOptions.RemoveEmptyEntries);
			if (ver.Count () < 2) {
				Exception =	new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
												string.Format ("Invalid Version Format: {0} (v#.#)",  values4 [4]),
														OutputText , InputText);
				return;
			}

			// rev starts at 0, so a two-part version such as v1.2 becomes 1.2.0. With four or more
			// parts the third is not parsed and the revision also stays 0.
			int major, minor, rev = 0;
			if (!int.TryParse (ver [0 ], out major)) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                        string.Format("Invalid Version Major Format: {0}", ver[0]),
                                                        OutputText, InputText);
				return;
			}
			if (!int.TryParse (ver [1 ], out minor)) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                        string.Format("Invalid Version Minor Format: {0}", ver[1]),
														OutputText , InputText);
				return;
			}
			if (ver.Count () == 3 && !int.TryParse (ver [2], out rev)) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                       string.Format("Invalid Version Revision Format: {0}", ver[2]),
														OutputText, InputText);
				return;
			}
			SwitchVersion = new Version (major, minor, rev);


			// Format: mm/dd/yyyy
            string[] date = values4[5].Split(new[] { "/", "\"" }, StringSplitOptions.RemoveEmptyEntries);

			// The date field must split into exactly three numbers, read as month, day and year in
			// that order.
			if (date.Count () != 3) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                        string.Format("Invalid Date Format: {0} (month\\day\\year)", values4[5]),
                                                        OutputText, InputText);
				return;
			}
			int month,day,year;
			if (!int.TryParse (date [0 ], out month)) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                        string.Format("Invalid Date Month Format: {0}", date[0]),
                                                        OutputText, InputText);
				return;
			}
			if (!int.TryParse (date [1 ], out day)) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                        string.Format("Invalid Date Day Format: {0}", date[1]),
                                                        OutputText, InputText);
				return;
			}
			if (!int.TryParse (date [2 ], out year)) {
				Exception = new SwitchCommandException ("DeviceInfo (" + DeviceInfo + ")",
                                                        string.Format("Invalid Date Year Format: {0}", date[2]),
                                                        OutputText, InputText);
				return;
			}
			// The parts are only checked to be integers. A value such as month 13 passes TryParse
			// and reaches the DateTime constructor, which throws ArgumentOutOfRangeException
			// instead of setting Exception.
			LatestUpdate = new DateTime (year, month, day);

 
			// Success is reached only after all six fields have parsed. Any early return leaves
			// the properties before the failing field already updated.
			Success = true;
        }
    }

    /// <summary>
    /// Holds one I/O card's slot, card type and the SFP type of each of its ports.
    /// </summary>
    public class CardData
    {
        public int SlotNumber;

        public EIoCardType IoCardType;

        public List<ESFPType> PortsType;

        /// <summary>
        /// Starts with an empty port list, which the card-info parser appends to one entry per
        /// reply field.
        /// </summary>
        public CardData()
        {
            SlotNumber = 0;
            IoCardType = EIoCardType.MatrixIo8xHDCP_Rs232;
            PortsType = new List<ESFPType>();
        }

        /// <summary>
        /// Fills in eight SM_long ports for the given slot, with the same card type as the
        /// parameterless constructor.
        /// </summary>
        public CardData(int cardId)
        {
            SlotNumber = cardId;
            IoCardType = EIoCardType.MatrixIo8xHDCP_Rs232;
            PortsType = new List<ESFPType>()
			{
				ESFPType.SM_long, ESFPType.SM_long, ESFPType.SM_long, ESFPType.SM_long,
				ESFPType.SM_long, ESFPType.SM_long, ESFPType.SM_long, ESFPType.SM_long
			};
        }
    }

    public class SwitchCommandSystemGeometryCardInfo : SwitchCommand
    {
        public List<CardData> CardDataList { get; protected set; }

        /// <summary>
        /// The id constructor stores the requested card here. The parameterless constructor leaves
        /// -1, which marks the "%SG2.*" all-cards form.
        /// </summary>
        public int CardIndex = -1;

        public SwitchCommandSystemGeometryCardInfo(int ioCardId)
            : base("%SG2", "System Geometry: Card Info")
        {
            CardDataList = new List<CardData>();
            CardIndex = ioCardId;
            // The command text sent is CommandName followed by the card id and a carriage return,
            // so each id produces a different request.
            OutputText = CommandName + ioCardId + '\r';
        }

        public SwitchCommandSystemGeometryCardInfo()
            : base("%SG2.*", "System Geometry: Card Info")
        {
            CardDataList = new List<CardData>();
            CardIndex = -1;
            OutputText = CommandName + '\r';
        }

        /// <summary>
        /// Returns false, unlike the other commands in this file.
        /// </summary>
        public override bool IsSupportedByFirmware
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the list before adding one entry per virtual card, so repeated simulation does
        /// not accumulate entries.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            CardDataList.Clear();
            for (int i = 0; i < matrix.IoCards.Count(); i++)
            {
                CardDataList.Add(new CardData()
                {
                    SlotNumber = matrix.IoCards[i].Id,
                    IoCardType = matrix.IoCards[i].IoCardType,
                    PortsType = matrix.IoCards[i].PortsType
                });
            }

            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Each card comes back on its own line, so splitting on carriage returns and the "OK>"
            // prompt gives one string per card.
            string[] cardAnswer = InputText.Split(new[] { "\r", "OK>" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string t in cardAnswer)
            {
                CardData t1 = new CardData();

                // Expected fields: slot, card type, one field that is not read, then one SFP type
                // per port. For example, "2,MatrixIo8xHDCP_Rs232,x,SM_long,SM_long" gives slot 2
                // with two SM_long ports. Fewer than four fields means a card with no ports and is
                // rejected.
                string[] values = t.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Count() < 4)
                {
                    Exception = new SwitchCommandException(CommandDescription, "Invalid Input parameter count (expecting at least 4 parameters)", OutputText,InputText);
                    return;
                }
                int id;

                if (!int.TryParse(values[0], out id))
                {
                    Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid port slot number: {0}", values[0]), OutputText, InputText);
                    return;
                }
                t1.SlotNumber = id;

                EIoCardType cardType;
                if (!Enum.TryParse(values[1], out cardType))
                {
                    Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid io Card Type: {0}", values[1]), OutputText,InputText);
                    return;
                }
                t1.IoCardType = cardType;

                // Starts at index 3, skipping field 2. Every remaining field must name an
                // ESFPType.
                for (int j = 3; j < values.Count(); j++)
                {
                    ESFPType type;
                    if (!Enum.TryParse(values[j], out type))
                    {
                        Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid SFP Type: {0}", values[j]), OutputText,InputText);
                        return;
                    }
                    t1.PortsType.Add(type);
                }
                // The list is not cleared before parsing. Cards parsed before a failing line stay
                // in the list, and parsing the same command again appends to it.
                CardDataList.Add(t1);
            }
            Success = true;
        }
    }

    public class SwitchCommandAirFilterReport : SwitchCommand
    {
        /// <summary>
        /// Days remaining until the filter needs replacing. UpdateStatus accepts only 0 to 7000.
        /// </summary>
        public int DaysBeforeReplacement
        { get; set; }

        public EFilterStatus FilterStatus
        { get; set; }

        public SwitchCommandAirFilterReport()
            : base("%DG3", "Air Filter Report")
        {
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            FilterStatus = matrix.FilterStatus;
            // Simulate copies only FilterStatus from the switch. DaysBeforeReplacement keeps
            // whatever value it already holds when the status is computed.
            Success = UpdateStatus();
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            if (InputText.Count() == 0)
            {
                Exception = new SerialException(string.Format("Power Supply Report: Empty Input string.", InputText));
                return;
            }

            // The reply splits on commas and the End_r_ok_r terminator into two fields: filter
            // status and days remaining.
            string[] values4 =
                InputText.Split(new[] { ",", End_r_ok_r }, StringSplitOptions.RemoveEmptyEntries);

            if (values4.Count() != 2)
            {
                // Unlike the other checks in this file, a wrong field count throws here instead of
                // setting Exception.
                throw new SerialException(string.Format("Air filter Report: Invalid items count ({0}). Expecting 2 items.", 
                                                        values4.Count()));
            }

            EFilterStatus filterStatus;
            // A status that does not parse leaves the previous FilterStatus in place, and parsing
            // carries on to the day count.
            if (Enum.TryParse(values4[0 ], out filterStatus))
            {
                FilterStatus = filterStatus;
            }

            // Int32.Parse throws FormatException on a non-numeric day count.
            DaysBeforeReplacement = Int32.Parse(values4[1 ]);

            Success = UpdateStatus();
        }

        /// <summary>
        /// Maps the day count to a monitoring colour and returns whether the count was in range.
        /// For example, 20 gives Green, 15 and 10 give Yellow, 5 and 0 give Red, and 8000 or -1
        /// give Yellow and return false.
        /// </summary>
        private bool UpdateStatus()
        {
            // valid days interval is 0 to 7000.
            if (DaysBeforeReplacement > 7000 || DaysBeforeReplacement < 0)
            {
                Status = EMonitoringStatus.Yellow;
                return false;
            }

            Status = DaysBeforeReplacement > 15
                         ? EMonitoringStatus.Green
                         : (DaysBeforeReplacement > 5
                                ? EMonitoringStatus.Yellow
                                : EMonitoringStatus.Red);


            return true;
        }
    }

    /// <summary>
    /// "%DG2": four fan statuses then four fan speeds, e.g. "0,0,0,0,2600,2601,2599,2598".
    /// </summary>
    public class SwitchCommandFanReport : SwitchCommand
    {
        #region Properties
        public EFanStatus Fan1Status { get; set; }
        public EFanStatus Fan2Status { get; set; }
        public EFanStatus Fan3Status { get; set; }
        public EFanStatus Fan4Status { get; set; }
        public int Fan1Speed { get; set; }
        public int Fan2Speed { get; set; }
        public int Fan3Speed { get; set; }
        public int Fan4Speed { get; set; }
        #endregion

        /// <summary>
        /// The base constructor receives the "%DG2" command string and a description.
        /// </summary>
        public SwitchCommandFanReport()
            : base("%DG2", "Fan Report", true)
        {
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        /// <summary>
        /// Fans the virtual switch does not have report Normal at speed 0.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            // Appending four default fans guarantees that indexes 0 to 3 exist whatever the
            // virtual switch holds. With two real fans, entries 2 and 3 are the padding, and any
            // extra real fans past four are ignored.
            var fans = matrix.Fans.Concat(Enumerable.Repeat(new VirtualFan(), 4)).ToList();
            Fan1Status = fans[0].FanStatus;
            Fan2Status = fans[1].FanStatus;
            Fan3Status = fans[2].FanStatus;
            Fan4Status = fans[3].FanStatus;
            Fan1Speed = fans[0].FanSpeed;
            Fan2Speed = fans[1].FanSpeed;
            Fan3Speed = fans[2].FanSpeed;
            Fan4Speed = fans[3].FanSpeed;
            UpdateStatus();
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            if (InputText.Count() == 0)
            {
                Exception = new SerialException("Fan Report: Empty Input string.");
                return;
            }

            // Commas and the End_r_ok_r terminator separate the fields. Exactly eight must remain:
            // four statuses followed by four speeds.
            string[] split = InputText.Split(new string[] { ",", End_r_ok_r }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Count() != 8)
            {
                Exception = new SerialException(string.Format("Fan Report: Invalid items count ({0}). Expecting 8 items.", split.Count()));
                return;
            }

            // int.Parse throws on a non-numeric field. Casting the integer to EFanStatus accepts
            // any number, including ones with no named member.
            Fan1Status = (EFanStatus)int.Parse(split[0]);
            Fan2Status = (EFanStatus)int.Parse(split[1]);
            Fan3Status = (EFanStatus)int.Parse(split[2]);
            Fan4Status = (EFanStatus)int.Parse(split[3]);
            Fan1Speed = int.Parse(split[4]);
            Fan2Speed = int.Parse(split[5]);
            Fan3Speed = int.Parse(split[6]);
            Fan4Speed = int.Parse(split[7]);
            // Status is computed only after all four fan statuses have been assigned, because
            // UpdateStatus reads all of them.
            UpdateStatus();
            Success = true;
        }

        /// <summary>
        /// Green when every fan is Normal, Red when a rotor is locked, Yellow otherwise.
        /// </summary>
        private void UpdateStatus()
        {
            // For example, Normal, Normal, RotorLocked, Normal gives Red. Any non-Normal mix
            // without RotorLocked gives Yellow.
            var statuses = new[] { Fan1Status, Fan2Status, Fan3Status, Fan4Status };
            Status = statuses.All(s => s == EFanStatus.Normal)
                ? EMonitoringStatus.Green
                : (statuses.Contains(EFanStatus.RotorLocked) ? EMonitoringStatus.Red : EMonitoringStatus.Yellow);
        }
    }

    /// <summary>
    /// "%SM" reads the switching mode ("SM1" single switching, "SM0" otherwise, as SwitchSimulation
    /// answers); "%SM0" / "%SM1" set it, the digit being the ESystemMode value.
    /// </summary>
    public class SwitchCommandSwitchMode : SwitchCommand
    {
        /// <summary>
        /// Decides whether Simulate and the reply parser treat this command as a read or a write.
        /// </summary>
        public EMode Mode { get; protected set; }

        public ESystemMode SwitchMode { get; protected set; }

        public SwitchCommandSwitchMode()
            : base("%SM", "Get Switch Mode", true)
        {
            Mode = EMode.Get;
        }

        /// <summary>
        /// The command string ends with the enum's integer value, so a mode whose value is 1 sends
        /// "%SM1".
        /// </summary>
        public SwitchCommandSwitchMode(ESystemMode switchMode)
            : base("%SM" + (int)switchMode, "Set Switch Mode", true)
        {
            Mode = EMode.Set;
            SwitchMode = switchMode;
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            // A set command writes its mode into the virtual switch, and a get command reads the
            // switch's current mode back.
            if (Mode == EMode.Set)
                matrix.CurrentSwitchingMode = SwitchMode;
            else
                SwitchMode = matrix.CurrentSwitchingMode;
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Splits off carriage returns and the "OK>" prompt, so only real answer lines remain.
            string[] split = InputText.Split(new string[] { "\r", "OK>" }, StringSplitOptions.RemoveEmptyEntries);
            if (Mode == EMode.Set)
            {
                // A set command expects nothing but the prompt back. Any leftover line is treated
                // as the device refusing the mode.
                if (split.Count() > 0)
                {
                    Exception = new SwitchCommandException(CommandDescription, string.Format("Unable to set switch mode {0}", SwitchMode), OutputText, InputText);
                    return;
                }
                Success = true;
                return;
            }

            int mode;
            // The checks short-circuit in order, so Substring runs only on a single line that
            // starts with "SM". For example, "SM1" parses to 1, while "XM1" or two lines are
            // rejected.
            if (split.Count() != 1 || !split[0].StartsWith("SM") || !int.TryParse(split[0].Substring(2), out mode))
            {
                Exception = new SwitchCommandException(CommandDescription, "Invalid switch mode answer", OutputText, InputText);
                return;
            }
            // Only 1 maps to SingleSwitching. Any other number, such as 0 or 2, gives
            // DualSwitching.
            SwitchMode = (mode == 1) ? ESystemMode.SingleSwitching : ESystemMode.DualSwitching;
            Success = true;
        }
    }
}
