/*
 * Copies a range of flash pages from the selected board into a file over SPI, reporting progress
 * through the background worker. DoWork first reads the chip info and logs it. For the external
 * board it also uses the chip info to check the link. It then opens the file and reads each page
 * with SPIReadPage, writing the bytes through a 256-byte buffered stream. Cancellation is checked
 * before every page, and Success is set only after the loop finishes and the file is closed.
 */
using System;
using System.Linq;
using System.ComponentModel;
using ObvaVo.SPI;
using System.IO;

namespace ObvaVo.Actions
{
    public class ActionCopyFlashToFile : ScriptAction
    {
        public override string Name
        {
            get
            {
                return "CopyFlashToFile";
            }
        }
        public override string Description
        {
            get { return "Copy Flash To File"; }
        }
        protected LandeNex Product { get; set; }
        protected EDestination Destination { get; set; }
        protected BufferedStream Buffer { get; set; }
        public string FileName { get; set; }

        public int PageFrom { get; set; }
        public int PageTo { get; set; }

        public ActionCopyFlashToFile(LandeNex product, EDestination destination, int pageFrom, int pageTo, string fileName, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
            this.Destination = destination;

            this.FileName = fileName;

            this.PageFrom = pageFrom;
            this.PageTo = pageTo;
        }

        protected override void DoWork()
        {
            Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, "Copy Flash to File");

            SPIReadChipInfo ChipInfo = new SPIReadChipInfo(Product, Destination);
            ChipInfo.Compile();
            ChipInfo.Execute();

            Worker.ReportLog("USB", LogEntryStatus.Ok, ChipInfo.TxtLog);

            // A zero manufacturer or product id from the external board counts as a lost link, and
            // the action stops before the output file is opened or truncated.
            if (Destination == EDestination.External)
                if (ChipInfo.ManufacturerId == 0 || ChipInfo.ProductId == 0)
                {
                    throw new OperationCanceledException("External (ribbon cable) communication lost.");
                }


            // The append flag is false, so an existing file at FileName is overwritten.
            using (StreamWriter writer = new StreamWriter(FileName, false))
            {
                BufferedStream buffer = new BufferedStream(writer.BaseStream, 0x100);//page length

                int progress = 0;

                // PageTo is exclusive, so PageFrom 10 and PageTo 20 read pages 10 to 19; if PageTo
                // is not above PageFrom, no page is read.
                for (int i = PageFrom; i < PageTo; i++)
                {
                    string Error = "";

                    // Before stopping, the device is told about the cancel, and its returned error
                    // text is logged as a warning.
                    if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
                    {
                        NotifyFirmwareUpdateCancel.Do(Product,Destination, ref Error);

                        Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Warning, Error);
                        throw new OperationCanceledException("Cancelling flash copy to file...");
                    }

                    SPIReadPage readPage = new SPIReadPage(Product, i, Destination, null, Worker);
                    readPage.Run();

                    buffer.Write(readPage.Data.ToArray(), 0, readPage.Data.Count());

                    if (Worker.WorkerReportsProgress)
                    {
                        // Percent is based on pages done: with PageFrom 10 and PageTo 20, after
                        // page 14 it is (14 - 10 + 1) / 10 * 100 = 50.
                        int updateProgress = (int)(((double)(i - PageFrom + 1) / (double)(PageTo - PageFrom)) * 100);
                        // Progress is sent only when the integer percent changes, so ranges above
                        // 100 pages do not report on every page.
                        if (updateProgress != progress)
                        {
                            Worker.ReportProgress(updateProgress);
                            progress = updateProgress;
                        }
                    }
                };
            }
            Success = true;
        }
    }
}
