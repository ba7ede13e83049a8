using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// The VLCP page: the connection view models, the devices of the network and the session in
    /// which every device command runs.
    /// </summary>
    public class VlcpViewModel : BasicViewModel
    {
        #region Commands

        RelayCommand _Scan;
        RelayCommand _Disconnect;

        #endregion

        #region Models

        public ValvalinViewModel Mvm { get; set; }
        public Vlcp Vlcp { get; set; }

        public ConnectionVM ConnectionVM { get; protected set; }

        #endregion

        #region Properties

        private bool _IsBusy { get; set; }
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { _IsBusy = value; NotifyPropertyChanged("IsBusy"); }
        }

        private bool _IsIdle { get; set; }
        public bool IsIdle
        {
            get { return _IsIdle; }
            set { _IsIdle = value; NotifyPropertyChanged("IsIdle"); }
        }

        private double _ScaleFactor { get; set; }
        public double ScaleFactor
        {
            get { return _ScaleFactor; }
            set { _ScaleFactor = value; NotifyPropertyChanged("ScaleFactor"); }
        }

        private EVlcpView _SelectedView { get; set; }
        public EVlcpView SelectedView
        {
            get { return _SelectedView; }
            set { _SelectedView = value; NotifyPropertyChanged("SelectedView"); }
        }

        public AsyncObservableCollection<VlcpDeviceViewModel> DeviceList { get; protected set; }

        private VlcpDeviceViewModel _SelectedDevice { get; set; }
        public VlcpDeviceViewModel SelectedDevice
        {
            get { return _SelectedDevice; }
            set { _SelectedDevice = value; NotifyPropertyChanged("SelectedDevice"); }
        }

        /// <summary>
        /// The unit on the link; it heads the device list.
        /// </summary>
        private VlcpDeviceViewModel _LocalDevice { get; set; }
        public VlcpDeviceViewModel LocalDevice
        {
            get { return _LocalDevice; }
            set
            {
                if (_LocalDevice != null)
                    DeviceList.Remove(_LocalDevice);
                _LocalDevice = value;
                if (_LocalDevice != null)
                    DeviceList.Insert(0, _LocalDevice);
                SelectedDevice = _LocalDevice;
                NotifyPropertyChanged("LocalDevice");
            }
        }

        /// <summary>
        /// The user addresses of the last scan, as saved in the settings.
        /// </summary>
        public string DeviceListString
        {
            get { return Properties.Settings.Default.Vlcp_AddressList; }
            set
            {
                Properties.Settings.Default.Vlcp_AddressList = value;
                Properties.Settings.Default.Save();
                NotifyPropertyChanged("DeviceListString");
            }
        }

        public bool IsConnectedUsb
        {
            get { return ConnectionVM.IsConnectedUsb; }
        }

        #endregion

        #region Constructor

        public VlcpViewModel(ValvalinViewModel mvm, Vlcp vlcp)
        {
            Mvm = mvm;
            Vlcp = vlcp;
            IsIdle = true;
            ScaleFactor = 1.0;
            DeviceList = new AsyncObservableCollection<VlcpDeviceViewModel>();
            ConnectionVM = new ConnectionVM(this, vlcp);
            SelectedView = EVlcpView.Connection;
        }

        #endregion

        #region ICommands

        /// <summary>
        /// Asks the network for its devices (I22, at the broadcast address) and lists the ones
        /// not listed yet; they stay unknown until refreshed.
        /// </summary>
        public ICommand Scan
        {
            get
            {
                if (_Scan == null)
                {
                    _Scan = new RelayCommand((param) =>
                    {
                        SendCommandAsync("Scanning the VLCP network",
                            (s, arg, bw) =>
                            {
                                Vlcp.CreateDeviceList(bw);
                            },
                            (s, arg) =>
                            {
                                foreach (VlcpDevice device in Vlcp.DeviceList)
                                {
                                    if (!DeviceList.Any(item => item.Device == device || (item.IsRemote && item.UserAddress == device.DeviceUserAddress)))
                                        DeviceList.Add(new VlcpDeviceViewModel(this, device));
                                }
                                DeviceListString = string.Join(",", Vlcp.DeviceList.Select(item => item.DeviceUserAddress));
                                SelectedView = EVlcpView.NetView;
                            },
                            broadcast: true);
                    });
                }
                return _Scan;
            }
        }

        public ICommand Disconnect
        {
            get
            {
                if (_Disconnect == null)
                {
                    _Disconnect = new RelayCommand((param) =>
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.ProgressChanged += Mvm.DefaultProgressChanged;
                        Vlcp.ReleaseComm(bw);
                        LocalDevice = null;
                        DeviceList.Clear();
                        ConnectionVM.ResetSelection();
                        SelectedView = EVlcpView.Connection;
                        NotifyPropertyChanged("IsConnectedUsb");
                        DisplayAndLog(LogEntryStatus.Ok, "Disconnected");
                    });
                }
                return _Disconnect;
            }
        }

        #endregion

        public void DisplayAndLog(LogEntryStatus status, string message, params object[] args)
        {
            Mvm.Logger.Log = new LogEntry("VLCP", status, message, args);
        }

        /// <summary>
        /// Runs work on a worker inside one VLCP session (VlcpBegin/VlcpEnd). completed runs when
        /// the work succeeded; failed, when given, when it threw or was cancelled. Before the
        /// session (SetAddress takes the permission itself) the broadcast address is framed when
        /// asked, else the selected device's address when it is remote.
        /// </summary>
        public void SendCommandAsync(string what, Action<object, DoWorkEventArgs, BackgroundWorker> work, RunWorkerCompletedEventHandler completed, RunWorkerCompletedEventHandler failed = null, bool broadcast = false)
        {
            IsBusy = true;
            DisplayAndLog(LogEntryStatus.Ok, "{0}...", what);

            VlcpDeviceViewModel device = SelectedDevice;
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += (s, arg) =>
            {
                if (broadcast)
                    Vlcp.SetBroadCastAddress(bw);
                else if (device != null && device.IsRemote)
                    Vlcp.SetAddress(device.UserAddress, bw);
                Vlcp.VlcpBegin(bw);
                try
                {
                    work(s, arg, bw);
                }
                finally
                {
                    Vlcp.VlcpEnd(bw);
                }
            };
            bw.ProgressChanged += Mvm.DefaultProgressChanged;
            bw.RunWorkerCompleted += (s, arg) =>
            {
                try
                {
                    Mvm.DefaultRunWorkerCompleted(s, arg);
                    if (arg.Error == null && !arg.Cancelled)
                        completed(s, arg);
                    else if (failed != null)
                        failed(s, arg);
                }
                finally
                {
                    IsBusy = false;
                }
            };
            bw.RunWorkerAsync();
        }
    }
}
