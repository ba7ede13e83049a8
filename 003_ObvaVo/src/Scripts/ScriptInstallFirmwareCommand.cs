/*
 * Runs one InstallFirmware script element. CreateCommand keeps each XML attribute as raw text. Run
 * later converts that text with Script.GetAttributeValue, applies defaults, and stores the typed
 * values in the base Attributes dictionary through the public properties. It then passes the
 * product, destination, file, IO card and quiet flag to FirmwareUpdater.Update together with a
 * DoWorkEventArgs. Update reports its outcome through Cancel and Result, and Run turns that into
 * progress messages and the Success flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Windows;
using System.ComponentModel;
using System.IO;
using ObvaVo.Actions;

namespace ObvaVo.Scripts
{
    public class ScriptInstallFirmwareCommand : ScriptCommand
    {
        #region Constants

        // Command Name
        public const string CommandName = "InstallFirmware";

        // Command Description
        public const string CommandDescription = "Script command to install a firmware";

        // Product attribute
        public const string ProductAttribute = "product";

        // IoCard attribute
        public const string IoCardAttribute = "ioCard";

        // File attribute
        public const string FileNameAttribute = "file";

        // Destination attribute
        public const string DestinationAttribute = "destination";

        // Source Address attribute
        public const string SourceAddressAttribute = "sourceAddress";

        // Destination Address attribute
        public const string DestinationAddressAttribute = "destinationAddress";

        //Do CheckSum attribute
        public const string DoCheckSumAttribute = "verifyChecksum";

        // Copy Eeeprom attribute
        public const string CopyEeepromAttribute = "copyEeprom";

        // Copy Only If Required attribute
        public const string CopyOnlyIfRequiredAttribute = "copyOnlyIfRequired";

        // Reset after attribute
        public const string ResetAfterAttribute = "resetAfter";

        // Quiet attribute
        public const string QuietAttribute = "quiet";

        #endregion

        #region Private attributes

        /// <summary>
        /// Created anew on each Run from the view model held in Mvm.
        /// </summary>
        private FirmwareUpdater FirmwareInstaller;

        /// <summary>
        /// The StrVal properties hold attribute text exactly as read from the XML.
        /// XPathNavigator.GetAttribute returns an empty string for an absent attribute, and the
        /// text is only parsed in Run, so a bad value shows up when the script runs, not when it
        /// loads.
        /// </summary>
        private string ProductAttributeStrVal { get; set; }

        private string IoCardAttributeStrVal { get; set; }

        private string FileNameAttributeStrVal { get; set; }

        private string DestinationAttributeStrVal { get; set; }

        private string SourceAddressAttributeStrVal { get; set; }

        private string DestinationAddressAttributeStrVal { get; set; }

        private string DoCheckSumAttributeStrVal { get; set; }

        private string CopyEeepromAttributeStrVal { get; set; }

        private string CopyOnlyIfRequiredAttributeStrVal { get; set; }

        private string ResetAfterAttributeStrVal { get; set; }

        private string QuietAttributeStrVal { get; set; }

        #endregion

        #region Public attributes

        /// <summary>
        /// The typed properties read and write the base Attributes dictionary, keyed by the
        /// attribute name constants. Each getter casts the stored object, so the stored value must
        /// already be of the property's type.
        /// </summary>
        public LandeNex Product
        {
            get { return (LandeNex)Attributes[ProductAttribute]; }
            set { Attributes[ProductAttribute] = value; }
        }

        public int IoCard
        {
            get { return (int)Attributes[IoCardAttribute]; }
            set { Attributes[IoCardAttribute] = value; }
        }

        public string FileName
        {
            get { return (string)Attributes[FileNameAttribute]; }
            set { Attributes[FileNameAttribute] = value; }
        }

        public EDestination Destination
        {
            get { return (EDestination)Attributes[DestinationAttribute]; }
            set { Attributes[DestinationAttribute] = value; }
        }

        public int SourceAddress
        {
            get { return (int)Attributes[SourceAddressAttribute]; }
            set { Attributes[SourceAddressAttribute] = value; }
        }

        public int DestinationAddress
        {
            get { return (int)Attributes[DestinationAddressAttribute]; }
            set { Attributes[DestinationAddressAttribute] = value; }
        }

        public bool DoCheckSum
        {
            get { return (bool)Attributes[DoCheckSumAttribute]; }
            set { Attributes[DoCheckSumAttribute] = value; }
        }

        public bool CopyEeprom
        {
            get { return (bool)Attributes[CopyEeepromAttribute]; }
            set { Attributes[CopyEeepromAttribute] = value; }
        }

        public bool CopyOnlyIfRequired
        {
            get { return (bool)Attributes[CopyOnlyIfRequiredAttribute]; }
            set { Attributes[CopyOnlyIfRequiredAttribute] = value; }
        }

        public bool ResetAfter
        {
            get { return (bool)Attributes[ResetAfterAttribute]; }
            set { Attributes[ResetAfterAttribute] = value; }
        }

        public bool Quiet
        {
            get { return (bool)Attributes[QuietAttribute]; }
            set { Attributes[QuietAttribute] = value; }
        }
        #endregion

        #region Factory Pattern

        /// <summary>
        /// Skeleton element offered to script authors. It lists only product, ioCard, file,
        /// destination and quiet, so any attribute left out falls back to its default in Run. The
        /// file path is built from Constants.ApplicationPath plus a Firmwares folder.
        /// </summary>
        public static string XmlElementTemplate
        {
            get
            {
                return "<InstallFirmware " + Environment.NewLine +
                            "\t\t\tproduct=\"[selection|RX|TX|switch]\" " + Environment.NewLine +
                            "\t\t\tioCard=\"0\" " + Environment.NewLine +
                            "\t\t\tfile=\"" + Constants.ApplicationPath + "Firmwares\\<Enter File Name Here>\" " + Environment.NewLine +
                            "\t\t\tdestination=\"Local\" " + Environment.NewLine +
                            "\t\t\tquiet=\"True\" " + Environment.NewLine +
                            "/>" + Environment.NewLine;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Reads every attribute with an empty namespace URI. The line number is passed by ref but
        /// not changed here.
        /// </summary>
        public static ScriptInstallFirmwareCommand CreateCommand(XPathNavigator nav, ref int line, Script script)
        {
            try
            {
                return new ScriptInstallFirmwareCommand(script,line)
                {
                    ProductAttributeStrVal = nav.GetAttribute(ProductAttribute, ""),
                    IoCardAttributeStrVal = nav.GetAttribute(IoCardAttribute, ""),
                    FileNameAttributeStrVal = nav.GetAttribute(FileNameAttribute, ""),
                    DestinationAttributeStrVal = nav.GetAttribute(DestinationAttribute, ""),
                    SourceAddressAttributeStrVal = nav.GetAttribute(SourceAddressAttribute, ""),
                    DestinationAddressAttributeStrVal = nav.GetAttribute(DestinationAddressAttribute,""),
                    DoCheckSumAttributeStrVal = nav.GetAttribute(DoCheckSumAttribute, ""),
                    CopyEeepromAttributeStrVal = nav.GetAttribute(CopyEeepromAttribute,""),
                    CopyOnlyIfRequiredAttributeStrVal = nav.GetAttribute(CopyOnlyIfRequiredAttribute,""),
                    ResetAfterAttributeStrVal = nav.GetAttribute(ResetAfterAttribute,""),
                    QuietAttributeStrVal = nav.GetAttribute(QuietAttribute,"")
                };
            }
            catch (Exception ex)
            {
                // The constructor throws when the main window has no ValvalinViewModel; that
                // failure is shown here and null is returned, so callers must handle a null
                // command.
                MessageBox.Show(ex.Message, "SydaLix");
                return null;
            }
        }
        #endregion

        public SydaLix.ViewModel.ValvalinViewModel Mvm { get; set; }

        #region Other Constructor

        /// <summary>
        /// Needs the WPF main window's DataContext to be a ValvalinViewModel, which is kept in Mvm
        /// for the firmware updater. Otherwise it throws ScriptException, which CreateCommand turns
        /// into a message box and a null result.
        /// </summary>
        public ScriptInstallFirmwareCommand(Script script, int line)
            : base(script,CommandName, line, CommandDescription)
        {
            if (Application.Current.MainWindow.DataContext is SydaLix.ViewModel.ValvalinViewModel)
                Mvm = Application.Current.MainWindow.DataContext as SydaLix.ViewModel.ValvalinViewModel;
            else
                throw new ScriptException("Unable to run this command, a required binding (mvm) is missing");
        }

        #endregion

        /// <summary>
        /// Parameters are validated in a fixed order, and each step reports progress with the raw
        /// text and then the parsed value. Any exception thrown before the try block, such as a
        /// missing file, goes to the caller instead of being reported as an error status.
        /// </summary>
        public override void Run(BackgroundWorker worker)
        {
            Worker = worker;

            // Start
            Success = false;

            // Declare 
            ReportProgress(1, "Script Item: Install Firmware");

            //validate parameters
            ReportProgress(2, "Validating Parameters...");
            ReportProgress(3, "Parameter '{0}='{1}", ProductAttribute, ProductAttributeStrVal);
            // The product has no default (null), so an unknown or empty product value ends in the
            // check below.
            Product = (LandeNex)Script.GetAttributeValue(Line, CommandName, ProductAttribute, ProductAttributeStrVal, "", typeof(LandeNex), null);

            // A missing product ends the command quietly without an exception, and Success stays
            // false.
            if (Product == null)
            {
                ReportProgress(3, "Product not found: {0}", ProductAttributeStrVal);
                return;
            }
            ReportProgress(4, "Found: {0}", Product.UniqueID);

            // IoCard is reset to 0 and only read from the script when the product is a switch
            // main. For any other product the ioCard attribute is ignored.
            IoCard = 0;
            if (Product.IsSwitchMain)
            {
                ReportProgress(5, "Parameter '{0}='{1}", IoCardAttribute, IoCardAttributeStrVal);
                IoCard = (int)Script.GetAttributeValue(Line, CommandName, IoCardAttribute, IoCardAttributeStrVal, "d#", typeof(int), 0);
                ReportProgress(6, "Found: {0} [if required]", IoCard);
            }

            ReportProgress(7, "Parameter '{0}='{1}", FileNameAttribute, FileNameAttributeStrVal);
            FileName = (string)Script.GetAttributeValue(Line, CommandName, FileNameAttribute, FileNameAttributeStrVal, "", typeof(string), null);
            // The path is checked before any device work starts. A missing file throws
            // FileNotFoundException with the path as the file name.
            if (File.Exists(FileName))
            {
                ReportProgress(8, "Found: {0}", FileName);
            }
            else
            {
                ReportProgress(8, "File doesn't exists: {0}", FileName);
                throw new FileNotFoundException("File not found:", FileName);
            }

            ReportProgress(9, "Parameter '{0}='{1}", DestinationAttribute, DestinationAttributeStrVal);
            // Falls back to EDestination.Local when the attribute is absent.
            Destination = (EDestination)Script.GetAttributeValue(Line, CommandName, DestinationAttribute, DestinationAttributeStrVal, "", typeof(EDestination), EDestination.Local);
            ReportProgress(10, "Found: {0}", Destination);

            ReportProgress(11, "Parameter '{0}='{1}", SourceAddressAttribute, SourceAddressAttributeStrVal);
            // -1 is the fallback, and the progress text marks it as "(auto)". For example, an
            // omitted sourceAddress is reported as "-1 (auto)".
            SourceAddress = (int)Script.GetAttributeValue(Line, CommandName, SourceAddressAttribute, SourceAddressAttributeStrVal, "", typeof(int), -1);
            ReportProgress(12, "Found: {0} {1}", SourceAddress, SourceAddress == -1 ? "(auto)" : "");

            ReportProgress(13, "Parameter '{0}='{1}", DestinationAddressAttribute, DestinationAddressAttributeStrVal);
            DestinationAddress = (int)Script.GetAttributeValue(Line, CommandName, DestinationAddressAttribute, DestinationAddressAttributeStrVal, "", typeof(int), -1);
            ReportProgress(14, "Found: {0} {1}", DestinationAddress, DestinationAddress == -1 ? "(auto)" : "");

            ReportProgress(15, "Parameter '{0}='{1}", DoCheckSumAttribute, DoCheckSumAttributeStrVal);
            // The checksum, EEPROM copy, copy-only-if-required, reset and quiet flags all default
            // to true when their attribute is absent.
            DoCheckSum = (bool)Script.GetAttributeValue(Line, CommandName, DoCheckSumAttribute, DoCheckSumAttributeStrVal, "", typeof(bool), true);
            ReportProgress(16, "Found: {0}", DoCheckSum);

            CopyEeprom = false;
            // CopyEeprom is read only for the Ruby or Titan families. For every other product it
            // stays false whatever the script says.
            if ((Product.IsRubyFamily) || (Product.IsTitanFamily))
            {
                ReportProgress(17, "Parameter '{0}='{1}", CopyEeepromAttribute, CopyEeepromAttributeStrVal);
                CopyEeprom = (bool)Script.GetAttributeValue(Line, CommandName, CopyEeepromAttribute, CopyEeepromAttributeStrVal, "", typeof(bool), true);
                ReportProgress(18, "Found: {0}", CopyEeprom);
            }

            ReportProgress(19, "Parameter '{0}='{1}", CopyOnlyIfRequiredAttribute, CopyOnlyIfRequiredAttributeStrVal);
            CopyOnlyIfRequired = (bool)Script.GetAttributeValue(Line, CommandName, CopyOnlyIfRequiredAttribute, CopyOnlyIfRequiredAttributeStrVal, "", typeof(bool), true);
            ReportProgress(20, "Found: {0}", CopyOnlyIfRequired);

            ReportProgress(21, "Parameter '{0}='{1}", ResetAfterAttribute, ResetAfterAttributeStrVal);
            ResetAfter = (bool)Script.GetAttributeValue(Line, CommandName, ResetAfterAttribute, ResetAfterAttributeStrVal, "", typeof(bool), true);
            ReportProgress(22, "Found: {0}", ResetAfter);

            ReportProgress(21, "Parameter '{0}='{1}", QuietAttribute, QuietAttributeStrVal);
            Quiet = (bool)Script.GetAttributeValue(Line, CommandName, QuietAttribute, QuietAttributeStrVal, "", typeof(bool), true);
            ReportProgress(22, "Found: {0}", Quiet);
            ReportProgress(23, "Parameters Validation Successful!");

            // The DoWorkEventArgs carries this command as its argument. After Update returns,
            // Cancel and Result are the only outcome this method inspects.
            FirmwareInstaller = new FirmwareUpdater(Mvm);
            DoWorkEventArgs doWorkEventArgs = new DoWorkEventArgs(this);

            try
            {
                FirmwareInstaller.Update(Product, Destination, FileName, IoCard, Quiet, worker, doWorkEventArgs);

                // Cancellation is checked before Result. It is reported with Cancelling status and
                // leaves Success false.
                if (doWorkEventArgs.Cancel)
                {
                    ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.Cancelling, this, "Firmware Update has been cancelled", "Firmware Update has been cancelled", null);
                }
                else
                {
                    // Single
                    if (doWorkEventArgs.Result is string)
                    {
                        ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, doWorkEventArgs.Result as string, null, null);
                    }
                    else if (doWorkEventArgs.Result is ActionInstallFirmware)
                    {
                        ActionInstallFirmware action = (ActionInstallFirmware)doWorkEventArgs.Result;
                        if (action.Success)
                        {
                            // Only the Minutes and Seconds components are shown. For example, a
                            // span of 00:03:07 is reported as "3 minutes 7 seconds".
                            TimeSpan span = action.Duration;
                            string strSpan = string.Format("Firmware Update Duration: {0} minutes {1} seconds.", span.Minutes, span.Seconds);
                            ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, "Firmware updated!" + Environment.NewLine, "Firmware updated!", null);
                            ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, strSpan + Environment.NewLine, strSpan, null);
                            Success = true;
                        }
                        else
                        {
                            ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, "Firmware update failed." + Environment.NewLine, "Firmware update failed.", null);
                            ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, "See Log file for more details." + Environment.NewLine, "See Log file for more details.", null);
                        }
                    }

                    // Multiple (sequential)
                    if (doWorkEventArgs.Result is List<ActionInstallFirmware>)
                    {
                        List<ActionInstallFirmware> actions = (List<ActionInstallFirmware>)doWorkEventArgs.Result;

                        bool success = true;
                        actions.ForEach(item => { success &= item.Success; });

                        if (success)
                        {
                            ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, "All io cards have been successfully updated." + Environment.NewLine, "All io cards have been successfully updated.", null);
                            Success = true;
                        }
                        else
                        {
                            ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.CommandCompleted, this, "Some io cards have not been successfully updated." + Environment.NewLine, "Some io cards have not been successfully updated.", null);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from Update or from reporting are reported with Error status and the
                // exception object, and are not rethrown.
                ObvaVo.Scripts.Script.ReportProgress(worker, 100, EScriptStatus.Error, this, "An error occurred", exception.Message, exception);
            }
        }
    }
}
