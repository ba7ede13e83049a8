/*
 * Keeps the window's view of every detected switch: the product list and the combined zone,
 * connection and IO card lists that the tabs bind to. The Activate command runs device detection
 * on a BackgroundWorker. When that succeeds it calls Sync, which matches Products to the manager's
 * product list by serial number and then starts a second worker that connects the newly added
 * switches. RegisterSwitchEvents hooks each switch's command manager and property changes so that
 * log lines, zone and connection lists, alarms and delayed layout refreshes follow the hardware.
 * SetConnection and the inter-switch methods turn user routing actions into switch commands and
 * saved alias records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using ObvaVo.UI;
using ObvaVo.UI.Switch;

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Main view model for the multi-switch window. It owns the tab option view models and passes
    /// itself to each of them, so they reach shared state through this object.
    /// </summary>
    public class MultiSwitchViewModel : BasicViewModel
    {
        /// <summary>
        /// One layout refresh timer per registered switch, and the switches with a pending refresh.
        /// </summary>
        private readonly Dictionary<SwitchViewModel, Timer> SwitchRefreshTimers = new Dictionary<SwitchViewModel, Timer>();
        /// <summary>
        /// Holds the switches whose layout-changed event has armed their timer and has not yet been
        /// consumed. It is read and written only under the lock on SwitchRefreshTimers, because
        /// timer callbacks run off the UI thread.
        /// </summary>
        private readonly HashSet<SwitchViewModel> SwitchRefreshRequested = new HashSet<SwitchViewModel>();

        #region Properties
        public ValvalinViewModel Mvm { get; set; }

        public SwitchTabsViewModel Tabs { get; protected set; }

        public MultiSwitchManager Msm { get; set; }

        /// <summary>
        /// Backing store for IsBusy, which also changes the main window cursor when it is set.
        /// </summary>
        private bool _IsBusy { get; set; }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                _IsBusy = value;
                // Shows the wait cursor while busy and the arrow cursor otherwise.
                // Application.Current.MainWindow must exist, so this setter is meant to run on the
                // UI thread once the window is shown.
                if (value)
                {
                    Application.Current.MainWindow.Cursor = Cursors.Wait;
                }
                else
                {
                    Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }

                NotifyPropertyChanged("IsBusy");
            }
        }

        private int _Progress { get; set; }

        public int Progress
        {
            get
            {
                return _Progress;
            }
            set {
                _Progress = value;
                NotifyPropertyChanged("Progress");
            }
        }

        public bool FullScreen
        {
            get
            {
                return Msm.Settings.FullScreen;
            }
            set
            {
                // Width, Height, WindowState and WindowStyle are also raised because the bound
                // window reads them together when full screen is toggled, and WindowStyle is
                // computed from this flag.
                Msm.Settings.FullScreen = value;
                NotifyPropertyChanged("FullScreen");
                NotifyPropertyChanged("Width");
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("WindowState");
                NotifyPropertyChanged("WindowStyle");

            }
        }

        public WindowStyle WindowStyle
        {
            get
            {
                // Full screen drops the border and title bar. Otherwise the window gets a 3D
                // border.
                if (FullScreen)
                {
                    return WindowStyle.None;
                }

                return WindowStyle.ThreeDBorderWindow;
            }
        }

        public WindowState WindowState
        {
            get
            {
                return Msm.Settings.WindowState;
            }

            set
            {
                Msm.Settings.WindowState = value;
            }
        }

        public int Width
        {
            get
            {
                // A stored width above 8000 or below 200 is replaced by 768 and written back
                // before it is returned, so a saved value of 150 comes back as 768.
                if (Msm.Settings.Width > 8000 || Msm.Settings.Width < 200)
                {
                    Msm.Settings.Width = 768;
                }

                return Msm.Settings.Width;
            }

            set
            {
                if (value > 8000 || value < 320)
                {
                    Msm.Settings.Width = 1024;
                }

                // If the settings object throws while taking the width, 1024 is stored instead,
                // and the change is still announced.
                try
                {
                    Msm.Settings.Width = value;
                }
                catch (Exception)
                {
                    Msm.Settings.Width = 1024;

                }
                NotifyPropertyChanged("Width");
            }
        }

        public int Height
        {
            get
            {
                // Same guard as Width: a stored height outside 200 to 8000 is reset to 768 in the
                // settings before it is returned.
                if (Msm.Settings.Height > 8000 || Msm.Settings.Height < 200)
                {
                    Msm.Settings.Height = 768;
                }

                return Msm.Settings.Height;
            }

            set
            {
                if (value > 8000 || value < 200)
                {
                    Msm.Settings.Height = 768;
                }
                // A settings object that rejects the value falls back to 768.
                try
                {
                    Msm.Settings.Height = value;
                }
                catch (Exception)
                {
                    Msm.Settings.Height = 768;
                }

                NotifyPropertyChanged("Height");
            }
        }

        public bool ShowDemo
        {
            get
            {
                return Msm.Settings.ShowDemo;
            }
            set
            {
                Msm.Settings.ShowDemo = value;
                NotifyPropertyChanged("ShowDemo");
                // ShowDemoVisibility is computed from ShowDemo, so both names are raised for the
                // binding to refresh.
                NotifyPropertyChanged("ShowDemoVisibility");
            }
        }

        public Visibility ShowDemoVisibility
        {
            get
            {
                return (!ShowDemo) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private bool _DebugMode { get; set; }

        public bool DebugMode
        {
            get { return _DebugMode; }
            set
            {
                _DebugMode = value;
                NotifyPropertyChanged("DebugMode");
            }
        }

        public bool IsTouchScreenDriverDetected
        {
            get
            {
                // Reports true only when that install folder exists on this machine. It is checked
                // again on every read and never cached.
                return Directory.Exists("C:\\Program Files (x86)\\eGalaxTouch");
            }
        }

        public bool ShowUsbTab
        {
            get
            {
                // True only for Visible, so both Hidden and Collapsed read as false. The setter
                // writes only Visible or Collapsed.
                return Msm.Settings.UsbTab.Visibility == Visibility.Visible;
            }

            set
            {
                Msm.Settings.UsbTab.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                NotifyPropertyChanged("ShowUsbTab");
            }
        }

        /// <summary>
        /// Backing store for SelectedSwitchProduct. Sync resets it and the Rs232Connections handler
        /// may set it.
        /// </summary>
        private SwitchViewModel _SelectedSwitchProduct { get; set; }

        /// <summary>
        /// The currently selected switch.
        /// </summary>
        public SwitchViewModel SelectedSwitchProduct
        {
            get
            {
                return _SelectedSwitchProduct;
            }
            set
            {
                _SelectedSwitchProduct = value;
                NotifyPropertyChanged("SelectedSwitchProduct");
            }
        }

        /// <summary>
        /// One view model per switch currently known to the manager, kept in step by Sync and
        /// RefreshFromDisconnect.
        /// </summary>
        public ObservableCollection<SwitchViewModel> Products { get; set; }

        /// <summary>
        /// Aggregates best the list of zones together from the different switch connected.
        /// </summary>
        public ObservableCollection<ZoneViewModel> Zones { get; set; }

        /// <summary>
        /// Aggregates best the list of port connections together from the different switches connected.
        /// </summary>
        public ObservableCollection<SwitchConnection> Connections { get; set; }

        /// <summary>
        /// Aggregates best the list of IoCards cards together from the different switches connected.
        /// </summary>
        public ObservableCollection<IoCardViewModel> IoCards { get; set; }

        /// <summary>
        /// Receives every status message and the raw command log written by the handlers in
        /// RegisterSwitchEvents.
        /// </summary>
        public SwitchLogViewModel Logger { get; protected set; }

        public ConnectionToSwitchViewModel ConnectionToSwitchVM { get; protected set; }

        public ObvaVo.UI.Switch.InterSwitchConnectionsViewModel InterSwitchConnections { get; protected set; }

        public SwitchContainersForZonesViewModel ZonesTabOptions { get; protected set; }

        public SwitchLabelsViewModel SwitchLabelsOptions { get; protected set; }

        public SwitchConfigSettingsViewModel CurrentUsbSwitchSettings { get; set; }

        public MultiRouterViewModel RouterTabOptions { get; protected set; }

        public Rs232RoutingViewModel Rs232RouterTabOptions { get; protected set; }

        public QuickConnectionTabOptions ConnectionTabOptions { get; protected set; }

        public SourceTabOptions SourceTabOptions { get; protected set; }

        public DestinationTabOptions DestinationTabOptions { get; protected set; }

        public StatusViewModelView SwitchSystemStatus { get; protected set; }

        public SwitchSettingsOptions SwitchSettingsOptions { get; protected set; }

        /// <summary>
        /// List of switch to check if they must be activated later on in Sync().  Forward declared here.
        /// </summary>
        private List<SwitchViewModel> SwitchToCheckIfWeMustActivate = new List<SwitchViewModel>();
        #endregion

        #region Constructor
        public MultiSwitchViewModel(ValvalinViewModel mvm, MultiSwitchManager msm)
        {
            // Mvm and Msm are assigned first because the child view models built below receive
            // this object and may read them.
            Mvm = mvm;
            Msm = msm;
            // Logger is created before the OnMessage subscription, because the handler writes to
            // it.
            Logger = new SwitchLogViewModel(this);
            Tabs = new SwitchTabsViewModel(this);
            CurrentUsbSwitchSettings = new SwitchConfigSettingsViewModel(Mvm, null);

            // Subscribed before Msm.Init so that any message raised during initialisation reaches
            // the log.
            Msm.OnMessage += new MultiSwitchManager.MessageDelegate((string message, EIconType status) => {
                Logger.SetMessage(message, status);
            });
            Msm.Init();
            Products = new ObservableCollection<SwitchViewModel>();
            // The switch tabs pick their start page again when the product list changes.
            Products.CollectionChanged += (s, arg) => NotifyPropertyChanged("Products");
            Zones = new ObservableCollection<ZoneViewModel>();
            Connections = new ObservableCollection<SwitchConnection>();
            IoCards = new ObservableCollection<IoCardViewModel>();
            SwitchLabelsOptions = new SwitchLabelsViewModel(this);
            ConnectionTabOptions = new QuickConnectionTabOptions(this);
            SourceTabOptions = new SourceTabOptions(this);
            DestinationTabOptions = new DestinationTabOptions(this);
            SwitchSettingsOptions = new SwitchSettingsOptions(this);
            // Applies a change on the settings page: SwitchMode is pushed to every switch, whose
            // zones are then rebuilt; TemperatureUnit goes to the settings and to each switch's
            // temperature monitor; the other three names are copied into the manager's settings.
            SwitchSettingsOptions.PropertyChanged += new PropertyChangedEventHandler((object s, PropertyChangedEventArgs arg) => {
                if (arg.PropertyName == "SwitchMode") {
                    // Setting svm.SwitchMode raises that switch's own "SwitchMode" change. The
                    // handler in RegisterSwitchEvents answers it without raising this event again,
                    // so the two handlers do not loop.
                    foreach (SwitchViewModel svm in Products) {
                        svm.SwitchMode = SwitchSettingsOptions.SwitchMode;
                        UpdateZones(svm);
                    }
                }
                else if(arg.PropertyName == "TemperatureUnit")
                {
                    Msm.Settings.TemperatureUnit = SwitchSettingsOptions.TemperatureUnit;
                    foreach (SwitchViewModel svm in Products) {
                        svm.TemperatureMonitoring.TemperatureUnit = SwitchSettingsOptions.TemperatureUnit;
                    }
                }
                else if (arg.PropertyName == "ReturnOnSourceWhenTake") {
                    Msm.Settings.ReturnOnSourceWhenTake = SwitchSettingsOptions.ReturnOnSourceWhenTake;
                }
                else if (arg.PropertyName == "SettingsFile") {
                    Msm.Settings.SettingsFile = SwitchSettingsOptions.SettingsFile;
                }
                else if (arg.PropertyName == "AliasesFile") {
                    Msm.Settings.AliasFileName = SwitchSettingsOptions.AliasesFile;
                }
            });
            ZonesTabOptions = new SwitchContainersForZonesViewModel(this);
            RouterTabOptions = new MultiRouterViewModel(this);
            Rs232RouterTabOptions = new Rs232RoutingViewModel(this);
            // Built after Msm.Init, from the manager's ConnectionManager. CreateNewSwitch later
            // looks up devices in its Devices list.
            ConnectionToSwitchVM = new ConnectionToSwitchViewModel(this, Msm.ConnectionManager);
            InterSwitchConnections = new InterSwitchConnectionsViewModel(this);
        }
        #endregion

        #region Activate Command
        /// <summary>
        /// Created on the first read of Activate and then reused.
        /// </summary>
        private RelayCommand _Activate = null;

        public ICommand Activate
        {
            get
            {
                if (_Activate == null)
                {
                    // Phase one of start-up. Runs on the UI thread, then hands the slow detection
                    // work to a BackgroundWorker.
                    _Activate = new RelayCommand((param) =>
                    {
                        // show the user that valvalin control is busy, disable everything until the detection is complete
                        Tabs.SelectedMainTab = EMelveViaTabs.Troubleshooting;
                        Tabs.SelectedTroubleShootingTab = ETroubleShootingTabs.Log;

                        IsBusy = true;
                        Progress = 0;
                        // Cleared up front, so every switch is treated as new when Sync runs after
                        // detection and is put in the activation list.
                        Products.Clear();
                        
                        // start a background worker
                        var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                        // Runs off the UI thread. It only talks to the connection manager and
                        // reports progress; the UI collections are touched later, in the completed
                        // handler. Saved devices are tried first, then Ethernet and RS-232 scans
                        // run when their start-up flags are set, and Msm.Sync comes last.
                        worker.DoWork += delegate(object s, DoWorkEventArgs arg)
                        {
                            Msm.ConnectionManager.TestResults.Clear();
                            worker.ReportProgress(20, "Attempting to connect to saved switches...");
                            Msm.ConnectionManager.UpdateDevices(
                                (string message) => {
                                    // Callback messages are reported with percent 0, so they are
                                    // logged without moving the progress bar.
                                    worker.ReportProgress(0, message);
                                });

                            if (Msm.ConnectionManager.ScanEthernetAtStartup) {
                                worker.ReportProgress(40, "Scanning Ethernet ports...");
                                Msm.ConnectionManager.ScanEthernet(
                                    (int percent, string message) => {
                                        worker.ReportProgress(0, message);
                                    }
                                );
                            }

                            if (Msm.ConnectionManager.ScanRs232AtStartup) {
                                worker.ReportProgress(60, "Scanning RS-232 ports...");
                                Msm.ConnectionManager.ScanRs232(
                                    (int percent, EIconType status, string message) => {
                                        worker.ReportProgress(0, message);
                                    }
                                );
                            }

                            worker.ReportProgress(80, "Finalizing...");

                            Msm.Sync();

                            // The worker counts as cancelled only when cancellation was requested
                            // while DoWork ran; the completed handler then logs a warning instead
                            // of syncing.
                            arg.Cancel = worker.CancellationPending;
                        };

                        worker.ProgressChanged += new ProgressChangedEventHandler(
                            (object s, ProgressChangedEventArgs arg) =>
                            {
                                // Only positive values move the bar. Steps go 20, 40, 60 and 80,
                                // and each zero-percent report just adds a log line.
                                if (arg.ProgressPercentage > 0)
                                {
                                    Progress = arg.ProgressPercentage;
                                }
                                if (arg.UserState is string) {
                                    Logger.SetMessage((string)arg.UserState, iconType: EIconType.IconRefresh);
                                }
                            }
                        );

                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            (object s, RunWorkerCompletedEventArgs arg) =>
                            {
                                // IsBusy drops here even on success. Sync then starts phase two,
                                // which sets it again.
                                IsBusy = false;
                                Progress = 0;
                                if (arg.Error != null)
                                {
                                    Logger.SetMessage("An error occurred", iconType: EIconType.IconError, logDetails: arg.Error.Message);
                                }
                                else if (arg.Cancelled)
                                {
                                    Logger.SetMessage("Switch Initialization cancelled", iconType: EIconType.IconWarning);
                                }
                                else
                                {
                                    // ConnectionToSwitchVM.Sync runs before this class's Sync so
                                    // that its Devices list is current when CreateNewSwitch looks
                                    // up each new switch's device by serial number.
                                    try{
                                        ConnectionToSwitchVM.Sync();
                                        Logger.SetMessage("Multi-switch engine initialized.", iconType: EIconType.IconOk);
                                        // Sync ends by starting the ActivateNewSwitches worker,
                                        // which sets IsBusy again until that second phase ends.
                                        Sync();
                                    }
                                    catch (Exception ex) {
                                        Logger.SetMessage("An error occurred while synchronizing data with the user interface", iconType: EIconType.IconError, logDetails: ex.Message);
                                    }
                                }

                            }
                        );

                        worker.RunWorkerAsync();
                    },
                    (param) =>
                    {
                        return true;
                    });
                }

                return _Activate;
            }
        }
        #endregion

        /// <summary>
        /// Phase two of start-up, run only from the end of Sync. It is private because it depends
        /// on SwitchToCheckIfWeMustActivate having just been filled.
        /// </summary>
        private RelayCommand _ActivateNewSwitches = null;

        private ICommand ActivateNewSwitches
        {
            get
            {
                if (_ActivateNewSwitches == null)
                {
                    _ActivateNewSwitches = new RelayCommand((param) =>
                    {
                        IsBusy = true;
                        Progress = 0;
                        // Saves the tab the user was on before the log tab is forced, so the
                        // completed handler can put it back.
                        Tabs.SaveCurrentTab();
                        Tabs.SelectedMainTab = EMelveViaTabs.Troubleshooting;
                        Tabs.SelectedTroubleShootingTab = ETroubleShootingTabs.Log;

                        var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

                        worker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs arg) =>
                        {
                            worker.ReportProgress(20, "Validating saved switches...");
                            // Reads the list that Sync filled. Only switches flagged to connect at
                            // start-up are activated; the others stay in the list but are skipped
                            // in the completed pass when they are not initialised.
                            foreach (var svm in SwitchToCheckIfWeMustActivate)
                            {
                                if (svm.SwitchInfoVM.AutomaticallyConnectAtStartup)
                                {
                                    worker.ReportProgress(40, String.Format("Activating '{0}'", 
                                        svm.SwitchInfoVM.SerialNumber));
                                    // Each activation has its own try, so one failing switch is
                                    // logged and the loop goes on to the next.
                                    try
                                    {
                                        svm.Product.Activate();
                                        // Activate can return without error and still leave the
                                        // product uninitialised, so success is read from
                                        // IsInitialized instead of from the absence of an
                                        // exception.
                                        if (svm.Product.IsInitialized)
                                        {
                                            worker.ReportProgress(60, "Successfully connected to switch.");
                                        }
                                        else
                                        {
                                            worker.ReportProgress(60, "Unable to connect to switch");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        worker.ReportFormatProgress(0, "An error occurred while connecting to switch: {0}", ex.Message);
                                    }
                                }
                            }
                        });

                        worker.ProgressChanged += new ProgressChangedEventHandler(
                            (object s, ProgressChangedEventArgs arg) =>
                            {
                                if (arg.ProgressPercentage > 0)
                                {
                                    Progress = arg.ProgressPercentage;
                                }
                                if (arg.UserState is string) {
                                    Logger.SetMessage((string)arg.UserState, iconType: EIconType.IconRefresh);
                                }

                            }
                        );

                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            (object s, RunWorkerCompletedEventArgs arg) =>
                            {
                                if (arg.Error != null) {
                                    Logger.SetMessage("An error occured while connecting to the switch", iconType: EIconType.IconError,
                                        logDetails: arg.Error.Message);
                                }
                                else if (arg.Cancelled)
                                {
                                    Logger.SetMessage("Connection to switch(es) cancelled", iconType: EIconType.IconWarning);
                                }
                                else
                                {
                                    // Runs on the UI thread after all activations. Each
                                    // initialised switch is synchronised, has monitoring enabled
                                    // if its settings ask for it, and then refreshes its
                                    // connection status.
                                    foreach (var svm in SwitchToCheckIfWeMustActivate) {
                                        if (svm.Product.IsInitialized)
                                        {
                                            svm.Synch();
                                            if (svm.SwitchInfoVM.EnableMonitoring) {
                                                Logger.SetMessage(String.Format("Enabling monitoring on '{0}'",
                                                    svm.SwitchInfoVM.SerialNumber), iconType: EIconType.IconRefresh);
                                                svm.ActivateMonitoring();
                                                Logger.SetMessage("Monitoring enabled.", iconType: EIconType.IconOk);

                                            }
                                            svm.SwitchInfoVM.UpdateConnectionStatus();
                                        }
                                    }
                                    // The ready message is written only when the worker neither
                                    // failed nor was cancelled.
                                    Logger.SetMessage(String.Format("Valvalin Control ({0}) is ready to use.", Mvm.ValvalinControlVersionStr),
                                        iconType: EIconType.IconOk);
                                }

                                // These four steps run on success, error and cancel alike, so the
                                // tab returns, the pending list is emptied and the busy state
                                // clears in every case.
                                Tabs.RestoreCurrentTab();
                                SwitchToCheckIfWeMustActivate.Clear();

                                Progress = 0;
                                IsBusy = false;
                            }
                        );
                        worker.RunWorkerAsync();
                    },
                    (param) => {
                        return true;
                    });
                }
                return _ActivateNewSwitches;
            }
        }

        #region Save Settings Command
        /// <summary>
        /// Created on first use. Its can-execute delegate is null.
        /// </summary>
        private ICommand saveSettingsCommand;

        /// <summary>
        /// Command to save all Valvalin Control settings.
        /// </summary>
        public ICommand SaveSettingsCommand
        {
            get
            {
                if (saveSettingsCommand == null)
                {
                    saveSettingsCommand = new RelayCommand((param) =>
                    {
                        // Writes the manager's settings and then confirms in the log. An exception
                        // from SaveSettings skips the confirmation.
                        Msm.SaveSettings();
                        Logger.SetMessage("Settings have been saved", iconType: EIconType.IconOk);
                    }, null);
                }
                return saveSettingsCommand;
            }
        }
        #endregion

        #region Save Aliases Command
        private ICommand saveAliasesCommand;

        public ICommand SaveAliasesCommand
        {
            get
            {
                if (saveAliasesCommand == null)
                {
                    saveAliasesCommand = new RelayCommand((param) =>
                    {
                        // The command parameter is cast to string as the alias file path. A null
                        // parameter is passed on as null, and any other non-string type makes the
                        // cast throw.
                        Msm.SaveAliases((string)param);
                    }, null);
                }
                return saveAliasesCommand;
            }
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// This is calles by ConnectionToSwitchViewModel.DeviceConnection.CloseAll when the user clicks on "Disconnect" button.
        /// 
        /// It removes the zones and port connections related to a switch.
        /// </summary>
        /// <param name="svm"></param>
        public void RefreshFromDisconnect(SwitchViewModel svm)
        {
            // Matches are collected first and removed afterwards, because removing from an
            // ObservableCollection while enumerating it throws.
            var zonesToRemove = new List<ZoneViewModel>();
            foreach (var zone in Zones)
            {
                // Zones and connections are matched by view-model reference, not by serial number.
                if (zone.Svm == svm) {
                    zonesToRemove.Add(zone);
                }
            }

            foreach (var zone in zonesToRemove)
            {
                Zones.Remove(zone);
            }

            var connectionsToRemove = new List<SwitchConnection>();
            foreach (var connection in Connections)
            {
                if (connection.MagSwitch == svm)
                {
                    connectionsToRemove.Add(connection);
                }
            }
            foreach (var connection in connectionsToRemove)
            {
                Connections.Remove(connection);
            }

            // The switch is removed last, after its zones and connections are gone from the
            // combined lists.
            Products.Remove(svm);
        }

        /// <summary>
        /// Returns the source port for the input port on another switch.  If it cannot find a source
        /// then it returns null
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        internal PortViewModel SourcePort(PortViewModel port)
        {
            // A null port yields null. Otherwise the lookup is delegated to the switch view model
            // that owns the port.
            if (port == null) {
                return null;
            }
            return port.Svm.SourcePort(port);
        }

        /// <summary>
        /// Returns the destination ports which are not already attributed for the input port on another switch.  If it cannot find a source
        /// then it returns null
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        internal ObservableCollection<PortViewModel> DestinationsPorts(PortViewModel port)
        {
            // Same null guard and delegation as SourcePort, but returning the owning switch's
            // available destination ports.
            if (port == null) {
                return null;
            }
            return port.Svm.DestinationsPorts(port);
        }
        #endregion


        #region Sync() related functions

        public SwitchViewModel CreateNewSwitch(LorroRel product)
        {
            // The device entry is found by serial number. When no device matches, FirstOrDefault
            // passes null to the new view model.
            return new SwitchViewModel(this,
                product,
                ConnectionToSwitchVM.Devices.FirstOrDefault(item => (item.SerialNumber == product.SwitchInfo.SerialNumber))
            );
        }

        /// <summary>
        /// This function is called as a callback whenever a new switch has been detected and loaded from either
        /// an EtherCON or RS232 serial port connection.
        /// </summary>
        public void Sync()
        {
            // Empties the list left from any earlier pass, so only switches added by this call get
            // activated.
            SwitchToCheckIfWeMustActivate.Clear();
            //unload and remove any devices that are no longer connected
            List<SwitchViewModel> svmToRemove = new List<SwitchViewModel>();
            // Drops any view model whose serial number is no longer in the manager's product list.
            // Candidates are collected first so Products is not changed during enumeration.
            foreach (var svm in Products) {
                if (Msm.Products.FirstOrDefault(p => svm.SwitchInfoVM.SerialNumber == p.SwitchInfo.SerialNumber) == null) {
                    svmToRemove.Add(svm);
                }
            }

            svmToRemove.ForEach(svm => {
                Products.Remove(svm);
            });

            // creates new switch view models and activate their view model
            foreach (var product in Msm.Products)
            {
                // Adds a view model for each manager product whose serial is not yet present.
                // Example: Products {A, B} and manager {B, C} leaves Products {B, C}, puts only C
                // in the activation list, and selects B.
                if (Products.FirstOrDefault(svm => product.SwitchInfo.SerialNumber == svm.SwitchInfoVM.SerialNumber) == null)
                {
                    var svm = CreateNewSwitch(product);
                    Products.Add(svm);
                    SwitchToCheckIfWeMustActivate.Add(svm);
                }
            }

            // The first switch becomes the selection, or null when no switch remains.
            if (Products.Count() > 0)
            {
                SelectedSwitchProduct = Products[0];
            }
            else
            {
                SelectedSwitchProduct = null;
            }

            // activate the new switches
            ActivateNewSwitches.Execute(null);
        }

        /// <summary>
        /// Called when a switch is found to handle event from it.
        /// </summary>
        /// <param name="svm"></param>
        public void RegisterSwitchEvents(SwitchViewModel svm)
        {
            // SWITCHCOMMAND EVENTS
            svm.Product.PrimaryManager.CommError += new SwitchCommandsManager.CommErrorDelegate(
                (SwitchCommand command, Exception Exception) =>
                {
                    // Each handler below appends one line to Logger.Log. The line holds the time,
                    // the serial (or a placeholder while DeviceInfo is null) and the connection
                    // text (or "connection lost" when there is none), followed by "> " and the
                    // event details.
                    Logger.Log = String.Format("{0} [{1}] {5}> Communication Error:\tLast Command: {2}\tException Message: {3}{4}",
                        DateTime.Now.ToLongTimeString(),
                        svm.Product.DeviceInfo != null ? svm.SwitchInfoVM.SerialNumber : "(not yet found)",
                        command == null ? "(no command)" : command.CommandName,
                        Exception == null ? "(unknown error)" : Exception.Message,
                        Environment.NewLine,
                        svm.Product.PrimaryManager.Connection == null ? "connection lost" : svm.Product.PrimaryManager.Connection.ToString()
                    );

                    // A communication error whose exception carries "Disconnect" under the
                    // "Command" key runs the switch's Disconnect command through
                    // Application.Current.Dispatch, because this handler may fire off the UI
                    // thread. Other command names are only logged.
                    if (Exception != null && Exception.Data.Contains("Command"))
                    {
                        switch ((string)Exception.Data["Command"])
                        {
                            case ("Disconnect"):
                                Application.Current.Dispatch(() =>
                                {
                                    svm.SwitchInfoVM.Disconnect.Execute(null);
                                });
                                break;
                        }
                    }

                    NotifyPropertyChanged("Log");
                }
            );

            svm.Product.PrimaryManager.CommandFailed += new SwitchCommandsManager.CommandDelegate(
                (SwitchCommand command) =>
                {
                    Logger.Log = String.Format("{0} [{1}] {6}> Command Failed:\tOutput: {2}\tInput: {3}\t Exception Message: {4}{5}",
                        DateTime.Now.ToLongTimeString(),
                        svm.Product.DeviceInfo != null ? svm.SwitchInfoVM.SerialNumber : "(not yet found)",
                        command.OutputTextShort,
                        command.InputTextShort,
                        command.Exception == null ? "(none)" : command.Exception.Message,
                        Environment.NewLine,
                        svm.Product.PrimaryManager.Connection == null ? "connection lost" : svm.Product.PrimaryManager.Connection.ToString()
                    );
                    NotifyPropertyChanged("Log");
                }
            );

            svm.Product.PrimaryManager.CommandParsingError += new SwitchCommandsManager.CommandParsingErrorDelegate(
                (SwitchCommand command, Exception e) =>
                {
                    // The parsing error line carries both the parse exception passed in and the
                    // command's own exception message, left empty when the command has none.
                    Logger.Log = String.Format("{0} [{1}] {7}> Command parsing Error:\tOutput: {2}\tInput: {3}\t Exception Message: {4}\t Command Exception Message: {5}{6}",
                        DateTime.Now.ToLongTimeString(),
                        svm.Product.DeviceInfo != null ? svm.SwitchInfoVM.SerialNumber : "(not yet found)",
                        command.OutputTextShort,
                        command.InputTextShort,
                        e.Message,
                        command.Exception == null ? "" : command.Exception.Message,
                        Environment.NewLine,
                        svm.Product.PrimaryManager.Connection == null ? "connection lost" : svm.Product.PrimaryManager.Connection.ToString()
                    );
                    NotifyPropertyChanged("Log");
                }
            );

            svm.Product.PrimaryManager.CommandSuccess += new SwitchCommandsManager.CommandDelegate(
                (SwitchCommand command) =>
                {
                    Logger.Log = String.Format("{0} [{1}] {5}> Command success:\tOutput: {2}\t Input: {3}{4}",
                        DateTime.Now.ToLongTimeString(),
                        svm.Product.DeviceInfo != null ? svm.SwitchInfoVM.SerialNumber : "(not yet found)",
                        command.OutputTextShort,
                        command.InputTextShort,
                        Environment.NewLine,
                        svm.Product.PrimaryManager.Connection == null ? "connection lost" : svm.Product.PrimaryManager.Connection.ToString()
                    );
                    NotifyPropertyChanged("Log");
                }
            );

            svm.Product.PrimaryManager.LostCommandReceived += new SwitchCommandsManager.LostCommandReceivedDelegate(
                (string commandStr) =>
                {
                    Logger.Log = String.Format("{0} [{1}] {4}> Command lost packet: {2}{3}",
                        DateTime.Now.ToLongTimeString(),
                        svm.Product.DeviceInfo != null ? svm.SwitchInfoVM.SerialNumber : "(not yet found)",
                        commandStr,
                        Environment.NewLine,
                        svm.Product.PrimaryManager.Connection == null ? "connection lost" : svm.Product.PrimaryManager.Connection.ToString()
                    );
                    NotifyPropertyChanged("Log");
                }
            );

            svm.Product.PrimaryManager.UnexpectedCommandReceived += new SwitchCommandsManager.UnexpectedCommandReceivedDelegate(
                (SwitchCommand command) =>
                {
                    if (Logger.LogUnexpectedCommands)
                    {
                        // Unsolicited messages are logged only while LogUnexpectedCommands is on.
                        // This line reads SwitchInfoVM.SerialNumber directly, without the
                        // DeviceInfo check used by the other handlers.
                        Logger.Log = String.Format("{0} [{1}] {5}> Unsollicited message:\tOutput: {2}\tInput: {3}{4}",
                            DateTime.Now.ToLongTimeString(),
                            svm.SwitchInfoVM.SerialNumber,
                            command.OutputTextShort,
                            command.InputTextShort,
                            Environment.NewLine,
                            svm.Product.PrimaryManager.Connection == null ? "connection lost" : svm.Product.PrimaryManager.Connection.ToString()
                        );
                        NotifyPropertyChanged("Log");
                    }

                    // Handling is independent of logging: alarms, layout changes and shutdown
                    // requests are acted on even when they are not logged.
                    if (command is UnexpectedSwitchCommand)
                    {
                        HandleUnexpectedCommand(svm, (UnexpectedSwitchCommand)command);
                    }
                }
            );
            // END SWITCHCOMMAND EVENTS

            svm.PropertyChanged += new PropertyChangedEventHandler((object s, PropertyChangedEventArgs arg) =>
            {
                // A mode the switch reports is written into the settings without raising
                // "SwitchMode". Raising it would make the constructor handler set the mode back
                // onto every switch.
                if (arg.PropertyName == "SwitchMode")
                {
                    if (SwitchSettingsOptions.SwitchMode != svm.SwitchMode)
                    {
                        SwitchSettingsOptions.SyncSwitchModeToCurrentHardwareState(svm.SwitchMode);
                    }
                }
                else if (arg.PropertyName == "IoCards")
                {
                    // Changes to IO cards, ports or zones all rebuild this switch's share of the
                    // combined zone list.
                    UpdateZones(s as SwitchViewModel);
                }
                else if (arg.PropertyName == "Ports")
                {
                    UpdateZones(s as SwitchViewModel);
                }
                else if (arg.PropertyName == "Zones")
                {
                    UpdateZones(s as SwitchViewModel);
                }
                else if (arg.PropertyName == "Connections")
                {
                    UpdateConnections(s as SwitchViewModel);
                    // Router destinations are refreshed only while a source is selected and the
                    // router tab shows page 0.
                    if (RouterTabOptions.SelectedSource != null && RouterTabOptions.CurrentRouterPage == 0) {
                        RouterTabOptions.RefreshDestinations();
                    }
                }
                else if (arg.PropertyName == "Rs232Connections")
                {
                    // When nothing is selected yet, the reporting switch becomes the selection and
                    // COM2 the RS-232 source. Otherwise only the destination list is refreshed.
                    if (SelectedSwitchProduct == null)
                    {
                        SelectedSwitchProduct = svm;
                        Rs232RouterTabOptions.SelectedSource = ERs232RoutingSource.COM2;
                    }
                    else
                    {
                        Rs232RouterTabOptions.RefreshDestinations();
                    }

                }
            });

            // Each registered switch gets its own timer, kept per switch.
            Timer refreshTimer = null;
            // The timer is created with infinite due time, so it stays idle until
            // HandleUnexpectedCommand arms it. The variable is declared before it is assigned so
            // the callback can stop its own timer, which makes every firing a single shot.
            refreshTimer = new Timer((object arg) => {
                refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // The request is cleared before the refresh so that a layout event arriving while the
                // refresh runs sets it again and causes one more pass.
                if (TakeRefreshRequest(svm)) {
                    // Only a consumed request leads to a refresh. A timer fired after its request
                    // was already taken does nothing.
                    Logger.Log = String.Format("Refreshing connections") + Environment.NewLine;
                    NotifyPropertyChanged("Log");
                    svm.RefreshConnections.Execute(null);

                    // this may lead to loosing custom settings when a preset has been updated via
                    // valvalin control, this is theoretically never the case because we do not allow
                    // changes to a preset.
                    // just "temporarily selecting it" does not invalidate it.
                    // we force the user to save to a new item if and when they modified a preset
                    // so updates should be extraneous
                    if (svm.PresetsManager.CurrentlySelectedPreset != null)
                    {
                        // The current preset is marked inactive after the refresh. A selected
                        // preset with Id 0 is then updated from the new state, and others are left
                        // unchanged.
                        svm.PresetsManager.CurrentlySelectedPreset.IsActive = false;
                        if (svm.PresetsManager.CurrentlySelectedPreset != null && svm.PresetsManager.CurrentlySelectedPreset.Id == 0)
                        {
                            svm.PresetsManager.UpdateSelectedPreset.Execute(null);
                        }
                    }
                    
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            // Registering the same switch again replaces its earlier timer entry in the
            // dictionary.
            lock (SwitchRefreshTimers)
            {
                SwitchRefreshTimers[svm] = refreshTimer;
            }
        } // end RegisterSwitchEvents()

        /// <summary>
        /// Halts every pending layout refresh; the next layout event of a switch arms its timer again.
        /// </summary>
        public void StopConnectionRefresh()
        {
            // Timers are disarmed under the same lock that HandleUnexpectedCommand uses to arm
            // them. Entries in SwitchRefreshRequested stay as they are.
            lock (SwitchRefreshTimers)
            {
                foreach (Timer timer in SwitchRefreshTimers.Values)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Handles events that were not in response to a specific command.
        /// (i.e. an alarm or zone changed event)
        /// </summary>
        /// <param name="svm"></param>
        /// <param name="command"></param>
        private void HandleUnexpectedCommand(SwitchViewModel svm, UnexpectedSwitchCommand command)
        {
            // Commands are dispatched by runtime type, and a type matching none of the three
            // branches is ignored.
            if (command is AlarmUnexCommand)
            {
                svm.SetAlarmCommand.Execute((AlarmUnexCommand)command);
            }
            else if (command is SwitchLayoutChangedUnexCommand)
            {
                // Each layout-changed event pushes the timer's firing back to 3000 ms from now, so
                // a burst of events refreshes once. Example: events at 0 ms and 2000 ms lead to
                // one refresh at about 5000 ms. A switch without a registered timer is ignored.
                lock (SwitchRefreshTimers)
                {
                    Timer timer;
                    if (SwitchRefreshTimers.TryGetValue(svm, out timer))
                    {
                        timer.Change(3000, Timeout.Infinite); // delay updating connections for a bit, the fw needs a bit of time to stabilize
                        SwitchRefreshRequested.Add(svm);
                    }
                }
            }
            else if (command is ShutDownCommand)
            {
                // Starts the Windows shutdown tool with -s (shut down), -f (force applications
                // closed) and -t 1 (after a one-second delay), which takes down the whole machine.
                Process.Start("Shutdown", "-s -f -t 1");
            }
        } // end HandleUnexpectedCommand()

        /// <summary>
        /// Removes the request and reports whether it was there, so two callbacks cannot both act
        /// on one request.
        /// </summary>
        private bool TakeRefreshRequest(SwitchViewModel svm)
        {
            lock (SwitchRefreshTimers)
            {
                return SwitchRefreshRequested.Remove(svm);
            }
        }

        private void UpdateConnections(SwitchViewModel svm)
        {
            // remove any connections that we need to remove
            var connectionToRemove = new List<SwitchConnection>();
            // Only connections whose output port belongs to this switch, by serial number, are
            // considered. All of them are dropped when the switch is disconnected; while it is
            // connected, one is dropped when the switch no longer has a connection on that output
            // port Id.
            foreach (var connection in Connections)
            {
                // check if it's part of that switch
                if (connection.OutputPort.Svm.SwitchInfoVM.SerialNumber == svm.SwitchInfoVM.SerialNumber)
                {
                    // If it's not connected anymore then remove it from our list of connections,
                    // we don't manipulate the switch though, nothing would be gained by doing so.
                    if (!svm.SwitchInfoVM.IsConnected) {
                        connectionToRemove.Add(connection);
                    }
                    else {
                        // else it is connected, so we check whether it's in the switch's connections or not
                        if (svm.Connections.FirstOrDefault(c => (c.OutputPort.Id == connection.OutputPort.Id)) == null) {
                            connectionToRemove.Add(connection);
                        }
                    }
                }
            }

            // Removal happens after the scan, because removing from Connections while enumerating
            // it would throw.
            connectionToRemove.ForEach(c => {
                Connections.Remove(c);
            });

            // add new connections
            foreach (var connection in svm.Connections)
            {
                // A connection is added only if none with the same output port Id and switch
                // serial is listed, so re-running for an unchanged switch adds nothing.
                if (Connections.FirstOrDefault(c => (c.OutputPort.Id == connection.OutputPort.Id && 
                    c.OutputPort.Svm.SwitchInfoVM.SerialNumber == connection.OutputPort.Svm.SwitchInfoVM.SerialNumber)) == null) {
                    
                    Connections.Add(connection);
                }
            };

            NotifyPropertyChanged("Connections");
        } // end UpdateConnections()

        /// <summary>
        /// Refresh list of zones based on the switch info 
        /// </summary>
        /// <param name="svm"></param>
        private void UpdateZones(SwitchViewModel svm)
        {
            // remove any zones that we need to remove
            var zoneToRemove = new List<ZoneViewModel>();
            // Mirrors UpdateConnections, with zones matched by name within the same switch serial:
            // all are dropped on disconnect, and the ones the switch no longer has are dropped
            // while it is connected.
            foreach (var zone in Zones) {
                // check if it's part of that switch
                if (zone.Svm.SwitchInfoVM.SerialNumber == svm.SwitchInfoVM.SerialNumber)
                {
                    // If it's not connected anymore then remove it from our list of zones
                    // we don't manipulate the switch though, nothing would be gained by doing so.
                    if (!svm.SwitchInfoVM.IsConnected)
                    {
                        zoneToRemove.Add(zone);
                    }
                    else
                    {
                        // else it is connected, so we check whether it's in the switch's zones or not
                        if (svm.Zones.FirstOrDefault(z => z.Name == zone.Name) == null) {
                            zoneToRemove.Add(zone);
                        }
                    }
                }
            }

            zoneToRemove.ForEach(z => {
                Zones.Remove(z);
            });

            // add new zones
            foreach (var zone in svm.Zones) {
                // Adds each of the switch's zones whose name is not yet listed for that serial.
                // Two switches may therefore each contribute a zone with the same name.
                if (Zones.FirstOrDefault(z => 
                    (z.Name == zone.Name && z.Svm.SwitchInfoVM.SerialNumber == zone.Svm.SwitchInfoVM.SerialNumber)) == null) {
                    Zones.Add(zone);
                }
            }

            NotifyPropertyChanged("Zones");

            // refresh stuff here
            RouterTabOptions.RefreshZones.Execute(null);
            // After the combined list changes, both routers reload their zone lists and the switch
            // syncs its zone editor, so every zone view reads the updated list.
            Rs232RouterTabOptions.RefreshZones.Execute(null);
            svm.SyncZonesEditor();
        } // end UpdateZones()
        #endregion

        #region SetConnection() related

        /// <summary>
        /// Sets a connection between 2 ports.  If one of the port is null then it means it is a disconnect operation.
        /// This only works for similar switch.  Inter-switch connection (ie: SE100 to MX16P) are not possible.
        /// </summary>
        /// <param name="portFrom"></param>
        /// <param name="portTo"></param>
        /// <returns>True if connection was sucessfully send</returns>
        public bool SetConnection(PortViewModel portFrom, PortViewModel portTo)
        {
            //both input and output are null - error
            if (portTo == null && portFrom == null) {
                // With neither port there is nothing to do, and false is returned without a log
                // message.
                return false;
            }

            String str;

            // normal disconnect
            if (portFrom != null && portTo == null)
            {
                // we need to loop through all the connections to find whether the portFrom has a connection to any other port
                foreach (SwitchConnection connection in portFrom.Svm.Connections) {
                    // Every active connection fed by portFrom is torn down through its output
                    // port, and each destination flag is cleared at once instead of waiting for
                    // the switch's zone change.
                    if (connection.IsConnected && connection.InputPort.Id == portFrom.Id)
                    {
                        portFrom.Svm.SetConnection(null, connection.OutputPort);
                        
                        // force disconnection manually as the switch will send a zone change which
                        // may be slow in it's reaction
                        connection.OutputPort.IsConnectedAsDestination = false;
                    }
                }
                // The source flag is cleared even when no matching connection was found.
                portFrom.IsConnectedAsSource = false;
            }
            // this is a "take off" operation? - only the destination of a connection is specified
            else if (portFrom == null)
            {
                // With only a destination, its input is cleared on the switch that owns it.
                portTo.Svm.SetConnection(null, portTo);
                portTo.IsConnectedAsDestination = false;
            }
            else if (portFrom.Svm.SwitchInfoVM.SerialNumber == portTo.Svm.SwitchInfoVM.SerialNumber)
            {
                // Both ports are on the same switch by serial number, so one SetConnection call
                // routes them. The flags are set at once, and true means the request was issued,
                // not that the hardware confirmed it.
                portFrom.Svm.SetConnection(portFrom, portTo);
                portFrom.IsConnectedAsSource = true;
                portTo.IsConnectedAsDestination = true;
            }
            else // we don't support interswitch connection (ie: MX16P to SE100) at the moment
            {
                // Ports on different switches are refused with a warning and false, and no command
                // is sent.
                str = "Inter-switch connection are not yet supported" + Environment.NewLine;
                Logger.SetMessage(str, EIconType.IconWarning);
                return false;
            }

            return true;
        }
        #endregion

        #region InterSwitch Connection Functions

        public void AddInterSwitchConnection(InterSwitchPortViewModel left, InterSwitchPortViewModel right)
        {
            // The link is stored as the two port Ids and the serial numbers of their switches, so
            // it can be matched to hardware when the aliases are loaded again.
            var configConnection = new XmlInterSwitchConnection();
            configConnection.PortLeft = left.Id;
            configConnection.PortRight = right.Id;
            configConnection.SerialLeft = left.Product.Svm.SwitchInfoVM.SerialNumber;
            configConnection.SerialRight = right.Product.Svm.SwitchInfoVM.SerialNumber;
            Msm.Aliases.InterSwitchConnections.Add(configConnection);
            // The alias record is saved before the runtime connection and its view model are
            // built, so an exception while saving leaves nothing added to the running lists.
            SwitchAliases.Save(Msm.Aliases, "");

            var connection = new InterSwitchConnection(Msm, configConnection, 
                left.PortVM.Svm.Product, left.PortVM.Port, 
                right.PortVM.Svm.Product, right.PortVM.Port);
            Msm.InterSwitchConnections.Add(connection);
            InterSwitchConnections.InterSwitchConnections.Add(new InterSwitchConnectionViewModel(InterSwitchConnections, left, right, connection));
        }

        public void RemoveInterSwitchConnection(InterSwitchConnectionViewModel connection)
        {
            // Undoes AddInterSwitchConnection in the same order: alias record and save first, then
            // the manager's runtime connection, then the view model.
            Msm.Aliases.InterSwitchConnections.Remove(connection.Connection.XmlConnection);
            SwitchAliases.Save(Msm.Aliases, "");

            Msm.InterSwitchConnections.Remove(connection.Connection);
            InterSwitchConnections.InterSwitchConnections.Remove(connection);
        }

        #endregion

        #region Reset Functions
        /// <summary>
        /// Disconnects a switch and removes it from the list of known devices,
        /// then returns to the setup tab.
        /// </summary>
        public void ResetSwitch(SwitchViewModel svm)
        {
            try
            {
                // Disconnect runs first. The 100 ms sleep blocks the calling thread before Remove
                // runs and the device is dropped from the connection view's list.
                svm.SwitchInfoVM.Disconnect.Execute(null);
                System.Threading.Thread.Sleep(100);
                svm.SwitchInfoVM.Remove.Execute(null);
                ConnectionToSwitchVM.Devices.Remove(svm.SwitchInfoVM);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above goes to the log with the exception text in the
                // details, and the steps after the failing one are skipped.
                Logger.SetMessage("", iconType: EIconType.IconOk, logDetails: ex.Message);
            }
            finally
            {
                // The Setup tab is selected whether or not the reset succeeded.
                if (Tabs != null)
                {
                    Tabs.SelectedMainTab = EMelveViaTabs.Setup;
                }
            }
        } // end ResetSwitch()
        #endregion
    } // end class MultiswitchViewModel

    /// <summary>
    /// The general switch settings page: reads and writes the settings of the MultiSwitchManager.
    /// </summary>
    public class SwitchSettingsOptions : BasicViewModel
    {
        /// <summary>
        /// Owner view model. All reads and writes below go through Msvm.Msm.Settings, so they share
        /// one settings object with the rest of the window.
        /// </summary>
        public MultiSwitchViewModel Msvm { get; protected set; }
        protected SwitchSettings Settings { get { return Msvm.Msm.Settings; } }

        public SwitchSettingsOptions(MultiSwitchViewModel msvm)
        {
            Msvm = msvm;
        }

        public ESystemMode SwitchMode
        {
            get { return Settings.SwitchMode; }
            set
            {
                // Raising "SwitchMode" makes the constructor handler of MultiSwitchViewModel push
                // the mode to every switch and rebuild its zones.
                Settings.SwitchMode = value;
                NotifyPropertyChanged("SwitchMode");
            }
        }

        /// <summary>
        /// Takes the mode the switch reports without raising "SwitchMode", which would send it back.
        /// </summary>
        public void SyncSwitchModeToCurrentHardwareState(ESystemMode switchMode)
        {
            // Writes the settings without raising "SwitchMode", so the mode is stored but not sent
            // back to the switches.
            Settings.SwitchMode = switchMode;
        }

        public ETemperatureUnit TemperatureUnit
        {
            get { return Settings.TemperatureUnit; }
            set
            {
                // The constructor handler catches "TemperatureUnit" and passes the unit on to each
                // switch's temperature monitor.
                Settings.TemperatureUnit = value;
                NotifyPropertyChanged("TemperatureUnit");
            }
        }

        public bool ReturnOnSourceWhenTake
        {
            get { return Settings.ReturnOnSourceWhenTake; }
            set
            {
                Settings.ReturnOnSourceWhenTake = value;
                NotifyPropertyChanged("ReturnOnSourceWhenTake");
            }
        }

        public string SettingsFile
        {
            get { return Settings.SettingsFile; }
            set
            {
                // Setting the path only stores it. Loading or saving from that path happens
                // elsewhere.
                Settings.SettingsFile = value;
                NotifyPropertyChanged("SettingsFile");
            }
        }

        public string AliasesFile
        {
            get { return Settings.AliasFileName; }
            set
            {
                Settings.AliasFileName = value;
                NotifyPropertyChanged("AliasesFile");
            }
        }

        private ICommand _SaveAliasFile;
        public ICommand SaveAliasFile
        {
            get
            {
                // Created on first read and reused. It saves aliases to the path AliasesFile holds
                // when the command runs, not when the command is created.
                return _SaveAliasFile
                    ?? (_SaveAliasFile = new RelayCommand(param => Msvm.Msm.SaveAliases(AliasesFile)));
            }
        }
    }
} // end namespace 
