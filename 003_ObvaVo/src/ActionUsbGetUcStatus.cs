/*
 * Asks the switch for a one-byte status and exposes it as a Busy flag; Compile must run before
 * Execute, which clears the log and rejects any reply that is not exactly one byte long.
 */
namespace ObvaVo
{
    using ObvaVo.Switch;
    using System.Linq;

    internal class ActionUsbGetUcStatus : SwitchCommand
    {
        public const int CMDID = 7;
        
        public bool Busy { get; set; }

        public ActionUsbGetUcStatus(LandeNex product)
            : base(product, ECommandMode.Read, CMDID)
        {

        }

        public override void Compile()
        {
            base.Compile();
            Output.Add(0x00);
            this.CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            this.txtLog.Clear();
            base.Execute();
            if (this.DataInput.Count() != 1)
            {
                throw new CommandException("Switch UC status data return is not of size 1");
            }

            // Only 0x01 means busy; any other byte, zero included, reads as not busy.
            this.Busy = this.DataInput[0] == 0x01;
        }
    }
}
