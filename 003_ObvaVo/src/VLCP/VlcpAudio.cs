/*
 * Keeps a local copy of a device's audio settings in public fields, fills it from VLCP query
 * replies and turns it back into VLCP commands. Refresh picks the query set by device family. One
 * family yields input gain, mute flags and a ten-slot channel map. The other yields output gain,
 * mute flags, the optical port and the analog and HDMI output modes, and both read the tone flag.
 * Each Set or Apply method reads only the fields it needs, so callers change a field first and
 * then call the matching method. ResetSettings sends a reset and re-runs Refresh, and Refresh also
 * refreshes a VlcpProAudioModule attached as the device's Aux.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
    public class VlcpAudio : VlcpBase
    {
        /// <summary>
        /// Kept for its family flags, its Remote target and its Aux module, which the calls below
        /// read.
        /// </summary>
        CoreModule Device;

        /// <summary>
        /// Gains are held one below the number the device reports. Refresh subtracts 1 and the gain
        /// setters add it back, so a reported 11 is stored as 10 and sent as 11 again. The Input
        /// fields are filled only on the Titan branch of Refresh, the Output fields only on the
        /// Ruby branch.
        /// </summary>
        public int InputVolumeLeft;
        public bool InputVolumeLeftMute;
        public int InputVolumeRight;
        public bool InputVolumeRightMute;
        public int OutputVolumeLeft;
        public bool OutputVolumeLeftMute;
        public int OutputVolumeRight;
        public bool OutputVolumeRightMute;

        /// <summary>
        /// Numbered sources for the channel map run from FrontLeft at 1 to AnalogRight at 10, with
        /// Mute at 0xFF. StringToChannelOutput casts parsed numbers straight into this type.
        /// </summary>
        public enum EChannelOutput
        {
            [Description("FL")] FrontLeft = 1,
            [Description("FR")] FrontRight,
            [Description("SW")] Subwoofer,
            [Description("C")] Center,
            [Description("SL")] SurroundLeft,
            [Description("SR")] SurroundRight,
            [Description("SBL")] SurroundBackLeft,
            [Description("SBR")] SurroundBackRight,
            [Description("AL")] AnalogLeft,
            [Description("AR")] AnalogRight,
            [Description("M")] Mute = 0xFF,
        }

        /// <summary>
        /// The ten slots are filled from positions 0 to 9 of the MI? reply in this declaration
        /// order, and SetChannelOutputMapping sends them back in the same order.
        /// </summary>
        public EChannelOutput ChannelFrontLeft;
        public EChannelOutput ChannelFrontRight;
        public EChannelOutput ChannelSubwoofer;
        public EChannelOutput ChannelCenter;
        public EChannelOutput ChannelSurroundLeft;
        public EChannelOutput ChannelSurroundRight;
        public EChannelOutput ChannelSurroundBackLeft;
        public EChannelOutput ChannelSurroundBackRight;
        public EChannelOutput ChannelAnalogLeft;
        public EChannelOutput ChannelAnalogRight;

        /// <summary>
        /// These enums start at 1, except EAudioOpticalPortSelection, whose Auto is 0. Refresh
        /// reads them straight out of reply elements by enum type.
        /// </summary>
        public enum EOutputDataWidth
        {
            Auto = 1,
            Width_16,
            Width_20,
            Width_24,
        }

        public EOutputDataWidth OutputDataWidth;

        public enum EOutputSamplingRate
        {
            Sampling_Auto = 1,
            Sampling_32,
            Sampling_44p1,
            Sampling_48,
        }

        public EOutputSamplingRate OutputSamplingRate;

        public enum EAnalogOutputChannelSelection
        {
            LeftAnalog_0_RightAnalog_1 = 1,
            DownMixStereo,
            LeftHDMI_0_RightHDMI_1,
            LeftHDMI_2_RightHDMI_3,
            LeftHDMI_4_RightHDMI_5,
            LeftHDMI_6_RightHDMI_7,
        }

        public EAnalogOutputChannelSelection AnalogOutputChannelSelection;

        public enum EHdmiOutputChannelSelection
        {
            Auto = 1,
            Stereo,
            Surround5_1,
            Surround7_1,
            Analog,
        }

        /// <summary>
        /// The HDMI channel selection, OutputDataWidth and OutputSamplingRate come from elements 0,
        /// 1 and 2 of one HO? reply, and SetHdmiOutput sends them back together.
        /// </summary>
        public EHdmiOutputChannelSelection HdmiOutputChannelSelection;

        public enum EAudioOpticalPortSelection
        {
            Auto = 0,
            Port1,
            Port2,
            Port3,
            Port4,
        }

        public EAudioOpticalPortSelection AudioOpticalPortSelection;

        public bool AudioTone;

        public VlcpAudio(CoreModule device)
            : base(device.Mvm, device.Vlcp)
        {
            this.Device = device;
        }

        /// <summary>
        /// Sends Z3 and pauses 100 ms before querying again. It then calls Refresh so the fields
        /// reflect the device's state after the reset.
        /// </summary>
        public void ResetSettings(BackgroundWorker bw)
        {
            // Reset to default settings
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Resetting audio settings...");
            Device.Vlcp.CallVlcpFunction("Z3", Device.Remote, bw, false);
            Thread.Sleep(100);
            this.Refresh(bw);
        }

        /// <summary>
        /// Queries are batched per family in one CallVlcpFunctionsWithArray call, and the replies
        /// are looked up by their query text. Each field group is passed to ParseResult on its own
        /// with its own log label. A device in neither family only gets a warning, and its fields
        /// keep their previous values.
        /// </summary>
        public void Refresh(BackgroundWorker bw)
        {
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Refreshing VLCP audio data...");

            Dictionary<string, ScriptArray> refreshResult = null;

            if (Device.IsTitanFamily)
            {
                // Titan replies: TN? carries the tone flag, GI? the input gain and mute pairs, and
                // MI? the ten-entry channel map.
                refreshResult = Vlcp.CallVlcpFunctionsWithArray(new[] { "TN?", "GI?", "MI?" }, Device.Remote, bw);
                var tone = refreshResult["TN?"];
                var gain = refreshResult["GI?"];
                var audioChannelMapping = refreshResult["MI?"];

                Vlcp.ParseResult(bw, "Audio Tone", () => { AudioTone = tone.GetArrayElement<bool>(0); });
                Vlcp.ParseResult(bw, "Input Volume", () =>
                {
                    // always returns 2 stereo channels
                    InputVolumeLeftMute = gain.GetArrayElement<string>(1) == "M";
                    // Elements 1 and 3 are mute markers, true only when they are exactly "M".
                    // Elements 2 and 4 are the left and right gains, each stored one lower, so a
                    // reply of 8 becomes 7.
                    InputVolumeLeft = gain.GetArrayElement<int>(2) - 1;
                    InputVolumeRightMute = gain.GetArrayElement<string>(3) == "M";
                    InputVolumeRight = gain.GetArrayElement<int>(4) - 1;
                });
                Vlcp.ParseResult(bw, "Input Channel", () =>
                {
                    // returns integers or M
                    ChannelFrontLeft = StringToChannelOutput(audioChannelMapping.ArrayElements[0]);
                    // Raw tokens go through StringToChannelOutput rather than GetArrayElement,
                    // because each may be a number with a radix prefix or the letter M.
                    ChannelFrontRight = StringToChannelOutput(audioChannelMapping.ArrayElements[1]);
                    ChannelSubwoofer = StringToChannelOutput(audioChannelMapping.ArrayElements[2]);
                    ChannelCenter = StringToChannelOutput(audioChannelMapping.ArrayElements[3]);
                    ChannelSurroundLeft = StringToChannelOutput(audioChannelMapping.ArrayElements[4]);
                    ChannelSurroundRight = StringToChannelOutput(audioChannelMapping.ArrayElements[5]);
                    ChannelSurroundBackLeft = StringToChannelOutput(audioChannelMapping.ArrayElements[6]);
                    ChannelSurroundBackRight = StringToChannelOutput(audioChannelMapping.ArrayElements[7]);
                    ChannelAnalogLeft = StringToChannelOutput(audioChannelMapping.ArrayElements[8]);
                    ChannelAnalogRight = StringToChannelOutput(audioChannelMapping.ArrayElements[9]);
                });
            }
            else if (Device.IsRubyFamily)
            {
                // Ruby replies: HO? is read three times below, at elements 0, 1 and 2, for the
                // HDMI channel mode, the data width and the sampling rate.
                refreshResult = Vlcp.CallVlcpFunctionsWithArray(new[] { "TN?", "GO?", "SO?", "AO?", "HO?" }, Device.Remote, bw);
                var tone = refreshResult["TN?"];
                var outputGain = refreshResult["GO?"];
                var audioOpticalPortSelection = refreshResult["SO?"];
                var audioAnalogOut = refreshResult["AO?"];
                var audioHdmiOut = refreshResult["HO?"];

                Vlcp.ParseResult(bw, "Audio Tone", () => { AudioTone = tone.GetArrayElement<bool>(0); });
                Vlcp.ParseResult(bw, "Output Volume", () =>
                {
                    OutputVolumeLeftMute = outputGain.GetArrayElement<string>(1) == "M";
                    // GO? has the same layout as GI?: mute markers at 1 and 3, and gains at 2 and
                    // 4 stored one lower.
                    OutputVolumeLeft = outputGain.GetArrayElement<int>(2) - 1;
                    OutputVolumeRightMute = outputGain.GetArrayElement<string>(3) == "M";
                    OutputVolumeRight = outputGain.GetArrayElement<int>(4) - 1;
                });
                Vlcp.ParseResult(bw, "Audio Optical Port Selection", () =>
                {
                    AudioOpticalPortSelection = audioOpticalPortSelection.GetArrayElement<EAudioOpticalPortSelection>(0);
                });
                Vlcp.ParseResult(bw, "Analog Output Channel Selection", () =>
                {
                    AnalogOutputChannelSelection = audioAnalogOut.GetArrayElement<EAnalogOutputChannelSelection>(0);
                });
                Vlcp.ParseResult(bw, "HDMI Output Channel Selection", () =>
                {
                    HdmiOutputChannelSelection = audioHdmiOut.GetArrayElement<EHdmiOutputChannelSelection>(0);
                });
                Vlcp.ParseResult(bw, "Output Data Width", () =>
                {
                    OutputDataWidth = audioHdmiOut.GetArrayElement<EOutputDataWidth>(1);
                });
                Vlcp.ParseResult(bw, "Output Sampling Rate", () =>
                {
                    OutputSamplingRate = audioHdmiOut.GetArrayElement<EOutputSamplingRate>(2);
                });

                // Only the Ruby branch logs completion. The Titan branch ends silently after its
                // three parse steps.
                bw.ReportLog("VLCP", LogEntryStatus.Ok, "VLCP audio data refreshed");
            }
            else
            {
                bw.ReportLog("VLCP", LogEntryStatus.Warning, "Audio not supported on this device");
            }

            // also needs to update the internal data structure of VlcpProAudioModule
            if(this.Device.Aux is VlcpProAudioModule)
            {
                (this.Device.Aux as VlcpProAudioModule).Refresh(bw);
            }
        }

        /// <summary>
        /// Sends TN1 when AudioTone is true and TN0 otherwise, mirroring the boolean that Refresh
        /// reads from TN?.
        /// </summary>
        public void ApplyTone(BackgroundWorker bw)
        {
            var command = AudioTone ? "TN1" : "TN0";
            Vlcp.SafeCallVlcpFunction("Toggle Audio Tone", command, Device.Remote, bw);
        }

        public void SetInputLeftGain(BackgroundWorker bw)
        {
            // Adds back the 1 that Refresh subtracted, so a stored 10 is sent as 11. The
            // right-channel setter below does the same.
            string command = CMD.Audio.SetInputLeftGain(InputVolumeLeft + 1);
            Vlcp.SafeCallVlcpFunction("Set Input Left Gain", command, Device.Remote, bw);
        }

        public void SetInputRightGain(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetInputRightGain(InputVolumeRight + 1);
            Vlcp.SafeCallVlcpFunction("Set Input Right Gain", command, Device.Remote, bw);
        }

        public void SetInputMuteLeft(BackgroundWorker bw)
        {
            // The mute setters pass the stored flag unchanged, and CMD.Audio builds the command
            // text from it.
            string command = CMD.Audio.SetInputLeftMute(InputVolumeLeftMute);
            Vlcp.SafeCallVlcpFunction("Set Input Mute Left", command, Device.Remote, bw);
        }

        public void SetInputMuteRight(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetInputRightMute(InputVolumeRightMute);
            Vlcp.SafeCallVlcpFunction("Set Input Mute Right", command, Device.Remote, bw);
        }

        public void SetChannelOutputMapping(BackgroundWorker bw)
        {
            // The arguments follow the MI? positions 0 to 9 that Refresh reads, so reordering
            // either side would swap channels on the device.
            var command = CMD.Audio.SetInputAudioChannelMapping(
                ChannelFrontLeft,
                ChannelFrontRight,
                ChannelSubwoofer,
                ChannelCenter,
                ChannelSurroundLeft,
                ChannelSurroundRight,
                ChannelSurroundBackLeft,
                ChannelSurroundBackRight,
                ChannelAnalogLeft,
                ChannelAnalogRight);

            Vlcp.SafeCallVlcpFunction("Set Channel Output Mapping", command, Device.Remote, bw);
        }

        public void SetOutputLeftGain(BackgroundWorker bw)
        {
            // Output gains use the same plus-one offset as the input gains, so a stored 0 is sent
            // as 1.
            string command = CMD.Audio.SetOutputLeftGain(OutputVolumeLeft + 1);
            Vlcp.SafeCallVlcpFunction("Set Output Left Gain", command, Device.Remote, bw);
        }

        public void SetOutputRightGain(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetOutputRightGain(OutputVolumeRight + 1);
            Vlcp.SafeCallVlcpFunction("Set Output Right Gain", command, Device.Remote, bw);
        }

        public void SetOutputLeftMute(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetOutputLeftMute(OutputVolumeLeftMute);
            Vlcp.SafeCallVlcpFunction("Set Output Left Mute", command, Device.Remote, bw);
        }

        public void SetOutputRightMute(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetOutputRightMute(OutputVolumeRightMute);
            Vlcp.SafeCallVlcpFunction("Set Output Right Mute", command, Device.Remote, bw);
        }

        public void SetOpticalPort(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetAudioOpticalPortSelection(AudioOpticalPortSelection);
            Vlcp.SafeCallVlcpFunction("Set Optical Port", command, Device.Remote, bw);
        }

        public void SetAnalogOutput(BackgroundWorker bw)
        {
            string command = CMD.Audio.SetAudioAnalogOutSettings(AnalogOutputChannelSelection);
            Vlcp.SafeCallVlcpFunction("Set Analog Output", command, Device.Remote, bw);
        }

        public void SetHdmiOutput(BackgroundWorker bw)
        {
            // No separate setter exists here for width or rate. All three HDMI fields go into one
            // command, so each must hold a current value before this is called.
            string command = CMD.Audio.SetHdmiOutputSettings(
                HdmiOutputChannelSelection,
                OutputDataWidth,
                OutputSamplingRate);
            Vlcp.SafeCallVlcpFunction("Set HDMIOutput", command, Device.Remote, bw);
        }


        /// <summary>
        /// Turns one MI? token into a channel. "M", or any token that fails to parse as a byte,
        /// gives Mute. Otherwise the number is cast unchecked, so "3" gives Subwoofer and "h#20"
        /// gives 32, which is not a named member.
        /// </summary>
        private EChannelOutput StringToChannelOutput(string token)
        {
            if(token == "M")
            {
                return EChannelOutput.Mute;
            }
            // A "d#" prefix is read as decimal and anything else as hex, so "d#10" gives ten.
            var style = token.StartsWith("d#", StringComparison.Ordinal) ? System.Globalization.NumberStyles.Integer : System.Globalization.NumberStyles.HexNumber;
            // The prefixes are removed after the number style has been chosen. So "d#10" parses as
            // decimal 10 (AnalogRight), while "h#0A" and a plain "0A" both parse as hex 10.
            token = token.Replace("d#", "");    // remove radix
            token = token.Replace("h#", "");    // remove radix
            byte result = 0x0;
            // Parsing fails for values above 255 or for bad digits, such as "d#300", and those
            // fall through to Mute.
            if(byte.TryParse(token, style, null, out result))
            {
                return (EChannelOutput)result;
            }
            return EChannelOutput.Mute;
        }

    }

}
