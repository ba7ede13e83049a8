/*
 * Dumps the selected product's state into several text files and bundles them into a zip archive.
 * The hardware definition folder and output path are saved in application settings when a browse
 * dialog is confirmed, and loaded into the text boxes at construction. DumpData_Click checks and
 * normalises the output path on the UI thread. It then passes the product, folder and path to a
 * BackgroundWorker, whose DoWork calls the Create...File methods in turn; some sections are
 * written only for certain products. Those methods report progress through the worker, and the
 * ProgressChanged and RunWorkerCompleted handlers turn the reports into log entries and progress
 * bar updates on the UI thread. Each section file name comes from the output path by replacing
 * ".txt" with a section suffix, and the Open buttons use the same rule to find the files again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Ionic.Zip;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for DataDumpControl.xaml
    /// </summary>
    public partial class DataDumpControl : UserControl
    {
        /// <summary>
        /// Returns null rather than throwing when the DataContext is not a ValvalinViewModel; the
        /// logging calls below use it without a null check.
        /// </summary>
        private ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm
        {
            get { return DataContext as ObvaVo.SydaLix.ViewModel.ValvalinViewModel; }
        }

        /// <summary>
        /// DumpData_Click reads this on the UI thread and passes the value to the worker as an
        /// argument, so DoWork never touches DataContext from the background thread.
        /// </summary>
        private LandeNex Product
        {
            // Throws if the DataContext is not a ValvalinViewModel; Mvm returns null instead.
            get { return (DataContext as ObvaVo.SydaLix.ViewModel.ValvalinViewModel).CurrentProduct; }
        }

        public DataDumpControl()
        {
            InitializeComponent();

            // An empty saved source folder is replaced by the default folder under the application
            // path and saved at once, so later runs keep that value; Count() here counts
            // characters.
            if (Properties.Settings.Default.DumpSourceFolder.Count() == 0)
            {
                Properties.Settings.Default.DumpSourceFolder = String.Format("{0}{1}", Constants.ApplicationPath, Properties.Settings.Default.DefaultSourceFolder);
                Properties.Settings.Default.Save();
            }
            // DumpData_Click reads the text boxes, not the settings, so they are filled in here.
            tbHardwareFileLocation.Text = Properties.Settings.Default.DumpSourceFolder;
            tbOutputDumpFileLocation.Text = Properties.Settings.Default.DumpFilePath;
        }

        private void btBrowseHardwareDefFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.Description = "Select the folder of your Hardware Definition files.";
            folderBrowserDialog.SelectedPath = Properties.Settings.Default.DumpSourceFolder;

            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A trailing backslash is added because CreateMcFile appends the definition file
                // name directly to this string; e.g. C:\Defs becomes C:\Defs\, and the file name
                // then follows it.
                Properties.Settings.Default.DumpSourceFolder = String.Format("{0}\\", folderBrowserDialog.SelectedPath);
                Properties.Settings.Default.Save();

                tbHardwareFileLocation.Text = Properties.Settings.Default.DumpSourceFolder;
            }
        }

        private void btBrowseOutputDumpFile_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists is off so the user can type the name of a file that does not exist
            // yet.
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.CheckFileExists = false;
            openFileDialog.AddExtension = true;
            // With AddExtension and DefaultExt, a typed name with no extension gets .txt, and the
            // section suffix scheme depends on that.
            openFileDialog.DefaultExt = ".txt";

            if(openFileDialog.ShowDialog() == true)
            {
                // Saved immediately, so the last chosen path is offered again even if no dump is
                // run.
                Properties.Settings.Default.DumpFilePath = openFileDialog.FileName;
                Properties.Settings.Default.Save();

                tbOutputDumpFileLocation.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The worker and its handlers are set up first, but every check below runs before
        /// RunWorkerAsync; a rejected click simply drops the unused worker.
        /// </summary>
        private void DumpData_Click(object sender, RoutedEventArgs rea)
        {
            // The bar is reset even when the dump is rejected below.
            pbProgress.Value = 0;
            // With no product selected, the dump stops with a warning before any path is checked.
            if (Product == null)
            {
                Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Warning, "No Product Selected");
                return;
            }

            BackgroundWorker workerDump = new BackgroundWorker();
            workerDump.WorkerReportsProgress = true;
            // ProgressChanged runs on the UI thread, so it may touch pbProgress and the logger;
            // only string UserState values become log entries, and bare percentages just move the
            // bar.
            workerDump.ProgressChanged += (s, arg) =>
                {
                    if (arg.UserState is string)
                    {
                        Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Ok, arg.UserState as string);
                    }
                    pbProgress.Value = arg.ProgressPercentage;
                };

            // An exception that escapes DoWork arrives here as arg.Error; on success arg.Result
            // holds the zip path set at the end of DoWork.
            workerDump.RunWorkerCompleted += (s, arg) =>
            {
                if (arg.Error != null)
                {
                    Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Error, "Dump Error: {0}", arg.Error.Message);
                    return;
                }

                Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Ok, "Data file '{0}' has been created!", arg.Result as string);
            };

            // Runs on the background thread and unpacks the arguments in the order they were
            // packed at RunWorkerAsync: product, folder, output path.
            workerDump.DoWork += (s, arg) =>
            {
                LandeNex product = (arg.Argument as object[])[0] as LandeNex;
                String hardwareDefFolder = (arg.Argument as object[])[1] as String;
                String destinationFile = (arg.Argument as object[])[2] as String;

                // The output path may still end in another extension: e.g. report.log passes the
                // click checks unchanged and becomes report.log.txt here, so the replacements
                // below have a .txt to act on.
                if (!destinationFile.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase))
                {
                    destinationFile += ".txt";
                }

                // The archive is written by Save at the end of the block, and the ZipFile is
                // disposed after that.
                using (ZipFile zip = new ZipFile())
                {

                    // The MC and EEPROM sections have no try/catch, so a failure there ends
                    // DoWork, no zip is saved, and RunWorkerCompleted logs a Dump Error.
                    String mcFile = destinationFile.Replace(".txt", ".mc.txt");
                    CreateMcFile(product, hardwareDefFolder, mcFile, workerDump);
                    // CreateMcFile returns without writing when the family is unsupported or the
                    // definition file is missing, hence the existence check before zipping.
                    if (File.Exists(mcFile))
                    {
                        zip.AddFile(mcFile, @".");
                    }

                    // The transmitter, receiver, DDC and system info sections each catch their own
                    // exceptions, so one failure is reported and the other sections and the zip
                    // still go ahead.
                    String hdmiTxFile = destinationFile.Replace(".txt", ".tx.txt");
                    try
                    {
                        CreateTransmitterFile(product, hdmiTxFile, workerDump);
                        if (File.Exists(hdmiTxFile))
                        {
                            zip.AddFile(hdmiTxFile, @".");
                        }
                    }
                    catch (Exception e)
                    {
                        workerDump.ReportFormat("An error occured while Creating the Transmitter File {0}. Error {1}", hdmiTxFile, e.Message);
                    }

                    // The EEPROM section is written only when the product's Eeprom reports
                    // support.
                    if (product.Eeprom.IsSupported)
                    {
                        String eepromFile = destinationFile.Replace(".txt", ".eeprom.txt");
                        CreateEepromFile(product, eepromFile, workerDump);
                        if (File.Exists(eepromFile))
                        {
                            zip.AddFile(eepromFile, @".");
                        }
                    }

                    // Receiver registers are dumped only for the Titan family.
                    if (product.IsTitanFamily)
                    {
                        String hdmiRxFile = destinationFile.Replace(".txt", ".rx.txt");
                        try
                        {
                            CreateReceiverFile(product, hdmiRxFile, workerDump);
                            if (File.Exists(hdmiRxFile))
                            {
                                zip.AddFile(hdmiRxFile, @".");
                            }
                        }
                        catch (Exception e)
                        {
                            workerDump.ReportFormat("An error occured while Creating the Receiver File {0}. Error {1}", hdmiRxFile, e.Message);
                        }
                    }

                    // Uses a .dat suffix; the file holds a header line and the EDID raw data
                    // string, not register lines.
                    String ddcFile = destinationFile.Replace(".txt", ".ddc.dat");
                    try
                    {
                        CreateDdcFile(product, ddcFile, workerDump);
                        if (File.Exists(ddcFile))
                        {
                            zip.AddFile(ddcFile, @".");
                        }
                    }
                    catch (Exception e)
                    {
                        workerDump.ReportFormat("An error occured while Creating the DDC File {0}. Error {1}", ddcFile, e.Message);
                    }

                    String sysInfoFile = destinationFile.Replace(".txt", ".info.txt");
                    try
                    {
                        CreateSystemInfoFile(product, sysInfoFile);
                        if (File.Exists(sysInfoFile))
                        {
                            zip.AddFile(sysInfoFile, @".");
                        }
                    }
                    catch (Exception e)
                    {
                        workerDump.ReportFormat("An error occured while Creating the System Info File {0}. Error {1}", sysInfoFile, e.Message);
                    }

                    String zipFileName = destinationFile.Replace(".txt", ".zip");

                    zip.Save(zipFileName);
                    
                    // RunWorkerCompleted puts this path in the success message.
                    arg.Result = zipFileName;
                }
            };


            // Paths come from the text boxes, so a typed path is used even if it was never saved
            // to settings.
            string selectedFolder = tbHardwareFileLocation.Text;

            string outputFile = tbOutputDumpFileLocation.Text;

            // Only the folder is checked here; CreateMcFile checks for the definition file inside
            // it.
            if (!Directory.Exists(selectedFolder))
            {
                Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Warning, "Hardware Definition Folder not specified");
                return;
            }

            if (outputFile.Count() == 0)
            {
                Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Warning, "Output file not specified");
                return;
            }

            // A name with no dot at all gets .txt so the section suffixes have something to
            // replace, e.g. dump becomes dump.txt.
            if (!outputFile.Contains("."))
            {
                outputFile += ".txt";
            }
            // The section files and the Open buttons replace ".txt" in lower case.
            else if (outputFile.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase))
            {
                // Lower-cases the extension, e.g. dump.TXT becomes dump.txt.
                outputFile = outputFile.Substring(0, outputFile.Length - 4) + ".txt";
            }
            // A bare name such as dump.txt has an empty directory, which Directory.Exists reports
            // as missing, so it is also moved to the Dump folder.
            string outDirectory = Path.GetDirectoryName(outputFile);

            // When the chosen directory is missing, the file name is kept but placed in a Dump
            // folder under the application path, created if needed.
            if (!Directory.Exists(outDirectory))
            {
                string dumpPath = Constants.ApplicationPath + "Dump\\";
                Directory.CreateDirectory(dumpPath);
                outputFile = dumpPath + Path.GetFileName(outputFile);
            }

            // Writing the final path back lets the Open buttons find the files that were actually
            // produced.
            tbOutputDumpFileLocation.Text = outputFile;

            // The array order must match the indices unpacked in DoWork.
            workerDump.RunWorkerAsync(new object[] { Product, selectedFolder, outputFile });
        }

        /// <summary>
        /// Create a files that includes the informations of the system
        /// such as Product Type, firmware versions, serial numbers etc...
        /// </summary>
        /// <param name="product"></param>
        /// <param name="infoFileName"></param>
        private void CreateSystemInfoFile(LandeNex product, String infoFileName)
        {
            // Builds the whole text in memory and writes it in one call; an exception, e.g. from a
            // missing Hid, is caught in DoWork, and then no file is written or zipped.
            StringBuilder sb = new StringBuilder();

            // Timestamp in the current culture's default format.
            sb.AppendLine(DateTime.Now.ToString());

            // Firmware
            sb.AppendFormatLine("Eeprom: {0}", product.EepromVersion.ToString());
            sb.AppendFormatLine("Firmware Backup: {0}", product.FirmwareBackupVersion.ToString());
            sb.AppendFormatLine("Firmware User: {0}", product.FirmwareSpiVersion.ToString());
            sb.AppendFormatLine("Detected Firmware Version: {0}", product.FirmwareVersion.ToString());

            sb.AppendFormatLine("Serial Number (saved): {0}", product.SerialNumber.SerialNumberString);
            
            sb.AppendFormatLine("Serial Number (HID): {0}", product.SerialNumberHid.SerialNumberString);

            // Aux module type
            if (product.AuxModule != null)
            {
                sb.AppendFormatLine("AUX module type: {0}", product.AuxModule.ToString() );
            }
            else
            {
                sb.AppendFormatLine("No AUX module detected");
            }

            // Video module type
            if (product.VideoModule != null)
            {
                sb.AppendFormatLine("Video module type: {0}", product.VideoModule.ToString());
            }
            else
            {
                sb.AppendFormatLine("No Video module detected");
            }

            sb.AppendFormatLine("HID Vendor ID: {0}", product.Hid.VendorId);
            sb.AppendFormatLine("HID Product ID: {0}", product.Hid.ProductId);
            sb.AppendFormatLine("HID Manufacturer: {0}", product.Hid.Manufacturer);
            sb.AppendFormatLine("HID Product: {0}", product.Hid.Product);

            File.WriteAllText(infoFileName, sb.ToString());
        }

        /// <summary>
        /// Copies the family's hardware definition file line by line and writes the live register
        /// value into each register line's -- marker.
        /// </summary>
        private void CreateMcFile(LandeNex product, String hardwareDefFolder, String destinationFile, BackgroundWorker worker)
        {
            if (product.IsRubyFamily)
            {
                // From here hardwareDefFolder holds a full file path; it relies on the folder
                // ending in a separator, as the browse handler ensures.
                hardwareDefFolder += Properties.Settings.Default.RubyHardwareDefinitionFile; // Make sure to use the good one
            }
            else if (product.IsTitanFamily)
            {
                hardwareDefFolder += Properties.Settings.Default.TitanHardwareDefinitionFile; // Make sure to use the good one
            }
            else
            {
                // Other families get a message and no file, and DoWork then skips zipping this
                // section.
                worker.ReportFormat("Product not supported: {0}", product.Name);
                return;
            }

            if (!File.Exists(hardwareDefFolder))
            {
                worker.ReportFormat("Error, unable to find file: {0}", hardwareDefFolder);
                return;
            }

            StringBuilder sb = new StringBuilder();

            System.IO.StreamReader file = new System.IO.StreamReader(hardwareDefFolder);
            try
            {
                // Length is read once for progress; Position belongs to the underlying stream,
                // which can run ahead of the lines read because the reader buffers.
                Int64 fullSize = file.BaseStream.Length;
                string line = file.ReadLine();
                while (line != null)
                {
                    // e.g. after 5,000 of 20,000 bytes, progress is 25.
                    int progress = (int)((double)file.BaseStream.Position / fullSize * 100);
                    worker.ReportProgress(progress);

                    // A line counts as a register line only if it contains both x" and --.
                    if (line.Contains("x\"") && line.Contains("--"))
                    {
                        // Splitting on quote, space and comma, the line x"1A", -- text gives the
                        // tokens x, 1A, --, text, so the address token is element 1.
                        string[] lineSplit = line.Split(new string[] { "\"", " ", ",", }, StringSplitOptions.RemoveEmptyEntries);

                        // If there is not enough information to get the register and its value, we just want to write the line.
                        if (lineSplit.Count() < 2)
                        {
                            sb.AppendLine(line);
                        }
                        else
                        {
                            Int32 addr = 0;
                            // Parsed as hex, so 1A is register 26; a token that is not hex leaves
                            // the line unchanged.
                            bool success = Int32.TryParse(lineSplit[1], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out addr);

                            if (!success)
                            {
                                sb.AppendLine(line);
                            }
                            else
                            {
                                string logString = "";
                                // logString is passed by ref to the register read, and whatever it
                                // holds afterwards goes to worker.ReportLog.
                                byte regValue = MicroControllerCommand.GetRegisterValue(product, (Int16)addr, ref logString);

                                worker.ReportLog("DumpData", LogEntryStatus.Ok, logString);

                                // Doubled braces print literal braces; e.g. value 5 gives -- {
                                // 0x05 | (IntToBinary output) | (005)} -- , and Replace swaps in
                                // this text for every -- in the line.
                                string regValueStr = String.Format("-- {{ 0x{0} | ({1}) | ({2})}} -- ", regValue.ToString("X2"), ConversionHelper.IntToBinary(regValue, true), regValue.ToString("D3"));
                                string newLine = line.Replace("--", regValueStr);
                                sb.AppendLine(newLine);
                            }
                        }
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }

                    line = file.ReadLine();
                }
            }
            finally
            {
                // The reader is closed even when a register read throws; the exception still
                // reaches DoWork.
                if(file != null)
                    file.Dispose();
            }

            // Written only after the whole definition file has been processed, so an exception
            // leaves no new file.
            File.WriteAllText(destinationFile, sb.ToString());

            worker.ReportFormatProgress(0, "Data file '{0}' has been created!", destinationFile);
        }

        /// <summary>
        /// Produces an XML script with one Write element per EEPROM address from 0 to 2047, each
        /// followed by a Sleep of 5, and a final Sleep of 40.
        /// </summary>
        private void CreateEepromFile(LandeNex product, String destinationFile, BackgroundWorker worker)
        {
            worker.ReportProgress(0);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8"" ?>");
            sb.AppendLine(@"<Script>");

            int currentProgress = 0;
            for (int i = 0; i < 2048; i++)
            {
                // Reported only when the whole percentage changes, about 100 reports for 2048
                // reads; e.g. i = 1024 gives 50.
                int progress = (int)(((double)i/2048)*100);
                if (progress != currentProgress)
                {
                    currentProgress = progress;
                    worker.ReportProgress(progress);
                }
                byte regValue = Eeprom.EepromCommand.GetRegisterValue(product, (Int16)i, null);

                // Address as four hex digits and value as two, e.g. address 300 holding 255 gives
                // 012C and FF.
                sb.AppendFormatLine(@"<Write product=""selection"" interface=""02"" component=""A0"" address=""{0}"" count=""1"" direction=""Right"">{1}</Write>", i.ToString("X4"), regValue.ToString("X2"));
                sb.AppendFormatLine(@"<Sleep>5</Sleep>");
            }

            sb.AppendLine(@"<Sleep>40</Sleep>");

            sb.AppendLine(@"</Script>");

            File.WriteAllText(destinationFile, sb.ToString());

            worker.ReportFormatProgress(0, "Eeprom file '{0}' has been created!", destinationFile);
            worker.ReportProgress(100);
        }

        /// <summary>
        /// Reads 256 registers from each of the transmitter's A and B banks and lists them in hex.
        /// </summary>
        private void CreateTransmitterFile(LandeNex product, String destinationFile, BackgroundWorker worker)
        {
            worker.ReportProgress(0);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("HDMI Dump Transmitter");

            sb.AppendLine("-- A --");
            for (int i = 0; i < 256; i++)
            {
                // Progress spans both banks over 512 reads, so bank A covers 0 to 49 and bank B 50
                // to 99; e.g. i = 128 in bank B gives 75.
                int progress = (int)(((double)(i)/512d)*100d);
                worker.ReportProgress(progress);
                byte regValue = HdmiCommand.GetTransmitterAValue(product, (byte)i, null);

                // e.g. register 10 holding 255 is written as [0A] = FF.
                string regString = String.Format("[{0}] = {1}", i.ToString("X2"), regValue.ToString("X2"));
                sb.AppendLine(regString);
            }

            sb.AppendLine("-- B --");
            for (int i = 0; i < 256; i++)
            {
                int progress = (int)((((double)(i+256) / 512d)) * 100d);
                worker.ReportProgress(progress);
                byte regValue = HdmiCommand.GetTransmitterBValue(product, (byte)i, null);

                string regString = String.Format("[{0}] = {1}", i.ToString("X2"), regValue.ToString("X2"));
                sb.AppendLine(regString);
            }

            File.WriteAllText(destinationFile, sb.ToString());

            worker.ReportFormatProgress(0, "Data file '{0}' has been created!", destinationFile);
        }

        /// <summary>
        /// Same layout and progress split as the transmitter dump, reading the receiver's A and B
        /// banks.
        /// </summary>
        private void CreateReceiverFile(LandeNex product, String destinationFile, BackgroundWorker worker)
        {
            worker.ReportProgress(0);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("HDMI Dump Receiver");

            sb.AppendLine("-- A --");
            for (int i = 0; i < 256; i++)
            {
                // The integer 512 is converted to double, so this matches the 512d division in the
                // transmitter loop.
                int progress = (int)(((double)(i)/512)*100d);
                worker.ReportProgress(progress);
                byte regValue = HdmiCommand.GetReceiverAValue(product, (byte)i, null);

                string regString = String.Format("[{0}] = {1}", i.ToString("X2"), regValue.ToString("X2"));
                sb.AppendLine(regString);
            }

            sb.AppendLine("-- B --");
            for (int i = 0; i < 256; i++)
            {
                int progress = (int)((((double)(i + 256) / 512d)) * 100d);
                worker.ReportProgress(progress);
                byte regValue = HdmiCommand.GetReceiverBValue(product, (byte)i, null);

                string regString = String.Format("[{0}] = {1}", i.ToString("X2"), regValue.ToString("X2"));
                sb.AppendLine(regString);
            }

            File.WriteAllText(destinationFile, sb.ToString());

            worker.ReportFormatProgress(0, "Data file '{0}' has been created!", destinationFile);
        }

        private void CreateDdcFile(LandeNex product, String destinationFile, BackgroundWorker worker)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DDC data (EDID)");

            // The file is written even without a video module, holding the header and a note.
            if(product.VideoModule == null)
            {
                sb.AppendLine("No Video Module detected (DDC not possible)");
            }
            else if (product.VideoModule != null)
            {
                // OutputEdid is read only after the update called with the worker has returned.
                product.VideoModule.UpdateOutputEdid(worker);
                sb.AppendLine(product.VideoModule.OutputEdid.RawDataString);
            }

            File.WriteAllText(destinationFile, sb.ToString());

            worker.ReportFormatProgress(0, "Data file '{0}' has been created!", destinationFile);
        }

        /// <summary>
        /// Builds the MC file name from the current text box path with the same suffix rule as
        /// DoWork and opens it with its associated program; if the file is missing, nothing
        /// happens.
        /// </summary>
        private void OpenMcDumpFile_Click(object sender, RoutedEventArgs e)
        {
            String destinationFile = tbOutputDumpFileLocation.Text.Replace(".txt", ".mc.txt");

            if (File.Exists(destinationFile))
            {
                Process.Start(destinationFile);
            }
        }

        /// <summary>
        /// Same lookup for the transmitter file.
        /// </summary>
        private void OpenHdmiTxDumpFile_Click(object sender, RoutedEventArgs e)
        {
            String destinationFile = tbOutputDumpFileLocation.Text.Replace(".txt", ".tx.txt");

            if (File.Exists(destinationFile))
            {
                Process.Start(destinationFile);
            }
        }

        /// <summary>
        /// Same lookup for the receiver file.
        /// </summary>
        private void OpenHdmiRxDumpFile_Click(object sender, RoutedEventArgs e)
        {
            String destinationFile = tbOutputDumpFileLocation.Text.Replace(".txt", ".rx.txt");

            if (File.Exists(destinationFile))
            {
                Process.Start(destinationFile);
            }
        }

        /// <summary>
        /// Same lookup for the DDC file.
        /// </summary>
        private void OpenDdcDumpFile_Click(object sender, RoutedEventArgs e)
        {
            String destinationFile = tbOutputDumpFileLocation.Text.Replace(".txt", ".ddc.dat");

            if (File.Exists(destinationFile))
            {
                Process.Start(destinationFile);
            }
        }

        /// <summary>
        /// Opens the output file's folder in the shell; if that folder is missing, nothing happens.
        /// </summary>
        private void btOpenOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            string destinationFile = tbOutputDumpFileLocation.Text;

            if (destinationFile.Count() == 0)
            {
                Mvm.Logger.Log = new LogEntry("Dump data", LogEntryStatus.Warning, "Output file is not specified");
                return;
            }

            // For a bare file name this is empty, so no folder opens.
            string outDirectory = Path.GetDirectoryName(destinationFile);

            if (Directory.Exists(outDirectory))
            {
                Process.Start(outDirectory);
            }
        }

        /// <summary>
        /// Same lookup for the EEPROM file.
        /// </summary>
        private void OpenEepromDumpFile_Click(object sender, RoutedEventArgs e)
        {
            String destinationFile = tbOutputDumpFileLocation.Text.Replace(".txt", ".eeprom.txt");

            if (File.Exists(destinationFile))
            {
                Process.Start(destinationFile);
            }
        }
    }
}
