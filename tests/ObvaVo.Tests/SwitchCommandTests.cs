using System.Linq;
using ObvaVo.Switch;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The switch's text commands, run as the program runs them on a virtual link (Simulate on the
    /// VirtualSwitch) and parsed from the replies a real switch sends.
    /// </summary>
    public class SwitchCommandTests
    {
        private static VirtualSwitch NewSwitch()
        {
            return new VirtualSwitch("VIRT-1", EFrameSize.Size48);
        }

        /// <summary>
        /// The reply text is parsed as if a switch had sent it.
        /// </summary>
        private static T Reply<T>(T command, string inputText) where T : Switch.SwitchCommand
        {
            command.InputText = inputText;
            command.ProcessCommandAnswer();
            return command;
        }

        [Fact]
        public void TheCrossPointMapReplyIsReadZeroBasedAndAPortAbove160FailsIt()
        {
            // The reply gives 1-based output,input pairs, stored zero-based: 3,5 becomes output 2
            // from input 4.
            var map = Reply(new SwitchCommandCrossPointMap(0), "3,5 7,5\rOK>\r");
            Assert.True(map.Success);
            Assert.Equal(new[] { 2, 6 }, map.MapOutputToInput.Keys.OrderBy(k => k));
            Assert.All(map.MapOutputToInput.Values, input => Assert.Equal(4, input));

            // Port 161 is above 160, which fails the whole reply.
            var bad = Reply(new SwitchCommandCrossPointMap(0), "161,5\rOK>\r");
            Assert.False(bad.Success);
            Assert.NotNull(bad.Exception);
        }

        [Fact]
        public void Rs232RoutingIsSetAndReadBack()
        {
            var matrix = NewSwitch();
            var set = new SwitchCommandRs232RoutingMapSet(4, ERs232RoutingSource.COM2);
            set.SimulateCommand(matrix);
            var read = new SwitchCommandRs232RoutingMap();
            read.SimulateCommand(matrix);

            // Output 4 is sent 1-based and read back at index 3. COM2 is sent as 1.
            Assert.Equal("@RO4,1\r", set.OutputText);
            Assert.Equal(ERs232RoutingSource.COM2, read.MapOutputToInput[3]);
            // An output with no routing reads None.
            Assert.Equal(ERs232RoutingSource.None, read.MapOutputToInput[0]);
            Assert.Equal(ERs232RoutingSource.COM2, Reply(new SwitchCommandRs232RoutingMap(), "4,1\rOK>\r").MapOutputToInput[3]);
        }

        [Fact]
        public void APresetSavedOnTheSwitchRestoresTheRoutingWhenLoaded()
        {
            var matrix = NewSwitch();
            var route = new SwitchCommandRouteVideoOutput(2, 1);
            route.SimulateCommand(matrix);
            new SwitchCommandSavePreset(3).SimulateCommand(matrix);
            // The routing is changed after the save, so the value read below can only come from
            // loading the preset.
            new SwitchCommandRouteVideoOutput(2, 9).SimulateCommand(matrix);

            new SwitchCommandLoadPreset(3).SimulateCommand(matrix);
            var current = new SwitchCommandCrossPointMap(0);
            current.SimulateCommand(matrix);
            var preset = new SwitchCommandCrossPointMap(3);
            preset.SimulateCommand(matrix);

            Assert.Equal("@VO2,1\r", route.OutputText);
            // Input 1 is stored zero-based as 0, both in the live map and in preset 3.
            Assert.Equal(0, current.MapOutputToInput[1]);
            Assert.Equal(0, preset.MapOutputToInput[1]);
            Assert.True(Reply(new SwitchCommandSavePreset(3), "\rOK>\r").Success);
            // An "ER02" reply marks the command as failed.
            Assert.False(Reply(new SwitchCommandLoadPreset(3), "ER02>\r").Success);
        }

        [Fact]
        public void TheDeviceInfoReplyIsParsedAndAShortReplyFails()
        {
            // The fields are family, frame size, ports available, ports installed, serial, version
            // with a leading "v", and date in month/day/year order.
            var info = Reply(new SwitchCommandDeviceInfo(), "1,160,64,\"SN0042\",\"v3.1.51\",\"12/31/2014\"\rOK>\r");

            Assert.True(info.Success);
            Assert.Equal(ProductFamilyType.VoyagerMatrix, info.ProductFamily);
            Assert.Equal(EFrameSize.Size160, info.FrameSize);
            Assert.Equal(160, info.TotalPortAvailable);
            Assert.Equal(64, info.TotalPortInstalled);
            Assert.Equal("SN0042", info.SerialNumber);
            Assert.Equal(new System.Version(3, 1, 51), info.SwitchVersion);
            Assert.Equal(new System.DateTime(2014, 12, 31), info.LatestUpdate);

            // The date field is missing, so parsing fails with a SwitchCommandException.
            var shortReply = Reply(new SwitchCommandDeviceInfo(), "1,160,64,\"SN0042\",\"v3.1.51\"\rOK>\r");
            Assert.False(shortReply.Success);
            Assert.IsType<SwitchCommandException>(shortReply.Exception);
        }

        [Fact]
        public void TheMonitoringRepliesAreParsedIntoTheirValuesAndGraded()
        {
            // The first three values are power supply 1, power supply 2 and the cross-point chip.
            // The rest are I/O cards. With one card at 95 the status is Yellow.
            var temperature = Reply(new SwitchCommandTemperatureReport(), "+40,+41,+42,+43,+44,+45,+46,+47,+95\rOK>\r");
            Assert.Equal(new[] { 40, 41, 42 }, new[] { temperature.PowerSupply1Temperature, temperature.PowerSupply2Temperature, temperature.CrossPointChipTemperature });
            Assert.Equal(new[] { 43, 44, 45, 46, 47, 95 }, temperature.IoCardTemperatures);
            Assert.Equal(EMonitoringStatus.Yellow, temperature.Status);

            var voltage = Reply(new SwitchCommandVoltageReport(), "+12.10,+5.11,+3.29,+2.51,+1.20,+3.30\rOK>\r");
            Assert.Equal(12.10, voltage.Voltage12, 3);
            Assert.Equal(3.30, voltage.Voltage3p3MGT, 3);
            Assert.Equal(EMonitoringStatus.Green, voltage.Status);

            var alarms = Reply(new SwitchCommandAlarmReport(), "05,09\rOK>\r");
            Assert.Equal(new[] { "05", "09" }, alarms.Alarms);
        }

        [Fact]
        public void TheVoltagesKeepTheirDecimalPointUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, and "12.10" must still read as 12.10.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var voltage = Reply(new SwitchCommandVoltageReport(), "+12.10,+5.11,+3.29,+2.51,+1.20,+3.30\rOK>\r");
                Assert.Equal(12.10, voltage.Voltage12, 3);
                Assert.Equal(EMonitoringStatus.Green, voltage.Status);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnUnsolicitedAlarmLineRaisesAndClearsTheAlarm()
        {
            // "!A" raises an alarm and "!C" clears it. Alarm 09 is Fan_Fault, and "!A99" gives a
            // ShutDownCommand.
            var raised = (AlarmUnexCommand)UnexpectedCommandFactory.Create("!A09");
            raised.ProcessCommandAnswer();
            var cleared = (AlarmUnexCommand)UnexpectedCommandFactory.Create("!C09");
            cleared.ProcessCommandAnswer();

            Assert.Equal(EAlarmType.Fan_Fault, raised.AlarmType);
            Assert.Equal(EAlarmStatus.Red, raised.AlarmStatus);
            Assert.Equal(EAlarmType.Fan_Fault, cleared.AlarmType);
            Assert.Equal(EAlarmStatus.Green, cleared.AlarmStatus);
            Assert.IsType<ShutDownCommand>(UnexpectedCommandFactory.Create("!A99"));
        }

        [Fact]
        public void TheNetworkSettingsAreSetAndReadBack()
        {
            var matrix = NewSwitch();
            var address = new IpAddress() { A = 127, B = 0, C = 0, D = 1 };
            var set = new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpAddress, address);
            set.SimulateCommand(matrix);
            new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpEnable, true).SimulateCommand(matrix);
            var getAddress = new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpAddress);
            getAddress.SimulateCommand(matrix);
            var getDhcp = new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpEnable);
            getDhcp.SimulateCommand(matrix);

            // The IP address is attribute 13, written with dots after "%SC13.".
            Assert.Equal("%SC13.127.0.0.1\r", set.OutputText);
            Assert.Equal("127.0.0.1", string.Join(".", getAddress.IpAddress.A, getAddress.IpAddress.B, getAddress.IpAddress.C, getAddress.IpAddress.D));
            Assert.True(getDhcp.DhcpEnable);

            var mac = Reply(new SwitchCommandSwitchConfig(SwitchConfigAttributes.MacAddress), "11,F8:35:53:0A:0B:0C\rOK>\r");
            Assert.Equal(new byte[] { 0xF8, 0x35, 0x53, 0x0A, 0x0B, 0x0C }, new[] { mac.MacAddress.A, mac.MacAddress.B, mac.MacAddress.C, mac.MacAddress.D, mac.MacAddress.E, mac.MacAddress.F });
            // An address with only three parts fails the reply.
            Assert.False(Reply(new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpAddress), "13,127.0.1\rOK>\r").Success);

            var macSet = new SwitchCommandSwitchConfig(SwitchConfigAttributes.MacAddress, new MacAddress() { A = 0xF8, B = 0x35, C = 0x53, D = 0x0A, E = 0x0B, F = 0x0C });
            Assert.Equal("%SC11.F8:35:53:0A:0B:0C\r", macSet.OutputText);
        }

        [Fact]
        public void TheSwitchModeIsReadAsTheSwitchSimulationAnswersIt()
        {
            var simulation = new SwitchSimulation();
            // The simulation keeps the mode it was set to, so a later query returns it.
            simulation.Simulate(new SwitchCommandSwitchMode(ESystemMode.SingleSwitching).OutputText);
            var get = new SwitchCommandSwitchMode();

            Assert.Equal(ESystemMode.SingleSwitching, Reply(get, simulation.Simulate(get.OutputText)).SwitchMode);
        }

        [Fact]
        public void TheSwitchSimulationAnswersTheVoltagesAndARoute()
        {
            var simulation = new SwitchSimulation();
            var voltage = new SwitchCommandVoltageReport();
            var route = new SwitchCommandRouteVideoOutput(2, 1);

            Assert.Equal(3.29, Reply(voltage, simulation.Simulate(voltage.OutputText)).Voltage3p3, 3);
            Assert.True(Reply(route, simulation.Simulate(route.OutputText)).Success);
        }
    }
}
