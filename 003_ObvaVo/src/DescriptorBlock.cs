namespace ObvaVo
{
    /// <summary>
    /// Base for one 18-byte descriptor. RawDescriptorBlock holds the bytes; Parse fills properties
    /// from them, Generate rebuilds them.
    /// </summary>
    public class DescriptorBlock
    {
        /// <summary>
        /// The type of the block
        /// </summary>
        public DescriptionBlockType BlockId { get; protected set; }

        /// <summary>
        /// the complete raw descriptor block
        /// </summary>
        public byte[] RawDescriptorBlock { get; protected set; }

        public DescriptorBlock()
        {
            RawDescriptorBlock = new byte[18];
        }

        /// <summary>
        /// Creates a new DescriptorBlock object that uses the specified block data
        /// </summary>
        /// <param name="blockId"></param>
        /// <param name="rawDescriptorBlock"></param>
        public DescriptorBlock(DescriptionBlockType blockId, byte[] rawDescriptorBlock)
        {
            RawDescriptorBlock = rawDescriptorBlock;
            BlockId = blockId;
        }
        public virtual void Parse()
        {
        }
        /// <summary>
        /// Writes the common header: three zero bytes, the tag in byte 3, and a zero in byte 4.
        /// Generate replaces the array, so derived classes must call this first and then fill bytes
        /// 5 onward.
        /// </summary>
        public virtual void Generate()
        {
            RawDescriptorBlock = new byte[18];
            RawDescriptorBlock[0] = 0;
            RawDescriptorBlock[1] = 0;
            RawDescriptorBlock[2] = 0;
            RawDescriptorBlock[3] = (byte) BlockId;
            RawDescriptorBlock[4] = 0;
        }
    }
}
