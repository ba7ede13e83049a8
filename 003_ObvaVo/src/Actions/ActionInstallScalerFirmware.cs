/*
 * Installs scaler firmware on a product that has an RX scaler module, as a script action run on a
 * background worker. DoWork checks for the module and resolves the firmware file. It calls
 * InstallFirmware once for the boot loader when asked, then once for the main firmware, stopping
 * early on cancellation and rebooting the product if requested. InstallFirmware gives the scaler
 * three callbacks that share a text buffer and a line counter; they batch output lines into
 * progress reports and turn percentage messages into progress values.
 */
#region using
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.ComponentModel;
#endregion

namespace ObvaVo.Actions
{
    public class ActionInstallScalerFirmware : ScriptAction
    {
        
        #region Properties
        /// <summary>
        /// Product to act upon.
        /// </summary>
        public LandeNex Product { get; set; }

        /// <summary>
        /// Flag to install boot loader before main firmware (needed only if corrupted).
        /// </summary>
        public bool InstallLoaderBefore { get; set; }

        /// <summary>
        /// Flag to reset switch when done, to be synchronize with Rx and Tx.
        /// </summary>
        public bool ResetAfter { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="product">Product to act upon.</param>
        /// <param name="installLoaderBefore">Flag to install boot loader before main firmware.</param>
        /// <param name="resetAfter">Flag to reset product when done.</param>
        /// <param name="worker">Background worker.</param>
        public ActionInstallScalerFirmware(LandeNex product, 
            bool installLoaderBefore, bool resetAfter, BackgroundWorker worker) :
            base(worker)
        {
            Product = product;
            InstallLoaderBefore = installLoaderBefore;
            ResetAfter = resetAfter;
        }
        #endregion

        #region Methods
        public override string Description
        {
            get { return "Install Scaler Firmware"; }
        }

        public override string Name
        {
            get { return "InstallScalerFirmware"; }
        }

        protected override void DoWork()
        {
            if (!Product.IsVideoModuleRxScaler)
            {
                throw new ScriptActionException(this, "Module RX-SCALER not detected");
            }
            // The same firmware file is used for the boot loader pass and the main pass; only the
            // flag given to InstallFirmware differs.
            var firmwareFile = FirmwareFile.GetFirmwareFullPathAndFileName(
                EFirmwareType.VGSCALER);
            Worker.ReportProgress(0, string.Format("Installing scaler firmware {0}", firmwareFile));
            if (InstallLoaderBefore)
            {
                Worker.ReportProgress(0, "Installing boot firmware...");
                InstallFirmware(firmwareFile, true);
                // Cancelled is refreshed by the progress callback inside InstallFirmware.
                // Returning here leaves Success unchanged, so a cancelled install is not marked as
                // a success.
                if (Cancelled)
                {
                    return;
                }
                Worker.ReportProgress(0, "Boot firmware done.");
            }
            Thread.Sleep(1000);
            Worker.ReportProgress(0, "Installing scaler firmware...");
            InstallFirmware(firmwareFile, false);
            if (Cancelled)
            {
                return;
            }
            Worker.ReportProgress(0, "Scaler firmware installed.");
            if (ResetAfter)
            {
                Product.Reboot(Worker);
            }
            // Success is set only once the main install has finished without cancellation and the
            // optional reboot has run.
            Success = true;
        }

        protected void InstallFirmware(string firmwareFile, bool installBootLoaderBefore)
        {
            // counter and dosLog are shared by all three callbacks below, so every access to them
            // is made under a lock on dosLog.
            var counter = 0;
            StringBuilder dosLog = new StringBuilder();
            Product.Scaler.InstallFirmware(firmwareFile, installBootLoaderBefore,
                (s, arg) =>
                {
                    if (arg.Data != null)
                    {
                        lock (dosLog)
                        {
                            counter++;
                            if (counter % 4 == 0)
                            {
                                dosLog.Append(arg.Data);
                                Worker.ReportProgress(0, dosLog.ToString());
                                dosLog.Clear();
                            }
                            else
                            {
                                dosLog.Append(arg.Data + Environment.NewLine);
                            }
                        }
                    }
                },
                (s, arg) =>
                {
                    if (arg.Data != null)
                    {
                        lock (dosLog)
                        {
                            // Error lines count against the same counter as output lines, so one
                            // batch may mix both kinds. Here the newline is appended before the
                            // flush check.
                            dosLog.Append(arg.Data + Environment.NewLine);
                            counter++;
                            if (counter % 4 == 0)
                            {
                                Worker.ReportProgress(0, dosLog.ToString());
                                dosLog.Clear();
                            }
                        }
                    }
                },
                (message) =>
                {
                    if (message != null)
                    {
                        if (message.Contains("%")) //Install firmware
                        {
                            // For a message such as "45%" the split gives "45", which parses to 45
                            // and is reported as progress 45.
                            var strings = message.Split(new[] { "%" }, 
                                StringSplitOptions.RemoveEmptyEntries); // Remove empty entries is mandatory since 
                            // the ERASING message actually contains a percentage sign !
                            if (strings.Count() > 0) // in case strings is empty
                            {
                                int progress = 0;
                                if (Int32.TryParse(strings[0], out progress)) // I did not use TryParse on the string which contains
                                    // the % sign, this caused Int32.TryParse to fail and report 0%.
                                {
                                    // The value is reduced modulo 100, so "100%" is reported as 0.
                                    int module100 = progress % 100;
                                    Worker.ReportProgress(module100);
                                }
                            }
                        }
                        else
                        {
                            Worker.ReportProgress(0, message);
                        }
                        // Any buffered lines are flushed on each progress message, so output is
                        // not held back waiting for a fourth line.
                        lock (dosLog)
                        {
                            if (dosLog.Length > 0)
                            {
                                Worker.ReportProgress(0, dosLog.ToString());
                                dosLog.Clear();
                            }
                        }
                    }
                    // Returns false once cancellation is pending on the worker. The same value is
                    // kept in Cancelled for DoWork to check after each pass.
                    Cancelled = Worker.CancellationPending;
                    return !Cancelled;
                }
            );
        } // InstallFirmware

        public override string ToString()
        {
            // Gives "[InstallScalerFirmware] (Install Scaler Firmware)".
            return string.Format("[{0}] ({1})", Name, Description);
        }
        #endregion
    }
}
