/*
 * Erases the flash region that will receive firmware. It reads the chip info, clears write
 * protection, then erases one block for each block-size step of the padded byte count. The chip
 * info supplies the block size and the erase delay. A single status-register reader is reused for
 * every busy wait. Each erase gets its own write-enable command, and cancellation is checked
 * before every block.
 */
using ObvaVo.SPI;

namespace ObvaVo.Actions
{
    public class ActionPrepareChipSector : ScriptAction
    {
        public override string Name { get { return "Prepare Chip Sector"; } }
        public override string Description { get { return "Clear the memory where the firmware will be copied"; } }

        protected LandeNex Product { get; set; }

        protected EDestination Destination { get; set; }
        /// <summary>
        /// Bytes the firmware will occupy; rounded up to a multiple of 256 before the block count
        /// is worked out.
        /// </summary>
        protected long Count { get; set; }
        /// <summary>
        /// Flash address of the first block to erase.
        /// </summary>
        protected int BaseAddress { get; set; }

        public ActionPrepareChipSector(LandeNex product, EDestination destination, long count, int baseAddress,
                                       System.ComponentModel.BackgroundWorker worker)
            : base(worker)
        {
            Product = product;
            Destination = destination;
            Count = count;
            BaseAddress = baseAddress;
        }

        protected override void DoWork()
        {
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Removing Write Protect on flash memory");

            SPIReadChipInfo info = new SPIReadChipInfo(Product, Destination);
            info.Compile();
            info.Execute();
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, info.TxtLog);
            if (Destination == EDestination.External)
            {
                if (info.ManufacturerId == 0 || info.ProductId == 0)
                {
                    throw new System.OperationCanceledException(
                        "External (ribbon cable) communication lost.");
                }
            }

            // The write enable has to come before the status-register write that follows it.
            SPIWriteEnableCommand spiWE = new SPIWriteEnableCommand(Product, Destination);
            spiWE.Compile();
            spiWE.Execute();
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, spiWE.TxtLog);

            //disable write protection
            SPIWriteStatusRegisterCommand spiWsr = 
                new SPIWriteStatusRegisterCommand(Product, Destination, 0);
            spiWsr.Compile();
            spiWsr.Execute();
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, spiWsr.TxtLog);

            //wait
            SPIReadStatusRegisterCommand srr = new SPIReadStatusRegisterCommand(Product, Destination);
            srr.Compile();
            // Loops while the value read through GetLatest has the Busy bit set, sleeping 100 ms
            // and logging on each pass; each erase below ends with the same wait.
            while ((srr.GetLatest & (uint)SPIReadStatusRegisterCommand.ReadResult.Busy) ==
                   (uint)SPIReadStatusRegisterCommand.ReadResult.Busy)
            {
                System.Threading.Thread.Sleep(100);
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, srr.TxtLog);
            }
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, srr.TxtLog);

            Worker.ReportProgress(0);

            // Step size comes from the chip, so the number of blocks depends on the part
            // connected.
            int sectorSize = info.BlockSize;

            //must operate on a multiple of 256 bytes because 0xD8 operation can only erase blocks with their first byte = 0x00
            long paddedCount = Count;
            // Example: Count 0x1234 has low byte 0x34, so 0x1234 + 0xFF = 0x1333, and masking
            // gives 0x1300. A Count whose low byte is already 0x00 stays as it is.
            if ((byte)(paddedCount & 0xFF) != 0) paddedCount = ((paddedCount + (byte)0xFF) & 0xFFFFFF00);

            //chunks
            int numberOfSectors = 0;
            // Counts the ceiling of padded count over block size. With a block size of 0x10000,
            // 0x1300 gives 1 block and 0x23000 gives 3. A Count of 0 gives 0 blocks, so no erase
            // runs and progress goes straight from 0 to 100.
            for (int i = 0; paddedCount > i; i += sectorSize) ++numberOfSectors;

            //format (+ sanity)
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Formating temporary section of flash memory");
            for (int i = 0; i < numberOfSectors; ++i)
            {
                //stop button
                string messages = "";
                // Checked before each block, so an erase already started always finishes. On
                // cancel the device is notified, the messages are logged, and the action throws.
                if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
                {
                    NotifyFirmwareUpdateCancel.Do(Product, Destination, ref messages);
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, messages);
                    throw new System.OperationCanceledException("Cancelling flash memory setup...");
                }
                //report
                int progress = (int)(((double)(i + 1) / (double)numberOfSectors) * 100.00);
                Worker.ReportProgress(progress);

                //remove local write protection
                SPIWriteEnableCommand spiWEi = new SPIWriteEnableCommand(Product, Destination);
                spiWEi.Compile();
                spiWEi.Execute();
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, spiWEi.TxtLog);

                //erase

                SPIBlockErase64Command spiBE = new SPIBlockErase64Command(Product, Destination, BaseAddress + (int)(i * sectorSize));
                spiBE.Compile();
                spiBE.Execute();
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, spiBE.TxtLog);
                // Sleeps for the chip's erase time before polling Busy, which cuts down the number
                // of status reads.
                System.Threading.Thread.Sleep((int)info.EraseBlockTime);

                //wait for done
                while ((srr.GetLatest & (uint)SPIReadStatusRegisterCommand.ReadResult.Busy) ==
                   (uint)SPIReadStatusRegisterCommand.ReadResult.Busy)
                {
                    System.Threading.Thread.Sleep(100);
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, srr.TxtLog);
                }
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, srr.TxtLog);
            }

            Worker.ReportProgress(100);

            Success = true;
        }
    }
}
