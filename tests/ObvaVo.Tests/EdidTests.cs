using System;
using System.Linq;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The EDID editor's model: parse, generate, DAT text, and what it refuses.
    /// </summary>
    public class EdidTests
    {
        private static byte[] Descriptor(byte tag, string text)
        {
            var block = new byte[18];
            block[3] = tag;
            var ascii = System.Text.Encoding.ASCII.GetBytes(text);
            Array.Copy(ascii, 0, block, 5, ascii.Length);
            return block;
        }

        /// <summary>
        /// A 256-byte EDID: base block (vendor SYD, 1920x1080 detailed timing, range limits, monitor
        /// name, serial number) and a CEA extension holding one 640x480 detailed timing.
        /// </summary>
        private static byte[] MakeEdid()
        {
            var edid = new byte[256];
            new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x4F, 0x24, 0x34, 0x12, 0x01, 0x02, 0x03, 0x04, 10, 30, 1, 3,
                0x80, 60, 34, 120, 0x0A, 0xEE, 0x91, 0xA3, 0x54, 0x4C, 0x99, 0x26, 0x0F, 0x50, 0x54, 0x21, 0x08, 0x00,
                0x81, 0xC0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }.CopyTo(edid, 0);
            new byte[] { 0x02, 0x3A, 0x80, 0x18, 0x71, 0x38, 0x2D, 0x40, 0x58, 0x2C, 0x45, 0x00, 0x56, 0x50, 0x21, 0x00, 0x00, 0x1E }.CopyTo(edid, 54);
            new byte[] { 0, 0, 0, 0xFD, 0, 56, 75, 30, 83, 15, 0x00, 0x0A, 0, 0, 0, 0, 0, 0 }.CopyTo(edid, 72);
            Descriptor(0xFC, "SYDA TEST\n   ").CopyTo(edid, 90);
            Descriptor(0xFF, "A1B2C3\n      ").CopyTo(edid, 108);
            edid[126] = 1;
            edid[127] = Checksum.CalculateChecksum(edid, 0, 126);

            new byte[] { 0x02, 0x03, 0x04, 0xF1 }.CopyTo(edid, 128);
            // 32.12 MHz: a clock that the 10 kHz conversion must not round down
            new byte[] { 0x8C, 0x0C, 0x80, 0xA0, 0x20, 0xE0, 0x2D, 0x10, 0x10, 0x60, 0xA2, 0x00, 0, 0, 0, 0, 0, 0x18 }.CopyTo(edid, 132);
            edid[255] = Checksum.CalculateChecksum(edid, 128, 254);
            return edid;
        }

        [Fact]
        public void ParsesVendorTimingsNameAndRangeLimits_AndWritesTheSameBytesBack()
        {
            byte[] raw = MakeEdid();
            var edid = new Edid(raw);
            edid.Parse();

            Assert.True(edid.IsValid);
            EdidBaseBlock b = edid.BaseBlock;
            Assert.Equal("SYD", b.ManufacturerID);
            Assert.Equal("3412", b.ProductCode);
            Assert.Equal(2020, b.YearManuf);
            Assert.Equal("1.3", b.EdidVersion);
            Assert.Equal(4, b.DescriptorBlocks.Count);
            var timings = ((DetailedTimingBlock)b.DescriptorBlocks[0]).Timings;
            Assert.Equal(1920, timings.Hactive);
            Assert.Equal(1080, timings.Vactive);
            Assert.Equal(2200, timings.Htotal);
            Assert.Equal(1125, timings.Vtotal);
            Assert.Equal(148.5, timings.PClk);
            Assert.Equal(60.0, timings.Vfreq, 6);
            var range = (MonitorRangeLimitsBlock)b.DescriptorBlocks[1];
            Assert.Equal(new[] { 56, 75, 30, 83, 150 }, new[] { range.MinVFreq, range.MaxVFreq, range.MinHFreq, range.MaxHFreq, range.MaxPixelClock });
            Assert.Equal("SYDA TEST", ((MonitorNameBlock)b.DescriptorBlocks[2]).MonitorName.TrimEnd());
            Assert.Equal("A1B2C3", ((SerialnumberBlock)b.DescriptorBlocks[3]).SerialNumber.TrimEnd());
            Assert.Equal(640, edid.CeaBlock.DetailedTimings.Single().Timings.Hactive);

            edid.Generate();
            Assert.Equal(raw, edid.RawEdid);
            Assert.Equal(0, edid.RawEdid.Take(128).Sum(x => x) % 256);
            Assert.Equal(0, edid.RawEdid.Skip(128).Sum(x => x) % 256);

            // Save to DAT and load it again, as the editor does
            edid.GenerateRawEdidString();
            Assert.Equal(raw, new Edid(edid.RawDataString).RawEdid);

            // An analog display (signal level 1.000/0.400 in bits 6-5, separate syncs), and a copy
            // of it parsed and written back as the editor's copy is
            raw[20] = 0x48;
            raw[127] = Checksum.CalculateChecksum(raw, 0, 126);
            var analog = new Edid(raw);
            analog.Parse();
            Assert.Equal(EdidBaseBlock.CBasicDisplayParameters.EVideoLevel.Level1_p4, analog.BaseBlock.BasicDisplayParameters.VideoLevel);
            var copy = new Edid(analog);
            copy.Parse();
            Assert.Equal(4, copy.BaseBlock.DescriptorBlocks.Count);
            copy.Generate();
            Assert.Equal(raw, copy.RawEdid);
        }

        [Fact]
        public void TimingWithZeroClockLowByteAndTallBlankingIsWrittenBack()
        {
            byte[] raw = MakeEdid();
            // 3840x2160, 384.00 MHz (0x9600), vertical blanking 1040 (0x410): 30 Hz
            new byte[] { 0x00, 0x96, 0x00, 0xA0, 0xF0, 0x70, 0x10, 0x84, 0x30, 0x20, 0x35, 0x00, 0xB8, 0x88, 0x21, 0x00, 0x00, 0x1A }.CopyTo(raw, 54);
            raw[127] = Checksum.CalculateChecksum(raw, 0, 126);

            var edid = new Edid(raw);
            edid.Parse();
            var timings = Assert.IsType<DetailedTimingBlock>(edid.BaseBlock.DescriptorBlocks[0]).Timings;
            Assert.Equal(3200, timings.Vtotal);
            Assert.Equal(30.0, timings.Vfreq, 6);
            edid.Generate();
            Assert.Equal(raw, edid.RawEdid);
        }

        [Fact]
        public void CeaDataBlocksWithoutTimingsAreWrittenBack()
        {
            byte[] raw = MakeEdid();
            Array.Clear(raw, 128, 128);
            // One audio descriptor (LPCM, 2 channels) and 32 video modes, in blocks of 31 and 1
            var data = new byte[] { 0x23, 0x09, 0x07, 0x07, 0x5F }
                .Concat(Enumerable.Range(1, 31).Select(i => (byte)i)).Concat(new byte[] { 0x41, 32 }).ToArray();
            new byte[] { 0x02, 0x03, (byte)(4 + data.Length), 0x40 }.CopyTo(raw, 128);
            data.CopyTo(raw, 132);
            raw[255] = Checksum.CalculateChecksum(raw, 128, 254);

            var edid = new Edid(raw);
            edid.Parse();
            Assert.Equal(32, edid.CeaBlock.NonDtdData.VideoDataList.Count);
            edid.Generate();
            Assert.Equal(raw, edid.RawEdid);
        }

        [Fact]
        public void BadChecksumIsNotCheckedOnLoad_AndIsRewrittenOnSave()
        {
            byte[] raw = MakeEdid();
            byte[] damaged = (byte[])raw.Clone();
            damaged[127] ^= 0x55;
            damaged[255] ^= 0x55;

            var edid = new Edid(damaged);
            edid.Parse();
            Assert.Equal("SYD", edid.BaseBlock.ManufacturerID);
            edid.Generate();
            Assert.Equal(raw, edid.RawEdid);
        }

        [Fact]
        public void ShortBlockOrBadHeaderIsRefused()
        {
            Assert.Throws<EdidException>(() => new Edid(new byte[100]));
            Assert.Throws<EdidException>(() => new Edid("  0  |  00  FF  FF  FF  FF  FF  FF  00" + Environment.NewLine));
            Assert.Throws<EdidException>(() => new EdidBaseBlock(new byte[127]));

            byte[] raw = MakeEdid();
            raw[1] = 0;
            var edid = new Edid(raw);
            Assert.False(edid.IsValid);
            Assert.Throws<EdidException>(() => edid.BaseBlock.Parse());
        }
    }
}
