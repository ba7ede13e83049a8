/*
 * Reads and writes the monitor range limits descriptor: the vertical and horizontal rate limits
 * plus a maximum pixel clock stored in steps of 10.
 */
namespace ObvaVo
{
    public class MonitorRangeLimitsBlock : DescriptorBlock
    {
        public int MaxPixelClock { get; set; }
        public int MinHFreq { get; set; }
        public int MaxHFreq { get; set; }
        public int MinVFreq { get; set; }
        public int MaxVFreq { get; set; }

        public MonitorRangeLimitsBlock(byte[] rawDescriptorBlock) :
            base(DescriptionBlockType.MonitorRangeLimits, rawDescriptorBlock)
        {

        }
        public override void Parse()
        {
            // The block is rejected unless bytes 0 to 4 form the expected header: zeros, with the
            // tag 0xFD at byte 3.
            if (RawDescriptorBlock[0] != 0x00 || RawDescriptorBlock[1] != 0x00 || RawDescriptorBlock[2] != 0x00 ||
                RawDescriptorBlock[3] != 0xFD || RawDescriptorBlock[4] != 0x00)
                throw new EdidException("Invalid Edid Monitor Limits format");

            MinVFreq = RawDescriptorBlock[5];
            MaxVFreq = RawDescriptorBlock[6];
            MinHFreq = RawDescriptorBlock[7];
            MaxHFreq = RawDescriptorBlock[8];
            // Stored in units of 10, so a raw 17 becomes 170.
            MaxPixelClock = RawDescriptorBlock[9] * 10;
        }

        public override void Generate()
        {
            base.Generate();
            RawDescriptorBlock[5] = (byte) MinVFreq;
            RawDescriptorBlock[6] = (byte) MaxVFreq;
            RawDescriptorBlock[7] = (byte) MinHFreq;
            RawDescriptorBlock[8] = (byte) MaxHFreq;
            // Integer division drops the remainder. For example, 175 is written as 17 and reads
            // back as 170.
            RawDescriptorBlock[9] = (byte) (MaxPixelClock / 10);
            // Bytes 10 and 11 are set explicitly; bytes 12 to 17 stay zero from the fresh array
            // created by base.Generate.
            RawDescriptorBlock[10] = 0x00;
            RawDescriptorBlock[11] = 0x0A;
        }
    }
}
