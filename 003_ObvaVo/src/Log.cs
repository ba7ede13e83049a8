/*
 * Records log messages both in memory and in one text file per day. LogEntry stamps each message
 * with the time and builds one formatted line from module, status and text. LoggerUtil keeps those
 * entries in History and appends each line to a file named after its prefix and the current date.
 * The file sits in a root folder held in the application settings. Reading LogFilesRoot repairs
 * that setting when it is empty or its folder cannot be created. Append calls UpdateLogPath before
 * every write, so writing moves to a new file when the date changes. BrowseLogFilesRoot clears the
 * path so the next write picks up the newly chosen folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using ObvaVo.Properties;

namespace ObvaVo
{
    public class LogEntry
    {
        public DateTime _Time { get; set; }
        public string Time { get; set; }
        public string Module { get; protected set; }
        public LogEntryStatus Status { get; protected set; }
        public string Message { get; protected set; }
        public string FullDescription { get; protected set; }
        public string DeviceId { get; protected set; }
        public string DataSend { get; protected set; }
        public string DataReceived { get; protected set; }

        public LogEntry(string module, LogEntryStatus status, string message, params object[] args)
        {
            _Time = DateTime.Now;

            // TimeOfDay prints seven fraction digits. Dropping the last four keeps milliseconds,
            // for example 14:03:07.1234567 becomes 14:03:07.123.
            string t = _Time.TimeOfDay.ToString();
            Time = t.Substring(0, t.Count() - 4);
            Module = module;
            Status = status;
            // If formatting fails, such as placeholders without matching args, the exception text
            // becomes the message instead of the error being thrown. A null message leaves Message
            // null, and Append then skips the entry.
            try
            {
                if (message != null)
                    Message = string.Format(message, args);
            }
            catch (Exception exc) 
            {
                Message = exc.Message;
            }
            // A line looks like "14:03:07.123 (USB) [Ok]> text".
            FullDescription = string.Format("{0} ({1}) [{2}]> {3}", Time, Module, Status, Message);
        }

        public override string ToString()
        {
            return FullDescription;
        }
    }

    public class LoggerUtil
    {
        private string NamePrefix { get; set; }
        
        public string LogFileName { get; set; }

        public System.Collections.Generic.List<LogEntry> History { get; protected set; }

        public string LogFilesRoot
        {
            get
            {
                // A null or empty setting is reset to the Log folder under the application path
                // and saved before any folder check.
                if (Settings.Default.MagUILogFilesRoot == null || Settings.Default.MagUILogFilesRoot.Count() == 0)
                {
                    Settings.Default.MagUILogFilesRoot = Constants.ApplicationPath + "Log\\";
                    Settings.Default.Save();
                }
                if (!System.IO.Directory.Exists(Settings.Default.MagUILogFilesRoot))
                {
                    try
                    {
                        // When the folder cannot be created, such as on an unavailable drive, the
                        // setting falls back to the default folder and is saved.
                        System.IO.Directory.CreateDirectory(Settings.Default.MagUILogFilesRoot);
                    }
                    catch (Exception)
                    {
                        //When the root path does not exist anymore (e.g. remote network drive/device unavailable)
                        Settings.Default.MagUILogFilesRoot = Constants.ApplicationPath + "Log\\";
                        System.IO.Directory.CreateDirectory(Settings.Default.MagUILogFilesRoot);
                        Settings.Default.Save();
                    }
                }
                return Settings.Default.MagUILogFilesRoot;
            }
        }
        public bool AutoDeleteOldLogFiles
        {
            get { return Settings.Default.PelriRexAutoDeleteOldLogFilesAtStartup; }
            set
            {
                Settings.Default.PelriRexAutoDeleteOldLogFilesAtStartup = value;
                Settings.Default.Save();
            }
        }
        public int LogFolderSize
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(LogFilesRoot);
                // All files under the root and its subfolders that match the prefix pattern are
                // added up.
                long length = (from file in dir.EnumerateFiles(NamePrefix + "_log" + "*.txt", SearchOption.AllDirectories)
                               select file.Length).Sum();
                // Bytes are converted to decimal megabytes and never reported below 1, so
                // 2,500,000 bytes gives 2 and 300,000 gives 1.
                return (int)Math.Max((length / 1000000), 1);
            }
        }
        /// <summary>
        /// The value is a count of weeks, since CheckLogFileLifeTime compares file age in days
        /// against it times 7.
        /// </summary>
        public int LogFileLifeTime
        {

            get { return Settings.Default.MagUILogFileLifeTime; }
            set 
            {
                Settings.Default.MagUILogFileLifeTime = value;
                Settings.Default.Save();
            }
        }

        public LoggerUtil(string namePrefix)
        {
            // NamePrefix has to be set before the clean-up runs, because old files are matched by
            // this prefix.
            this.NamePrefix = namePrefix;

            if(AutoDeleteOldLogFiles)
                this.CheckLogFileLifeTime();

            this.History = new System.Collections.Generic.List<LogEntry>();
            this.Now = DateTime.Now;
            UpdateLogPath();
        }

        public bool ShowAdvancedLogging
        {
            get
            {
                return Settings.Default.LogManager_ShowAdvancedLogging;
            }
            set
            {
                Settings.Default.LogManager_ShowAdvancedLogging = value;
                Settings.Default.Save();
            }
        }

        private DateTime Now { get; set; }
        private string CurrentLogFilePath { get; set; }

        /// <summary>
        /// Rebuilds the file path only when none is set yet or the day has changed since the last
        /// build. Returns true only when a new path was built.
        /// </summary>
        private bool UpdateLogPath()
        {
            DateTime rightNow = DateTime.Now;
            if (CurrentLogFilePath == null||
                Now.Date != rightNow.Date)
            {
                string logFileDir = LogFilesRoot + "\\";
                try
                {
                    if (!Directory.Exists(logFileDir))
                        Directory.CreateDirectory(logFileDir);

                    Now = DateTime.Now;
                    // The name uses the month, day and year without zero padding, in the form
                    // Prefix_Log_M_D_YYYY.txt.
                    CurrentLogFilePath =
                        logFileDir +
                        NamePrefix + "_Log_" +
                        Now.Month + "_" +
                        Now.Day + "_" +
                        Now.Year + ".txt";

                    return true;
                }
                catch (Exception)
                {
                    // On failure the previous path, possibly null, is kept.
                    return false;
                }
            }
            return false;
        }

        public bool BrowseLogFilesRoot()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (Directory.Exists(LogFilesRoot))
                dialog.SelectedPath = LogFilesRoot;
            else
                dialog.SelectedPath = Constants.ApplicationPath;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Settings.Default.MagUILogFilesRoot = dialog.SelectedPath;
                Settings.Default.Save();

                // Clearing the path makes the next Append build a new one under the chosen folder.
                this.CurrentLogFilePath = null;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes old log files from the top level of the root folder only, without subfolders.
        /// Files containing ".0.txt" or ".1.txt" are always removed. Files containing the prefix
        /// and "Log" are judged by the date in their name. Names whose date cannot be parsed are
        /// removed, and so are files older than LogFileLifeTime weeks. With a lifetime of 2, for
        /// example, files older than 14 days go.
        /// </summary>
        public void CheckLogFileLifeTime()
        {
            System.Collections.Generic.List<string> files2Remove = new System.Collections.Generic.List<string>();

            var files = Directory.EnumerateFiles(LogFilesRoot, "*.txt");
            foreach (var f in files)
            {
                //Remove eventual double day files
                if (f.Contains(".0.txt") || f.Contains(".1.txt"))
                {
                    files2Remove.Add(f);
                }
                else if (f.Contains(NamePrefix + "_" + "Log"))
                {
                    string fileNameOnly = FileEx.GetFileName(f);
                    // Splitting Prefix_Log_M_D_YYYY.txt on the prefix part, "_" and ".txt" leaves
                    // the three pieces M, D and YYYY.
                    string[] dateString = fileNameOnly.Split(new string[] { NamePrefix + "_" + "Log" + "_", "_", ".txt" }, StringSplitOptions.RemoveEmptyEntries);

                    if (dateString.Count() == 3) //{1_17_2015}
                    {
                        var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                        System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.None;
                        DateTime dt;

                        // The pieces are read as a US month/day/year at noon, whatever the
                        // machine's culture.
                        string strDate = dateString[0] + "/" + dateString[1] + "/" + dateString[2] + " 12:00:00.0";
                        if (!DateTime.TryParse(strDate, culture, styles, out dt))
                        {
                            files2Remove.Add(f);
                        }
                        else
                        {
                            if ((DateTime.Now - dt).TotalDays > LogFileLifeTime * 7)
                            {
                                files2Remove.Add(f);
                            }
                        }
                    }
                }
            }
            // Files are gathered first and deleted after the listing is done. A file that fails to
            // delete is skipped without error.
            foreach (var f in files2Remove)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception) { }
            }
        }

        public void Append(LogEntry entry)
        {
            // Entries whose message is null, empty, or made only of spaces, tabs and line breaks
            // are dropped and never reach History or the file.
            if ((entry.Message == null) || (entry.Message.Count() == 0)) return;

            string[] entryMessageSplit = entry.Message.Split(new string[] { "\r", "\n", " ", "\t" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (entryMessageSplit.Count() == 0) return;

            try
            {
                History.Add(entry);
            }
            catch { }

            UpdateLogPath();
            // The file is opened in append mode for each entry with read/write sharing, so other
            // programs can keep it open, and it is closed again after the line is written.
            using (FileStream loc_FileStream = new FileStream(CurrentLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter writer = new StreamWriter(loc_FileStream))
                {
                    writer.Write(entry.FullDescription + Environment.NewLine);
                }
            }
        }

        public void OpenLogFile()
        {
            // The file is opened with its associated program, and only once a file for the current
            // path exists.
            if (File.Exists(CurrentLogFilePath))
                System.Diagnostics.Process.Start(CurrentLogFilePath);
        }
        public void OpenLogFolder()
        {
            if (Directory.Exists(LogFilesRoot))
                System.Diagnostics.Process.Start(LogFilesRoot);
        }
    }
}
