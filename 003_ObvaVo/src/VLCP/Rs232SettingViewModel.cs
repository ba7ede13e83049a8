/*
 * Wraps one RS-232 setting of a device for the UI, exposing its id, description, current value,
 * allowed values and three commands. Refresh reads the setting from the device and Apply writes
 * it. Each runs on a BackgroundWorker that brackets the call with VlcpBegin and VlcpEnd and keeps
 * Vvm.IsBusy raised meanwhile. Default only changes the value locally. The Vlcp, Mvm and Vvm
 * accessors all come from the parent view model, so Parent must be set before any command runs.
 */
using System.Windows.Input;

namespace ObvaVo.VLCP
{
    public class Rs232SettingViewModel : BasicViewModel
    {
        /// <summary>
        /// These pass-throughs read the parent on every access, so they always reflect the parent's
        /// current objects.
        /// </summary>
        public Vlcp Vlcp
        {
            get { return Parent.Vlcp; }
        }
        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm
        {
            get { return Parent.Mvm; }
        }
        public VlcpViewModel Vvm
        {
            get { return Parent.Vvm; }
        }

        /// <summary>
        /// Set by the constructor, and every command reaches the device and the busy flag through
        /// it.
        /// </summary>
        public VlcpRemoteRs232SettingsViewModel Parent { get; set; }

        private IRs232Setting Setting { get; set; }

        public string CmdId
        {
            get { return Setting.CommandId; }
        }
        
        public string Description
        {
            get { return Setting.Description; }
        }
        
        /// <summary>
        /// The setter writes to the setting but raises no change notification. Nothing is sent to
        /// the device until Apply runs.
        /// </summary>
        public string SelectedValue
        {
            get { return Setting.Value; }
            set { Setting.Value = value; }
        }
        
        public string[] PossibleValues
        {
            get { return Setting.Values; }
        }

        public Rs232SettingViewModel(VlcpRemoteRs232SettingsViewModel parent, IRs232Setting setting)
        {
            Parent = parent;
            Setting = setting;
        }

        /// <summary>
        /// Each command is built on first read and then cached, so bindings keep getting the same
        /// instance.
        /// </summary>
        private RelayCommand _Refresh;
        public ICommand Refresh
        {
            get
            {
                return _Refresh ?? (_Refresh = new RelayCommand(param =>
                                                                    {
                                                                        // The busy flag is raised on the calling thread
                                                                        // before the worker starts, and it is cleared only
                                                                        // in RunWorkerCompleted.
                                                                        Vvm.IsBusy = true;
                                                                        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                                                                        bw.WorkerReportsProgress = true;
                                                                        Vvm.DisplayAndLog(LogEntryStatus.Ok, "Refreshing RS232 data...");
                                                                        bw.DoWork += (s, arg) =>
                                                                                         {
                                                                                             // VlcpBegin runs outside the try, so if it throws,
                                                                                             // neither Refresh nor VlcpEnd runs.
                                                                                             Vlcp.VlcpBegin(bw);

                                                                                             // If Refresh throws, VlcpEnd still runs; the error
                                                                                             // then arrives in RunWorkerCompleted.
                                                                                             try
                                                                                             {
                                                                                                 Setting.Refresh(bw);
                                                                                             }
                                                                                             finally
                                                                                             {
                                                                                                 Vlcp.VlcpEnd(bw);
                                                                                             }
                                                                                         };
                                                                        // Progress reports and completion are handled first
                                                                        // by the main view model's default handlers.
                                                                        bw.ProgressChanged += Mvm.DefaultProgressChanged;
                                                                        bw.RunWorkerCompleted += (s, arg) =>
                                                                                                     {
                                                                                                         Mvm.DefaultRunWorkerCompleted(s, arg);

                                                                                                         // SelectedValue is announced again on success and on
                                                                                                         // failure, so the UI rereads whatever value the
                                                                                                         // setting now holds.
                                                                                                         NotifyPropertyChanged("SelectedValue");

                                                                                                         // arg.Error holds any exception thrown in DoWork,
                                                                                                         // including one from Refresh that was raised after
                                                                                                         // VlcpEnd had run.
                                                                                                         if (arg.Error == null)
                                                                                                         {
                                                                                                             Vvm.DisplayAndLog(LogEntryStatus.Ok, "RS-232 data refreshed");
                                                                                                         }
                                                                                                         else
                                                                                                         {
                                                                                                             Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to refresh RS-232 data");
                                                                                                         }
                                                                                                         Vvm.IsBusy = false;
                                                                                                     };
                                                                        bw.RunWorkerAsync();
                                                                    },
                                                               param => true
                                                        )
                            );
            }
        }

        private RelayCommand _Default;
        public ICommand Default
        {
            get
            {
                return _Default ?? (_Default = new RelayCommand(param =>
                                                                    {
                                                                        // Resets the value only on this object; the device
                                                                        // keeps its value until Apply runs.
                                                                        Setting.SelectDefault();

                                                                        NotifyPropertyChanged("SelectedValue");
                                                                    },
                                                                    param => true
                                                        )
                            );
            }
        }

        private RelayCommand _Apply;
        public ICommand Apply
        {
            get
            {
                // Apply sends the current value in the background. If Apply throws, VlcpEnd still
                // runs, but no success or failure message is logged here.
                return _Apply ?? (_Apply = new RelayCommand(param =>
                                                                    {
                                                                        Vvm.IsBusy = true;
                                                                        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                                                                        bw.WorkerReportsProgress = true;
                                                                        bw.DoWork += (s, arg) =>
                                                                                         {
                                                                                             // Uses Parent.Vlcp directly, which is the same
                                                                                             // object the Vlcp property returns.
                                                                                             Parent.Vlcp.VlcpBegin(bw);

                                                                                             try
                                                                                             {
                                                                                                 Setting.Apply(bw);
                                                                                             }
                                                                                             finally
                                                                                             {
                                                                                                 Parent.Vlcp.VlcpEnd(bw);
                                                                                             }
                                                                                         };
                                                                        bw.ProgressChanged += Mvm.DefaultProgressChanged;
                                                                        bw.RunWorkerCompleted += (s, arg) =>
                                                                                                     {
                                                                                                         // Completion only hands off to the default handler
                                                                                                         // and clears the busy flag. Unlike Refresh,
                                                                                                         // SelectedValue is not announced again.
                                                                                                         Mvm.DefaultRunWorkerCompleted(s, arg);
                                                                                                         Vvm.IsBusy = false;
                                                                                                     };
                                                                        bw.RunWorkerAsync();
                                                                    },
                                                                    param => true
                                                        )
                            );
            }
        }
    }
}
