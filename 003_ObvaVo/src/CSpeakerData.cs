using System;

namespace ObvaVo
{
    /// <summary>
    /// A speaker data bloc is composed of 3 bytes
    /// </summary>
    public class CSpeakerData
    {
        // Serialized form of this speaker data: This member must be the first to make auto-saving working!!
        public byte[] RawData = new byte[3];

        public bool RearLeftCenter_RearRightCenter { get; set; }     // Byte0; Bit#6
        public bool FrontLeftCenter_FrontRightCenter { get; set; }   // Byte0; Bit#5
        public bool RearCenter { get; set; }                         // Byte0; Bit#4
        public bool RearLeft_RearRight { get; set; }                 // Byte0; Bit#3
        public bool FrontCenter { get; set; }                        // Byte0; Bit#2
        public bool LFE { get; set; }                                // Byte0; Bit#1
        public bool FrontLeft_FrontRight { get; set; }               // Byte0; Bit#0

        /// <summary>
        /// Default constructor
        /// </summary>
        public CSpeakerData() {}

        /// <summary>
        /// Constructor copying input byte array
        /// </summary>
        /// <param name="rawData">whole EDID array data</param>
        /// <param name="pos">position of the 3 speaker data bytes in the EDID raw array</param>
        public CSpeakerData(byte[] rawData, byte pos)
        {
            // Copies exactly 3 bytes starting at pos, whatever length the block header gives.
            Array.Copy(rawData, pos, RawData, 0, 3);
        }

        /// <summary>
        /// Parse RawData bytes to initialize the fields
        /// </summary>
        public void Parse()
        {
            // Only byte 0 is decoded. Bit 7 and bytes 1 and 2 are ignored.
            FrontLeft_FrontRight = ((RawData[0] & 0x01) == 0x01);
            LFE = ((RawData[0] & 0x02) == 0x02);
            FrontCenter = ((RawData[0] & 0x04) == 0x04);
            RearLeft_RearRight = ((RawData[0] & 0x08) == 0x08);
            RearCenter = ((RawData[0] & 0x10) == 0x10);
            FrontLeftCenter_FrontRightCenter = ((RawData[0] & 0x20) == 0x20);
            RearLeftCenter_RearRightCenter = ((RawData[0] & 0x40) == 0x40);
        }

        /// <summary>
        /// Generate RawData bytes
        /// </summary>
        public void Generate()
        {
            // Bit positions mirror Parse, so a parsed block regenerates the same byte 0 except for
            // bit 7.
            byte value = 0;
            if (FrontLeft_FrontRight) value |= 0x01;
            if (LFE) value |= 0x02;
            if (FrontCenter) value |= 0x04;
            if (RearLeft_RearRight) value |= 0x08;
            if (RearCenter) value |= 0x10;
            if (FrontLeftCenter_FrontRightCenter) value |= 0x20;
            if (RearLeftCenter_RearRightCenter) value |= 0x40;

            // Bytes 1 and 2 are always written as zero, so anything they held when parsed is lost.
            RawData[0] = value;
            RawData[1] = 0;
            RawData[2] = 0;
        }
    }
}
