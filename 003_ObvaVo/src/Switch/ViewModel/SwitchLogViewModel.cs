/*
 * Writes an application log to one text file per day and shows the tail of that file, along with a
 * status message that clears itself after a timeout. Writing goes through the Log setter, which
 * appends to today's file and raises a change so bindings re-read through the getter. The getter
 * returns the last 10000 bytes at most, or the cached copy while paused. UpdateLogPath picks the
 * file from the current date and LogFilesRoot, which takes the folder from user settings and falls
 * back to a folder under the application path. Commands change the folder, delete files older than
 * the lifetime, and open the current file or the folder.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using System.Diagnostics;
using System;

namespace ObvaVo.Switch.ViewModel
{
    public class SwitchLogViewModel : BasicViewModel
    {
        #region Properities

        // Date and Time of the creation of the last log file
        // Only has a value when CurrentLogFilePath != null
        private System.DateTime Now { get; set; }
        /// <summary>
        /// A null value makes the next UpdateLogPath build a new path; MethodBrowseLogFilesRoot
        /// clears it so logging moves to the newly chosen folder.
        /// </summary>
        private string CurrentLogFilePath { get; set; }
        public MultiSwitchViewModel Msvm { get; set; }
        public string LogFilesRoot
        {
            get
            {
                // Default is application working directory, that needs to be set at compile time
                if (ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot == null ||
                    ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot.Count() == 0)
                {
                    // An empty or missing setting is replaced by the default folder and persisted,
                    // so later reads find a value.
                    ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot = ObvaVo.Constants.ApplicationPath + @"Resources\Switch\Log\";
                    ObvaVo.Properties.Settings.Default.Save();
                }

                // Can also be set in application user settings
                if (!System.IO.Directory.Exists(ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot);
                    }
                    catch (Exception ex)
                    {
                        // Can not create directory, e.g. at C:\
                        ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot = ObvaVo.Constants.ApplicationPath + @"Resources\Switch\Log\";
                        ObvaVo.Properties.Settings.Default.Save();
                        // This second attempt is outside any try, so if the default folder cannot
                        // be created either, the exception reaches whoever read LogFilesRoot.
                        System.IO.Directory.CreateDirectory(ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot);
                    }
                }

                return ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot;
            }
        }
        public int LogFileLifeTime
        {
            get { return ObvaVo.Properties.Settings.Default.ValvalinControlLogFileLifeTime; }
            set
            {
                ObvaVo.Properties.Settings.Default.ValvalinControlLogFileLifeTime = value;
                ObvaVo.Properties.Settings.Default.Save();
                NotifyPropertyChanged("LogFileLifeTime");
            }
        }
        public int LogFolderSize
        {
            get
            {
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(LogFilesRoot);
                // Sums the byte sizes of files matching log*.txt in the root and all its
                // subfolders.
                long size = dir.EnumerateFiles("log*.txt", System.IO.SearchOption.AllDirectories).Sum(fi => fi.Length);  // Size of all log files in Mbyte
                // Integer division by 1,000,000, e.g. 2,500,000 bytes gives 2, while 300,000 bytes
                // or an empty folder gives 0, which is raised to 1.
                return (int)Math.Max(size / 1000000, 1);  // At least show 1 Mbyte
            }
        }
        /// <summary>
        /// Holds the text of the last read; while LogPause is set the getter returns it unchanged,
        /// which freezes the display.
        /// </summary>
        private string latestData = "";
        public string Log
        {
            get
            {
                if (LogPause)
                {
                    return latestData;
                }

                UpdateLogPath();

                // Syncronise any write access with the following stream read operation
                using (FileStream stream = new FileStream(CurrentLogFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Seeks back by the file length or 10000 bytes, whichever is smaller, e.g.
                        // a 25,000-byte file is read from byte 15,000 and a 4,000-byte file from
                        // byte 0. OpenOrCreate above means a missing file is created empty instead
                        // of failing.
                        reader.BaseStream.Seek(Math.Max(-stream.Length, -10000), SeekOrigin.End);
                        latestData = reader.ReadToEnd();
                    }
                }

                return latestData;
            }
            // Assigning appends rather than replaces, so each assignment adds its text to today's
            // file and callers supply their own line breaks.
            set
            {
                UpdateLogPath();

                // Syncronise any read access with the following stream write operation
                using (FileStream stream = new FileStream(CurrentLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(value);
                    }
                }

                // Notify, so UI does a re-read
                NotifyPropertyChanged("Log");
            }
        }
        public bool AutoDeleteOldLogFiles
        {
            get { return ObvaVo.Properties.Settings.Default.ValvalinControlAutoDeleteOldLogFilesAtStartup; }
            set
            {
                ObvaVo.Properties.Settings.Default.ValvalinControlAutoDeleteOldLogFilesAtStartup = value;
                ObvaVo.Properties.Settings.Default.Save();
                NotifyPropertyChanged("AutoDeleteOldLogFiles");
            }
        }

        protected string _MessageText { get; set; }
        public string MessageText
        {
            get { return _MessageText; }
            set
            {
                _MessageText = value;
                NotifyPropertyChanged("MessageText");
            }
        }
        protected string _MessageIcon { get; set; }
        public string MessageIcon
        {
            get { return _MessageIcon; }
            set
            {
                _MessageIcon = value;
                NotifyPropertyChanged("MessageIcon");
            }
        }
        /// <summary>
        /// Created with both times infinite, so it stays idle until SetMessage arms it for a single
        /// run. Its callback runs on a thread-pool thread, so the message setters raise their
        /// notifications from that thread.
        /// </summary>
        private System.Threading.Timer FadeOutTimer;

        internal bool _LogPause { get; set; }
        public bool LogPause
        {
            get
            {
                return _LogPause;
            }
            set
            {
                _LogPause = value;
                NotifyPropertyChanged("LogPause");
                // Also announcing Log makes bindings re-read it: after unpausing they fetch the
                // current tail, and while paused they get the cached text.
                NotifyPropertyChanged("Log");
            }
        }

        internal bool _LogUnexpectedCommands { get; set; }
        public bool LogUnexpectedCommands
        {
            get
            {
                return _LogUnexpectedCommands;
            }
            set
            {
                _LogUnexpectedCommands = value;
                NotifyPropertyChanged("LogUnexpectedCommands");
            }
        }
        #endregion Properities

        #region Commands

        public ICommand BrowseLogFilesRoot
        {
            get
            {
                // Created on first access and reused afterwards; the other command properties
                // below follow the same pattern.
                if (_BrowseLogFilesRoot == null)
                {
                    _BrowseLogFilesRoot = new RelayCommand(
                    param => this.MethodBrowseLogFilesRoot(),
                    param => this.CanMethodBrowseLogFilesRoot()
                    );
                }
                return _BrowseLogFilesRoot;
            }
        }
        private RelayCommand _BrowseLogFilesRoot;

        private void MethodBrowseLogFilesRoot()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // LogFilesRoot's getter already creates the folder if needed, so this check normally
            // passes and the dialog opens at the current root.
            if (System.IO.Directory.Exists(LogFilesRoot))
            {
                dialog.SelectedPath = LogFilesRoot;
            }
            else
            {
                dialog.SelectedPath = ObvaVo.Constants.ApplicationPath;
            }

            DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ObvaVo.Properties.Settings.Default.ValvalinControlLogFilesRoot = dialog.SelectedPath;
                ObvaVo.Properties.Settings.Default.Save();
                // Existing log files stay in the old folder; only new writes go to a file in the
                // chosen one.
                CurrentLogFilePath = null;
                NotifyPropertyChanged("LogFilesRoot");
                NotifyPropertyChanged("LogFolderSize");
            }
        }

		private bool CanMethodBrowseLogFilesRoot()
		{
			return true;
		}


        public ICommand CheckLogFileLifeTime
        {
            get
            {
                if (_CheckLogFileLifeTime == null)
                {
                    _CheckLogFileLifeTime = new RelayCommand(
                    param => this.MethodCheckLogFileLifeTime(),
                    param => this.CanMethodCheckLogFileLifeTime()
                    );
                }
                return _CheckLogFileLifeTime;
            }
        }
        private RelayCommand _CheckLogFileLifeTime;

        private void MethodCheckLogFileLifeTime()
        {
            List<string> files2Delete = new List<string>();
            // Only the top level of the root is scanned here, unlike LogFolderSize, which includes
            // subfolders.
            foreach (string filePath in System.IO.Directory.EnumerateFiles(LogFilesRoot, "*.txt"))
            {
                string fileName = FileEx.GetFileName(filePath);
                // Log files in this time range will be deleted at first execution
                string[] tokens = fileName.Split(new string[] { "Log_", "_", ".txt" }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Count() == 3)
                {
                    System.DateTime dateTime;
                    CultureInfo enUS = CultureInfo.CreateSpecificCulture("en-US");
                    DateTimeStyles styles = DateTimeStyles.None;
                    string dateString = tokens[0] + '/' + tokens[1] + '/' + tokens[2] + " 12:00:00.0";
                    // Names whose tokens do not form a valid date are left alone.
                    if (System.DateTime.TryParse(dateString, enUS, styles, out dateTime))
                    {
                        // LogFileLifeTime counts weeks, as in LoggerUtil.CheckLogFileLifeTime.
                        if ((System.DateTime.Now - dateTime).TotalDays > LogFileLifeTime * 7)
                        {
                            // With a lifetime of 4 a file qualifies once its date is more than 28
                            // days back. With 0, even today's file qualifies once the clock passes
                            // noon, because the file's time is set to 12:00.
                            files2Delete.Add(filePath);
                        }
                    }
                }
            }

            // Deletion waits until enumeration has finished. A file that cannot be deleted, for
            // example one still open, is skipped without any report.
            foreach (string filePath in files2Delete)
            {
                try
                {
                    System.IO.File.Delete(filePath);
                }
                catch (Exception ex)
                {
                }
            }

            // Announced so the displayed folder size is recalculated after the deletions.
            NotifyPropertyChanged("LogFolderSize");
        }

		private bool CanMethodCheckLogFileLifeTime()
		{
			return true;
		}


        public ICommand OpenLogFile
        {
            get
            {
                if (_OpenLogFile == null)
                {
                    _OpenLogFile = new RelayCommand(
                    param => this.MethodOpenLogFile(),
                    param => this.CanMethodOpenLogFile()
                    );
                }
                return _OpenLogFile;
            }
        }
        private RelayCommand _OpenLogFile;

        private void MethodOpenLogFile()
        {
            // The constructor's header writes have already set CurrentLogFilePath, so this opens
            // today's file with the application the shell associates with it.
            Process.Start(CurrentLogFilePath);
        }

		private bool CanMethodOpenLogFile()
		{
			return true;
		}


        public ICommand BrowsePreviousLogs
        {
            get
            {
                if (_BrowsePreviousLogs == null)
                {
                    _BrowsePreviousLogs = new RelayCommand(
                    param => this.MethodBrowsePreviousLogs(),
                    param => this.CanMethodBrowsePreviousLogs()
                    );
                }
                return _BrowsePreviousLogs;
            }
        }
        private RelayCommand _BrowsePreviousLogs;

        private void MethodBrowsePreviousLogs()
        {
            // Opens the log root folder through the shell.
            Process.Start(LogFilesRoot);
        }

		private bool CanMethodBrowsePreviousLogs()
		{
            return true;
		}


        #endregion Commands

        #region Methods
        public SwitchLogViewModel(MultiSwitchViewModel msvm)
        {
            Msvm = msvm;

            // The default folder is created whatever the settings say, because LogFilesRoot falls
            // back to it.
            if (!System.IO.Directory.Exists(ObvaVo.Constants.ApplicationPath + @"Resources\Switch\Log\"))
            {
                System.IO.Directory.CreateDirectory(ObvaVo.Constants.ApplicationPath + @"Resources\Switch\Log\");
            }

            // Delete old log files
            if (AutoDeleteOldLogFiles) CheckLogFileLifeTime.Execute(null);

            LogUnexpectedCommands = true;
            FadeOutTimer = new System.Threading.Timer(
                arg =>
                {
                    MessageText = "";
                    MessageIcon = ObvaVo.UI.EIconType.IconOk.ToString();
                }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            // Each of these three assignments appends one header line to today's file and raises a
            // change for Log.
            Log = "*************************************************************************" + System.Environment.NewLine;
            Log = string.Format("Valvalin Control {0} edition.{1}", MagUiModulesFactory.MagUIFlavor, System.Environment.NewLine);
            Log = string.Format("Version {0}{1}", Msvm.Mvm.ValvalinControlVersionStr, System.Environment.NewLine);
        }

        /// <summary>
        /// This will check the environment and set the CurrentLogFilePath correctly for the TODAY
        /// </summary>
        private bool UpdateLogPath()
        {
            System.DateTime timeNow = System.DateTime.Now;
            // The path is rebuilt when none has been set yet, or when the calendar day has changed
            // since the last rebuild; the Now property records when that happened. The method
            // returns true only when it rebuilt the path.
            if (CurrentLogFilePath == null || Now.Date != timeNow.Date)
            {
                string logDirPath = LogFilesRoot + @"\";
                //log directory may not exist anymore
                if (!System.IO.Directory.Exists(logDirPath)) System.IO.Directory.CreateDirectory(logDirPath);

                // Default, if no file has been created today
                Now = System.DateTime.Now;
                // Month and day are not zero-padded, e.g. month 3, day 7 gives Log_3_7_ followed
                // by the year. MethodCheckLogFileLifeTime parses this same pattern back into a
                // date.
                CurrentLogFilePath = logDirPath + "Log_" + Now.Month + "_" + Now.Day + "_" + Now.Year + ".txt";
                return true;
            }
            return false;
        }

        public void SetMessage(string message, ObvaVo.UI.EIconType iconType, string logDetails="")
        {
            // Only exact Environment.NewLine sequences are removed, which keeps the status text on
            // one line; any other line-break characters stay in the text.
            message = message.Replace(System.Environment.NewLine, "");
            MessageText = message;
            MessageIcon = iconType.ToString();
            Log = message + System.Environment.NewLine;

            // Details are appended as a separate line only when they are non-empty; passing null
            // makes Count throw.
            if (logDetails.Count() > 0)
            {
                Log = logDetails + System.Environment.NewLine;
            }

            if (FadeOutTimer != null)
            {
                // Change restarts the countdown, so each message stays the full 10 seconds, e.g.
                // messages at 0 s and 8 s are cleared at 18 s.
                FadeOutTimer.Change(10000, System.Threading.Timeout.Infinite);
            }
        }
        #endregion


    }
}
