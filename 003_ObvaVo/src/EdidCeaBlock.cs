using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace ObvaVo
{
    /// <summary>
    /// A Class Implementing EdidCeaBlock
    /// For Reference: EIA/CEA-861 Standard
    /// Block Type: CEA EDID Timing Extension
    /// </summary>
    public class EdidCeaBlock
    {
        /// <summary>
        /// CEA Version Number (version 2/3 only)
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Underscan supported
        /// </summary>
        public bool UnderScanSupported { get; set; }

        /// <summary>
        /// Basic audio supported
        /// </summary>
        public bool BasicAudioSupported { get; set; }

        /// <summary>
        /// YCbCr 4:4:4 supported
        /// </summary>
        public bool YCbCr444Supported { get; set; }

        /// <summary>
        /// YCbCr 4:2:2 supported
        /// </summary>
        public bool YCbCr422Supported { get; set; }

        /// <summary>
        /// NonDTDdata,
        /// also called as Data Block Collection
        /// </summary>
        public EdidNonDtdData NonDtdData { get; set; }

        /// <summary>
        /// Native DTDs Count
        /// (bits [3..0])
        /// </summary>
        public byte NativeTimingsCount { get; set; }

        /// <summary>
        /// list of DTD's Timings 
        /// </summary>
        public List<DetailedTimingBlock> DetailedTimings { get; set; }

        /// <summary>
        /// Raw CEA data in string format
        /// </summary>
        public string RawDataString { get { return ToString(); } }

        /// <summary>
        /// RawData is always 128 bytes unless Generate replaces it; ToString and Parse rely on that
        /// length.
        /// </summary>
        public byte[] RawData = new byte[128];

        /// <summary>
        /// Default constructor
        /// </summary>
        public EdidCeaBlock()
        {
            DetailedTimings = new List<DetailedTimingBlock>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rawData">The binary representation of the CEA.</param>
        public EdidCeaBlock(byte[] rawData)
        {
            // Only input longer than 128 bytes is used, and its bytes 128 to 255 are taken, so the
            // input must be a base block followed by at least one full extension; a single
            // 128-byte block leaves RawData all zero. Input with more than 128 but fewer than 256
            // bytes makes Array.Copy throw.
            if (rawData.Count() > 128)
            {
                Array.Copy(rawData, 128, RawData, 0, 128);
            }
            DetailedTimings = new List<DetailedTimingBlock>();
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="other"></param>
        public EdidCeaBlock(EdidCeaBlock other)
        {
            // RawData is copied by value but the list holds the same DetailedTimingBlock objects,
            // so the copy shares the timing blocks with the original. NonDtdData is shared the
            // same way.
            other.RawData.CopyTo(RawData, 0);
            Version = other.Version;
            NonDtdData = other.NonDtdData;
            NativeTimingsCount = other.NativeTimingsCount;
            UnderScanSupported = other.UnderScanSupported;
            BasicAudioSupported = other.BasicAudioSupported;
            YCbCr444Supported = other.YCbCr444Supported;
            YCbCr422Supported = other.YCbCr422Supported;
            var otherDetailedTimings = new DetailedTimingBlock[other.DetailedTimings.Count()];
            other.DetailedTimings.CopyTo(otherDetailedTimings);
            DetailedTimings = new List<DetailedTimingBlock>(otherDetailedTimings);
        }

        /// <summary>
        /// Parse CEA data
        /// </summary>
        public void Parse()
        {
             /* Byte 00:1
                Value = 0x02: Tag for “CEA extended block.”
              */
            if (RawData[0] != 0x02)
                return;

            /* Byte 01
                Value = 0x01 ~ 0x04: Revision number of extension block.
             */
            Version = RawData[1];

            // Offset for the revision (Version 1 or 2/3)
            bool v2CampatibleRevision = false, v3CampatibleRevision = false;
            // Get First Index of Metadata
            byte firstMetadataIndex = RawData[2];
            // Byte 2 is the offset of the first DTD; 0 means the block has no DTDs and no data
            // blocks.
            bool existsDetailedTimingBlocks = firstMetadataIndex != 0;
            //For V1 ,
            // Validate Revision Number,
            // Value = 0x01: Implies compliance with EIA-861.
            if (Version != 1)
            {
                if (Version == 2)
                {
                    v2CampatibleRevision = true;
                }
                else if (Version >= 3)
                {
                    v2CampatibleRevision = true;
                    // Data blocks are parsed only from revision 3 up and only when the offset is
                    // neither 0 nor 4; an offset of 4 means the data block area is empty.
                    v3CampatibleRevision = firstMetadataIndex != 0 && firstMetadataIndex != 4;

                }
            }
            //For V2 and version 2/3
            if (v2CampatibleRevision)
            {
                /*Byte 03
                 * Bit [7]:
                    Value = 1 The Monitor supports underscan.

                 * Bit [6] :
                    Value = 1 The Monitor supports basic audio (meaning 2-channel, 32, 44.1, 48 kHz, PCM).
                    
                 * Bits [5,4]
                    Value                       Values
                    0                           Reserved
                    1                           The Monitor supports YCbCr 4:4:4 in addition to RGB. 
                 */
                UnderScanSupported = (RawData[3] & 0x80) == 0x80;
                // Bits 7 to 4 of byte 3 are flags for revision 2 and up; revision 1 leaves them
                // all false.
                BasicAudioSupported = (RawData[3] & 0x40) == 0x40;
                YCbCr444Supported = (RawData[3] & 0x20) == 0x20;
                YCbCr422Supported = (RawData[3] & 0x10) == 0x10;
            }


            if (v3CampatibleRevision)
            {
                // The data block area runs from byte 4 up to the DTD offset, for example offset 20
                // gives 16 bytes.
                var NonDtdDataCount = (byte)(firstMetadataIndex - 4); //  = firstMetadataIndex - 4
                if (NonDtdDataCount > 0)
                {
                    var data = new byte[NonDtdDataCount];
                    // The offset comes from raw input; a value above 128 makes this copy throw.
                    Array.Copy(RawData, 4, data, 0, NonDtdDataCount);
                    NonDtdData = new EdidNonDtdData(data);

                    NonDtdData.Parse();
                }
            }
            /*
                The DTD offset can also be used to locate any over-scan or audio support information from the extension block, 
                should there be insufficient space in the EDID base block. 
                When the DTD offset = 00h, that data is in the CEA Timing Extension Block, 
                otherwise DTD offset points to where EDID defines the start of the first DTD or DTD1(see also subclause 7.4.2).
            */
            DetailedTimings.Clear();
            if (existsDetailedTimingBlocks)
            {
                // The low four bits of byte 3 hold the native DTD count; it is read whenever the
                // offset is not 0, even for revision 1.
                NativeTimingsCount = (byte)(RawData[3] & 0x0F);

                /* Byte 04: C-n (List of Metadata Blocks,First Occurrence); (optional)
                       These are collections of E-EDID data blocks that describe other device capabilities and attributes of the Sink Device 
                        such as Audio, Speaker Allocation, and Vendor Specific Data blocks 
                */

                /*
                 * Clause 3.4
                 *   An EDID data structure must contain a sequence of Detailed Timing Descriptor definitions, 
                 *      terminated by a 0000h-flagged Detailed Timing Descriptor block = Monitor Name Descriptor
                 */
                for (var i = firstMetadataIndex; i < RawData.Count(); i += 18)
                {
                    //Invalid DTD or NULL occurred
                    if (i > RawData.Count() - 19
                        || (RawData[i] == 0 && RawData[i + 1] == 0))
                    {
                        // Each DTD is 18 bytes and the loop stops at the first one that would
                        // reach past index 109 or that starts with two zero bytes. For example,
                        // offset 4 allows DTDs at 4, 22, 40, 58, 76 and 94.
                        break;
                    }
                    //Detailed Timing Block
                    var data = new byte[18];
                    Array.Copy(RawData, i, data, 0, 18);
                    DetailedTimings.Add(new DetailedTimingBlock(data));
                }
                // Blocks are all collected before any of them is parsed, so a parse error leaves
                // the list already filled.
                DetailedTimings.ForEach(d =>
                    {
                        d.Parse();
                    });
            }




            /*
            Byte 04 – C-n: List of Data Blocks (optional)
                these are collections of E-EDID data blocks that describe other device capabilities and 
                attributes of the Sink Device such as Audio, Speaker Allocation, and Vendor Specific Data blocks.
                Only the first instance of an E-EDID Data Block Descriptor is mandatory to implement; 
                subsequent Metadata Blocks are OPTIONAL.
            */
        }

        /// <summary>
        /// Generate a CEA block from it's segments
        /// </summary>
        public void Generate()
        {
            // With no data blocks and no DTDs the block becomes all zeros, with no tag and no
            // checksum.
            if (NonDtdData == null && DetailedTimings.Count() == 0)
            {
                RawData = new byte[128];
                return;
            }
            //Fill Out the block (Raw Data)
            var dataList = new List<byte>();
            /*Byte 00:1
                Value = 0x02: Tag for “CEA extended block.”
            */
            dataList.Add(0x02);
            /* Byte 01
                Value = 0x01 ~ 0x04: Revision number of extension block.
             */
            dataList.Add(0x03);

            // The parts are regenerated before their lengths are read, so the DTD offset matches
            // the bytes written below.
            if (NonDtdData != null)
                NonDtdData.Generate();
            var hasNonDtdData = NonDtdData != null && NonDtdData.RawData.Count() > 0;
            foreach (var detailedTimingBlock in DetailedTimings)
            {
                detailedTimingBlock.Generate();
            }
            var hasDetailedTimings = DetailedTimings.Count() > 0;
            /*Byte 02:	d: offset of first detailed timing (up to 127)
                more about -> Clause 7.2 (also refer to EIA-861 Sec 3.2.2.1)
                The DTD offset can also be used to locate any over-scan or audio support information from the extension block, 
                should there be insufficient space in the EDID base block. 
                When the DTD offset = 00h, that data is in the CEA Timing Extension Block, 
                otherwise DTD offset points to where EDID defines the start of the first DTD or DTD1 (see also Clause 7.4.2).
            */
            if (!hasNonDtdData && !hasDetailedTimings)
            {
                dataList.Add(0x00);
            }
            else if (hasNonDtdData && !hasDetailedTimings)
            {
                // The offset points past the data blocks, which start at byte 4, even when no DTD
                // follows.
                dataList.Add((byte)(4 + NonDtdData.RawData.Count()));
            }
            else
            {
                //Start of First DetailedTiming will be after NonDtdData
                dataList.Add((byte)(4 + (hasNonDtdData ? NonDtdData.RawData.Count() : 0)));
            }
            /*Byte 03:	CEA miscellaneous support: bits [7,6,5,4,3..0]
             * Bit [7]:
                Value = 1 The Monitor supports underscan.

             * Bit [6] :
                Value = 1 The Monitor supports basic audio (meaning 2-channel, 32, 44.1, 48 kHz, PCM).
                
             * Bits [5,4]
                Value                       Values
                0                           Reserved
                1                           The Monitor supports YCbCr 4:4:4 in addition to RGB. 
             * Bits [3..0] (only if DTD's are supported)  
             *   Count of how many native DTDs (ones with the 'pref' bit set to 1)
             *   Total number of DTDs in the extension block
             *   00h - No DTD’s present in the Data Block Collection/ Block B
             */
            var b = (byte)0;
            //Set flags
            if (UnderScanSupported) b |= 0x80;
            if (BasicAudioSupported) b |= 0x40;
            if (YCbCr444Supported) b |= 0x20;
            if (YCbCr422Supported) b |= 0x10;
            // The native count is ORed in as is; a value above 15 would also set the flag bits.
            if (hasDetailedTimings) b |= NativeTimingsCount;
            dataList.Add(b);
            /*
             * NON DTD DATA SEGMENT
             *  0 - 115	Bytes	These are collections of E-EDID data blocks. 
                                These collections describe other Sink Device capabilities and attributes, 
                                such as Audio, Speaker Allocation, Vendor Specific Data blocks, etc.
             */
            if (hasNonDtdData)
            {
                dataList.AddRange(NonDtdData.RawData);
            }
            /*
             * DETAILED TIMING DATA SEGMENT
             */
            if (hasDetailedTimings)
            {
                foreach (var block in DetailedTimings)
                {
                    dataList.AddRange(block.RawDescriptorBlock);
                }
            }

            // Zeros pad the block to 127 bytes and byte 127 takes the checksum. If the parts are
            // longer than 127 bytes, ToArray gives more than 128 and ToString then reports an
            // invalid format.
            while (dataList.Count() < 127)
                dataList.Add(0x00);

            dataList.Add(Checksum.CalculateChecksum(dataList));
            RawData = dataList.ToArray();
        }

        /// <summary>
        /// The Point of it :-) serialize the CEA to a string 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Any length other than 128 is rejected because the table below indexes up to byte
            // 127.
            if (RawData == null || RawData.Count() != 128)
                return "Invalid Edid Format";

            var builder = new StringBuilder();
            builder.AppendLine("EDID Block 1, Bytes 128-255");
            builder.AppendLine("Block Type: CEA EDID Timing Extension");
            builder.AppendLine("         0   1   2   3   4   5   6   7   8   9");
            builder.AppendLine("      ________________________________________");

            var idx = 0;
            var chunkLength = 10;
            while (idx < 128)
            {
                builder.Append(
                    string.Format("{0,3}  |  {1}  {2}  {3}  {4}  {5}  {6}  {7}  {8}",
                            idx.ToString("D"),
                            RawData[idx].ToString("X2"), RawData[idx + 1].ToString("X2"), RawData[idx + 2].ToString("X2"),
                            RawData[idx + 3].ToString("X2"), RawData[idx + 4].ToString("X2"), RawData[idx + 5].ToString("X2"),
                            RawData[idx + 6].ToString("X2"), RawData[idx + 7].ToString("X2")
                        )
                    );
                // The last row starts at index 120 and holds only eight bytes, so bytes 8 and 9
                // are printed only for rows that start before 120.
                if (idx < 120)
                {
                    builder.Append(
                        string.Format("  {0}  {1}",
                            RawData[idx + 8].ToString("X2"), RawData[idx + 9].ToString("X2")
                        )
                    );
                }
                builder.AppendLine();
                idx += chunkLength;
            }
            builder.AppendLine();
            return builder.ToString();
        }


    }
}
