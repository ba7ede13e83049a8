/*
 * Backs a connection screen for switches reached over Ethernet, RS-232, USB or as a virtual
 * device, keeping editable address and port view models in step with a ConnectionToSwitchManager
 * and persisted settings. The constructor seeds each editor from application or switch settings
 * and hooks its PropertyChanged event so every edit is written back to settings and to the
 * manager's test targets. Commands run scans, refreshes or single tests on background threads and
 * report through Msvm.Logger. Commands that change the device list call Msm.Sync, then this
 * class's Sync, then Msvm.Sync; Sync turns Manager.TestResults into Devices entries and then calls
 * Manager.ClearTests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVo.Properties;
using ObvaVo.UI;

namespace ObvaVo.Switch.ViewModel {
  public class ConnectionToSwitchViewModel : BasicViewModel {
    public MultiSwitchViewModel Msvm { get; set; }
    private ConnectionToSwitchManager Manager { get; set; }
    /// <summary>
    /// Read through Manager on every access rather than stored, so it always follows Manager.Msm.
    /// </summary>
    private MultiSwitchManager Msm {
      get { return Manager.Msm; }
    }

    public AsyncObservableCollection<SwitchInfoViewModel> Devices { get; set; }

    private EthernetAddressViewModel _NewEthernetConnection { get; set; }
    /// <summary>
    /// Edits reach settings only through the handler the constructor attaches to the instance it
    /// creates; an instance assigned here later has no such handler.
    /// </summary>
    public EthernetAddressViewModel NewEthernetConnection {
      get { return _NewEthernetConnection; }
      set {
        _NewEthernetConnection = value;
        NotifyPropertyChanged("NewEthernetConnection");
      }
    }
    /// <summary>
    /// Read live from the manager; the UI sees a new value only when NotifyPropertyChanged is
    /// raised for it, as the edit handlers, the test continuations and Sync do.
    /// </summary>
    public bool TestEthernetConnectionResult {
      get { return Manager.TestEthernetConnectionResult; }
    }
    /// <summary>
    /// Chosen from the same flag as TestEthernetConnectionResult, so the two are always notified
    /// together.
    /// </summary>
    public string TestEthernetConnectionResultPic {
      get {
        if (Manager.TestEthernetConnectionResult) {
          return @"/ObvaVo;component/Resources/Images/Pass.png";
        }
        return @"/ObvaVo;component/Resources/Images/Fail.png";
      }
    }
    /// <summary>
    /// Stored in the manager, not in this class; the constructor copies the switch settings value
    /// in through this setter.
    /// </summary>
    public bool ScanEthernetAtStartup {
      get { return Manager.ScanEthernetAtStartup; }
      set {
        Manager.ScanEthernetAtStartup = value;
        NotifyPropertyChanged("ScanEthernetAtStartup");
      }
    }
    /// <summary>
    /// The private setter is used only by the constructor; later edits change the address fields of
    /// this instance, which its handler copies out.
    /// </summary>
    private EthernetAddressViewModel _ScanEthernetFrom { get; set; }
    public EthernetAddressViewModel ScanEthernetFrom {
      get { return _ScanEthernetFrom; }
      private set {
        _ScanEthernetFrom = value;
        NotifyPropertyChanged("ScanEthernetFrom");
      }
    }
    private EthernetAddressViewModel _ScanEthernetTo { get; set; }
    public EthernetAddressViewModel ScanEthernetTo {
      get { return _ScanEthernetTo; }
      private set {
        _ScanEthernetTo = value;
        NotifyPropertyChanged("ScanEthernetTo");
      }
    }

    private InternalComPortViewModel _NewRs232Connection { get; set; }
    public InternalComPortViewModel NewRs232Connection {
      get { return _NewRs232Connection; }
      set {
        _NewRs232Connection = value;
        NotifyPropertyChanged("NewRs232Connection");
      }
    }
    /// <summary>
    /// Set by the constructor to the first entry of Msvm.Mvm.Products with IsSwitchMain true, or
    /// null when there is none.
    /// </summary>
    private LandeNex _NewUsbConnection { get; set; }
    public LandeNex NewUsbConnection {
      get { return _NewUsbConnection; }
      set {
        _NewUsbConnection = value;
        NotifyPropertyChanged("NewUsbConnection");
      }
    }
    public bool ScanRs232AtStartup {
      get { return Manager.ScanRs232AtStartup; }
      set {
        Manager.ScanRs232AtStartup = value;
        NotifyPropertyChanged("ScanRs232AtStartup");
      }
    }
    public bool TestRs232ConnectionResult {
      get { return Manager.TestRs232ConnectionResult; }
    }
    public string TestRs232ConnectionResultPic {
      get {
        if (Manager.TestRs232ConnectionResult) {
          return @"/ObvaVo;component/Resources/Images/Pass.png";
        }
        return @"/ObvaVo;component/Resources/Images/Fail.png";
      }
    }
    public bool TestUsbConnectionResult {
      get { return Manager.TestUsbConnectionResult; }
    }
    public string TestUsbConnectionResultPic {
      get {
        if (Manager.TestUsbConnectionResult) {
          return @"/ObvaVo;component/Resources/Images/Pass.png";
        }
        return @"/ObvaVo;component/Resources/Images/Fail.png";
      }
    }

    /// <summary>
    /// The IsTesting flags are set true before work starts and set false in the matching completion
    /// callback.
    /// </summary>
    private bool _IsTestingEthernet { get; set; }
    public bool IsTestingEthernet {
      get { return _IsTestingEthernet; }
      set {
        _IsTestingEthernet = value;
        NotifyPropertyChanged("IsTestingEthernet");
      }
    }
    private bool _IsTestingRs232 { get; set; }
    public bool IsTestingRs232 {
      get { return _IsTestingRs232; }
      set {
        _IsTestingRs232 = value;
        NotifyPropertyChanged("IsTestingRs232");
      }
    }
    private bool _IsTestingUsb { get; set; }
    public bool IsTestingUsb {
      get { return _IsTestingUsb; }
      set {
        _IsTestingUsb = value;
        NotifyPropertyChanged("IsTestingUsb");
      }
    }

    public bool SkipArpCheck {
      get { return Manager.SkipArpCheck; }
      set {
        Manager.SkipArpCheck = value;
        NotifyPropertyChanged("SkipArpCheck");
      }
    }

    /// <summary>
    /// Static, so every instance shares one map; keys are the frame sizes offered for a virtual
    /// switch and values are their display labels.
    /// </summary>
    private static Dictionary<EFrameSize, string> VirtualFrameSizeDictionary = new Dictionary<EFrameSize, string> { { EFrameSize.Size160, "VG-MATRIX 160x160"}, { EFrameSize.Size48, "VG-MATRIX 48x48"} };
    public bool ShowVirtualSwitch {
      get { return Msm.Settings.ShowVirtualSwitch; }
    }
    public static Dictionary<EFrameSize, string> VirtualFrameSizes {
      get { return VirtualFrameSizeDictionary; }
    }
    /// <summary>
    /// Set to Size160 at the end of the constructor.
    /// </summary>
    private EFrameSize _SelectedVirtualProduct { get; set; }
    public EFrameSize SelectedVirtualProduct {
      get { return _SelectedVirtualProduct; }
      set {
        _SelectedVirtualProduct = value;
        NotifyPropertyChanged("SelectedVirtualProduct");
      }
    }
    private string _VirtualProductSerial { get; set; }
    public string VirtualProductSerial {
      get { return _VirtualProductSerial; }
      set {
        _VirtualProductSerial = value;
        NotifyPropertyChanged("VirtualProductSerial");
      }
    }

    /// <summary>
    /// Manager must be assigned first, because Msm and the gateway both come from it, and the
    /// ScanIpFrom and ScanIpTo null checks must run before the scan editors read those settings.
    /// </summary>
    public ConnectionToSwitchViewModel(MultiSwitchViewModel msvm, ConnectionToSwitchManager manager) {
      Manager = manager;
      Msvm = msvm;

      IPAddress gateway = Manager.FirstAvailableGateway;

      if(Settings.Default.TcpIpA == 0 && Settings.Default.TcpIpB == 0) {
        Settings.Default.TcpIpA = gateway == null ? (byte)10 : gateway.GetAddressBytes()[0];
        Settings.Default.TcpIpB = gateway == null ? (byte)10 : gateway.GetAddressBytes()[1];
        Settings.Default.TcpIpC = gateway == null ? (byte)2 : gateway.GetAddressBytes()[2];
        Settings.Default.TcpIpD = gateway == null ? (byte)1 : gateway.GetAddressBytes()[3];
      }

      NewEthernetConnection = new EthernetAddressViewModel { IpAddressA = Settings.Default.TcpIpA, IpAddressB = Settings.Default.TcpIpB, IpAddressC = Settings.Default.TcpIpC, IpAddressD = Settings.Default.TcpIpD, Port = Settings.Default.TcpIpPort };
      // The manager gets the endpoint at once, so a test run before any edit targets the saved
      // address.
      Manager.AddressToTest = NewEthernetConnection.ToEndPoint();
      // Any property change rewrites all five settings and the test endpoint. Only the in-memory
      // Settings.Default values change here; this handler calls no Save.
      NewEthernetConnection.PropertyChanged += (s, arg) => {
        Settings.Default.TcpIpA = NewEthernetConnection.IpAddressA;
        Settings.Default.TcpIpB = NewEthernetConnection.IpAddressB;
        Settings.Default.TcpIpC = NewEthernetConnection.IpAddressC;
        Settings.Default.TcpIpD = NewEthernetConnection.IpAddressD;
        Settings.Default.TcpIpPort = NewEthernetConnection.Port;
        Manager.AddressToTest = NewEthernetConnection.ToEndPoint();
        NotifyPropertyChanged("TestEthernetConnectionResult");
        NotifyPropertyChanged("TestEthernetConnectionResultPic");
      };

      // A missing scan start is built from the gateway and 23.
      if(Msm.Settings.ScanIpFrom == null) {
        Msm.Settings.ScanIpFrom = new IpAddrInfo(gateway, 23);
      }

      // Assigned to the backing field, so no change notification is raised here. The handler
      // copies name, baud rate, data bits, parity and stop bits back into Manager.PortToTest,
      // casting the first two numeric values to int.
      _NewRs232Connection = new InternalComPortViewModel(null, new ComPortInfo(Manager.PortToTest));
      NewRs232Connection.PropertyChanged += (s, arg) => {
        Manager.PortToTest.PortName = NewRs232Connection.Name;
        Manager.PortToTest.BaudRate = (int)NewRs232Connection.BaudRate;
        Manager.PortToTest.DataBits = (int)NewRs232Connection.DataBits;
        Manager.PortToTest.Parity = NewRs232Connection.PortParity;
        Manager.PortToTest.StopBits = NewRs232Connection.StopBit;
        NotifyPropertyChanged("TestRs232ConnectionResult");
        NotifyPropertyChanged("TestRs232ConnectionResultPic");
      };

      ScanEthernetFrom = new EthernetAddressViewModel { IpAddressA = Msm.Settings.ScanIpFrom.IpAddressA, IpAddressB = Msm.Settings.ScanIpFrom.IpAddressB, IpAddressC = Msm.Settings.ScanIpFrom.IpAddressC, IpAddressD = Msm.Settings.ScanIpFrom.IpAddressD, Port = (ushort)Msm.Settings.ScanIpFrom.Port };
      Manager.EthernetScanFrom = ScanEthernetFrom.ToEndPoint();
      // Each edit copies the address into Msm.Settings.ScanIpFrom, saves the switch settings
      // through SwitchSettings.Save, then updates the manager's scan start.
      ScanEthernetFrom.PropertyChanged += (s, arg) => {
        Msm.Settings.ScanIpFrom.IpAddressA = ScanEthernetFrom.IpAddressA;
        Msm.Settings.ScanIpFrom.IpAddressB = ScanEthernetFrom.IpAddressB;
        Msm.Settings.ScanIpFrom.IpAddressC = ScanEthernetFrom.IpAddressC;
        Msm.Settings.ScanIpFrom.IpAddressD = ScanEthernetFrom.IpAddressD;
        Msm.Settings.ScanIpFrom.Port = ScanEthernetFrom.Port;
        SwitchSettings.Save(Msm.Settings, "");

        Manager.EthernetScanFrom = ScanEthernetFrom.ToEndPoint();
      };

      if(Msm.Settings.ScanIpTo == null) {
        Msm.Settings.ScanIpTo = new IpAddrInfo(gateway, 23);
        Msm.Settings.ScanIpTo.IpAddressD += 10;
      }

      ScanEthernetTo = new EthernetAddressViewModel { IpAddressA = Msm.Settings.ScanIpTo.IpAddressA, IpAddressB = Msm.Settings.ScanIpTo.IpAddressB, IpAddressC = Msm.Settings.ScanIpTo.IpAddressC, IpAddressD = Msm.Settings.ScanIpTo.IpAddressD, Port = (ushort)Msm.Settings.ScanIpTo.Port };
      Manager.EthernetScanTo = ScanEthernetTo.ToEndPoint();
      // Same write-back as the scan start editor, targeting ScanIpTo and Manager.EthernetScanTo.
      ScanEthernetTo.PropertyChanged += (s, arg) => {
        Msm.Settings.ScanIpTo.IpAddressA = ScanEthernetTo.IpAddressA;
        Msm.Settings.ScanIpTo.IpAddressB = ScanEthernetTo.IpAddressB;
        Msm.Settings.ScanIpTo.IpAddressC = ScanEthernetTo.IpAddressC;
        Msm.Settings.ScanIpTo.IpAddressD = ScanEthernetTo.IpAddressD;
        Msm.Settings.ScanIpTo.Port = ScanEthernetTo.Port;
        SwitchSettings.Save(Msm.Settings, "");

        Manager.EthernetScanTo = ScanEthernetTo.ToEndPoint();
      };

      // Going through the properties pushes the stored flags into the manager and raises their
      // notifications.
      ScanEthernetAtStartup = Msm.Settings.ScanEthernetAtStartup;
      ScanRs232AtStartup = Msm.Settings.ScanRs232AtStartup;

      NewUsbConnection = Msvm.Mvm.Products.FirstOrDefault(item => item.IsSwitchMain);

      // Persists any defaults written from the gateway above.
      Settings.Default.Save();

      // Created near the end of the constructor; the commands and Sync use it.
      Devices = new AsyncObservableCollection<SwitchInfoViewModel>();

      SelectedVirtualProduct = EFrameSize.Size160;
    }

    private RelayCommand _UpdateDevicesInSettings;
    public ICommand UpdateDevicesInSettings {
      get {
        // Built once on first access and cached, so the binding always gets the same command
        // object.
        return _UpdateDevicesInSettings ?? (_UpdateDevicesInSettings = new RelayCommand(param => {
          Msvm.IsBusy = true;
          IsTestingEthernet = true;
          IsTestingRs232 = true;
          // Devices is emptied here so that Sync rebuilds the list only from this refresh's
          // results.
          Devices.Clear();

          var worker = new BackgroundWorker();
          worker.WorkerReportsProgress = true;
          worker.WorkerSupportsCancellation = true;
          Msvm.Logger.SetMessage("Refreshing saved devices...", EIconType.IconRefresh, "");

          // TestResults is cleared on the calling thread before the worker starts, so Sync sees
          // only results from this run.
          Manager.TestResults.Clear();
          worker.DoWork += (s, arg) => {
            // UpdateDevices runs on the worker thread; each message goes through ReportProgress
            // with percent 0, and BackgroundWorker raises ProgressChanged on the synchronization
            // context captured when RunWorkerAsync was called.
            Manager.UpdateDevices((message) => { worker.ReportProgress(0, message); });
          };
          worker.ProgressChanged += (s, arg) => {
            Msvm.Logger.SetMessage(arg.UserState as string, EIconType.IconRefresh, "");
          };
          // When started from the UI thread this runs there, so Msm.Sync, Sync and the flag resets
          // can touch bound objects directly.
          worker.RunWorkerCompleted += (s, arg) => {
            Msm.Sync();
            Sync();
            IsTestingRs232 = false;
            IsTestingEthernet = false;
            Msvm.IsBusy = false;
            Msvm.Logger.SetMessage("Devices updated.", EIconType.IconOk, "");
            Msvm.Sync();
          };
          worker.RunWorkerAsync();
        }, param => true));
      }
    }


    private RelayCommand _ScanEthernetCmd;
    public ICommand ScanEthernetCmd {
      get {
        return _ScanEthernetCmd ?? (_ScanEthernetCmd = new RelayCommand(param => {
          Msvm.IsBusy = true;
          IsTestingEthernet = true;
          var worker = new BackgroundWorker();
          worker.WorkerReportsProgress = true;
          worker.WorkerSupportsCancellation = true;
          Msvm.Logger.SetMessage("Scanning to switches...", EIconType.IconRefresh, "");
          Manager.TestResults.Clear();
          worker.DoWork += (s, arg) => {
            // The scan's percent is forwarded but ProgressChanged only shows the message text.
            Manager.ScanEthernet((percent, message) => { worker.ReportProgress(percent, message); });
          };
          worker.ProgressChanged += (s, arg) => {
            Msvm.Logger.SetMessage(arg.UserState as string, EIconType.IconRefresh, "");
          };
          worker.RunWorkerCompleted += (s, arg) => {
            IsTestingEthernet = false;
            Msvm.IsBusy = false;
            Msvm.Logger.SetMessage("Scan completed.", EIconType.IconOk, "");
            Msm.Sync();
            Sync();
            Msvm.Sync();
          };
          worker.RunWorkerAsync();
        }, param => true));
      }
    }

    private RelayCommand _ScanRs232Cmd;
    public ICommand ScanRs232Cmd {
      get {
        return _ScanRs232Cmd ?? (_ScanRs232Cmd = new RelayCommand(param => {
          // This command sets no busy or IsTesting flag; only the logger shows progress.
          var worker = new BackgroundWorker();
          worker.WorkerReportsProgress = true;
          worker.WorkerSupportsCancellation = true;
          Msvm.Logger.SetMessage("Scanning switches...", EIconType.IconRefresh, "");
          Manager.TestResults.Clear();
          worker.DoWork += (s, arg) => {
            // The status argument from the scan callback is not passed on.
            Manager.ScanRs232((percent, status, message) => { worker.ReportProgress(percent, message); });
          };
          worker.ProgressChanged += (s, arg) => {
            Msvm.Logger.SetMessage(arg.UserState as string, EIconType.IconRefresh, "");
          };
          worker.RunWorkerCompleted += (s, arg) => {
            Msvm.Logger.SetMessage("Scan completed.", EIconType.IconOk, "");
            Msm.Sync();
            Sync();
            Msvm.Sync();
          };
          worker.RunWorkerAsync();
        }, param => true));
      }
    }

    private RelayCommand _TestEthernetCmd;
    public ICommand TestEthernetCmd {
      get {
        return _TestEthernetCmd ?? (_TestEthernetCmd = new RelayCommand(param => {
          IsTestingEthernet = true;
          Msvm.Logger.SetMessage(String.Format("Testing address '{0}'", NewEthernetConnection.ToEndPoint().ToString()), EIconType.IconRefresh, "");
          // The test runs on a thread pool task, which also clears TestResults. The continuation
          // runs on the context captured here whether the task succeeded or faulted, so the flag
          // is always reset and the result bindings are refreshed.
          Task.Factory.StartNew(() => {
            Manager.TestResults.Clear();
            // ToEndPoint is read again on the background thread, so it uses the editor's values at
            // the moment the task runs.
            Manager.TestEthernet(NewEthernetConnection.ToEndPoint());
          }).ContinueWith((t) => {
            IsTestingEthernet = false;
            NotifyPropertyChanged("TestEthernetConnectionResult");
            NotifyPropertyChanged("TestEthernetConnectionResultPic");
          }, TaskScheduler.FromCurrentSynchronizationContext());
        }, param => true));
      }
    }
    private RelayCommand _TestRs232ConnectionCmd;
    public ICommand TestRs232ConnectionCmd {
      get {
        return _TestRs232ConnectionCmd ?? (_TestRs232ConnectionCmd = new RelayCommand(param => {
          IsTestingRs232 = true;
          Task.Factory.StartNew(() => {
            Manager.TestResults.Clear();
            // The serial port is built from the editor's current values when the task runs.
            Manager.TestRs232Connection(NewRs232Connection.ToSerialPort());
          }).ContinueWith((t) => {
            IsTestingRs232 = false;
            NotifyPropertyChanged("TestRs232ConnectionResult");
            NotifyPropertyChanged("TestRs232ConnectionResultPic");
          }, TaskScheduler.FromCurrentSynchronizationContext());
        }, param => true));
      }
    }
    private RelayCommand _TestUsbConnectionCmd;
    public ICommand TestUsbConnectionCmd {
      get {
        return _TestUsbConnectionCmd ?? (_TestUsbConnectionCmd = new RelayCommand(param => {
          // Repeats the CanExecute check because Execute can be invoked without it.
          if(Msvm.Mvm.CurrentProduct == null || !Msvm.Mvm.CurrentProduct.IsSwitchMain) { return; }
          IsTestingUsb = true;
          Task.Factory.StartNew(() => {
            Manager.TestResults.Clear();
            // Tests the current product at call time, not NewUsbConnection.
            Manager.TestUsb(Msvm.Mvm.CurrentProduct);
          }).ContinueWith((t) => {
            IsTestingUsb = false;
            NotifyPropertyChanged("TestUsbConnectionResult");
            NotifyPropertyChanged("TestUsbConnectionResultPic");
          }, TaskScheduler.FromCurrentSynchronizationContext());
        }, (param) => { return Msvm.Mvm.CurrentProduct != null && Msvm.Mvm.CurrentProduct.IsSwitchMain; }));
      }
    }

    private RelayCommand _AddEthernetConnectionCmd;
    public ICommand AddEthernetConnectionCmd {
      get {
        // The Add commands for Ethernet, RS-232 and USB run no test; because the test commands
        // never call Sync, these commands move whatever the preceding test left in
        // Manager.TestResults into Devices.
        return _AddEthernetConnectionCmd ?? (_AddEthernetConnectionCmd = new RelayCommand(param => {
          Msm.Sync();
          Sync();
          Msvm.Sync();
        }, param => true));
      }
    }
    private RelayCommand _AddRs232ConnectionCmd;
    public ICommand AddRs232ConnectionCmd {
      get {
        return _AddRs232ConnectionCmd ?? (_AddRs232ConnectionCmd = new RelayCommand(param => {
          Msm.Sync();
          Sync();
          Msvm.Sync();
        }, param => true));
      }
    }
    private RelayCommand _AddUsbConnectionCmd;
    public ICommand AddUsbConnectionCmd {
      get {
        return _AddUsbConnectionCmd ?? (_AddUsbConnectionCmd = new RelayCommand(param => {
          Msm.Sync();
          Sync();
          Msvm.Sync();
        }, param => true));
      }
    }

    private RelayCommand _AddVirtualSwitch;
    public ICommand AddVirtualSwitch {
      get {
        return _AddVirtualSwitch ?? (_AddVirtualSwitch = new RelayCommand(param => {
          // Count on a string counts its characters through LINQ, so null and empty serials are
          // both rejected with a warning.
          if(VirtualProductSerial == null || VirtualProductSerial.Count() == 0) {
            Msvm.Logger.SetMessage("Specify a serial number before adding the virtual Switch.", EIconType.IconWarning, "");
            return;
          }
          Manager.TestResults.Clear();
          // Runs on the calling thread, unlike the other tests; the three Sync calls follow at
          // once to pick up its result.
          Manager.TestVirtual(SelectedVirtualProduct, VirtualProductSerial);
          Msm.Sync();
          Sync();
          Msvm.Sync();
        }, param => true));
      }
    }

    /// <summary>
    /// For each result with non-null Info, the device with the same serial number is looked up. A
    /// result is added when no device matches, or when the match is not connected, in which case
    /// the old entry is removed first. Connected devices already listed are left as they are, and
    /// results without Info are ignored.
    /// </summary>
    public void Sync() {
      // pull in devices
      var newDevices = new List<SwitchInfoViewModel>();
      foreach(var result in Manager.TestResults) {
        if(result.Info != null) {
          SwitchInfoViewModel device = Devices.FirstOrDefault(item => item.SerialNumber == result.Info.SerialNumber);
          if(device == null || device.IsConnected == false) {
            if(device != null) { Devices.Remove(device); }
            newDevices.Add(new SwitchInfoViewModel(Msvm, result.Info, result.Alias));
          }
        }
      }
      // New entries are appended after the loop, in the order of Manager.TestResults.
      foreach(var newDevice in newDevices) {
        Devices.Add(newDevice);
      }
      // Called only after every result has been read, so a later Sync does not handle these
      // results again.
      Manager.ClearTests();
      
      // notify all numbers and images
      NotifyPropertyChanged("TestEthernetConnectionResult");
      // Raised unconditionally so bindings reread the manager's result flags and images after any
      // command that syncs.
      NotifyPropertyChanged("TestEthernetConnectionResultPic");
      NotifyPropertyChanged("TestRs232ConnectionResult");
      NotifyPropertyChanged("TestRs232ConnectionResultPic");
      NotifyPropertyChanged("TestUsbConnectionResult");
      NotifyPropertyChanged("TestUsbConnectionResultPic" );
    }
  }
}
