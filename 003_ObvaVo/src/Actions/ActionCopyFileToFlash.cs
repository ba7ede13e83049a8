/*
 * Copies a byte array into SPI flash in 256-byte pages, starting at BaseAddress, after first
 * reading the chip information. The last page is padded with 0xFF. A one-byte checksum of
 * everything written is kept, progress is reported, and cancellation is checked before each page
 * is written. One SPIWritePage command is reused for every page; only its address and data change
 * between pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ObvaVo.SPI;
namespace ObvaVo.Actions
{
    public class ActionCopyFileToFlash : ScriptAction
    {
        #region Properties

        public override string Name
        {
            get { return "Copy Data To Flash"; }
        }

        public override string Description
        {
            get { return "Copy the Firmware File to Flash"; }
        }


        /// <summary>
        /// Holds the two's complement of the byte sum of every written byte, padding included, so
        /// the sum of all bytes plus this value is 0 modulo 256.
        /// </summary>
        public byte DataCheckSum { get; protected set; }

        /// <summary>
        /// Grows by 256 for every page, padding included. For example, 600 bytes of data give 768.
        /// </summary>
        public long WriteSize { get;  protected set; }

        protected LandeNex Product { get; set; }

        protected EDestination Destination { get; set; }

        protected byte[] Data { get; set; }

        protected int BaseAddress { get; set; }

        #endregion
        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        /// <param name="product"></param>
        /// <param name="destination"></param>
        /// <param name="data"></param>
        /// <param name="baseAddress"></param>
        /// <param name="backgroundWorker"></param>
        public ActionCopyFileToFlash(LandeNex product, EDestination destination, byte[] data, int baseAddress, BackgroundWorker backgroundWorker)
            : base(backgroundWorker)
        {
            Product = product;
            Destination = destination;
            Data = data;
            BaseAddress = baseAddress;
        }
        #endregion





        protected override void DoWork()
        {
            // A zero manufacturer or product ID is treated as a lost link, but only for the
            // External destination.
            var chipInfo = new SPIReadChipInfo(Product, Destination);
            chipInfo.Compile();
            chipInfo.Execute();
            Extensions.ReportLog(Worker, "USB", LogEntryStatus.Ok, chipInfo.TxtLog);
            // if the ManufacturerId or ProductId is 0, the external communication is lost; cancel completely.
            if (Destination == EDestination.External)
            {
                if (chipInfo.ManufacturerId == 0 || chipInfo.ProductId == 0)
                {
                    throw new OperationCanceledException("External (ribbon cable) communication lost.");
                }
            }

            WriteSize = 0;


            Extensions.ReportLog(Worker,"FirmwareUpdate", LogEntryStatus.Ok, "Copying Data to temporary section of flash memory");


            var prevProgressPercentage = 0;

            var pageNum = 0;
            DataCheckSum = 0;
            // The buffer is reused for each page. Bytes left over from the previous page are only
            // replaced with 0xFF in the innerData copy.
            var data = new byte[256];
            var writePage = new SPIWritePage(Product, Destination, 0, null, Worker);
            for (var processedCount = 0; processedCount < Data.Length; )
            {
                // Takes a full page, or whatever is left. For example, 600 bytes are read as 256,
                // 256 and 88.
                var countToRead = Math.Min(data.Count(), Data.Length - processedCount);
                Buffer.BlockCopy(Data, processedCount, data, 0, countToRead);
                processedCount += countToRead;


                // Cancellation is checked after the page is read but before it is written. The
                // device is told about the cancel, and then the operation throws.
                if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
                {
                    var logTxt = "";
                    NotifyFirmwareUpdateCancel.Do(Product, Destination, ref logTxt);
                    Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Ok, logTxt);
                    throw new OperationCanceledException("Cancelling file copy to flash memory...");
                }


                // Each page gets its own list, which is the one handed to writePage.Data.
                var innerData = new List<byte>(data);

                if (countToRead < 256)
                {
                    // pad the rest of the page with 0xFF
                    for (var i = countToRead; i < 256; ++i)
                    {
                        innerData[i] = 0xFF;
                    }
                }


                WriteSize += 256;

                foreach (var val in innerData)
                    DataCheckSum = (byte)(DataCheckSum + val);


                // Pages are contiguous: page n starts at BaseAddress plus n times 256.
                var address = BaseAddress + pageNum * 256;

                writePage.Address = address;
                writePage.Data = innerData;
                writePage.Run();

                if (Product.Mvm.Logger.ShowAdvancedLogging)
                {
                    Extensions.ReportLog(Worker, "Firmware Update", LogEntryStatus.Ok, writePage.Log.ToString());
                }

                // Uses pageNum before it is incremented, so the value shows the bytes sent before
                // this page. For 600 bytes, page 2 gives 2*256*100/600 = 85. Progress is only
                // reported when the percentage changes.
                var progressPercentage = (int)((double)(pageNum * 256 * 100) / Data.Count());

                
                if (progressPercentage != prevProgressPercentage)
                {
                    Worker.ReportProgress(progressPercentage);
                    prevProgressPercentage = progressPercentage;
                }
                
                pageNum++;
            }


            // Turns the running sum into its negation; for example, a sum of 0x30 gives 0xD0.
            // Empty data leaves both the checksum and WriteSize at 0.
            DataCheckSum = (byte)(-DataCheckSum);


            Worker.ReportProgress(0);

            
          
        }
    }
}
