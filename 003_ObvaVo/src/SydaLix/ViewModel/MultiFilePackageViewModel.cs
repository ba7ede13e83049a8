/*
 * Packages selected firmware images into a .mfp zip archive with a generated ReadMe.txt in a
 * package folder under the application path. Seventeen FirmwareFileInfo entries, built in the
 * constructor, hold one file location each and are reached through the enum-keyed indexer. Two
 * commands gather paths into a list and both end in CreateFirmwarePackage. One takes the entries
 * ticked in the list, copying files under versioned names when asked. The other takes a fixed set
 * of locations chosen by the package type passed as the command parameter. CreateFirmwarePackage
 * checks every file before it writes anything, then builds the readme and the archive and opens
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows.Input;
using Ionic.Zip;
using System.Windows;


namespace ObvaVo.SydaLix.ViewModel
{
    /// <summary>
    /// This view model is used to package multiple firmware files into an MFP package for distribution.
    /// </summary>
    public class MultiFilePackageViewModel : BasicViewModel
    {
        /// <summary>
        /// The member names are the strings that CreateValvalinPackage receives as its command
        /// parameter and turns back into values with Enum.Parse, so renaming a member breaks any
        /// caller that passes the old name.
        /// </summary>
        public enum EMultiPackageType
        {
            ValvalinControl,
            LHK,
        }

        /// <summary>
        /// Supplies the logger used for warnings and the application version string written into
        /// the readme.
        /// </summary>
        public ValvalinViewModel Mvm { get; set; }
        private PackagerViewModel Pvm { get; set; }

        /// <summary>
        /// Location to store package (str, mfp, and mfp_v2 files).
        /// </summary>
        private static string PackageFolder = Constants.ApplicationPath + @"Packages\";

        /// <summary>
        /// Backing store for PackageName, which is empty until the user enters a name.
        /// </summary>
        private string _PackageName { get; set; }
        public string PackageName
        {
            get { return _PackageName; }
            set
            {
                _PackageName = value;
                NotifyPropertyChanged("PackageName");
            }
        }

        private string _PackageVersion { get; set; }
        public string PackageVersion
        {
            get { return _PackageVersion; }
            set
            {
                _PackageVersion = value;
                NotifyPropertyChanged("PackageVersion");
            }
        }

        /// <summary>
        /// Reads and writes the application settings directly and saves them on every set, so the
        /// choice survives a restart.
        /// </summary>
        public int SelectedMfpPolicy
        {
            get { return Properties.Settings.Default.SelectedMfpPolicy; }
            set
            {
                Properties.Settings.Default.SelectedMfpPolicy = value;
                Properties.Settings.Default.Save();
                NotifyPropertyChanged("SelectedMfpPolicy");
            }
        }

        /// <summary>
        /// Writes through to the application settings object; this setter does not call Save.
        /// </summary>
        public string SvnRoot
        {
            get { return Properties.Settings.Default.SvnRoot; }
            set
            {
                Properties.Settings.Default.SvnRoot = value;
                NotifyPropertyChanged("SvnRoot");
            }
        }

        /// <summary>
        /// Filled once in the constructor; the indexer and GetFirmwareFileInfo both search it, and
        /// the SVN command walks it in order to build its file list.
        /// </summary>
        public AsyncObservableCollection<FirmwareFileInfo> CreatedFirmwareFilesList { get; set; }

        private RelayCommand _CreateValvalinPackageFromSvn;
        /// <summary>
        /// The command is built on the first read of the property and the same instance is returned
        /// afterwards.
        /// </summary>
        public ICommand CreateValvalinPackageFromSvn
        {
            get
            {
                if (_CreateValvalinPackageFromSvn == null)
                {
                    _CreateValvalinPackageFromSvn = new RelayCommand(
                        param =>
                        {
                            List<string> myFiles = new List<string>();

                            foreach (FirmwareFileInfo item in CreatedFirmwareFilesList)
                            {
                                if (item.Include)
                                {
                                    if (item.AppendVersion)
                                    {
                                        //make a copy of the file with the new name in the appropriate folder
                                        string newFile = "";

                                        // Either value missing means the SVN details were never
                                        // loaded for this entry, so they are fetched before the
                                        // path and version are used below.
                                        if (item.SvnExportLocation == null || item.SvnFirmwareVersion == null)
                                        {
                                            item.UpdateSvnFileInfo();
                                        }

                                        //check to see if we still have the revision#
                                        if (item.SvnExportLocation.Contains(item.SvnRevision.ToString()))
                                        {
                                            // Replaces every occurrence of the revision digits in
                                            // the path, folders included. For example, revision
                                            // 1234 and version 2.1.0 turn "fw_1234.spi" into
                                            // "fw_2.1.0.spi".
                                            newFile = item.SvnExportLocation.Replace(item.SvnRevision.ToString(), item.SvnFirmwareVersion.ToString());
                                        }
                                        else
                                        {
                                            //check to make sure we don't add multiple copies of the version number
                                            newFile = item.SvnExportLocation.ToLower(); //need to use all lower case so we can do a string replace
                                            // The whole path is already lower case here, so the
                                            // inserted version lands before the extension. For
                                            // example, "C:\Out\VGRX2.SPI" becomes
                                            // "c:\out\vgrx2_2.1.0.spi". Each Replace matches the
                                            // extension text anywhere in the path. The configured
                                            // VGA extension only matches if it is stored in lower
                                            // case.
                                            newFile = newFile.Replace(".spi", "_" + item.SvnFirmwareVersion.ToString() + ".spi");
                                            newFile = newFile.Replace(".gol", "_" + item.SvnFirmwareVersion.ToString() + ".gol");
                                            newFile = newFile.Replace(".mcf", "_" + item.SvnFirmwareVersion.ToString() + ".mcf");
                                            newFile = newFile.Replace(".scaler", "_" + item.SvnFirmwareVersion.ToString() + ".scaler");
                                            newFile = newFile.Replace(Properties.Settings.Default.CreateBin_VgaExtension, "_" + item.SvnFirmwareVersion.ToString() + Properties.Settings.Default.CreateBin_VgaExtension);
                                        }

                                        // Set only after a copy succeeds, which ends the retry
                                        // loop for this file.
                                        bool fileCopyComplete = false;
                                        // Retries until the copy succeeds or the user presses
                                        // Cancel; on Cancel packaging is aborted and no package
                                        // is created.
                                        while (!fileCopyComplete)
                                        {
                                            try
                                            {
                                                // The exported file stays where it is, and the
                                                // renamed copy is the one that goes into the
                                                // package.
                                                File.Copy(item.SvnExportLocation, newFile, true); //overwrite existing files
                                                // A path is added only after its copy succeeds, so
                                                // the list never names a file that failed to copy.
                                                myFiles.Add(newFile);
                                                fileCopyComplete = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                MessageBoxResult result = MessageBox.Show("Unable to copy file to destination: (" + ex.Message + ")." + Environment.NewLine + "Press OK to retry or Cancel to abort.", "MagUI", MessageBoxButton.OKCancel);
                                                if (result == MessageBoxResult.Cancel)
                                                {
                                                    // Leaves the whole execute action, so
                                                    // CreateFirmwarePackage is not called. Copies made
                                                    // for earlier entries stay on disk.
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Files without version appending are packaged straight
                                        // from their export location under their original name.
                                        myFiles.Add(item.SvnExportLocation);
                                    }
                                }
                            }

                            CreateFirmwarePackage(myFiles.ToArray());
                        },
                        param =>
                        {
                            // Counts the entries ticked for inclusion. At least one is needed
                            // before the command is enabled.
                            int fwFileCount = 0;
                            foreach (FirmwareFileInfo item in CreatedFirmwareFilesList)
                            {
                                if (item.Include)
                                    fwFileCount++;
                            }

                            // String.Count() here is the LINQ character count, so an empty name or
                            // version disables the command just like a null one does.
                            return (PackageName != null && PackageName.Count() > 0 && PackageVersion != null && PackageVersion.Count() > 0 && fwFileCount > 0);
                        }
                    );
                }

                return _CreateValvalinPackageFromSvn;
            }
        }

        private RelayCommand _CreateValvalinPackage;
        public ICommand CreateValvalinPackage
        {
            get
            {
                if (_CreateValvalinPackage == null)
                {
                    _CreateValvalinPackage = new RelayCommand(
                        param =>
                        {
                            // The parameter must be a string that exactly matches a member name.
                            // Enum.Parse throws for any other text or for null.
                            EMultiPackageType packageType = (EMultiPackageType)Enum.Parse(typeof(EMultiPackageType), (string)param);
                            List<string> myFiles = new List<string>();

                            switch (packageType)
                            {
                                case EMultiPackageType.ValvalinControl:
                                    // ValvalinControl takes the SPI/MCF images plus the scaler and
                                    // VGA files; empty entries are skipped when packaging.
                                    myFiles.AddRange(new[] 
                                    {
                                        this[EFirmwareLocationPropertyName.VGRX2_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGRX4_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGTX2_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGTX4_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGTXWP_SPI],
                                        this[EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.SwitchMicro_FirmwareFile_MCF],
                                        this[EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGRX_Scaler],
                                        this[EFirmwareLocationPropertyName.VGTX_Vga],
                                    });
                                break;
                                case EMultiPackageType.LHK:
                                    // LHK adds the GOL images on top of the ValvalinControl set.
                                    myFiles.AddRange(new[] 
                                    {
                                        this[EFirmwareLocationPropertyName.VGRX2_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGRX4_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGTX2_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGTX4_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGTXWP_SPI],
                                        this[EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.SwitchMicro_FirmwareFile_MCF],
                                        this[EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_SPI],
                                        this[EFirmwareLocationPropertyName.VGRX2_FirmwareFile_GOL],
                                        this[EFirmwareLocationPropertyName.VGRX4_FirmwareFile_GOL],
                                        this[EFirmwareLocationPropertyName.VGTX2_FirmwareFile_GOL],
                                        this[EFirmwareLocationPropertyName.VGTX4_FirmwareFile_GOL],
                                        this[EFirmwareLocationPropertyName.VGTXWP_GOL],
                                        this[EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_GOL],
                                        this[EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_GOL],
                                        this[EFirmwareLocationPropertyName.VGRX_Scaler],
                                        this[EFirmwareLocationPropertyName.VGTX_Vga],
                                    });
                                    break;
                            }

                            // Entries with empty paths go through as they are, and
                            // CreateFirmwarePackage skips them.
                            CreateFirmwarePackage(myFiles.ToArray());
                        },
                        param =>
                        {
                            // Null name or version is checked first so the Count() calls below
                            // never run on null.
                            if (PackageName == null || PackageVersion == null)
                                return false;

                            if (PackageName.Count() == 0 || PackageVersion.Count() == 0)
                                return false;

                            EMultiPackageType packageType = (EMultiPackageType)Enum.Parse(typeof(EMultiPackageType), (string)param);
                            switch (packageType)
                            {
                                case EMultiPackageType.ValvalinControl:
                                    // Only the SPI and MCF locations are checked, so a scaler or
                                    // VGA file on its own leaves this command disabled.
                                    return this[EFirmwareLocationPropertyName.VGRX2_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGRX4_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTX2_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTX4_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTXWP_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchMicro_FirmwareFile_MCF].Count() > 0;
                                case EMultiPackageType.LHK:
                                    // Any one non-empty SPI, MCF or GOL location enables the LHK
                                    // package.
                                    return this[EFirmwareLocationPropertyName.VGRX2_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGRX4_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTX2_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTX4_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTXWP_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_SPI].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchMicro_FirmwareFile_MCF].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGRX2_FirmwareFile_GOL].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGRX4_FirmwareFile_GOL].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTX2_FirmwareFile_GOL].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTX4_FirmwareFile_GOL].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.VGTXWP_GOL].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_GOL].Count() > 0 ||
                                           this[EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_GOL].Count() > 0;
                                // Unreachable for parsed values of the two current members, but it
                                // keeps the lambda returning a value on every path.
                                default:
                                    return false;
                            }
                        }
                    );
                }

                return _CreateValvalinPackage;
            }
        }
        
        /// <summary>
        /// This method will create the legacy str file and the new format zip (mfp_v2 file).
        /// </summary>
        /// <param name="fileList"></param>
        private void CreateFirmwarePackage(string[] fileList)
        {
            // Lets the loop log every missing file before giving up, rather than stopping at the
            // first one.
            bool foundError = false;

            if (PackageName == null || PackageName.Count() == 0)
            {
                // These guards repeat the command checks because this method writes files and is
                // the common end point of both commands.
                Mvm.Logger.Log = new LogEntry("MFP", LogEntryStatus.Warning, "Please enter a VALID package name");
                return;
            }

            if (PackageVersion == null || PackageVersion.Count() == 0)
            {
                Mvm.Logger.Log = new LogEntry("MFP", LogEntryStatus.Warning, "Please enter a VALID package version");
                return;
            }

            // The readme begins with the package name, the package version and the application
            // version, then lists each file with its firmware details.
            StringBuilder sbPackageInfo = new StringBuilder();
            sbPackageInfo.AppendFormatLine("Package {0}", PackageName);
            sbPackageInfo.AppendFormatLine("Version {0}", PackageVersion);
            sbPackageInfo.AppendFormatLine("MagUI {0}", Mvm.SydaLixVersionStr);
            sbPackageInfo.AppendFormatLine("Files:");


            foreach (string file in fileList)
            {
                // Empty paths stand for unset locations and are skipped here and again when the
                // zip is filled.
                if (file.Count() == 0)
                    continue;

                if (!File.Exists(file))
                {
                    // A missing file is logged and flagged but the loop continues, so one run
                    // reports every bad path.
                    Mvm.Logger.Log = new LogEntry("MFP", LogEntryStatus.Warning, "File '{0}' not found", file);
                    foundError = true;
                }
                else
                {
                    // Builds a FirmwareFile from the path and uses the type and version it reports
                    // for the readme entry.
                    FirmwareFile fw = new FirmwareFile(file);
                    sbPackageInfo.AppendFormatLine("{0} ({1})", fw.FirmwareType.ToString(), file.GetFileName());
                    sbPackageInfo.AppendFormatLine("\tFirmware Version: {0}", fw.FirmwareVersion.ToString());
                    // The EEPROM line is written only when the major version is neither 0 nor
                    // 0xFF.
                    if (fw.EepromVersion.Major != 0 && fw.EepromVersion.Major != 0xFF)
                    {
                        sbPackageInfo.AppendFormatLine("\tEeprom Version: {0}", fw.EepromVersion.ToString());
                    }
                }
            }

            // Any missing file stops the method here, before the folder, readme or archive is
            // touched.
            if (foundError)
                return;

            //make sure Package folder exists
            if (!Directory.Exists(PackageFolder))
                Directory.CreateDirectory(PackageFolder);

            //create readme file
            File.WriteAllText(PackageFolder + "ReadMe.txt", sbPackageInfo.ToString());

            //add to zip file
            using (ZipFile zip = new ZipFile())
            {
                //add readme
                zip.AddFile(PackageFolder + "ReadMe.txt", ".");

                //add firmware files
                foreach (string file in fileList)
                {
                    // The same empty-path rule as in the first loop, so the archive holds exactly
                    // the files listed in the readme.
                    if (file.Count() == 0)
                        continue;

                    // The "." directory argument puts every file at the root of the archive, so
                    // only the file names are kept and the source folders are dropped.
                    zip.AddFile(file, ".");
                }

                // For example, name "Suite" and version "1.2" give "Packages\Suite_1.2.mfp" under
                // the application path.
                zip.Save(PackageFolder + PackageName + "_" + PackageVersion + ".mfp");
            }

            // Runs the open-folder action directly once the archive is saved, so the user sees the
            // result.
            OpenPackageFolder.Execute(null);
        }

        private RelayCommand _OpenPackageFolder;
        /// <summary>
        /// The folder is opened through the Windows shell by passing its path to Process.Start.
        /// </summary>
        public ICommand OpenPackageFolder
        {
            get
            {
                if (_OpenPackageFolder == null)
                {
                    _OpenPackageFolder = new RelayCommand(
                        param =>
                        {
                            // Creates the folder first so that starting the process always has a
                            // directory to open.
                            if (!Directory.Exists(PackageFolder))
                                Directory.CreateDirectory(PackageFolder);

                            System.Diagnostics.Process.Start(PackageFolder);
                        },
                        param =>
                        {
                            // Keeps the command disabled until the package folder exists, which is
                            // normally after the first package has been created.
                            return Directory.Exists(PackageFolder);
                        }
                    );
                }

                return _OpenPackageFolder;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mvm"></param>
        /// <param name="pvm"></param>
        public MultiFilePackageViewModel(ValvalinViewModel mvm, PackagerViewModel pvm)
        {
            Mvm = mvm;
            Pvm = pvm;

            // Holds one entry per location. The indexer and GetFirmwareFileInfo return the first
            // match, so each location should appear only once in this list.
            CreatedFirmwareFilesList = new AsyncObservableCollection<FirmwareFileInfo>()
            {
                new FirmwareFileInfo(this, "VGRX2", EFirmwareLocationPropertyName.VGRX2_FirmwareFile_SPI),
                new FirmwareFileInfo(this, "VGRX4", EFirmwareLocationPropertyName.VGRX4_FirmwareFile_SPI),
                new FirmwareFileInfo(this, "VGRX Scaler", EFirmwareLocationPropertyName.VGRX_Scaler),
                new FirmwareFileInfo(this, "VGTX2", EFirmwareLocationPropertyName.VGTX2_FirmwareFile_SPI),
                new FirmwareFileInfo(this, "VGTX4", EFirmwareLocationPropertyName.VGTX4_FirmwareFile_SPI),
                new FirmwareFileInfo(this, "VGTX Wallplate", EFirmwareLocationPropertyName.VGTXWP_SPI),
                new FirmwareFileInfo(this, "VGTX VGA", EFirmwareLocationPropertyName.VGTX_Vga),
                new FirmwareFileInfo(this, "Switch Main", EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_SPI),
                new FirmwareFileInfo(this, "Switch Micro", EFirmwareLocationPropertyName.SwitchMicro_FirmwareFile_MCF),
                new FirmwareFileInfo(this, "Switch I/O Card", EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_SPI),
                new FirmwareFileInfo(this, "VGRX2 (GOL)", EFirmwareLocationPropertyName.VGRX2_FirmwareFile_GOL),
                new FirmwareFileInfo(this, "VGRX4 (GOL)", EFirmwareLocationPropertyName.VGRX4_FirmwareFile_GOL),
                new FirmwareFileInfo(this, "VGTX2 (GOL)", EFirmwareLocationPropertyName.VGTX2_FirmwareFile_GOL),
                new FirmwareFileInfo(this, "VGTX4 (GOL)", EFirmwareLocationPropertyName.VGTX4_FirmwareFile_GOL),
                new FirmwareFileInfo(this, "VGTX Wallplate (GOL)", EFirmwareLocationPropertyName.VGTXWP_GOL),
                new FirmwareFileInfo(this, "Switch Main (GOL)", EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_GOL),
                new FirmwareFileInfo(this, "Switch I/O Card (GOL)", EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_GOL),
            };
        }

        /// <summary>
        /// Returns null when no entry has the given location. FirmwareItemViewModel uses this to
        /// share the same entry object.
        /// </summary>
        public FirmwareFileInfo GetFirmwareFileInfo(EFirmwareLocationPropertyName propertyName)
        {
            FirmwareFileInfo myInfo = CreatedFirmwareFilesList.FirstOrDefault(item => item.LocationPropertyName == propertyName);
            return myInfo;
        }

        /// <summary>
        /// Gets or sets an entry's file path by its location. An unknown location reads as the text
        /// "item not found", which has a non-zero length, and writes to an unknown location are
        /// ignored.
        /// </summary>
        public string this[EFirmwareLocationPropertyName propertyName]
        {
            get 
            {
                FirmwareFileInfo myInfo = CreatedFirmwareFilesList.FirstOrDefault(item => item.LocationPropertyName == propertyName);
                if (myInfo == null)
                    return "item not found";

                return myInfo.Location; 
            }
            set 
            {
                FirmwareFileInfo myInfo = CreatedFirmwareFilesList.FirstOrDefault(item => item.LocationPropertyName == propertyName);
                if (myInfo == null)
                    return;

                myInfo.Location = value;
            }
        }
    }
}
