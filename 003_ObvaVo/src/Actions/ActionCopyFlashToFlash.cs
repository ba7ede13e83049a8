/*
 * Copies firmware data that already sits in flash to another flash region, and copies a firmware's
 * EEPROM image from flash into the board EEPROM. For the flash copy, DoWork reads the chip info,
 * stops on a dead external link and runs ActionRemoveCopyProtect. CopyData then maps the
 * destination to a copy option, and CopyDataSpecific runs one CopyDataWithChecksumCheck command.
 * While that command blocks, a second BackgroundWorker reports estimated progress to the outer
 * Worker, and an AutoResetEvent tells the caller when that worker has stopped.
 * ActionCopyFlashToEeprom works out the EEPROM offset from the firmware version and runs one
 * checked copy of a fixed 2048 bytes.
 */
using ObvaVo.SPI;

namespace ObvaVo.Actions
{
    public class ActionCopyFlashToFlash : ScriptAction
    {
        #region Props

        /// <summary>
        /// Device that every SPI and copy command of this action is sent to.
        /// </summary>
        protected LandeNex Product { get; set; }

        protected EDestination Destination { get; set; }

        /// <summary>
        /// Expected checksum of the copied range, handed to CopyDataWithChecksumCheck unchanged.
        /// </summary>
        protected byte DataCheckSum { get; set; }

        /// <summary>
        /// Byte count of the copy; both end addresses are the start address plus this value, cast
        /// back to int.
        /// </summary>
        protected long DataSize { get; set; }

        protected int SourceAddress { get; set; }
        protected int DestinationAddress { get; set; }
        /// <summary>
        /// Read only to pick the estimated copy time in CopyDataSpecific.
        /// </summary>
        protected FirmwareFile File { get; set; }
        public override string Name
        {
            get
            {
                return string.Format("Copy Firmware To {0}", Destination);
            }
        }

        public override string Description
        {
            get
            {
                return string.Format("Copy Data already in the Flash to {0}", Destination);
            }
        }
        #endregion
        //note: here size is not a uint as it can be Count+(1 or 2)
        public ActionCopyFlashToFlash(LandeNex product, FirmwareFile firmwareFile, EDestination destination,
                                            int sourceAddress, int destinationAddress, int dataSize, byte dataCheckSum,
                                            System.ComponentModel.BackgroundWorker backgroundWorker)
            : base(backgroundWorker)
        {
            Product = product;
            Destination = destination;
            File = firmwareFile;
            SourceAddress = sourceAddress;
            DestinationAddress = destinationAddress;
            DataCheckSum = dataCheckSum;
            DataSize = dataSize;
        }

        protected override void DoWork()
        {
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Hardware Flash to Flash Copy");

            // Chip info is read first. For the External destination, a zero manufacturer or
            // product ID counts as a lost ribbon-cable link, and the action stops before anything
            // is written.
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
            //copy from temp to local flash
            ActionRemoveCopyProtect removeCopyProtection = new ActionRemoveCopyProtect(Product, Destination, Worker);
            // Copy protection is removed for the same product and destination, and CopyData starts
            // only after Run returns.
            removeCopyProtection.Run();

            CopyData(SourceAddress, DestinationAddress, DataSize);

            // Success is also set inside CopyDataSpecific; any exception from the steps above
            // leaves it unset.
            Success = true;
        }

        protected void CopyData(int baseAddress, int destinationAddress, long size)
        {

            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Copying Flash Data to {0}. Do not unplug your device.", Destination);

            // Only AllDest (mapped to TempToLocal), External, AllFiberRuby and AllFiberTitan start
            // a copy. Any other destination copies nothing, yet the final progress report still
            // runs and DoWork still sets Success.
            if (Destination == EDestination.AllDest)
            {
                CopyDataSpecific(CopyDataWithChecksumCheck.ECopyOptions.TempToLocal, baseAddress, destinationAddress, size, DataCheckSum);
            }
            else if (Destination == EDestination.External)
            {
                CopyDataSpecific(CopyDataWithChecksumCheck.ECopyOptions.TempToExternal, baseAddress, destinationAddress, size, DataCheckSum);
            }
            else if (Destination == EDestination.AllFiberRuby)
            {
                //copy temp to both xc7 faa
                CopyDataSpecific(CopyDataWithChecksumCheck.ECopyOptions.TempToFibersRuby, baseAddress, destinationAddress, size, DataCheckSum);
            }
            else if (Destination == EDestination.AllFiberTitan)
            {
                //copy temp to both xc7 faa
                CopyDataSpecific(CopyDataWithChecksumCheck.ECopyOptions.TempToFibersTitan, baseAddress, destinationAddress, size, DataCheckSum);
            }
            
            //work-around for ProgressUpdatedEventArgs not passing to the parent algorithm that raises the event in the first place
            Worker.ReportProgress(100, System.Environment.NewLine);
        }

        /// <summary>
        /// Runs one checked copy and blocks until it ends, feeding estimated progress to Worker in
        /// the meantime. A VoyagerCommandException becomes a ScriptActionException, other
        /// exceptions pass through, and the command log is written in every case.
        /// </summary>
        protected void CopyDataSpecific(CopyDataWithChecksumCheck.ECopyOptions copyOption, int sourceAddress,
                                          int destinationAddress, long size, byte dataCheckSum)
        {
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Copy data of type {0}.", copyOption);
            // End addresses are start plus size: a source of 0x10000 with a size of 0x8000 gives
            // the range 0x10000 to 0x18000, and the destination range is built the same way.
            CopyDataWithChecksumCheck copyData = new CopyDataWithChecksumCheck(
                Product, copyOption, sourceAddress, (int)(sourceAddress + size),
                destinationAddress, (int)(destinationAddress + size), dataCheckSum);


            try
            {
                // The default is 15 s. A file that matches several flags gets the first match in
                // the order below, so a wall plate gets 120 s even if IsSwitchMain is also true.
                int estimatedTimeInSec = 15;
                // Estimated copy time per device type, used for progress reporting
                if (File.IsRxTx4 || File.IsWallPlate)
                {
                    estimatedTimeInSec = 120;
                }
                else if (File.IsSwitchMain)
                {
                    estimatedTimeInSec = 45;
                }
                else if (File.IsSwitchIoCard)
                {
                    estimatedTimeInSec = 90;
                }


                // The command wait is raised to 240000 ms (4 minutes), above the largest estimate
                // of 120 s.
                copyData.WaitOverride = 4 * 60 * 1000;
                copyData.Compile();

                // Only the timer's RunWorkerCompleted handler sets this event, so each WaitOne
                // below returns once the progress worker has stopped.
                System.Threading.AutoResetEvent notification =
                    new System.Threading.AutoResetEvent(false);
                System.ComponentModel.BackgroundWorker timer =
                    new System.ComponentModel.BackgroundWorker();
                
                timer.WorkerReportsProgress = true;
                timer.WorkerSupportsCancellation = true;

                // The estimated time is split into 100 steps: 15 s gives 150 ms per step and 120 s
                // gives 1200 ms. Each step sleeps, reports, then checks for cancellation, so
                // CancelAsync takes effect only after up to one more step.
                timer.DoWork += delegate(object s,
                                         System.ComponentModel.DoWorkEventArgs arg)
                {
                    // Real Time Progress Update using estimated time
                    int progressUpdate = (estimatedTimeInSec * 1000)/100;
                    for (int i = 1; i <= 100; i++)
                    {
                        System.Threading.Thread.Sleep(progressUpdate);
                        timer.ReportProgress(i, "{{*** Do not unplug any devices ***}}");
                        if (timer.CancellationPending)
                        {
                            return;
                        }
                    }
                };

                // Timer progress is forwarded to the outer Worker, so the shown percentage follows
                // the estimate, not the real state of the copy.
                timer.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(
                    delegate(object s, System.ComponentModel.ProgressChangedEventArgs arg)
                    {
                        Worker.ReportProgress(
                            arg.ProgressPercentage, arg.UserState);
                    });

                // Whether cancelled or run to the end, the handler clears the status text with a
                // 100% report and then sets the event.
                timer.RunWorkerCompleted += delegate(object s,
                                System.ComponentModel.RunWorkerCompletedEventArgs arg)
                {
                    Worker.ReportProgress(100, "{{}}");
                    notification.Set();
                };

                // The timer starts before Execute, so progress moves while Execute blocks.
                timer.RunWorkerAsync();

                try
                {
                    copyData.Execute();
                }
                catch (System.Exception ex)
                {
                    // On failure the timer is cancelled and waited for, so no late progress report
                    // follows the error; then the exception is rethrown.
                    timer.CancelAsync();
                    notification.WaitOne();
                    throw ex;
                }

                // For the two fiber options the whole estimated time is waited out, even if the
                // copy returned earlier. For the other options the timer is cancelled as soon as
                // Execute returns.
                if (copyOption == CopyDataWithChecksumCheck.ECopyOptions.TempToFibersRuby ||
                    copyOption == CopyDataWithChecksumCheck.ECopyOptions.TempToFibersTitan)
                    //if it's an XC7 database, we'll wait for completion
                {
                    notification.WaitOne();
                }
                else
                {
                    timer.CancelAsync();
                    notification.WaitOne();
                }
                Success = true;
                Worker.ReportProgress(100, "{{}}");
                Worker.ReportProgress(100);
            }
            catch (VoyagerCommandException vce)
            {
                // Device error code 0x04 (Transfer) gets its own message, and every other code
                // gets the restart message; both wrap the original exception.
                if (vce.ErrorCode == (int)EGenericError.Transfer)
                {
                    throw new ScriptActionException(this,
                        "A transfer error occured during firmware update. Firmware Update has been cancelled.", vce);
                }
                throw new ScriptActionException(this,
                    "An unknown error occured during firmware update. Please restart the update (do not unplug the device).", vce);
            }
            finally
            {
                // Runs on success and on failure, so the command log is kept even when the copy
                // threw.
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, copyData.TxtLog);
            }
        }
    }

    /// <summary>
    /// Error codes a device returns for a copy of flash data.
    /// </summary>
    public enum EGenericError : byte
    {
        Transfer = 0x04,
    }

    /// <summary>
    /// Copies the EEPROM data of the firmware installed at a flash block into the board EEPROM.
    /// </summary>
    public class ActionCopyFlashToEeprom : ScriptAction
    {
        /// <summary>
        /// Bytes copied from flash to EEPROM; also the exclusive end address on the EEPROM side,
        /// which starts at 0.
        /// </summary>
        protected const int EepromSize = 2048;

        public Actor Actor { get; protected set; }
        public FirmwareFile File { get; protected set; }
        /// <summary>
        /// Flash address of the firmware block. The enum constructors cast a block name to int, so
        /// the enum value itself serves as this address.
        /// </summary>
        public int SourceBlock { get; protected set; }

        public override string Name { get { return "CopyFlashToEeprom"; } }
        public override string Description { get { return "Copy the EEPROM data from the flash memory to the EEPROM"; } }

        public ActionCopyFlashToEeprom(Actor actor, FirmwareFile file, int sourceBlock, System.ComponentModel.BackgroundWorker worker)
            : base(worker)
        {
            Actor = actor;
            File = file;
            SourceBlock = sourceBlock;
        }

        public ActionCopyFlashToEeprom(Actor actor, FirmwareFile file, EVoyager2xBlockName sourceBlock, System.ComponentModel.BackgroundWorker worker)
            : this(actor, file, (int)sourceBlock, worker)
        {
        }

        public ActionCopyFlashToEeprom(Actor actor, FirmwareFile file, EVoyager4xBlockName sourceBlock, System.ComponentModel.BackgroundWorker worker)
            : this(actor, file, (int)sourceBlock, worker)
        {
        }

        protected override void DoWork()
        {
            // Nothing is sent when the device has not been found.
            if (Actor.Product == null)
                throw new ScriptActionException(this, "Unable to copy the EEPROM: The device hasn't been found");

            // The EEPROM image sits at the same offset in the firmware as in the file (see FirmwareFile).
            int eepromOffset;
            // Major versions 1 and 2 use the 2x offsets and every other major version uses the 4x
            // offsets; IsGolden picks the golden variant of either.
            if (File.FirmwareVersion.Major == 1 || File.FirmwareVersion.Major == 2)
                eepromOffset = File.IsGolden ? (int)EVoyager2xFirmwareGOL.EepromOffset : (int)EVoyager2xFirmware.EepromOffset;
            else
                eepromOffset = File.IsGolden ? (int)EVoyager4xFirmwareGOL.EepromOffset : (int)EVoyager4xFirmware.EepromOffset;
            // Source is block start plus offset: a block at 0x100000 with an offset of 0x400 reads
            // 0x100400 up to 0x100C00, which is 2048 bytes.
            int source = SourceBlock + eepromOffset;

            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Copying EEPROM data from flash address 0x{0:X6}. Do not unplug your device.", source);
            CopyDataWithChecksumCheck copyData = new CopyDataWithChecksumCheck(Actor.Product, CopyDataWithChecksumCheck.ECopyOptions.LocalToEeprom,
                source, source + EepromSize, 0, EepromSize, File.EepromChecksum);
            // Waits up to 60 s. Unlike the flash-to-flash copy, no estimated progress runs here,
            // only a final 100% report.
            copyData.WaitOverride = 60 * 1000;
            copyData.Compile();
            copyData.Execute();
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, copyData.TxtLog);
            Worker.ReportProgress(100);
            Success = true;
        }
    }
}
