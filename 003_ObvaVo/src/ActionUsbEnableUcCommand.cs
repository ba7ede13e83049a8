/*
 * Builds a write command whose single data byte is 1 to enable or 0 to disable; Compile emits the
 * base header, a 0x01 byte and that data byte, then CompileCommandIdLengthCheckSum completes the
 * frame.
 */
using System.Collections.Generic;

namespace ObvaVo
{
    public class ActionUsbEnableUcCommand : SwitchCommand
    {
        public bool Enable { get; set; }
        public const int CMDID = 0x08;

        public ActionUsbEnableUcCommand(LandeNex product, bool enable)
            : base(product, ECommandMode.Write, CMDID)
        {
            Enable = enable;
            this.Data = new List<byte>();
            Data.Add((byte)(enable ? 1 : 0));
        }

        public override void Compile()
        {
            base.Compile();
            this.Output.Add(0x01);
            this.Output.AddRange(this.Data);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            // The log is emptied before each run so it holds only this command's exchange.
            this.txtLog.Clear();
            base.Execute();
        }
    }
}
