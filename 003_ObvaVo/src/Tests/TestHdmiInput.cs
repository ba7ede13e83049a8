/*
 * Checks that a product is present and reports progress from 0 to 100. If there is no product, it
 * throws a ScriptActionException that Run passes on unwrapped.
 */
using System.ComponentModel;
using ObvaVo.Actions;

namespace ObvaVo.Tests
{
  public class TestHdmiInput : ScriptAction
  {
    protected LandeNex Product { get; set; }
    public override string Name { get { return "TestHdmiInput"; } }

    public override string Description { get { return "Test Hdmi Input"; } }

    public TestHdmiInput(LandeNex product, BackgroundWorker worker)
      : base(worker)
    {
      Product = product;
    }

    protected override void DoWork()
    {
      Success = false;
      Worker.ReportProgress(0);
      if (Product == null)
      {
        throw new ScriptActionException(this, string.Format("No Product Detected"));
      }

      Worker.ReportProgress(100);
      Success = true;
    }
  }
}
