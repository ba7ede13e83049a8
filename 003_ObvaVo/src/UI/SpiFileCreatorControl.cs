/*
 * Builds firmware images for several hardware project types, either from this WPF panel or from a
 * static command-line entry point. Picking a project type or a base folder runs Update. Update
 * derives every input and output path from the saved settings, reads the firmware version from a
 * source or text file and the EEPROM version from the first bytes of a binary, colours the status
 * boxes, and enables the create buttons only when those checks pass. The create buttons then call
 * one of three writers: a binary concatenation with padding and a version trailer, a ZIP archive
 * for Scaler and VgaModule, or an MCF text file for SwitchMicro. Paths and versions live in
 * instance fields, so Update must refresh them before any writer reads them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Ionic.Zip;

using FreescaleHelper;

using ObvaVo.Properties;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.UI
{
    public partial class SpiFileCreatorControl : UserControl
    {
        /// <summary>
        /// Project kinds this panel and the command-line entry can build. UpdateFolders replaces
        /// Unknown with Titan. WallPlate is reachable only from
        /// CreateFirmwareFileFromCommandLineV2, where it selects its own version define names; no
        /// combo tag maps to it.
        /// </summary>
        public enum EBinProject
        {
            Unknown = 0,
            Titan = 1,
            Ruby = 2,
            SwitchBackPlane = 3,
            SwitchIoCard = 4,
            SwitchMicro = 5,
            Titan4 = 6,
            Ruby4 = 7,
            Ruby4Router = 8,
            Scaler = 9,
            VgaModule = 10,
            WallPlate = 11,
        }

        /// <summary>
        /// The ValvalinViewModel taken from DataContext. The as-cast yields null if the DataContext
        /// is of another type, and the create path uses this value for logging, installing and
        /// package registration.
        /// </summary>
        private ValvalinViewModel Mvm
        {
            get { return DataContext as ValvalinViewModel; }
        }

        /// <summary>
        /// Result of the last Update. It is true only when the firmware version, EEPROM version and
        /// required-file checks all passed, and it enables or disables both create buttons.
        /// </summary>
        private bool ReadyToWrite { get; set; }
        /// <summary>
        /// The selected project; every path, row visibility and writer choice branches on it. It
        /// starts as Unknown (0) until UpdateFolders or the combo box sets it.
        /// </summary>
        private EBinProject BinProjectType { get; set; }
        private bool InsertBootStrapFirst { get; set; }
        /// <summary>
        /// Full input and output paths that UpdateFolders builds from the settings for the current
        /// project. A case that does not assign one of these fields leaves the value from an
        /// earlier selection in place. For example, after Titan then Scaler, ProjectEepromFile
        /// still holds the Titan EEPROM path, although its row is hidden and the Scaler writer
        /// ignores it.
        /// </summary>
        private string ProjectEepromFile { get; set; }
        private string ProjectDriverFile { get; set; }
        private string ProjectFirmwareFile { get; set; }
        private string ProjectVersionFile { get; set; }
        private string ProjectOutputFile { get; set; }
        private string ProjectHeaderFile { get; set; }
        private string ProjectMiddleFile { get; set; }
        private string ProjectFooterFile { get; set; }
        private string ProjectDetailedOutputFile { get; set; }

        /// <summary>
        /// Last parsed firmware version as product, major, minor, build. The value 255.255.255 with
        /// build 0 means not found; UpdateFirmwareVersion restores it before each parse, and a
        /// successful parse replaces the whole array.
        /// </summary>
        private int[] FirmwareVersion = new int[] { 255, 255, 255, 0 };
        /// <summary>
        /// Last parsed EEPROM version, taken from the first three bytes of the EEPROM file, with
        /// all 255s meaning not found. It is read only for Ruby, Titan and their 4x variants.
        /// </summary>
        private byte[] EepromVersion = new byte[] { 255, 255, 255 };

        public SpiFileCreatorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user pick the project base folder. The dialog opens at the folder stored for
        /// the current project group: Ruby and Titan share one setting, and the three 4x types
        /// share another. A confirmed choice is written back to that same setting, added to the
        /// recently-used list if new, saved, and then applied through UpdateFolders.
        /// </summary>
        private void BrowseDefaultProjectPath_Click(object sender, RoutedEventArgs e)
        {
            var settings = Settings.Default;
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = "Select the base folder of your project hierarchy:";
            // For Unknown or WallPlate no branch matches, so the dialog opens at its default
            // location.
            if (BinProjectType == EBinProject.Ruby || BinProjectType == EBinProject.Titan)
            {
                dialog.SelectedPath = settings.CreateBin_BasePath;
            }
            else if (BinProjectType == EBinProject.Titan4 || BinProjectType == EBinProject.Ruby4 || BinProjectType == EBinProject.Ruby4Router)
            {
                dialog.SelectedPath = settings.CreateBin_Voyager4BasePath;
            }
            else if (BinProjectType == EBinProject.SwitchBackPlane)
            {
                dialog.SelectedPath = settings.CreateBin_SwitchBackPlaneBasePath;
            }
            else if (BinProjectType == EBinProject.SwitchIoCard)
            {
                dialog.SelectedPath = settings.CreateBin_SwitchIoCardBasePath;
            }
            else if (BinProjectType == EBinProject.SwitchMicro)
            {
                dialog.SelectedPath = settings.CreateBin_SwitchMicroBasePath;
            }
            else if (BinProjectType == EBinProject.Scaler)
            {
                dialog.SelectedPath = settings.CreateBin_ScalerBasePath;
            }
            else if (BinProjectType == EBinProject.VgaModule)
            {
                dialog.SelectedPath = settings.CreateBin_VgaBasePath;
            }

            // Cancelling leaves the settings and the current paths untouched.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A trailing backslash is added because UpdateFolders builds every path by plain
                // string concatenation of the base folder and a relative sub-path. For example,
                // D:\Proj becomes D:\Proj\ so that the sub-path joins it correctly.
                string basePath = dialog.SelectedPath + "\\";
                cbDefaultProjectPath.Text = basePath;
                if (BinProjectType == EBinProject.SwitchBackPlane)
                {
                    settings.CreateBin_SwitchBackPlaneBasePath = basePath;
                }
                else if (BinProjectType == EBinProject.SwitchIoCard)
                {
                    settings.CreateBin_SwitchIoCardBasePath = basePath;
                }
                else if (BinProjectType == EBinProject.SwitchMicro)
                {
                    settings.CreateBin_SwitchMicroBasePath = basePath;
                }
                else if (BinProjectType == EBinProject.Ruby || BinProjectType == EBinProject.Titan)
                {
                    settings.CreateBin_BasePath = basePath;
                }
                else if (BinProjectType == EBinProject.Ruby4 || BinProjectType == EBinProject.Titan4 || BinProjectType == EBinProject.Ruby4Router)
                {
                    settings.CreateBin_Voyager4BasePath = basePath;
                }
                else if (BinProjectType == EBinProject.Scaler)
                {
                    settings.CreateBin_ScalerBasePath = basePath;
                }
                else if (BinProjectType == EBinProject.VgaModule)
                {
                    settings.CreateBin_VgaBasePath = basePath;
                }

                // Contains compares exact strings, so the same folder typed with different letter
                // case is stored twice. Items.Refresh re-reads the combo box's item view so that
                // an added entry can appear.
                if (!settings.ProjectsLocationMRU.Contains(basePath))
                {
                    settings.ProjectsLocationMRU.Add(basePath);
                    cbDefaultProjectPath.Items.Refresh();
                }
                // Save persists the settings. The TextChanged handler changes the same settings
                // without saving, so typed paths reach disk only through a Save such as this one.
                settings.Save();
                UpdateFolders();
            }
        }

        /// <summary>
        /// Runs the first full refresh when the control appears; the IsInitialized guard skips it
        /// if InitializeComponent has not finished.
        /// </summary>
        private void UserControl_Loaded(object sender, EventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }
            Update();
        }

        /// <summary>
        /// Maps the selected project to its file paths, shows them, and shows or hides the rows
        /// that apply. It reads only the settings and BinProjectType, and it writes the
        /// Project*File fields that Update's later checks and the create methods read, so it must
        /// run first. Promoting Unknown to Titan here makes Titan the startup default.
        /// </summary>
        private void UpdateFolders()
        {
            var settings = Settings.Default;
            if (BinProjectType == EBinProject.Unknown)
            {
                BinProjectType = EBinProject.Titan;
            }

            switch (BinProjectType)
            {
                // Ruby and Titan share the base folder, bootstrap header and EEPROM file, and
                // differ only in firmware, version source and output name.
                case EBinProject.Ruby:
                    cbDefaultProjectPath.Text = settings.CreateBin_BasePath;
                    ProjectHeaderFile = settings.CreateBin_BasePath + settings.CreateBin_BinPathBootStrap + settings.CreateBin_BinFileBootStrap;
                    ProjectFirmwareFile = settings.CreateBin_BasePath + settings.CreateBin_BinPathRuby + settings.CreateBin_BinFileRuby;
                    ProjectEepromFile = settings.CreateBin_BasePath + settings.CreateBin_BinPathEeprom + settings.CreateBin_BinFileEeprom;
                    ProjectVersionFile = settings.CreateBin_BasePath + settings.CreateBin_MainRubyPath + settings.CreateBin_MainFile;
                    ProjectOutputFile = settings.CreateBin_BasePath + settings.CreateBin_OutputPath + settings.CreateBin_RubyOutputFile;
                    break;
                // Ruby4 and Ruby4Router share every path; they differ only in which version define
                // names FindFirmwareVersion_H looks for. The 4x header name and the RubyQuad and
                // TitanQuad sub-folders are fixed strings rather than settings.
                case EBinProject.Ruby4:
                case EBinProject.Ruby4Router:
                    cbDefaultProjectPath.Text = settings.CreateBin_Voyager4BasePath;
                    ProjectHeaderFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_BinPathBootStrap + "Header4x.bin";
                    ProjectFirmwareFile = settings.CreateBin_Voyager4BasePath + "RubyQuad\\" + settings.CreateBin_BinFileRuby;
                    ProjectEepromFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_BinPathEeprom + settings.CreateBin_BinFileEeprom;
                    ProjectVersionFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_MainRubyPath + settings.CreateBin_MainFile;
                    ProjectOutputFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_OutputPath + settings.CreateBin_Ruby4OutputFile;
                    break;
                case EBinProject.Titan:
                    cbDefaultProjectPath.Text = settings.CreateBin_BasePath;
                    ProjectHeaderFile = settings.CreateBin_BasePath + settings.CreateBin_BinPathBootStrap + settings.CreateBin_BinFileBootStrap;
                    ProjectFirmwareFile = settings.CreateBin_BasePath + settings.CreateBin_BinPathTitan + settings.CreateBin_BinFileTitan;
                    ProjectEepromFile = settings.CreateBin_BasePath + settings.CreateBin_BinPathEeprom + settings.CreateBin_BinFileEeprom;
                    ProjectVersionFile = settings.CreateBin_BasePath + settings.Createbin_MainTitanPath + settings.CreateBin_MainFile;
                    ProjectOutputFile = settings.CreateBin_BasePath + settings.CreateBin_OutputPath + settings.CreateBin_TitanOutputFile;
                    break;
                case EBinProject.Titan4:
                    cbDefaultProjectPath.Text = settings.CreateBin_Voyager4BasePath;
                    ProjectHeaderFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_BinPathBootStrap + "Header4x.bin";
                    ProjectFirmwareFile = settings.CreateBin_Voyager4BasePath + "TitanQuad\\" + settings.CreateBin_BinFileTitan;
                    ProjectEepromFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_BinPathEeprom + settings.CreateBin_BinFileEeprom;
                    ProjectVersionFile = settings.CreateBin_Voyager4BasePath + settings.Createbin_MainTitanPath + settings.CreateBin_MainFile;
                    ProjectOutputFile = settings.CreateBin_Voyager4BasePath + settings.CreateBin_OutputPath + settings.CreateBin_Titan4OutputFile;
                    break;
                // Scaler and VgaModule take their version from a text file next to the firmware,
                // read by FindFirmwareVersion_ScalerOrVga instead of a source header.
                case EBinProject.Scaler:
                    cbDefaultProjectPath.Text = settings.CreateBin_ScalerBasePath;
                    ProjectFirmwareFile = settings.CreateBin_ScalerBasePath + "Scaler\\" + settings.CreateBin_BinFileScaler;
                    ProjectVersionFile = settings.CreateBin_ScalerBasePath + "Scaler\\Revision.txt";
                    ProjectOutputFile = settings.CreateBin_ScalerBasePath + settings.CreateBin_OutputPath + settings.CreateBin_ScalerOutputFile;
                    break;
                case EBinProject.VgaModule:
                    cbDefaultProjectPath.Text = settings.CreateBin_VgaBasePath;
                    ProjectDriverFile = settings.CreateBin_VgaBasePath + settings.CreateBin_VgaDriverFile;
                    ProjectFirmwareFile = settings.CreateBin_VgaBasePath + settings.CreateBin_BinFileVga;
                    ProjectVersionFile = settings.CreateBin_VgaBasePath + "Version.txt";
                    ProjectOutputFile = settings.CreateBin_VgaBasePath + settings.CreateBin_OutputPath + settings.CreateBin_VgaOutputFile;
                    break;
                case EBinProject.SwitchBackPlane:
                    cbDefaultProjectPath.Text = settings.CreateBin_SwitchBackPlaneBasePath;
                    ProjectHeaderFile = settings.CreateBin_SwitchBackPlaneBasePath + settings.CreateBin_SwitchBackPlaneBinPathHeader + settings.CreateBin_SwitchBackPlaneBinFileHeader;
                    ProjectFirmwareFile = settings.CreateBin_SwitchBackPlaneBasePath + settings.CreateBin_SwitchBackPlaneBinPathFirmware + settings.CreateBin_SwitchBackPlaneBinFileFirmware;
                    ProjectVersionFile = settings.CreateBin_SwitchBackPlaneBasePath + settings.CreateBin_SwitchBackPlaneRegisterDefPath + settings.CreateBin_SwitchBackPlaneRegisterDefFile;
                    ProjectOutputFile = settings.CreateBin_SwitchBackPlaneBasePath + settings.CreateBin_OutputPath + settings.CreateBin_SwitchBackPlaneOutputFile;
                    break;
                // SwitchIoCard is the only project with middle and footer pieces. The writer
                // places them between and after two copies of the firmware.
                case EBinProject.SwitchIoCard:
                    cbDefaultProjectPath.Text = settings.CreateBin_SwitchIoCardBasePath;
                    ProjectFirmwareFile = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_SwitchIoCardBinPathFirmware + settings.CreateBin_SwitchIoCardBinFileFirmware;
                    ProjectVersionFile = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_SwitchIoCardRegisterDefPath + settings.CreateBin_SwitchIoCardRegisterDefFile;
                    ProjectHeaderFile = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_SwitchIoCardBinPathHeader + settings.CreateBin_SwitchIoCardBinFileHeader;
                    ProjectMiddleFile = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_SwitchIoCardBinPathMiddle + settings.CreateBin_SwitchIoCardBinFileMiddle;
                    ProjectFooterFile = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_SwitchIoCardBinPathFooter + settings.CreateBin_SwitchIoCardBinFileFooter;
                    ProjectOutputFile = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_OutputPath + settings.CreateBin_SwitchIoCardOutputFile;
                    break;
                // SwitchMicro has no header. Its firmware file is the S19 input that CreateMcfFile
                // converts.
                case EBinProject.SwitchMicro:
                    cbDefaultProjectPath.Text = settings.CreateBin_SwitchMicroBasePath;
                    ProjectFirmwareFile = settings.CreateBin_SwitchMicroBasePath + settings.CreateBin_SwitchMicroBinPathFirmware + settings.CreateBin_SwitchMicroBinFileFirmware;
                    ProjectVersionFile = settings.CreateBin_SwitchMicroBasePath + settings.CreateBin_SwitchMicroMainPath + settings.CreateBin_SwitchMicroMainFile;
                    ProjectOutputFile = settings.CreateBin_SwitchMicroBasePath + settings.CreateBin_OutputPath + settings.CreateBin_SwitchMicroOutputFile;
                    break;
                // WallPlate is the only value that reaches this branch, because Unknown was
                // replaced above.
                default:
                    throw new InvalidEnumArgumentException("Unknown Bin Project");
            }

            tbFirmwareFile.Text = ProjectFirmwareFile;

            // The driver row exists only for VgaModule, whose archive bundles a driver file.
            var driverVisibility = BinProjectType == EBinProject.VgaModule ? Visibility.Visible : Visibility.Collapsed;
            tbDriverName.Visibility = driverVisibility;
            tbDriverFile.Visibility = driverVisibility;
            tbDriverFound.Visibility = driverVisibility;

            // EEPROM rows appear only for Ruby, Titan and their 4x variants. This is the same set
            // for which UpdateEepromVersion checks a file and the create buttons pass addEeprom.
            if (BinProjectType == EBinProject.SwitchBackPlane || BinProjectType == EBinProject.SwitchIoCard || BinProjectType == EBinProject.SwitchMicro || BinProjectType == EBinProject.Scaler || BinProjectType == EBinProject.VgaModule)
            {
                tbEepromLabel.Visibility = Visibility.Collapsed;
                tbEepromFile.Visibility = Visibility.Collapsed;
                tbEepromVersion.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbEepromFile.Text = ProjectEepromFile;
                tbEepromLabel.Visibility = Visibility.Visible;
                tbEepromFile.Visibility = Visibility.Visible;
                tbEepromVersion.Visibility = Visibility.Visible;
            }

            // Header rows are shown for Ruby, Titan, the 4x types, SwitchBackPlane and
            // SwitchIoCard. The SwitchMicro, Scaler and VgaModule writers never take a header.
            var headerVisibility = (BinProjectType == EBinProject.SwitchMicro || BinProjectType == EBinProject.Scaler || BinProjectType == EBinProject.VgaModule) ? Visibility.Collapsed : Visibility.Visible;
            tbHeaderLabel.Visibility = headerVisibility;
            tbHeaderFileLocation.Visibility = headerVisibility;
            tbHeaderFound.Visibility = headerVisibility;

            var middleFooterVisibility = BinProjectType == EBinProject.SwitchIoCard ? Visibility.Visible : Visibility.Collapsed;
            tbMiddleFileLabel.Visibility = middleFooterVisibility;
            tbMiddleFileLocation.Visibility = middleFooterVisibility;
            tbMiddleFound.Visibility = middleFooterVisibility;
            tbFooterFileLabel.Visibility = middleFooterVisibility;
            tbFooterFileLocation.Visibility = middleFooterVisibility;
            tbFooterFound.Visibility = middleFooterVisibility;

            // The version row is always shown. Hidden rows still receive their paths, which may be
            // null or left over from another project.
            tbVersionFileLocation.Visibility = Visibility.Visible;
            tbVersionFileLocation.Text = ProjectVersionFile;
            tbDriverFile.Text = ProjectDriverFile;
            tbHeaderFileLocation.Text = ProjectHeaderFile;
            tbMiddleFileLocation.Text = ProjectMiddleFile;
            tbFooterFileLocation.Text = ProjectFooterFile;
            tbOutputFileLocation.Text = ProjectOutputFile;

            // The output box shows the base output path plus an extension hint; SwitchMicro gets
            // no suffix. The real extension is chosen from the settings in CreateFirmwareFile.
            if (BinProjectType == EBinProject.Scaler)
            {
                tbOutputFileLocation.Text += ".scaler";
            }
            else if (BinProjectType == EBinProject.VgaModule)
            {
                tbOutputFileLocation.Text += settings.CreateBin_VgaExtension;
            }
            else if (BinProjectType != EBinProject.SwitchMicro)
            {
                tbOutputFileLocation.Text += ".spi (or .gol)";
            }
        }

        /// <summary>
        /// Maps the Tag string of the newly selected combo item to a project type and then
        /// refreshes. The IsInitialized guard ignores selection events raised while
        /// InitializeComponent builds the control. A tag not in the list throws
        /// InvalidDataException.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }

            // Only the first added item is used, and the casts require ComboBoxItem entries with
            // string tags.
            var item = (ComboBoxItem)e.AddedItems[0];
            string tag = (string)item.Tag;
            switch (tag)
            {
                case "VG-RX":
                    BinProjectType = EBinProject.Ruby;
                    break;
                case "VG-TX":
                    BinProjectType = EBinProject.Titan;
                    break;
                case "VG-RX4":
                    BinProjectType = EBinProject.Ruby4;
                    break;
                case "VG-RX4 Router":
                    BinProjectType = EBinProject.Ruby4Router;
                    break;
                case "VG-TX4":
                    BinProjectType = EBinProject.Titan4;
                    break;
                case "VG-MATRIX (BackPlane)":
                    BinProjectType = EBinProject.SwitchBackPlane;
                    break;
                case "VG-MATRIX (IoCard)":
                    BinProjectType = EBinProject.SwitchIoCard;
                    break;
                case "VG-MATRIX (Micro)":
                    BinProjectType = EBinProject.SwitchMicro;
                    break;
                case "Scaler":
                    BinProjectType = EBinProject.Scaler;
                    break;
                case "VgaModule":
                    BinProjectType = EBinProject.VgaModule;
                    break;
                default:
                    throw new InvalidDataException("Unknown Bin Project Type");
            }
            Update();
        }

        /// <summary>
        /// Recomputes paths, versions and file checks, then updates the button states and captions.
        /// ReadyToWrite is cleared first so it reads false while the steps run. UpdateFolders must
        /// come first because it sets the paths the three checks read. All three checks run without
        /// short-circuiting, so every status box is refreshed even after one fails.
        /// </summary>
        private void Update()
        {
            if (!IsInitialized)
            {
                return;
            }

            ReadyToWrite = false;
            UpdateFolders();
            bool firmwareVersionOk = UpdateFirmwareVersion();
            bool eepromVersionOk = UpdateEepromVersion();
            bool filesOk = UpdateFileExistence();
            // Header, middle, footer and driver files are not part of this condition. A missing
            // one is only coloured red and does not disable the buttons.
            ReadyToWrite = firmwareVersionOk && eepromVersionOk && filesOk;

            btCreateBinFile.IsEnabled = ReadyToWrite;
            string extension = " (.SPI)";
            if (BinProjectType == EBinProject.SwitchMicro)
            {
                extension = " (.MCF)";
            }
            else if (BinProjectType == EBinProject.Scaler)
            {
                extension = " (.Scaler)";
            }
            else if (BinProjectType == EBinProject.VgaModule)
            {
                extension = " (" + Settings.Default.CreateBin_VgaExtension + ")";
            }
            // The button's Tag holds its base caption, so the extension hint is rebuilt on each
            // call instead of piling up on Content.
            btCreateBinFile.Content = string.Concat(btCreateBinFile.Tag, extension);

            // Golden images put the header first, so the golden button is hidden for the three
            // types whose writers never add one.
            btCreateGoldenBinFile.IsEnabled = ReadyToWrite;
            if (BinProjectType == EBinProject.SwitchMicro || BinProjectType == EBinProject.Scaler || BinProjectType == EBinProject.VgaModule)
            {
                btCreateGoldenBinFile.Visibility = Visibility.Collapsed;
            }
            else
            {
                btCreateGoldenBinFile.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Keeps the base-path setting of the current project group in step with the path box, then
        /// refreshes. A value wrapped in double quotes is unwrapped, so "C:\P\" becomes C:\P\. The
        /// length test leaves a bare pair of quotes untouched, while a one-character value in
        /// quotes becomes that character.
        /// </summary>
        private void tbDefaultProjectPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            var settings = Settings.Default;
            string text = cbDefaultProjectPath.Text;
            if (text.StartsWith("\"") && text.EndsWith("\"") && text.Length > 2)
            {
                cbDefaultProjectPath.Text = text.Substring(1, text.Length - 2);
            }

            if (BinProjectType == EBinProject.SwitchBackPlane)
            {
                settings.CreateBin_SwitchBackPlaneBasePath = cbDefaultProjectPath.Text;
            }
            else if (BinProjectType == EBinProject.SwitchIoCard)
            {
                settings.CreateBin_SwitchIoCardBasePath = cbDefaultProjectPath.Text;
            }
            else if (BinProjectType == EBinProject.SwitchMicro)
            {
                settings.CreateBin_SwitchMicroBasePath = cbDefaultProjectPath.Text;
            }
            else if (BinProjectType == EBinProject.Ruby || BinProjectType == EBinProject.Titan)
            {
                settings.CreateBin_BasePath = cbDefaultProjectPath.Text;
            }
            else if (BinProjectType == EBinProject.Ruby4 || BinProjectType == EBinProject.Titan4 || BinProjectType == EBinProject.Ruby4Router)
            {
                settings.CreateBin_Voyager4BasePath = cbDefaultProjectPath.Text;
            }
            else if (BinProjectType == EBinProject.Scaler)
            {
                settings.CreateBin_ScalerBasePath = cbDefaultProjectPath.Text;
            }
            else if (BinProjectType == EBinProject.VgaModule)
            {
                settings.CreateBin_VgaBasePath = cbDefaultProjectPath.Text;
            }
            Update();
        }

        /// <summary>
        /// Reads the firmware version from ProjectVersionFile into FirmwareVersion and shows it as
        /// four dotted decimals, for example 6.1.10.300. On failure the box turns red and the
        /// method returns false. The not-found values are restored first so that a failed check
        /// cannot leave an older version in the field.
        /// </summary>
        private bool UpdateFirmwareVersion()
        {
            if (!IsInitialized)
            {
                return false;
            }

            FirmwareVersion[0] = FirmwareVersion[1] = FirmwareVersion[2] = 255;
            FirmwareVersion[3] = 0;

            if (!File.Exists(ProjectVersionFile))
            {
                tbFirmwareVersion.Text = "File not found";
                tbFirmwareVersion.Background = Brushes.Red;
                return false;
            }

            //Make sure the file can be opened
            try
            {
                // The reader is opened and disposed at once so that a file that cannot be opened
                // is reported here. Otherwise it would reach the parsers, whose own catch blocks
                // swallow read errors.
                using (var reader = new StreamReader(ProjectVersionFile))
                {
                }
            }
            catch (Exception)
            {
                tbFirmwareVersion.Text = "Error parsing file";
                tbFirmwareVersion.Background = Brushes.Red;
                return false;
            }

            try
            {
                // FindFirmwareVersion returns a new array that replaces the field. The version
                // parsers catch their own errors, so a readable file without the expected lines
                // still lands here and shows 255.255.255.0.
                FirmwareVersion = FindFirmwareVersion(ProjectVersionFile, BinProjectType);
                tbFirmwareVersion.Text = FirmwareVersion[0] + "." + FirmwareVersion[1] + "." + FirmwareVersion[2] + "." + FirmwareVersion[3];
                tbFirmwareVersion.Background = Brushes.LightGreen;
            }
            catch (Exception)
            {
                tbFirmwareVersion.Text = "File not found";
                tbFirmwareVersion.Background = Brushes.Red;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks every candidate path, colours the status boxes, and returns true only when both
        /// the version file and the firmware file exist. File.Exists returns false for a null or
        /// empty path, so a path no project has set yet simply shows red in its hidden row.
        /// </summary>
        private bool UpdateFileExistence()
        {
            bool driverFound = File.Exists(ProjectDriverFile);
            bool versionFound = File.Exists(ProjectVersionFile);
            bool firmwareFound = File.Exists(ProjectFirmwareFile);
            bool headerFound = File.Exists(ProjectHeaderFile);
            bool middleFound = File.Exists(ProjectMiddleFile);
            bool footerFound = File.Exists(ProjectFooterFile);

            tbDriverFound.Background = driverFound ? Brushes.LightGreen : Brushes.Red;
            tbFirmwareFound.Background = firmwareFound ? Brushes.LightGreen : Brushes.Red;
            tbHeaderFound.Background = headerFound ? Brushes.LightGreen : Brushes.Red;
            tbMiddleFound.Background = middleFound ? Brushes.LightGreen : Brushes.Red;
            tbFooterFound.Background = footerFound ? Brushes.LightGreen : Brushes.Red;

            tbDriverFound.Text = driverFound ? "OK" : "File Not Found";
            tbFirmwareFound.Text = firmwareFound ? "OK" : "File Not Found";
            tbHeaderFound.Text = headerFound ? "OK" : "File Not Found";
            tbMiddleFound.Text = middleFound ? "OK" : "File Not Found";
            tbFooterFound.Text = footerFound ? "OK" : "File Not Found";

            return versionFound && firmwareFound;
        }

        /// <summary>
        /// Reads the EEPROM version for the types that carry one. The other five types return true
        /// at once without touching the display, since their EEPROM rows are hidden. The value is
        /// shown as unpadded hex, so bytes 1, 10 and 0 display as 1.A.0, and that same text later
        /// goes into the versioned output file name.
        /// </summary>
        private bool UpdateEepromVersion()
        {
            if (!IsInitialized)
            {
                return false;
            }

            if (BinProjectType == EBinProject.SwitchBackPlane || BinProjectType == EBinProject.SwitchIoCard || BinProjectType == EBinProject.SwitchMicro || BinProjectType == EBinProject.Scaler || BinProjectType == EBinProject.VgaModule)
            {
                return true;
            }

            EepromVersion[0] = EepromVersion[1] = EepromVersion[2] = 255;

            if (!File.Exists(ProjectEepromFile))
            {
                tbEepromVersion.Text = "File not found";
                tbEepromVersion.Background = Brushes.Red;
                return false;
            }

            try
            {
                // FindEepromVersion catches its own read errors, so an empty file still returns
                // 255s and shows FF.FF.FF in green.
                EepromVersion = FindEepromVersion(ProjectEepromFile);
                tbEepromVersion.Text = EepromVersion[0].ToString("X") + "." + EepromVersion[1].ToString("X") + "." + EepromVersion[2].ToString("X");
                tbEepromVersion.Background = Brushes.LightGreen;
            }
            catch (Exception)
            {
                tbEepromVersion.Text = "Error parsing File";
                tbEepromVersion.Background = Brushes.Red;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The regular image has no header. EEPROM data is appended only for Ruby, Titan and their
        /// 4x variants.
        /// </summary>
        private void btCreateBinFile_Click(object sender, RoutedEventArgs e)
        {
            bool addEeprom = BinProjectType != EBinProject.SwitchBackPlane && BinProjectType != EBinProject.SwitchIoCard && BinProjectType != EBinProject.SwitchMicro && BinProjectType != EBinProject.Scaler && BinProjectType != EBinProject.VgaModule;
            CreateFirmwareFile(false, addEeprom);
        }

        /// <summary>
        /// The golden image matches the regular one, except that the header file is written first
        /// and the golden extension is used.
        /// </summary>
        private void btCreateGoldenBinFile_Click(object sender, RoutedEventArgs e)
        {
            bool addEeprom = BinProjectType != EBinProject.SwitchBackPlane && BinProjectType != EBinProject.SwitchIoCard && BinProjectType != EBinProject.SwitchMicro && BinProjectType != EBinProject.Scaler && BinProjectType != EBinProject.VgaModule;
            CreateFirmwareFile(true, addEeprom);
        }

        /// <summary>
        /// Chooses the parser by project and file name. Scaler and VgaModule use the plain text
        /// parser. A path ending in .vhd (case and surrounding spaces ignored) uses the VHDL
        /// constant parser. All other files use the #define parser. Each parser returns a fresh
        /// four-element array that starts as 255.255.255.0.
        /// </summary>
        private static int[] FindFirmwareVersion(string projectMainFile, EBinProject projectType)
        {
            if (projectType == EBinProject.Scaler || projectType == EBinProject.VgaModule)
            {
                return FindFirmwareVersion_ScalerOrVga(projectMainFile);
            }
            if (projectMainFile.ToLower().Trim().EndsWith(".vhd"))
            {
                return FindFirmwareVersion_VHD(projectMainFile);
            }
            return FindFirmwareVersion_H(projectMainFile, projectType);
        }

        private static int[] FindFirmwareVersion_ScalerOrVga(string projectMainFile)
        {
            int[] version = new int[] { 255, 255, 255, 0 };
            try
            {
                using (var reader = new StreamReader(projectMainFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var values = line.Split(new[] { " ", "Version:", "." }, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Count() == 4)
                        {
                            version[0] = int.Parse(values[0]);
                            version[1] = int.Parse(values[1]);
                            version[2] = int.Parse(values[2]);
                            version[3] = int.Parse(values[3]);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MagUI");
            }
            return version;
        }

        /// <summary>
        /// Reads VHDL constant declarations, taking the fourth token as hex. A line such as
        /// constant FIRMWARE_VERSION_MAJ : byte := x"0A"; splits into constant,
        /// FIRMWARE_VERSION_MAJ, byte and 0A, which gives 10. Product, major and minor must each
        /// fit in a byte; the build is a full Int32. A later matching line overwrites an earlier
        /// one, and any parse error silently ends the scan with whatever was found so far.
        /// </summary>
        private static int[] FindFirmwareVersion_VHD(string projectMainFile)
        {
            int[] version = new int[] { 255, 255, 255, 0 };
            try
            {
                using (var reader = new StreamReader(projectMainFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var values = line.Split(new[] { " ", ":=", ":", ";", "--", "x\"", "X\"", "\"" }, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Count() >= 4 && values[0] == "constant")
                        {
                            if (values[1] == "FIRMWARE_VERSION_PROD")
                            {
                                version[0] = Convert.ToByte(values[3], 16);
                            }
                            else if (values[1] == "FIRMWARE_VERSION_MAJ")
                            {
                                version[1] = Convert.ToByte(values[3], 16);
                            }
                            else if (values[1] == "FIRMWARE_VERSION_MIN")
                            {
                                version[2] = Convert.ToByte(values[3], 16);
                            }
                            else if (values[1] == "FIRMWARE_VERSION_BUILD")
                            {
                                version[3] = Convert.ToInt32(values[3], 16);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return version;
        }

        /// <summary>
        /// Reads C-style #define lines split on spaces and tabs, taking the third token as hex; for
        /// example, #define FIRMWARE_VERSION_MIN 0A gives 10. Titan4 and Ruby4 use QUAD names.
        /// Ruby4Router uses a ROUTER product name with the QUAD major and minor names. WallPlate
        /// uses WPDIG names, and all types share one build name. As in the VHDL parser, errors
        /// silently end the scan.
        /// </summary>
        private static int[] FindFirmwareVersion_H(string projectMainFile, EBinProject projectType)
        {
            int[] version = new int[] { 255, 255, 255, 0 };

            string prodKey = "FIRMWARE_VERSION_PROD";
            string majKey = "FIRMWARE_VERSION_MAJ";
            string minKey = "FIRMWARE_VERSION_MIN";
            if (projectType == EBinProject.Titan4 || projectType == EBinProject.Ruby4)
            {
                prodKey = "FIRMWARE_VERSION_QUAD_PROD";
                majKey = "FIRMWARE_VERSION_QUAD_MAJ";
                minKey = "FIRMWARE_VERSION_QUAD_MIN";
            }
            else if (projectType == EBinProject.Ruby4Router)
            {
                prodKey = "FIRMWARE_VERSION_ROUTER_PROD";
                majKey = "FIRMWARE_VERSION_QUAD_MAJ";
                minKey = "FIRMWARE_VERSION_QUAD_MIN";
            }
            else if (projectType == EBinProject.WallPlate)
            {
                prodKey = "FIRMWARE_VERSION_WPDIG_PROD";
                majKey = "FIRMWARE_VERSION_WPDIG_MAJ";
                minKey = "FIRMWARE_VERSION_WPDIG_MIN";
            }

            try
            {
                using (var reader = new StreamReader(projectMainFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var values = line.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Count() >= 3 && values[0] == "#define")
                        {
                            if (values[1] == prodKey)
                            {
                                version[0] = Convert.ToByte(values[2], 16);
                            }
                            else if (values[1] == majKey)
                            {
                                version[1] = Convert.ToByte(values[2], 16);
                            }
                            else if (values[1] == minKey)
                            {
                                version[2] = Convert.ToByte(values[2], 16);
                            }
                            else if (values[1] == "FIRMWARE_VERSION_BUILD")
                            {
                                version[3] = Convert.ToInt32(values[2], 16);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return version;
        }

        /// <summary>
        /// Returns the first three bytes of the EEPROM binary. An empty path returns null instead
        /// of the 255 values. A short or unreadable file has its exception swallowed, so callers
        /// see 255 in every slot not filled before the failure.
        /// </summary>
        private static byte[] FindEepromVersion(string eepromFile)
        {
            if (eepromFile.Length == 0)
            {
                return null;
            }

            byte[] version = new byte[] { 255, 255, 255 };
            try
            {
                using (var streamReader = new StreamReader(eepromFile))
                {
                    using (var reader = new BinaryReader(streamReader.BaseStream))
                    {
                        if (reader.Read(version, 0, 3) != 3)
                        {
                            throw new FileFormatException("Eeprom bin file is invalid (less than 3 byte in size!)");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return version;
        }

        /// <summary>
        /// Maps an EFirmwareType value onto this panel's project kinds. The router types map to
        /// Ruby4, not Ruby4Router. Unknown and any unlisted value fall back to Titan, the same
        /// default UpdateFolders uses.
        /// </summary>
        private static EBinProject ToBinProjectType(EFirmwareType type)
        {
            switch (type)
            {
                case EFirmwareType.VGRX:
                case EFirmwareType.VGRXGOL:
                case EFirmwareType.VGRX_PROG:
                    return EBinProject.Ruby;
                case EFirmwareType.VGRX4X:
                case EFirmwareType.VGRX4XGOL:
                case EFirmwareType.VGRX4X_ROUTER:
                case EFirmwareType.VGRX4X_ROUTERGOL:
                    return EBinProject.Ruby4;
                case EFirmwareType.VGTX:
                case EFirmwareType.VGTXGOL:
                    return EBinProject.Titan;
                case EFirmwareType.VGTX4X:
                case EFirmwareType.VGTX4XGOL:
                    return EBinProject.Titan4;
                case EFirmwareType.VGMATRIX:
                case EFirmwareType.VGMATRIXGOL:
                    return EBinProject.SwitchBackPlane;
                case EFirmwareType.VGMATRIXIO:
                case EFirmwareType.VGMATRIXIOGOL:
                    return EBinProject.SwitchIoCard;
                case EFirmwareType.VGMATRIX_MICRO:
                    return EBinProject.SwitchMicro;
                case EFirmwareType.VGSCALER:
                    return EBinProject.Scaler;
                case EFirmwareType.VGA:
                    return EBinProject.VgaModule;
                case EFirmwareType.Unknown:
                default:
                    return EBinProject.Titan;
            }
        }

        /// <summary>
        /// The UI build path. It first runs Update so that paths and versions reflect the disk at
        /// click time. It then creates the release folder of the project group if missing, chooses
        /// the extension, and calls the matching writer. After a successful build it copies the
        /// output to a versioned name, may hand it to the firmware update module, and records it in
        /// MultiFilePackageVM.
        /// </summary>
        private void CreateFirmwareFile(bool addHeader, bool addEeprom)
        {
            Update();

            var settings = Settings.Default;
            // Only SwitchIoCard adds the middle and footer pieces, and it adds them to both the
            // regular and the golden image.
            bool addMiddle = false;
            string releaseFolder;
            if (BinProjectType == EBinProject.SwitchBackPlane)
            {
                releaseFolder = settings.CreateBin_SwitchBackPlaneBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.SwitchIoCard)
            {
                releaseFolder = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_OutputPath;
                addMiddle = true;
            }
            else if (BinProjectType == EBinProject.SwitchMicro)
            {
                releaseFolder = settings.CreateBin_SwitchMicroBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.Ruby4 || BinProjectType == EBinProject.Titan4 || BinProjectType == EBinProject.Ruby4Router)
            {
                releaseFolder = settings.CreateBin_Voyager4BasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.Scaler)
            {
                releaseFolder = settings.CreateBin_ScalerBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.VgaModule)
            {
                releaseFolder = settings.CreateBin_VgaBasePath + settings.CreateBin_OutputPath;
            }
            else
            {
                releaseFolder = settings.CreateBin_BasePath + settings.CreateBin_OutputPath;
            }

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(releaseFolder))
            {
                Directory.CreateDirectory(releaseFolder);
            }

            // The golden or regular extension comes from the settings. SwitchMicro, Scaler and
            // VgaModule replace it with their own extension whatever addHeader is.
            string extension = addHeader ? settings.CreateBin_GoldenExtension : settings.CreateBin_OutputFileExtension;
            if (BinProjectType == EBinProject.SwitchMicro)
            {
                extension = settings.CreateBin_SwitchMicroExtension;
            }
            if (BinProjectType == EBinProject.Scaler)
            {
                extension = settings.CreateBin_ScalerExtension;
            }
            if (BinProjectType == EBinProject.VgaModule)
            {
                extension = settings.CreateBin_VgaExtension;
            }

            string outputFile = ProjectOutputFile + extension;
            string versionedOutputFile = ProjectOutputFile + "_" + tbFirmwareVersion.Text + (addEeprom ? "_" + tbEepromVersion.Text : "") + extension;

            try
            {
                if (BinProjectType == EBinProject.SwitchMicro)
                {
                    // SwitchMicro, Scaler and VgaModule have their own writers, and every other
                    // type uses the binary writer. FirmwareVersion and EepromVersion come from the
                    // Update call at the top of this method.
                    CreateMcfFile(outputFile, ProjectFirmwareFile, FirmwareVersion);
                }
                else if (BinProjectType == EBinProject.Scaler)
                {
                    CreateScalerFile(outputFile, ProjectFirmwareFile, ProjectVersionFile);
                }
                else if (BinProjectType == EBinProject.VgaModule)
                {
                    CreateVgaModuleFile(outputFile, ProjectDriverFile, ProjectFirmwareFile, ProjectVersionFile);
                }
                else
                {
                    CreateFirmwareFile(outputFile, addHeader, addMiddle, addEeprom, ProjectHeaderFile, ProjectFirmwareFile, ProjectMiddleFile, ProjectFooterFile, ProjectEepromFile, FirmwareVersion, EepromVersion);
                }
            }
            catch (Exception ex)
            {
                // Any writer exception is logged and ends the method, so no copy, install or
                // package update follows a failed build. Bytes written before the failure stay in
                // the output file.
                Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Error, "Unable to create Firmware file: {0}", new object[] { ex.Message });
                return;
            }
            // The success entry names the plain output file; the versioned copy is logged
            // separately.
            Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Ok, "{0} has been successfully created!", new object[] { outputFile });

            try
            {
                // Overwrites any earlier copy with the same version. A copy failure is logged but
                // does not stop the remaining steps.
                File.Copy(outputFile, versionedOutputFile, true);
                Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Ok, "{0} has been successfully created!", new object[] { versionedOutputFile });
            }
            catch (Exception ex)
            {
                Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Error, "Unable to copy file: {0}", new object[] { ex.Message });
            }

            // With install checked, the new file becomes the selected firmware and the
            // FirmwareUpdate module is shown; otherwise any pending install file is cleared.
            // IsChecked.Value requires the check box not to be in its null state.
            if (cbInstallAfter.IsChecked.Value)
            {
                // Cleared first, so that a file made again under the same name is read again.
                Mvm.FirmwareUpdateVM.SelectedFirmware = null;
                Mvm.FirmwareUpdateVM.SelectedFirmware = outputFile;
                Mvm.SydaLixModuleVM.SelectModule(EMagUIModule.FirmwareUpdate);
            }
            else
            {
                Mvm.PendingFirmwareFileToInstall = null;
            }

            // Stores the output path under the package key for the project and image kind.
            // Ruby4Router shares the Ruby4 keys, and SwitchMicro has a single MCF key. Scaler,
            // VgaModule and WallPlate are not recorded.
            switch (BinProjectType)
            {
                case EBinProject.Ruby:
                    Mvm.Pvm.MultiFilePackageVM[addHeader ? EFirmwareLocationPropertyName.VGRX2_FirmwareFile_GOL : EFirmwareLocationPropertyName.VGRX2_FirmwareFile_SPI] = outputFile;
                    break;
                case EBinProject.Ruby4:
                case EBinProject.Ruby4Router:
                    Mvm.Pvm.MultiFilePackageVM[addHeader ? EFirmwareLocationPropertyName.VGRX4_FirmwareFile_GOL : EFirmwareLocationPropertyName.VGRX4_FirmwareFile_SPI] = outputFile;
                    break;
                case EBinProject.Titan:
                    Mvm.Pvm.MultiFilePackageVM[addHeader ? EFirmwareLocationPropertyName.VGTX2_FirmwareFile_GOL : EFirmwareLocationPropertyName.VGTX2_FirmwareFile_SPI] = outputFile;
                    break;
                case EBinProject.Titan4:
                    Mvm.Pvm.MultiFilePackageVM[addHeader ? EFirmwareLocationPropertyName.VGTX4_FirmwareFile_GOL : EFirmwareLocationPropertyName.VGTX4_FirmwareFile_SPI] = outputFile;
                    break;
                case EBinProject.SwitchBackPlane:
                    Mvm.Pvm.MultiFilePackageVM[addHeader ? EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_GOL : EFirmwareLocationPropertyName.SwitchBackPlane_FirmwareFile_SPI] = outputFile;
                    break;
                case EBinProject.SwitchIoCard:
                    Mvm.Pvm.MultiFilePackageVM[addHeader ? EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_GOL : EFirmwareLocationPropertyName.SwitchIoCard_FirmwareFile_SPI] = outputFile;
                    break;
                case EBinProject.SwitchMicro:
                    Mvm.Pvm.MultiFilePackageVM[EFirmwareLocationPropertyName.SwitchMicro_FirmwareFile_MCF] = outputFile;
                    break;
            }
        }

        /// <summary>
        /// Converts the S19 firmware file to MCF text through S19Helper and writes the text to
        /// outputFile. The version parts are narrowed: product, major and minor to bytes, and the
        /// build to ushort, so a build of 70000 becomes 4464 (70000 - 65536).
        /// </summary>
        private static void CreateMcfFile(string outputFile, string firmwareFile, int[] firmwareVersion)
        {
            var builder = new StringBuilder();
            builder.Append(S19Helper.GenerateMcfFileFromS19File(firmwareFile, outputFile, (byte)firmwareVersion[0], (byte)firmwareVersion[1], (byte)firmwareVersion[2], (ushort)firmwareVersion[3]));
            File.WriteAllText(outputFile, builder.ToString());
        }

        /// <summary>
        /// Packs the firmware and version files into a ZIP at the archive root, given by the empty
        /// directory name. Deleting an existing output first makes the archive start empty, since
        /// ZipFile(path) reads an archive already present at that path.
        /// </summary>
        private static void CreateScalerFile(string outputfile, string firmwareFile, string versionFile)
        {
            if (File.Exists(outputfile))
            {
                File.Delete(outputfile);
            }
            using (var zip = new ZipFile(outputfile))
            {
                zip.AddFile(firmwareFile, "");
                zip.AddFile(versionFile, "");
                zip.Save();
            }
        }

        /// <summary>
        /// Works like CreateScalerFile with a driver file added first. The command-line path passes
        /// its -header value as that driver.
        /// </summary>
        private static void CreateVgaModuleFile(string outputFile, string driverFile, string firmwareFile, string versionFile)
        {
            if (File.Exists(outputFile))
            {
                File.Delete(outputFile);
            }
            using (var zip = new ZipFile(outputFile))
            {
                zip.AddFile(driverFile, "");
                zip.AddFile(firmwareFile, "");
                zip.AddFile(versionFile, "");
                zip.Save();
            }
        }

        /// <summary>
        /// Headless build driven by arguments of the form -name="value". It parses the arguments
        /// and checks that each requested input exists; on the first missing one it prints an ERROR
        /// line and returns. It then derives the project from the version option used, reads the
        /// versions, runs the matching writer, and reports whether outputFile exists afterwards. No
        /// settings are used; every file comes from the arguments.
        /// </summary>
        public static void CreateFirmwareFileFromCommandLineV2(string[] args)
        {
            bool addHeader = false;
            string headerFile = "";

            bool addMiddle = false;
            string middleFile = "";
            string footerFile = "";

            bool addEeprom = false;
            string eepromFile = "";

            string projectMainFile = "";
            bool is4x = false;
            bool is4xRouter = false;
            bool isScaler = false;
            bool isVga = false;
            bool isWallPlateDig = false;

            string firmwareFile = "";
            string outputFile = "";

            foreach (var arg in args)
            {
                // Splitting on hyphens, quotes and equals signs turns -bin="C:\fw.bin" into bin
                // and C:\fw.bin. An argument that yields any other number of parts is ignored,
                // including a value that itself contains a hyphen or an equals sign. Names are
                // matched case-insensitively, unknown names are ignored, and a repeated name
                // overwrites the earlier value.
                var values = arg.Split(new[] { "-", "\"", "=" }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Count() == 2)
                {
                    switch (values[0].ToLower())
                    {
                        case "header":
                            addHeader = true;
                            headerFile = values[1];
                            break;
                        case "middle":
                            addMiddle = true;
                            middleFile = values[1];
                            break;
                        case "footer":
                            footerFile = values[1];
                            break;
                        case "eeprom":
                            addEeprom = true;
                            eepromFile = values[1];
                            break;
                        // Each version option sets the same projectMainFile, so the last one given
                        // wins. Its project flag stays set, though, so the flags, not the file,
                        // decide the project below.
                        case "version":
                        case "version2x":
                            projectMainFile = values[1];
                            break;
                        case "version4x":
                            is4x = true;
                            projectMainFile = values[1];
                            break;
                        case "version4xr":
                            is4xRouter = true;
                            projectMainFile = values[1];
                            break;
                        case "versionwpdig":
                            isWallPlateDig = true;
                            projectMainFile = values[1];
                            break;
                        case "versionscaler":
                            isScaler = true;
                            projectMainFile = values[1];
                            break;
                        case "versionvga":
                            isVga = true;
                            projectMainFile = values[1];
                            break;
                        case "bin":
                            firmwareFile = values[1];
                            break;
                        case "output":
                            outputFile = values[1];
                            break;
                    }
                }
            }

            //Verify if files exist
            if (addHeader == true)
            {
                if (!File.Exists(headerFile))
                {
                    Console.WriteLine(string.Format("ERROR: File for -header not found: '{0}'", headerFile));
                    return;
                }
            }
            // The footer is checked only together with -middle, which matches the writer reading
            // it only when addMiddle is set. A -footer without -middle is ignored.
            if (addMiddle == true)
            {
                if (!File.Exists(middleFile))
                {
                    Console.WriteLine(string.Format("ERROR: File for -middle not found: '{0}'", middleFile));
                    return;
                }

                if (!File.Exists(footerFile))
                {
                    Console.WriteLine(string.Format("ERROR: File for -footer not found: '{0}'", footerFile));
                    return;
                }
            }
            // Stays null when -eeprom is not given; the writer reads it only when addEeprom is
            // true.
            byte[] eepromVersion = null;
            if (addEeprom == true)
            {
                if (!File.Exists(eepromFile))
                {
                    Console.WriteLine(string.Format("ERROR: File for -eeprom not found: '{0}'", eepromFile));
                    return;
                }

                //Find Eeprom Version
                eepromVersion = SpiFileCreatorControl.FindEepromVersion(eepromFile);
                // All three bytes at 255 means nothing was read, because FindEepromVersion
                // swallows errors, so this is treated as a missing version. A file that really
                // starts with three 0xFF bytes is rejected as well.
                if (eepromVersion[0] == 255 && eepromVersion[1] == 255 && eepromVersion[2] == 255)
                {
                    Console.WriteLine(string.Format("ERROR: Unable to find eeprom version from file: '{0}'", eepromFile));
                    return;
                }
            }

            // The version file and the firmware file are required for every project.
            if (!File.Exists(projectMainFile))
            {
                Console.WriteLine(string.Format("ERROR: File for -version2x/4x/4xR/WallPlateDig not found: '{0}'", projectMainFile));
                return;
            }

            if (!File.Exists(firmwareFile))
            {
                Console.WriteLine(string.Format("ERROR: File for -binFile not found: '{0}'", firmwareFile));
                return;
            }

            // Without a 4x, router, scaler, VGA or WallPlate flag the project is Ruby, which means
            // the parser looks for the plain define names. When several flags are set, the first
            // one in this order wins.
            var project = SpiFileCreatorControl.EBinProject.Ruby;
            if (is4x == true)
            {
                project = SpiFileCreatorControl.EBinProject.Ruby4;
            }
            else if (is4xRouter == true)
            {
                project = SpiFileCreatorControl.EBinProject.Ruby4Router;
            }
            else if (isScaler == true)
            {
                project = SpiFileCreatorControl.EBinProject.Scaler;
            }
            else if (isVga == true)
            {
                project = SpiFileCreatorControl.EBinProject.VgaModule;
            }
            else if (isWallPlateDig == true)
            {
                project = SpiFileCreatorControl.EBinProject.WallPlate;
            }

            int[] firmwareVersion = SpiFileCreatorControl.FindFirmwareVersion(projectMainFile, project);
            if (isScaler == true)
            {
                // The version text file itself goes into the Scaler archive next to the firmware.
                SpiFileCreatorControl.CreateScalerFile(outputFile, firmwareFile, projectMainFile);
            }
            else if (isVga == true)
            {
                SpiFileCreatorControl.CreateVgaModuleFile(outputFile, headerFile, firmwareFile, projectMainFile);
            }
            else
            {
                SpiFileCreatorControl.CreateFirmwareFile(outputFile, addHeader, addMiddle, addEeprom, headerFile, firmwareFile, middleFile, footerFile, eepromFile, firmwareVersion, eepromVersion);
            }
            // Success is judged only by whether outputFile exists after the writer returns. Writer
            // exceptions are not caught here and pass to the caller.
            if (File.Exists(outputFile) == true)
            {
                Console.WriteLine(string.Format("Firmware file created successfully! '{0}'", outputFile));
            }
            else
            {
                Console.WriteLine(string.Format("Unable to created firmware file: '{0}'", outputFile));
            }
        }

        /// <summary>
        /// Writes the binary image in this order: the optional header, then the firmware. When
        /// addMiddle is set, the middle piece, a second firmware copy and the footer follow. Next
        /// come 0xFF padding and the optional EEPROM data. The image ends with the product, major
        /// and minor bytes, the three EEPROM version bytes when EEPROM is added, and the build
        /// number. The header is not counted in the padded length.
        /// </summary>
        private static void CreateFirmwareFile(string outputFile, bool addHeader, bool addMiddle, bool addEeprom, string headerFile, string firmwareFile, string middleFile, string footerFile, string eepromFile, int[] firmwareVersion, byte[] eepromVersion)
        {
            // A product byte of 6, 7, 8 or 11 replaces 256-byte alignment with padding to one
            // fixed size, which is checked against an expected total at the end.
            bool fixedSize = firmwareVersion[0] == 6 || firmwareVersion[0] == 7 || firmwareVersion[0] == 8 || firmwareVersion[0] == 11;

            // StreamWriter opens outputFile for writing and truncates any existing file. Only its
            // BaseStream is used, so the image is raw bytes with no text encoding.
            using (var writer = new BinaryWriter(new StreamWriter(outputFile).BaseStream))
            {
                if (addHeader)
                {
                    try
                    {
                        using (var headerReader = new BinaryReader(new StreamReader(headerFile).BaseStream))
                        {
                            long headerLength = new FileInfo(headerFile).Length;
                            // The whole header is copied, sized by FileInfo, and the int cast
                            // limits each input to 2 GB. Any failure, including a missing file, is
                            // rethrown as FileNotFoundException with the original exception as
                            // inner.
                            writer.Write(headerReader.ReadBytes((int)headerLength));
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new FileNotFoundException("Header.bin is not in the release folder...", ex);
                    }
                }

                // The firmware file is always read. A missing file throws from StreamReader, and
                // in the UI path the caller logs that.
                using (var firmwareReader = new BinaryReader(new StreamReader(firmwareFile).BaseStream))
                {
                    var firmwareInfo = new FileInfo(firmwareFile);
                    long length = firmwareInfo.Length;
                    // The firmware bytes are kept in memory because, with addMiddle, they are
                    // written a second time after the middle piece.
                    byte[] firmware = firmwareReader.ReadBytes((int)length);
                    writer.Write(firmware);

                    if (addMiddle)
                    {
                        using (var middleReader = new BinaryReader(new StreamReader(middleFile).BaseStream))
                        {
                            var middleInfo = new FileInfo(middleFile);
                            writer.Write(middleReader.ReadBytes((int)middleInfo.Length));
                            // length adds up every piece written after the header, so padding
                            // covers the firmware, middle, second firmware copy and footer
                            // together. For example, firmware 1000, middle 100 and footer 50 give
                            // 1000+100+1000+50 = 2150.
                            length += middleInfo.Length;
                        }

                        writer.Write(firmware);
                        length += firmwareInfo.Length;

                        using (var footerReader = new BinaryReader(new StreamReader(footerFile).BaseStream))
                        {
                            var footerInfo = new FileInfo(footerFile);
                            writer.Write(footerReader.ReadBytes((int)footerInfo.Length));
                            length += footerInfo.Length;
                        }
                    }

                    //Pad with 0xFF up to the next 256-byte boundary or to the fixed firmware size
                    long padding = 0;
                    // Only the low eight bits are tested, so a length that is a multiple of 256
                    // gets no padding in aligned mode.
                    bool notAligned = (byte)(length & 0xFF) != 0;
                    if (!fixedSize && notAligned)
                    {
                        // Adding 256 and clearing the low eight bits rounds up to the next
                        // boundary. For example, 2150 + 256 = 2406, masked to 2304, gives 154
                        // bytes of 0xFF. This branch runs only for unaligned lengths, so the
                        // result never skips a whole extra block.
                        long alignedLength = (length + 256L) & 0xFFFFFF00L;
                        padding = alignedLength - length;
                    }
                    else if (fixedSize)
                    {
                        // In fixed-size mode the firmware section is padded to exactly 3336704
                        // bytes whether or not it is aligned. If the section is already larger,
                        // padding is negative and the loop writes nothing.
                        padding += 3336704L - length;
                    }
                    for (int i = 0; i < padding; i++)
                    {
                        writer.Write((byte)255);
                    }
                }

                if (addEeprom)
                {
                    using (var eepromReader = new BinaryReader(new StreamReader(eepromFile).BaseStream))
                    {
                        long eepromLength = new FileInfo(eepromFile).Length;
                        // The EEPROM image is appended whole after the padding and before the
                        // version trailer.
                        writer.Write(eepromReader.ReadBytes((int)eepromLength));
                    }
                }

                // Only the low byte of each version part is written, so a product of 300 is stored
                // as 44.
                writer.Write((byte)firmwareVersion[0]);
                writer.Write((byte)firmwareVersion[1]);
                writer.Write((byte)firmwareVersion[2]);
                if (addEeprom)
                {
                    // The three EEPROM version bytes go between the minor byte and the build
                    // number, so the trailer grows by three bytes when EEPROM is added.
                    writer.Write(eepromVersion);
                }
                // The build number is serialized by ConversionHelper.Int32ToByteArray with false
                // as its second argument; the bytes after the version parts depend on that helper.
                writer.Write(ConversionHelper.Int32ToByteArray(firmwareVersion[3], false));

                if (fixedSize)
                {
                    // The expected totals with and without the header differ by 256 bytes. A
                    // mismatch only shows a message box, in command-line runs as well, and the
                    // file is kept.
                    long expectedLength = addHeader ? 3339018L : 3338762L;
                    if (writer.BaseStream.Length != expectedLength)
                    {
                        MessageBox.Show("SPI Size is unusual for this kind of firmware!");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the release folder of the current project group through the shell, using the same
        /// folder rules as CreateFirmwareFile. Nothing happens until the folder exists, and the
        /// first build creates it.
        /// </summary>
        private void btOpenReleaseFolder_Click(object sender, RoutedEventArgs e)
        {
            var settings = Settings.Default;
            string releaseFolder;
            if (BinProjectType == EBinProject.SwitchBackPlane)
            {
                releaseFolder = settings.CreateBin_SwitchBackPlaneBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.SwitchIoCard)
            {
                releaseFolder = settings.CreateBin_SwitchIoCardBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.SwitchMicro)
            {
                releaseFolder = settings.CreateBin_SwitchMicroBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.Ruby4 || BinProjectType == EBinProject.Titan4 || BinProjectType == EBinProject.Ruby4Router)
            {
                releaseFolder = settings.CreateBin_Voyager4BasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.Scaler)
            {
                releaseFolder = settings.CreateBin_ScalerBasePath + settings.CreateBin_OutputPath;
            }
            else if (BinProjectType == EBinProject.VgaModule)
            {
                releaseFolder = settings.CreateBin_VgaBasePath + settings.CreateBin_OutputPath;
            }
            else
            {
                releaseFolder = settings.CreateBin_BasePath + settings.CreateBin_OutputPath;
            }

            if (Directory.Exists(releaseFolder))
            {
                Process.Start(releaseFolder);
            }
        }
    }
}
