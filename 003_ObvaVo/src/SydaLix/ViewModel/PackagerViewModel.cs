/*
 * Backs the packaging screen: it holds the folder paths that go into a package, the version
 * numbers of this program and of ValvalinControl.exe, and a list of package templates built from
 * PackagingOptions. Each folder path lives in the application settings; its getter fills in a
 * default under ApplicationPath when the stored value is empty. The constructor copies the stored
 * paths, reads both versions, creates the multi-file and firmware-injector view models, and then
 * selects the first template, which also sets PackageName. CreatePackage saves the settings and
 * hands the package name and the self-extract flag to the selected template's own CreatePackage
 * command.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections.ObjectModel;

namespace ObvaVo.SydaLix.ViewModel
{
    /// <summary>
    /// Acts as the parent view model passed to the multi-file, firmware-injector and template view
    /// models it creates.
    /// </summary>
    public class PackagerViewModel : BasicViewModel
    {
        #region MagUiVersion

        /// <summary>
        /// Private auto-property used as the backing store for MagUiVersion.
        /// </summary>
        System.Version _MagUiVersion { get; set; }
        public System.Version MagUiVersion
        {
            get { return _MagUiVersion; }
            set
            {
                _MagUiVersion = value;
                // Set once in the constructor from this assembly's version; CurrentTemplate reads
                // it to build PackageName.
                NotifyPropertyChanged("MagUiVersion");
            }
        }

        #endregion

        #region MelveViaVersion

        System.Version _MelveViaVersion { get; set; }
        public System.Version MelveViaVersion
        {
            get { return _MelveViaVersion; }
            set
            {
                _MelveViaVersion = value;
                NotifyPropertyChanged("MelveViaVersion");
            }
        }

        #endregion


        #region Data

        /// <summary>
        /// Gives access to the logger used by OpenFolder and by the PackagingOptions log event.
        /// </summary>
        ValvalinViewModel Mvm { get; set; }
        /// <summary>
        /// Supplies the template list, and its LogEvent is forwarded to the logger in the
        /// constructor.
        /// </summary>
        PackagingOptions Data { get; set; }
        #endregion

        #region MultiFilePackageVM

        /// <summary>
        /// Created in the constructor with this instance as its parent.
        /// </summary>
        public MultiFilePackageViewModel MultiFilePackageVM { get; set; }

        #endregion


        #region FirmwareInjectorVM

        public FirmwareInjectorViewModel FirmwareInjectorVM { get; set; }

        #endregion

        #region PackageName

        /// <summary>
        /// Filled in automatically when a template is selected; any later edit is what
        /// CreatePackage copies into the template's FileName.
        /// </summary>
        String _PackageName { get; set; }
        public String PackageName
        {
            get { return _PackageName; }
            set
            {
                _PackageName = value;
                NotifyPropertyChanged("PackageName");
            }
        }
        #endregion

        #region IsSelfExtract

        bool _IsSelfExtract { get; set; }
        /// <summary>
        /// Passed as the parameter of the template's CreatePackage command.
        /// </summary>
        public bool IsSelfExtract
        {
            get { return _IsSelfExtract; }
            set
            {
                _IsSelfExtract = value;
                NotifyPropertyChanged("IsSelfExtract");
            }
        }

        #endregion

        #region Templates

        /// <summary>
        /// One entry per template in PackagingOptions, in the same order; filled once in the
        /// constructor.
        /// </summary>
        public ObservableCollection<PackageTemplateViewModel> Templates { get; set; }

        #endregion

        #region CurrentTemplate

        PackageTemplateViewModel _CurrentTemplate { get; set; }
        public PackageTemplateViewModel CurrentTemplate
        {
            get { return _CurrentTemplate; }
            // The value must not be null, and MagUiVersion must already be set, because both are
            // dereferenced to build the name.
            set
            {
                _CurrentTemplate = value;
                PackageName = String.Format("Valvalin {0} ({1})", _CurrentTemplate.Name, MagUiVersion.ToString());
                NotifyPropertyChanged("CurrentTemplate");
            }
        }
        #endregion



        #region CreatePackage
        RelayCommand _CreatePackage;
        public ICommand CreatePackage
        {
            get
            {
                if (_CreatePackage == null)
                {
                    _CreatePackage = new RelayCommand((param) =>
                    {
                        //Store settings for next time
                        Properties.Settings.Default.PackagingSPIPath = SPIPath;
                        Properties.Settings.Default.PackagingGOLPath = GOLPath;
                        Properties.Settings.Default.PackagingPODPath = PODPath;
                        Properties.Settings.Default.PackagingMFPPath = MFPPath;
                        Properties.Settings.Default.PackagingVHDPath = VhdPath;
                        // Save writes every changed value in the settings, including the document
                        // paths and firmware slot entries changed through their own properties,
                        // not only the five assigned here.
                        Properties.Settings.Default.Save();

                        // CurrentTemplate is only set when at least one template exists, so this
                        // command needs a selected template.
                        CurrentTemplate.FileName = PackageName;
                        CurrentTemplate.CreatePackage.Execute(IsSelfExtract);

                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _CreatePackage;
            }
        }
        #endregion


        #region ObvaVo Properties

        #region Expansion Path

        public String SPIPath
        {
            get
            {
                // Count on a string counts its characters; an empty value is replaced by the
                // default and written back to the settings, so the first read after the setting is
                // cleared also changes it.
                if (Properties.Settings.Default.PackagingSPIPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingSPIPath = Constants.ApplicationPath + "Resources\\Firmware\\SPI\\";
                }
                return Properties.Settings.Default.PackagingSPIPath;
            }
            set
            {
                Properties.Settings.Default.PackagingSPIPath = value;
                NotifyPropertyChanged("SPIPath");
            }
        }
        #endregion

        #region Route Path

        public String GOLPath
        {
            get
            {
                // Same lazy default as SPIPath, under the GOL firmware folder.
                if (Properties.Settings.Default.PackagingGOLPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingGOLPath = Constants.ApplicationPath + "Resources\\Firmware\\GOL\\";
                }
                return Properties.Settings.Default.PackagingGOLPath;
            }
            set
            {
                Properties.Settings.Default.PackagingGOLPath = value;
                NotifyPropertyChanged("GOLPath");
            }
        }
        #endregion

        #region POD Path

        public String PODPath
        {
            get
            {
                // Same lazy default, under the POD firmware folder.
                if (Properties.Settings.Default.PackagingPODPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingPODPath = Constants.ApplicationPath + "Resources\\Firmware\\POD\\";
                }
                return Properties.Settings.Default.PackagingPODPath;
            }
            set
            {
                Properties.Settings.Default.PackagingPODPath = value;
                NotifyPropertyChanged("PODPath");
            }
        }
        #endregion

        #region MFP Path
        public String MFPPath
        {
            get
            {
                // Same lazy default, under the MFP firmware folder.
                if (Properties.Settings.Default.PackagingMFPPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingMFPPath = Constants.ApplicationPath + "Resources\\Firmware\\MFP\\";
                }
                return Properties.Settings.Default.PackagingMFPPath;
            }
            set
            {
                Properties.Settings.Default.PackagingMFPPath = value;
                NotifyPropertyChanged("MFPPath");
            }
        }
        #endregion

        #region VHD Path

        public String VhdPath
        {
            get
            {
                if (Properties.Settings.Default.PackagingVHDPath.Count() == 0)
                {
                    // Unlike the firmware paths, the default here is the Resources\Def folder.
                    Properties.Settings.Default.PackagingVHDPath = Constants.ApplicationPath + "Resources\\Def\\";
                }
                return Properties.Settings.Default.PackagingVHDPath;
            }
            set
            {
                Properties.Settings.Default.PackagingVHDPath = value;
                NotifyPropertyChanged("VhdPath");
            }
        }
        #endregion

        #region MagUI Doc Path

        public String MagUiDocPath
        {
            get
            {
                // The three documentation paths share the same default Doc folder but are stored
                // under separate settings.
                if (Properties.Settings.Default.PackagingMagUiDocPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingMagUiDocPath = Constants.ApplicationPath + "Doc\\";
                }
                return Properties.Settings.Default.PackagingMagUiDocPath;
            }
            set
            {
                Properties.Settings.Default.PackagingMagUiDocPath = value;
                NotifyPropertyChanged("MagUiDocPath");
            }
        }
        #endregion

        #region Valvalin Control Doc Path

        public String ValvalinControlDocPath
        {
            get
            {
                // Stored under the PackagingSwitchDocPath setting, which is the key OpenFolder's
                // "Switch_Doc" case ends up reading.
                if (Properties.Settings.Default.PackagingSwitchDocPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingSwitchDocPath = Constants.ApplicationPath + "Doc\\";
                }
                return Properties.Settings.Default.PackagingSwitchDocPath;
            }
            set
            {
                Properties.Settings.Default.PackagingSwitchDocPath = value;
                NotifyPropertyChanged("ValvalinControlDocPath");
            }
        }
        #endregion

        #region Scripts Doc Path

        public String ScriptsDocPath
        {
            get
            {
                // Stored under PackagingScriptDocPath; defaults to the shared Doc folder.
                if (Properties.Settings.Default.PackagingScriptDocPath.Count() == 0)
                {
                    Properties.Settings.Default.PackagingScriptDocPath = Constants.ApplicationPath + "Doc\\";
                }
                return Properties.Settings.Default.PackagingScriptDocPath;
            }
            set
            {
                Properties.Settings.Default.PackagingScriptDocPath = value;
                NotifyPropertyChanged("ScriptsDocPath");
            }
        }
        #endregion

        #endregion

        #region ObvaVo Browse


        #region SPI Path
        RelayCommand _BrowseSPIPath;
        public ICommand BrowseSPIPath
        {
            get
            {
                if (_BrowseSPIPath == null)
                {
                    _BrowseSPIPath = new RelayCommand((param) =>
                    {
                        // The current path is the starting point; a null result means nothing was
                        // chosen, and the stored path is kept.
                        String path = UiHelper.BrowseForFile("Select your SPI folder.", SPIPath);

                        if (path != null)
                        {
                            SPIPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseSPIPath;
            }
        }
        #endregion

        #region GOL Path
        RelayCommand _BrowseGOLPath;
        public ICommand BrowseGOLPath
        {
            get
            {
                if (_BrowseGOLPath == null)
                {
                    _BrowseGOLPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern; a choice replaces GOLPath and is saved on the next
                        // CreatePackage.
                        String path = UiHelper.BrowseForFile("Select your GOL folder.", GOLPath);

                        if (path != null)
                        {
                            GOLPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseGOLPath;
            }
        }
        #endregion

        #region VHD Path
        RelayCommand _BrowseForVhdPath;
        public ICommand BrowseForVhdPath
        {
            get
            {
                if (_BrowseForVhdPath == null)
                {
                    _BrowseForVhdPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern for the VHD folder.
                        String path = UiHelper.BrowseForFile("Select the VHD folder", VhdPath);

                        if (path != null)
                        {
                            VhdPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseForVhdPath;
            }
        }
        #endregion

        #region POD Path
        RelayCommand _BrowsePODPath;
        public ICommand BrowsePODPath
        {
            get
            {
                if (_BrowsePODPath == null)
                {
                    _BrowsePODPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern for the POD folder.
                        String path = UiHelper.BrowseForFile("Select the Programmer's (POD) folder", PODPath);

                        if (path != null)
                        {
                            PODPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowsePODPath;
            }
        }
        #endregion

        #region MFP Path
        RelayCommand _BrowseMFPPath;
        public ICommand BrowseMFPPath
        {
            get
            {
                if (_BrowseMFPPath == null)
                {
                    _BrowseMFPPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern for the MFP folder.
                        String path = UiHelper.BrowseForFile("Select the Programmer's (MFP) folder", MFPPath);

                        if (path != null)
                        {
                            MFPPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseMFPPath;
            }
        }
        #endregion

        #region MagUI Doc Path

        RelayCommand _BrowseForMagUiDocPath;
        public ICommand BrowseForMagUiDocPath
        {
            get
            {
                if (_BrowseForMagUiDocPath == null)
                {
                    _BrowseForMagUiDocPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern for the first documentation folder.
                        String path = UiHelper.BrowseForFile("Select the MagUI Documentation's folder", MagUiDocPath);

                        if (path != null)
                        {
                            MagUiDocPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseForMagUiDocPath;
            }
        }
        #endregion

        #region Valvalin Control Doc Path

        RelayCommand _BrowseForValvalinControlDocPath;
        public ICommand BrowseForValvalinControlDocPath
        {
            get
            {
                if (_BrowseForValvalinControlDocPath == null)
                {
                    _BrowseForValvalinControlDocPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern; the result is written to the PackagingSwitchDocPath
                        // setting.
                        String path = UiHelper.BrowseForFile("Select the Valvalin Control Documentation's folder", ValvalinControlDocPath);

                        if (path != null)
                        {
                            ValvalinControlDocPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseForValvalinControlDocPath;
            }
        }
        #endregion

        #region Scripts Doc Path
        RelayCommand _BrowseForScriptsDocPath;
        public ICommand BrowseForScriptsDocPath
        {
            get
            {
                if (_BrowseForScriptsDocPath == null)
                {
                    _BrowseForScriptsDocPath = new RelayCommand((param) =>
                    {
                        // Same browse pattern for the scripts documentation folder.
                        String path = UiHelper.BrowseForFile("Select the Script Documentation's folder", ScriptsDocPath);

                        if (path != null)
                        {
                            ScriptsDocPath = path;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _BrowseForScriptsDocPath;
            }
        }
        #endregion

        #endregion


        #region Open Folder

        RelayCommand _OpenFolder;
        public ICommand OpenFolder
        {
            get
            {
                if (_OpenFolder == null)
                {
                    _OpenFolder = new RelayCommand((param) =>
                    {
                        String path = "";

                        // The command parameter is a key string from the view; a null or unknown
                        // key matches no case and leaves path empty.
                        switch ((String)param)
                        {
                            // Reading through the properties applies their defaults, so a cleared
                            // setting still opens its default folder.
                            case "SPI": path = SPIPath; break;
                            case "GOL": path = GOLPath; break;
                            case "POD": path = PODPath; break;
                            case "MFP": path = MFPPath; break;
                            case "VHD": path = VhdPath; break;
                            case "MagUI_Doc": path = MagUiDocPath; break;
                            case "Switch_Doc": path = ValvalinControlDocPath; break;
                            case "Scripts_Doc": path = ScriptsDocPath; break;
                        }

                        // An empty path is only reachable here through an unknown key, since the
                        // getters never return an empty value.
                        if (path == null || path.Count() == 0)
                        {
                            Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Error, "No path specified...");
                            return;
                        }

                        if (!Directory.Exists(path))
                        {
                            // CreateDirectory also creates any missing parent folders, so the
                            // folder can be opened even before anything is placed there.
                            Directory.CreateDirectory(path);                            
                        }
                        // Starting a folder path hands it to the Windows shell, which opens it in
                        // a file window.
                        Process.Start(path);


                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _OpenFolder;
            }
        }

        #endregion

        #region Constructor

        public PackagerViewModel(ValvalinViewModel mvm, PackagingOptions data)
        {
            Mvm = mvm;

            Data = data;
            // Forwards every log message from PackagingOptions to the logger, with trailing
            // whitespace such as line breaks removed.
            Data.LogEvent += (log, tokens) => Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, log.TrimEnd(), tokens);

            #region Set Default Locations

            // The right side reads the raw settings, not the getters, so an empty setting stays
            // empty here; defaults are applied on the first read of each property.
            SPIPath = Properties.Settings.Default.PackagingSPIPath;
            GOLPath = Properties.Settings.Default.PackagingGOLPath;
            PODPath = Properties.Settings.Default.PackagingPODPath;
            MFPPath = Properties.Settings.Default.PackagingMFPPath;
            VhdPath = Properties.Settings.Default.PackagingVHDPath;
            MagUiDocPath = Properties.Settings.Default.PackagingMagUiDocPath;
            ValvalinControlDocPath = Properties.Settings.Default.PackagingSwitchDocPath;
            ScriptsDocPath = Properties.Settings.Default.PackagingScriptDocPath;

            // Must come before CurrentTemplate is set below, because the CurrentTemplate setter
            // puts this version into PackageName.
            MagUiVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;


            // Built after the paths and version are set and before the templates, with this
            // instance passed in as parent.
            MultiFilePackageVM = new MultiFilePackageViewModel(mvm, this);

            FirmwareInjectorVM = new FirmwareInjectorViewModel(mvm, this);

            #region Get Version of ValvalinControl

            if (File.Exists(Constants.ApplicationPath + "ValvalinControl.exe"))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Constants.ApplicationPath + "ValvalinControl.exe");
                MelveViaVersion = new System.Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
            }
            else
            {
                MelveViaVersion = new System.Version(0, 0, 0, 0);
            }
            #endregion


            #endregion


            Templates = new ObservableCollection<PackageTemplateViewModel>();

            // Each template view model gets this instance and the same PackagingOptions.
            foreach (PackagingTemplate pt in data.Templates)
            {
                Templates.Add(new PackageTemplateViewModel(this, data, pt));
            }

            // With no templates, CurrentTemplate stays null and PackageName is never filled in.
            if (Templates.Count() > 0)
            {
                CurrentTemplate = Templates[0];
            }


        }
        #endregion

    }//End of Class PackagerViewModel

}//End of namespace ObvaVo.MagUI.ViewModel
