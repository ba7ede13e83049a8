/*
 * Models one device reached through Vlcp, local or remote, with its identity, version,
 * configuration and RS-232 settings. CreateDevice picks the concrete class from the device type
 * and queries the device's state before returning it. CreateLazyDevice builds a remote device
 * holding only an alias, without any query. The serial methods gather the four S20 settings into
 * one command. ApplySerialPortFormatSerial also reopens a local serial link with the new format
 * and checks that the same device still answers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using ObvaVo.UI.ViewModel;
using System.Windows;

namespace ObvaVo.VLCP
{
    public class VlcpDevice : VlcpBase
    {
        #region Variables
        /// <summary>
        /// Passed with every Vlcp call this device makes.
        /// </summary>
        public bool Remote;
        public EProductType ProductType;
        /// <summary>
        /// The numeric value is appended to Z: PhysicalReset sends Z2 and Video_Settings sends Z4.
        /// </summary>
        public enum EVlcpResetType
        {
            S_Settings = 0,
            SP_Settings = 1,
            PhysicalReset = 2,
            Video_Settings = 4,
        }
        /// <summary>
        /// Holds the device type string. ApplySerialPortFormatSerial compares it with the I0 answer
        /// after reopening the port.
        /// </summary>
        public string DeviceName;
        public string DevicePhysicalAddress;
        public string DeviceUserAddress;
        public string Version;
        public VlcpConfiguration Config;
        public List<IRs232Setting> Rs232Settings;

        public enum EProductType
        {
            NotSupported = -1,
            Unknown,
            CORE,
            VGM,
        }

        #endregion

        public static VlcpDevice CreateDevice(Vlcp vlcp, bool remote, string deviceType, string deviceSerial, string deviceAlias, BackgroundWorker bw)
        {
            // The match ignores case, so vgm matches too. Each RS-232 setting of the new matrix is
            // then refreshed from the device.
            if (deviceType.Contains("VGM", System.StringComparison.InvariantCultureIgnoreCase))
            {
                var matrix = new CoreMatrix(vlcp, remote, deviceType,  deviceSerial, deviceAlias);
                foreach (var setting in matrix.Rs232Settings)
                {
                    setting.Refresh(bw);
                }
                return matrix;
            }

            {
                // Any other type becomes a CoreModule, whose LEDs, optical ports, system status,
                // video and mute are read one after another. A scaler video module is refreshed as
                // well.
                var module = new CoreModule(vlcp, remote, deviceType, deviceSerial, deviceAlias);
                module.UpdateLedStatus(bw);
                module.UpdateOpticalPorts(bw);
                module.UpdateSystemStatus(bw);
                module.UpdateVideo(bw);
                module.UpdateMute(bw);
                if(module.Video is VlcpScalerModule)
                    (module.Video as VlcpScalerModule).Refresh(bw);
                return module;
            }
        }

        /// <summary>
        /// Creates a remote device with no type and no serial and sends no queries; as a plain
        /// VlcpDevice it is neither IsCore nor IsSwitch.
        /// </summary>
        public static VlcpDevice CreateLazyDevice(Vlcp vlcp, string deviceAlias)
        {
            return new VlcpDevice(vlcp, true, null, null, deviceAlias);
        }

        public bool IsCore
        {
            get
            {
                return (this is CoreModule);
            }
        }

        public bool IsSwitch
        {
            get
            {
                return (this is CoreMatrix);
            }
        }

        /// <summary>
        /// Protected, so instances come from CreateDevice, CreateLazyDevice or subclasses. Version
        /// reads --- until FindVersion runs, and the RS-232 list is built here so that CreateDevice
        /// can refresh it.
        /// </summary>
        protected VlcpDevice(Vlcp vlcp, bool remote, string deviceType, string deviceSerial, string deviceAlias) : base(vlcp.Mvm, vlcp)
        {
            Remote = remote;
            DeviceName = deviceType;
            DeviceUserAddress = deviceAlias;
            DevicePhysicalAddress = deviceSerial;
            Version = "---";
            Config = new VlcpConfiguration();
            CreateRs232Settings();
        }

        #region Serial Port Configuration

        /// <summary>
        /// The four S20 entries are added first and in index order 0 to 3, because
        /// ApplySerialPortFormatSerial reads them by list position. Each entry carries its command
        /// id and field index. Calling this again replaces the list with new setting objects.
        /// </summary>
        public void CreateRs232Settings()
        {
            Rs232Settings = new List<IRs232Setting>();
            #region Serial Port

            Rs232Settings.Add(new Rs232Setting<EBaudRate>(this, "S20", 0, "Baud Rate", typeof(EBaudRate), SerialPortHelper.DefaultBaudRate, SerialPortHelper.BaudRates));
            Rs232Settings.Add(new Rs232Setting<EDataBits>(this, "S20", 1, "Data Length", typeof(EDataBits), SerialPortHelper.DefaultDataBits, SerialPortHelper.DataBitsList));
            Rs232Settings.Add(new Rs232Setting<Parity>(this, "S20", 2, "Parity", typeof(Parity), SerialPortHelper.DefaultParity, SerialPortHelper.ParityList));
            Rs232Settings.Add(new Rs232Setting<StopBits>(this, "S20", 3, "Stop Bits", typeof(StopBits), SerialPortHelper.DefaultStopBits, SerialPortHelper.StopBitsList));
            Rs232Settings.Add(new Rs232Setting<ESerialLineFeed>(this, "S24", 0, "Line Feed", typeof(ESerialLineFeed), SerialPortHelper.DefaultLineFeed, SerialPortHelper.LineFeedValues));
            Rs232Settings.Add(new Rs232Setting<ESerialDuplexControl>(this, "S25", 0, "Serial port Duplex Control", typeof(ESerialDuplexControl), VlcpRs232General.DefaultSerialPortDuplexControl, VlcpRs232General.SerialPortDuplexControlValues));
            Rs232Settings.Add(new Rs232Setting<ESerialHandShakingControl>(this, "S26", 0, "Serial handshaking control", typeof(ESerialHandShakingControl), VlcpRs232General.DefaultSerialHandShakingControl, VlcpRs232General.SerialHandShakingControlValues));
            Rs232Settings.Add(new Rs232Setting<EUnselectedRxBehavior>(this, "S27", 0, "Unselected RX device behavior", typeof(EUnselectedRxBehavior), VlcpRs232General.DefaultUnselectedRxBehavior, VlcpRs232General.UnselectedRxBehaviorValues));
            #endregion
        }

        /// <summary>
        /// Fills the S20 fields by CommandIndex. Values 9600, 8, 0 and 1 give S20,9600,8,0,1, and a
        /// missing index leaves its field empty, as in S20,,8,0,1. The command is sent with a call
        /// that waits for an answer.
        /// </summary>
        public void ApplySerialPortFormatOther(BackgroundWorker bw)
        {
            var serialRs232Settings = Rs232Settings.FindAll(item => item.CommandId == "S20");

            string speedString = "";
            string dataString = "";
            string parityString = "";
            string stopbitString = "";

            foreach (var setting in serialRs232Settings)
            {
                switch (setting.CommandIndex)
                {
                    case 0:
                        speedString = setting.ValueInt.ToString();
                        break;
                    case 1:
                        dataString = setting.ValueInt.ToString();
                        break;
                    case 2:
                        parityString = setting.ValueInt.ToString();
                        break;
                    case 3:
                        stopbitString = setting.ValueInt.ToString();
                        break;
                    default:
                        break;
                }
            }

            var command = string.Format("S20,{0},{1},{2},{3}", speedString, dataString, parityString, stopbitString);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Applying Serial port format (S20)...");

            Vlcp.CallVlcpFunction(command, Remote, bw);
        }

        public void ApplySerialPortFormatSerial(BackgroundWorker bw)
        {

            // The user is asked only when the link is a local serial port, the case the message
            // describes. Cancel returns before anything is sent.
            if (!Remote && Vlcp.Comm is SerialPortViewModel)
            {
                MessageBoxResult result = MessageBox.Show(@"Changing the RS-232 settings will disconnect the application from the device. Click OK to continue.", "MagUI", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return; //! STOP HERE
            }   

            var serialRs232Settings = Rs232Settings.FindAll(item => item.CommandId == "S20");

            string speedString = "";
            string dataString = "";
            string parityString = "";
            string stopbitString = "";

            foreach (var setting in serialRs232Settings)
            {
                switch (setting.CommandIndex)
                {
                    case 0:
                        speedString = setting.ValueInt.ToString();
                        break;
                    case 1:
                        dataString = setting.ValueInt.ToString();
                        break;
                    case 2:
                        parityString = setting.ValueInt.ToString();
                        break;
                    case 3:
                        stopbitString = setting.ValueInt.ToString();
                        break;
                    default:
                        break;
                }
            }

            var command = string.Format("S20,{0},{1},{2},{3}", speedString, dataString, parityString, stopbitString);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Applying Serial port format (S20)...");

            

            // On a local serial link the command is sent without waiting for an answer. The port
            // is then closed, set to the new baud rate, data bits, parity and stop bits, and
            // reopened.
            if (!Remote && Vlcp.Comm is SerialPortViewModel)
            {
                Vlcp.CallVlcpFunctionNoAnswer(command, Remote, bw);

                var serial = Vlcp.Comm as SerialPortViewModel;
                serial.Close();
                // Indices 0 to 3 rely on CreateRs232Settings adding the S20 entries in order,
                // since FindAll keeps list order.
                serial.BaudRate = (EBaudRate)serialRs232Settings[0].ValueInt;
                serial.DataBits = (EDataBits)serialRs232Settings[1].ValueInt;
                serial.Parity = (Parity)serialRs232Settings[2].ValueInt;
                serial.StopBits = (StopBits)serialRs232Settings[3].ValueInt;
                Vlcp.Comm = serial;
                serial.Open();
                // I0 must return the same DeviceName over the reopened port. Otherwise the failure
                // is logged and InvalidOperationException is thrown to the caller.
                var answer = Vlcp.CallVlcpFunction("I0", Remote, bw);
                if (answer == DeviceName)
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Serial settings changed successfully!");
                }
                else
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "An error occurred.");
                    throw new System.InvalidOperationException("Unable to reconnect after changing RS-232 settings");
                }

            }
            else
            {
                // Remote devices and links that are not serial keep their connection, so a normal
                // call that waits for an answer is used.
                Vlcp.CallVlcpFunction(command, Remote, bw);
            }


        }
        #endregion

        #region Device Function

        public void Reset(EVlcpResetType resetType, BackgroundWorker bw)
        {
            string resetCommand = "Z" + ((int)(resetType)).ToString();

            Vlcp.SafeCallVlcpFunction("Reset Device (Power Cycle)", resetCommand, Remote, bw);
        }

        public void FindVersion(BackgroundWorker bw)
        {
            // The I5 answer is stored in Version inside ParseResult, which receives the label
            // Version.
            Vlcp.ParseResult(bw, "Version", () =>
            {
                Version = Vlcp.CallVlcpFunction("I5", Remote, bw);
            });
        }

        public void GetUserAddress(BackgroundWorker bw)
        {
            // The I2 query runs outside ParseResult. Only picking element 1, with d# and h#
            // removed, is wrapped.
            var arrayResult = Vlcp.CallVlcpFunctionWithArray("I2", Remote, bw, false);

            Vlcp.ParseResult(bw, "User Address", () =>
            {
                DeviceUserAddress = arrayResult.GetArrayElement<string>(1);
            });
        }

        public void SaveUserAddress(BackgroundWorker bw)
        {
            // Sends the current DeviceUserAddress, so that field must be set before this is
            // called.
            Vlcp.SafeCallVlcpFunction("Save User Address", CMD.SetAddress(DeviceUserAddress), Remote, bw);
        }
        #endregion
    }
}
