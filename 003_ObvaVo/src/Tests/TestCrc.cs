/*
 * A script action that checks the CRC error rates of a transmitter and receiver pair. DoWork first
 * requires video at both ends, read as masked register values. It then clears and restarts the CRC
 * counters on both units, waits TestDuration seconds while reporting progress, and checks six
 * counter sections in a fixed order. Each section goes through AnalyseCrcSection, which reads an
 * error count and a block count, derives an error rate and compares it with a power-of-ten limit.
 * The first failing section ends the test with a ScriptActionException.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml.XPath;
using ObvaVo.Actions;

namespace ObvaVo.Tests
{
    public class TestCrc : ScriptAction
    {
        protected LandeNex Transmitter { get; set; }
        protected LandeNex Receiver { get; set; }

        /// <summary>
        /// Wait length in seconds, since DoWork sleeps one second per step.
        /// </summary>
        protected int TestDuration { get; set; }
        /// <summary>
        /// These three limits are used as powers of ten: a value of 6 allows an error rate up to
        /// 1e-6.
        /// </summary>
        protected int MaxWriteErrorCount { get; set; }
        protected int MaxReadErrorCount { get; set; }
        protected int MaxDvoErrorCount { get; set; }
        
        public override string Name { get { return "TestCrc"; } }
        public override string Description { get { return "Test Crc"; } }

        public TestCrc(LandeNex transmitter, LandeNex receiver, int testDuration, int maxWriteErrorCount, int maxReadErrorCount, int maxDvoErrorCount, BackgroundWorker worker)
            : base(worker)
        {
            Transmitter = transmitter;
            Receiver = receiver;
            TestDuration = testDuration;
            MaxWriteErrorCount = maxWriteErrorCount;
            MaxReadErrorCount = maxReadErrorCount;
            MaxDvoErrorCount = maxDvoErrorCount;
        }

        protected override void DoWork()
        {
            Success = false;
            Worker.ReportProgress(0);

            // A missing device or missing video raises ScriptActionException while Success is
            // still false.
            if (Transmitter == null)
                throw new ScriptActionException(this, "No Transmitter Specified");

            string cmdDetails = "";
            var ctrl = MicroControllerCommand.GetRegisterValueMask(Transmitter, 17170, 0x80, ref cmdDetails, null);
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);
            // A masked value of 0 is taken as no video at that end.
            if (ctrl == 0)
                throw new ScriptActionException(this, "No video transmitted to VGTX module (required for this test).");

            if (Receiver == null)
                throw new ScriptActionException(this, "No Receiver Specified");

            var cableRx = MicroControllerCommand.GetRegisterValueMask(Receiver, 17170, 0x80, ref cmdDetails, null);
            if (cableRx == 0)
                throw new ScriptActionException(this, "No video received at VGRX module (required for this test).");

            // Both units are reset before the wait, so the counts read afterwards start from here.
            MicroControllerCommand.SetRegisterValue(Receiver, 0x328, 7, ref cmdDetails, null); // Clear Locked MCCS CRC counters
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);

            MicroControllerCommand.SetRegisterValue(Receiver, 0x328, 0, ref cmdDetails, null); // Restart CRC-monitoring
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);

            MicroControllerCommand.SetRegisterValue(Transmitter, 0x328, 7, ref cmdDetails, null); // Clear Locked MCCS CRC counters
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);

            MicroControllerCommand.SetRegisterValue(Transmitter, 0x328, 0, ref cmdDetails, null); // Restart CRC-monitoring 
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);

            Worker.ReportProgress(5);
            // Integer division spreads progress over the wait: with TestDuration 4, waitStep is 20
            // and progress goes 20, 40, 60, 80, then 85. With 0 no wait happens; from 100 upward
            // waitStep is 0, so progress falls back to 0.
            int waitStep = 100 / (TestDuration + 1);
            for (int t = 1; t <= TestDuration; t++)
            {
                System.Threading.Thread.Sleep(1000);
                Worker.ReportProgress(waitStep * t);
                Worker.ReportLog("Tests", LogEntryStatus.Ok, "Test Running...");
            }

            Worker.ReportProgress(85);
            Worker.ReportLog("Tests", LogEntryStatus.Ok, "Analysing results...");

            // (1) Read the DVO error count for the Transmitter
            Success = AnalyseCrcSection(Transmitter, 
                                        "(1) Transmitter DVO Input",
                                        new short[] { 0x4316, 0x4315, 0x4314, 0x4313 }, 
                                        new short[] { 0x4322, 0x4321, 0x4320, 0x431F }, 
                                        0x432B,
                                        MaxDvoErrorCount);
            // Each failure throws at once, so sections after it are not read.
            if (!Success)
                throw new ScriptActionException(this, "Test failed (Transmitter DVO Input error count)");
          
            // (2) Read the memory write error count for the Transmitter
            Success = AnalyseCrcSection(Transmitter,
                                        "(2) Transmitter Memory Write",
                                        new short[] { 0x431A, 0x4319, 0x4318, 0x4317 }, 
                                        new short[] { 0x4326, 0x4325, 0x4324, 0x4323 }, 
                                        0x432C,
                                        MaxWriteErrorCount);
            if (!Success)
                throw new ScriptActionException(this, "Test failed (Transmitter Memory Write CRC)");

            // (3) Read the memory verification error count for the Transmitter
            Success = AnalyseCrcSection(Transmitter,
                                        "(3) Transmitter Memory Read",
                                        new short[] { 0x431E, 0x431D, 0x431C, 0x431B }, 
                                        new short[] { 0x432A, 0x4329, 0x4328, 0x4327 }, 
                                        0x432D,
                                        MaxReadErrorCount);
            if (!Success)
                throw new ScriptActionException(this, "Test failed (Transmitter Memory Read CRC)");

            // (4) Read the memory write error count for the Receiver
            Success = AnalyseCrcSection(Receiver,
                                        "(4) Receiver Memory Write",
                                        new short[] { 0x431A, 0x4319, 0x4318, 0x4317 }, 
                                        new short[] { 0x4326, 0x4325, 0x4324, 0x4323 }, 
                                        0x432C,
                                        MaxWriteErrorCount);
            if (!Success)
                throw new ScriptActionException(this, "Test failed (Receiver Memory Write CRC)");
         
            // (5) Read the memory verification error count for the Receiver
            Success = AnalyseCrcSection(Receiver, 
                                        "(5) Receiver Memory Read",
                                        new short[] { 0x431E, 0x431D, 0x431C, 0x431B }, 
                                        new short[] { 0x432A, 0x4329, 0x4328, 0x4327 }, 
                                        0x432D,
                                        MaxReadErrorCount);
            if (!Success)
                throw new ScriptActionException(this, "Test failed (Receiver Memory Read CRC)");

            // (6) Read the DVO error count for the Receiver
            Success = AnalyseCrcSection(Receiver,
                                        "(6) Receiver DVO Output",
                                        new short[] { 0x4316, 0x4315, 0x4314, 0x4313 }, 
                                        new short[] { 0x4322, 0x4321, 0x4320, 0x431F }, 
                                        0x432B,
                                        MaxDvoErrorCount);
            if (!Success)
                throw new ScriptActionException(this, "Test failed (Receiver DVO Output)");

            Success = true;
        }

        /// <summary>
        /// Reads each counter from four register addresses, passed in the order GetRegisterIntValue
        /// takes them, and passes when errors / (blocks × 1020) is at most 10^-maxPowerErrorRate.
        /// The receiver sections reuse the transmitter's addresses. Example: an error register of 5
        /// gives 3 errors; with 1000 blocks the rate is about 2.9e-6, failing a limit of 6 and
        /// passing 5.
        /// </summary>
        private bool AnalyseCrcSection(LandeNex product, string sectionName, short[] errorCountLocation, short[] frameCountLocation, short crcLocation, double maxPowerErrorRate)
        {
            string cmdDetails = "";
            // Math.Max keeps the count at 0 when the register holds less than 2.
            int errors = Math.Max(0, MicroControllerCommand.GetRegisterIntValue(product, errorCountLocation[0], errorCountLocation[1], errorCountLocation[2], errorCountLocation[3], ref cmdDetails, null) - 2); // Error count includes the error count from the write/read operation
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);
            long numBlocks = (long)MicroControllerCommand.GetRegisterIntValue(product, frameCountLocation[0], frameCountLocation[1], frameCountLocation[2], frameCountLocation[3], ref cmdDetails, null);
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);
            MicroControllerCommand.GetRegisterValue(product, crcLocation, ref cmdDetails, null);
            Worker.ReportLog("USB", LogEntryStatus.Ok, cmdDetails);
            // Computed in double: zero blocks gives infinity when there are errors, which fails,
            // and NaN with none, which compares false and so passes.
            double errorRate = (double)((errors) / (numBlocks * 1020.0));
            double maxErrorRate = (1.0 / (Math.Pow(10.0, maxPowerErrorRate)));
            String msg;
            if (errorRate > maxErrorRate)
            {
                msg = String.Format("Test Failed for component {0}: Error rate ({1}) bigger than max allowed error rate ({2}). See log file for more details.", sectionName, errorRate.ToString("e1"),maxErrorRate.ToString("e1"));
                Worker.ReportLog("Tests", LogEntryStatus.Error, msg);
                Success = false;
            }
            else
            {
                msg = String.Format("Test Passed for component {0}: Error rate ({1}) is within the limits allowed ({2}).", sectionName, errorRate.ToString("e1"), maxErrorRate.ToString("e1"));
                Worker.ReportLog("Tests", LogEntryStatus.Ok, msg);
                Success = true;
            }
            // Each section sets progress to 100, so it jumps there after the first section is
            // analysed.
            Worker.ReportProgress(100);

            return Success;
        }
    }
}
