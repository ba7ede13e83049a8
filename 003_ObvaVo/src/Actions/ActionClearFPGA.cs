using System.ComponentModel;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Actions
{
  /// <summary>
  /// Clears the FPGA flash by removing copy protection, erasing, then optionally resetting the
  /// FPGA.
  /// </summary>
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
      // Checked before any USB step, so a missing device fails before anything is sent.
      if (Actor.Product == null)
      {
        throw new ScriptActionException(this, "Unable to clear FPGA: The device hasn't been found");
      }

      var _mvm = Actor.Product.Mvm;

      // This will make sure the flash is not locked
      var _removeCopyProtect = new ActionRemoveCopyProtect(Actor.Product, this.Destination, Worker);
      _removeCopyProtect.Run();


      // Must run after the copy-protect removal above.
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
      // Reached only if every step returned without throwing.
      Success = true;

    }
  }
}
