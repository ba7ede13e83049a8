/*
 * Backs the connection screen, where the user picks a USB, serial or Ethernet link. SetSelection
 * records a tested device's type, serial and alias and marks the port as valid. The Connect
 * command then attaches the matching communication channel to Vlcp and creates the device in a
 * background job through Vvm.SendCommandAsync. Only after that job succeeds are the chosen
 * connection and serial settings saved, and the view switches to the network view. Changing the
 * connection type or calling ResetSelection clears validity, so every change needs a new
 * successful test before Connect proceeds.
 */
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Switch;
using ObvaVo.UI.ViewModel;
using System;
using System.Windows.Input;

namespace ObvaVo.VLCP
{
    public class ConnectionVM : BasicViewModel
    {
        #region Commands

        /// <summary>
        /// Built on the first read of Connect and reused afterwards.
        /// </summary>
        RelayCommand _Connect;
        #endregion

        #region Models

        /// <summary>
        /// Copied from Vvm in the constructor.
        /// </summary>
        public ValvalinViewModel Mvm { get; set; }
        public Vlcp Vlcp { get; set; }

        public VlcpViewModel Vvm { get; protected set; }

        #endregion

        #region ViewModels

        public ConnectionUsbVM Usb { get;  protected set; }
        public VlcpConnectionSerialViewModel Serial { get;  protected set; }
        public VlcpConnectionEthernetViewModel Ethernet { get;  protected set; }

        #endregion

        #region Properties
        EConnectionType _CurrentConnection { get; set; }
        /// <summary>
        /// Any assignment, even to the same type, drops SelectedPortValid, so the port must be
        /// tested again. The three selection flags are raised with it so that bound controls follow
        /// the change.
        /// </summary>
        public EConnectionType CurrentConnection
        {
            get { return _CurrentConnection; }
            set
            {
                _CurrentConnection = value;
                SelectedPortValid = false;
                NotifyPropertyChanged("CurrentConnection");
                NotifyPropertyChanged("IsUsbSelected");
                NotifyPropertyChanged("IsSerialSelected");
                NotifyPropertyChanged("IsEthernetSelected");
            }
        }

        #region IsPortSelected

        public bool IsUsbSelected
        {
            get { return CurrentConnection == EConnectionType.USB; }
            // Setting false is ignored. Clearing one option never changes the connection; only
            // selecting another one does.
            set
            {
                if (value)
                {
                    CurrentConnection = EConnectionType.USB;
                }
            }
        }

        public bool IsSerialSelected
        {
            get { return CurrentConnection == EConnectionType.Serial; }
            set
            {
                if (value)
                {
                    CurrentConnection = EConnectionType.Serial;
                }
            }
        }

        public bool IsEthernetSelected
        {
            get { return CurrentConnection == EConnectionType.Ethernet; }
            set
            {
                if (value)
                {
                    CurrentConnection = EConnectionType.Ethernet;
                }
            }
        }

        #endregion

        bool _SelectedPortValid { get; set; }
        /// <summary>
        /// Gate for Connect. It is set true by SetSelection and false by ResetSelection or any
        /// change of CurrentConnection.
        /// </summary>
        public bool SelectedPortValid
        {
            get { return _SelectedPortValid; }
            set
            {
                _SelectedPortValid = value;
                NotifyPropertyChanged("SelectedPortValid");
            }
        }

        bool _SelectedEternetValid { get; set; }
        /// <summary>
        /// Changed together with SelectedPortValid in ResetSelection and SetSelection; the Connect
        /// command does not read it.
        /// </summary>
        public bool SelectedEternetValid
        {
            get { return _SelectedEternetValid; }
            set
            {
                _SelectedEternetValid = value;
                NotifyPropertyChanged("SelectedEternetValid");
            }
        }

        /// <summary>
        /// True only while the channel attached to Vlcp is a GenericUsbComm. Both callbacks of
        /// Connect raise it after a connect attempt.
        /// </summary>
        public bool IsConnectedUsb
        {
            get
            {
                return Vlcp.Comm is GenericUsbComm;
            }
        }

        string _SelectedDeviceType { get; set; }
        /// <summary>
        /// SelectedDeviceType, SelectedDeviceSerial and SelectedDeviceAlias are passed to
        /// VlcpDevice.CreateDevice. The type decides whether a CoreMatrix or a CoreModule is built.
        /// </summary>
        public string SelectedDeviceType
        {
            get { return _SelectedDeviceType; }
            set
            {
                _SelectedDeviceType = value;
                NotifyPropertyChanged("SelectedDeviceType");
            }
        }

        string _SelectedDeviceSerial { get; set; }
        public string SelectedDeviceSerial
        {
            get { return _SelectedDeviceSerial; }
            set
            {
                _SelectedDeviceSerial = value;
                NotifyPropertyChanged("SelectedDeviceSerial");
            }
        }

        string _SelectedDeviceAlias { get; set; }
        public string SelectedDeviceAlias
        {
            get { return _SelectedDeviceAlias; }
            set
            {
                _SelectedDeviceAlias = value;
                NotifyPropertyChanged("SelectedDeviceAlias");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The child view models are built before ResetSelection because it writes each one's
        /// TestResult. The saved connection name is then parsed, and an empty or unknown value
        /// falls back to USB. In both cases the setter leaves SelectedPortValid false.
        /// </summary>
        public ConnectionVM(VlcpViewModel vvm, Vlcp vlcp)
        {
            Vlcp = vlcp;
            Vvm = vvm;
            Mvm = Vvm.Mvm;
            Usb = new ConnectionUsbVM(this);
            Serial = new VlcpConnectionSerialViewModel(this);
            Ethernet = new VlcpConnectionEthernetViewModel(this);
            ResetSelection();

            EConnectionType ect;
            if (Enum.TryParse<EConnectionType>(Properties.Settings.Default.VLCP_CurrentConnection, out ect))
            {
                CurrentConnection = ect;
            }
            else
            {
                CurrentConnection = EConnectionType.USB;
            }
        }

        #endregion

        #region ICommands

        public ICommand Connect
        {
            get {
                if (_Connect == null)
                {
                    _Connect = new RelayCommand((param) =>
                    {
                        // Refuses to connect until a port test has succeeded, logging a warning
                        // instead.
                        if (!SelectedPortValid)
                        {
                            Vvm.DisplayAndLog(LogEntryStatus.Warning, "Port must be tested before connecting...");
                            return;
                        }

                        // Attaches the channel for the selected type before any command is sent;
                        // the second SetComm argument is null in every case.
                        switch (CurrentConnection)
                        {
                            case EConnectionType.USB:
                                Vlcp.SetComm(Usb.SelectedDevice.VlcpComm, null);
                                break;
                            case EConnectionType.Serial:
                                Vlcp.SetComm(Serial.SelectedSerialPort, null);
                                break;
                            case EConnectionType.Ethernet:
                                // A new TCP/IP manager is built from the selected address on each
                                // connect.
                                Vlcp.SetComm(new TcpIpCommandsManager(Ethernet.SelectedEthernetAddress.ToEndPoint()), null);
                                break;
                            default:
                                Vvm.DisplayAndLog(LogEntryStatus.Warning, "Connection '{0}' is not supported", CurrentConnection);
                                return;
                        }

                        // The first callback receives the background worker and does the device
                        // work. The second builds the device view model and shows the network
                        // view. The third only refreshes IsConnectedUsb.
                        Vvm.SendCommandAsync("Connect",
                            (s, arg, bw) =>
                            {
                                // Queries the device through CreateDevice. If this throws, none of
                                // the settings below are saved.
                                Vlcp.LocalDevice = VlcpDevice.CreateDevice(Vlcp, false, SelectedDeviceType, SelectedDeviceSerial, SelectedDeviceAlias, bw);
                                Vlcp.maxTentatives = 3;

                                // Saves the connection type, the serial fetch type and the serial
                                // port name. The port name is stored only when a serial port is
                                // selected.
                                Properties.Settings.Default.VLCP_CurrentConnection = CurrentConnection.ToString();

                                if (Serial != null)
                                {
                                    Properties.Settings.Default.Vlcp_CurrentSerialFetchType = Serial.SerialDataFetchType.ToString();

                                    if (Serial.SelectedSerialPort != null)
                                    {
                                        Properties.Settings.Default.Vlcp_CurrentSerialPort = Serial.SelectedSerialPort.Name;
                                    }
                                }

                                Properties.Settings.Default.Save();
                            },
                            (s, arg) =>
                            {
                                Vvm.LocalDevice = new VlcpDeviceViewModel(Vvm, Vlcp.LocalDevice);
                                Vvm.SelectedView = EVlcpView.NetView;
                                NotifyPropertyChanged("IsConnectedUsb");
                            }
                            ,
                            (s, arg) =>
                            {
                                NotifyPropertyChanged("IsConnectedUsb");
                            }
                            );
                    });
                }

                return _Connect;
            }
        }
        #endregion

        /// <summary>
        /// Clears validity, the device identity and all three test results. The constructor also
        /// calls it.
        /// </summary>
        public void ResetSelection()
        {
            SelectedPortValid = false;
            SelectedEternetValid = false;

            SelectedDeviceType = "";
            SelectedDeviceSerial = "";
            SelectedDeviceAlias = "";

            Ethernet.TestResult = "";
            Serial.TestResult = "";
            Usb.TestResult = "";
        }

        /// <summary>
        /// Marks both port and Ethernet as valid and stores the identity Connect uses. It leaves
        /// CurrentConnection alone, so a later type switch still invalidates the selection.
        /// </summary>
        public void SetSelection(string type, string serial, string alias)
        {
            SelectedPortValid = true;
            SelectedEternetValid = true;

            SelectedDeviceType = type;
            SelectedDeviceSerial = serial;
            SelectedDeviceAlias = alias;
        }
    }
}
