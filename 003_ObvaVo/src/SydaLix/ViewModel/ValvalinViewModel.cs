/*
 * Builds the root view model for the main window and keeps the list of detected USB products that
 * the other parts share. The constructor first creates the logger, serial, switch, VLCP, script,
 * packaging, firmware and USB communication view models in order, each given this instance. It
 * then detects products on a BackgroundWorker: DoWork loads the product database and fills
 * Products, ProgressChanged feeds the log and InitProgress, and RunWorkerCompleted starts the USB
 * watcher and the optional modules and clears IsBusy. Later refreshes come from
 * RefreshProductsCmd, watcher events and the ConnectTo methods; they all go through
 * RefreshProducts, which merges the factory cache into Products under one lock and then restores
 * the selection. The ConnectTo overloads run on a worker thread, poll Products every 3 seconds and
 * can block on message boxes until a device turns up or the user cancels.
 */
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using ObvaVo.UI;
using ObvaVo.Switch;
using ObvaVo.VLCP;
using System.Windows.Input;
using System;
using Version = System.Version;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ObvaVo.UI.ViewModel;
using ObvaVo.Switch.ViewModel;
using ObvaVo.Properties;
using System.IO;
using System.Reflection;
using ObvaVo.Actions;
using ObvaVo.Scripts;
using ObvaVo.Automatisation;

namespace ObvaVo.SydaLix.ViewModel
{
    /// <summary>
    /// Root view model: every sub-view-model receives this instance in its constructor, and
    /// Script.Mvm points at it so scripts reach the same products, logger and modules.
    /// </summary>
    public class ValvalinViewModel : BasicViewModel
    {
        #region Member
        /// <summary>
        /// Command backing fields start null; each command getter creates its RelayCommand on first
        /// read and returns that same instance afterwards.
        /// </summary>
        private RelayCommand _ApplicationQuit;
        private RelayCommand _ApplicationHelp;
        private RelayCommand _ValvalinControlHelp;
        private RelayCommand _RefreshProductsCmd;
        private RelayCommand _Terminate;

        /// <summary>
        /// Backing values are private auto-properties; each public wrapper raises
        /// NotifyPropertyChanged with a literal name, so renaming a public property also requires
        /// changing that string or bindings stop updating.
        /// </summary>
        private GridLength _LogWindowSize { get; set; }
        /// <summary>
        /// Width of the log column; ToggleFullScreenVisibility sets it to 0 to hide the log and
        /// later restores it from the LogWindowWidth setting.
        /// </summary>
        public GridLength LogWindowSize
        {
            get { return _LogWindowSize; }
            set
            {
                _LogWindowSize = value;
                NotifyPropertyChanged("LogWindowSize");
            }
        }
        private bool _IsBusy { get; set; }
        /// <summary>
        /// True from the start of the constructor until the startup worker completes, and while
        /// each RefreshProductsCmd run is in progress; DefaultRunWorkerCompleted also clears it.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }
        private int _InitProgress { get; set; }
        /// <summary>
        /// Progress shown during background work; the progress handlers copy only positive
        /// percentages into it, and the completion handlers reset it to 0.
        /// </summary>
        public int InitProgress
        {
            get { return _InitProgress; }
            set
            {
                _InitProgress = value;
                NotifyPropertyChanged("InitProgress");
            }
        }
        /// <summary>
        /// Raw logger named SydaLix; Logger wraps it, and every status line in this class is
        /// written by assigning a LogEntry to Logger.Log.
        /// </summary>
        public LoggerUtil _Logger { get; set; }
        public LoggerViewModel Logger { get; set; }
        /// <summary>
        /// Read straight from HidHelper on each access; this view model stores nothing for it.
        /// </summary>
        public List<HidDevice> AvailableHidDevices { get { return HidHelper.AvailableHidDevices; } }
        private string _ProductSelectionCount { get; set; }
        /// <summary>
        /// Built on each read from the live product count, so 3 products give Product Selection (3
        /// product(s) found). It has no setter, so code that changes Products must raise the change
        /// notification for this name itself, as the startup completion and UpdateCurSelection do.
        /// </summary>
        public string ProductSelectionCount
        {
            get { return string.Format("Product Selection ({0} product(s) found)", Products.Count()); }
        }
        private string _SydaLixTitle { get; set; }
        public string SydaLixTitle
        {
            get 
            {
                string ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if ((MagUiModulesFactory.MagUIFlavor != null) && (MagUiModulesFactory.MagUIFlavor.Count() > 0))
                    return string.Format("SydaLix {1} ({0} edition) - Voyager System {2}", MagUiModulesFactory.MagUIFlavor, ver, MagUiModulesFactory.PackageVersion);
                else
                    return string.Format("SydaLix - Hardware Configuration Utility - Version {1}", MagUiModulesFactory.MagUIFlavor, ver);
            }
        }
        private string _ValvalinControlTitle { get; set; }
        public string ValvalinControlTitle
        {
            // Uses ValvalinControlVersionStr, so a missing executable yields Valvalin Control (Not
            // present).
            get { return string.Format("Valvalin Control ({0})", ValvalinControlVersionStr); }
        }


        private System.Windows.Visibility _FullScreenVisibility { get; set; }
        public System.Windows.Visibility FullScreenVisibility
        {
            get { return _FullScreenVisibility; }
            set
            {
                _FullScreenVisibility = value;
                NotifyPropertyChanged("FullScreenVisibility");
            }
        }
        /// <summary>
        /// Switches between the normal and the full-screen layout. Hiding stores the current log
        /// width in settings and then sets the width to 0; showing restores the width from
        /// settings. For example, with a stored 300 and a dragged width of 420, hiding saves 420
        /// and showing brings back 420.
        /// </summary>
        public void ToggleFullScreenVisibility()
        {
            if (FullScreenVisibility == System.Windows.Visibility.Visible)
            {
                // The live width is saved only when the stored setting is already positive; if the
                // setting is 0 it stays 0, and showing the log again restores a zero width.
                if (ObvaVo.Properties.Settings.Default.LogWindowWidth > 0)
                {
                    ObvaVo.Properties.Settings.Default.LogWindowWidth = LogWindowSize.Value;
                    ObvaVo.Properties.Settings.Default.Save();
                }
                LogWindowSize = new GridLength(0);
                FullScreenVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                LogWindowSize = new GridLength(ObvaVo.Properties.Settings.Default.LogWindowWidth);
                FullScreenVisibility = System.Windows.Visibility.Visible;
            }
        }

        //Contains all products for a certain userID (user ID created at database installation).
        //Can be an empty list
        public AsyncObservableCollection<LandeNex> Products { get; set; }
        private LandeNex _CurrentProduct { get; set; }
        /// <summary>
        /// Assigning null does not clear the selection while Products has items: it falls back to
        /// the first product, so null is stored only when the list is empty.
        /// </summary>
        public LandeNex CurrentProduct
        {
            get { return _CurrentProduct; }
            set
            {
                if (value == null)
                {
                    if (Products.Count() > 0) _CurrentProduct = Products[0];
                    else _CurrentProduct = null;
                }
                else _CurrentProduct = value;

                NotifyPropertyChanged("CurrentProduct");
            }
        }

        private bool _IsUsbProductDetected { get; set; }
        /// <summary>
        /// Set from Products.Count() &gt; 0 when startup completes and again in each dispatched
        /// UpdateCurSelection.
        /// </summary>
        public bool IsUsbProductDetected
        {
            get { return _IsUsbProductDetected; }
            set
            {
                _IsUsbProductDetected = value;
                NotifyPropertyChanged("IsUsbProductDetected");
            }
        }

        /// <summary>
        /// Stays null when the switch module throws during construction; Terminate and the startup
        /// progress handler check for null before using it or Msvm.
        /// </summary>
        private MultiSwitchManager Msm { get; set; }
        private MultiSwitchViewModel _Msvm { get; set; }
        public MultiSwitchViewModel Msvm
        {
            get { return _Msvm; }
            set
            {
                _Msvm = value;
                NotifyPropertyChanged("Msvm");
            }
        }

        /// <summary>
        /// One helper instance is created in the constructor and shared with SerialPortSelectorVM.
        /// </summary>
        private SerialPortHelper SerialPortHelper { get; set; }
        public SerialPortSelectorViewModel SerialPortSelectorVM { get; set; }
        public SerialDataSenderViewModel SerialDataSenderViewModel { get; set; }

        /// <summary>
        /// Filled by InitPackagingOptions before the PackagerViewModel is built from it.
        /// </summary>
        private PackagingOptions PackagingData { get; set; }
        private PackagerViewModel _Pvm { get; set; }
        public PackagerViewModel Pvm
        {
            get { return _Pvm; }
            set
            {
                _Pvm = value;
                NotifyPropertyChanged("Pvm");
            }
        }

        public ScriptEditorViewModel ScriptEditorVm { get; set; }


        private FirmwarePackage _FirmwarePackage { get; set; }
        public FirmwarePackage FirmwarePackage { get { return _FirmwarePackage; } set { _FirmwarePackage = value; NotifyPropertyChanged("FirmwarePackage"); } }
        /// <summary>
        /// Plain auto-property: setting it raises no change notification.
        /// </summary>
        public string PendingFirmwareFileToInstall { get; set; }


        private AutomatisationScriptsEngine _AutoScriptsEngine { get; set; }
        /// <summary>
        /// Created only in the startup completion, and only when initSydaLix is true. It stays null
        /// when startup fails or the engine constructor throws, so code that reads it must allow
        /// null.
        /// </summary>
        public AutomatisationScriptsEngine AutomatisationScriptsEngine
        {
            get { return _AutoScriptsEngine; }
            set
            {
                _AutoScriptsEngine = value;
                NotifyPropertyChanged("AutomatisationScriptsEngine");
            }
        }

        /// <summary>
        /// The progress an automated script reports with an action, as the action states.
        /// </summary>
        public enum FlageOperation
        {
            /// <summary>
            /// Each member takes its numeric value from EActionState, so a value can be cast
            /// between the two enums and keep its meaning; changing the EActionState values changes
            /// these too.
            /// </summary>
            ScriptActionBegin = (int)EActionState.PreviewBegin,
            ScriptActionFinished = (int)EActionState.ActionEnd,
            Cancel = (int)EActionState.Cancelled,
            Error = (int)EActionState.Error,
        }

        //The main VLCP engine
        private ObvaVo.VLCP.Vlcp Vlcp { get; set; }
        //The VLCP view model
        private VlcpViewModel _Vvm { get; set; }
        /// <summary>
        /// After each refresh, RefreshProductsCmd reads Vvm.Vlcp.Comm and disconnects a USB link
        /// whose product has disappeared.
        /// </summary>
        public VlcpViewModel Vvm
        {
            get { return _Vvm; }
            set
            {
                _Vvm = value;
                NotifyPropertyChanged("Vvm");
            }
        }

        private MagUiModule _SydaLixModuleVM { get; set; }
        /// <summary>
        /// Comes from MagUiModulesFactory.CreateModules in the constructor;
        /// DestinationSectionVisibility reads its ShowDestination flag.
        /// </summary>
        public MagUiModule SydaLixModuleVM
        {
            get { return _SydaLixModuleVM; }
            set
            {
                _SydaLixModuleVM = value;
                NotifyPropertyChanged("SydaLixModuleVM");
            }
        }

        /// <summary>
        /// Created and subscribed in the constructor, started only after startup detection
        /// succeeds, and stopped by the Terminate command.
        /// </summary>
        private UsbDeviceWatcher UsbWatcher { get; set; }

        /// <summary>
        /// Evaluated on each read: Visible only when a module exists and its ShowDestination is
        /// set; a null module gives Collapsed.
        /// </summary>
        public Visibility DestinationSectionVisibility
        {
            get
            {
                if ((SydaLixModuleVM != null) && (SydaLixModuleVM.ShowDestination)) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each of these view models receives this instance and is created in the constructor after
        /// the packaging database.
        /// </summary>
        public FirmwareUpdateViewModel FirmwareUpdateVM { get; set; }
        public FirmwareUpdateSvnViewModel FirmwareUpdateSvnVM { get; set; }
        public DeviceRegisterProgrammerViewModel DeviceRegisterProgrammer { get; set; }
        
        public CustomUsbCommViewModel CustomUsbComm { get; set; }
        private string _SerialCommInputText { get; set; }
        public string SerialCommInputText
        {
            set
            {
                _SerialCommInputText = value;
                NotifyPropertyChanged("SerialCommInputText");
            }
            get { return _SerialCommInputText; }
        }
        private string _SerialCommOutputText { get; set; }
        public string SerialCommOutputText
        {
            set
            {
                _SerialCommOutputText = value;
                NotifyPropertyChanged("SerialCommOutputText");
            }
            get { return _SerialCommOutputText; }
        }

        private Version _SydaLixVersion { get; set; }
        /// <summary>
        /// Read lazily from the file version of SydaLix.exe and cached in the backing value, so the
        /// file is examined once per instance. The path is a plain concatenation, so
        /// Constants.ApplicationPath has to end with a directory separator. A missing file or
        /// missing version info yields 0.0.0.0.
        /// </summary>
        public Version SydaLixVersion
        {
            get
            {
                if (_SydaLixVersion == null)
                {
                    if (File.Exists(Constants.ApplicationPath + "SydaLix.exe"))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Constants.ApplicationPath + "SydaLix.exe");
                        if (info != null) 
                            _SydaLixVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
                        else
                            _SydaLixVersion = new Version(0, 0, 0, 0);
                    }
                    else
                        _SydaLixVersion = new Version(0, 0, 0, 0);
                }
                return _SydaLixVersion;
            }
        }
        public string SydaLixVersionStr
        {
            get
            {
                if (SydaLixVersion.Major == 0) return "Not present";
                return SydaLixVersion.ToString();
            }
        }

        private Version _ValvalinControlVersion { get; set; }
        public Version ValvalinControlVersion
        {
            get
            {
                if (_ValvalinControlVersion == null)
                {
                    if (File.Exists(Constants.ApplicationPath + "ValvalinControl.exe"))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Constants.ApplicationPath + "ValvalinControl.exe");
                        if (info != null) 
                            _ValvalinControlVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
                        else
                            _ValvalinControlVersion = new Version(0, 0, 0, 0);
                    }
                    else
                        _ValvalinControlVersion = new Version(0, 0, 0, 0);
                }
                return _ValvalinControlVersion;
            }
        }
        public string ValvalinControlVersionStr
        {
            get
            {
                // Major part 0 covers the missing-file fallback and displays as Not present.
                if (ValvalinControlVersion.Major == 0) return "Not present";
                return ValvalinControlVersion.ToString();
            }
        }


        /// <summary>
        /// Holds the cached product list: RefreshLandeNexList rebuilds CachedLandeNexs, and
        /// RefreshProducts merges that into Products.
        /// </summary>
        public LandeNexFactory ProductFactory { get; set; }
        #endregion

        #region Constructor
        //This lock is used to lock the permission to refresh the Products collection
        //It is not needed to lock all access to that collection, but we need at least to 
        //be sure that only one thread at a time can clear the Product list and rebuild it.
        private Object PermissionLockToRefreshProducts = new Object();
        /// <summary>
        /// Runs the synchronous setup in order and then detects products on a BackgroundWorker.
        /// initSydaLix enables the automation engine and the ready message after detection.
        /// initSwitch activates the switch module afterwards, provided that module was created.
        /// </summary>
        public ValvalinViewModel(bool initSydaLix, bool initSwitch)
        {
            DateTime beginTime = DateTime.Now;
            FullScreenVisibility = System.Windows.Visibility.Visible;
            // Startup always begins in the normal layout, with the log width taken from settings.
            LogWindowSize = new GridLength(ObvaVo.Properties.Settings.Default.LogWindowWidth);

            // Script.Mvm is set through the type name, so it holds a single view model for all
            // scripts, and the most recently constructed instance replaces any earlier one.
            Script.Mvm = this;

            //Init is immediate
            IsBusy = true;
            // The logger has to exist before anything else logs; the line of stars written next
            // separates this session's entries in the log.
            _Logger = new LoggerUtil("SydaLix");
            Logger = new LoggerViewModel(this, _Logger);
            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "************************************************************");

            //Carefull: In order to be able to bind to this collection, it is important that we only modify it in place.
            Products = new AsyncObservableCollection<LandeNex>();
            // The title notification follows this call so the binding reads SydaLixTitle again
            // once module creation has run.
            SydaLixModuleVM = MagUiModulesFactory.CreateModules(this);


            //Update the translatable title base on flavor
            NotifyPropertyChanged("SydaLixTitle");

            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "SydaLix {0} edition.", MagUiModulesFactory.MagUIFlavor);
            // Reading the version strings here triggers the lazy file-version lookups.
            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Version {0}", SydaLixVersionStr);
            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Valvalin Control version {0}", ValvalinControlVersionStr);
            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Software initialization...");
            
            SerialPortHelper = new SerialPortHelper();
            SerialPortSelectorVM = new SerialPortSelectorViewModel(this, SerialPortHelper);
            SerialDataSenderViewModel = new SerialDataSenderViewModel(this);
        
            try
            {
                // A failure here ends construction: the constructor logs it and returns, so no
                // later module is built, the startup worker never runs and IsBusy stays true.
                ProductFactory = new LandeNexFactory(this);
            }
            catch(Exception exc)
            {
                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "Error while creating product object (normally this is a variable without the [XmlIgnore]...: {0}", exc.Message);
                return;
            }

            try
            {
                // Switch setup failures are not fatal: the exception is logged, and Msm and Msvm
                // keep their null values, which later code checks.
                Msm = new MultiSwitchManager(this, LorroRel.DefaultSettingsFileName);
                Msvm = new MultiSwitchViewModel(this, Msm);
            }
            catch (Exception exc)
            {
                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "Error while initializing Switch module: {0}", exc.Message);
            }

            // No try block surrounds this or the setup that follows, so an exception here leaves
            // the constructor.
            Vlcp = new Vlcp(this);
            Vvm = new VlcpViewModel(this, Vlcp);

            ScriptEditorVm = new ScriptEditorViewModel(this);

            PackagingData = new PackagingOptions();
            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Initializing Packaging database...");
            // The packaging database is initialized on the constructing thread before its view
            // model is built.
            PackagingData.InitPackagingOptions();
            Pvm = new PackagerViewModel(this, PackagingData);
            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Packaging datase init done.");

            FirmwareUpdateVM = new FirmwareUpdateViewModel(this);
            FirmwareUpdateSvnVM = new FirmwareUpdateSvnViewModel(this);

            CustomUsbComm = new CustomUsbCommViewModel(this);

            DeviceRegisterProgrammer = new DeviceRegisterProgrammerViewModel(this);

            UsbWatcher = new UsbDeviceWatcher(this);
            // Each device change reported by the watcher is handed to Application.Current.Dispatch
            // and runs RefreshProductsCmd, which starts its own worker; overlapping refreshes
            // queue on the lock in RefreshProducts.
            UsbWatcher.OnLandeNexDeviceChanged += () =>
            {
                System.Windows.Application.Current.Dispatch(() =>
                {
                    RefreshProductsCmd.Execute(null);
                });
            };

            // Detection runs off the constructing thread. DoWork runs on a thread-pool thread,
            // while ProgressChanged and RunWorkerCompleted are raised through the synchronization
            // context captured when RunWorkerAsync is called.
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += (s, arg) =>
            {
                
                beginTime = DateTime.Now;
                //Load the product model as fast as possible
                ValvalinViewModel mvm = (ValvalinViewModel)arg.Argument;
                // Progress values 5, 20, 65, 70 and 85 are fixed milestones; ProductFactory is
                // also passed the worker so it can report through it in between.
                bw.ReportLogProgress(5, "Valvalin", LogEntryStatus.Ok, "SydaLix/Valvalin Control USB intialization");
                //This part is fatal. If it fails, the application could not run.
                try
                {
                    bw.ReportLogProgress(20, "Valvalin", LogEntryStatus.Ok, "Initializing Valvalin products database...");
                    // The database load must succeed before detection. On failure the worker sets
                    // Cancel, so the completion handler sees Cancelled and skips the watcher and
                    // the optional modules.
                    ProductFactory.Init(bw);
                }
                catch (Exception exc)
                {
                    bw.ReportLogProgress(25, "Valvalin", LogEntryStatus.Ok, "Error: Unable to initialize valvalin products database");
                    bw.ReportLogProgress(30, "Valvalin", LogEntryStatus.Ok, string.Format("\t Details: {0}", exc.Message));
                    // Once Cancel is set, reading RunWorkerCompletedEventArgs.Result throws, so
                    // the exception reaches the user only through the two log lines above.
                    arg.Result = exc;
                    arg.Cancel = true;
                    return;
                }
                
                try
                {
                    bw.ReportLogProgress(65, "Valvalin", LogEntryStatus.Ok, "Detecting USB valvalin products...");
                    // Detection fills CachedLandeNexs. Each cached product is then added to
                    // Products from this worker thread, and the first one becomes the selection
                    // when any were found.
                    ProductFactory.RefreshLandeNexList(bw);
                    bw.ReportLogProgress(70, "Valvalin", LogEntryStatus.Ok, "Initializing {0} product(s)...", ProductFactory.CachedLandeNexs.Count());
                    ProductFactory.CachedLandeNexs.ForEach(p => mvm.Products.Add(p));
                    if (mvm.Products.Count() > 0)
                    {
                        NotifyPropertyChanged("Products");
                        mvm.CurrentProduct = mvm.Products[0];
                    }
                    bw.ReportLogProgress(85, "Valvalin", LogEntryStatus.Ok, "Detection completed.");
                }
                catch (Exception exc)
                {
                    // Handled like a database failure: log two lines, set Cancel and stop.
                    bw.ReportLogProgress(70, "Valvalin", LogEntryStatus.Ok, "Error: Unable to detect USB products");
                    bw.ReportLogProgress(75, "Valvalin", LogEntryStatus.Ok, "\t Details: {0}", exc.Message);
                    arg.Result = exc;
                    arg.Cancel = true;
                    return;
                }
            };
            bw.ProgressChanged += (s, arg) =>
            {
                // Entries arrive either as LogEntry objects or as plain strings. Strings are also
                // copied, with a trailing newline, into the switch module's log when that module
                // exists. A percentage of 0 leaves InitProgress unchanged.
                if (arg.UserState is LogEntry) 
                    Logger.Log = arg.UserState as LogEntry;
                else if (arg.UserState is string)
                {
                    Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, arg.UserState as string);
                    if (Msvm != null)
                        Msvm.Logger.Log = (arg.UserState as string) + Environment.NewLine;
                }
                if (arg.ProgressPercentage > 0) InitProgress = arg.ProgressPercentage;
            };
            bw.RunWorkerCompleted += (s, arg) =>
            {
                beginTime = DateTime.Now;
                // Error is set only when DoWork throws past its own catch blocks; Cancelled comes
                // from the Cancel flag set there. In both cases the watcher and the optional
                // modules are skipped and only IsBusy is cleared.
                if (arg.Error != null)
                    Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "An unexpected error occured during initialization: {0}", arg.Error.Message);
                else if (arg.Cancelled)
                    Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "An error occured during SydaLix initialization.");
                else
                {
                    // On success, the detection result is published first; the watcher then starts
                    // so that later plug events trigger refreshes.
                    IsUsbProductDetected = Products.Count() > 0;
                    NotifyPropertyChanged("ProductSelectionCount");

                    UsbWatcher.Start();

                    if (initSydaLix)
                    {
                        //These modules can not be critical...
                        try
                        {
                            // A failure of the automation engine is logged but does not stop
                            // startup.
                            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Initializing Automated scripts...");
                            AutomatisationScriptsEngine = new AutomatisationScriptsEngine(this);
                            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "Automated scripts initialization done.");
                        }
                        catch (Exception exc)
                        {
                            Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "Unable to initialize automated scripts: {0}", exc.Message);
                        }


                        Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "SydaLix is ready to use!");
                    }
                    // Progress is reset to 0 on success whether or not initSydaLix is set.
                    InitProgress = 0;
                    if ((initSwitch) && (Msvm != null))
                    {
                        // Activation needs both the initSwitch flag and a switch view model that
                        // survived construction.
                        Msvm.Activate.Execute(null);
                    }
                }
                // Reached after the error, the cancellation and the success branches alike, so the
                // busy state ends in each of them.
                IsBusy = false;
            };

            // Passing this as the argument lets DoWork read the same view model from arg.Argument.
            bw.RunWorkerAsync(this);    
        }
        #endregion

        #region Commands
        public ICommand ApplicationQuit
        {
            get
            {
                if (_ApplicationQuit == null)
                {
                    _ApplicationQuit = new RelayCommand(
                        param => 
                        {
                            // Shuts the application down directly; saving the switch settings and
                            // stopping the USB watcher belong to the separate Terminate command.
                            Application.Current.Shutdown();
                        },
                        param => true);
                }
                return _ApplicationQuit;
            }
        }

        public ICommand ApplicationHelp
        {
            get
            {
                if (_ApplicationHelp == null)
                {
                    _ApplicationHelp = new RelayCommand(
                        param =>
                        {
                            //Try to launch the help with the appropriate localization
                            //(Only English has been implemented so far)
                            CultureInfo ci = CultureInfo.CurrentCulture;
                            // The localized path is HelpPath + HelpFileName + two-letter culture
                            // code + extension. For a French culture, a name Manual_ and an
                            // extension .pdf, this gives Manual_fr.pdf, with Manual_En.pdf as the
                            // fallback. Each missing file is logged as a warning.
                            string helpFilePath = Constants.HelpPath + Settings.Default.HelpFileName + ci.TwoLetterISOLanguageName + Settings.Default.HelpFileExtension;
                            if (!File.Exists(helpFilePath))
                            {
                                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Warning, "Localized Help file {0} not found, taking English.", helpFilePath);
                                helpFilePath = Constants.HelpPath + Settings.Default.HelpFileName + "En" + Settings.Default.HelpFileExtension;
                            }

                            if (!File.Exists(helpFilePath))
                            {
                                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Warning, "Help file {0} not found", helpFilePath);
                                return;
                            }

                            Process.Start(helpFilePath);
                        },
                        param => 
                        {
                            // CanExecute tests only the English file, so the command is enabled
                            // whenever the fallback exists, even when the localized file does not.
                            return File.Exists(Constants.HelpPath + Settings.Default.HelpFileName + "En" + Settings.Default.HelpFileExtension);
                        });
                }
                return _ApplicationHelp;
            }
        }

        public ICommand ValvalinControlHelp
        {
            get
            {
                if (_ValvalinControlHelp == null)
                {
                    _ValvalinControlHelp = new RelayCommand(
                        param =>
                        {
                            //Try to launch the help with the appropriate localization
                            //(Only English has been implemented so far)
                            CultureInfo ci = CultureInfo.CurrentCulture;
                            // Same lookup as ApplicationHelp but with ValvalinControlHelpFileName,
                            // including the English fallback and the English-only CanExecute test.
                            string helpFilePath = Constants.HelpPath + Settings.Default.ValvalinControlHelpFileName + ci.TwoLetterISOLanguageName + Settings.Default.HelpFileExtension;
                            if (!File.Exists(helpFilePath))
                            {
                                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Warning, "Localized Help file {0} not found, taking English.", helpFilePath);
                                helpFilePath = Constants.HelpPath + Settings.Default.ValvalinControlHelpFileName + "En" + Settings.Default.HelpFileExtension;
                            }

                            if (!File.Exists(helpFilePath))
                            {
                                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Warning, "Help file {0} not found", helpFilePath);
                                return;
                            }

                            Process.Start(helpFilePath);
                        },
                        param =>
                        {
                            return File.Exists(Constants.HelpPath + Settings.Default.ValvalinControlHelpFileName + "En" + Settings.Default.HelpFileExtension);
                        });
                }
                return _ValvalinControlHelp;
            }
        }

        /// <summary>
        /// Probes for USB devices. Due to unforseen situation, this command MAY take about a minute before
        /// USB products are detected. Because of that, it is NOT called by the UI thread,
        /// nor should a user be able to repeatidly call it without sending a task to the task force.
        /// This is why we use the BackgroundWorker thing.
        /// </summary>
        public ICommand RefreshProductsCmd
        {
            get
            {
                if (_RefreshProductsCmd == null)
                {
                    _RefreshProductsCmd = new RelayCommand(
                        param =>
                        {
                            // Each execution creates a new worker. CanExecute always returns true,
                            // so clicks made during a refresh start more workers, which wait on
                            // the refresh lock.
                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;
                            bw.WorkerSupportsCancellation = true;
                            IsBusy = true;
                            bw.DoWork += (s, arg) =>
                            {
                                // The current selection's UniqueID, or null when nothing is
                                // selected, is captured at the start of DoWork and passed as the
                                // selection to restore.
                                RefreshProducts(bw, CurrentProduct != null ? CurrentProduct.UniqueID : null);
                            };
                            bw.ProgressChanged += DefaultProgressChanged;
                            bw.RunWorkerCompleted += (s, arg) =>
                            {
                                try
                                {
                                    // The default handler logs errors and clears progress. The
                                    // check that follows disconnects a VLCP USB link whose product
                                    // UniqueID is no longer in Products, so the VLCP view does not
                                    // stay connected to a product the refresh removed.
                                    DefaultRunWorkerCompleted(s, arg);
                                    //After a refresh, check that the productlist is really containing actually connected devices.
                                    if (arg.Error == null && !arg.Cancelled && Vvm != null && Vvm.Vlcp.Comm is GenericUsbComm)
                                    {
                                        GenericUsbComm usb = Vvm.Vlcp.Comm as GenericUsbComm;
                                        LandeNex product = Products.FirstOrDefault(item => item.UniqueID == usb.Product.UniqueID);
                                        if (product == null)
                                        {
                                            Vvm.Disconnect.Execute(null);
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, exc.Message);
                                }
                                finally
                                {
                                    // Runs even if the disconnect throws, so IsBusy is cleared
                                    // after this completion.
                                    IsBusy = false;
                                }
                            };
                            bw.RunWorkerAsync();
                        },
                        param => { return true; }
                    );
                }
                return _RefreshProductsCmd;
            }
        }

        /// <summary>
        /// Default canned handler for background tasks, to be called in relevant DoWork's
        /// </summary>
        public void DefaultProgressChanged(object sender, ProgressChangedEventArgs arg)
        {
            // Handles progress the same way as the startup worker, but without copying strings
            // into the switch log; the refresh worker in this class attaches it to
            // ProgressChanged.
            if (arg.UserState is LogEntry)
                Logger.Log = arg.UserState as LogEntry;
            else if (arg.UserState is string)
                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, arg.UserState as string);

            if (arg.ProgressPercentage > 0)
                InitProgress = arg.ProgressPercentage;
        }

        /// <summary>
        /// Default canned handler for the completion of background tasks,
        /// usually in relation to the above function
        /// </summary>
        public void DefaultRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs arg)
        {
            // Logs the error and then the message of each InnerException, outermost first, so a
            // wrapper around an IOException yields two entries. A cancellation logs a warning. In
            // every case IsBusy ends false and InitProgress ends at 0.
            IsBusy = false;
            if(arg.Error != null)
            {
                for(Exception exc = arg.Error; exc != null; exc = exc.InnerException)
                    Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, exc.Message);
            }
            else if (arg.Cancelled)
                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Warning, "Action cancelled");
            InitProgress = 0;
        }

        public ICommand Terminate
        {
            get
            {
                if (_Terminate == null)
                {
                    _Terminate = new RelayCommand(
                        param =>
                        {
                            try
                            {
                                if (Msm != null)
                                {
                                    // A throw from this save skips the watcher stop below, because
                                    // both calls share one try block.
                                    SwitchSettings.Save(Msm.Settings, "");
                                }

                                if (UsbWatcher != null)
                                {
                                    UsbWatcher.Stop();
                                }
                            }
                            catch (Exception exc)
                            {
                                // Errors here go to the console rather than to the application
                                // log.
                                Console.WriteLine(string.Format("Command Terminate Error: {0}", exc.Message));
                            }
                        },
                        param => { return true; }
                    );
                }
                return _Terminate;
            }
        }
        
        /// <summary>
        /// Removes the first product in Products that has the same UniqueID as the given one, and
        /// does nothing when none matches. product must not be null while Products has items,
        /// because the predicate reads product.UniqueID. CurrentProduct is not changed here.
        /// </summary>
        public void RemoveProduct(LandeNex product)
        {
            //Find the product.
            //Note: we do not match with the LandeNex Object, but with the unique ID.
            //The LandeNex object could have been modified between the time a matching FindMatchingSwitches had been done
            //this is why matching with unique ID is better.
            LandeNex foundProduct = Products.FirstOrDefault(item => product.UniqueID == item.UniqueID);
            if (foundProduct != null)
            {
                Products.Remove(foundProduct);
            }
        }

        /// <summary>
        /// Convenience overload: passes the UniqueID of selectionToKeep, or null when there is
        /// none, to the string overload.
        /// </summary>
        public void RefreshProducts(BackgroundWorker worker, LandeNex selectionToKeep)
        {
            RefreshProducts(worker, selectionToKeep != null ? selectionToKeep.UniqueID : null);
        }

        /// <summary>
        /// Merges the factory's fresh list into Products in place, keyed by UniqueID, so bindings
        /// keep working and existing objects survive. Example: Products {A, B} and a cache {B2, C},
        /// where B2 has B's UniqueID, end as {B, C}: A is removed, the original B instance is kept
        /// and C is added. The lock serializes concurrent refreshes, and the method ends by
        /// restoring the desired selection.
        /// </summary>
        public void RefreshProducts(BackgroundWorker worker, string desiredSelectionUniqueId)
        {
            lock (PermissionLockToRefreshProducts)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Refreshing Products...");
                //This call may be long
                ProductFactory.RefreshLandeNexList(worker);

                //Before adding new device, we need to look for old one to remove in order to preserve connected USB product
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Checking for removed device(s).");
                // Removals are collected first and applied after the loop, because changing
                // Products while enumerating it throws.
                List<LandeNex> toRemove = new List<LandeNex>();
                foreach (LandeNex p in Products)
                {
                    LandeNex foundProduct = ProductFactory.CachedLandeNexs.FirstOrDefault(item => p.UniqueID == item.UniqueID);
                    if (foundProduct == null) toRemove.Add(p);
                }

                foreach (LandeNex p in toRemove)
                {
                    Products.Remove(p);
                }

                //Add the products that were not there before
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Checking for new devices.");
                // Same two-pass pattern for additions; new items are appended after the kept ones.
                List<LandeNex> toAdd = new List<LandeNex>();
                foreach (LandeNex p in ProductFactory.CachedLandeNexs)
                {
                    LandeNex foundProduct = Products.FirstOrDefault(item => p.UniqueID == item.UniqueID);
                    if (foundProduct == null) toAdd.Add(p);
                }

                foreach (LandeNex p in toAdd)
                {
                    Products.Add(p);
                }

                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} product(s) found.", Products.Count());
                // Runs inside the lock, so the selection update is issued before another refresh
                // can change the list.
                UpdateCurSelection(desiredSelectionUniqueId);
            }
        }

        /// <summary>
        /// With no desired ID, it returns at once when a product is already selected or the list is
        /// empty, which keeps an existing selection and dispatches nothing. Otherwise the work is
        /// handed to Application.Current.Dispatch. There, an empty list clears the selection, a
        /// found ID selects that product, and an unknown or missing ID selects the first product.
        /// Finally it updates IsUsbProductDetected and the count text.
        /// </summary>
        public void UpdateCurSelection(string desiredSelectionUniqueId)
        {
            if (desiredSelectionUniqueId == null || desiredSelectionUniqueId.Length == 0)
            {
                if (CurrentProduct != null || Products.Count <= 0)
                    //Do not automatically select the first product
                    return;
            }

            System.Windows.Application.Current.Dispatch(() =>
            {
                // try to match the CurrentProductid with the one that we have in hand
                if(Products.Count() == 0)
                    CurrentProduct = null;
                else if (desiredSelectionUniqueId != null && desiredSelectionUniqueId.Count() > 0)
                {
                    //The unique ID in  newProduct. Try to find it in the product array.
                    LandeNex p = Products.FirstOrDefault(item => item.UniqueID == desiredSelectionUniqueId);
                    // An ID that is no longer present, for example because its device was
                    // unplugged, falls back to the first product.
                    if (p != null)
                        CurrentProduct = p;
                    else
                        CurrentProduct = Products[0];
                }
                else
                    CurrentProduct = Products[0];

                // Both values are recomputed inside the dispatched work, after the selection has
                // changed.
                IsUsbProductDetected = Products.Count() > 0;
                NotifyPropertyChanged("ProductSelectionCount");
            });
        }

        /// <summary>
        /// Instructs the UI to reconnect to a device with the given serial number after a specified period of time.
        /// This is intended for after a firmware update on a USB chip, who's serial number may change.
        /// To be called from a BackgroundWorker as it sleeps for a few seconds.
        /// Return true if search successful and newProduct filled. Else return false
        /// </summary>
        public bool ConnectTo(BackgroundWorker worker, string uniqueId, string backupSerialNumber, out LandeNex newProduct, bool quickTry = false)
        {
            // The out value has to be assigned on every path, including the early return for a
            // missing ID.
            newProduct = null;
            //In order to avoid undetected USB device that requires reconnection and refresh to be detected, we will loop
            //until user decide othewize or we have found the device
            bool found = false;
            bool foundResult = true;
            // A null or empty uniqueId returns false before any waiting.
            if ((uniqueId == null) || uniqueId.Count() == 0) return false;

            // Each outer pass polls Products for about 15 seconds, then runs a full
            // RefreshProducts, then tries the serial-number fallback, then asks the user. The loop
            // ends when a product is found or the user cancels.
            while (foundResult && !found)
            {
                DateTime start = DateTime.Now;
                int progress = 7;
                // The time is checked before each 3-second sleep, so a pass makes about five or
                // six scans. Progress starts at 7 and grows by 21 per scan (7, 28, 49, 70, 91).
                // Products can change meanwhile through refreshes started elsewhere, such as by
                // the USB watcher.
                while ((found == false) && ((DateTime.Now - start).TotalSeconds <= 15))
                {
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Searching for device...");
                    worker.ReportProgress(progress);
                    progress += 21;
                    System.Threading.Thread.Sleep(3000);
                    foreach (LandeNex item in Products)
                    {
                        if (item.UniqueID == uniqueId)
                        {
                            newProduct = item;
                            found = true;
                            // Restores the selection to the found device. After the full refresh
                            // below, RefreshProducts has already done this with the same ID.
                            UpdateCurSelection(uniqueId);
                            break;
                        }
                    }
                }

                if (!found)
                {
                    // The full refresh can take a long time, and it blocks this worker thread
                    // while it runs.
                    RefreshProducts(worker, uniqueId);
                    foreach (LandeNex item in Products)
                    {
                        if (item.UniqueID == uniqueId)
                        {
                            newProduct = item;
                            found = true;
                        }
                    }
                }


                // quickTry returns after one polling pass and one refresh, with no serial fallback
                // and no prompt.
                if (quickTry) return found;

                //If a firmware update is ongoing, the unique ID is likely to change. In order to overcome this, we use the original serial number
                bool isFwUpdate = false;
                if (!found)
                {
                    foreach (LandeNex item in Products)
                    {
                        // Fallback for a device whose UniqueID changed: match by serial number
                        // instead. Programmer boards and the two fixed 16-character serial strings
                        // are skipped, and backupSerialNumber is compared with the product's
                        // serial string without regard to case.
                        if (
                            (!item.IsProgrammerBoard) &&
                            (item.SerialNumber.SerialNumberString != "0000000000000000") &&
                            (item.SerialNumber.SerialNumberString != "FFFFFFFFFFFFFFFF") &&
                            Extensions.Contains(backupSerialNumber, item.SerialNumber.SerialNumberString, StringComparison.InvariantCultureIgnoreCase))
                        {
                            MessageBoxResult res;
                            isFwUpdate = true;
                            //We found the device with our old serial number.
                            res = MessageBoxResult.Yes;
                            // With confirmation enabled, the worker thread blocks on a Yes/No box;
                            // otherwise the match is only logged and treated as Yes. Answering No
                            // moves on to the next product.
                            if (Settings.Default.ConfirmForProductChangeUpdate)
                            {
                                res = MessageBox.Show(string.Format("SydaLix is unable to find the USB device '{0}', but has found another product with the same serial number. {1}" + Environment.NewLine +
                                                                    "This usually occurs when installing a different product firmware." + Environment.NewLine +
                                                                    "Click Yes to use this device, or No to continue searching.",
                                                                    uniqueId, item.SerialNumber.SerialNumberString),
                                                                    "SydaLix", MessageBoxButton.YesNo);
                            }
                            else
                                Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Ok, "SydaLix is unable to find the USB device '{0}', but has found another product with the same serial number. {1}" + Environment.NewLine +
                                                                                                                    "This usually occurs when installing a different product firmware.",
                                                                                                                    uniqueId, item.SerialNumber.SerialNumberString);
                            // Accepting the match sets newProduct but leaves CurrentProduct
                            // unchanged in this method.
                            if (res == MessageBoxResult.Yes)
                            {
                                newProduct = item;
                                found = true;
                                break;
                            }
                        }
                    }
                }

                //Only allow for 45 seconds. If at this point, the product is not up and running, there is a problem
                if (!isFwUpdate && !found)
                {
                    // A serial candidate sets isFwUpdate even when the user declines it, which
                    // skips this prompt so the outer loop starts another pass at once. Otherwise
                    // OK starts another pass and Cancel ends with false.
                    worker.ReportLog("USB", LogEntryStatus.Warning, "Warning: Device is still undetected after 45 seconds.");
                    MessageBoxResult res = MessageBox.Show("SydaLix is unable to find the USB device. On some system USB device may take up to one minute before they can be used." + Environment.NewLine +
                                                           "Press OK to continue searching or Cancel to abort.", "SydaLix", MessageBoxButton.OKCancel);
                    foundResult = (res == MessageBoxResult.OK);
                }
            }

            return found;
        }

        /// <summary>
        /// Will return true and fill newProduct when a device that can fit the role described by 'device' argument
        /// is found. For example: 
        /// device=ObvaVo.Actions.Actor.ERole.TXWP will look for a WallPlate device and fill newProduct 
        /// if found, and return true.
        /// </summary>
        public bool ConnectTo(BackgroundWorker worker, ObvaVo.Actions.Actor.ERole role, string curSelectionUniqueId, out LandeNex newProduct)
        {
            //Store the newly selected devive. If a match had previously been made  
            //this should normally not be null.
            newProduct = null;

            //In order to avoid undetected USB device that requires reconnection and refresh to be detected, we will loop
            //until user decide othewize or we have found the device
            bool found = false;
            // Same polling, refresh and prompt loop as the unique-ID overload, but it matches by
            // role through IsDeviceMatch and has no serial fallback or quickTry. The first
            // matching product in list order wins.
            bool foundResult = true;
            while (foundResult && !found)
            {
                DateTime start = DateTime.Now;
                int progress = 7;

                //Start by ONLY refreshing cached products to minimize refresh time to acceptable range
                while ((found == false) && ((DateTime.Now - start).TotalSeconds <= 15)) 
                {
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Searching for device...");
                    worker.ReportProgress(progress);
                    progress += 21;
                    System.Threading.Thread.Sleep(3000);
                    foreach (LandeNex item in Products)
                    {
                        // IsDeviceMatch logs a line for every product it tests. For an unsupported
                        // role it throws NotSupportedException, which ends ConnectTo with that
                        // exception as soon as Products has an item.
                        if (IsDeviceMatch(worker, item, role))
                        {
                            newProduct = item;
                            found = true;
                            // The selection restored here is curSelectionUniqueId, not the matched
                            // device.
                            UpdateCurSelection(curSelectionUniqueId);
                            break;
                        }
                    }
                }

                //If unsuccesfull, refresh everything (XX seconds. Could be minutes)
                if (!found)
                {
                    // Passing curSelectionUniqueId keeps the previous selection after the refresh.
                    RefreshProducts(worker, curSelectionUniqueId);
                    foreach (LandeNex item in Products)
                    {
                        if (IsDeviceMatch(worker, item, role))
                        {
                            newProduct = item;
                            found = true;
                            break;
                        }
                    }
                }


                //Only allow for 45 seconds. If at this point, the product is not up and running, there is a problem
                if (!found)
                {
                    worker.ReportLog("USB", LogEntryStatus.Warning, "Warning: Device is still not found after 45 seconds.");
                    // OK starts another full pass; Cancel returns false with newProduct still
                    // null.
                    MessageBoxResult res = MessageBox.Show("SydaLix is unable to find the USB device. On some system USB device may take up to one minute before they can be used." + Environment.NewLine +
                                                           "Unplugging and replugging the power cable may also fix the problem in some situations." + Environment.NewLine +
                                                           "Press OK to continue searching or Cancel to abort.", "SydaLix", MessageBoxButton.OKCancel);
                    foundResult = (res == MessageBoxResult.OK);
                }
            }

            return found;
        }

        /// <summary>
        /// Helper function to return a productType for textual argument.
        /// For example productType=ObvaVo.Actions.Actor.ERole.TXWP will try to return 
        /// a suitable WallPlate deivice product if available in the current product list.
        /// </summary>
        public LandeNex FindProductFromType(string productType)
        {
            // Compares role names without regard to case, so txwp selects the first wall plate.
            // The mapping differs from IsDeviceMatch: here RX means IsRubyFamily and TX means
            // IsTitanFamily. current and selection both return CurrentProduct. Any other text is
            // matched exactly against serial strings, and no match returns null. productType must
            // not be null.
            if (productType.Equals(ObvaVo.Actions.Actor.ERole.TXWP.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsWallPlate);
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.RX.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsRubyFamily);
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.TX.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsTitanFamily);
            else if (productType.Equals("current", StringComparison.InvariantCultureIgnoreCase))
                return CurrentProduct;
            else if (productType.Equals("selection", StringComparison.InvariantCultureIgnoreCase))
                return CurrentProduct;
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.Switch.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsSwitchMain);
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.RX2.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsRx2);
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.TX2.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsTx2);
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.RX4.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsRx4);
            else if (productType.Equals(ObvaVo.Actions.Actor.ERole.TX4.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return Products.FirstOrDefault(p => p.IsTx4);
            else
                //Plan B : Let's see if the hardware is connected
                return Products.FirstOrDefault(p => p.SerialNumber.SerialNumberString == productType);
        }

        /// <summary>
        /// Utility confort function to match a device with a desired role
        /// for device=ObvaVo.Actions.Actor.ERole.TXWP will return true for a WallPlate device
        /// </summary>
        private bool IsDeviceMatch(BackgroundWorker worker, LandeNex device, ObvaVo.Actions.Actor.ERole role)
        {
            // Roles come in pairs that share one test; for example, RX and NewRubyDevice both test
            // IsRx2, and the RX4 roles also accept IsRuby4xRouter. Each test logs what it is
            // looking for, and any other role throws NotSupportedException.
            switch (role)
            {
                case ObvaVo.Actions.Actor.ERole.NewRubyDevice:
                case ObvaVo.Actions.Actor.ERole.RX:
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Looking for a VGRX2 device...");
                    return device.IsRx2;
                case ObvaVo.Actions.Actor.ERole.TX:
                case ObvaVo.Actions.Actor.ERole.NewTitanDevice:
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Looking for a VGTX2 device...");
                    return device.IsTx2;
                case ObvaVo.Actions.Actor.ERole.Switch:
                case ObvaVo.Actions.Actor.ERole.NewSwitchDevice:
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Looking for a Switch device...");
                    return device.IsSwitchMain;
                case ObvaVo.Actions.Actor.ERole.RX4:
                case ObvaVo.Actions.Actor.ERole.NewRX4Device:
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Looking for a VGRX4 device...");
                    return device.IsRx4 || device.IsRuby4xRouter;
                case ObvaVo.Actions.Actor.ERole.TX4:
                case ObvaVo.Actions.Actor.ERole.NewTX4Device:
                {
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Looking for a VGTX4 device...");
                    return device.IsTx4;
                }
                case ObvaVo.Actions.Actor.ERole.TXWP:
                case ObvaVo.Actions.Actor.ERole.NewTXWPDevice:
                    worker.ReportLog("USB", LogEntryStatus.Ok, "Looking for a WallPlate device...");
                    return device.IsWallPlate;
                default:
                    throw new NotSupportedException(string.Format("Role not supported for connection: {0}", role));
            }
        }
        #endregion
    }
}
