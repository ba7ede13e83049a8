/*
 * Runs a firmware update on a BackgroundWorker and mirrors its progress into bindable properties
 * for a view. BaseUpdateAsync marks the view model busy and clears the log. It then hands the
 * current product, its destination and IO card, and the chosen file to the FirmwareUpdater built
 * in the constructor. Progress reports are routed to a special-message property, the shared logger
 * or the text log. The completion handler turns the worker's result into summary lines, restores
 * the product's destination and clears the busy state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace ObvaVo.UI
{
    public abstract class FirmwareUpdateViewModelBase : BasicViewModel
    {
        #region Properties

        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get; set; }

        /// <summary>
        /// Built once in the constructor from the same Mvm, so every update started here goes
        /// through this one instance.
        /// </summary>
        protected FirmwareUpdater Updater { get; set; }

        private Boolean _IsBusy { get; set; }
        public Boolean IsBusy 
        {
            get
            {
                return _IsBusy;
            }

            set
            {
                _IsBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        private int _ProgressValue{ get; set; }
        public int ProgressValue 
        {
            get
            {
                return _ProgressValue;
            }

            set
            {
                _ProgressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
        }

        private StringBuilder _FirmwareUpdateLog { get; set; }
        public StringBuilder FirmwareUpdateLog 
        {
            get
            {
                return _FirmwareUpdateLog;
            }

            protected set
            {
                _FirmwareUpdateLog = value;
                NotifyPropertyChanged("FirmwareUpdateLog");
            }
        }

        private string _SpecialMessage { get; set; }
        public string SpecialMessage 
        {
            get
            {
                return _SpecialMessage;
            }

            set
            {
                _SpecialMessage = value;
                NotifyPropertyChanged("SpecialMessage");
            }
        }

        #endregion

        #region Constructor

        public FirmwareUpdateViewModelBase(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm)
        {
            this.Mvm = mvm;
            IsBusy = false;
            // The log must exist before any update, because BaseUpdateAsync clears and appends to
            // it without a null check.
            FirmwareUpdateLog = new StringBuilder();

            this.Updater = new FirmwareUpdater(this.Mvm);
        }

        #endregion

        #region Methods

        /// <summary>
        /// This class never assigns it, yet the completion handler writes it back to
        /// CurrentProduct.CurrentDestination. A derived class that never sets it resets the
        /// destination to the enum's default value.
        /// </summary>
        protected EDestination InitialDestination { get; set; }

        /// <summary>
        /// Returns as soon as the worker starts. ProgressChanged and RunWorkerCompleted are raised
        /// on the calling thread when it has a synchronization context, which lets their handlers
        /// touch bound properties.
        /// </summary>
        protected void BaseUpdateAsync(String fileName)
        {
            IsBusy = true;

            #region Reset TextBoxLog
            // Clears the file queued on the main view model before the update starts, whatever
            // fileName is passed in.
            if (Mvm.PendingFirmwareFileToInstall != null)
            {
                Mvm.PendingFirmwareFileToInstall = null;
            }
            FirmwareUpdateLog.Clear();
            // Clearing a StringBuilder raises no change event, so the view is told explicitly, as
            // it is after the appends below.
            NotifyPropertyChanged("FirmwareUpdateLog");
            #endregion

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += (s, arg) =>
            {
                // The worker and its DoWork arguments go to the updater so it can report progress
                // and set arg.Result, which the completion handler reads.
                Updater.Update(Mvm.CurrentProduct, Mvm.CurrentProduct.CurrentDestination, fileName, Mvm.CurrentProduct.CurrentIoCard, false, worker, arg);
            };

            worker.ProgressChanged += (s, arg) =>
            {
                if (arg.UserState is String)
                {
                    // Text wrapped in double braces goes to SpecialMessage with the braces
                    // stripped. "{{Reboot}}" has 10 characters, so Substring(2, 6) yields
                    // "Reboot", and "{{}}" yields an empty message.
                    if ((arg.UserState as String).StartsWith("{{") && (arg.UserState as String).EndsWith("}}"))
                    {
                        this.SpecialMessage = (arg.UserState as String).Substring(2, (arg.UserState as String).Count() - 4);
                    }
                    else
                    {
                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, (arg.UserState as String));
                        this.FirmwareUpdateLog.AppendLine((arg.UserState as String));
                        this.NotifyPropertyChanged("FirmwareUpdateLog");

                    }

                }
                else if (arg.UserState is LogEntry)
                {
                    LogEntry log = arg.UserState as LogEntry;
                    // Entries whose message is exactly "<L>" or "<S>" take the SpecialMessage
                    // branch, and every other entry goes to the logger unchanged.
                    if (log.Message == "<L>" || log.Message=="<S>")
                    {
                        this.SpecialMessage = arg.UserState as String;
                    }
                    else
                    {
                        this.Mvm.Logger.Log = log;
                    }
                }

                // A report of 0 percent leaves ProgressValue as it was, so message-only reports do
                // not reset the bar.
                if (arg.ProgressPercentage > 0)
                {
                    this.ProgressValue = arg.ProgressPercentage;
                }
            };

            worker.RunWorkerCompleted += (s, arg) =>
            {
                // Error and Cancelled are tested before Result, because reading Result after a
                // failed or cancelled run throws.
                if (arg.Error != null)
                {
                    this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Error, arg.Error.Message);
                    this.FirmwareUpdateLog.AppendLine("An error occurred");
                }
                else if (arg.Cancelled)
                {
                    this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Warning, "Firmware Update has been cancelled");
                    this.FirmwareUpdateLog.AppendLine("Firmware Update has been cancelled");
                }
                else if (arg.Result is String)
                {
                    this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, arg.Result as String);
                    this.FirmwareUpdateLog.AppendLine(arg.Result as String);
                }
                else if (arg.Result is ObvaVo.Actions.ActionInstallFirmware)
                {
                    ObvaVo.Actions.ActionInstallFirmware aif = (ObvaVo.Actions.ActionInstallFirmware)arg.Result;
                    if (aif.Success)
                    {
                        TimeSpan ts = aif.Duration;
                        // Only the Minutes and Seconds components are used, so a run of 1 h 2 min
                        // 5 s prints "2 minutes 5 seconds".
                        string duration = String.Format("Firmware Update Duration: {0} minutes {1} seconds.", ts.Minutes, ts.Seconds);

                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, "Firmware updated!");
                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, duration);

                        this.FirmwareUpdateLog.AppendLine("Firmware updated!");
                        this.FirmwareUpdateLog.AppendLine(duration);
                    }
                    else
                    {
                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, "Firmware update failed.");
                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, "See Log file for more details.");
                        this.FirmwareUpdateLog.AppendLine("Firmware update failed.");
                        this.FirmwareUpdateLog.AppendLine("See Log file for more details.");
                    }
                }
                else if (arg.Result is List<ObvaVo.Actions.ActionInstallFirmware>)
                {
                    Boolean success = true;
                    List<ObvaVo.Actions.ActionInstallFirmware> list = (List<ObvaVo.Actions.ActionInstallFirmware>)arg.Result;
                    // ANDs every card's flag without short-circuiting. An empty list leaves
                    // success true and reports all cards as updated.
                    list.ForEach(item => success = success & item.Success);
                    if (success)
                    {
                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, "All io cards have been successfully updated.");
                        this.FirmwareUpdateLog.AppendLine("All io cards have been successfully updated.");
                    }
                    else
                    {
                        this.Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Ok, "Some io cards have not been successfully updated.");
                        this.FirmwareUpdateLog.AppendLine("Some io cards have not been successfully updated.");
                    }
                    
                }

                // Runs after every outcome, errors included, so the destination is restored
                // whatever the updater left it at.
                if (this.Mvm.CurrentProduct != null)
                {
                    this.Mvm.CurrentProduct.CurrentDestination = InitialDestination;
                }

                ProgressValue = 0;
                IsBusy = false;
                this.NotifyPropertyChanged("FirmwareUpdateLog");
                // Makes WPF re-query CanExecute on all commands now, rather than at the next input
                // event, so command-bound controls refresh once the update ends.
                CommandManager.InvalidateRequerySuggested();
            };

            worker.RunWorkerAsync();
        }

        #endregion
    }
}
