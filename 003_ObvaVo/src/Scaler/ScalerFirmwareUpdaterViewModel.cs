/*
 * Backs a view that flashes scaler firmware by launching an external player program on a chosen
 * .jam or .jbc file while ScalerUpdater runs alongside it. The chosen path and extra arguments are
 * saved to application settings on every change and restored on construction. Starting an update
 * checks the file type, the player and the file, then runs the process on a BackgroundWorker. Its
 * output and the updater's messages reach ProgressChanged, which turns text holding a percent sign
 * into Percentage and logs the rest. IsIdle is false while a run is in progress and goes back to
 * true on completion; cancellation acts through the updater's callback.
 */
namespace ObvaVo.Scaler
{
    using ObvaVo.SydaLix.ViewModel;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class ScalerFirmwareUpdaterViewModel : BasicViewModel
    {
        public LandeNex Product { get; protected set; }

        public ValvalinViewModel Mvm
        { get { return Product.Mvm; } }

        public ScalerFirmwareUpdater ScalerUpdater { get; protected set; }

        private String _FileName { get; set; }
		public String FileName
        {
            get 
            { 
                return _FileName; 
            }
            set
            { 
                _FileName = value;

                // Each assignment, including the constructor's, writes the value back to settings
                // and saves them.
                Properties.Settings.Default.ScalerFirmwareDefaultPath = value;
                Properties.Settings.Default.Save(); 

                NotifyPropertyChanged("FileName"); 
            }
        }

        private String _Arguments { get; set; }
        public String Arguments
        {
            get
            {
                return _Arguments;
            }
            set
            {
                _Arguments = value;

                Properties.Settings.Default.ScalerFirmwareDefaultArgs = value;
                Properties.Settings.Default.Save(); 

                NotifyPropertyChanged("Arguments");
            }
        }

        private bool _IsIdle { get; set; }
        public bool IsIdle
        {
            get
            {
                return _IsIdle;
            }
            set
            {
                _IsIdle = value;
                NotifyPropertyChanged("IsIdle");
            }
        }

        private int _Percentage { get; set; }
        public int Percentage
        {
            get
            {
                return _Percentage;
            }
            set
            {
                _Percentage = value;
                NotifyPropertyChanged("Percentage");
            }
        }

        /// <summary>
        /// Replaced by a new worker on each update, so Cancel acts on the latest run.
        /// </summary>
        private BackgroundWorker Worker = new BackgroundWorker();

        public ScalerFirmwareUpdaterViewModel(ScalerFirmwareUpdater scalerUpdater)
        {
            ScalerUpdater = scalerUpdater;
            Product = ScalerUpdater.Product;

            // Setting through the properties re-saves the values just read and raises change
            // notifications.
            FileName = Properties.Settings.Default.ScalerFirmwareDefaultPath;
            Arguments = Properties.Settings.Default.ScalerFirmwareDefaultArgs;
            IsIdle = true;
        }

        private RelayCommand _BrowseForFile;
        public ICommand BrowseForFile
        {
            get
            {
                // Created once on first access and reused on later accesses.
                if (_BrowseForFile == null)
                {
                    _BrowseForFile = new RelayCommand((param) =>
                    {
                        OpenFileDialog dialog = new OpenFileDialog();
                        // Limits the dialog to the two extensions that the update command can
                        // play.
                        dialog.Filter = "Scaler Firmware Files|*.jbc;*.jam"; 
                        dialog.CheckFileExists = true;
                        Nullable<bool> result = dialog.ShowDialog();
                        if (result == true)
                        {
                            this.FileName = dialog.FileName;
                        }
                    },
                    (param) => { return true; });
                }

                return _BrowseForFile;
            }
        }
        
        private RelayCommand _UpdateScalerFirmware;
        public ICommand UpdateScalerFirmware
        {
        
            get
            {
                if (_UpdateScalerFirmware == null)
                {
                    _UpdateScalerFirmware = new RelayCommand((param) =>
                    {
                        Percentage = 0;

                        // A string parameter replaces and saves FileName before any of the checks
                        // run.
                        if (param is string)
                        {
                            this.FileName = param as string;
                        }

                        string appName = "";
                        // The extension test is a case-insensitive substring match, so a name like
                        // fw.jam.bak still selects the JAM player.
                        if (FileName.ToLower().Contains(".jam"))
                        {
                            appName = Constants.ApplicationPath + "JamPlayer.exe";
                            if (!File.Exists(appName))
                            {
                                // A missing player ends the command with a warning before IsIdle
                                // changes.
                                Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Warning, "JAM Tool not included in this package.");
                                return;
                            }
                        }
                        else if (FileName.ToLower().Contains(".jbc"))
                        {
                            appName = Constants.ApplicationPath + "JbcPlayer.exe";
                            if (!File.Exists(appName))
                            {
                                Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Warning, "JBC Tool not included in this package.");
                                return;
                            }
                        }
                        else
                        {
                            Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Error, "File type not recognized: {0}", FileName);
                            return;
                        }

                        // The file path is quoted so that a path with spaces reaches the player as
                        // one argument; the saved arguments go before it.
                        var args = Arguments + " \"" + FileName + "\"";
                        // The file is checked after the player, so a missing player is reported
                        // first.
                        if (!File.Exists(FileName))
                        {
                            Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Warning, "File not found: {0}", FileName);
                            return;
                        }

                        Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Ok, "Begin scaler firmware '{1}': {0}", FileName, args);

                        
                        // Busy only once the file and its player are found; RunWorkerCompleted
                        // makes it idle again.
                        IsIdle = false;

                        // A fresh worker per run keeps handlers attached in earlier runs from
                        // firing again.
                        Worker = new BackgroundWorker();
                        Worker.WorkerReportsProgress = true;
                        Worker.WorkerSupportsCancellation = true;

                        // dosLog buffers process lines and is shared by both output handlers and
                        // the updater callback, each of which locks it.
                        StringBuilder dosLog = new StringBuilder();
                        Process p = new Process();

                        Worker.DoWork += new DoWorkEventHandler((s, arg) =>
                        {
                            ProcessStartInfo info = new ProcessStartInfo(appName, args);
                            info.CreateNoWindow = true;
                            // Redirecting the output streams requires UseShellExecute to be false.
                            info.UseShellExecute = false;
                            info.RedirectStandardOutput = true;
                            info.RedirectStandardError = true;

                            p.StartInfo = info;

                            // counter is shared by stdout and stderr, so every fourth line from
                            // either stream flushes the buffer.
                            int counter = 0;

                            p.OutputDataReceived += new DataReceivedEventHandler((s2, arg2) =>
                            {
                                if (arg2.Data != null)
                                {
                                    lock (dosLog)
                                    {
                                        counter++;

                                        if (counter % 4 == 0)
                                        {
                                            dosLog.Append(arg2.Data);
                                            Worker.ReportProgress(0, dosLog.ToString());
                                            dosLog.Clear();
                                        }
                                        else
                                        {
                                            dosLog.Append(arg2.Data + Environment.NewLine);
                                        }
                                    }
                                }
                            });

                            p.ErrorDataReceived += new DataReceivedEventHandler((s3, arg3) =>
                            {
                                if (arg3.Data != null)
                                {
                                    lock (dosLog)
                                    {
                                        // Stderr appends before counting, so its lines always end
                                        // with a newline.
                                        dosLog.Append(arg3.Data + Environment.NewLine);
                                        counter++;
                                        if (counter % 4 == 0)
                                        {
                                            Worker.ReportProgress(0, dosLog.ToString());
                                            dosLog.Clear();
                                        }
                                    }
                                }
                            });

                            p.Start();

                            // The asynchronous reads must start after Start, and they feed the
                            // handlers above.
                            p.BeginOutputReadLine();
                            p.BeginErrorReadLine();

                            // The callback reports each non-null message, then flushes any
                            // buffered process output, and returns false once cancellation is
                            // pending.
                            ScalerUpdater.Start((message) =>
                            {
                                bool ret = true;

                                if (message != null)
                                {
                                    Worker.ReportProgress(0, message);

                                    lock (dosLog)
                                    {
                                        if (dosLog.Length > 0)
                                        {
                                            Worker.ReportProgress(0, dosLog.ToString());
                                            dosLog.Clear();
                                        }
                                    }
                                }
                                // Setting Cancel marks the worker result as cancelled, which
                                // RunWorkerCompleted then reports.
                                arg.Cancel = Worker.CancellationPending;
                                ret = !Worker.CancellationPending;
                                return ret;
                            });
                            // Waits for the player to exit before stopping the asynchronous reads,
                            // so the worker finishes only after the process does.
                            p.WaitForExit();
                            p.CancelOutputRead();
                            p.CancelErrorRead();

                        });

                        Worker.ProgressChanged += new ProgressChangedEventHandler((s, arg) =>
                        {
                            if (arg.UserState is string)
                            {
                                string userMessage = arg.UserState as string;
                                // Any message containing a percent sign is treated as progress and
                                // never logged: "45% done" splits into "45" and " done" and sets
                                // Percentage to 45, while "Progress 45%" fails to parse and is
                                // dropped.
                                if(userMessage.Contains("%"))
                                {
                                    string[] element = userMessage.Split(new string[] { "%" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (element.Count() > 0)
                                    {
                                        int percentage;
                                        if (int.TryParse(element[0], out percentage))
                                        {
                                            // The modulo maps 100 to 0, so a finished run shows an
                                            // empty bar; 150 would show 50.
                                            this.Percentage = percentage % 100;
                                        }
                                    }
                                }
                                else
                                {
                                    Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Ok, arg.UserState as string);
                                }
                            }

                        });

                        Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, arg) =>
                        {
                            // Runs whether the update succeeded, failed or was cancelled, and
                            // always resets the bar and the idle state.
                            this.Percentage = 0;
                            this.IsIdle = true;

                            // Error is checked first, so an exception takes precedence over a
                            // cancel.
                            if (arg.Error != null)
                            {
                                Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Error, "An Error occured during update: {0}", arg.Error.Message);
                            }
                            else if (arg.Cancelled)
                            {
                                Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Ok, "Update operation cancelled.");
                            }
                            else
                            {
                                Mvm.Logger.Log = new LogEntry("ScalerFirmware", LogEntryStatus.Ok, "Update operation ended.");
                            }
                        });

                        Worker.RunWorkerAsync();

                    },
                    (param) => { return true; });
                }

                return _UpdateScalerFirmware;
            }
        }

        private RelayCommand _CancelScalerFirmware;
        public ICommand CancelScalerFirmware
        {

            get
            {
                if (_CancelScalerFirmware == null)
                {
                    _CancelScalerFirmware = new RelayCommand((param) =>
                    {
                        // Only a running worker is cancelled; the request takes effect through the
                        // updater callback's return value.
                        if (Worker != null && Worker.IsBusy && Worker.WorkerSupportsCancellation)
                        {
                            Worker.CancelAsync();
                        }
                    },
                    (param) => { return true; });
                }

                return _CancelScalerFirmware;
            }
        }
    }
}
