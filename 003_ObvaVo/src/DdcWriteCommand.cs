/*
 * Writes the given bytes to a DDC register with command id 0x01, using their count as the data
 * length.
 */
using System;
using System.Linq;

namespace ObvaVo
{
    public class DdcWriteCommand : DdcCommand
    {
        public DdcWriteCommand(LandeNex product, EDestination destination, short address, byte[] data)
            : base(product, destination, 0x01, address, (byte)data.Count(), data)
        {
        }
    }
}
