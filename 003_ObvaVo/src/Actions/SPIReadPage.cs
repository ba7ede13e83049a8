/*
 * Reads one 256-byte page over SPI as a script action. DoWork issues a series of SPIREADCommand
 * reads from the page's byte address, logs each one, gathers the bytes into Data, trims them to
 * one page and then calls the optional callback. Before each read it checks for cancellation, and
 * a cancel ends the action with an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObvaVo.SPI;

namespace ObvaVo.Actions
{
  public class SPIReadPage : ScriptAction
  {
    public override string Name { get { return "SPI Read Page"; } }

    public override string Description { get { return "Read a page via SPI"; } }

    public const int pageSize = 256;

    public delegate void PageReadEvent(SPIReadPage action);

    public List<byte> Data { get; set; }

    private LandeNex Product { get; set; }
    protected int Page { get; set; }
    protected EDestination Destination { get; set; }
    protected int Address { get; set; }
    protected PageReadEvent OnPageReadEvent { get; set; }

    public SPIReadPage(LandeNex product, int page, EDestination destination, PageReadEvent pageReadEvent = null, BackgroundWorker worker = null)
      :base(worker)
    {
      OnPageReadEvent = pageReadEvent;
      Data = new List<byte>();
      Product = product;
      Page = page;
      Destination = destination;
      // This is the byte address of the page's first byte. For example, page 3 gives 3 * 256 =
      // 768.
      Address = Page * pageSize;
    }

    protected override void DoWork()
    {
      Success = false;
      Data = new List<byte>();
      // Reads step by 55 bytes, so offsets 0, 55, 110, 165 and 220 are requested: five reads in
      // all.
      for (int i = 0; i < pageSize; i += 55)
      {
        if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
        {
          string StatusDescription = "";
          NotifyFirmwareUpdateCancel.Do(Product, Destination, ref StatusDescription);
          Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, StatusDescription);
          // Run in the base class wraps this exception and sets Cancelled.
          throw new OperationCanceledException("Cancelling Memory Flash Page Read...");
        }

        var readCommand = new SPIREADCommand(Product, Destination, Address + i);
        readCommand.Compile();
        readCommand.Execute();

        Worker.ReportLog("FirmwareUpdate", LogEntryStatus.Ok, readCommand.TxtLog);
        Data.AddRange(readCommand.DataInput);
      }

      // Keeps the first 256 bytes. The reads must have gathered at least that many, or GetRange
      // throws.
      Data = Data.GetRange(0, pageSize);
      if (OnPageReadEvent != null)
        OnPageReadEvent(this);

      Success = true;
    }
  }
}
