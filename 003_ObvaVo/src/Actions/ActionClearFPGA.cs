/*
 * Wipes the configuration flash of one destination board. ActionClearFPGA runs three nested
 * actions in order: a copy-protect removal, then ActionEraseFlash, then an FPGA reset when
 * ResetAfter is set. Each nested action shares this action's BackgroundWorker for logs and
 * progress. ActionEraseFlash sends an SPI write enable and a chip erase, then polls the status
 * register until its Busy bit clears or cancellation is requested.
 */
using System.ComponentModel;
using ObvaVo.SPI;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Actions
{
  public class ActionClearFPGA : ActionCommand
  {
    public override string Name { get { return "Clear FPGA"; } }
    public override string Description { get { return "Clear the FPGA"; } }
    public bool ResetAfter { get; set; }

    public ActionClearFPGA(Actor actor, EDestination destination, bool resetAfter, BackgroundWorker worker) :
      base(actor, destination, worker)
    {
      ResetAfter = resetAfter;
    }

    protected override void DoWork()
    {
      Worker.ReportProgress(0);
      Worker.ReportLog("USB", LogEntryStatus.Ok, "Clear FPGA");
      // Every nested step below needs Product, so a missing device stops the action before any SPI
      // traffic is sent.
      if (Actor.Product == null)
      {
        throw new ScriptActionException(this, "Unable to clear FPGA: The device hasn't been found");
      }

      var _mvm = Actor.Product.Mvm;

      // This will make sure the flash is not locked
      var _removeCopyProtect = new ActionRemoveCopyProtect(Actor.Product, this.Destination, Worker);
      _removeCopyProtect.Run();


      // The erase relies on the copy protection having been removed first, so these two steps must
      // stay in this order.
      var _eraseFlash = new ActionEraseFlash(Actor.Product, this.Destination, Worker);
      _eraseFlash.Run();

      // Previous commands make an FPGA reset saying invalid flash... so lets do it here 
      if (ResetAfter)
      {
        var _resetFpga = new ActionCommandResetFPGA(_mvm, Actor, this.Destination, 0, Worker, false);
        _resetFpga.Run();
      }

      Worker.ReportLog("USB", LogEntryStatus.Ok, "FPGA Clear done");
      Worker.ReportProgress(100);
      // If any nested Run throws, this line is never reached and Success stays unset.
      Success = true;

    }
  }

  /// <summary>
  /// Erases the whole flash memory of the destination and waits until it is done.
  /// </summary>
  public class ActionEraseFlash : ScriptAction
  {
    protected LandeNex Product { get; set; }
    protected EDestination Destination { get; set; }

    public override string Name { get { return "EraseFlash"; } }
    public override string Description { get { return "Erase the flash memory"; } }

    public ActionEraseFlash(LandeNex product, EDestination destination, BackgroundWorker worker) : base(worker)
    {
      Product = product;
      Destination = destination;
    }

    protected override void DoWork()
    {
      Worker.ReportLog("USB", LogEntryStatus.Ok, "Erasing flash memory of {0} board", Destination);

      // SPI flash chips accept a chip erase only after a write enable, so the erase command must
      // follow this one.
      SPIWriteEnableCommand writeEnable = new SPIWriteEnableCommand(Product, Destination);
      writeEnable.Compile();
      writeEnable.Execute();
      Worker.ReportLog("USB", LogEntryStatus.Ok, writeEnable.TxtLog);

      SPIChipEraseCommand chipErase = new SPIChipEraseCommand(Product, Destination);
      chipErase.Compile();
      chipErase.Execute();
      Worker.ReportLog("USB", LogEntryStatus.Ok, chipErase.TxtLog);

      SPIReadStatusRegisterCommand status = new SPIReadStatusRegisterCommand(Product, Destination);
      status.Compile();
      // The loop has no time limit. It sleeps 500 ms between checks and ends only when GetLatest
      // shows the Busy bit clear or the cancellation check throws.
      while ((status.GetLatest & (uint)SPIReadStatusRegisterCommand.ReadResult.Busy) == (uint)SPIReadStatusRegisterCommand.ReadResult.Busy)
      {
        if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
          throw new System.OperationCanceledException("Cancelling flash erase...");
        System.Threading.Thread.Sleep(500);
      }
      Worker.ReportLog("USB", LogEntryStatus.Ok, status.TxtLog);
      Worker.ReportProgress(100);
      Success = true;
    }
  }
}
