using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace ObvaVo
{
    /// <summary>
    /// The serial ports of this computer, and the values a serial link can be set to.
    /// </summary>
    public class SerialPortHelper
    {
        public static EBaudRate DefaultBaudRate = EBaudRate.BR_9600;
        public static EDataBits DefaultDataBits = EDataBits.DB_8;
        public static Parity DefaultParity = Parity.None;
        public static StopBits DefaultStopBits = StopBits.One;
        public static ESerialLineFeed DefaultLineFeed = ESerialLineFeed.DisableLineFeed;

        public static Dictionary<EBaudRate, string> BaudRates = new Dictionary<EBaudRate, string>
        {
            { EBaudRate.BR_2400, "2400" }, { EBaudRate.BR_4800, "4800" }, { EBaudRate.BR_9600, "9600" }, { EBaudRate.BR_19200, "19200" },
            { EBaudRate.BR_38400, "38400" }, { EBaudRate.BR_57600, "57600" }, { EBaudRate.BR_115200, "115200" }, { EBaudRate.BR_230400, "230400" },
        };

        public static Dictionary<EDataBits, string> DataBitsList = new Dictionary<EDataBits, string>
        {
            { EDataBits.DB_5, "5" }, { EDataBits.DB_6, "6" }, { EDataBits.DB_7, "7" }, { EDataBits.DB_8, "8" },
        };

        public static Dictionary<Parity, string> ParityList = new Dictionary<Parity, string>
        {
            { Parity.None, "None" }, { Parity.Odd, "Odd" }, { Parity.Even, "Even" }, { Parity.Mark, "Mark" }, { Parity.Space, "Space" },
        };

        public static Dictionary<StopBits, string> StopBitsList = new Dictionary<StopBits, string>
        {
            { StopBits.One, "1" }, { StopBits.OnePointFive, "1.5" }, { StopBits.Two, "2" },
        };

        public static Dictionary<ESerialLineFeed, string> LineFeedValues = new Dictionary<ESerialLineFeed, string>
        {
            { ESerialLineFeed.DisableLineFeed, "Disabled" }, { ESerialLineFeed.AppendLineFeed, "Append line feed" },
        };

        public static string[] AvailablePortNames
        {
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// One SerialPort for each port of the computer.
        /// </summary>
        public static List<SerialPort> SerialPortList = new List<SerialPort>();

        public SerialPortHelper()
        {
            List<SerialPort> ports;
            RefreshComPorts(out ports, true);
        }

        /// <summary>
        /// Lists the ports again. With keepExisting, a port still present keeps its SerialPort
        /// (an open port stays open); otherwise every port gets a new one.
        /// </summary>
        public static void RefreshComPorts(out List<SerialPort> ports, bool keepExisting)
        {
            ports = AvailablePortNames.Distinct()
                .Select(name => (keepExisting ? SerialPortList.FirstOrDefault(item => item.PortName == name) : null) ?? new SerialPort(name))
                .ToList();
            SerialPortList = ports;
        }
    }
}
