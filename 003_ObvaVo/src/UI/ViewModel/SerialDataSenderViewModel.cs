/*
 * Drives a serial terminal view. Text from the input box, a macro, or the contents of a chosen
 * file is written to the port currently selected in the main view model's port selector. Data
 * received on any port is appended to a growing output log, either as text or as a byte-by-byte
 * string. Text and macro sends run synchronously on the caller's thread, while file sends run on
 * BackgroundWorker instances that report back through Progress, IsIdle and the logger. Only the
 * binary file send can be cancelled, because the Cancel command reaches just the worker kept in
 * bin_worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.UI.ViewModel
{
    /// <summary>
    /// SelectedPort, IsComDetected, the constructor's event wiring and the send and listen commands
    /// all dereference Mvm and its SerialPortSelectorVM, so the view model needs a non-null
    /// ValvalinViewModel.
    /// </summary>
    public class SerialDataSenderViewModel : BasicViewModel
    {
        /// <summary>
        /// Each command is built lazily on first access and cached here, so repeated property reads
        /// return the same instance.
        /// </summary>
        RelayCommand _Clear;
        RelayCommand _Send;
        RelayCommand _SendTextFile;

        /// <summary>
        /// Unlike the text-file worker, this one is kept as a field so that Cancel can reach a
        /// binary send in progress. Each new binary send replaces it.
        /// </summary>
        BackgroundWorker bin_worker;

        RelayCommand _SendBinary;
        RelayCommand _Cancel;
        RelayCommand _BeginListen;
        RelayCommand _EndListen;

        #region Accessors
        public ValvalinViewModel Mvm { get; set; }
        public ICommPort SelectedPort
        {
            // The port is read from the selector on every access, so the commands act on whichever
            // port is selected when they run.
            get { return Mvm.SerialPortSelectorVM.SelectedSerialPort; }
        }
        bool _IsComDetected { get; set; }
        /// <summary>
        /// This is computed rather than stored, and the constructor raises its notification
        /// whenever SelectedSerialPort changes. It reads the port through
        /// Mvm.SerialDataSenderViewModel, the instance the main view model holds, rather than
        /// through this object's own SelectedPort.
        /// </summary>
        public bool IsComDetected { get { return Mvm.SerialDataSenderViewModel.SelectedPort != null ; } }

        bool _IsIdle { get; set; }
        
        /// <summary>
        /// False while a send is running. It is set to false before writing and back to true after
        /// a successful synchronous send, or when a file worker completes.
        /// </summary>
        public bool IsIdle 
        { 
            get { return _IsIdle; }
            set
            {
                _IsIdle = value;
                NotifyPropertyChanged("IsIdle");
            }
        }
        int _Progress { get; set; }

        /// <summary>
        /// Takes a value from 0 to 100 for a progress bar. The synchronous send shows 100 for its
        /// whole duration, and the finishing paths reset it to 0.
        /// </summary>
        public int Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                NotifyPropertyChanged("Progress");
            }
        }


        string _InputText { get; set; }

        public string InputText
        {
            get { return _InputText; }
            set
            {
                _InputText = value;
                
                NotifyPropertyChanged("InputText");
            }
        }

        StringBuilder _OutputText { get; set; }

        /// <summary>
        /// The setter appends rather than replaces: assigning "AB" and then "CD" makes the getter
        /// return "ABCD". Clearing therefore goes through _OutputText directly, in the Clear
        /// command.
        /// </summary>
        public string OutputText
        {
            get { return _OutputText.ToString(); }
            set
            {
                _OutputText.Append(value);
                NotifyPropertyChanged("OutputText");
            }
        }

        bool _ShowAscii { get; set; }

        /// <summary>
        /// Chooses how received bytes are shown: as raw text when true, or as the space-separated
        /// string ConversionHelper.BytesArrayToString builds when false. A change applies only to
        /// data that arrives afterwards.
        /// </summary>
        public bool ShowAscii
        {
            get { return _ShowAscii; }
            set 
            {
                _ShowAscii = value;
                NotifyPropertyChanged("ShowAscii");
            }
        }

        /// <summary>
        /// Holds six macro buttons loaded from application settings; each pairs a command with a
        /// suffix that is appended when it is sent.
        /// </summary>
        public AsyncObservableCollection<MacroItem> Macros { get; set; }

        /// <summary>
        /// Holds the name of the port that produced the last received chunk. When the port changes,
        /// a timestamped header is written into the output first.
        /// </summary>
        string LastReceivedDataPortName { get; set; }
        #endregion
        public SerialDataSenderViewModel(ValvalinViewModel mvm)
        {
            Mvm = mvm;

            // IsIdle and ShowAscii are set through their setters so bindings see the first values.
            // The text fields are set directly because the OutputText setter would append instead
            // of assign.
            IsIdle = true;
            ShowAscii = true;
            _InputText = "";
            _OutputText = new StringBuilder();

            Macros = new AsyncObservableCollection<MacroItem>();

            // The settings pairs SerialMacroN and SerialMacroNAppend become the macros in order
            // from 1 to 6.
            Macros.Add(new MacroItem(this, Properties.Settings.Default.SerialMacro1, Properties.Settings.Default.SerialMacro1Append));
            Macros.Add(new MacroItem(this, Properties.Settings.Default.SerialMacro2, Properties.Settings.Default.SerialMacro2Append));
            Macros.Add(new MacroItem(this, Properties.Settings.Default.SerialMacro3, Properties.Settings.Default.SerialMacro3Append));
            Macros.Add(new MacroItem(this, Properties.Settings.Default.SerialMacro4, Properties.Settings.Default.SerialMacro4Append));
            Macros.Add(new MacroItem(this, Properties.Settings.Default.SerialMacro5, Properties.Settings.Default.SerialMacro5Append));
            Macros.Add(new MacroItem(this, Properties.Settings.Default.SerialMacro6, Properties.Settings.Default.SerialMacro6Append));

            // Starting empty means the first chunk from any port with a non-empty name gets a
            // header.
            LastReceivedDataPortName = "";

            //Register port detection state change
            Mvm.SerialPortSelectorVM.PropertyChanged += (s, arg) =>
                {
                    // Passes selector changes on as an IsComDetected notification, since that
                    // property has no setter to raise one.
                    if (arg.PropertyName == "SelectedSerialPort")
                    {
                        NotifyPropertyChanged("IsComDetected");
                    }
                };

            // The handler is given the port that produced the data, which may differ from
            // SelectedPort, so its name is tracked to label the output.
            Mvm.SerialPortSelectorVM.DataReceivedEvent += (port, message) =>
                {
                    if (LastReceivedDataPortName != port.Name)
                    {
                        // The header is a "[time-port]" tag framed by newlines, for example a
                        // newline, "[14:03:22-COM3]" and another newline. It is written straight
                        // into the buffer, and the OutputText assignment below raises the
                        // notification.
                        _OutputText.AppendFormat("{0}[{1}-{2}]{0}", Environment.NewLine, DateTime.Now.ToLongTimeString(), port.Name);
                        LastReceivedDataPortName = port.Name;
                    }

                    if (ShowAscii)
                    {
                        // ReadExisting drains what is buffered as text, and the setter appends it
                        // and notifies.
                        OutputText = port.ReadExisting();
                    }
                    else
                    { 
                        List<byte> data = new List<byte>();
                        // Drains the port one byte at a time until BytesToRead reports nothing
                        // left.
                        while (port.BytesToRead > 0)
                            data.Add((byte)port.ReadByte());
                        var str = ConversionHelper.BytesArrayToString(data.ToArray(), 0, 0, " ");
                        // A trailing space keeps the last byte of this chunk separate from the
                        // first byte of the next one.
                        str = str + " ";
                        OutputText = str;
                    }
                };
        }

        
        #region Commands
        /// <summary>
        /// Takes "input" or "output" as its parameter; any other value, or a parameter that isn't a
        /// string, does nothing.
        /// </summary>
        public ICommand Clear
        {
            get
            {
                if (_Clear == null)
                    _Clear = new RelayCommand(param => 
                            {
                                if (param is string)
                                {
                                    var target = param as string;
                                    if (target == "input")
                                    {
                                        InputText = "";
                                    }
                                    else if (target == "output")
                                    {
                                        // The buffer is cleared directly because assigning
                                        // OutputText would append, so the notification is raised
                                        // by hand.
                                        _OutputText.Clear();
                                        NotifyPropertyChanged("OutputText");
                                    }
                                }
                            }, 
                            param => true);
                return _Clear;
            }
        }

        /// <summary>
        /// A string parameter is written instead of InputText; macros use this to send their
        /// expanded command without touching the input box.
        /// </summary>
        public ICommand Send
        {
            get
            {
                if (_Send == null)
                    _Send = new RelayCommand(param =>
                    {
                        // With no port selected the command returns silently. A closed port is
                        // only logged as a warning, and nothing is written.
                        if (SelectedPort == null)
                            return;
                        if (SelectedPort.IsOpen == false)
                        {
                            Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Warning, "Port '{0}' is closed", SelectedPort.ToString());
                            return;
                        }
                        try
                        {
                            IsIdle   = false;
                            // The write is synchronous on the calling thread, so the bar simply
                            // sits at 100 until Write returns.
                            Progress = 100 ;

                            Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Ok, "Sending data...");
                            if (param is string)
                            {
                                SelectedPort.Write(param as string);   
                            }
                            else
                            {
                                SelectedPort.Write(InputText);
                            }
                            Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Ok, "Data Send");

                            Progress = 0;
                            IsIdle = true ;
                        }
                        catch (Exception ex)
                        {
                            // Failures while writing are logged here rather than rethrown.
                            Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Error, "An error occured: {0}", ex.Message);
                        }
                    }, param => true);
                return _Send;
            }
        }


        /// <summary>
        /// Picks a file and writes its whole contents as text on a background worker, then logs the
        /// duration and throughput.
        /// </summary>
        public ICommand SendTextFile
        {
            get
            {
                if (_SendTextFile == null)
                    _SendTextFile = new RelayCommand(param =>
                    {
                        if (SelectedPort == null)
                            return;
                        if (SelectedPort.IsOpen == false)
                        {
                            Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Warning, "Port '{0}' is closed", SelectedPort.ToString());
                            return;
                        }
                        Microsoft.Win32.OpenFileDialog openDlg = new Microsoft.Win32.OpenFileDialog();
                        openDlg.Filter = "Files (*.*)|*.*";
                        openDlg.CheckFileExists = true;
                        bool? dlgResult = openDlg.ShowDialog();

                        // Only a confirmed dialog starts a send; dismissing the dialog leaves
                        // IsIdle untouched.
                        if (dlgResult == true && dlgResult != null)
                        {
                            IsIdle = false;
                            //Send text file using backgroundworker and refresh a ui progress bar
                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;
                            bw.WorkerSupportsCancellation = true;

                            // DoWork and RunWorkerCompleted both capture begin and length, which
                            // is how the completion handler gets the start time and size.
                            DateTime begin = DateTime.Now;
                            long length = 0;

                            bw.DoWork += (s, arg) =>
                            {
                                // Progress jumps straight to 100 because the text goes out in a
                                // single write with no reports in between. The message is logged
                                // through ProgressChanged.
                                bw.ReportProgress(100, "Sending data... (this may take some times)");
                                // The whole file is read into memory before writing, and length
                                // counts the characters of that text.
                                string text = System.IO.File.OpenText(openDlg.FileName).ReadToEnd();
                                length = text.Length;
                                SelectedPort.Write(text);
                            };
                            BackgroundWorker w = bw;

                            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on
                            // the synchronization context of the thread that started it, such as
                            // the WPF UI thread. That is why these handlers can set bound
                            // properties.
                            w.ProgressChanged += (s, arg) =>
                            {
                                Progress = arg.ProgressPercentage;

                                if (arg.UserState is string)
                                {
                                    Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Ok, arg.UserState as string);
                                }
                            };

                            bw.RunWorkerCompleted += (s, arg)
                                =>
                            {
                                // Progress and IsIdle are reset first, so the UI recovers after an
                                // error, a cancellation or a success alike.
                                Progress = 0;
                                IsIdle = true;

                                if (arg.Error != null)
                                {
                                    Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Error, "An error occured: {0}", arg.Error.Message);
                                }
                                else if (arg.Cancelled == true)
                                {
                                    Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Warning, "Text file serial write cancelled.");
                                }
                                else
                                {
                                    // Throughput is length divided by elapsed seconds, except
                                    // under one second, where length itself is reported. For
                                    // example, 5000 characters in 2.5 s gives 2000.00, and 300
                                    // characters in 0.4 s gives 300.00.
                                    TimeSpan elapsed = DateTime.Now - begin;
                                    double bytesPerSecond = 0;
                                    if (elapsed.TotalSeconds < 1)
                                        bytesPerSecond = length;
                                    else
                                        bytesPerSecond = length / elapsed.TotalSeconds;
                                    Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Ok,
                                                    "Text file send successfully (duration: {0}secs, bytes/sec = {1}",
                                                    elapsed.TotalSeconds.ToString("F2"),
                                                    bytesPerSecond.ToString("F2"));
                                }
                            };

                            bw.RunWorkerAsync();

                        }
                    }, param => true);
                return _SendTextFile;
            }
        }


        /// <summary>
        /// Sends a chosen file as raw bytes in 64-byte blocks on bin_worker, with progress,
        /// cancellation and a throughput report.
        /// </summary>
        public ICommand SendBinary
        {
            get
            {
                if (_SendBinary == null)
                    _SendBinary = new RelayCommand(param =>
                    {
                        if (SelectedPort == null)
                            return;
                        if (SelectedPort.IsOpen == false)
                        {
                            Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Warning, "Port '{0}' is closed", SelectedPort.ToString());
                            return;
                        }

                        Microsoft.Win32.OpenFileDialog openDlg = new Microsoft.Win32.OpenFileDialog();
                        openDlg.Filter = "Files (*.*)|*.*";
                        openDlg.CheckFileExists = true;
                        bool? dlgResult = openDlg.ShowDialog();

                        if (dlgResult == true && dlgResult != null)
                        { 
                            IsIdle = false;
                            //Send Binary using backgroundworker and refresh a ui progress bar
                            bin_worker = new BackgroundWorker();
                            bin_worker.WorkerReportsProgress = true;
                            bin_worker.WorkerSupportsCancellation = true;

                            DateTime begin = DateTime.Now;
                            long length = 0;

                            bin_worker.DoWork += (s, arg) =>
                            {
                                // A progress of 0 resets the bar, and the message is logged
                                // through ProgressChanged.
                                bin_worker.ReportProgress(0, "Sending data...");
                                using (System.IO.Stream source = System.IO.File.OpenRead(openDlg.FileName))
                                {
                                    System.IO.BinaryReader reader = new System.IO.BinaryReader(source);
                                    length = source.Length;

                                    // Files under 64 bytes go out in one write; an empty file
                                    // leads to a zero-length write.
                                    if (length < 64)
                                    {
                                        var bytes = reader.ReadBytes((int)length);
                                        SelectedPort.Write(bytes, 0, (int)length);
                                    }
                                    else
                                    { 
                                        double currentLength = 0;
                                        // The next block is read right after each write, so the
                                        // loop ends when ReadBytes returns an empty array at the
                                        // end of the file.
                                        var block = reader.ReadBytes(64);
                                        while (block.Count() > 0)
                                        {
                                            // Cancellation is checked before each block is
                                            // written, so no further block is sent once Cancel has
                                            // been requested.
                                            if (bin_worker.CancellationPending == true)
                                            {
                                                bin_worker.ReportProgress(100, "Cancelling...");
                                                break;
                                            }
                                            SelectedPort.Write(block, 0, block.Count());
                                            block = reader.ReadBytes(64);
                                            currentLength += 64;
                                            // The percentage counts whole 64-byte blocks written:
                                            // a 128-byte file reports 50 after the first block and
                                            // 100 after the second.
                                            double p = (currentLength) * 100 / (length);
                                            bin_worker.ReportProgress((int)p);
                                            // A 10 ms pause follows each block, pacing the writes.
                                            System.Threading.Thread.Sleep(10);
                                        }
                                    }
                                }
                                // Setting Cancel from CancellationPending is what makes
                                // RunWorkerCompleted see Cancelled as true.
                                arg.Cancel = bin_worker.CancellationPending;
                            };
                            BackgroundWorker w = bin_worker;

                            w.ProgressChanged += (s, arg) =>
                                {
                                    Progress = arg.ProgressPercentage;

                                    if (arg.UserState is string)
                                    {
                                        Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Ok, arg.UserState as string);
                                    }
                                };

                            // Resets the bar and the idle flag, then logs an error, a
                            // cancellation, or a throughput computed the same way as for the
                            // text-file send.
                            bin_worker.RunWorkerCompleted += (s, arg) 
                                =>
                                {
                                    IsIdle = true;
                                    Progress = 0;
                                    if (arg.Error != null)
                                    {
                                        Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Error, "An error occured: {0}", arg.Error.Message);
                                    }
                                    else if (arg.Cancelled == true) 
                                    {
                                        Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Warning, "Serial Binary write cancelled.");
                                    }
                                    else
                                    {
                                        TimeSpan elapsed = DateTime.Now - begin;
                                        double bytesPerSecond = 0;
                                        if (elapsed.TotalSeconds < 1)
                                            bytesPerSecond = length;
                                        else
                                            bytesPerSecond = length / elapsed.TotalSeconds;
                                        Mvm.Logger.Log = new LogEntry("Serial Data Sender", LogEntryStatus.Ok, 
                                                        "Binary data send successfully (duration: {0}secs, bytes/sec = {1}", 
                                                        elapsed.TotalSeconds.ToString("F2"),
                                                        bytesPerSecond.ToString("F2"));
                                    }
                                };

                            bin_worker.RunWorkerAsync();

                        }
                    }, param => true);
                return _SendBinary;
            }
        }


        public ICommand Cancel
        {
            get
            {
                if (_Cancel == null)
                    _Cancel = new RelayCommand(param =>
                            {
                                // Only the binary worker is reachable here, so a text-file send or
                                // a synchronous Send cannot be cancelled through this command.
                                if (bin_worker != null && bin_worker.IsBusy == true)
                                {
                                    bin_worker.CancelAsync();
                                }
                            }, (param => true));
                return _Cancel;
            }
        }

        public ICommand BeginListen
        {
            get
            {
                if (_BeginListen == null)
                    _BeginListen = new RelayCommand(param =>
                            {
                                // Acts on whichever port is selected when the command runs; with
                                // none selected, nothing happens.
                                if (Mvm.SerialPortSelectorVM.SelectedSerialPort != null)
                                {
                                    Mvm.SerialPortSelectorVM.SelectedSerialPort.StartListen();
                                }
                            }, (param => true));
                return _BeginListen;
            }
        }
        public ICommand EndListen
        {
            get
            {
                if (_EndListen == null)
                    _EndListen = new RelayCommand(param =>
                            {
                                if (Mvm.SerialPortSelectorVM.SelectedSerialPort != null)
                                {
                                    Mvm.SerialPortSelectorVM.SelectedSerialPort.StopListen();
                                }
                            }, (param => true));
                return _EndListen;
            }
        }

        #endregion


        /// <summary>
        /// Represents one macro button, whose Command and Suffixe are edited as plain text in which
        /// a carriage return or line feed is typed as a backslash followed by r or n.
        /// </summary>
        public class MacroItem : BasicViewModel
        {
            public SerialDataSenderViewModel Parent { get; set; }

            string _Command { get; set; }

            public string Command 
            {
                get { return _Command; }
                set
                {
                    _Command = value;
                    NotifyPropertyChanged("Command");
                }
            }

            string _Suffixe { get; set; }

            public string Suffixe
            {
                get { return _Suffixe; }
                set
                {
                    _Suffixe = value;
                    NotifyPropertyChanged("Suffixe");
                }
            }

            public MacroItem(SerialDataSenderViewModel parent, string command, string suffixe)
            {
                Parent = parent;
                Command = command;
                Suffixe = suffixe;
            }

            #region Commands
            RelayCommand _Send;

            public ICommand Send
            {
                get
                {
                    if (_Send == null)
                        _Send = new RelayCommand(param =>
                            {
                                string cmd = Command;
                                // Turns each typed backslash pair into a control character:
                                // Command "ABC" followed by backslash and r, with Suffixe
                                // backslash and n, sends ABC, then a carriage return, then a line
                                // feed.
                                cmd = cmd.Replace(@"\r", "\r");
                                cmd = cmd.Replace(@"\n", "\n");
                                string suffixe = Suffixe;
                                suffixe = suffixe.Replace(@"\r", "\r");
                                suffixe = suffixe.Replace(@"\n", "\n");
                                // Delegates to the parent's Send with a string parameter, so the
                                // port checks, logging and idle handling there still apply, and
                                // InputText is left alone.
                                Parent.Send.Execute(cmd + suffixe);
                            } , param => true);
                    return _Send;
                }
            }
            #endregion
        }
    }

}
