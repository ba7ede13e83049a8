/*
 * Holds the persisted connection settings for a switch, either a serial port or an IPv4 endpoint,
 * as XML-serializable objects, and builds live IPEndPoint or SerialPort objects from them.
 * SwitchInfo owns one IpAddrInfo, one ComPortInfo and one StartupSettings, and the constructor of
 * each class supplies the values used when XML leaves a member out. SwitchCommandCrossPointMap
 * asks for a cross-point map by index and parses the answer, a list of "output,input" pairs, into
 * a dictionary of zero-based ports. The same command can be filled from a VirtualSwitch through
 * Simulate instead of from a device answer.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace ObvaVo.Switch
{
    /// <summary>
    /// XmlSerializer creates this object through the parameterless constructor and then sets only
    /// the elements present, so the defaults below remain for any element the XML omits.
    /// </summary>
    [Serializable]
    public class SwitchInfo
    {
        [XmlElement("FrameSize")]
        public EFrameSize FrameSize { get; set; }

        [XmlElement("SerialNumber")]
        public String SerialNumber { get; set; }

        [XmlElement("AutoConnectAtStartup")]
        public bool AutomaticallyConnectAtStartup { get; set; }

        [XmlElement("ConnectionType")]
        public EConnectionType ConnectionType { get; set; }

        [XmlElement("ApplicationComPort")]
        public ComPortInfo ApplicationComPort { get; set; }

        [XmlElement("IPEndPoint")]
        public IpAddrInfo IpAddrInfo { get; set; }

        [XmlElement("Startup")]
        public StartupSettings StartupInfo { get; set; }

        public SwitchInfo()
        {
            SerialNumber = "";
            this.AutomaticallyConnectAtStartup = true;
            this.FrameSize = EFrameSize.Size160;
            this.ConnectionType = EConnectionType.Serial;
            IpAddrInfo = new IpAddrInfo(new IPEndPoint(new IPAddress(new byte[] { 255, 255, 255, 255 }), 23));
            this.ApplicationComPort = new ComPortInfo();
            this.StartupInfo = new StartupSettings();
        }

        /// <summary>
        /// Rebuilds the address from the four stored bytes in order A.B.C.D, so it always yields an
        /// IPv4 endpoint, or null when IpAddrInfo has been set to null.
        /// </summary>
        public IPEndPoint CreateIpEndPoint()
        {
            if (IpAddrInfo == null)
                return null;

            return new IPEndPoint(new IPAddress(new byte[] { 
                                        this.IpAddrInfo.IpAddressA, 
                                        this.IpAddrInfo.IpAddressB, 
                                        this.IpAddrInfo.IpAddressC, 
                                        this.IpAddrInfo.IpAddressD }), this.IpAddrInfo.Port);
        }

        /// <summary>
        /// Returns the matching SerialPort instance from SerialPortHelper.SerialPortList, compared
        /// by exact port name, or null when no listed port has that name.
        /// </summary>
        public SerialPort CreateSerialPort()
        {
            if (this.ApplicationComPort == null)
                return null;

            return SerialPortHelper.SerialPortList.FirstOrDefault<SerialPort>((Func<SerialPort, bool>)(item => item.PortName == this.ApplicationComPort.Name));
        }

    }

    [Serializable]
    public class UsbTabSettings
    {
        [XmlElement("Visibility")]
        public Visibility Visibility { get; set; }

        public UsbTabSettings()
        {
            Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The address is kept as four separate byte attributes, which XmlSerializer can write
    /// directly, instead of as an IPAddress.
    /// </summary>
    [Serializable]
    public class IpAddrInfo
    {
        [XmlAttribute("AddressA")]
        public byte IpAddressA { get; set; }

        [XmlAttribute("AddressB")]
        public byte IpAddressB { get; set; }

        [XmlAttribute("AddressC")]
        public byte IpAddressC { get; set; }

        [XmlAttribute("AddressD")]
        public byte IpAddressD { get; set; }

        [XmlAttribute("Port")]
        public int Port { get; set; }

        public IpAddrInfo()
        {
            IpAddressA = 255;
            IpAddressB = 255;
            IpAddressC = 255;
            IpAddressD = 255;
            Port = 23;
        }

        public IpAddrInfo(IPEndPoint endPoint)
        {
            IpAddressA = endPoint.Address.GetAddressBytes()[0];
            IpAddressB = endPoint.Address.GetAddressBytes()[1];
            IpAddressC = endPoint.Address.GetAddressBytes()[2];
            IpAddressD = endPoint.Address.GetAddressBytes()[3];
            Port = endPoint.Port;
        }

        public IpAddrInfo(IPAddress ipAddress, int port)
        {
            IpAddressA = ipAddress.GetAddressBytes()[0];
            IpAddressB = ipAddress.GetAddressBytes()[1];
            IpAddressC = ipAddress.GetAddressBytes()[2];
            IpAddressD = ipAddress.GetAddressBytes()[3];
            Port = port;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.IpAddressA.ToString());
            builder.Append(".");
            builder.Append(this.IpAddressB.ToString());
            builder.Append(".");
            builder.Append(this.IpAddressC.ToString());
            builder.Append(".");
            builder.Append(this.IpAddressD.ToString());
            builder.Append(":");
            builder.Append(this.Port.ToString());
            return builder.ToString();
        }
    }

    /// <summary>
    /// Members marked XmlIgnore are not persisted, so after loading they hold the constructor
    /// values: RS232, AppendLf true, and null or false for the rest.
    /// </summary>
    [Serializable]
    public class ComPortInfo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }


        [XmlIgnore]
        public string SwitchName { get; set; }

        [XmlAttribute("BaudRate")]
        public EBaudRate BaudRate { get; set; }

        [XmlAttribute("Parity")]
        public Parity PortParity { get; set; }

        [XmlAttribute("StopBit")]
        public StopBits StopBit { get; set; }

        [XmlAttribute("DataBits")]
        public EDataBits DataBits { get; set; }

        [XmlAttribute("HardwareFlow")]
        public bool HardwareFlow { get; set; }

        [XmlIgnore]
        public EComInterfaceType ComInterfaceType { get; set; }

        [XmlIgnore]
        public bool InterfaceTypeReadOnly { get; set; }

        [XmlIgnore]
        public bool AppendLf { get; set; }

        [XmlIgnore]
        public bool IsReadOnly { get; set; }

        public ComPortInfo()
        {
            Name = "";
            BaudRate = EBaudRate.BR_9600;
            PortParity = Parity.None;
            StopBit = StopBits.One;
            DataBits = EDataBits.DB_8;
            HardwareFlow = false;
            ComInterfaceType = EComInterfaceType.RS232;
            AppendLf = true;
        }

        /// <summary>
        /// With a null port, Name stays null rather than empty, and BaudRate, parity, stop bits and
        /// data bits keep their type defaults. Baud rate and data bits are cast from their raw
        /// integers, so an enum member matches only when its numeric value equals the port's
        /// setting.
        /// </summary>
        public ComPortInfo(SerialPort port)
        {
            if (port != null)
            {
                Name = port.PortName;
                BaudRate = (EBaudRate)port.BaudRate;
                PortParity = port.Parity;
                StopBit = port.StopBits;
                DataBits = (EDataBits)port.DataBits;
            }
            HardwareFlow = false;
            ComInterfaceType = EComInterfaceType.RS232;
            AppendLf = true;
        }


    }

    [Serializable]
    public class StartupSettings
    {
        [XmlAttribute("EnablePooling")]
        public bool EnablePooling { get; set; }

        [XmlAttribute("EnableMonitoring")]
        public bool EnableMonitoring { get; set; }

        public StartupSettings()
        {
            EnablePooling = true;
            EnableMonitoring = true;
        }
    }

    /// <summary>
    /// The command text is "%XD" followed by the constructor index, for example "%XD0" or "%XD3".
    /// Setting Index afterwards changes what Simulate reads but not the text that was built.
    /// </summary>
    public class SwitchCommandCrossPointMap : SwitchCommand
    {
        public int Index { get { return index; } set { index = value; } }
        int index = 0;

        public Dictionary<int, int> MapOutputToInput { get; set; }

        public SwitchCommandCrossPointMap(int index = 0)
            : base("%XD" + index, "Get Cross-point map", true)
        {
            Index = index;
            MapOutputToInput = new Dictionary<int, int>();
        }

        public override bool IsSupportedByFirmware
        {
            get 
            { 
                return true; 
            }
        }

        /// <summary>
        /// Index 0 copies the current routing, and index n copies preset n-1, so index 1 reads
        /// Presets[0]. The copy keeps the result separate from later changes to the virtual switch.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            if (Index == 0)
                MapOutputToInput = new Dictionary<int, int>(matrix.CrossPointMap.VideoRouting);
            else
                MapOutputToInput = new Dictionary<int, int>(matrix.Presets[Index - 1].VideoRouting);
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // The map is cleared first so that parsing a new answer never merges with entries from
            // an earlier one.
            MapOutputToInput.Clear();
            // Splitting on carriage returns, "OK>" and spaces while dropping empty pieces turns
            // "1,5\r2,7\rOK>" into the tokens "1,5" and "2,7".
            string[] lines = this.InputText.Split(new string[] { "\r", "OK>", " " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] parms = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // The first bad token sets Exception and stops parsing, so Success stays unset and
                // the entries parsed before it remain in the map.
                if (parms.Count() != 2)
                {
                    Exception = new SwitchCommandException(CommandDescription, "Invalid Input parameter count (expecting 2 parameters)", OutputText, InputText);
                    return;
                }
                int outPortId;
                if (int.TryParse(parms[0], out outPortId) == false)
                {
                    Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid video destination port id: {0}", parms[0]), OutputText, InputText); 
                    return;
                }
                // Only the upper bound of 160 is checked here, so "161,1" is rejected.
                if (outPortId > 160)
                {
                    Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid video destination port id: {0}", outPortId), OutputText, InputText);  
                    return;
                }
                int inPortId;
                if (int.TryParse(parms[1], out inPortId) == false)
                {

                    Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid video source port id: {0}", parms[1]), OutputText, InputText); 
                    return;
                }

                if(inPortId > 160) 
                {
                    Exception = new SwitchCommandException(CommandDescription, string.Format("Invalid video source port id: {0}", inPortId), OutputText, InputText);  
                    return;
                }
                
                //Store indexes in 0 based
                MapOutputToInput[outPortId - 1] = inPortId - 1;
            }
            Success = true;
        }


    }
}
