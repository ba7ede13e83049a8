/*
 * Clears the flash status register on the selected board. It reads the chip info to confirm the
 * external link, sends write enable, and writes 0x00 to the status register. It then reads the
 * status register and loops, logging, while its busy bit is set. Each command's text log goes to
 * the worker log, and progress ends at 100.
 */
using System.ComponentModel;
using ObvaVo.SPI;

namespace ObvaVo.Actions
{
    public class ActionRemoveCopyProtect : ScriptAction
    {
        protected LandeNex Product { get; set; }
        protected EDestination Destination { get; set; }

        public override string Name
        {
            get { return "RemoveCopyProtection"; }
        }
        public override string Description
        {
            get { return "Remove Flash memory copy protection"; }
        }

        public ActionRemoveCopyProtect(LandeNex product, EDestination destination, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
            this.Destination = destination;
        }

        protected override void DoWork()
        {
            Worker.ReportLog("USB", LogEntryStatus.Ok, "Removing write protection on {0} board", Destination);

            SPIReadChipInfo ChipInfoCommand = new SPIReadChipInfo(Product, Destination);
            ChipInfoCommand.Compile();
            ChipInfoCommand.Execute();

            // For the external board, a zero manufacturer or product id is taken as a lost
            // ribbon-cable link, and no write is attempted.
            if (Destination == EDestination.External)
                if (ChipInfoCommand.ManufacturerId == 0 || ChipInfoCommand.ProductId == 0)
                {
                    throw new ScriptActionException(this, "External (ribbon cable) communication lost.");
                }

            // Write enable is sent first, because SPI flash chips accept a status register write
            // only right after it.
            SPIWriteEnableCommand SPIWriteEnable = new SPIWriteEnableCommand(this.Product, Destination);
            SPIWriteEnable.Compile();
            SPIWriteEnable.Execute();

            Worker.ReportLog("USB", LogEntryStatus.Ok, SPIWriteEnable.TxtLog);

            // Writing 0x00 clears every status register bit, including the protection bits the
            // action name refers to.
            SPIWriteStatusRegisterCommand SPIWriteStatusRegister = new SPIWriteStatusRegisterCommand(this.Product, Destination, 0x00);
            SPIWriteStatusRegister.Compile();
            SPIWriteStatusRegister.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, SPIWriteStatusRegister.TxtLog);
            
            SPIReadStatusRegisterCommand SPIReadSatus = new SPIReadStatusRegisterCommand(this.Product, this.Destination);
            SPIReadSatus.Compile();

            // Bit 0 of the value is the busy flag, and the loop keeps logging while it reads as
            // set.
            while ((SPIReadSatus.GetLatest & 0x01) == 1)//block busy
            {
                Worker.ReportLog("USB", LogEntryStatus.Ok, "Busy ({0})", SPIReadSatus.TxtLog);
            }
            Worker.ReportLog("USB", LogEntryStatus.Ok, SPIReadSatus.TxtLog);

            Worker.ReportProgress(100);
        }
    }
}
