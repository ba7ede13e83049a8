/*
 * Script step that checks the product has a VGA-TX video module, pushes the VGA firmware file to
 * it through the module's SetVMF and UpdateFirmware calls, optionally reboots the product, and
 * sets Success only when that whole path completes. A missing module throws ScriptActionException;
 * a cancellation requested on the worker ends the step early with Success left unset.
 */
using System.ComponentModel;
using System.Threading;

namespace ObvaVo.Actions
{
    public class ActionInstallVgaFirmware : ScriptAction
    {
        public LandeNex Product
        {
            get;
            set;
        }

        public bool ResetAfter
        {
            get;
            set;
        }

        public ActionInstallVgaFirmware(LandeNex product, bool resetAfter, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
            this.ResetAfter = resetAfter;
        }

        public override string Description
        {
            get { return "Install VGA Firmware"; }
        }

        public override string Name
        {
            get { return "InstallVgaFirmware"; }
        }

        protected override void DoWork()
        {
            if (!Product.IsVideoModuleVgaTx)
                throw new ScriptActionException(this, "Module VGA-TX not detected");

            string firmwareFile = FirmwareFile.GetFirmwareFullPathAndFileName(EFirmwareType.VGA);
            Worker.ReportProgress(0, string.Format("Installing VGA firmware {0}", firmwareFile));
            Thread.Sleep(1000);

            // A false return means the worker asked to cancel; Cancelled is already set, so the
            // reboot is skipped and Success is not set.
            if (!InstallFirmware(firmwareFile))
                return;
            Worker.ReportProgress(0, "VGA firmware installed.");

            if (ResetAfter)
                Product.Reboot(Worker);

            this.Success = true;
        }

        protected bool InstallFirmware(string firmwareFile)
        {
            Product.VgaModule.SetVMF(firmwareFile);
            Product.VgaModule.UpdateFirmware(Worker);

            // Cancellation is read only after the update returns, so a request made during the
            // update still marks the step as cancelled.
            this.Cancelled = Worker.CancellationPending;
            return !this.Cancelled;
        }

        public override string ToString()
        {
            return string.Format("[{0}] ({1})", Name, Description);
        }
    }
}
