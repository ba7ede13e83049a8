/*
 * Checks that firmware data written to flash matches an expected checksum. It first reads chip
 * information over SPI for the product and destination and logs it. For the external destination
 * it stops if the manufacturer or product id comes back zero. It then sends a VerifyChecksum
 * command over the address range and sets Success by comparing the checksum the firmware returns
 * with the expected byte. Each command is compiled before it is executed, and its TxtLog is logged
 * after execution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObvaVo.Actions
{
    /// <summary>
    /// Used in firmware update
    /// </summary>
    public class ActionVerifyData : ScriptAction
    {
        public override string Name
        {
            get { return "Verify Checksum"; }
        }

        public override string Description
        {
            get { return "Verify Checksum"; }
        }

        protected LandeNex Product { get; set; }
        protected EDestination Destination { get; set; }
        protected int AddFrom { get; set; }
        protected int AddTo { get; set; }
        protected byte DataCheckSum { get; set; }

        /// <summary>
        /// Only stores the parameters; nothing is sent to the device until DoWork runs.
        /// </summary>
        public ActionVerifyData(
            LandeNex product,
            EDestination destination,
            int addFrom,
            int addTo,
            byte dataChecksum,
            BackgroundWorker worker)
            : base(worker)
        {
            Product = product;
            Destination = destination;
            AddFrom = addFrom;
            AddTo = addTo;
            DataCheckSum = dataChecksum;
        }

        protected override void DoWork()
        {
            Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, "Verify data send to Flash");

            var spiChip = new ObvaVo.SPI.SPIReadChipInfo(Product, Destination);
            spiChip.Compile();
            spiChip.Execute();
            Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, spiChip.TxtLog);

            // The zero-id check applies only to the external destination, so a zero id on the
            // local destination does not stop verification.
            if (Destination == EDestination.External)
            {
                if ((spiChip.ManufacturerId == 0) || (spiChip.ProductId == 0))
                    throw new OperationCanceledException("External (ribbon cable) communication lost.");
            }

            // Both addresses go through ConversionHelper.Int24ToByteArray and are wrapped in byte
            // lists before they are handed to the command.
            var verifyCommand = new VerifyChecksum(
                Product,
                Destination,
                new List<byte>(ConversionHelper.Int24ToByteArray(AddFrom)),
                new List<byte>(ConversionHelper.Int24ToByteArray(AddTo)),
                DataCheckSum);
            verifyCommand.Compile();
            verifyCommand.Execute();
            Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, verifyCommand.TxtLog);
            Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Ok, "File Checksum: {0}. Firmware returned checksum: {1}", DataCheckSum.ToString("X2"), verifyCommand.ReturnedChecksum.ToString("X2"));
            // This is a single byte comparison: expected 0x3A and returned 0x3A gives true. A
            // mismatch leaves Success false without throwing.
            Success = (DataCheckSum == verifyCommand.ReturnedChecksum);
        }
    }
}
