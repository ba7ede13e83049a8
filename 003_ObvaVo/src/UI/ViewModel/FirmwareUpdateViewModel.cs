/*
 * Lets the user choose a firmware file, checks whether it fits the currently selected product and
 * destination, and starts the update. The path setter on SelectedFirmware records the file in an
 * in-memory list and in the persisted settings, then calls UpdateVersions. UpdateVersions reads
 * the file, fills in the version, product and colour properties, and sets the two validity flags
 * the view binds to. The Update, UpdateToFiber and UpdateFromWeb commands then pass the selected
 * path to BaseUpdateAsync. UpdateVersions also reruns when the current product or its destination
 * changes. It does nothing while IsBusy is set.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using ObvaVo.Properties;
using ObvaVo.SydaLix.ViewModel;
using System.Windows.Threading;
using System.IO;
using Ionic.Zip;

namespace ObvaVo.UI.ViewModel
{
    /// <summary>
    /// View model for the firmware update tab. It adds file selection, validation and download
    /// commands on top of the base class, which supplies Mvm, IsBusy, ProgressValue,
    /// FirmwareUpdateLog, Updater and BaseUpdateAsync.
    /// </summary>
    public class FirmwareUpdateViewModel : FirmwareUpdateViewModelBase
    {
        #region Commands

        /// <summary>
        /// Each command field starts null and is created on the first read of its property, so
        /// every later read returns the same RelayCommand instance.
        /// </summary>
        RelayCommand _Browse;
        RelayCommand _Update;
        RelayCommand _UpdateToFiber;
        RelayCommand _UpdateFromWeb;
        RelayCommand _Cancel;

        #endregion // Commands

        #region Properties

        /// <summary>
        /// True only when a non-empty path ends in ".mfp", in any letter case; for example
        /// "C:\fw\Pack.MFP" gives true and a null path gives false. The setter of SelectedFirmware
        /// raises a change notice for this property, because it has no field of its own.
        /// </summary>
        public bool IsMfp { get
            {
                if ((this.SelectedFirmware == null) || (this.SelectedFirmware.Count() == 0))
                    return false;

                return this.SelectedFirmware.EndsWith(".mfp", StringComparison.InvariantCultureIgnoreCase);
            } }

        bool _IsFirmwareValid;
        /// <summary>
        /// Whether the selected file may be installed on the local destination; UpdateVersions and
        /// its helper are the only writers, and the view can bind to the change notice.
        /// </summary>
        public bool IsFirmwareValid
        {
            get
            {
                return _IsFirmwareValid;
            }

            set
            {
                _IsFirmwareValid = value;
                NotifyPropertyChanged("IsFirmwareValid");
            }
        }

        bool _IsFirmwareValidForRemote;
        /// <summary>
        /// Whether the selected file may be sent to remote destinations. UpdateVersions sets it
        /// apart from the local flag, so a file can be valid locally but not remotely (for example
        /// a .mcf file or a scaler file), or the other way round.
        /// </summary>
        public bool IsFirmwareValidForRemote
        {
            get
            {
                return _IsFirmwareValidForRemote;
            }

            set
            {
                _IsFirmwareValidForRemote = value;
                NotifyPropertyChanged("IsFirmwareValidForRemote");
            }
        }

        string _NewFirmwareVersion;
        public string NewFirmwareVersion
        {
            get
            {
                return _NewFirmwareVersion;
            }

            set
            {
                _NewFirmwareVersion = value;
                NotifyPropertyChanged("NewFirmwareVersion");
            }
        }

        SolidColorBrush _NewFirmwareVersionBackground;
        /// <summary>
        /// Set to LightGreen or Red by UpdateVersions to mark whether the version read from the
        /// file is acceptable; the EEPROM and product brushes below follow the same rule.
        /// </summary>
        public SolidColorBrush NewFirmwareVersionBackground
        {
            get
            {
                return _NewFirmwareVersionBackground;
            }

            set
            {
                _NewFirmwareVersionBackground = value;
                NotifyPropertyChanged("NewFirmwareVersionBackground");
            }
        }

        string _NewEepromVersion;
        public string NewEepromVersion
        {
            get
            {
                return _NewEepromVersion;
            }

            set
            {
                _NewEepromVersion = value;
                NotifyPropertyChanged("NewEepromVersion");
            }
        }

        SolidColorBrush _NewEepromVersionBackground;
        public SolidColorBrush NewEepromVersionBackground
        {
            get
            {
                return _NewEepromVersionBackground;
            }

            set
            {
                _NewEepromVersionBackground = value;
                NotifyPropertyChanged("NewEepromVersionBackground");
            }
        }

        string _NewFirmwareProduct;
        public string NewFirmwareProduct
        {
            get
            {
                return _NewFirmwareProduct;
            }

            set
            {
                _NewFirmwareProduct = value;
                NotifyPropertyChanged("NewFirmwareProduct");
            }
        }

        SolidColorBrush _NewFirmwareProductBackground;
        public SolidColorBrush NewFirmwareProductBackground
        {
            get
            {
                return _NewFirmwareProductBackground;
            }

            set
            {
                _NewFirmwareProductBackground = value;
                NotifyPropertyChanged("NewFirmwareProductBackground");
            }
        }

        Visibility _IoCardSelectorVisibility;
        public Visibility IoCardSelectorVisibility
        {
            get
            {
                return _IoCardSelectorVisibility;
            }

            set
            {
                _IoCardSelectorVisibility = value;
                NotifyPropertyChanged("IoCardSelectorVisibility");
            }
        }

        /// <summary>
        /// Backing list for IoCards, created the first time it is read.
        /// </summary>
        AsyncObservableCollection<MyKeyValuePair<int, string>> _IoCards = null;
        public AsyncObservableCollection<MyKeyValuePair<int, string>> IoCards
        {
            get
            {
                // Each read clears the same collection and refills it, so the list always holds
                // exactly 21 entries and its instance never changes once created.
                if (_IoCards == null)
                    _IoCards = new AsyncObservableCollection<MyKeyValuePair<int, string>>();

                _IoCards.Clear();
                // Key 0 stands for all cards; keys 1 to 20 each cover eight ports, so card n
                // covers ports 8n-7 to 8n, for example card 3 covers ports 17 to 24.
                _IoCards.Add(new MyKeyValuePair<int, string>(0, "All I/O Cards"));
                _IoCards.Add(new MyKeyValuePair<int, string>(1, "I/O Card #1 (Ports 1-8)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(2, "I/O Card #2 (Ports 9-16)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(3, "I/O Card #3 (Ports 17-24)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(4, "I/O Card #4 (Ports 25-32)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(5, "I/O Card #5 (Ports 33-40)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(6, "I/O Card #6 (Ports 41-48)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(7, "I/O Card #7 (Ports 49-56)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(8, "I/O Card #8 (Ports 57-64)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(9, "I/O Card #9 (Ports 65-72)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(10, "I/O Card #10 (Ports 73-80)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(11, "I/O Card #11 (Ports 81-88)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(12, "I/O Card #12 (Ports 89-96)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(13, "I/O Card #13 (Ports 97-104)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(14, "I/O Card #14 (Ports 105-112)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(15, "I/O Card #15 (Ports 113-120)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(16, "I/O Card #16 (Ports 121-128)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(17, "I/O Card #17 (Ports 129-136)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(18, "I/O Card #18 (Ports 137-144)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(19, "I/O Card #19 (Ports 145-152)"));
                _IoCards.Add(new MyKeyValuePair<int, string>(20, "I/O Card #20 (Ports 153-160)"));
                return _IoCards;
            }
        }

        /// <summary>
        /// Paths shown as recently used files. The constructor must create this list before
        /// anything assigns SelectedFirmware, because the setter calls Contains on it.
        /// </summary>
        public AsyncObservableCollection<String> FirmwaresMRU { get; set; }

        String _SelectedFirmware;
        public String SelectedFirmware
        {
            get
            {
                return _SelectedFirmware;
            }

            set
            {
                // Assigning the same string again does nothing, so neither the recent-file lists
                // nor the validation run twice for one path.
                if (_SelectedFirmware != value)
                {
                    _SelectedFirmware = value;
                    // File.Exists returns false for a null or missing path, so only existing files
                    // are recorded. The in-memory check ignores letter case, so "A.SPI" and
                    // "a.spi" count as one entry.
                    if (File.Exists(value) && !FirmwaresMRU.Contains(value, StringComparer.InvariantCultureIgnoreCase))
                    {
                        FirmwaresMRU.Add(value);

                        // The persisted list takes new paths at its front and is saved at once,
                        // while the in-memory list takes them at its end.
                        if (!Properties.Settings.Default.FirmwareFilesMRU.Contains(value))
                        {
                            Properties.Settings.Default.FirmwareFilesMRU.Insert(0, value);
                            Properties.Settings.Default.Save();
                        }
                    }
                    // Revalidation runs even for a missing or null path. UpdateVersions then shows
                    // "###", clears both flags and turns the backgrounds red.
                    UpdateVersions();
                    NotifyPropertyChanged("IsMfp");
                    NotifyPropertyChanged("SelectedFirmware");
                }
            }
        }
        #endregion // Properties

        /// <summary>
        /// Attached only to the current product. A change of its CurrentDestination reruns
        /// validation, because the local, fiber and external destinations accept different files.
        /// </summary>
        private void ProductPropChangedHandler(object sender, PropertyChangedEventArgs arg)
        {
            if (arg.PropertyName == "CurrentDestination")
                UpdateVersions();
        }

        /// <summary>
        /// Hooks product changes first, then restores a selection in this order: the last stored
        /// recent path, otherwise a scan of the firmware folder, and finally a pending file that
        /// Mvm holds, which overrides both when it exists on disk.
        /// </summary>
        public FirmwareUpdateViewModel(ValvalinViewModel mvm) : base(mvm)
        {
            // The handler runs its body through App.Current.Dispatch, and it reacts only to
            // changes of CurrentProduct.
            Mvm.PropertyChanged += (s, arg) =>
            {
                App.Current.Dispatch(() =>
                {
                    if (arg.PropertyName == "CurrentProduct")
                    {
                        // unregister to use only one product at a time
                        foreach (var product in Mvm.Products)
                            product.PropertyChanged -= ProductPropChangedHandler;

                        // Every product is first unhooked, and then only the new current product
                        // is hooked. The handler therefore runs for one product at a time and is
                        // never attached twice to the same product.
                        if (Mvm.CurrentProduct != null)
                            Mvm.CurrentProduct.PropertyChanged += ProductPropChangedHandler;

                        // Revalidates right away against the newly selected product, even when
                        // that product is null.
                        UpdateVersions();
                    }
                });
            };

            // Copies the persisted recent paths in their stored order before any selection is
            // made.
            this.FirmwaresMRU = new AsyncObservableCollection<string>();
            foreach (var item in Properties.Settings.Default.FirmwareFilesMRU)
            {
                this.FirmwaresMRU.Add(item);
            }

            // Last() takes the final entry of the stored list; CheckFirmwareFolder runs only when
            // the stored list is empty.
            if (this.FirmwaresMRU.Count() > 0)
            {
                this.SelectedFirmware = this.FirmwaresMRU.Last();
            }
            else
                CheckFirmwareFolder();

            // A pending file is selected only if it still exists. When it becomes the selection,
            // UpdateVersions skips reloading while the pending path stays set.
            if (Mvm.PendingFirmwareFileToInstall != null)
            {
                if (File.Exists(Mvm.PendingFirmwareFileToInstall))
                {
                    this.SelectedFirmware = Mvm.PendingFirmwareFileToInstall;
                }
            }
        }

        #region Commands Management

        // Browse
        public ICommand Browse
        {
            get
            {
                // The open-file dialog starts in the first folder found in this order: the folder
                // of the selected file if that file exists, the configured base path if that
                // folder exists, and otherwise the application's Resources\Firmware folder, which
                // is created when missing.
                if (_Browse == null)
                    _Browse = new RelayCommand(param => {
                        var ofd = new OpenFileDialog();

                        String defaultFolder;
                        if (File.Exists(SelectedFirmware)) // if exists, we take the path
                        {
                            defaultFolder = SelectedFirmware.GetFolder();
                        }
                        else if (Directory.Exists(Settings.Default.FirmwareUpdate_BasePath))
                        {
                            defaultFolder = Settings.Default.FirmwareUpdate_BasePath;
                        }
                        else
                        {
                            defaultFolder = Constants.ApplicationPath + @"Resources\Firmware\";
                            if (!Directory.Exists(defaultFolder))
                                Directory.CreateDirectory(defaultFolder);
                        }

                        ofd.InitialDirectory = defaultFolder;
                        // The last filter pattern is built from a configured extension, so the
                        // dialog lists whatever files that setting names in addition to the fixed
                        // types.
                        ofd.Filter = "Firmware Files|*.spi;*.mcf;*.mfp;*.scaler;*" + Settings.Default.CreateBin_VgaExtension;
                        ofd.CheckFileExists = true;
                        var result = ofd.ShowDialog();
                        // ShowDialog returns a nullable bool. Only an explicit true (OK) changes
                        // the selection, and the setter then records the path and revalidates it.
                        if (result.HasValue && result.Value)
                        {
                            SelectedFirmware = ofd.FileName;
                        }
                    }, param => true);
                return _Browse;
            }
        }

        // Update
        public ICommand Update
        {
            get
            {
                if (_Update == null)
                    _Update = new RelayCommand(param =>
                    {
                        // Local saves the starting destination and installs at once. AllFiber
                        // hands off to UpdateToFiber, which also sets the busy state and clears
                        // the log. Any other destination does nothing in this command.
                        if (Mvm.CurrentProduct.CurrentDestination == EDestination.Local)
                        {
                            this.InitialDestination = Mvm.CurrentProduct.CurrentDestination;
                            BaseUpdateAsync(SelectedFirmware);
                        }
                        else if (Mvm.CurrentProduct.CurrentDestination == EDestination.AllFiber)
                        {
                            UpdateToFiber.Execute(param);
                        }
                    }
                    ,
                    param => true);
                return _Update;
            }
        }

        // Update to Fiber
        public ICommand UpdateToFiber
        {
            get
            {
                if (_UpdateToFiber == null)
                    _UpdateToFiber = new RelayCommand(param =>
                    {
                        // IsBusy is set before the destination changes below. That change raises
                        // PropertyChanged on the product, and UpdateVersions returns at once while
                        // busy, so the loaded file is not revalidated in the middle of the update.
                        IsBusy = true;
                        // Clearing the pending file lets a later UpdateVersions reload the
                        // selected file instead of skipping it.
                        if (Mvm.PendingFirmwareFileToInstall != null)
                            Mvm.PendingFirmwareFileToInstall = null;

                        // The destination in force before this command is saved, and only then is
                        // it forced to AllFiber.
                        this.InitialDestination = Mvm.CurrentProduct.CurrentDestination;
                        Mvm.CurrentProduct.CurrentDestination = EDestination.AllFiber;

                        // Empties the shared log and tells the view it changed, so this run's
                        // messages start on a clean log.
                        FirmwareUpdateLog.Clear();
                        NotifyPropertyChanged("FirmwareUpdateLog");
                        BaseUpdateAsync(SelectedFirmware);
                    }
                    ,
                    param => true);
                return _UpdateToFiber;
            }
        }

        // Update From Web
        public ICommand UpdateFromWeb
        {
            get
            {
                if (_UpdateFromWeb == null)
                    _UpdateFromWeb = new RelayCommand(param =>
                    {
                        // The archive name, the subfolder inside it and the local download folder
                        // are combined below. The extracted .mfp file is looked for in
                        // downloadPath plus firmwarePath.
                        String remoteFileFolder = @"https://www.fabrikam.example/files/";
                        String remoteFile = @"FabrikamVoyagerFW12-2.zip";
                        String firmwarePath = @"FabrikamVoyagerFW12-2\\Resources\\Firmware\\";
                        String downloadPath = Constants.ApplicationPath + @"Resources\\Downloads\\";
                        // The download folder is created when missing, because the file download
                        // writes into it.
                        if (!Directory.Exists(downloadPath))
                            Directory.CreateDirectory(downloadPath);
                        
                        var wc = new WebClient();
                        // Progress events report a percentage from 0 to 100, which feeds the
                        // shared progress value.
                        wc.DownloadProgressChanged += (s, arg) =>
                        {
                            this.ProgressValue = arg.ProgressPercentage;
                        };

                        // Runs once the asynchronous download ends. On success it extracts the
                        // archive, selects the package found inside and starts Update; on error it
                        // only logs.
                        wc.DownloadFileCompleted += (s, arg) =>
                        {
                            if (arg.Error == null)
                            {
                                FirmwareUpdateLog.AppendLine("Firmware downloaded. Extracting firmware...");
                                // The archive is unpacked next to itself, into a folder with the
                                // archive's base name, and the package is then searched for in the
                                // firmware subfolder inside it.
                                ZipUtil.ExtractFile(downloadPath + remoteFile, downloadPath + "FabrikamVoyagerFW12-2");
                                String fileToInstall = null;
                                // Every .mfp file in the folder is visited and each one overwrites
                                // the previous, so the last file enumerated is the one installed.
                                foreach (var file in Directory.EnumerateFiles(downloadPath + firmwarePath, "*.mfp")) // extract MFP file (only 1)
                                {
                                    fileToInstall = file;
                                }
                                // When no package is found, the error goes to the tab log and to
                                // the application logger, and no update starts.
                                if (fileToInstall == null)
                                {
                                    FirmwareUpdateLog.AppendLine("No firmware file (.mfp) found.");
                                    Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Error, "No firmware file (.mfp) found.");
                                    return;
                                }
                                // Assigning the path runs the validation first, so Update works
                                // with freshly computed flags and package data.
                                this.SelectedFirmware = fileToInstall;
                                FirmwareUpdateLog.AppendLine("Firmware extracted.");

                                // Resets the download progress to 0 so the update's own progress
                                // starts from zero. Update then picks the local or fiber path from
                                // the current destination.
                                this.ProgressValue = 0;
                                this.Update.Execute(null);
                            }
                            else
                            {
                                // Any download error lands here. The exception message goes to the
                                // application logger, while the tab log gets the fixed text.
                                FirmwareUpdateLog.AppendLine("No Internet connection found (or connection broken during download).");
                                Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Error, arg.Error.Message);
                            }
                        };

                        FirmwareUpdateLog.AppendLine("Downloading firmware from Fabrikam web site...");
                        Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Ok, "Downloading firmware from Fabrikam web site...");
                        // Starts the download without blocking. The completed handler above
                        // carries on the work when it finishes.
                        wc.DownloadFileAsync(new Uri(remoteFileFolder + remoteFile), downloadPath + remoteFile);
                    },
                    param => true);
                return _UpdateFromWeb;
            }
        }

        // Cancel
        public ICommand Cancel
        {
            get
            {
                if (_Cancel == null)
                    _Cancel = new RelayCommand(param => 
                    {
                        // Hands cancellation to the shared updater; this command is always
                        // enabled.
                        Updater.Cancel();
                    },
                        param => true);
                return _Cancel;
            }
        }
        #endregion // Commands Management

        #region Private Methods
        /// <summary>
        /// Rebuilds the displayed versions, product label, colours and both validity flags for the
        /// selected file against Mvm.CurrentProduct. Cases are handled in order: busy, no product,
        /// pending file, missing file, .mfp package, and a single firmware file. Red backgrounds
        /// are applied at the end whenever the file is not valid locally.
        /// </summary>
        private void UpdateVersions()
        {
            // During an update the displayed values and flags stay frozen. This guard is what
            // keeps destination changes made by UpdateToFiber from reloading the file.
            if (IsBusy)
                return;

            // With no product there is nothing to compare against, so the package is dropped, the
            // I/O card selector is hidden and all three backgrounds turn red. The text fields keep
            // their last values.
            if (Mvm.CurrentProduct == null)
            {
                Mvm.FirmwarePackage = null;
                this.IsFirmwareValid = false;
                this.IsFirmwareValidForRemote = false;
                IoCardSelectorVisibility = Visibility.Collapsed;
                NewFirmwareProductBackground = Brushes.Red;
                NewFirmwareVersionBackground = Brushes.Red;
                NewEepromVersionBackground = Brushes.Red;

                return;
            }

            // Returns with all values left as they were while a pending file is set.
            if (Mvm.PendingFirmwareFileToInstall != null) // if we 'Update to fiber' after an 'Update'
                return; // we should not have to reload the firmware file (as it is already loaded, just in another destination)

            String fileName = SelectedFirmware;
            // A missing file still falls through to the final red colouring, so the view stays
            // consistent while the user changes destination.
            if (!File.Exists(SelectedFirmware))
            {
                Mvm.FirmwarePackage = null;
                this.NewFirmwareVersion = "###";
                this.NewEepromVersion = "###";
                this.NewFirmwareProduct = "###";

                this.IsFirmwareValid = false;
                this.IsFirmwareValidForRemote = false;

                // do not return as user may use this to change destination.
            }
            else if (fileName.Contains(".mfp", StringComparison.InvariantCultureIgnoreCase))
            {
                // A match on ".mfp" anywhere in the path, not only at the end, sends the file down
                // this branch. Version fields show "###" because a package holds several files.
                this.NewFirmwareVersion = "###";
                this.NewEepromVersion = "###";
                this.NewFirmwareProduct = "Multi Files Package";
                try
                {
                    // UpdateMfp may throw, for example on an unreadable archive. The exception is
                    // logged and the package cleared, so a broken package leaves
                    // Mvm.FirmwarePackage null.
                    this.IsFirmwareValid = UpdateMfp();
                }
                catch (Exception ex)
                {
                    Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Error, ex.Message);
                    Mvm.FirmwarePackage = null;
                    this.IsFirmwareValid = false;
                }
                // For packages, remote validity simply copies local validity.
                this.IsFirmwareValidForRemote = this.IsFirmwareValid;
            }
            else // this is a firmware file
            {
                // Both flags start false, so an exception anywhere below leaves the file invalid.
                this.IsFirmwareValid = false;
                this.IsFirmwareValidForRemote = false;
                try
                {
                    FirmwareFile firmwareFile = new FirmwareFile(SelectedFirmware);
                    this.NewFirmwareVersion = firmwareFile.FirmwareVersion.ToString();
                    // EEPROM parts are shown in hexadecimal, for example major 10, minor 2, build
                    // 15 gives "A.2.F".
                    this.NewEepromVersion = String.Format("{0}.{1}.{2}", firmwareFile.EepromVersion.Major.ToString("X"), firmwareFile.EepromVersion.Minor.ToString("X"), firmwareFile.EepromVersion.Build.ToString("X"));
                    NewFirmwareVersionBackground = Brushes.LightGreen;
                    NewEepromVersionBackground = Brushes.LightGreen;
                    
                    
                    // The product label comes from the firmware's major version. 5 and any number
                    // above 11 have no case of their own and fall to the extension checks.
                    switch (firmwareFile.FirmwareVersion.Major)
                    {
                        case 0:
                            NewFirmwareProduct = "Prog. Board";
                            break;
                        case 1:
                            NewFirmwareProduct = "VGTX";
                            break;
                        case 2:
                            NewFirmwareProduct = "VGRX";
                            break;
                        case 3:
                            NewFirmwareProduct = "VGMATRIX";
                            break;
                        case 4:
                            NewFirmwareProduct = "VGMATRIX IO-Card";
                            break;
                        case 6:
                            NewFirmwareProduct = "VGTX4";
                            break;
                        case 7:
                            NewFirmwareProduct = "VGRX4";
                            break;
                        case 8:
                            NewFirmwareProduct = "VGRX4 Router";
                            break;
                        case 9:
                            NewFirmwareProduct = "VGRX-S (Scaler)";
                            break;
                        case 10:
                            NewFirmwareProduct = "VGTX-VGA";
                            break;
                        case 11:
                            NewFirmwareProduct = "VGTX2-WallPlate";
                            break;
                        default:
                            // With no known major, the label depends on the extension: .mcf, then
                            // .jam or .jbc, otherwise "Unknown".
                            if (SelectedFirmware.EndsWith(".mcf", StringComparison.InvariantCultureIgnoreCase))
                                NewFirmwareProduct = "VGMATRIX MGT-MCU";
                            else if (SelectedFirmware.EndsWith(".jam", StringComparison.InvariantCultureIgnoreCase) 
                                    || SelectedFirmware.EndsWith(".jbc", StringComparison.InvariantCultureIgnoreCase) )
                                NewFirmwareProduct = "VGRX-S (Scaler)";
                            else
                                NewFirmwareProduct = "Unknown";
                            break;
                    }

                    // modular switch I/O-Card firmware
                    int productMajorVersion = firmwareFile.FirmwareVersion.Major;
                    // Majors 4 and 8 are matched against products with majors 3 and 7. For
                    // example, firmware major 4 on a product with major 3 counts as the same
                    // product below.
                    if (firmwareFile.FirmwareVersion.Major == 4)
                        productMajorVersion = 3;

                    // modular switch II I/O-Card firmware
                    if (firmwareFile.FirmwareVersion.Major == 8)
                        productMajorVersion = 7;

                    // scaler firmware:
                    if ( (Mvm.CurrentProduct.IsRx2) || (Mvm.CurrentProduct.IsRx4))
                    {
                        // Firmware major 9 on an RX2 or RX4 product, or major 10 on a TX2 or TX4
                        // product, takes the product's own major, so it never counts as a
                        // mismatch.
                        if (firmwareFile.FirmwareVersion.Major == 9)
                            productMajorVersion = Mvm.CurrentProduct.FirmwareVersion.Major;
                    }
                    else if (Mvm.CurrentProduct.IsTx2 || (Mvm.CurrentProduct.IsTx4))
                        if (firmwareFile.FirmwareVersion.Major == 10)
                            productMajorVersion = Mvm.CurrentProduct.FirmwareVersion.Major;

                    // For the AllFiber and External destinations, the local product major is not
                    // checked at all, and the file starts valid both locally and remotely.
                    if (Mvm.CurrentProduct.CurrentDestination == EDestination.AllFiber || Mvm.CurrentProduct.CurrentDestination == EDestination.External)
                    {
                        NewFirmwareProductBackground = Brushes.LightGreen;
                        this.IsFirmwareValid = true;
                        this.IsFirmwareValidForRemote = true;
                    }
                    else if (SelectedFirmware.EndsWith(".mcf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A .mcf file is accepted locally with a green label, but remote validity
                        // stays false from the reset above unless a later rule sets it.
                        NewFirmwareProductBackground = Brushes.LightGreen;
                        this.IsFirmwareValid = true;
                    }
                    else if (Mvm.CurrentProduct.FirmwareVersion.Major != productMajorVersion)
                    {
                        // When the product major differs from the file's, the label turns red but
                        // local install stays allowed. On an RxTx unit remote install is also
                        // allowed, and a warning notes that a local install changes the unit's
                        // behaviour.
                        if (Mvm.CurrentProduct.IsRxTx)
                        {
                            this.IsFirmwareValidForRemote = true;
                            Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "Firmware Update Tab selected firmware: Installing this firmware local will change the product behavior ([RX to TX] or [TX to RX])");
                        }
                        NewFirmwareProductBackground = Brushes.Red;
                        IsFirmwareValid = true;
                    }
                    else
                    {
                        // The majors match: both flags are true and the label is green.
                        NewFirmwareProductBackground = Brushes.LightGreen;
                        IsFirmwareValid = true;
                        IsFirmwareValidForRemote = true;
                    }

                    // The checks below run after the decision above and can override it. A switch
                    // file on a non-switch unit, or the reverse, clears both flags.
                    if (Mvm.CurrentProduct.IsSwitchFamily != firmwareFile.IsSwitchFamily)
                    {
                        Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "Impossible to install a switch firmware on a voyager unit (and vice-versa)");
                        IsFirmwareValid = false;
                        IsFirmwareValidForRemote = false;
                    }
                    // Only the first matching branch of this chain applies. A scaler or VGA file
                    // needs its video module: without it both flags are cleared; with it, local
                    // install is set to true and remote to false, whatever earlier steps decided.
                    if (firmwareFile.IsScaler && Mvm.CurrentProduct.IsRxTx && !Mvm.CurrentProduct.IsVideoModuleRxScaler)
                    {
                        Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "Scaler module not detected.");
                        IsFirmwareValid = false;
                        IsFirmwareValidForRemote = false;
                    }
                    else if (firmwareFile.IsScaler && Mvm.CurrentProduct.IsRxTx && Mvm.CurrentProduct.IsVideoModuleRxScaler)
                    {
                        IsFirmwareValid = true;
                        IsFirmwareValidForRemote = false;
                    }
                    else if (firmwareFile.IsVgaTx && Mvm.CurrentProduct.IsTitanFamily && !Mvm.CurrentProduct.IsVideoModuleVgaTx)
                    {
                        Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "VGA module not detected.");
                        IsFirmwareValid = false;
                        IsFirmwareValidForRemote = false;
                    }
                    else if (firmwareFile.IsVgaTx && Mvm.CurrentProduct.IsTitanFamily && Mvm.CurrentProduct.IsVideoModuleVgaTx)
                    {
                        IsFirmwareValid = true;
                        IsFirmwareValidForRemote = false;
                    }
                    else if (Mvm.CurrentProduct.IsRxTx)
                    {
                        // For any other file on an RxTx unit, remote validity is first set to
                        // true. A file whose 2/4 generation differs from the unit's then clears
                        // both flags; the local and remote destinations differ only in the warning
                        // logged.
                        IsFirmwareValidForRemote = true;
                        if (Mvm.CurrentProduct.CurrentDestination == EDestination.Local)
                        {
                            if ((Mvm.CurrentProduct.IsRxTx4 != firmwareFile.IsRxTx4)
                                || (Mvm.CurrentProduct.IsRxTx2 != firmwareFile.IsRxTx2))
                            {
                                Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "Impossible to install a RX2/TX2 firmware on a RX4/TX4 unit (and vice-versa)");
                                IsFirmwareValid = false;
                                IsFirmwareValidForRemote = false;
                            }
                        }
                        else
                        {
                            if ((Mvm.CurrentProduct.IsRxTx4 != firmwareFile.IsRxTx4)
                                || (Mvm.CurrentProduct.IsRxTx2 != firmwareFile.IsRxTx2))
                            {
                                Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "Impossible to install remote a RX4/TX4 firmware from a RX2/TX2 unit or a RX2/TX2 firmware from a RX4/TX4");
                                IsFirmwareValid = false;
                                IsFirmwareValidForRemote = false;
                            }
                        }
                    }

                    // The card selector is shown only for switch I/O-card firmware. Every other
                    // case hides it, including the catch below, which leaves it unchanged.
                    IoCardSelectorVisibility = firmwareFile.IsSwitchIoCard ? Visibility.Visible : Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    // Errors from reading or parsing the file end here: the message is logged and
                    // both flags are cleared.
                    Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Error, ex.Message);
                    IsFirmwareValid = false;
                    IsFirmwareValidForRemote = false;
                }
            }

            // Any locally invalid result turns all three backgrounds red. A valid result keeps
            // whatever colours the branches chose, so a mismatched product label can stay red
            // while the file is still valid.
            if (IsFirmwareValid == false)
            {
                NewFirmwareProductBackground = Brushes.Red;
                NewFirmwareVersionBackground = Brushes.Red;
                NewEepromVersionBackground = Brushes.Red;
            }
        }

        #endregion Private Methods


        /// <summary>
        /// Reads the package's readme from the zip archive, builds a FirmwarePackage from it,
        /// publishes that package on Mvm and marks which of its files apply to the current product.
        /// Returns false when the readme is missing, or for a switch main unit on the AllFiber
        /// destination. Archive and parse errors are passed on to UpdateVersions.
        /// </summary>
        private bool UpdateMfp()
        {
            // The archive is opened from the selected path and disposed at the end of this block,
            // before the final destination check.
            using (var zip = new ZipFile(SelectedFirmware))
            {
                // Takes the first entry whose name contains "ReadMe.txt" in any letter case, so a
                // readme inside a subfolder also matches.
                var readme = zip.Entries.FirstOrDefault<ZipEntry>(item => item.FileName.Contains("ReadMe.txt", StringComparison.InvariantCultureIgnoreCase));
                if (readme != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        readme.Extract(ms);
                        // Extracting leaves the stream position at its end. Rewinding is needed,
                        // or ReadToEnd would return an empty string.
                        ms.Position = 0;
                        using (var sr = new StreamReader(ms))
                        {
                            var mfpReadme = sr.ReadToEnd();
                            // The package is published on Mvm before the install flags are set, so
                            // the loop below changes the objects Mvm now holds.
                            var firmwarePackage = new FirmwarePackage(Mvm, mfpReadme);
                            Mvm.FirmwarePackage = firmwarePackage;

                            // Only the Local destination selects files by matching each type
                            // against the product's capabilities. For any other destination no
                            // file is marked for install.
                            foreach (var file in firmwarePackage.Files)
                            {
                                if (Mvm.CurrentProduct.CurrentDestination == EDestination.Local) // proper product
                                {
                                    // Types with no case below keep whatever InstallFile value the
                                    // package gave them.
                                    switch (file.FirmwareType)
                                    {
                                        case EFirmwareType.VGRX:
                                        case EFirmwareType.VGRXGOL:
                                            file.InstallFile = Mvm.CurrentProduct.IsRx2;
                                            break;
                                        case EFirmwareType.VGTX:
                                        case EFirmwareType.VGTXGOL:
                                            file.InstallFile = Mvm.CurrentProduct.IsTx2;
                                            break;
                                        case EFirmwareType.VGRX4X:
                                        case EFirmwareType.VGRX4XGOL:
                                        case EFirmwareType.VGRX4X_ROUTER:
                                        case EFirmwareType.VGRX4X_ROUTERGOL:
                                            file.InstallFile = Mvm.CurrentProduct.IsRx4 || Mvm.CurrentProduct.IsRuby4xRouter;
                                            break;
                                        case EFirmwareType.VGTX4X:
                                        case EFirmwareType.VGTX4XGOL:
                                            file.InstallFile = Mvm.CurrentProduct.IsTx4;
                                            break;
                                        case EFirmwareType.VGMATRIX:
                                        case EFirmwareType.VGMATRIXGOL:
                                        case EFirmwareType.VGMATRIXIO:
                                        case EFirmwareType.VGMATRIXIOGOL:
                                        case EFirmwareType.VGMATRIX_MICRO:
                                            file.InstallFile = Mvm.CurrentProduct.IsSwitchFamily;
                                            break;
                                        // This type is never marked for install from a package.
                                        case EFirmwareType.VGRX_PROG:
                                            file.InstallFile = false;
                                            break;
                                        case EFirmwareType.VGSCALER:
                                            file.InstallFile = Mvm.CurrentProduct.IsVideoModuleRxScaler;
                                            break;
                                        case EFirmwareType.VGA:
                                            file.InstallFile = Mvm.CurrentProduct.IsVideoModuleVgaTx;
                                            break;
                                        case EFirmwareType.VGTX_WP:
                                        case EFirmwareType.VGTX_WP_GOL:
							                file.InstallFile = Mvm.CurrentProduct.IsWallPlate;
                                            break;
                                    }
                                }
                                else
                                {
                                    // For non-local destinations every file is unmarked.
                                    file.InstallFile = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A package without a readme is reported in the tab log and the application
                    // log, and counts as invalid.
                    FirmwareUpdateLog.AppendLine("Invalid .mfp file (ReadMe.txt not found or invalid)");
                    Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Error, "Invalid .mfp file (ReadMe.txt not found or invalid)");
                    return false;
                }
            }

            // A switch main unit sending to AllFiber gets false even though the package was loaded
            // and published above.
            if (Mvm.CurrentProduct.IsSwitchMain && (Mvm.CurrentProduct.CurrentDestination == EDestination.AllFiber) )
            {
                // we can have an mfp file, but at best only to install a IO-Card...
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks a default file from the application's Resources\Firmware folder when no recent
        /// file exists. The folder is searched by extension in priority order .mfp, .spi, .mcf,
        /// .gol, and the first match in enumeration order is taken. For example, a folder with
        /// a.spi and b.mfp selects b.mfp.
        /// </summary>
        private void CheckFirmwareFolder()
        {
            // skip for LAN installation
            if (Constants.ApplicationPath.StartsWith(@"\\")) // starts with UNC
                return;

            // in the case we directly exract a firmware to Firmware folder, we take it by default
            String defaultFolder = Constants.ApplicationPath + @"Resources\Firmware\";
            // A new folder is empty, so creating it means nothing gets selected.
            if (!Directory.Exists(defaultFolder))
                Directory.CreateDirectory(defaultFolder);
            else
            {
                // Assigning SelectedFirmware also runs the validation. Each pass stops at its
                // first hit, and the later passes run only while nothing is selected.
                foreach (var file in Directory.EnumerateFiles(defaultFolder))
                {
                    // The path is trimmed and lower-cased before the check, and that lower-cased
                    // form is what becomes the selection and enters the recent-file lists.
                    String fileToTest = file.Trim().ToLower();
                    if (fileToTest.EndsWith(".mfp"))
                    {
                        this.SelectedFirmware = fileToTest;
                        break;
                    }
                }
                // Reached with nothing selected only when no .mfp file was found, so .spi files
                // are tried next.
                if (this.SelectedFirmware == null || this.SelectedFirmware.Count() == 0)
                {
                    foreach (var file in Directory.EnumerateFiles(defaultFolder))
                    {
                        String fileToTest = file.Trim().ToLower();
                        if (fileToTest.EndsWith(".spi"))
                        {
                            this.SelectedFirmware = fileToTest;
                            break;
                        }
                    }
                }
                // Third choice: .mcf files, tried only when the earlier passes found nothing.
                if (this.SelectedFirmware == null || this.SelectedFirmware.Count() == 0)
                {
                    foreach (var file in Directory.EnumerateFiles(defaultFolder))
                    {
                        String fileToTest = file.Trim().ToLower();
                        if (fileToTest.EndsWith(".mcf"))
                        {
                            this.SelectedFirmware = fileToTest;
                            break;
                        }
                    }
                }
                // Last choice: .gol files. If this also finds nothing, SelectedFirmware stays
                // null.
                if (this.SelectedFirmware == null || this.SelectedFirmware.Count() == 0)
                {
                    foreach (var file in Directory.EnumerateFiles(defaultFolder))
                    {
                        String fileToTest = file.Trim().ToLower();
                        if (fileToTest.EndsWith(".gol"))
                        {
                            this.SelectedFirmware = fileToTest;
                            break;
                        }
                    }
                }
            }
        }
    }
}
