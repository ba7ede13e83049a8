/*
 * Runs a timed link test between a transmitter and a receiver through register writes. It
 * configures and starts the transmitter, writes 0x0F then 0x00 to receiver register 0x607, and
 * waits TestDuration seconds. It then stops both and reads the frame, error and CRC counters.
 * Error bits per frame are compared with 10 to the power of minus MaxBitRateError, and the action
 * throws when there are no frames or too many errors. Register results are gathered in a
 * StringBuilder and logged in batches.
 */
using System;
using System.Text;
using System.ComponentModel;
using ObvaVo.Actions;
using System.Threading;

namespace ObvaVo.Tests
{
    public class TestPacketRouter : ScriptAction
    {
        protected LandeNex Receiver { get; set; }
        protected LandeNex Transmitter { get; set; }
        protected int MaxBitRateError { get; set; }
        protected int TestDuration { get; set; }
        protected int FiberOutput { get; set; }
        protected int FiberInput { get; set; }
        protected int InternalDelay { get; set; }

        public override string Name {get{return "TestPacketRouter";}}
        public override string Description { get { return "Test PacketRouter"; } }
        
        public TestPacketRouter(LandeNex transmitter, LandeNex receiver, int maxBitRateError, int testDuration, int fiberOutput, int fiberInput, int internalDelay, BackgroundWorker worker) : base(worker)
        {
            this.Transmitter = transmitter;
            this.Receiver = receiver;
            this.MaxBitRateError = maxBitRateError;
            this.TestDuration = testDuration;
            this.FiberOutput = fiberOutput;
            this.FiberInput = fiberInput;
            this.InternalDelay = internalDelay;
        }

        protected override void DoWork()
        {
            this.Success = false;

            Worker.ReportProgress(0);

            if(this.Transmitter == null)
                throw new ScriptActionException(this, "No Transmitter Specified");
            if(this.Receiver == null)
                throw new ScriptActionException(this, "No Receiver Specified");

            // The four delay bytes are written in reverse index order: delayValue[3] goes to
            // 0x603, down to delayValue[0] at 0x606.
            byte[] delayValue = ConversionHelper.Int32ToByteArray(this.InternalDelay, false);

            byte txConfig = 0x10;
            // The upper nibble holds FiberInput minus one, so FiberInput 3 gives 0x20. This value
            // is only written after the test time has passed.
            byte crcConfig = (byte)((this.FiberInput - 1) << 4);

            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            string operationResultMessage = "";

            //Setup Tx
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x600, txConfig, ref operationResultMessage);
            // Every call overwrites operationResultMessage, so it is appended after each call to
            // keep every result.
            builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x601, 0x34, ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x602, 0xA5, ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x603, delayValue[3], ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x604, delayValue[2], ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x605, delayValue[1], ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x606, delayValue[0], ref operationResultMessage);
			builder.AppendLine(operationResultMessage);

            Worker.ReportProgress(15);

            // Register 0x600 gets 0x10 with bit 0 added (0x11) only after the other transmitter
            // registers are set. The later write of 0x10 clears that bit again.
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x600, (byte)(txConfig | 0x01), ref operationResultMessage);
			builder.AppendLine(operationResultMessage);

            //Unmask only the fiber lanes to do the test on
            MicroControllerCommand.SetRegisterValue(this.Receiver, 0x607, 0x0F, ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            //Reset
            MicroControllerCommand.SetRegisterValue(this.Receiver, 0x607, 0x00, ref operationResultMessage);
			builder.AppendLine(operationResultMessage);

            Extensions.ReportLog(this.Worker, this.Name, LogEntryStatus.Ok, builder.ToString());
            builder.Clear();


            // This is integer division. A 30-second test gives 2 per second, so progress climbs to
            // 75 and then jumps to 100. Above 70 seconds the step is 0 and progress stays at 15.
            // TestDuration 0 throws DivideByZeroException.
            int stepCount = 70 / this.TestDuration;
            for (int i = 1; i <= this.TestDuration; i++)
            {
                // Each step blocks the worker thread for one second, so TestDuration is in
                // seconds.
                Thread.Sleep(1000);
                Worker.ReportProgress(15 + (i*stepCount));
                Extensions.ReportLog(Worker, "Tests", LogEntryStatus.Ok, "Test Running...");
            }

            //Stop Transmission and test, read values.
            MicroControllerCommand.SetRegisterValue(this.Transmitter, 0x600, txConfig, ref operationResultMessage);
			builder.AppendLine(operationResultMessage);
            MicroControllerCommand.SetRegisterValue(this.Receiver, 0x607, crcConfig, ref operationResultMessage);
			builder.AppendLine(operationResultMessage);

            // Each counter is read from four register addresses, listed from highest to lowest.
            int frmCount = MicroControllerCommand.GetRegisterIntValue(this.Receiver, 0x4603, 0x4602, 0x4601, 0x4600, ref operationResultMessage);
            builder.AppendFormatLine("Frame Count: {0}", frmCount);
			builder.AppendLine(operationResultMessage);
			
            int errCount = MicroControllerCommand.GetRegisterIntValue(this.Receiver, 0x4607, 0x4606, 0x4605, 0x4604, ref operationResultMessage);
            builder.AppendFormatLine("Error Count: {0}", errCount);
			builder.AppendLine(operationResultMessage);
			
            int crc = MicroControllerCommand.GetRegisterIntValue(this.Receiver, 0x460B, 0x460A, 0x4609, 0x4608, ref operationResultMessage);
            builder.AppendFormatLine("CRC: {0}", crc);
			builder.AppendLine(operationResultMessage);
            Extensions.ReportLog(Worker, this.Name, LogEntryStatus.Ok, builder.ToString());
            builder.Clear();

            // Checking here means the division below never sees a zero frame count.
            if (frmCount == 0)
            {
                throw new ScriptActionException(this, "Frame counter is 0 (no optical fiber plugged)");
            }

            // The error count is divided by frmCount times 0x3FC (1020). For example, errCount 5
            // and frmCount 1,000,000 give about 4.9e-9. With MaxBitRateError 9 the limit is 1e-9,
            // so that run fails. A result equal to the limit also fails.
            double errorBitsPerFrame = (double)errCount / ((double)frmCount * 0x3FC);
            double maxBitErrorPerFrame = 1.0 / Math.Pow(10, this.MaxBitRateError);

            if (errorBitsPerFrame >= maxBitErrorPerFrame)
            {
                string message = string.Format("Error bit count {0}bits per frame bigger than {1}bits per frame for for a {2} seconds test.", errorBitsPerFrame.ToString("e1"), maxBitErrorPerFrame.ToString("e1"), this.TestDuration);
                // The error is logged and progress set to 100 before the throw, so Success stays
                // false.
                Extensions.ReportLog(Worker, this.Name, LogEntryStatus.Error, "Error: {0}", message);
                Worker.ReportProgress(100);
                throw new ScriptActionException(this, message);
            }

            Worker.ReportProgress(100);

            this.Success = true;
        }

    }
}
