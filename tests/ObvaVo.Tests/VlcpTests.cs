using System;
using System.Linq;
using System.Xml;
using ObvaVo.Scripts;
using ObvaVo.VgaModule;
using ObvaVo.VLCP;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The VLCP layers that load under Mono (the engine and the device classes hold the WPF view
    /// model): the commands the device classes send, the replies as they read them, and the
    /// shipped protocol script the engine runs.
    /// </summary>
    public class VlcpTests
    {
        [Fact]
        public void CommandsCarryTheirValuesAsTheUnitReadsThem()
        {
            Assert.Equal("V1,255,0,128", CMD.SetMuteStatus(true, 255, 0, 128));
            Assert.Equal("V0", CMD.SetMuteStatus(false, 255, 0, 128));
            Assert.Equal("C2", CMD.Edid.SetCurrentEdidMode(EEdidMode.Local));

            // Channels go out in hex, as VlcpAudio reads them back; a muted channel is M.
            var m = VlcpAudio.EChannelOutput.Mute;
            Assert.Equal("MI1,A,M,M,M,M,M,M,M,M", CMD.Audio.SetInputAudioChannelMapping(
                VlcpAudio.EChannelOutput.FrontLeft, VlcpAudio.EChannelOutput.AnalogRight, m, m, m, m, m, m, m, m));
        }

        [Fact]
        public void RepliesReadAsTheDeviceClassesTakeThem()
        {
            // "I9" as the script stores it: numbers tagged decimal.
            var leds = new ScriptArray(null, 0);
            leds.ArrayElements.AddRange(new[] { "d#1", "d#0", "d#4", "d#1", "d#5" });

            Assert.Equal(CoreModule.EVideoStatus.Amber_Fl_NoSource_NoLocal, leds.GetArrayElement<CoreModule.EVideoStatus>(2));
            Assert.Equal(CoreModule.EPowerStatus.Green_On, leds.GetArrayElement<CoreModule.EPowerStatus>(3));
            Assert.True(leds.GetArrayElement<bool>(0));

            // An error answer is refused, so Vlcp.ParseResult reports the feature as unsupported.
            var error = new ScriptArray(null, 0);
            error.ArrayElements.Add("ER>");
            Assert.Throws<NotSupportedException>(() => error.GetArrayElement<CoreModule.EVideoStatus>(0));
        }

        [Fact]
        public void VgaModuleVersionKeepsARevisionAbove32767()
        {
            // [custom command][GetFirmwareVersion][major][minor][build][revision, high byte first]
            var version = new GProbeGetFirmwareVersion();
            version.SetResult(new byte[] { (byte)EGProbeCommand.CustomCommand, (byte)EGProbeCustomCommandId.GetFirmwareVersion, 1, 2, 3, 0x80, 0x10 });

            Assert.True(version.Success);
            Assert.Equal(new System.Version(1, 2, 3, 0x8010), version.FirmwareVersion);
        }

        [Fact]
        public void TheShippedScriptHoldsWhatTheEngineCallsAndReads()
        {
            var doc = new XmlDocument();
            doc.Load(Constants.ScriptPath + "VLCP.xml");

            var functions = doc.SelectNodes("Script/Function").Cast<XmlElement>().Select(f => f.GetAttribute("name"));
            Assert.Empty(new[] { "EnterCommandMode", "ExitCommandMode", "SendCommand", "SendCommandNoAnswer", "SendCommandAndListen" }.Except(functions));

            // Vlcp.SetComm parses S1 and S4 as whole milliseconds and copies the end tokens of $port.
            var variables = doc.SelectNodes("Script/Variable").Cast<XmlElement>().ToDictionary(v => v.GetAttribute("name"), v => v.InnerText);
            int ms;
            Assert.True(int.TryParse(variables["$CmdS1"], out ms) && int.TryParse(variables["$CmdS4"], out ms));
            Assert.Equal("OK>", ((XmlElement)doc.SelectSingleNode("Script/SerialPort[@name='$port']")).GetAttribute("inputEndToken"));
            Assert.NotNull(doc.SelectSingleNode("Script/VariableArray[@name='$Result']"));
        }
    }
}
