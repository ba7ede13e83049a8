/*
 * Installs a firmware image file into a product's SPI flash by chaining smaller script actions:
 * prepare sectors, write the file, verify checksums, copy flash to flash, and optionally copy to
 * EEPROM and reset. The constructor turns an AllFiber destination into its Ruby or Titan form and
 * fills any address given as -1 from the firmware type, which can already query the device. DoWork
 * then either writes straight to external flash on a programmer board, or writes into a temp
 * section at SourceAddress and copies it from there to DestinationAddress. For switch main
 * firmware, DoWork saves serial number, model and MAC address before writing, and Reset writes
 * them back after the FPGA reset. DataCheckSum and the backup properties are state shared between
 * these steps, so SaveSwitchSettings must run before LoadSwitchSettings.
 */
using ObvaVo.SydaLix;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.SPI;
using ObvaVo.Switch;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ObvaVo.Actions
{
    /// <summary>
    /// Script action whose DoWork runs one firmware install; Success is set true only on paths that
    /// finish, so every early return after a warning leaves it unchanged.
    /// </summary>
    public class ActionInstallFirmware : ScriptAction
    {
        #region Properties

        public LandeNex Product { get; set; }
        public EDestination Destination { get; set; }
        public FirmwareFile FirmwareInfo { get; set; }
        public bool DoCheckSum { get; set; }

        /// <summary>
        /// When true, IsCopyRequired and CopyDirectToDestination check what is already in flash and
        /// skip the write if checksum (and, for the temp path, version) match.
        /// </summary>
        public bool OnlyCopyIfRequired { get; set; }

        /// <summary>
        /// When true, Reset runs after the copy, which is also where saved switch settings get
        /// restored.
        /// </summary>
        public bool ResetAfter { get; set; }
        /// <summary>
        /// Only acted on when Destination is Local; the EEPROM copy then reads from
        /// DestinationAddress.
        /// </summary>
        public bool CopyEeprom { get; set; }
        /// <summary>
        /// False selects the direct path, which DoWork accepts only for a programmer board writing
        /// to External.
        /// </summary>
        public bool CopyToTempFirst { get; set; }
        /// <summary>
        /// Flash address of the temp section the file is first written to; -1 asks
        /// DetectSourceDestinationAddresses to pick it from the firmware type.
        /// </summary>
        protected int SourceAddress { get; set; }
        /// <summary>
        /// Final flash address the firmware is copied to; -1 asks DetectSourceDestinationAddresses
        /// to pick it.
        /// </summary>
        protected int DestinationAddress { get; set; }

        #endregion

        
        public override string Name
        {
            get { return "Install Firmware"; }
        }

        public override string Description
        {
            get { return "Install firmware"; }
        }

        /// <summary>
        /// Checksum reported by ActionCopyFileToFlash after writing the buffer; the verify steps
        /// that follow a file write compare against it.
        /// </summary>
        protected byte DataCheckSum { get; set; }
        
        /// <summary>
        /// Number of whole 256-byte pages in the file, rounded down; a 1000-byte file gives 3.
        /// </summary>
        private int _length;

        #region Constructors

        /// <summary>
        /// Builds the firmware description from a firmware type and hands everything to the
        /// protected constructor.
        /// </summary>
        public ActionInstallFirmware(LandeNex product, EFirmwareType type, EDestination destination, int sourceAddress, int destinationAddress, bool doCheckSum, bool copyEeprom, bool onlyCopyIfRequired,bool resetAfter, bool copyToTempFirst, BackgroundWorker worker)
            : this(product, destination, new FirmwareFile(type), sourceAddress, destinationAddress, doCheckSum, copyEeprom, onlyCopyIfRequired,resetAfter , copyToTempFirst, worker)
        {
        }

        /// <summary>
        /// Builds the firmware description from a file path and hands everything to the protected
        /// constructor.
        /// </summary>
        public ActionInstallFirmware(LandeNex product, string fileName, EDestination destination, int sourceAddress, int destinationAddress, bool doCheckSum, bool copyEeprom, bool onlyCopyIfRequired, bool resetAfter, bool copyToTempFirst, BackgroundWorker worker) 
            : this(product, destination, new FirmwareFile(fileName), sourceAddress, destinationAddress, doCheckSum, copyEeprom, onlyCopyIfRequired, resetAfter, copyToTempFirst, worker)
        {
        }

        /// <summary>
        /// Order matters here: Product, FirmwareInfo and the resolved Destination must be set
        /// before DetectSourceDestinationAddresses, which reads all three and logs through the
        /// worker given to the base constructor.
        /// </summary>
        protected ActionInstallFirmware(LandeNex product, EDestination destination, FirmwareFile firmwareInfo, int sourceAddress, int destinationAddress, bool doCheckSum, bool copyEeprom, bool onlyCopyIfRequired, bool resetAfter, bool copyToTempFirst, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
            this.FirmwareInfo = firmwareInfo;
            this.Destination = destination;
            // AllFiber becomes AllFiberRuby or AllFiberTitan from the firmware family; if the file
            // is neither family it stays AllFiber, and DoWork later throws for it.
            if (Destination == EDestination.AllFiber)
                if (FirmwareInfo.IsRubyFamily)
                    Destination = EDestination.AllFiberRuby;
                else if (FirmwareInfo.IsTitanFamily)
                    Destination = EDestination.AllFiberTitan;
            this.SourceAddress = sourceAddress;
            this.DestinationAddress = destinationAddress;

            // May send a chip-info read to the device, so building this action with an auto source
            // address already needs a connected product.
            DetectSourceDestinationAddresses();

            DoCheckSum = doCheckSum;
            this.CopyEeprom = copyEeprom;
            this.OnlyCopyIfRequired = onlyCopyIfRequired;
            ResetAfter = resetAfter;
            this.CopyToTempFirst = copyToTempFirst;
        }

        #endregion

        /// <summary>
        /// Serial number read by SaveSwitchSettings and written back by LoadSwitchSettings.
        /// </summary>
        private string BackupSerialNumber { get; set; }

        /// <summary>
        /// Model read by SaveSwitchSettings and written back by LoadSwitchSettings.
        /// </summary>
        private EDeviceType DeviceType { get; set; }

        /// <summary>
        /// MAC address read by SaveSwitchSettings and written back by LoadSwitchSettings.
        /// </summary>
        private MacAddress MacAddr { get; set; }

        private IpAddress IpAddr { get; set; }

        private IpAddress IpGateway { get; set; }

        private IpAddress IpNetMask { get; set; }

        private bool DHCP_Enabled { get; set; }

        private short PortHttp { get; set; }

        private short PortTelNet { get; set; }

        /// <summary>
        /// Checks run first and may return early; then either the direct path or the temp path
        /// runs, followed by the optional EEPROM copy and reset.
        /// </summary>
        protected override void DoWork()
        {
            // A missing file throws rather than returning, so the caller sees a
            // ScriptActionException.
            if (!File.Exists(FirmwareInfo.FileName))
                throw new ScriptActionException(this,"Firmware File Not found");

            // Reached only when the constructor could not match the firmware to the Ruby or Titan
            // family.
            if (Destination == EDestination.AllFiber)
                throw new ScriptActionException(this, "Error: unable to determine if fibers is for Ruby or Titan");

            //Check for compatibility issues



            if (Destination == EDestination.Local && Product.IsProgrammerBoard && DestinationAddress < 1507328)
            {
                // Local writes on a programmer board below 1507328 (0x170000) are refused; the
                // method returns with a warning and Success untouched.
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Warning, "You were about to destroy your Programmer board.");
                MessageBox.Show("WARNING: You were about to destroy your Programmer board.");
                return;
            }

            //External (other than Programmer) is not supported anymore.
            if ( Destination == EDestination.External && !Product.IsProgrammerBoard)
            {
                // External is refused for any product that is not a programmer board.
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Warning, "External copy are only possible on a programmer board.");
                MessageBox.Show("WARNING: External copy are only possible on a programmer board.");
                return;
            }




            //Avoid buggy copy to temp
            if (CopyToTempFirst == false)
            {
                //Programmer board only
                if (Destination == EDestination.External && Product.IsProgrammerBoard)
                    CopyDirectToDestination();
                else
                {
                    // Any combination other than programmer board to External on the direct path
                    // is refused without writing.
                    MessageBox.Show("WARNING: Bypassing Temp is only supported for programmer board installing to an external VGMATRIX.");
                    return;
                }
                // On the direct path the reset happens here, because the rest of DoWork is skipped
                // by the return below.
                if (ResetAfter)
                    Reset();
                Success = true;
                return;
            }



            // Results of the memory-size and product-match checks below; each is assigned only in
            // the branch that uses it.
            SPIReadChipInfo infoLocal;
            MessageBoxResult buttonPressed;
            SPIReadChipInfo infoExternal;
            Boolean productRxTx4 , firmwareRxTx4;

            //Check if memory size is correct. We only want the size of the "Temp" memory of the programmer board
            if (Product.IsProgrammerBoard)
            {
                // On a programmer board the local chip is queried whenever the target is Local or
                // External, since the temp section lives there; a flash smaller than 128Mb with
                // RxTx4, switch or wall-plate firmware asks the user to continue or cancel.
                if (Destination == EDestination.Local || Destination == EDestination.External)
                {
                    infoLocal = new SPIReadChipInfo(Product, EDestination.Local);
                    infoLocal.Compile();
                    infoLocal.Execute();
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, infoLocal.TxtLog);

                    //Display warning
                    if (!infoLocal.Is128MbMemory)
                        if (FirmwareInfo.IsRxTx4 || FirmwareInfo.IsSwitchMain || FirmwareInfo.IsSwitchIoCard || FirmwareInfo.IsWallPlate)
                        {
                            buttonPressed = MessageBox.Show("Warning: Programmer board has a smaller FLASH memory. (Only 1 'temp' firmware can fit)." + Environment.NewLine + "Press Ok to continue or CANCEL to abord.", "MagUI", MessageBoxButton.OKCancel);

                            if (buttonPressed == MessageBoxResult.Cancel)
                            {
                                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Error, "Installation aborted. (Wrong memory size)");

                                
                                return;
                            }
                        }
                }


                // For External the chip on the ribbon cable is queried too; here a too-small flash
                // aborts with no prompt.
                if (Destination == EDestination.External)
                {
                    infoExternal = new SPIReadChipInfo(Product, EDestination.External);
                    infoExternal.Compile();
                    infoExternal.Execute();
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, infoExternal.TxtLog);

                    if (!infoExternal.Is128MbMemory && (FirmwareInfo.IsRxTx4 || FirmwareInfo.IsSwitchMain || FirmwareInfo.IsSwitchIoCard || FirmwareInfo.IsWallPlate))
                    {
                        Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Error, "Programmer board's ribbon cable is plugged to a too small flash for this firmware. Installation aborted.");
                        MessageBox.Show("Error: Programmer board's ribbon cable is plugged to a too small flash for this firmware." + Environment.NewLine + "Installation aborted.", "MagUI");
                        
                        return;

                    }
                }
            }
            else
            {
                // For a non-programmer product writing Local, product and firmware must both be in
                // the group RxTx4, switch main, switch IO card or wall plate, or both outside it;
                // a mismatch aborts.
                if (Destination == EDestination.Local)
                {
                    productRxTx4 = Product.IsRxTx4 || Product.IsSwitchMain || Product.IsSwitchIoCard || Product.IsWallPlate;
                    firmwareRxTx4 = FirmwareInfo.IsRxTx4 || FirmwareInfo.IsSwitchMain || FirmwareInfo.IsSwitchIoCard || FirmwareInfo.IsWallPlate;
                    if (productRxTx4 != firmwareRxTx4)
                    {
                        Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Warning, "Invalid firmware for this product.");
                        MessageBox.Show("WARNING: Invalid firmware for this product.", "MagUI");
                        return;
                    }
                }
            }


            // Switch identity is read before any write so Reset can restore it after the new
            // firmware boots.
            if (FirmwareInfo.IsSwitchMain)
            {
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Saving switch settings...");
                SaveSwitchSettings();
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Switch settings saved.");

            }

            // True when OnlyCopyIfRequired is off, or when the temp section's checksum or version
            // does not match the file.
            bool copyChecksum = IsCopyRequired();

            // Fiber destinations always write the file, whatever IsCopyRequired returned.
            if (copyChecksum || Destination == EDestination.AllFiberRuby || Destination == EDestination.AllFiberTitan)
            {
                using (StreamReader stream = new StreamReader(FirmwareInfo.FileName))
                {
                    using (BufferedStream bs = new BufferedStream(stream.BaseStream, 256))
                    {
                        // Integer division drops a partial last page, so this count never includes
                        // one.
                        _length = (int)(bs.Length / 256);

                        //Read file size

                        var buffer = new byte[bs.Length];
                        // The whole file is loaded into one buffer sized to the stream length
                        // before any flash is touched.
                        bs.Read(buffer, 0, buffer.Count());

                        Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Updating firmware");

                        var now = DateTime.Now;



                        // Sectors are prepared at SourceAddress for the buffer length on the flash
                        // that will receive the file: the Ruby or Titan fiber flash, or local
                        // flash for every other destination.
                        if (Destination == EDestination.AllFiberRuby)
                        {
                            var prepareChipSector = new ActionPrepareChipSector(Product, EDestination.AllFiberRuby, buffer.Count(), SourceAddress, Worker);
                            prepareChipSector.Run();
                        }
                        else if (Destination == EDestination.AllFiberTitan)
                        {
                            var prepareChipSector = new ActionPrepareChipSector(Product, EDestination.AllFiberTitan, buffer.Count(), SourceAddress, Worker);
                            prepareChipSector.Run();
                        }
                        else
                        {
                            var prepareChipSector = new ActionPrepareChipSector(Product, EDestination.Local, buffer.Count(), SourceAddress, Worker);
                            prepareChipSector.Run();
                        }



                        // Except for fiber, the file is written to local flash even when the final
                        // destination is elsewhere, since CopyTempToDestination moves it later.
                        EDestination copyDest = EDestination.Local;
                        if (Destination == EDestination.AllFiberRuby)
                            copyDest = EDestination.AllFiberRuby;
                        if (Destination == EDestination.AllFiberTitan)
                            copyDest = EDestination.AllFiberTitan;


                        var actionCopyFileToFlash = new ActionCopyFileToFlash(Product, copyDest, buffer, SourceAddress, Worker);

                        actionCopyFileToFlash.Run();

                        // WriteSize is the padded length actually written; it sets the end of the
                        // verify range, e.g. SourceAddress 0x880000 with 0x10000 written verifies
                        // up to 0x890000.
                        DataCheckSum = actionCopyFileToFlash.DataCheckSum;
                        long paddedSize = actionCopyFileToFlash.WriteSize;

                        // ExportSection stops at verifying the temp write; no flash-to-flash copy
                        // follows.
                        if (Destination == EDestination.ExportSection)
                        {
                            var verify = new ActionVerifyData(Product, Destination, SourceAddress, (SourceAddress + (int)paddedSize), DataCheckSum, Worker);
                            verify.Run();
                            if (!(verify.Success))
                                throw new ScriptActionException(this, "Invalid Checksum");

                        }
                        else if (Destination == EDestination.AllFiberRuby || Destination == EDestination.AllFiberTitan)
                        {
                            // Fiber copies reuse the checksum computed during this write rather
                            // than the file's stored checksum.
                            var cp = new ActionCopyFlashToFlash(Product, FirmwareInfo, Destination, SourceAddress, DestinationAddress, (int)paddedSize, DataCheckSum, Worker);
                            cp.Run();
                        }
                        else { CopyTempToDestination();


                        }
                    }
                }
            }
            else
            {
                // The temp section already holds a matching image, so only the temp-to-destination
                // copy runs.
                CopyTempToDestination();
            }

            // The EEPROM step follows the flash copy so it reads the newly installed image at
            // DestinationAddress.
            if (Destination == EDestination.Local && CopyEeprom)
            {
                var copyEE = new ActionCopyFlashToEeprom(new Actor(Product), FirmwareInfo, DestinationAddress, Worker);
                copyEE.Run();
            }


            // Reset comes after every copy and verify has returned without throwing.
            if(ResetAfter)
                Reset();
        
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Firmware Update Finished");
            // Reached only when no step threw and no check returned early.
            Success = true;
        }

        /// <summary>
        /// Resets the FPGA after install and, for switch main firmware, restores saved switch
        /// settings and resets once more; fiber destinations get no reset here.
        /// </summary>
        private void Reset()
        {
            ValvalinViewModel viewModel = Product.Mvm;


            //Reset Fpga (Important!)
            if (Destination != EDestination.AllFiberRuby && Destination != EDestination.AllFiberTitan)
            {
                // True only for a switch main whose current and new build numbers sit on opposite
                // sides of 7; e.g. build 7 to 8 gives true, 8 to 9 gives false.
                var trueIpSwitch = (Product.IsSwitchMain) && ((Product.FirmwareVersion.Build <= 7 && FirmwareInfo.FirmwareVersion.Build > 7) || (Product.FirmwareVersion.Build > 7 && FirmwareInfo.FirmwareVersion.Build <= 7));
                //Bug 89: Must always reset isSwitchMain
                var resetCommand = new ActionCommandResetFPGA(viewModel, new Actor( Product ), Destination, 0, Worker, trueIpSwitch);

                resetCommand.Run();
                // The reset command can hand back a different product object, so Product is
                // replaced and may be null, which the check below guards.
                Product = resetCommand.Actor.Product;

                

                //Restore settings
                if (Product != null && Product.IsSwitchFamily && FirmwareInfo.IsSwitchMain ) 
                {
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Restoring switch settings...");
                    LoadSwitchSettings();
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Switch settings restored.");


                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Resetting switch...");
                    // A second reset with the last flag forced true follows the restore, again
                    // taking the product the command returns.
                    resetCommand = new ActionCommandResetFPGA(viewModel, new Actor(Product), Destination, 0, Worker, true);
                    resetCommand.Run();
                    
                    Product = resetCommand.Actor.Product;
                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Switch reset.");
                }
            }
        }

        /// <summary>
        /// Writes the file straight to External flash at DestinationAddress with no temp section,
        /// then verifies it against the checksum from the write.
        /// </summary>
        private void CopyDirectToDestination()
        {
            bool copy = true;
            if (OnlyCopyIfRequired)
            { 
                    try
                    {
                        // Checks the destination range against the file's stored checksum over its
                        // padded size; a match means no write.
                        var verify = new ActionVerifyData(Product, EDestination.External, DestinationAddress, (DestinationAddress + (int)FirmwareInfo.PaddedSize), FirmwareInfo.FileChecksum, Worker);
                        verify.Run();
                        copy = !(verify.Success);//verify
                    }
                    catch (VoyagerCommandException e)
                    {
                        // Error code 5 marks the data as invalid, yet the exception is still
                        // rethrown below, so the method ends there either way.
                        if (e.ErrorCode == 5)//invalid
                            copy = true;//it is possible the area isn't erased. but it said so.

                        throw e;
                    }
            }
            
            // Skipping counts as success, so DoWork still goes on to reset and sets Success.
            if (!copy)
            {
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Firmware already present at this location (skipping)" );
                Success = true;
                return;
            }


            using (StreamReader stream = new StreamReader(this.FirmwareInfo.FileName))
            {

                using (BufferedStream bs = new BufferedStream(stream.BaseStream, 256))
                {
                    // Same page count and single-buffer read as the temp path, but the target here
                    // is the destination address itself.
                    _length = (int)(bs.Length / 256);

                    //Read file size

                    var buffer = new byte[bs.Length];
                    bs.Read(buffer, 0, buffer.Count());

                    Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Updating firmware directly to destination device.");

                    // Sectors are prepared at DestinationAddress on External flash, since no temp
                    // copy exists on this path.
                    var prepareChipSector = new ActionPrepareChipSector(Product, EDestination.External, buffer.Count(), DestinationAddress, Worker);
                    prepareChipSector.Run();
                    var actionCopyFileToFlash = new ActionCopyFileToFlash(Product, EDestination.External, buffer, DestinationAddress, Worker);
                    actionCopyFileToFlash.Run();
                    DataCheckSum = actionCopyFileToFlash.DataCheckSum;
                    long paddedSize = actionCopyFileToFlash.WriteSize;

                    try
                    {


                        // Verifies from DestinationAddress over the padded length just written,
                        // using DataCheckSum from the write.
                        var verify = new ActionVerifyData(Product, EDestination.External, DestinationAddress, (DestinationAddress + (int)paddedSize), DataCheckSum, Worker);
                        verify.Run();
                        if (!(verify.Success))//verify
                            throw new ScriptActionException(this, "Invalid checksum");

                    }
                    catch (VoyagerCommandException e)
                    {
                        // Error code 5 posts a warning to keep power connected before the
                        // exception propagates.
                        if (e.ErrorCode == 5)//invalid
                            Worker.ReportProgress(0, "Firmware copy (temp to user space) has failed. Please do not disconnect the power cable and start the firmware update again.");

                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Writes back serial number, model and MAC address saved by SaveSwitchSettings; the 1 s
        /// wait lets the switch settle after reset and the 300 ms gaps space the USB commands.
        /// </summary>
        private void LoadSwitchSettings()
        {
            Thread.Sleep(1000);

            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Restoring serial number ({0})... ", BackupSerialNumber);
            // Uses BackupSerialNumber, DeviceType and MacAddr as saved; if SaveSwitchSettings
            // never ran they hold their defaults.
            var serialCmd = new SwitchSerialNumberCommand(Product, ECommandMode.Write, BackupSerialNumber, false);
            serialCmd.Compile();
            serialCmd.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, serialCmd.TxtLog);
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Serial number restored.");
            
            Thread.Sleep(300);

            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Restoring model ({0})... ", DeviceType.ToString());
            var modelCmd = new SwitchModelCommand(Product, ECommandMode.Write, DeviceType);
            modelCmd.Compile();
            modelCmd.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, modelCmd.TxtLog);
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Model restored.");
            
            Thread.Sleep(300);

            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Restoring MAC address ({0})... ", MacAddr.ToString());
            var macCmd = new SwitchMacAddressCommand(Product, ECommandMode.Write, MacAddr);
            macCmd.Compile();
            macCmd.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, macCmd.TxtLog);
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "MAC address restored.");

            Thread.Sleep(300);

            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Settings restored successfully.");
        }

        /// <summary>
        /// Reads serial number, model and MAC address from the switch into the backup properties;
        /// each command is compiled before it is executed and its log recorded.
        /// </summary>
        private void SaveSwitchSettings()
        {
            var serialCmd = new SwitchSerialNumberCommand(Product, ECommandMode.Read, null, false);
            serialCmd.Compile();
            serialCmd.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, serialCmd.TxtLog);
            BackupSerialNumber = serialCmd.SerialNumber;

            // Read mode still takes a model argument; the value kept is the one read back in
            // modelCmd.Model.
            var modelCmd = new SwitchModelCommand(Product, ECommandMode.Read, EDeviceType.Voyager160Matrix160);
            modelCmd.Compile();
            modelCmd.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, modelCmd.TxtLog);
            DeviceType = modelCmd.Model;

            var macCmd = new SwitchMacAddressCommand(Product, ECommandMode.Read, null);
            macCmd.Compile();
            macCmd.Execute();
            Worker.ReportLog("USB", LogEntryStatus.Ok, macCmd.TxtLog);
            MacAddr = macCmd.MacAddress;
        }

        /// <summary>
        /// Copies the image from SourceAddress to DestinationAddress in the same Destination, then
        /// verifies the destination against the file's stored checksum over its padded size.
        /// </summary>
        private void CopyTempToDestination()
        {
            long paddedSize = FirmwareInfo.PaddedSize;
            byte checksum = FirmwareInfo.FileChecksum;

            bool copy = true;
            if (copy)
            {
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Copying firmware from Temp Section to Destination");

                try
                {
                    // Uses FirmwareInfo.PaddedSize and FileChecksum rather than values from a
                    // write, so it also works when DoWork skipped writing the temp section.
                    var cp = new ActionCopyFlashToFlash(Product, FirmwareInfo, Destination, SourceAddress, DestinationAddress, (int)paddedSize, checksum, Worker);
                    cp.Run();
                    // Verify range runs from DestinationAddress for paddedSize bytes, e.g.
                    // 0x440000 with 0x100000 ends at 0x540000.
                    var verify = new ActionVerifyData(Product, Destination, DestinationAddress, (DestinationAddress + (int)paddedSize), checksum, Worker);
                    verify.Run();
                    if (!(verify.Success))//verify
                        throw new ScriptActionException(this, "Invalid checksum");

                }
                catch (VoyagerCommandException e)
                {
                    // Error code 5 posts a warning to keep power connected; every
                    // VoyagerCommandException is rethrown.
                    if (e.ErrorCode == 5)//invalid
                        Worker.ReportProgress(0,"Firmware copy (temp to user space) has failed. Please do not disconnect the power cable and start the firmware update again.");

                    throw e;
                }
            }
            else
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Firmware is already in the Destination. No firmware copy needed.");
        }

        /// <summary>
        /// Decides whether the temp section must be rewritten: first by checksum, then, because a
        /// checksum can match after an interrupted install, by the version stamp stored after the
        /// file.
        /// </summary>
        private bool IsCopyRequired()
        {
            // With OnlyCopyIfRequired off, the file is always written.
            if (OnlyCopyIfRequired == false)  return true;

            // Start and end of the temp section are passed as byte lists from Int24ToByteArray,
            // covering SourceAddress up to SourceAddress plus the padded size.
            var verifyCheckSum = new VerifyChecksum(Product, EDestination.Local,
              new List<byte>(ConversionHelper.Int24ToByteArray(SourceAddress)),
              new List<byte>(ConversionHelper.Int24ToByteArray(SourceAddress + (int)FirmwareInfo.PaddedSize)),
              FirmwareInfo.FileChecksum);

            verifyCheckSum.Compile();
            try
            {
                verifyCheckSum.Execute();
            }
            catch (VoyagerCommandException e)
            {
                // Error code 5 from the device is read as a checksum mismatch and forces a copy;
                // any other device error becomes a ScriptActionException.
                if (e.ErrorCode == 5)
                    return true;//invalid
                else
                    throw new ScriptActionException( this, "Usb communication problem.", e);
            }
            catch (Exception e)
            {
                throw new ScriptActionException(this, e.Message, e);
            }
            finally
            {
                // Runs even when the checksum command threw, so the USB log and both checksums are
                // always recorded.
                Worker.ReportLog("USB", LogEntryStatus.Ok, verifyCheckSum.TxtLog);
                Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "File Checksum: 0x{0}. Firmware returned checksum: 0x{1}", FirmwareInfo.FileChecksum.ToString("X2"), verifyCheckSum.ReturnedChecksum.ToString("X2"));
                
            }
                // A checksum that differs settles it without reading the version page.
                if (verifyCheckSum.ReturnedChecksum != FirmwareInfo.FileChecksum)
                {
                    Worker.ReportLog("USB", LogEntryStatus.Ok, "Checksum is different, copy required");
                    return true;
                }


                //If the app is interrupted during a firmware update, checksum will likely match, but it is not fully installed. So we need to verify version
                //If the firmware version match, don't perform the copy
                int pageAfterFile = (int)((SourceAddress + FirmwareInfo.Size) / 256);

                SPIReadPage pageInfo = new SPIReadPage(Product, pageAfterFile, EDestination.Local, null, Worker);

                pageInfo.Run();


                // First three bytes of that page hold major, minor and build of the firmware in
                // flash.
                List<byte> versionBytes = pageInfo.Data.GetRange(0, 3);

                var copyRequired = false;

                switch (FirmwareInfo.FirmwareType)
                {
                    // Programmer firmware: bytes 3 to 5 hold a user version compared with
                    // EepromVersion, and the firmware version has revision 0.
                    case EFirmwareType.VGRX_PROG:
                        {
                            List<byte> userVersionBytes = pageInfo.Data.GetRange(3, 3);
                            Version deviceVersion = new Version(versionBytes[0], versionBytes[1], versionBytes[2], 0);
                            Version deviceUserVersion = new Version(userVersionBytes[0], userVersionBytes[1], userVersionBytes[2]);
                            copyRequired = !(FirmwareInfo.FirmwareVersion == deviceVersion && FirmwareInfo.EepromVersion == deviceUserVersion);
                        } break;
                    case EFirmwareType.VGRX:
                    case EFirmwareType.VGRX4X:
                    case EFirmwareType.VGTX:
                    case EFirmwareType.VGTX4X:
                    case EFirmwareType.VGTX_WP:
                    case EFirmwareType.VGRX4XGOL:
                    case EFirmwareType.VGRXGOL:
                    case EFirmwareType.VGTXGOL:
                    case EFirmwareType.VGTX4XGOL:
                    case EFirmwareType.VGTX_WP_GOL:
                    case EFirmwareType.VGRX4X_ROUTER:
                    case EFirmwareType.VGRX4X_ROUTERGOL:
                        {
                            // RX and TX types: bytes 3 to 5 hold the user version, and bytes 6 to
                            // 9 decode to the revision.
                            List<byte> userVersionBytes = pageInfo.Data.GetRange(3, 3);
                            List<byte> userVersionBytes4 = pageInfo.Data.GetRange(6, 4);
                            int last = ConversionHelper.BytesToInt32(userVersionBytes4.ToArray());

                            // Math.Max keeps a negative decoded revision at 0, since Version
                            // rejects negative components.
                            Version deviceVersion = new Version(versionBytes[0], versionBytes[1], versionBytes[2], Math.Max(0, last));
                            Version deviceUserVersion = new Version(userVersionBytes[0], userVersionBytes[1], userVersionBytes[2]);
                            copyRequired = !(FirmwareInfo.FirmwareVersion == deviceVersion && FirmwareInfo.EepromVersion == deviceUserVersion);
                        } break;
                    case EFirmwareType.VGMATRIX:
                    case EFirmwareType.VGMATRIXGOL:
                    case EFirmwareType.VGMATRIXIO:
                    case EFirmwareType.VGMATRIXIOGOL:
                        {
                            // Matrix types have no user version; bytes 3 to 6 decode to the
                            // revision instead.
                            List<byte> versionBytes4 = pageInfo.Data.GetRange(3, 4);
                            int last = ConversionHelper.BytesToInt32(versionBytes4.ToArray());

                            Version deviceVersion = new Version(versionBytes[0], versionBytes[1], versionBytes[2], Math.Max(0, last));
                            copyRequired = !(FirmwareInfo.FirmwareVersion == deviceVersion);
                        } break;
                }

            // Firmware types not named in the switch leave copyRequired false, so a matching
            // checksum alone skips the copy.
            return copyRequired;
        }

        /// <summary>
        /// Fills SourceAddress and DestinationAddress only when they are -1, choosing from firmware
        /// type, product kind and, for the source, whether a programmer board is writing External.
        /// </summary>
        private void DetectSourceDestinationAddresses()
        {
            if (SourceAddress == -1)//Auto
            {
                // True for a programmer board targeting External; this picks the source address
                // that temp sections use in that setup.
                bool IsProgExt = Product.IsProgrammerBoard && Destination == EDestination.External;

                // The chip-info read only changes the result for the matrix IO types, which use it
                // to tell a 128Mb flash from a smaller one.
                SPIReadChipInfo info = new SPIReadChipInfo(Product, EDestination.Local);
                info.Compile();
                info.Execute();
                Worker.ReportLog("USB", LogEntryStatus.Ok, info.TxtLog);

                switch (FirmwareInfo.FirmwareType)
                {

                    case EFirmwareType.VGRX:
                    case EFirmwareType.VGTX:
                        {
                            // A VGRX or VGTX file on a product that is neither RxTx2 nor RxTx4,
                            // outside the programmer External case, leaves SourceAddress at -1.
                            if (Product.IsRxTx2 || IsProgExt)

                                SourceAddress = (IsProgExt) ? 0x2e0000 : 0x2e0000; 
                            else if (Product.IsRxTx4)
                                SourceAddress = 0x880000;
                        };break;
                    case EFirmwareType.VGRXGOL:
                    case EFirmwareType.VGTXGOL:
                        {
                            SourceAddress = (IsProgExt) ? 0x450000 : 0x2e0000; 
                        };break;
                    case EFirmwareType.VGRX4X:
                    case EFirmwareType.VGTX4X:
                    case EFirmwareType.VGTX_WP:
                    case EFirmwareType.VGRX4X_ROUTER:
                        {
                            // RxTx4, wall plate or programmer External targets use the
                            // larger-flash addresses; other products fall back to 0x2e0000.
                            if (Product.IsRxTx4 || IsProgExt || Product.IsWallPlate)
                                SourceAddress = (IsProgExt) ? 0x440000 : 0x880000;
                            else
                                SourceAddress = 0x2e0000; 
                        };break;
                    case EFirmwareType.VGRX4XGOL:
                    case EFirmwareType.VGTX4XGOL:
                    case EFirmwareType.VGTX_WP_GOL:
                    case EFirmwareType.VGRX4X_ROUTERGOL:
                        {
                            SourceAddress = (IsProgExt) ? 0x880000 : 0x880000; 
                        };break;

                    case EFirmwareType.VGMATRIX:
                        {
                            SourceAddress = (IsProgExt) ? 0x440000 : 0x880000;
                        };break;

                    case EFirmwareType.VGMATRIXGOL:
                        {
                            SourceAddress = (IsProgExt) ? 0x880000 : 0x880000;
                        }; break;
                    case EFirmwareType.VGMATRIXIO:
                        {
                            // For VGMATRIXIO on a programmer board writing External, a 128Mb flash
                            // gives 0x500000 and a smaller one 0x170000; every other case gives
                            // 0xa00000.
                            if (info.Is128MbMemory)
                                SourceAddress = (IsProgExt) ? 0x500000 : 0xa00000;
                            else
                                SourceAddress = (IsProgExt) ? 0x170000 : 0xa00000;
                        }; break;
                    case EFirmwareType.VGMATRIXIOGOL:
                        {
                            if (info.Is128MbMemory)
                                SourceAddress = (IsProgExt) ? 0xa00000 : 0xa00000;
                            else
                                SourceAddress = (IsProgExt) ? 0x170000 : 0xa00000;
                        }; break;
                }
            }

            // Each GOL type here gets destination 0; a type not listed, like the two at the end,
            // keeps -1.
            if (DestinationAddress == -1)//Auto
            {
                switch (FirmwareInfo.FirmwareType)
                {
                    case EFirmwareType.VGMATRIXGOL:
                        {
                            DestinationAddress = 0;
                            break;
                        }

                    case EFirmwareType.VGRX:
                    case EFirmwareType.VGTX: { DestinationAddress = 0x170000; break; }
                    case EFirmwareType.VGRXGOL: { DestinationAddress = 0; break; }
                    case EFirmwareType.VGTXGOL: { DestinationAddress = 0; break; }
                    case EFirmwareType.VGRX4X: { DestinationAddress = 0x440000; break; }
                    case EFirmwareType.VGRX4XGOL: { DestinationAddress = 0; break; }
                    case EFirmwareType.VGTX4X: { DestinationAddress = 0x440000; break; }
                    case EFirmwareType.VGTX_WP: { DestinationAddress = 0x440000; break; }
                    case EFirmwareType.VGTX4XGOL: { DestinationAddress = 0; break; }
                    case EFirmwareType.VGTX_WP_GOL: { DestinationAddress = 0; break; }

                    case EFirmwareType.VGRX4X_ROUTER: { DestinationAddress = 0x440000; break; }
                    case EFirmwareType.VGRX4X_ROUTERGOL: { DestinationAddress = 0; break; }

                    case EFirmwareType.VGMATRIX: { DestinationAddress = 0x440000; break; }
                    case EFirmwareType.VGMATRIXIO: { DestinationAddress = 0x500000; break; }
                    case EFirmwareType.VGMATRIXIOGOL: { DestinationAddress = 0; break; }

                    // These types leave DestinationAddress at -1 when auto was asked for.
                    case EFirmwareType.VGRX_PROG:
                    case EFirmwareType.VGMATRIX_MICRO:
                        {
                            //Won't change
                        }; break;
                }
            }
        }
    }
}
