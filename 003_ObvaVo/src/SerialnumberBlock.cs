/*
 * Holds the serial number descriptor block, whose ASCII text sits in bytes 5 to 17 of the 18-byte
 * raw block. Parse fills SerialNumber from those bytes, and Generate rebuilds the block from it.
 * SerialNumber can only be set from inside the class, so the Generate call here writes back the
 * value that Parse read.
 */
using System;

namespace ObvaVo
{
    public class SerialnumberBlock : DescriptorBlock
    {
        /// <summary>
        /// 12 Bytes of Ascii
        /// </summary>
        public string SerialNumber { get; protected set; }

        /// <summary>
        /// creates a new SerialnumberBlock object that uses the specified block data
        /// </summary>
        /// <param name="rawDescriptorBlock"></param>
        public SerialnumberBlock(byte[] rawDescriptorBlock) : 
            base(DescriptionBlockType.SerialNumber, rawDescriptorBlock)
        {
        }

        public override void Parse()
        {
            // Copies 13 bytes starting at offset 5, which is the rest of the 18-byte block.
            var serialNumberArray = new byte[13];
            Array.Copy(RawDescriptorBlock, 5, serialNumberArray, 0, 13);
            SerialNumber = ConversionHelper.BytesArrayToStringAscii(serialNumberArray);
        }
        public override void Generate()
        {
            // Creates a new 18-byte raw array with the header, so the text has to be copied in
            // after this call.
            base.Generate();
            var serialNumberArray = new byte[13];
            ConversionHelper.StringAsciiToBytesArray(SerialNumber, ref serialNumberArray);
            Array.Copy(serialNumberArray, 0, RawDescriptorBlock, 5, 13);
        }
    }
}
