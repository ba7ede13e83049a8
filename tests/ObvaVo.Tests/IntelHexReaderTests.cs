using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVo.VgaModule;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The VGA firmware files (isp driver and flash image) as VgaVideoModule.UploadFlashDriver
    /// reads them through IntelHexReader.
    /// </summary>
    public class IntelHexReaderTests : IDisposable
    {
        private readonly string _File = Path.Combine(Path.GetTempPath(), "vga_" + Guid.NewGuid().ToString("N") + ".hex");

        public void Dispose()
        {
            File.Delete(_File);
        }

        /// <summary>
        /// The Intel HEX checksum is the two's complement of the byte sum. Example: an end record
        /// 00 00 00 01 adds up to 01, giving FF.
        /// </summary>
        private static string Record(int type, int address, params byte[] data)
        {
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToArray();
            byte sum = (byte)-bytes.Sum(b => b);
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + sum.ToString("X2");
        }

        private List<string> Parse(params string[] lines)
        {
            File.WriteAllLines(_File, lines);
            var seen = new List<string>();
            new IntelHexReader(_File).Parse(
                (addr, data) => seen.Add(string.Format("flash {0:X8} {1}", addr, BitConverter.ToString(data))),
                (addr, data) => seen.Add(string.Format("ram {0:X4} {1}", addr, BitConverter.ToString(data))),
                (percent, message) => { });
            return seen;
        }

        [Fact]
        public void DataBeforeAnExtendedAddressGoesToRamAndAfterItToFlashAtTheFullAddress()
        {
            // The first record is read before any extended address, so it goes to ram at its
            // 16-bit address. Type 4 sets the upper 16 bits to 0x0001, giving 0x00012000. Type 2
            // segment 0x1000 shifted by four gives 0x10000, and + 4 gives 0x00010004. The type 1
            // end record stops the reading, so the data at 0x3000 never arrives.
            var seen = Parse(
                Record(0, 0x0100, 0x02, 0x10, 0x00),
                Record(4, 0, 0x00, 0x01),
                Record(0, 0x2000, 0xAA, 0xBB),
                Record(2, 0, 0x10, 0x00),
                Record(0, 0x0004, 0xCC),
                Record(1, 0),
                Record(0, 0x3000, 0xDD));

            Assert.Equal(new[] { "ram 0100 02-10-00", "flash 00012000 AA-BB", "flash 00010004 CC" }, seen);
        }
    }
}
