/*
 * Models serial-port settings that are read from and written to a device over VLCP, with one
 * Rs232Setting per value. VlcpRs232General supplies shared tables that map each duplex, handshake
 * and unselected-RX enum value to display text, plus a default for each table. An Rs232Setting
 * holds a current and a default value and reads the current one from element CommandIndex of the
 * reply to its CommandId. It shows or accepts that value through its description table. Apply
 * sends "CommandId,value", except for S20, which is handed to the device's serial-format methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
    public static class VlcpRs232General
    {
        /// <summary>
        /// Keys are enum values and values are the text shown for them. Rs232Setting looks up text
        /// by key and keys by text, and if two keys share a text, the Value setter takes the first
        /// found.
        /// </summary>
        private static Dictionary<ESerialDuplexControl, string> SerialPortDuplexControlDictionary = new Dictionary<ESerialDuplexControl, string>
                                                                                         {
                                                                                             {
                                                                                                 ESerialDuplexControl.Normal_Full_Duplex,
                                                                                                 "Normal full duplex"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialDuplexControl.Ignore_Rx_NoBuffer,
                                                                                                 "Ignore RX data traffic and don't buffer"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialDuplexControl.Buffer_Rx_UntilAddress,
                                                                                                 "Buffer Rx data until 'set-receiver-address'"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialDuplexControl.Buffer_Rx_Until_Cmd_R,
                                                                                                 "Buffer Rx data until VLCP-'R' command"
                                                                                                 },
                                                                                         };
        /// <summary>
        /// Returns the same dictionary instance on each call. A change a caller makes to it shows
        /// up in every setting built from it, because the constructor stores the reference it is
        /// given.
        /// </summary>
        public static Dictionary<ESerialDuplexControl, string> SerialPortDuplexControlValues
        {
            get { return SerialPortDuplexControlDictionary; }
        }

        public static ESerialDuplexControl DefaultSerialPortDuplexControl
        {
            get { return ESerialDuplexControl.Normal_Full_Duplex; }
        }


        private static Dictionary<ESerialHandShakingControl, string> SerialHandShakingControlDictionary = new Dictionary<ESerialHandShakingControl, string>
                                                                                         {
                                                                                             {
                                                                                                 ESerialHandShakingControl.IgnoreAll, "Ignore all"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialHandShakingControl.Use_HW_RTS_CTS, "Use RTS/CTS"
                                                                                                 },
                                                                                             {
                                                                                                ESerialHandShakingControl.Use_HW_DTR_DSR, "Use DTR/DSR"
                                                                                                },
                                                                                             {
                                                                                                 ESerialHandShakingControl.Use_Hardware_via_RTS_CTS_DTR_DTS, "Use pass through"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialHandShakingControl.Use_Local_LoopBack_via_RTS_CTS_DTR_DTS, "Use local loop-back"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialHandShakingControl.Use_Soft_via_XON_XOFF, "Use Software (XON/XOFF)"
                                                                                                 },
                                                                                             {
                                                                                                 ESerialHandShakingControl.Use_Combo_via_XON_XOFF_CTS, "Use combo Software/Hardware"
                                                                                                 }
                                                                                         };
        public static Dictionary<ESerialHandShakingControl, string> SerialHandShakingControlValues
        {
            get { return SerialHandShakingControlDictionary; }
        }

        public static ESerialHandShakingControl DefaultSerialHandShakingControl
        {
            get { return ESerialHandShakingControl.IgnoreAll; }
        }


        /// <summary>
        /// Same shape as the two tables above: three behaviors, with IgnoreIncoming as the default.
        /// </summary>
        private static Dictionary<EUnselectedRxBehavior, string> UnselectedRxBehaviorDictionary = new Dictionary<EUnselectedRxBehavior, string>
                                                                                         {
                                                                                             { EUnselectedRxBehavior.IgnoreIncoming, "Ignore incoming" },
                                                                                             { EUnselectedRxBehavior.Buffer_Rx_UntilAddress, "Buffer RX until 'set-receiver-address'" },
                                                                                             { EUnselectedRxBehavior.Buffer_Rx_UntilCmd_R, "Buffer RX until VLCP-'R' command" },
                                                                                         };
        public static Dictionary<EUnselectedRxBehavior, string> UnselectedRxBehaviorValues
        {
            get { return UnselectedRxBehaviorDictionary; }
        }

        public static EUnselectedRxBehavior DefaultUnselectedRxBehavior
        {
            get { return EUnselectedRxBehavior.IgnoreIncoming; }
        }

    }

    /// <summary>
    /// DataType is the setting's value type, normally the enum named by EnumType. ValueInt, and
    /// Apply for non-string values, rely on that pairing.
    /// </summary>
    public class Rs232Setting<DataType> : VlcpBase, IRs232Setting
    {
        /// <summary>
        /// Supplies the Remote target and VLCP channel for Refresh, and the serial-format methods
        /// that Apply uses for S20.
        /// </summary>
        VlcpDevice Device;

        /// <summary>
        /// False while Refresh is querying, and left false if the query or the parse throws.
        /// </summary>
        public bool Supported { get; set; }

        public string CommandId { get; set; }  // S05

        public int CommandIndex { get; set; } // 0

        public string Description { get; set; }

        /// <summary>
        /// ValueInt converts CurValue to this enum's underlying integer type. It must be an enum
        /// type, or Enum.GetUnderlyingType throws.
        /// </summary>
        public Type EnumType { get; set; } // typeof(ESerialPortStopBits)

        /// <summary>
        /// The constructor replaces this with its argument, and the table is kept by reference, not
        /// copied.
        /// </summary>
        private Dictionary<DataType, string> ValueDescriptions = new Dictionary<DataType, string>();

        protected DataType DefaultValue;

        protected DataType CurValue;

        /// <summary>
        /// Gives the raw value's name, such as the enum identifier, not the display text that Value
        /// returns.
        /// </summary>
        public override string ToString()
        {
            return CurValue.ToString();
        }

        public string Value
        {
            get
            {
                // Throws KeyNotFoundException if CurValue has no description in the table.
                return ValueDescriptions[CurValue];
            }
            set
            {
                // Reverse lookup that collects every key whose description equals the given text
                // and keeps the first. An unknown text leaves the list empty, so indexing [0]
                // throws IndexOutOfRangeException and CurValue is not changed.
                var values = from KeyValuePair<DataType, string> pair in (System.Collections.IEnumerable)ValueDescriptions
                             where value == pair.Value
                             select pair.Key;

                CurValue = values.ToArray()[0];
            }
        }

        public int ValueInt
        {
            get
            {
                // Converts through the enum's underlying type before casting, so the number sent
                // matches the enum's declared value rather than its position in the table.
                var numType = Enum.GetUnderlyingType(EnumType);
                var value = Convert.ChangeType(CurValue, numType);
                return (int)value;
            }
        }

        public string[] Values { get { return ValueDescriptions.Values.ToArray(); } }

        /// <summary>
        /// The current value starts at the default, so calling Apply before any Refresh sends the
        /// default.
        /// </summary>
        public Rs232Setting(VlcpDevice device, string commandId, int commandIndex, string description, Type enumType, DataType defaultValue, Dictionary<DataType, string> valueDescriptions)
            : base(device.Mvm, device.Vlcp)
        {
            Device = device;
            CommandId = commandId;
            CommandIndex = commandIndex;
            Description = description;
            EnumType = enumType;
            CurValue = defaultValue;
            DefaultValue = defaultValue;
            ValueDescriptions = valueDescriptions;
        }

        /// <summary>
        /// Sends nothing itself; Apply must follow for the device to change.
        /// </summary>
        public void SelectDefault()
        {
            CurValue = DefaultValue;
        }

        public void Refresh(System.ComponentModel.BackgroundWorker bw)
        {
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Refreshing RS-232 settings...");

            // Cleared first so that a throw from either call below leaves the setting marked
            // unsupported.
            Supported = false;

            var result = Device.Vlcp.CallVlcpFunctionWithArray(CommandId, Device.Remote, bw);
            Vlcp.ParseResult(bw, CommandId, () =>
            {
                // Takes one element of the reply and ignores the rest.
                CurValue = result.GetArrayElement<DataType>(CommandIndex);
            });

            Supported = true;
        }


        public void Apply(System.ComponentModel.BackgroundWorker bw)
        {
            // S20 is not sent as a single value: the device applies the whole format. It uses the
            // serial path when the comm object is a SerialPortViewModel and the other path
            // otherwise, and nothing more is sent here.
            if(CommandId == "S20")
            {   // we gotta set the whole format through another vlcp function
                if(Vlcp.Comm is ObvaVo.UI.ViewModel.SerialPortViewModel)
                {
                    this.Device.ApplySerialPortFormatSerial(bw);
                }
                else
                {
                    this.Device.ApplySerialPortFormatOther(bw);
                }
                return;
            }

            // String values are sent as their text and other values as ValueInt, so CommandId S05
            // with a ValueInt of 2 sends "S05,2". CommandIndex plays no part in what is sent.
            if(this.CurValue is String)
            {
                Vlcp.SafeCallVlcpFunction(String.Format("Applying setting ({0})...", CommandId), CommandId + "," + CurValue.ToString(), Device.Remote, bw);
            }
            else
            {
                Vlcp.SafeCallVlcpFunction(String.Format("Applying setting ({0})...", CommandId), CommandId + "," + this.ValueInt.ToString(), Device.Remote, bw);
            }
        }

    }

}
