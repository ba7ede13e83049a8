/*
 * In-memory simulated matrix switch. The constructor fills frame-size-dependent hardware (I/O
 * cards, fans, presets, power supplies, serial ports, Ethernet) with fixed defaults, and a timer
 * started in the constructor nudges temperatures, fan speeds and voltages every second by small
 * random steps from GetIncrement. ResetToManufacturer puts the cross-point map, presets, modes and
 * communication settings back to the constructor's defaults while leaving the simulated readings
 * and hardware lists in place. All state is held in public fields that callers read and write
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo;
using System.IO.Ports;
using System.Net;
using System.Threading;

namespace ObvaVo.Switch
{ 
    public class VirtualSwitch
    {
        public List<string> Alarms = new List<string>();
        public VirtualPreset CrossPointMap;

        public ProductFamilyType ProductFamily;
        public EDeviceType DeviceType;
        public EFrameSize FrameSize;
        public ESystemMode CurrentSwitchingMode;
        public int TotalPortAvailable;
        public int TotalPortInstalled;
        public String SerialNumber;
        public Version SwitchVersion;
        public DateTime LatestUpdate;
        public Version FullFirmwareVersion;
        public Version FullMicroControllerVersion;
        public String LastError = "no error";

        public List<VirtualPreset> Presets = new List<VirtualPreset>();
        public List<IoCardInfo> IoCards = new List<IoCardInfo>();
        public List<VirtualPowerSupply> PowerSupplies = new List<VirtualPowerSupply>();
        public List<VirtualFan> Fans = new List<VirtualFan>();
        public List<VirtualComPort> ComPorts = new List<VirtualComPort>();
        public VirtualEthernet Ethernet;
        public int Temperature;
        Random rand = new Random();
        
        public double Voltage12;
        public double Voltage5;
        public double Voltage3p3;
        public double Voltage2p5;
        public double Voltage1p2;
        public double Voltage3p3MGT;
        public bool ReportSolicitedMessage;
        public bool UsbAppendLf;

        public int DaysBeforeReplacement;
        public int FilterDayReplacement;
        public EFilterStatus FilterStatus;
        public bool BuzzerEnabled;
        public int DemoMode;

        public VirtualSwitch(String serialNumber, EFrameSize frameSize)
        {
            ProductFamily = ProductFamilyType.VoyagerMatrix;
            FrameSize = frameSize;
            DeviceType = EDeviceType.Voyager160Matrix160;
            CurrentSwitchingMode = ESystemMode.DualSwitching;
            // The integer value of the frame size is used as the port count, both available and
            // installed.
            TotalPortAvailable = (int)FrameSize;
            TotalPortInstalled = (int)FrameSize;
            this.SerialNumber = serialNumber;
            this.SwitchVersion = new Version(3, 1, 51, 0);
            this.FullFirmwareVersion = new Version(3, 1, 51, 0);
            this.FullMicroControllerVersion = new Version(5, 1, 1, 1);
            this.LatestUpdate = DateTime.Now;
            // The cross-point map is preset 0; the stored presets below are numbered 1 to 16.
            CrossPointMap = new VirtualPreset(0, (int)FrameSize);
            this.Temperature = 45;

            // One I/O card per eight ports, numbered from 1; e.g. a frame value of 160 gives 20
            // cards. Each starts at temperature 50, 52 or 54, depending on one GetIncrement draw.
            for (int i = 0; i < (int)FrameSize / 8; i++)
            {
                this.IoCards.Add(new IoCardInfo(i + 1, "4.1.1.0") { IsDetected = true, IoCardType = EIoCardType.MatrixIo8xHDCP_Rs232, Temperature = 52 + GetIncrement() * 2, PortsType = new List<ESFPType>() { ESFPType.SM_long, ESFPType.SM_long, ESFPType.MM_short, ESFPType.SM_long, ESFPType.SM_long, ESFPType.MM_short, ESFPType.SM_long, ESFPType.SM_long } });
            }

            // The fan count is the frame value divided by 40 with integer division, so 160 gives 4
            // and 80 gives 2; Size48 is pinned to two instead. Starting speeds are 9500, 9600 or
            // 9700.
            int fanCount = 2;
            if (FrameSize != EFrameSize.Size48)
                fanCount = (int)FrameSize / 40;

            for (int i = 0; i < fanCount; i++)
            {
                this.Fans.Add(new VirtualFan()
                {
                    Id = i + 1,
                    FanStatus = EFanStatus.Normal,
                    FanSpeed = 9600 + GetIncrement() * 100
                });
            }

            for (int i = 0; i < 16; i++)
            {
                Presets.Add(new VirtualPreset(i + 1, (int)FrameSize));
            }

            for (int i = 0; i < 2; i++)
            {
                PowerSupplies.Add(new VirtualPowerSupply()
                {
                    Id = i + 1,
                    Installed = true,
                    Fail = false,
                    Temperature = 42
                });
            }

            this.Voltage12 = 12.038;
            this.Voltage5 = 5.102;
            this.Voltage3p3 = 3.326;
            this.Voltage2p5 = 2.502;
            this.Voltage1p2 = 1.224;
            this.Voltage3p3MGT = 3.364;
            this.FilterStatus = EFilterStatus.Normal;
            this.FilterDayReplacement = 30;
            this.DaysBeforeReplacement = 30;

            for (int i = 0; i < 4; i++)
            {
                // Four ports get identical 9600-baud, 8 data bits, no parity, one stop bit RS-232
                // settings; names are assigned afterwards by index, so the Name lines depend on
                // this loop creating exactly four entries.
                ComPorts.Add(new VirtualComPort()
                {
                    Id = i,
                    ComSettings = new ComPortInfo()
                    {
                        AppendLf = true,
                        BaudRate = EBaudRate.BR_9600,
                        ComInterfaceType = EComInterfaceType.RS232,
                        DataBits = EDataBits.DB_8,
                        PortParity = Parity.None,
                        StopBit = StopBits.One
                    }
                });
            }
            ComPorts[0].Name = "F1";
            ComPorts[1].Name = "R1";
            ComPorts[2].Name = "R2";
            ComPorts[3].Name = "Internal";

            Ethernet = new VirtualEthernet()
            {
                MacAddress = new MacAddress() { A = 0x03, B = 0x02, C = 0x02, D = 0x04, E = 0x05, F = 0x09 },
                DhcpEnable = false,
                Address = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 10, 20, 30, 40 }), 23)),
                IpGateway = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0xff, 0x00, 0x00, 0x00 }), 23)),
                IpMask = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0xff, 0xff, 0x00, 0x00 }), 23)),
                DhcpAddress = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 23)),
                DhcpGateway = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 23)),
                DhcpMask = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 23)),
                HttpPort = 8080,
                TelnetPort = 23,
                AppendLineFeed = true,
                ReportUnsolicited = true,
            };

            // This is a System.Threading.Timer: the first tick comes after 1000 ms, then every
            // 1000 ms, on a thread-pool thread, so MyTimerCallback runs concurrently with any
            // caller touching these fields. Holding the timer in a field keeps it referenced for
            // the life of the switch.
            simulationTimer = new Timer(MyTimerCallback);
            simulationTimer.Change(1000, 1000);
        }

        /// <summary>
        /// Returns 0 three times in four; otherwise a second draw gives -1 with probability 0.55
        /// and +1 with 0.45. Overall that is 0 at 75%, -1 at 13.75% and +1 at 11.25%, so simulated
        /// values drift slowly downward on average.
        /// </summary>
        private int GetIncrement()
        {
            double prob = rand.NextDouble();
            if (prob >= 0.75)
            {
                prob = rand.NextDouble();
                if (prob < 0.55)
                    return (-1);
                else
                    return 1;
            }
            return 0;
        }

        Timer simulationTimer;

        /// <summary>
        /// Each tick moves every reading by at most one step: temperatures by 1, fan speeds by 10
        /// and voltages by 0.01, each from its own independent draw. No bounds are applied, so
        /// values wander freely for as long as the timer runs.
        /// </summary>
        protected void MyTimerCallback(object arg)
        {
            Temperature += GetIncrement();

            foreach (var item in IoCards)
            {
                item.Temperature += GetIncrement();
            }

            foreach (var item in Fans)
            {
                item.FanSpeed += GetIncrement() * 10;
            }

            foreach (var item in PowerSupplies)
            {
                item.Temperature += GetIncrement();
            }

            Voltage12 += GetIncrement() / 100d;
            Voltage5 += GetIncrement() / 100d;
            Voltage3p3 += GetIncrement() / 100d;
            Voltage2p5 += GetIncrement() / 100d;
            Voltage1p2 += GetIncrement() / 100d;
            Voltage3p3MGT += GetIncrement() / 100d;
        }

        /// <summary>
        /// Restores configuration only: simulated readings, hardware lists, port names, the serial
        /// number, buzzer and filter status are untouched. The defaults here repeat the
        /// constructor's, so a change to one set of defaults needs the same change in the other.
        /// </summary>
        public void ResetToManufacturer()
        {
            this.CrossPointMap.ClearVideo();
            this.CrossPointMap.ClearRs232();

            foreach (var item in Presets)
            {
                item.ClearVideo();
                item.ClearRs232();
            }

            CurrentSwitchingMode = ESystemMode.DualSwitching;

            DemoMode = 0;
            FilterDayReplacement = 30;
            DaysBeforeReplacement = 30;

            for (int i = 0; i < ComPorts.Count(); i++)
            {
                ComPorts[i].ComSettings.AppendLf = true;
                ComPorts[i].ComSettings.BaudRate = EBaudRate.BR_9600;
                ComPorts[i].ComSettings.ComInterfaceType = EComInterfaceType.RS232;
                ComPorts[i].ComSettings.DataBits = EDataBits.DB_8;
                ComPorts[i].ComSettings.PortParity = Parity.None;
                ComPorts[i].ComSettings.StopBit = StopBits.One;
                // ReportUnsolicited on each COM port is set here too, a field the constructor
                // leaves at its default.
                ComPorts[i].ReportUnsolicited = true;
            }

            // Ethernet
            Ethernet.MacAddress = new MacAddress() { A = 0x03, B = 0x02, C = 0x02, D = 0x04, E = 0x05, F = 0x09 };
            // The Ethernet block resets every field the constructor sets in its initializer, to
            // the same values.
            Ethernet.DhcpEnable = false;
            Ethernet.Address = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 10, 20, 30, 40 }), 23));
            Ethernet.IpGateway = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0xff, 0x00, 0x00, 0x00 }), 23));
            Ethernet.IpMask = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0xff, 0xff, 0x00, 0x00 }), 23));
            Ethernet.DhcpAddress = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 23));
            Ethernet.DhcpGateway = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 23));
            Ethernet.DhcpMask = new IpAddress(new IPEndPoint(new IPAddress(new byte[] { 0, 0, 0, 0 }), 23));
            Ethernet.HttpPort = 8080;
            Ethernet.TelnetPort = 23;
            Ethernet.AppendLineFeed = true;
            Ethernet.ReportUnsolicited = true;
        }
    }
}
