 /*
  * Holds a free-text ASCII descriptor block whose text sits in bytes 5 to 17 of an 18-byte raw
  * block; Parse reads that text out and Generate writes it back.
  */
 using System;

namespace ObvaVo
{
    public class ASCIIStringBlock : DescriptorBlock
    {
        public string Data { get; set; }

        /// <summary>
        /// creates a new ASCIIStringBlock object that uses the specified block data
        /// </summary>
        /// <param name="rawDescriptorBlock"></param>
        public ASCIIStringBlock(byte[] rawDescriptorBlock) :
            base(DescriptionBlockType.ASCII, rawDescriptorBlock)
        {
        }
        public override void Parse()
        {
            // Bytes 5 through 17 carry the text, which is 13 bytes, so the copy takes exactly that
            // range.
            var arr = new byte[13];
            Array.Copy(RawDescriptorBlock, 5, arr, 0, 13);
            Data = ConversionHelper.BytesArrayToStringAscii(arr);
        }
        public override void Generate()
        {
            // base.Generate replaces RawDescriptorBlock with a fresh 18-byte array that holds the
            // header and the type tag, so the text must be copied in after it or it would be lost.
            base.Generate();
            var arr = new byte[13];
            ConversionHelper.StringAsciiToBytesArray(Data, ref arr);
            Array.Copy(arr, 0, RawDescriptorBlock, 5, 13);
        }

    }
}
