using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// FreescaleHelper as a user runs it: GenerateMcf and ValidateMcf through Main.
    /// </summary>
    public class FreescaleHelperTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "fsh_" + Guid.NewGuid().ToString("N"));

        public FreescaleHelperTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// The S19 count byte covers the two address bytes, the data and the checksum. The checksum
        /// is the low byte of the complemented sum. Example: 07 80 00 11 22 33 44 adds up to 0x131,
        /// and its complement gives CE.
        /// </summary>
        private static string Record(string type, int address, params byte[] data)
        {
            var bytes = new[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            byte sum = (byte)~bytes.Aggregate(0, (a, b) => a + b);
            return type + string.Concat(bytes.Select(b => b.ToString("X2"))) + sum.ToString("X2");
        }

        /// <summary>
        /// The image holds four data bytes at dataAddress and the reset vector 0x8000 at 0xFFFE.
        /// The S9 terminator can be left out to test the error.
        /// </summary>
        private string WriteS19(bool terminated, int dataAddress = 0x8000)
        {
            var lines = new StringBuilder();
            lines.Append(Record("S1", dataAddress, 0x11, 0x22, 0x33, 0x44)).Append("\r\n");
            lines.Append(Record("S1", 0xFFFE, 0x80, 0x00)).Append("\r\n");
            if (terminated)
                lines.Append(Record("S9", 0x8000)).Append("\r\n");
            string path = Path.Combine(_Folder, "image.s19");
            File.WriteAllText(path, lines.ToString());
            return path;
        }

        /// <summary>
        /// Main prints its result to the console. Console.Out is put back even when Main throws.
        /// </summary>
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                global::FreescaleHelper.FreescaleHelper.Main(args);
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        [Fact]
        public void GenerateMcfWritesTheVersionTheDataAndTheBootloaderTable()
        {
            string mcf = Path.Combine(_Folder, "out.mcf");
            string output = Run("GenerateMcf", WriteS19(true), mcf, "07", "01", "02", "0123");

            Assert.Contains("successfully generated", output);
            string text = File.ReadAllText(mcf);
            Assert.Contains("PRODUCT 07\r\nV.MAJOR 01\r\nV.MINOR 02\r\nV.BUILD 0123", text);
            Assert.Contains("SB 03 45 80 00\r\n", text);
            // In the MCF record the count covers the command, the address and the data: 1 + 2 + 1
            // + 4 = 08.
            Assert.Contains("SB 08 57 80 00 04 11 22 33 44\r\n", text);
            // The reset vector at 0xFFFE lands at the end of the bootloader table, 0xFBC0..0xFBFF.
            Assert.Contains("SB 03 45 FB C0\r\n", text);
            // The table is 0x40 bytes long, with 0x3E bytes of FF before the vector 80 00. The
            // count is 1 + 2 + 1 + 0x40 = 0x44.
            Assert.Contains("SB 44 57 FB C0 40 " + string.Concat(Enumerable.Repeat("FF ", 0x3E)) + "80 00\r\n", text);
            // The vector is not also written in the block at its own address.
            Assert.DoesNotContain("57 FF C0", text);
            Assert.Contains("CHECKSUM ", text);
            Assert.Contains("successfully validated", Run("ValidateMcf", mcf));
        }

        [Fact]
        public void GenerateMcfWithoutVersionUsesTheBlankVersion()
        {
            string mcf = Path.Combine(_Folder, "out.mcf");
            Run("GenerateMcf", WriteS19(true), mcf);

            Assert.Contains("PRODUCT FF\r\nV.MAJOR FF\r\nV.MINOR FF\r\nV.BUILD FFFF", File.ReadAllText(mcf));
        }

        [Fact]
        public void ValidateMcfReportsAChangedByteAsCorrupted()
        {
            string mcf = Path.Combine(_Folder, "out.mcf");
            Run("GenerateMcf", WriteS19(true), mcf, "07", "01", "02", "0123");
            // A single data byte is changed while the stored checksum stays as it was.
            File.WriteAllText(mcf, File.ReadAllText(mcf).Replace("80 00 04 11 22", "80 00 04 11 23"));

            Assert.Contains("is corrupted", Run("ValidateMcf", mcf));
        }

        [Fact]
        public void GenerateMcfErasesEveryFlashBlockItWritesTo()
        {
            string mcf = Path.Combine(_Folder, "out.mcf");
            // The four data bytes start two bytes before 0x8200, so they are split into two
            // writes, each with its own erase.
            Run("GenerateMcf", WriteS19(true, 0x81FE), mcf);

            // 0x81FE..0x8201 lies in two 0x200-byte erase blocks.
            string text = File.ReadAllText(mcf);
            Assert.Contains("SB 03 45 81 FE\r\nRB 01 FC\r\nSB 06 57 81 FE 02 11 22\r\n", text);
            Assert.Contains("SB 03 45 82 00\r\nRB 01 FC\r\nSB 06 57 82 00 02 33 44\r\n", text);

            // Data at 0xFF00, near the top of memory, is still accepted.
            File.WriteAllText(Path.Combine(_Folder, "top.s19"), Record("S1", 0xFF00, 0x01, 0x02) + "\r\n" + Record("S9", 0) + "\r\n");
            Assert.Contains("successfully generated", Run("GenerateMcf", Path.Combine(_Folder, "top.s19"), mcf));
            Assert.Contains("SB 06 57 FF 00 02 01 02\r\n", File.ReadAllText(mcf));
        }

        [Fact]
        public void ErrorsPrintTheMessageAndTheUsage()
        {
            string mcf = Path.Combine(_Folder, "out.mcf");

            // The output path is missing.
            string output = Run("GenerateMcf", WriteS19(true));
            Assert.Contains("Invalid number of arguments.", output);
            Assert.Contains("Freescale Helper Usage", output);

            Assert.Contains("S19 file not terminated.", Run("GenerateMcf", WriteS19(false), mcf));

            // Only the checksum byte differs from a valid record: CF instead of CE.
            File.WriteAllText(Path.Combine(_Folder, "bad.s19"), "S107800011223344CF\r\nS90380007C\r\n");
            Assert.Contains("Checksum mismatch in record at address 0x8000.", Run("GenerateMcf", Path.Combine(_Folder, "bad.s19"), mcf));

            // Data at 0x7000 fails CheckImage, and no output file is left behind.
            Assert.Contains("CheckImage failed.", Run("GenerateMcf", WriteS19(true, 0x7000), mcf));
            Assert.False(File.Exists(mcf));
        }
    }
}
