/*
 * Programs one flash page as a fixed chain of SPI commands. It sends write enable, then a begin
 * command with the address and the first 55 bytes, three continue commands of 58 bytes each, and
 * an end command of 27 bytes, for 256 bytes in total. It then reads the status register until the
 * busy bit clears. The status-read and write-enable commands are compiled once in the constructor.
 * The three program commands are recompiled on every run because their data changes. Every
 * command's text log collects in Log, which is sent to the worker as an error entry if any step
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using ObvaVo.SPI;

namespace ObvaVo.Actions
{
    public class SPIWritePage : ScriptAction
    {
        private SPIReadStatusRegisterCommand StatusRegister;
        private SPIWriteEnableCommand writeEnable;
        private SPIPPBeginCommand pp1;
        private SPIPPContinueCommand pp2;
        private SPIPPEndCommand pp3;

        public override string Name
        {
            get { return "SPI Write Page"; }
        }
        public override string Description
        {
            get { return "Write a page via SPI"; }
        }
        protected LandeNex Product { get; set; }
        protected EDestination Destination { get; set; }
        public int Address { get; set; }
        public List<byte> Data { get; set; }

        /// <summary>
        /// Log is public so callers can read the command trace after a run. It is cleared at the
        /// start of every DoWork.
        /// </summary>
        public System.Text.StringBuilder Log = new System.Text.StringBuilder();

        public SPIWritePage(LandeNex product, EDestination destination, int address, List<byte> data, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
            this.Destination = destination;

            this.Address = address;
            this.Data = data;

            this.StatusRegister = new SPIReadStatusRegisterCommand(Product, Destination);
            this.StatusRegister.Compile();

            this.writeEnable = new SPIWriteEnableCommand(Product, Destination);
            this.writeEnable.Compile();

            // These commands start with a null payload. DoWork fills in the address and data
            // before each compile.
            this.pp1 = new SPIPPBeginCommand(this.Product, Destination, 0x00, null);
            this.pp2 = new SPIPPContinueCommand(this.Product, Destination, null);
            this.pp3 = new SPIPPEndCommand(this.Product, Destination, null);
        }


        public delegate void SubWriteReportEvent(Command command);

        protected override void DoWork()
        {
            Log.Clear();

            try
            {
                writeEnable.Execute();
                Log.AppendLine(writeEnable.TxtLog);

                int i = 0;

                pp1.Address = this.Address;
                // Data must hold at least 256 bytes, or one of the GetRange calls throws; any
                // bytes past 256 are ignored.
                pp1.Data = Data.GetRange(i, 55);
                pp1.Compile();
                pp1.Execute();

                Log.AppendLine(pp1.TxtLog);

                i = 55;
                // The continue chunks start at offsets 55, 113 and 171, so i ends at 229 and the
                // end command takes bytes 229 to 255.
                for (int x = 0; x < 3; x++)
                {
                    // Cancellation is checked only before each continue chunk. Once the end
                    // command is sent, the write runs to completion.
                    if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
                    {
                        string Error = "";
                        NotifyFirmwareUpdateCancel.Do(Product, Destination, ref Error);

                        Log.AppendLine(Error);
                        throw new OperationCanceledException("Cancelling Flash memory write page...");
                    }

                    this.pp2.Data = Data.GetRange(i, 58);
                    this.pp2.Compile();
                    this.pp2.Execute();
                    Log.AppendLine(this.pp2.TxtLog);
                    i += 58;
                }
                this.pp3.Data = Data.GetRange(i, 27);
                this.pp3.Compile();
                this.pp3.Execute();
                Log.Append(this.pp3.TxtLog);

                // The status register is read every 2 ms until bit 0, the busy flag, clears, and
                // each read is logged.
                while (true)
                {
                    this.StatusRegister.Execute();
                    Log.Append(Environment.NewLine + this.StatusRegister.TxtLog);
                    if ((this.StatusRegister.StatusRegister & 1) != 1)
                        break;

                    System.Threading.Thread.Sleep(2);
                }

                Success = true;
            }
            catch (Exception exc)
            {
                // The whole trace collected so far is reported before the exception is passed on,
                // so the log shows how far the page got.
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Error, Log.ToString());
                throw exc;
            }
        }
    }
}
