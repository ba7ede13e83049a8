/*
 * Runs queued script actions one at a time on a BackgroundWorker thread. Callers may add actions
 * before or after Start. The worker polls the queue about once a millisecond and runs each action
 * in turn. It stops on the first failed action, on cancellation (from End or from an action that
 * reports Cancelled), or on an empty queue when TerminateWhenActionQueueIsEmpty is set. OnError,
 * OnCancel and OnActionQueueEmpty are raised from the worker thread, while per-action durations
 * and the final timing are handled in the progress and completion handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace ObvaVo.Actions
{
    public class ScriptActionRunner
    {
        /// <summary>
        /// When false, the worker keeps polling an empty queue until End is called or an action
        /// fails or cancels. When true, the first empty poll ends the run, so actions must already
        /// be enqueued by the time the worker first checks the queue.
        /// </summary>
        public bool TerminateWhenActionQueueIsEmpty { get; set; }

        public event RunWorkerCompletedEventHandler OnActionQueueEmpty;
        public event RunWorkerCompletedEventHandler OnError;
        public event RunWorkerCompletedEventHandler OnCancel;

        /// <summary>
        /// Summed from each successful action's Duration as progress reports arrive, then replaced
        /// at completion by the wall-clock span from BeginTime to EndTime.
        /// </summary>
        public TimeSpan TotalDuration { get; set; }
        public bool Success { get; protected set; }
        public bool Cancelled { get; protected set; }

        private Queue<ScriptAction> ScriptActions = new Queue<ScriptAction>();

        private BackgroundWorker ScriptActionsWorker = null;

        protected DateTime BeginTime;
        protected DateTime EndTime;

        public ScriptActionRunner(string logFile)
        {
        }

        /// <summary>
        /// Only the first call creates and starts the worker. Later calls do nothing, even after
        /// the run has ended, because the field stays set.
        /// </summary>
        public void Start()
        {
            if (ScriptActionsWorker == null)
            {
                ScriptActionsWorker = new BackgroundWorker();
                ScriptActionsWorker.DoWork += new DoWorkEventHandler(ScriptActionRunner_DoWork);
                ScriptActionsWorker.ProgressChanged += new ProgressChangedEventHandler(ScriptActionRunner_ProgressChanged);
                ScriptActionsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ScriptActionRunner_WorkCompleted);

                ScriptActionsWorker.WorkerSupportsCancellation = true;
                ScriptActionsWorker.WorkerReportsProgress = true;

                ScriptActionsWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only requests cancellation: the loop notices it at its next while check, so an action
        /// that is already running finishes first. Start must have been called before this, since
        /// the worker is created there.
        /// </summary>
        public void End()
        {
            ScriptActionsWorker.CancelAsync();
        }

        public void AddAction(ScriptAction action)
        {
            // AddAction enqueues on the caller's thread while DoWork dequeues on the worker
            // thread, so both take a lock on the queue.
            lock (ScriptActions)
            {
                ScriptActions.Enqueue(action);
            }
        }

        private void ScriptActionRunner_DoWork(object sender, DoWorkEventArgs e)
        {
            BeginTime = DateTime.Now;

            ScriptActionsWorker.ReportLog("Scripts", LogEntryStatus.Ok, "Running script, begin time: {0}", BeginTime);
            Success = true;

            // Each pass either runs one action, ends the run on an empty queue, or just waits. The
            // 1 ms sleep at the bottom keeps an idle poll from spinning at full speed.
            while (ScriptActionsWorker.CancellationPending == false)
            {
                if (ScriptActions.Count() > 0)
                {
                    ScriptAction action;
                    lock (ScriptActions)
                    {
                        action = ScriptActions.Dequeue();
                    }
                    action.Run();
                    // Success is ANDed, so once any action fails it stays false; for example, true
                    // && false gives false and the check below breaks the loop.
                    Success = Success && action.Success;

                    // A failed action ends the loop before ReportProgress runs, so its Duration is
                    // never added to TotalDuration.
                    if (!Success)
                    {
                        if (OnError != null)
                        {
                            OnError(this, new RunWorkerCompletedEventArgs(this, action.Error, action.Cancelled));
                        }
                        break;
                    }

                    ScriptActionsWorker.ReportProgress(0, action);
                    
                    // A cancelled action does not stop the loop at once: CancelAsync sets
                    // CancellationPending, and the while condition exits after the sleep.
                    if (action.Cancelled)
                    {
                        if (OnCancel != null)
                        {
                            OnCancel(this, new RunWorkerCompletedEventArgs(this, null, true));
                        }

                        ScriptActionsWorker.CancelAsync();
                    }
                }
                else if (TerminateWhenActionQueueIsEmpty)
                {
                    //We are done with the script and we don't have any other work to do

                    if (OnActionQueueEmpty != null)
                    {
                        OnActionQueueEmpty(this, new RunWorkerCompletedEventArgs(this, null, false));
                    }

                    break;
                }

                System.Threading.Thread.Sleep(1);
            }

            // True whether cancellation came from End or from an action. A failure or an
            // empty-queue break leaves it false unless End was also called.
            Cancelled = ScriptActionsWorker.CancellationPending;

            if (ScriptActionsWorker.WorkerSupportsCancellation && ScriptActionsWorker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that was current when
        /// RunWorkerAsync was called, so TotalDuration is summed there rather than on the worker
        /// thread.
        /// </summary>
        private void ScriptActionRunner_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is ScriptAction)
            {
                ScriptAction action = (ScriptAction)e.UserState;

                TotalDuration += action.Duration;
            }
        }

        private void ScriptActionRunner_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EndTime = DateTime.Now;
            // Replaces the per-action sum from progress reports with the elapsed time of the whole
            // run, including polling and sleeps.
            TotalDuration = EndTime - BeginTime;

            ScriptActionsWorker.ReportLog("Scripts", LogEntryStatus.Ok, "EndTime: {0}", EndTime);
            ScriptActionsWorker.ReportLog("Scripts", LogEntryStatus.Ok, "TotalDuration: {0}", TotalDuration);
            ScriptActionsWorker.ReportLog("Scripts", LogEntryStatus.Ok, "Cancelled: {0}", e.Cancelled);
            ScriptActionsWorker.ReportLog("Scripts", LogEntryStatus.Ok, "Success: {0}", Success);
        }
    }
}
