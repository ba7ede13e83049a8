/*
 * Holds the monitor name descriptor block, whose 13-byte name is read from and written to bytes 5
 * to 17 of the raw block.
 */
using System;

namespace ObvaVo
{
    public class MonitorNameBlock : DescriptorBlock
    {
        public string MonitorName { get; set; }

        public MonitorNameBlock(byte[] rawDescriptorBlock) :
            base(DescriptionBlockType.MonitorName, rawDescriptorBlock)
        {
        }
        public override void Parse()
        {

            var arr = new byte[13];
            Array.Copy(RawDescriptorBlock, 5, arr, 0, 13);
            MonitorName = ConversionHelper.BytesArrayToStringAscii(arr);
        }
        public override void Generate()
        {
            // Must run first, because it replaces the raw array with a fresh 18-byte block that
            // carries the header.
            base.Generate();
            var arr = new byte[13];
            ConversionHelper.StringAsciiToBytesArray(MonitorName, ref arr);
            Array.Copy(arr, 0, RawDescriptorBlock, 5, 13);
        }
    }
}
