/*
 * Script test that only checks a product is present: it reports 0% progress, throws
 * ScriptActionException when Product is null, and otherwise reports 100% and sets Success. Success
 * is cleared first, so a run that throws leaves it false.
 */
using ObvaVo;
using ObvaVo.Actions;
using System.Windows;
using System.ComponentModel;
using FreescaleHelper;

namespace ObvaVo.Tests
{
    public class TestDDC : ScriptAction
    {
        protected LandeNex Product
        {
            get;
            set;
        }

        public override string Name
        {
            get { return "TestDdc"; }
        }

        public override string Description
        {
            get { return "Test Ddc"; }
        }

        public TestDDC(LandeNex product, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
        }

        protected override void DoWork()
        {
            this.Success = false;
            Worker.ReportProgress(0);

            if (Product == null)
                throw new ScriptActionException(this, "No Product Detected");

            Worker.ReportProgress(100);

            this.Success = true;
        }
    }
}
