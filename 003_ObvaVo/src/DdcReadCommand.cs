/*
 * Reads readSize bytes from a DDC register with command id 0x00; RegisterValue is set only when
 * exactly one data byte remains after the header is stripped.
 */
using System;
using System.Linq;

namespace ObvaVo
{
    public class DdcReadCommand : DdcCommand
    {
        public DdcReadCommand(LandeNex product, EDestination destination, short address, byte readSize)
            : base(product, destination, 0x00, address, readSize, null)
        {
        }

        public override void Execute()
        {
            base.Execute();

            if (this.DataInput.Count() == 1)
                this.RegisterValue = this.DataInput[0];
        }
    }
}
