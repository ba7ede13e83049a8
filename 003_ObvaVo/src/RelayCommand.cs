/*
 * Implements a WPF ICommand that runs its delegate in one of two ways, depending on which
 * callbacks it was built with. With no progress or completion callback, Execute calls the delegate
 * directly and routes any exception to the main window's log. With either callback, each Execute
 * creates a fresh BackgroundWorker and runs the delegate on it. The report methods and the
 * Progress setter push values through that worker, so they only work while Execute has started a
 * worker with progress reporting enabled.
 */
namespace ObvaVo {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.ComponentModel;
    using ObvaVo.SydaLix.ViewModel;

    public class RelayCommand : BasicViewModel, ICommand {
        /// <summary>
        /// 执行的函数
        /// </summary>
        private readonly Action<object> _execute = null;
        /// <summary>
        /// 执行时检查
        /// </summary>
        private readonly Predicate<object> _canExecute = null;
        /// <summary>
        /// 执行进度显示
        /// </summary>
        private readonly Action<ProgressChangedEventArgs> _progress = null;
        /// <summary>
        /// 执行完成
        /// </summary>
        private readonly Action<RunWorkerCompletedEventArgs> _terminate = null;
        
        /// <summary>
        /// 进度
        /// </summary>
        private int _Progress { get; set; }
        /// <summary>
        /// 进度
        /// </summary>
        public int Progress {
            get { return _Progress; }
            // Worker.ReportProgress runs before the change notification, so setting Progress needs
            // a live worker built with a progress callback. The value reaches that callback as
            // ProgressPercentage.
            set { _Progress = value; Worker.ReportProgress(_Progress); NotifyPropertyChanged("Progress"); }
        }
        /// <summary>
        /// 后台工作进程
        /// </summary>
        public BackgroundWorker Worker = null;

        public RelayCommand(Action<object> execute)
            : this(execute, null) { }

        /// <summary>
        /// Creates a new instance of <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="execute">The execute logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
            // Both constructors reject a null execute delegate because Execute calls it without
            // checking.
            if (execute == null) {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Creates a new instance of <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="execute">The execute logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        /// <param name="progress">进度显示，第三方加以处理</param>
        /// <param name="terminate">命令执行完成，给出定向处理</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute, Action<ProgressChangedEventArgs> progress, Action<RunWorkerCompletedEventArgs> terminate) {
            if (execute == null) {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
            _progress = progress;
            _terminate = terminate;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter) {
            // A missing predicate leaves the command enabled for every parameter.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers, and there is no method here that raises the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            // The synchronous path is taken only when both optional callbacks are null.
            if (_progress == null && _terminate == null) {
                try {
                    _execute(parameter);
                } catch (Exception ex) {
                    // A failure is logged only when the main window's DataContext is a
                    // ValvalinViewModel with a Logger; otherwise it is dropped.
                    if (Application.Current.MainWindow.DataContext is ValvalinViewModel) {
                        ValvalinViewModel viewModel = (ValvalinViewModel)Application.Current.MainWindow.DataContext;
                        if (viewModel.Logger != null) {
                            viewModel.Logger.Log = new LogEntry("Command", LogEntryStatus.Error, "Unable to apply command: {0}", new object[] { ex.Message });
                        }
                    }
                }
            } else {
                // Every asynchronous Execute replaces Worker, so later Report calls go to the
                // newest run.
                Worker = new BackgroundWorker();
                // The delegate receives the DoWorkEventArgs, not the raw parameter. The parameter
                // is in arg.Argument, and any arg.Result it sets reaches the completion callback
                // as RunWorkerCompletedEventArgs.Result.
                Worker.DoWork += (object s, DoWorkEventArgs arg) => { _execute(arg); };
                if (_progress != null) {
                    Worker.WorkerReportsProgress = true;
                    Worker.ProgressChanged += (object s, ProgressChangedEventArgs arg) => { _progress(arg); };
                }
                if (_terminate != null) {
                    Worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs arg) => { _terminate(arg); };
                }
                // Cancellation is switched on, but it only takes effect if the delegate polls
                // Worker.CancellationPending and sets arg.Cancel.
                Worker.WorkerSupportsCancellation = true;
                Worker.RunWorkerAsync(parameter);
            }
        }

        /// <summary>
        /// 执行的时候就可以开始汇报
        /// </summary>
        /// <param name="template"></param>
        /// <param name="options"></param>
        public void ReportFormatLine(String template, params object[] options) {
            // Sends the text as UserState with percentage 0. For example, ReportFormatLine("{0} of
            // {1}", 3, 10) delivers "3 of 10" plus a newline to the progress callback.
            Worker.ReportProgress(0, String.Format(template, options) + Environment.NewLine);
        }

        /// <summary>
        /// 执行的时候就可以开始汇报
        /// </summary>
        /// <param name="template"></param>
        /// <param name="options"></param>
        public void ReportFormat(string template, params object[] options) {
            Worker.ReportProgress(0, String.Format(template, options));
        }

        /// <summary>
        /// Unlike the other formatted reports, this sends the given progress as ProgressPercentage
        /// together with the formatted line.
        /// </summary>
        public void ReportFormatLineProgress(int progress, String template, params object[] options) {
            Worker.ReportProgress(progress, String.Format(template, options) + Environment.NewLine);
        }

        public void ReportFormatProgress(int progress, String template, params object[] options) {
            Worker.ReportProgress(progress, String.Format(template, options));
        }

        /// <summary>
        /// Sends the text unchanged with percentage 0, so no newline is appended.
        /// </summary>
        public void Report(String text) {
            Worker.ReportProgress(0, text);
        }

        public void ReportLine(String text) {
            Worker.ReportProgress(0, text + Environment.NewLine);
        }

        /// <summary>
        /// Passes the percentage and text straight through to the worker without formatting.
        /// </summary>
        public void ReportProgress(int progress, String text) {
            Worker.ReportProgress(progress, text);
        }

        public void ReportProgressLine(int progress, String text) {
            Worker.ReportProgress(progress, text + Environment.NewLine);
        }
    }
}
