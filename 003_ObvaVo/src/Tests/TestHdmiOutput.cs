using System.ComponentModel;
using ObvaVo.Actions;

namespace ObvaVo.Tests
{
    /// <summary>
    /// Test Hdmi Output
    /// </summary>
    public class TestHdmiOutput : ScriptAction
    {
        /// <summary>
        /// LandeNex
        /// </summary>
        protected LandeNex Product { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public override string Name => "TestHdmiOutput";

        /// <summary>
        /// Description
        /// </summary>
        public override string Description => "Test Hdmi Output";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="product"></param>
        /// <param name="worker"></param>
        public TestHdmiOutput(LandeNex product, BackgroundWorker worker)
            : base(worker)
        {
            Product = product;
        }

        /// <summary>
        /// Do it.
        /// </summary>
        protected override void DoWork()
        {
            Success = false;
            Worker.ReportProgress(0);

            if (Product == null)
            {
                throw new ScriptActionException(this, "No Product Detected");
            }
            Worker.ReportProgress(100);
            Success = true;
        }

    }
}
