/*
 * Builds the text of VLCP commands: constants for fixed queries and static methods that append
 * parameters. The commands are grouped into nested classes for VGA, scaler, audio, EDID and
 * pro-audio areas. Many commands have both a short code name and a descriptive alias holding the
 * same string, such as I0 and GetDeviceName. Parameters usually follow the code after a comma, and
 * Array splits a comma-separated result back into its fields.
 */
using System;

namespace ObvaVo.VLCP
{
    public class CMD
    {
        public const string I0 = "I0";
        public const string GetDeviceName = I0;

        public const string I1 = "I1";
        public const string GetDeviceSerial = I1;

        public const string I2 = "I2";
        public const string GetDeviceSerialAlias = I2;

        public const string I3 = "I3";
        public const string GetCrc = I3;

        public const string I5 = "I5";
        public const string GetFirmwareVersion = I5;

        /// <summary>
        /// Both names build the same string, so port 2 gives "I6,2".
        /// </summary>
        public static string I6(int portId) { return GetOpticalLinkStatus(portId); }
        public static string GetOpticalLinkStatus(int portId) { return "I6," + portId.ToString(); }

        /// <summary>
        /// Port 1 gives "I7,1". VlcpHdmiPort passes its port type's integer value here, and it also
        /// uses the built string as a dictionary key.
        /// </summary>
        public static string I7(int portId) { return GetDeviceVideoStatus(portId); }
        public static string GetDeviceVideoStatus(int portId) { return "I7," + portId.ToString(); }

        public const string I9 = "I9";
        public const string GetLedStatus = I9;

        public const string I10 = "I10";
        public const string GetSystemStatus = I10;

        /// <summary>
        /// The argument 1 is fixed in the string rather than passed in.
        /// </summary>
        public const string GetMonitorName = "I11,1";

        public const string I22 = "I22";
        public const string ScanForDevices = I22;

        public const string GetMuteStatus = "V?";
        private const string MuteTemplate = "V1,{0},{1},{2}";
        /// <summary>
        /// When enabled, the color goes with the command, so (true, 255, 0, 0) gives "V1,255,0,0".
        /// When disabled, the color values are ignored and only "V0" is sent.
        /// </summary>
        public static string SetMuteStatus(bool enabled, int R, int G, int B)
        {
            return enabled ? 
                String.Format(MuteTemplate, R, G, B) :
                "V0";
        }

        public const string GetButtonsLock = "L?";
        /// <summary>
        /// true gives "L1" and false gives "L0".
        /// </summary>
        public static string SetButtonsLock(bool enabled) { return "L" + (enabled ? "1" : "0"); }

        public const string S8 = "S8";
        public const string GetAliasAddress = S8;
        /// <summary>
        /// The address is appended as given with no checking, so "7" gives "S8,7".
        /// </summary>
        public static string SetAddress(string address) { return S8 + "," + address; }

        /// <summary>
        /// Unlike I6 and I7, no comma is used: port 3 gives "P3".
        /// </summary>
        public static string SetPortAsActive(int portId) { return "P" + portId.ToString(); }
        
        public const string Z3 = "Z3";
        public const string ResetAudioSettings = Z3;

        public class Vga
        {
            public const string GetVersion = "VM0";
            public const string Reset = "VM1";
            public const string ResetNvRam = "VM2";
            public const string GetCurrentPanel = "VM3";
            public const string GetSupportedPanels = "VM4";
            /// <summary>
            /// Index 2 gives "VM5,2".
            /// </summary>
            public static string SelectPanel(int index) { return "VM5," + index.ToString(); }
            public const string ButtonF1 = "VMF1";
        }
        //Vga

        public class Scaler
        {
            public const string GetVersion = "SCv";
            public const string GetConfig = "SCc";
            public const string GetScalerMode = "SCm";
            public const string GetScalerAuto = "SCa";
            public const string GetModes = "SCd";
            public const string GetPresetMode = "SCr";
            public const string GetZoomPreset = "SCz";
            public const string GetLEDStatus = "SCl";
        }
        // Scaler

        public class Audio
        {
            public const string EnableTone = "TN1";
            public const string DisableTone = "TN0";
            public const string GetTone = "TN?";

            public const string GetInputGain = "GI?";
            /// <summary>
            /// Gain is written as a decimal integer, so 10 gives "GIL,10".
            /// </summary>
            public static string SetInputLeftGain(int inputVolumeLeft) { return "GIL," + inputVolumeLeft.ToString(); }
            public static string SetInputRightGain(int inputVolumeRight) { return "GIR," + inputVolumeRight.ToString(); }

            /// <summary>
            /// Uses the same GIL and GIR prefixes as the gain setters, with M for mute and U for
            /// unmute in place of a number.
            /// </summary>
            public static string SetInputLeftMute(bool mute) { return mute ? "GIL,M" : "GIL,U"; }
            public static string SetInputRightMute(bool mute) { return mute ? "GIR,M" : "GIR,U"; }

            public const string GetInputAudioChannelMapping = "MI?";
            //Note: The order of Input is hardcored. If change, usage must also
            //      be changed
            public static string SetInputAudioChannelMapping(
                VlcpAudio.EChannelOutput left,
                VlcpAudio.EChannelOutput right,
                VlcpAudio.EChannelOutput subwoof,
                VlcpAudio.EChannelOutput center,
                VlcpAudio.EChannelOutput surroundLeft,
                VlcpAudio.EChannelOutput surroundRight,
                VlcpAudio.EChannelOutput surroundBackLeft,
                VlcpAudio.EChannelOutput surroundBackRight,
                VlcpAudio.EChannelOutput analogLeft,
                VlcpAudio.EChannelOutput analogRight)
            {
                // Exactly ten fields are written in the fixed parameter order. The first field
                // follows "MI" directly with no comma, so a first value of 10 starts the string
                // "MIA,".
                return String.Format("MI{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                    ChannelOutputToString(left),
                    ChannelOutputToString(right),
                    ChannelOutputToString(subwoof),
                    ChannelOutputToString(center),
                    ChannelOutputToString(surroundLeft),
                    ChannelOutputToString(surroundRight),
                    ChannelOutputToString(surroundBackLeft),
                    ChannelOutputToString(surroundBackRight),
                    ChannelOutputToString(analogLeft),
                    ChannelOutputToString(analogRight));
            }
            /// <summary>
            /// Mute is checked first and sent as "M". Every other value is sent as its byte value
            /// in uppercase hex with no padding, so 10 gives "A" and 16 gives "10".
            /// </summary>
            private static string ChannelOutputToString(VlcpAudio.EChannelOutput val)
            {
                if (val == VlcpAudio.EChannelOutput.Mute)
                    return "M";
                else
                    return ((byte)val).ToString("X");
            }

            public const string GetOutputGain = "GO?";
            public static string SetOutputLeftGain(int val) { return "GOL," + val.ToString(); }
            public static string SetOutputRightGain(int val) { return "GOR," + val.ToString(); }
            public static string SetOutputLeftMute(bool mute) { return "GOL," + (mute ? "M" : "U"); }
            public static string SetOutputRightMute(bool mute) { return "GOR," + (mute ? "M" : "U"); }

            public const string GetAudioOpticalPortSelection = "SO?";
            public static string SetAudioOpticalPortSelection(VlcpAudio.EAudioOpticalPortSelection selection)
            {
                // The enum's integer value is appended directly, so a value of 1 gives "SO1".
                return "SO" + ((int)selection);
            }

            public const string GetAudioAnalogOut = "AO?";
            public static string SetAudioAnalogOutSettings(VlcpAudio.EAnalogOutputChannelSelection selection)
            {
                return "AO" + ((int)selection).ToString();
            }

            public const string GetHDMIOut = "HO?";
            public static string SetHdmiOutputSettings(
             VlcpAudio.EHdmiOutputChannelSelection hdmiOutputChannelSelection,
             VlcpAudio.EOutputDataWidth outputDataWidth,
             VlcpAudio.EOutputSamplingRate outputSamplingRate)
            {
                // Unlike the channel mapping, these byte values are written in decimal, so 2, 1, 0
                // gives "HO2,1,0".
                return String.Format("HO{0},{1},{2}",
                (byte)hdmiOutputChannelSelection,
                (byte)outputDataWidth,
                (byte)outputSamplingRate);
            }
        }
        //Audio

        public class Edid
        {
            public const string GetCurrentEdidMode = "C?";
            /// <summary>
            /// The mode's integer value follows "C" with no comma.
            /// </summary>
            public static string SetCurrentEdidMode(EEdidMode mode) { return "C" + ((int)mode).ToString(); }

            /// <summary>
            /// All four EDID reads use I8 and differ only in the argument after the comma.
            /// </summary>
            public const string GetValvalinEdid = "I8,0";
            public const string GetLocalEdid = "I8,1";
            public const string GetStoredEdid = "I8,4";
            public const string GetRemoteEdid = "I8,3";
        }

        public class ProAudio
        {
            /// <summary>
            /// The setter and getter share the code Y2: the setter appends ",value" (for example
            /// "Y2,1"), and the getter sends the bare code. Y1, Y3 and Y4 follow the same pattern.
            /// </summary>
            public static string SetInputImpedance(EInputImpedance val) { return String.Format("Y2,{0}", (int)val); }
            public const string GetInputImpedance = "Y2";

            public static string SetInputPowerLevel(VlcpProAudioModule.EInputPowerLevel val) { return String.Format("Y1,{0}", (int)val); }
            public const string GetInputPowerLevel = "Y1";

            public static string SetOutputPowerLevel(VlcpProAudioModule.EOutputPowerLevel val) { return String.Format("Y3,{0}", (int)val); }
            public const string GetOutputPowerLevel = "Y3";

            public static string SetLoopThrough(VlcpProAudioModule.ELoopThrough val) { return String.Format("Y4,{0}", (int)val); }
            public const string GetLoopThrough = "Y4";

            public const string GetInputGain = "Y5";
            public const string GetOutputGain = "Y6";
        }


        /// <summary>
        /// Splits on every comma without trimming and keeps empty fields, so "I6,2" gives ["I6",
        /// "2"]; a null argument throws NullReferenceException.
        /// </summary>
        public static string[] Array(string commandResult){ return commandResult.Split(','); }
    }
}
