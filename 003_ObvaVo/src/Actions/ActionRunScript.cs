/*
 * Runs a named script a set number of times on the actor's product as a background-worker action,
 * reporting progress for each run and raising OnScriptRun with each finished script. Each run
 * starts the script through Script.RunScript and then blocks on an AutoResetEvent that the
 * notification callback sets on ScriptCompleted, so runs never overlap. A pending cancellation is
 * checked before each run, and an optional delay follows each one.
 */
namespace ObvaVo.Actions
{
    using ObvaVo.Scripts;
    using System;
    using System.ComponentModel;
    using System.Threading;

    public class ActionRunScript : ScriptAction
    {
        public override string Name { get { return "Run Script"; } }
        public override String Description { get { return "Run script"; } }

        public Actor Actor { get; set; }

        public string ScriptName { get; set; }
        public string MonitoringName { get; set; }

        public int Count { get; set; }
        public int Delay { get; set; }

        public event ScriptRunEventArg OnScriptRun;

        public ActionRunScript(Actor actor, string scriptName, string monitoringName, int count, int delay, BackgroundWorker worker)
            : base(worker)
        {
            this.Actor = actor;
            this.ScriptName = scriptName;
            this.MonitoringName = monitoringName;
            this.Count = count;
            this.Delay = delay;
        }

        public delegate void ScriptRunEventArg(ActionRunScript action, Script script);

        protected override void DoWork()
        {
            // A missing product ends the action silently, with no progress report and no error.
            if (this.Actor.Product == null)
            {
                return;
            }

            for (int i = 0; i < this.Count; ++i)
            {
                if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
                {
                    throw new OperationCanceledException("Cancelling Run Script action...");
                }

                using (AutoResetEvent wait = new AutoResetEvent(false))
                {
                    // Percent counts the run being started: with Count 4, index 0 reports 25 and
                    // index 3 reports 100.
                    int percent = (int)((double)(i + 1) / (double)Count * 100.0);
                    String messageBase = String.Format("Running Script {0}/{1}", i + 1, Count);
                    Worker.ReportProgress(percent, messageBase);

                    Script.RunScript(Actor.Product.Mvm, ScriptName, (object s, ScriptNotificationInfo sni) => 
                    {
                        switch (sni.Status)
                        {
                            case EScriptStatus.ScriptCompleted:
                                // Reuses this run's percent and message, so the completion line
                                // lands under the same progress value.
                                Worker.ReportProgress(percent, messageBase + " Done!");
                                Script script = sni.Script;

                                if (OnScriptRun != null)
                                {
                                    OnScriptRun(this, script);
                                }

                                // Releases the WaitOne below; without it the worker would block on
                                // this run forever.
                                wait.Set();

                                break;
                            case EScriptStatus.Error:
                                // A script that does not compile is never queued, so no
                                // ScriptCompleted follows: its error ends this action.
                                if (sni.Script == null)
                                    throw sni.Error;
                                break;
                        }
                    });

                    // Blocks until the callback reports ScriptCompleted, which Script reports after
                    // a run error too.
                    wait.WaitOne();

                    if (Delay > 0)
                    {
                        Worker.ReportProgress(percent, String.Format(messageBase + " Waiting {0}ms", Delay));
                        // Delay is in milliseconds and is skipped for zero or negative values; the
                        // pause also follows the last run.
                        Thread.Sleep(Delay);
                    }
                }
            }

            // Reached after all Count runs; with Count zero or less it is reported at once.
            Worker.ReportProgress(100, "Run Script done!");
        }
    }
}
