/*
 * A script action that pauses for TestDuration seconds on its BackgroundWorker, reporting progress
 * each second and stopping on cancellation. It then optionally shows TestMessage in a message box
 * and marks itself successful.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Actions
{
    public class ActionWait : ScriptAction
    {
        public override String Name
        {
            get
            {
                return "Wait";
            }
        }

        public override String Description
        {
            get
            {
                return "Wait n seconds";
            }
        }

        public int TestDuration
        {
            get;
            set;
        }

        public String TestMessage
        {
            get;
            set;
        }

        public ActionWait(int duration, String message, BackgroundWorker worker)
            : base(worker)
        {
            TestDuration = duration;
            TestMessage = message;
        }

        protected override void DoWork()
        {
            if (TestDuration > 0)
            {
                Worker.ReportProgress(0, "Waiting");

                // Cancellation is checked before each one-second sleep, so a request takes effect
                // within about a second and surfaces as an OperationCanceledException. A worker
                // without cancellation support waits out the full duration.
                for (int sec = 1; sec <= TestDuration; sec++)
                {
                    if ((Worker.WorkerSupportsCancellation))
                    {
                        if ((Worker.CancellationPending))
                        {
                            throw new OperationCanceledException("Cancelling Wait...");
                        }
                    }
                    Thread.Sleep(1000);

                    // Truncated share of elapsed seconds: with TestDuration 3 the reports are 33,
                    // 66 and 100.
                    Int32 percent = ((Int32)(((Double)(sec)) / ((Double)(TestDuration)) * 100d));
                    Worker.ReportProgress(percent, String.Format("{0}sec / {1}sec", sec, TestDuration));
                }
            }

            // A zero or negative duration skips the loop and comes straight here.
            if (TestMessage != null && TestMessage.Count() > 0)
                System.Windows.MessageBox.Show(TestMessage, "MagUI");

            Worker.ReportProgress(100, Environment.NewLine);

            Success = true;
        }
    }
}
