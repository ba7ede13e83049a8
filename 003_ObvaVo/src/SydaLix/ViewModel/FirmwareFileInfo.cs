/*
 * Keeps one firmware file slot for packaging: a local file path, a Subversion location and a
 * revision, all stored in the application settings. Each property reads and writes settings
 * entries whose keys come from LocationPropertyName. The Version property reads the local file
 * each time it is asked for. The SvnExport command looks up the revision with svn info when it is
 * 0, then exports the file into the Packages folder under a revision-suffixed name and reads its
 * firmware and EEPROM versions. UpdateSvnFileInfo rebuilds the same export path without running
 * svn, so the two naming steps must stay identical.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace ObvaVo.SydaLix.ViewModel
{
    /// <summary>
    /// One instance per firmware slot; its settings keys are fixed by the enum passed to the
    /// constructor.
    /// </summary>
    public class FirmwareFileInfo : BasicViewModel
    {
        #region Public Fields

        public String Description { get; set; }
        public EFirmwareLocationPropertyName LocationPropertyName { get; set; }

        /// <summary>
        /// Private auto-property used as the backing store for Include; the public setter adds
        /// change notification.
        /// </summary>
        bool _Include { get; set; }
        public bool Include
        {
            get { return _Include; }
            set
            {
                _Include = value;
                NotifyPropertyChanged("Include");
            }
        }

        public String Location
        {
            // The settings indexer is keyed by the enum value's name, so a slot named X reads the
            // setting "X", and its Subversion data reads "Svn_X" and "SvnRev_X"; these entries
            // must exist in the settings with matching types for the casts to work.
            get { return (String)Properties.Settings.Default[LocationPropertyName.ToString()]; }
            set
            {
                Properties.Settings.Default[LocationPropertyName.ToString()] = value;
                NotifyPropertyChanged("Location");
                // Version is computed from Location, so bindings to it are told to refresh
                // whenever the path changes.
                NotifyPropertyChanged("Version");
            }
        }

        public String SvnLocation
        {
            get
            {
                return (String)Properties.Settings.Default["Svn_" + LocationPropertyName.ToString()];
            }
            set
            {
                Properties.Settings.Default["Svn_" + LocationPropertyName.ToString()] = value;
                NotifyPropertyChanged("SvnLocation");
            }
        }

        /// <summary>
        /// Set only by UpdateSvnFileInfo and the SvnExport command; holds the full local path of
        /// the exported file.
        /// </summary>
        public String SvnExportLocation { get; protected set; }

        /// <summary>
        /// Rebuilds the export path from the current SvnLocation and SvnRevision, then reads the
        /// versions from a file already exported there. If reading fails, SvnFirmwareVersion and
        /// SvnEepromVersion keep their previous values, unlike SvnExport, which resets them to
        /// 0.0.0 first.
        /// </summary>
        public void UpdateSvnFileInfo()
        {
            // Path.GetFileName also splits on '/', so a location like "trunk/fw/Main.SPI" gives
            // "main.spi"; lowercasing lets the lowercase extension patterns below match.
            String fileNameTemplate = System.IO.Path.GetFileName(SvnLocation).ToLower();

            // The check for "/Tags/" is case-sensitive. Example: "branches/x/main.spi" at revision
            // 1234 becomes "main_1234.spi"; a path under "/Tags/", or revision 0, keeps the plain
            // name.
            bool addRevsisionSuffix = !SvnLocation.Contains("/Tags/") && SvnRevision > 0;

            if (addRevsisionSuffix)
            {
                // Each Replace acts on every occurrence of the extension text in the name, not
                // only at its end.
                fileNameTemplate = fileNameTemplate.Replace(".spi", "_" + SvnRevision + ".spi");
                fileNameTemplate = fileNameTemplate.Replace(".gol", "_" + SvnRevision + ".gol");
                fileNameTemplate = fileNameTemplate.Replace(".mcf", "_" + SvnRevision + ".mcf");
                fileNameTemplate = fileNameTemplate.Replace(".scaler", "_" + SvnRevision + ".scaler");
                fileNameTemplate = fileNameTemplate.Replace(Properties.Settings.Default.CreateBin_VgaExtension, "_" + SvnRevision + Properties.Settings.Default.CreateBin_VgaExtension);
            }

            // Plain concatenation: the result is ApplicationPath, then "Packages\", then the file
            // name.
            SvnExportLocation = Constants.ApplicationPath + "Packages\\" + fileNameTemplate;

            try
            {
                FirmwareFile firmware = new FirmwareFile(SvnExportLocation);
                SvnFirmwareVersion = firmware.FirmwareVersion;
                SvnEepromVersion = firmware.EepromVersion;
            }
            catch (Exception)
            {
                // Any failure while opening or parsing the file ends here and is only logged.
                Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, "Unable to get firmware info from '{0}'", SvnExportLocation);
            }
        }

        /// <summary>
        /// A value of 0 means the revision is not known yet; SvnExport then asks svn info for it.
        /// </summary>
        public int SvnRevision
        {
            get
            {
                return (int)Properties.Settings.Default["SvnRev_" + LocationPropertyName.ToString()];
            }
            set
            {
                Properties.Settings.Default["SvnRev_" + LocationPropertyName.ToString()] = value;
                NotifyPropertyChanged("SvnRevision");
            }
        }

        bool _AppendVersion { get; set; }
        public bool AppendVersion
        {
            get { return _AppendVersion; }
            set
            {
                _AppendVersion = value;
                NotifyPropertyChanged("AppendVersion");
            }
        }

        /// <summary>
        /// Recomputed on every read by opening and parsing the file at Location; an empty or null
        /// path, or any exception, gives 0.0.0.
        /// </summary>
        public Version Version
        {
            get
            {
                try
                {
                    if (Location == null || Location == "")
                    {
                        return new Version(0, 0, 0);
                    }
                    FirmwareFile firmware = new FirmwareFile(Location);

                    return firmware.FirmwareVersion;
                }
                catch (Exception)
                {
                    return new Version(0, 0, 0);
                }
            }
        }

        Version _SvnFirmwareVersion { get; set; }
        public Version SvnFirmwareVersion
        {
            get { return _SvnFirmwareVersion; }
            set
            {
                _SvnFirmwareVersion = value;
                NotifyPropertyChanged("SvnFirmwareVersion");
            }
        }

        Version _SvnEepromVersion { get; set; }
        public Version SvnEepromVersion
        {
            get { return _SvnEepromVersion; }
            set
            {
                _SvnEepromVersion = value;
                NotifyPropertyChanged("SvnEepromVersion");
            }
        }

        /// <summary>
        /// Provides SvnRoot, which is put in front of SvnLocation, and the logger reached through
        /// Pvm.Mvm.
        /// </summary>
        public MultiFilePackageViewModel Pvm { get; protected set; }

        #endregion

        #region Constructor

        /// <summary>
        /// propertyPath selects the settings entries this slot uses; a new slot starts excluded,
        /// with AppendVersion on.
        /// </summary>
        public FirmwareFileInfo(MultiFilePackageViewModel pvm, String description, EFirmwareLocationPropertyName propertyPath)
        {
            Pvm = pvm;
            Description = description;
            LocationPropertyName = propertyPath;
            Include = false;
            AppendVersion = true;
        }

        #endregion

        #region Browse

        RelayCommand _Browse;
        public ICommand Browse
        {
            get
            {
                if (_Browse == null)
                {
                    _Browse = new RelayCommand((param) =>
                    {
                        OpenFileDialog openFile = new OpenFileDialog();
                        openFile.CheckFileExists = true;
                        openFile.Multiselect = false;

                        // ShowDialog returns a nullable bool, so comparing with true treats cancel
                        // and null alike and leaves Location unchanged.
                        if (openFile.ShowDialog() == true)
                        {
                            Location = openFile.FileName;
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _Browse;
            }
        }
        #endregion

        #region Clear

        RelayCommand _Clear;
        public ICommand Clear
        {
            get
            {
                if (_Clear == null)
                {
                    _Clear = new RelayCommand((param) =>
                    {
                        // Setting an empty path makes Version fall back to 0.0.0 and raises its
                        // change notification.
                        Location = "";
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _Clear;
            }
        }
        #endregion

        #region SvnLocationClear

        RelayCommand _SvnLocationClear;
        public ICommand SvnLocationClear
        {
            get
            {
                if (_SvnLocationClear == null)
                {
                    _SvnLocationClear = new RelayCommand((param) =>
                    {
                        // Resets only the revision, leaving SvnLocation alone, so the next export
                        // asks svn info for the revision again.
                        SvnRevision = 0;
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _SvnLocationClear;
            }
        }
        #endregion

        #region SvnExport

        RelayCommand _SvnExport;
        String SvnExportCommandLineTemplate = "export --force \"{0}{1}{2}\" \"{3}{4}\"";

        public ICommand SvnExport
        {
            get
            {
                if (_SvnExport == null)
                {
                    _SvnExport = new RelayCommand((param) =>
                    {
                        // Cleared first so versions from an earlier export are not shown if this
                        // run fails.
                        SvnFirmwareVersion = new Version(0, 0, 0);
                        SvnEepromVersion = new Version(0, 0, 0);

                        #region Check for command line SVN app
                        // Without the svn command-line tool the command shows a message, opens a
                        // download page in the browser and stops.
                        if (!SvnConsole.IsSupported())
                        {
                            MessageBox.Show("The SVN CommandLine application must first be installed." + Environment.NewLine + "A browser is going to be launched at the main SVN download web page.", "MagUI");
                            Process.Start("http://www.collab.net/downloads/subversion/");
                            return;
                        }
                        #endregion

                        #region Check if there is a revision number already specified, if not, search for it

                        if (SvnRevision == 0)
                        {
                            int revision = 0;
                            // Root and location are joined directly and quoted together, so a path
                            // with spaces stays one argument.
                            String cmd = "info \"" + Pvm.SvnRoot + SvnLocation + "\"";

                            Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, "CMD: 'svn {0}'", cmd);

                            // The first callback gets standard output, the second error output;
                            // SvnRevision is assigned only when SendCommand returns true.
                            if (SvnConsole.SendCommand(cmd, (data) =>
                            {
                                Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, data);

                                if (data.Contains("Revision: "))
                                {
                                    // With RemoveEmptyEntries, a line "Revision: 1234" splits to
                                    // ["1234"], so element 0 parses to 1234; if parsing fails,
                                    // revision stays 0.
                                    String[] dataSplit = data.Split(new String[] { "Revision: " }, StringSplitOptions.RemoveEmptyEntries);
                                    int.TryParse(dataSplit[0], out revision);
                                }
                            },
                            (data) =>
                            {
                                Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, data);
                            }))
                            {
                                SvnRevision = revision;
                            }
                        }
                        #endregion


                        // Same naming rules as UpdateSvnFileInfo; changing one without the other
                        // makes them point at different files.
                        String fileNameTemplate = System.IO.Path.GetFileName(SvnLocation).ToLower();

                        bool addRevsisionSuffix = !SvnLocation.Contains("/Tags/") && SvnRevision > 0;

                        if (addRevsisionSuffix)
                        {
                            fileNameTemplate = fileNameTemplate.Replace(".spi", "_" + SvnRevision + ".spi");
                            fileNameTemplate = fileNameTemplate.Replace(".gol", "_" + SvnRevision + ".gol");
                            fileNameTemplate = fileNameTemplate.Replace(".mcf", "_" + SvnRevision + ".mcf");
                            fileNameTemplate = fileNameTemplate.Replace(".scaler", "_" + SvnRevision + ".scaler");
                            fileNameTemplate = fileNameTemplate.Replace(Properties.Settings.Default.CreateBin_VgaExtension, "_" + SvnRevision + Properties.Settings.Default.CreateBin_VgaExtension);
                        }

                        SvnExportLocation = Constants.ApplicationPath + "Packages\\" + fileNameTemplate;

                        String exportCmd = String.Format(SvnExportCommandLineTemplate,
                                                        Pvm.SvnRoot,
                                                        SvnLocation,
                                                        addRevsisionSuffix ? "@" + SvnRevision : "",
                                                        Constants.ApplicationPath + "Packages\\",
                                                        fileNameTemplate);

                        Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, "CMD: 'svn {0}'", exportCmd);

                        if (SvnConsole.SendCommand(exportCmd, (data) =>
                        {
                            Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, data);
                        },
                        (data) =>
                        {
                            Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, data);
                        }))
                        {
                            // Include is switched on only when the command succeeded and the file
                            // is on disk; otherwise it keeps its value.
                            if (File.Exists(SvnExportLocation))
                                Include = true;
                        }

                        // Runs whatever the export result, so a file left at this path by an
                        // earlier export is still read.
                        try
                        {
                            FirmwareFile firmware = new FirmwareFile(SvnExportLocation);
                            SvnFirmwareVersion = firmware.FirmwareVersion;
                            SvnEepromVersion = firmware.EepromVersion;
                        }
                        catch (Exception)
                        {
                            Pvm.Mvm.Logger.Log = new LogEntry("Packaging", LogEntryStatus.Ok, "Unable to get firmware info from '{0}'", SvnExportLocation);
                        }
                    }, (param) =>
                    {
                        return true;
                    });
                }
                return _SvnExport;
            }
        }
        #endregion

    }//End of Class FirmwareFileInfo

}//End of namespace ObvaVo.MagUI.ViewModel
