/*
 * Sits between the logger and the UI. It forwards log settings to LoggerUtil and stores column
 * widths, flush period and line limit in application settings. Entries set through Log go into
 * LogUtil's history, and those that pass the current filter are queued in FilteredLogCache. A
 * timer periodically sends FlushCache to the application dispatcher, which merges the queue into
 * FilteredLog, trims it against MaxLines and swaps in a new collection. FilteredLogCache is also
 * the lock that guards the queue, the flush and the filter rebuild in ApplyLogFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using ObvaVo.Scripts;

namespace ObvaVo.SydaLix.ViewModel
{
    public class LoggerViewModel : BasicViewModel
    {
		private ValvalinViewModel Mvm { get; set; }
		private LoggerUtil LogUtil { get; set; }

		private RelayCommand _BrowseLogFilesRoot;
		private RelayCommand _BrowsePreviousLogs;
		private RelayCommand _CheckLogFileLifeTime;

		/// <summary>
		/// Pass-through to LogUtil: the value lives there, and this view model only raises the
		/// change notice for bindings.
		/// </summary>
		public bool AutoDeleteOldLogFiles
		{
			get
			{
				return LogUtil.AutoDeleteOldLogFiles;
			}


			set
			{
				LogUtil.AutoDeleteOldLogFiles = value;
				NotifyPropertyChanged("AutoDeleteOldLogFiles");
			}
		}


		public bool ShowAdvancedLogging
		{
			get
			{
				return LogUtil.ShowAdvancedLogging;
			}


			set
			{
				LogUtil.ShowAdvancedLogging = value;
				NotifyPropertyChanged("ShowAdvancedLogging");
			}
		}



		/// <summary>
		/// Read-only, so nothing here raises its notice on its own; the commands below raise it
		/// after actions that may change the folder's contents.
		/// </summary>
		public int LogFolderSize
		{
			get
			{
				return LogUtil.LogFolderSize;
			}
		}


		public string LogFilesRoot
		{
			get
			{
				return LogUtil.LogFilesRoot;
			}
		}


		public int LogFileLifeTime
		{
			get
			{
				return LogUtil.LogFileLifeTime;
			}


			set
			{
				LogUtil.LogFileLifeTime = value;
				NotifyPropertyChanged("LogFileLifeTime");
			}
		}


		public ICommand BrowseLogFilesRoot
		{
			get
			{
				// Each command is created on first access and then reused. The root and size
				// notices are raised only when the browse call returns true, so a cancelled browse
				// leaves the bindings untouched.
				return _BrowseLogFilesRoot ?? (_BrowseLogFilesRoot = new RelayCommand(param =>
				{
					if (LogUtil.BrowseLogFilesRoot())
					{
						NotifyPropertyChanged("LogFilesRoot");
						NotifyPropertyChanged("LogFolderSize");
					}
				},
				param =>
				{
					return true;
				}
				));
			}
		}


		public ICommand BrowsePreviousLogs
		{
			get
			{
				return _BrowsePreviousLogs ?? (_BrowsePreviousLogs = new RelayCommand(param =>
				{
					LogUtil.OpenLogFolder();
				},
				param =>
				{
					return true;
				}
				));
			}
		}


		public ICommand CheckLogFileLifeTime
		{
			get
			{
				return _CheckLogFileLifeTime ?? (_CheckLogFileLifeTime = new RelayCommand(param =>
				{
					// Checking the lifetime may delete old files, so the folder size is notified
					// again afterwards.
					LogUtil.CheckLogFileLifeTime();
					NotifyPropertyChanged("LogFolderSize");
				},
				param =>
				{
					return true;
				}
				));
			}
		}


		/// <summary>
		/// Column widths are written to settings without saving; the Exit handler added in the
		/// constructor saves them when the application closes.
		/// </summary>
		public int LogWindowTimeColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowTimeColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowTimeColumnWidth = value;
				NotifyPropertyChanged("LogWindowTimeColumnWidth");
			}
		}

		public int LogWindowModuleColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowModuleColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowModuleColumnWidth = value;
				NotifyPropertyChanged("LogWindowModuleColumnWidth");
			}
		}

		public int LogWindowStatusColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowStatusColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowStatusColumnWidth = value;
				NotifyPropertyChanged("LogWindowStatusColumnWidth");
			}
		}

		public int LogWindowMessageColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowMessageColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowMessageColumnWidth = value;
				NotifyPropertyChanged("LogWindowMessageColumnWidth");
			}
		}

		public int LogWindowDeviceIdColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowDeviceIdColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowDeviceIdColumnWidth = value;
				NotifyPropertyChanged("LogWindowDeviceIdColumnWidth");
			}
		}

		public int LogWindowDataSendColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowDataSendColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowDataSendColumnWidth = value;
				NotifyPropertyChanged("LogWindowDataSendColumnWidth");
			}
		}

		public int LogWindowDataReceivedColumnWidth
		{
			get
			{
				return Properties.Settings.Default.LogWindowDataReceivedColumnWidth;
			}

			set
			{
				Properties.Settings.Default.LogWindowDataReceivedColumnWidth = value;
				NotifyPropertyChanged("LogWindowDataReceivedColumnWidth");
			}
		}

		/// <summary>
		/// FlushCache replaces this collection wholesale rather than adding to it, so the setter is
		/// protected and a property notice follows each swap.
		/// </summary>
		public AsyncObservableCollection<LogEntry> FilteredLog { get; protected set; }
		/// <summary>
		/// Holds entries that passed the filter but are not yet shown; it is drained by FlushCache.
		/// </summary>
		private List<LogEntry> FilteredLogCache { get; set; }
		private LogEntryStatus _FilterStatus { get; set; }

		public LogEntryStatus FilterStatus
		{
			get
			{
				return _FilterStatus;
			}
			set
			{
				_FilterStatus = value;
				NotifyPropertyChanged("FilterStatus");
			}
		}

		private string _FilterModule { get; set; }

		public string FilterModule
		{
			get
			{
				return _FilterModule;
			}
			set
			{
				_FilterModule = value;
				NotifyPropertyChanged("FilterModule");
			}
		}

		private DateTime _FilterTime { get; set; }

		public DateTime FilterTime
		{
			get
			{
				return _FilterTime;
			}
			set
			{
				_FilterTime = value;
				NotifyPropertyChanged("FilterTime");
			}
		}


		/// <summary>
		/// Write-only sink. Every entry is appended to LogUtil's history whatever the filter, but
		/// only matching entries are queued, and the add to the queue is done under the lock.
		/// </summary>
		public LogEntry Log
		{
			set
			{
				LogUtil.Append(value);
				if (IsFilterOk(value))
				{
					lock (FilteredLogCache)
					{
						FilteredLogCache.Add(value);
					}
				}
			}
		}

		protected void FlushCache()
		{
			List<LogEntry> tempCache;
			lock (FilteredLogCache)
			{
				tempCache = null;

				// Three cases, for example with MaxLines 1000: 1500 queued entries keep only the
				// last 500 of the queue and drop the visible list; 1200 visible plus 50 queued
				// keep the last 500 visible plus the 50; otherwise all queued entries are
				// appended.
				if (FilteredLogCache.Count() > MaxLines)
				{
					tempCache = FilteredLogCache.ToList();
					// RemoveRange leaves the last MaxLines / 2 entries; since MaxLines is at least
					// 100, at least 50 remain.
					tempCache.RemoveRange(0, tempCache.Count() - MaxLines / 2);
				}
				else if (FilteredLog.Count() > MaxLines)
				{
					tempCache = FilteredLog.ToList();
					tempCache.RemoveRange(0, tempCache.Count() - MaxLines / 2);
					tempCache.AddRange(FilteredLogCache);
				}
				else
				{
					tempCache = FilteredLog.ToList();
					tempCache.AddRange(FilteredLogCache);
				}
				FilteredLog = new AsyncObservableCollection<LogEntry>(tempCache);
				NotifyPropertyChanged("FilteredLog");
				// Clearing happens inside the lock, so an entry added by Log waits and is not lost
				// between the copy and the clear.
				FilteredLogCache.Clear();
			}
		}

		private int _LogFlushTimerPeriod { get; set; }

		public int LogFlushTimerPeriod
		{
			get
			{
				return _LogFlushTimerPeriod;
			}
			set
			{
				// Periods under 150 ms are ignored without any notice. Change(0, period) fires the
				// timer at once, then every period.
				if (value < 150)
				{
					return;
				}

				if (_LogFlushTimerPeriod != value)
				{
					_LogFlushTimerPeriod = value;
					Properties.Settings.Default.LogFlushTimerPeriod = value;
					Properties.Settings.Default.Save();
					FlushCacheTimer.Change(0, _LogFlushTimerPeriod);
					NotifyPropertyChanged("LogFlushTimerPeriod");
				}
			}
		}

		private int _MaxLines { get; set; }

		public int MaxLines
		{
			get
			{
				return _MaxLines;
			}
			set
			{
				// Values under 100 are ignored, which keeps MaxLines / 2 at 50 or more when
				// trimming.
				if (value >= 100)
				{
					_MaxLines = value;
					Properties.Settings.Default.LogMaxLines = _MaxLines;
					Properties.Settings.Default.Save();
					NotifyPropertyChanged("MaxLines");
				}
			}
		}

		private Timer FlushCacheTimer { get; set; }


		public LoggerViewModel(ValvalinViewModel mvm, LoggerUtil logUtil)
		{
			Application.Current.Exit += delegate(object s, ExitEventArgs arg)
			{
				Properties.Settings.Default.Save();
			};

			// Backing fields are set directly because the LogFlushTimerPeriod setter would call
			// Change on a timer that does not exist yet, and both setters would save the settings
			// again.
			_LogFlushTimerPeriod = Properties.Settings.Default.LogFlushTimerPeriod;
			_MaxLines = Properties.Settings.Default.LogMaxLines;
			
			Mvm = mvm;
			LogUtil = logUtil;
			FilterStatus = LogEntryStatus.All;
			FilteredLog = new AsyncObservableCollection<LogEntry>();
			FilteredLogCache = new List<LogEntry>();
			// The single-callback Timer constructor creates a stopped timer; the Change call below
			// starts it. The callback runs off the UI thread and hands FlushCache to the
			// dispatcher only when something is queued.
			FlushCacheTimer = new Timer(delegate(object arg) 
			{
				if (FilteredLogCache.Count() > 0)
				{
					Application.Current.Dispatch(delegate()
						{
							FlushCache();
						}
					);
				}
			});

			FlushCacheTimer.Change(0, _LogFlushTimerPeriod);
		}


		private RelayCommand _ApplyLogFilter;
		private RelayCommand _ClearFilteredLog;

		public ICommand ApplyLogFilter
		{
			get
			{
				return _ApplyLogFilter ?? (_ApplyLogFilter = new RelayCommand(param =>
				{
					// Rebuilds the pending queue from the full history under the new filter; the
					// visible list is emptied now and refilled at the next flush.
					lock (FilteredLogCache)
					{
						FilteredLogCache.Clear();
						FilteredLog.Clear();
						foreach (LogEntry item in LogUtil.History)
						{
							if (IsFilterOk(item))
							{
								FilteredLogCache.Add(item);
							}
						}
					}
				},
				param =>
				{
					return true;
				}
				));
			}
		}


		public ICommand ClearFilteredLog
		{
			get
			{
				return _ClearFilteredLog ?? (_ClearFilteredLog = new RelayCommand(param =>
				{                    
                    // Setting FilterTime to now makes IsFilterOk reject every older entry, both on
                    // later arrivals and on an ApplyLogFilter rebuild. The queue is not cleared,
                    // so entries queued before this still appear at the next flush.
                    FilteredLog.Clear();                    
					FilterTime = DateTime.Now;
				},
				param =>
				{
					return true;
				}
				));
			}
		}

		/// <summary>
		/// Command allowing the user to open the log file.
		/// </summary>
		public ICommand OpenLogFile
		{
			get
			{
				return _OpenLogFile ?? (_OpenLogFile = new RelayCommand(param =>
				{
					LogUtil.OpenLogFile();
				},
				param =>
				{
					return true;
				}
				));
			}
		}

		/// <summary>
		/// Command allowing the user to open the log file.
		/// </summary>
		private RelayCommand _OpenLogFile;


		/// <summary>
		/// An entry passes only if its message holds something other than CR, LF, space or tab. The
		/// status filter must be All or equal the entry's status, and a null or empty module filter
		/// accepts any module. The entry's time must not be earlier than FilterTime. FilterTime
		/// stays at DateTime.MinValue until ClearFilteredLog sets it, so before then no entry is
		/// rejected by time.
		/// </summary>
		protected bool IsFilterOk(LogEntry entry)
		{
			if (entry.Message == null || entry.Message.Count() == 0)
			{
				return false;
			}

			string[] chunks = entry.Message.Split(new string[] { "\r", "\n", " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
			if (chunks.Count() == 0)
			{
				return false;
			}

			if (FilterStatus != LogEntryStatus.All && FilterStatus != entry.Status)
			{
				return false;
			}

			if (FilterModule != null && FilterModule.Count() > 0 && FilterModule != entry.Module)
			{
				return false;
			}

			if (FilterTime > entry._Time)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Default handler for the ScriptProgress delegate
		/// </summary>
		public void DefaultProgressLog(object sender, ProgressChangedEventArgs arg)
		{
			// A string is wrapped as an Ok entry under the module "Register Editor", and a
			// LogEntry is passed on as is. A ScriptNotificationInfo is logged only when its
			// LogMessage is non-empty, and any other UserState is ignored.
			if (arg.UserState is string)
			{
				Log = new LogEntry("Register Editor", LogEntryStatus.Ok, (String)arg.UserState);
			}
			else if (arg.UserState is LogEntry)
			{
				Log = (LogEntry)arg.UserState;
			}
			else if (arg.UserState is ScriptNotificationInfo)
			{
				ScriptNotificationInfo notice = arg.UserState as ScriptNotificationInfo;
				if (notice.LogMessage != null && notice.LogMessage.Count() > 0)
				{
					Log = new LogEntry("Register Editor", LogEntryStatus.Ok, notice.LogMessage);
				}
			}			
		}
    }
}
