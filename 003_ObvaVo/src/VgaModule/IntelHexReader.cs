using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ObvaVo.VgaModule
{
    /// <summary>
    /// Reads an Intel HEX file (":LLAAAATT data CC" records). Data records that follow an
    /// extended address record (02 or 04) are flash data at their full address; the others are
    /// RAM data at their 16-bit address.
    /// </summary>
    public class IntelHexReader
    {
        public string FileName { get; private set; }
        public bool CancellationPending { get; set; }

        public IntelHexReader(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Calls flashData or ramData for each data record and progress each time the percentage
        /// of lines read changes. A bad line or checksum throws before its record is handed on.
        /// </summary>
        public void Parse(Action<uint, byte[]> flashData, Action<uint, byte[]> ramData, Action<int, string> progress)
        {
            string[] lines = File.ReadAllLines(FileName);
            uint baseAddress = 0;
            bool extended = false;
            int lastPercent = -1;

            for (int i = 0; i < lines.Length && !CancellationPending; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                    continue;

                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    throw new InvalidDataException(string.Format("{0} line {1}: not an Intel HEX record", FileName, i + 1));

                byte[] record = new byte[(line.Length - 1) / 2];
                for (int j = 0; j < record.Length; j++)
                    record[j] = byte.Parse(line.Substring(1 + j * 2, 2), NumberStyles.HexNumber);

                int count = record[0];
                if (record.Length != count + 5)
                    throw new InvalidDataException(string.Format("{0} line {1}: wrong record length", FileName, i + 1));

                // The sum of all the bytes of a record, checksum included, is 0 modulo 256.
                if ((record.Sum(b => (int)b) & 0xFF) != 0)
                    throw new InvalidDataException(string.Format("{0} line {1}: checksum error", FileName, i + 1));

                uint address = (uint)((record[1] << 8) | record[2]);
                byte[] data = new byte[count];
                Array.Copy(record, 4, data, 0, count);

                switch (record[3])
                {
                    case 0x00:
                        if (extended)
                            flashData(baseAddress + address, data);
                        else
                            ramData(address, data);
                        break;
                    case 0x01:
                        return;
                    case 0x02:
                        baseAddress = (uint)((data[0] << 8) | data[1]) << 4;
                        extended = true;
                        break;
                    case 0x04:
                        baseAddress = (uint)((data[0] << 8) | data[1]) << 16;
                        extended = true;
                        break;
                }

                int percent = (i + 1) * 100 / lines.Length;
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    progress(percent, string.Format("{0}: line {1} of {2}", Path.GetFileName(FileName), i + 1, lines.Length));
                }
            }
        }
    }
}
