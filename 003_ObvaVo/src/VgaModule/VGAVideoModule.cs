/*
 * Drives a firmware update of a product's VGA module through the product's command channel. SetVMF
 * must run first, because it fills in the driver path, the flash image path and the expected
 * version from a firmware file. UpdateFirmware checks register and chip values, enters debug mode
 * and resets. It uploads a driver with UploadFlashDriver, starts it, verifies and erases the
 * flash, and uploads the flash image the same way. It then resets again and polls until the
 * reported version matches. Every device exchange goes through SendCommand, and SetUsbWait
 * switches command timing between fast and slow around the bulk transfers.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace ObvaVo.VgaModule
{
    public class VgaVideoModule
    {
        private const int REPEAT_WRITE_FLASH = 3;
        /// <summary>
        /// Upper size of each middle packet in SendAt. A 4096-byte block becomes 73 packets of 56
        /// bytes plus one of 8.
        /// </summary>
        private const int MAX_CHUNK_SIZE = 56;
        private const ushort RUN_CODE = 0x500;

        private LoggerUtil LogUtil;
        private LandeNex Product { get; set; }

        public string DriverPath = "";
        public string FlashFilePath = "";
        public string SelectedVmfFileVersion = "";
        public string SelectedVMFFile = "";

        /// <summary>
        /// Delays in milliseconds for Thread.Sleep. WaitPoolingBegin and WaitPoolingEnd pause
        /// between busy polls in SendCommand. WaitPrimerBegin follows the primer, and WaitMiddle
        /// separates SendAt packets. BlockSize (4096) caps each block UploadFlashDriver hands to
        /// SendAt.
        /// </summary>
        public int UsbWait = 100;
        public int WaitInterBlock = 0;
        public int BlockSize = 0x1000;
        public int WaitPrimerBegin = 1;
        public int WaitPoolingBegin = 40;
        public int WaitMiddle = 4;
        public int WaitPoolingEnd = 40;

        

        public VgaVideoModule(LoggerUtil logUtil, LandeNex product)
        {
            this.LogUtil = logUtil;
            this.Product = product;
        }

        /// <summary>
        /// Reads the firmware file once and stores the extracted paths and the version text.
        /// UpdateFirmware checks these and finally compares the version with what the module
        /// reports.
        /// </summary>
        public void SetVMF(string vmfFile)
        {
            this.SelectedVMFFile = vmfFile;

            FirmwareFile vmf = new FirmwareFile(this.SelectedVMFFile);
            this.DriverPath = vmf.ExtractedVgaDriverPath;
            this.FlashFilePath = vmf.ExtractedVgaFirmwarePath;
            this.SelectedVmfFileVersion = vmf.FirmwareVersion.ToString();
        }

        public void SetUsbWait(int val, out string log)
        {
            // Values below 10 set the global fast flag, so UpdateFirmware's waitSlow of 1 turns it
            // on and waitFast of 100 turns it off. The value is cast to a byte for the device
            // command, so only 0 to 255 pass through unchanged.
            GProbeCommand.UseFastValues = (val < 10);

            VgaVideoModuleSetFirmwareWait waitCmd = new VgaVideoModuleSetFirmwareWait(Product, (byte)val);
            waitCmd.Compile();
            waitCmd.Execute();

            log = waitCmd.TxtLog;
        }

        /// <summary>
        /// Returns the same cmd object with Success set to true. Failures show up only as
        /// exceptions, from the argument checks or from Execute. A caller's later Success test
        /// therefore sees true after any normal return.
        /// </summary>
        public GProbeCommand SendCommand(GProbeCommand cmd, BackgroundWorker worker)
        {
            if (worker == null)
                throw new CommandException("Thread worker required for this operation");

            if (cmd == null)
                throw new CommandException("Unable to create command (probably argument(s) parsing error)");

            VgaVideoModuleSendCommand vgaSlaveCmd = new VgaVideoModuleSendCommand(Product, cmd);
            vgaSlaveCmd.Compile();

            // Resends while the module reports busy, waiting WaitPoolingBegin between tries. There
            // is no attempt count, so the loop ends only when IsBusy clears or Execute throws. The
            // finally block logs each exchange even when Execute throws, and the exception then
            // propagates.
            while (true)
            {
                try
                {
                    vgaSlaveCmd.Execute();
                }
                finally
                {
                    if (LogUtil.ShowAdvancedLogging)
                        worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, vgaSlaveCmd.TxtLog);
                }
                if (!vgaSlaveCmd.IsBusy)
                    break;

                Thread.Sleep(WaitPoolingBegin);
                if (LogUtil.ShowAdvancedLogging)
                    worker.ReportLogProgress(0, "VGA", LogEntryStatus.Warning, string.Format("Begin Busy: {0}", cmd.ToString()));
            }

            if (cmd.InterWait > 0)
            {
                Thread.Sleep(cmd.InterWait);
            }

            // Only commands that expect an answer fetch one, using the message ID from the send.
            // The answer is polled the same way, with WaitPoolingEnd between tries.
            if (cmd.Handling == EGProbeHandling.SendReceive || cmd.Handling == EGProbeHandling.SendRawWithReceive)
            {
                VgaVideoModuleResponseCommand resCmd = new VgaVideoModuleResponseCommand(Product, vgaSlaveCmd.MessageId, cmd);
                resCmd.Compile();
                int count = 0;
                while (true)
                {
                    count++;
                    try
                    {
                        resCmd.Execute();
                    }
                    finally
                    {
                        if (LogUtil.ShowAdvancedLogging)
                            worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, resCmd.TxtLog);
                    }
                    if (!resCmd.IsBusy)
                        break;

                    Thread.Sleep(WaitPoolingEnd);
                }
            }

            cmd.Success = true;
            return cmd;
        }
        
        /// <summary>
        /// Returns false only when the file is missing. A cancelled parse and a completed parse
        /// both return true, so callers check worker.CancellationPending themselves. Exceptions
        /// from SendCommand, and a declined retry prompt, propagate to the caller.
        /// </summary>
        public bool UploadFlashDriver(string file, BackgroundWorker worker)
        {
            if (!System.IO.File.Exists(file))
            {
                worker.ReportLogProgress(0, "VGA", LogEntryStatus.Warning, string.Format("File {0} doesn't exists.", file));
                return false;
            }

            string log = "";
            // Register 38 is set to 0 through the microcontroller, followed by a 500 ms pause
            // before the file is parsed.
            MicroControllerCommand.SetRegisterValue(Product, 38, 0, ref log, null);
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, log);
            Thread.Sleep(500);

            IntelHexReader reader = new IntelHexReader(file);

            DateTime start = DateTime.Now;
            int globalRetryCount = 0;

            // Parse gets three callbacks: the first writes data to flash, the second writes data
            // to RAM and the third forwards progress. Each first checks the worker for
            // cancellation. If cancellation is pending, it sets the reader's own
            // CancellationPending flag and skips its record.
            reader.Parse((addr, data) =>
            {
                if (worker.CancellationPending)
                {
                    reader.CancellationPending = true;
                    return;
                }

                if (LogUtil.ShowAdvancedLogging)
                    worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, string.Format("Address = {0}", addr.ToString("X8")));

                // Records longer than 44 bytes go through SendAt in blocks of at most BlockSize
                // bytes. Shorter ones are sent as a single primer plus FastFlashWriteData.
                // Example: a 10000-byte record at A becomes blocks of 4096, 4096 and 1808 bytes,
                // sent at A, A+4096 and A+8192.
                if (data.Count() > 44)
                {
                    if (LogUtil.ShowAdvancedLogging)
                        worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, string.Format("Data size chunk = {0}", data.Count()));

                    int offset = 0;
                    while (offset < data.Length)
                    {
                        int count = Math.Min(BlockSize, data.Length - offset);
                        byte[] cutData = new byte[count];
                        System.Buffer.BlockCopy(data, offset, cutData, 0, count);

                        bool loop = true;
                        int retryCount = 0;
                        // Retries the same block until it is sent. After four failures in a row
                        // the user is asked whether to go on. No rethrows the last exception from
                        // the callback. Yes waits WaitInterBlock plus 200 ms and starts a new
                        // count of four. globalRetryCount keeps every failure for the final log.
                        while (loop)
                        {
                            try
                            {
                                SendAt((uint)(addr + offset), cutData, worker);
                                loop = false;
                            }
                            catch (Exception ex)
                            {
                                globalRetryCount++;
                                retryCount++;
                                worker.ReportLogProgress(0, "VGA", LogEntryStatus.Warning, string.Format("Error: '{0}'", ex.Message));
                                if (retryCount > 3)
                                {
                                    MessageBoxResult result = MessageBox.Show("Data block hasn't been written correctly. Retry?", "MagUI", MessageBoxButton.YesNo);
                                    if (result == MessageBoxResult.No)
                                        throw ex;
                                    Thread.Sleep(WaitInterBlock + 200);

                                    retryCount = 0;
                                }
                            }
                        }
                        offset += count;
                        if (WaitInterBlock > 0)
                        {
                            if (LogUtil.ShowAdvancedLogging)
                                worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, string.Format("Inter Block Wait: {0}ms", WaitInterBlock));
                            Thread.Sleep(WaitInterBlock);
                        }
                    }
                }
                else
                {
                    if (LogUtil.ShowAdvancedLogging)
                        worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, string.Format("Sending {0} bytes at address 0x{1}...", data.Count(), addr.ToString("X8")));
                    SendCommand(VgaCommands.CreateFastFlashWritePrimer(), worker);
                    Thread.Sleep(WaitPrimerBegin);
                    SendCommand(VgaCommands.CreateFastFlashWriteData(addr, data), worker);
                }
            },
            (addr, data) =>
            {
                if (worker.CancellationPending)
                {
                    reader.CancellationPending = true;
                    return;
                }

                if (LogUtil.ShowAdvancedLogging)
                    worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, string.Format("Address = {0}", addr.ToString("X8")));

                // The address is cast to ushort, so only its low 16 bits reach the RAM write
                // command.
                SendCommand(VgaCommands.CreateRamWrite((ushort)addr, data), worker);
            },
            (percent, message) =>
            {
                if (worker.CancellationPending)
                {
                    reader.CancellationPending = true;
                    return;
                }

                worker.ReportLogProgress(percent, "VGA", LogEntryStatus.Ok, message);
            }
            );

            // Elapsed time and total retries are logged only when advanced logging is on.
            DateTime end = DateTime.Now;
            if (LogUtil.ShowAdvancedLogging)
            {
                worker.ReportLogProgress(100, "VGA", LogEntryStatus.Ok, string.Format("Time taken: {0} seconds", (end - start).TotalSeconds));
                worker.ReportLogProgress(100, "VGA", LogEntryStatus.Ok, string.Format("Retry Count: {0}", globalRetryCount));
            }

            return true;
        }

        /// <summary>
        /// Sends one block as a framed sequence. A primer comes first, then a begin command with
        /// the address and total length, then the data in packets of at most MAX_CHUNK_SIZE bytes.
        /// An end command carries a CRC16 computed over the whole block before it is split. Any
        /// SendCommand exception aborts the sequence, and UploadFlashDriver's retry then resends
        /// the whole block from the primer.
        /// </summary>
        private void SendAt(uint addr, byte[] data, BackgroundWorker worker)
        {
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportLogProgress(0, "VGA", LogEntryStatus.Ok, string.Format("Sending {0} bytes at address 0x{1}...", data.Count(), addr.ToString("X8")));
            int index = 0;
            ushort crc16 = QuabeRex.CRC16(data);

            SendCommand(VgaCommands.CreateFastFlashWritePrimer(), worker);
            Thread.Sleep(WaitPrimerBegin);
            SendCommand(VgaCommands.CreateFastFlashWriteDataBegin(addr, (uint)data.Length), worker);
            Thread.Sleep(WaitMiddle);
            while (index < data.Length)
            {
                int count = Math.Min(MAX_CHUNK_SIZE, data.Length - index);
                byte[] tmp = new byte[count];
                System.Buffer.BlockCopy(data, index, tmp, 0, count);
                index += count;

                SendCommand(VgaCommands.CreateFastFlashWriteDataMiddle(tmp), worker);
                Thread.Sleep(WaitMiddle);
            }
            SendCommand(VgaCommands.CreateFastFlashWriteDataEnd(crc16), worker);
        }

        /// <summary>
        /// Needs SetVMF to have run first. A missing file or an empty version logs an error and
        /// returns without contacting the device. After that, a failed check throws VgaException.
        /// Cancellation after either upload, or during validation, returns after reporting 100%.
        /// </summary>
        public void UpdateFirmware(BackgroundWorker worker)
        {
            if (!System.IO.File.Exists(DriverPath))
            {
                worker.ReportLog("VGA", LogEntryStatus.Error, "Driver file not found {0}", DriverPath);
                return;
            }

            if (!System.IO.File.Exists(FlashFilePath))
            {
                worker.ReportLog("VGA", LogEntryStatus.Error, "Flash firmware file not found {0}", FlashFilePath);
                return;
            }

            if (SelectedVmfFileVersion == null || SelectedVmfFileVersion.Count() == 0)
            {
                worker.ReportLog("VGA", LogEntryStatus.Error, "Unable to find version from firmware file.", FlashFilePath);
                return;
            }

            // waitSlow (1) is below 10 and turns fast mode on, while waitFast (100) turns it off.
            // Each bulk upload runs with fast mode on, and the command steps between uploads run
            // with it off.
            int waitSlow = 1; //Less than 10 will be fast
            int waitFast = 100; //More than 10 will be slow

            DateTime startTime = DateTime.Now;
            string log = "";
            worker.ReportProgress(1, "Beginning VGA Firmware Update...");
            worker.ReportLogProgress(2, "VGA", LogEntryStatus.Ok, "Fast Mode = FALSE");
            SetUsbWait(waitFast, out log);
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportProgress(0, log);

            worker.ReportLogProgress(3, "VGA", LogEntryStatus.Ok, "Validating Register C802...");
            ReadRegister readRegCmd = VgaCommands.CreateReadRegister(0xC802);
            SendCommand(readRegCmd, worker);
            // The register answer and, below, the chip answer are compared as exact text of the
            // returned bytes. Any other value stops the update before debug mode or reset.
            if (!readRegCmd.Success || readRegCmd.ReadDataStr != "7D 00")
            {
                throw new VgaException(readRegCmd, "VGA module not supported (Wrong Register value at C802: {0})", readRegCmd.ReadDataStr);
            }

            worker.ReportProgress(4, "Validating Chip ID...");
            ChipInformation chipIdCmd = VgaCommands.CreateGetChipInfo();
            SendCommand(chipIdCmd, worker);
            if (!readRegCmd.Success || !chipIdCmd.ReadDataStr.Contains("00 0D 00 01 01"))
            {
                throw new VgaException(chipIdCmd, "VGA module not supported (Wrong Chip Info value {0})", chipIdCmd.ReadDataStr);
            }

            worker.ReportProgress(5, "Entering Debug Mode...");
            EnterDebugMode debugCmd = VgaCommands.CreateEnterDebugMode();
            SendCommand(debugCmd, worker);
            if (!debugCmd.Success)
            {
                throw new VgaException(debugCmd, "Unable to enter debug mode");
            }
            worker.ReportProgress(6, "Resetting VGA module...");
            // Two resets are sent with different arguments: 0x00 here before the driver upload,
            // and 0x01 after the flash is written.
            Reset resetCmd = VgaCommands.CreateReset(0x00);
            SendCommand(resetCmd, worker);
            if (!resetCmd.Success)
            {
                throw new VgaException(resetCmd, "Unable to Reset the VGA module");
            }
            worker.ReportLogProgress(7, "VGA", LogEntryStatus.Ok, "Fast Mode = TRUE");
            SetUsbWait(waitSlow, out log);
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportProgress(0, log);

            worker.ReportProgress(8, "Uploading driver...");
            // The return value is ignored, and cancellation is detected through the worker just
            // after.
            UploadFlashDriver(this.DriverPath, worker);

            if (worker.CancellationPending)
            {
                worker.ReportProgress(100, "Cancelling...");
                return;
            }

            worker.ReportLogProgress(15, "VGA", LogEntryStatus.Ok, "Fast Mode = FALSE");
            
            SetUsbWait(waitFast, out log);
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportProgress(0, log);

            worker.ReportProgress(16, "Starting driver...");
                        
            //send 0x0500 to run the code
            RunCode runCodeCmd = VgaCommands.CreateRunCode(RUN_CODE);
            SendCommand(runCodeCmd, worker);
            if (!runCodeCmd.Success)
            {
                throw new VgaException(runCodeCmd, "Unable to run code in RAM");
            }

            //We wait a bit more to let the driver run (Driver = stub)
            Thread.Sleep(1000);

            worker.ReportProgress(18, "Validating Flash ID...");
            FlashId flashInfoCmd = VgaCommands.CreateFlashId();
            SendCommand(flashInfoCmd, worker);
            if (!flashInfoCmd.Success)
            {
                throw new VgaException(flashInfoCmd, "Unable to find Flash Chip ID");
            }
            // The flash ID must match the expected text exactly, otherwise the update stops before
            // the erase.
            if (flashInfoCmd.ReadDataStr != "BF 41")
            {
                throw new VgaException("Wrong Flash type {0})", flashInfoCmd.ReadDataStr);
            }

            worker.ReportProgress(19, "Preparing Flash...");
            FlashErase eraseCmd = VgaCommands.CreateFlashErase();
            SendCommand(eraseCmd, worker);
            if (!eraseCmd.Success)
            {
                throw new VgaException(eraseCmd, "Unable to prepare flash");
            }
            worker.ReportLogProgress(22, "VGA", LogEntryStatus.Ok, "Fast Mode = TRUE");
            SetUsbWait(waitSlow, out log);
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportProgress(0, log);

            worker.ReportProgress(23, "Updating Flash...");
            UploadFlashDriver(this.FlashFilePath, worker);
            if (worker.CancellationPending)
            {
                worker.ReportProgress(100, "Cancelling...");
                return;
            }
            worker.ReportLogProgress(85, "VGA", LogEntryStatus.Ok, "Fast Mode = FALSE");
            SetUsbWait(waitFast, out log);
            if (LogUtil.ShowAdvancedLogging)
                worker.ReportProgress(0, log);

            worker.ReportProgress(86, "Resetting module...");
            Reset resetCmd2 = VgaCommands.CreateReset(0x01);
            SendCommand(resetCmd2, worker);
            if (!resetCmd2.Success)
            {
                throw new VgaException(resetCmd2, "Unable to Reset the VGA module");
            }

            worker.ReportProgress(90, "Validating Firmware...");
            bool success = false;
            int loop = 0;
            GProbeGetFirmwareVersion gprobeCmd = VgaCommands.CreateGetFirmwareVersion();
            // Up to 15 attempts, each preceded by a 2-second wait, so validation sleeps for 30
            // seconds in total before giving up. Exceptions from SendCommand are logged and the
            // attempt is repeated. SendCommand sets Success only on a normal return, so
            // gprobeCmd.Success marks the first answered attempt.
            while (!success && loop < 15)
            {
                if (worker.CancellationPending)
                {
                    worker.ReportProgress(100, "Cancelling...");
                    return;
                }
                Thread.Sleep(2000);

                try
                {
                    SendCommand(gprobeCmd, worker);
                }
                catch (Exception ex)
                {
                    worker.ReportLogProgress(90, "VGA", LogEntryStatus.Warning, string.Format("Error: '{0}'", ex.Message));
                }
                if (gprobeCmd.Success)
                {
                    success = true;
                    break;
                }

                worker.ReportProgress(90, "Validating Firmware...");
                loop++;
            }
            if (!success)
            {
                throw new VgaException(gprobeCmd, "Unable to retrieve firmware's version");
            }
            
            // The version reported by the module must equal, as text, the version read from the
            // firmware file in SetVMF.
            if (gprobeCmd.FirmwareVersion.ToString() != this.SelectedVmfFileVersion)
            {
                throw new VgaException("Version read is invalid: {0}", gprobeCmd.ReadDataStr);
            }

            worker.ReportProgress(100, string.Format("Version found: {0}", gprobeCmd.FirmwareVersion.ToString()));

            worker.ReportProgress(100, "VGA Firmware successfully updated.");
            // Only the Minutes and Seconds parts are printed, so a run of 185 seconds reports "3
            // minutes 5 seconds".
            TimeSpan duration = (DateTime.Now - startTime);
            worker.ReportProgress(100, string.Format("Duration: {0} minutes {1} seconds", duration.Minutes, duration.Seconds));
        }
    }
}
