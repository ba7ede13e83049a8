using System;
using System.ComponentModel;
using System.Threading;
using ObvaVo.SydaLix.ViewModel;
using Xunit;

// The tests share the program's settings (Settings.Default): they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaVo.Tests
{
    /// <summary>
    /// The shared pieces every job rests on: log reports of a worker, the settings keys.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void ReportLogHandsALogEntryToProgressChangedAndNothingWithoutAWorker()
        {
            ((BackgroundWorker)null).ReportLog("USB", LogEntryStatus.Ok, "no worker {0}", 1);

            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var reported = new ManualResetEventSlim();
            ProgressChangedEventArgs received = null;
            worker.ProgressChanged += (s, e) => { received = e; reported.Set(); };

            worker.ReportLog("USB", LogEntryStatus.Error, "Device {0} lost", "0001");

            Assert.True(reported.Wait(5000));
            Assert.Equal(0, received.ProgressPercentage);
            var entry = Assert.IsType<LogEntry>(received.UserState);
            Assert.Equal("USB", entry.Module);
            Assert.Equal(LogEntryStatus.Error, entry.Status);
            Assert.Equal("Device 0001 lost", entry.Message);
        }

        [Fact]
        public void EveryFirmwareSlotHasItsSettingsKeys()
        {
            foreach (EFirmwareLocationPropertyName slot in Enum.GetValues(typeof(EFirmwareLocationPropertyName)))
            {
                Assert.IsType<string>(Properties.Settings.Default[slot.ToString()]);
                Assert.IsType<string>(Properties.Settings.Default["Svn_" + slot]);
                Assert.IsType<int>(Properties.Settings.Default["SvnRev_" + slot]);
            }
        }
    }
}
