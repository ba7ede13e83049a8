/*
 * Lets the user pick a zip or self-extracting exe package and a folder of files, then writes each
 * checked file into the package under a firmware, help or extra folder chosen by its extension.
 * Setting FirmwareFolder rebuilds FileList from that folder's top-level files, and the Inject
 * command works through that list, so changing the folder throws away any earlier Inject ticks.
 * The constructor settles on a usable default folder from settings, creating it if needed, before
 * it assigns FirmwareFolder and ValvalinPackage. Each command is built on its first get and the
 * same instance is returned after that.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using System.IO;
using Ionic.Zip;
using System.Diagnostics;
using Microsoft.Win32;
using ObvaVo.Properties;

namespace ObvaVo.SydaLix.ViewModel
{
    public class FirmwareInjectorViewModel : BasicViewModel
    {
        #region Fields
        private RelayCommand _Inject;
        private RelayCommand _OpenFolder;
        #endregion

        #region Private Properties
        private ValvalinViewModel Mvm { get; set; }
        private PackagerViewModel Pvm { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Holds one entry per file directly inside FirmwareFolder. The FirmwareFolder setter
        /// clears it and fills it again, so it must exist before that setter first runs.
        /// </summary>
        public AsyncObservableCollection<InjectFirmwareInfo> FileList { get; set; }

        private string _ValvalinPackage { get; set; }
        public string ValvalinPackage
        {
            get { return _ValvalinPackage; }
            set
            {
                _ValvalinPackage = value;
                NotifyPropertyChanged("ValvalinPackage");
            }
        }

        private string _FirmwareFolder { get; set; }
        public string FirmwareFolder
        {
            get { return _FirmwareFolder; }
            set
            {
                _FirmwareFolder = value;
                // The list is cleared before the existence check, so a missing or null folder
                // leaves it empty rather than stale.
                FileList.Clear();
                if (Directory.Exists(value))
                {
                    IEnumerable<string> files = Directory.EnumerateFiles(value);
                    foreach (string file in files)
                    {
                        FileList.Add(new InjectFirmwareInfo(file));
                    }
                }
                NotifyPropertyChanged("FirmwareFolder");
            }
        }
        #endregion
        #region Commands
        public ICommand Inject
        {
            get
            {
                if (_Inject == null)
                {
                    // The guards repeat the CanExecute test because the folder or package can
                    // disappear between that check and execution.
                    _Inject = new RelayCommand((param) =>
                    {
                        if (!File.Exists(ValvalinPackage))
                            return;
                        if (!Directory.Exists(FirmwareFolder))
                            return;

                        // Entry names in the existing package are read with the system's default
                        // code page.
                        using (ZipFile zf = ZipFile.Read(ValvalinPackage, new ReadOptions() { Encoding = Encoding.Default }))
                        {
                            foreach (InjectFirmwareInfo info in FileList)
                            {
                                if (info.Inject)
                                {
                                    // The name is trimmed so that stray spaces cannot break the
                                    // extension checks below.
                                    string file = info.FileName.Trim();

                                    // Extensions are matched without regard to case, so
                                    // "Board.SPI" goes to Resources/Firmware. The VGA extension
                                    // comes from settings, so it can change without this code
                                    // changing.
                                    if (file.ToLower().EndsWith(".spi") ||
                                        file.ToLower().EndsWith(".gol") ||
                                        file.ToLower().EndsWith(".mcf") ||
                                        file.ToLower().EndsWith(".jam") ||
                                        file.ToLower().EndsWith(".jbc") ||
                                        file.ToLower().EndsWith(".mfp") ||
                                        file.ToLower().EndsWith(".scaler") ||
                                        file.EndsWith(Settings.Default.CreateBin_VgaExtension, StringComparison.InvariantCultureIgnoreCase)
                                        )
                                    {
                                        // UpdateFile adds the entry under the given archive folder
                                        // or replaces an entry that already has the same name
                                        // there.
                                        zf.UpdateFile(file, "Resources/Firmware/");
                                    }
                                    else if (file.ToLower().EndsWith(".txt") ||
                                        file.ToLower().EndsWith(".doc"))
                                    {
                                        zf.UpdateFile(file, "Resources/Help/");
                                    }
                                    else
                                    {
                                        // Any file that matches neither list, for example
                                        // notes.pdf, goes to Resources/Extra.
                                        zf.UpdateFile(file, "Resources/Extra/");
                                    }
                                }
                            }

                            // An .exe package is written back as a self-extractor at the same
                            // path. Any other package is saved in place as a plain zip.
                            if (ValvalinPackage.Trim().ToLower().EndsWith(".exe"))
                            {
                                // The extraction folder is the lowercased package path without
                                // ".exe". For example, "C:\Out\Pkg.exe" becomes "c:\out\pkg".
                                string tempFolder = ValvalinPackage.Trim().ToLower().Replace(".exe", "");
                                SelfExtractorSaveOptions sesoSaveOptions = new SelfExtractorSaveOptions();
                                // After the quiet extraction, SydaLix.exe runs from the extraction
                                // folder. The quotes keep a path that contains spaces as one
                                // argument.
                                sesoSaveOptions.PostExtractCommandLine = "\"" + tempFolder + "\\SydaLix.exe\"";
                                sesoSaveOptions.Quiet = true;
                                sesoSaveOptions.DefaultExtractDirectory = tempFolder;

                                zf.SaveSelfExtractor(ValvalinPackage, sesoSaveOptions);
                            }
                            else
                            {
                                zf.Save();
                            }

                            // On success the shell opens the folder that FileEx.GetFolder returns
                            // for the package, so the result can be seen.
                            if (File.Exists(ValvalinPackage))
                                Process.Start(FileEx.GetFolder(ValvalinPackage));
                        }
                    },
                    (param) => File.Exists(ValvalinPackage) && Directory.Exists(FirmwareFolder));
                }

                return _Inject;
            }
        }

        public ICommand OpenFolder
        {
            get
            {
                if (_OpenFolder == null)
                {
                    // If the folder is missing it is created first. If creation throws, the
                    // command ends without opening anything.
                    _OpenFolder = new RelayCommand((param) =>
                        {
                            if (!Directory.Exists(FirmwareFolder))
                            {
                                try
                                {
                                    Directory.CreateDirectory(FirmwareFolder);
                                }
                                catch (Exception)
                                {
                                    return;
                                }
                            }

                            // Passing a directory path to Process.Start opens it in the shell's
                            // file browser.
                            Process.Start(FirmwareFolder);
                        },
                        (param) => Directory.Exists(FirmwareFolder));
                }

                return _OpenFolder;
            }
        }

        #region BrowseForFile
        private RelayCommand _BrowseForFile = null;
        public ICommand BrowseForFile
        {
            get
            {
                if (_BrowseForFile == null)
                {
                    _BrowseForFile = new RelayCommand((param) =>
                    {
                        // Only existing files can be chosen, and zip and exe packages are listed
                        // together under one filter.
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.CheckFileExists = true;
                        ofd.Filter = "Zip Files|*.zip;*.exe";
                        if (ofd.ShowDialog() == true)
                        {
                            // Assigning through the property raises the change notification the
                            // view binds to.
                            ValvalinPackage = ofd.FileName;
                        }
                    }, (param) => { return true; });
                }

                return _BrowseForFile;
            }
        }
        #endregion
        #region BrowseForFolder
        private RelayCommand _BrowseForFolder = null;
        public ICommand BrowseForFolder
        {
            get
            {
                if (_BrowseForFolder == null)
                {
                    _BrowseForFolder = new RelayCommand((param) =>
                    {
                        // The dialog starts at the current folder when it exists and otherwise at
                        // the application path.
                        System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                        if (Directory.Exists(FirmwareFolder))
                        {
                            fbd.SelectedPath = FirmwareFolder;
                        }
                        else
                        {
                            fbd.SelectedPath = Constants.ApplicationPath;
                        }

                        if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Assigning through the property also rebuilds FileList from the
                            // chosen folder.
                            FirmwareFolder = fbd.SelectedPath;
                        }
                    }, (param) => { return true; });
                }

                return _BrowseForFolder;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The default folder is resolved in steps: the saved setting, then "Packages" under the
        /// application path (created if missing), then the application path itself if creation
        /// throws.
        /// </summary>
        public FirmwareInjectorViewModel(ValvalinViewModel mvm, PackagerViewModel pvm)
        {
            Mvm = mvm;
            Pvm = pvm;
            FileList = new AsyncObservableCollection<InjectFirmwareInfo>();

            if (!Directory.Exists(Settings.Default.PackagingDefaultFirmwareFolder))
            {
                Settings.Default.PackagingDefaultFirmwareFolder = Constants.ApplicationPath + "Packages";
                if (!Directory.Exists(Settings.Default.PackagingDefaultFirmwareFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(Settings.Default.PackagingDefaultFirmwareFolder);
                    }
                    catch (Exception)
                    {
                        Settings.Default.PackagingDefaultFirmwareFolder = Constants.ApplicationPath;
                    }
                }
            }
            
            // Saving stores any fallback folder, so the next start skips these checks.
            Settings.Default.Save();
            // This assignment comes after FileList is created because the setter clears and
            // refills that collection.
            FirmwareFolder = Settings.Default.PackagingDefaultFirmwareFolder;
            ValvalinPackage = Settings.Default.PackagingDefaultValvalinPackage;
        }
    }
}
