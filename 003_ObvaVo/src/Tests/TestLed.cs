/*
 * Checks that a product is present, as a background action: progress goes to 0, then either to 100
 * with Success set, or to 50 with "Fail" and an exception when the product is null.
 */
namespace ObvaVo.Tests
{
    using ObvaVo.Actions;
    using System.ComponentModel;
    using Scripts;

    public class TestLed : ScriptAction
    {
        protected LandeNex Product { get; set; }

        public override string Name
        {
            get { return "TestLed"; }
        }
        public override string Description
        {
            get { return "Test Led"; }
        }

        public TestLed(LandeNex product, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
        }

        protected override void DoWork()
        {
            // Success starts false, so a thrown exception leaves it false.
            this.Success = false;
            this.Worker.ReportProgress(0);

            if (this.Product == null)
            {
                this.Worker.ReportProgress(50, "Fail");
                throw new ScriptActionException(this, "No Product Detected");
            }
            this.Worker.ReportProgress(100, "");
            this.Success = true;
        }
    }
}
