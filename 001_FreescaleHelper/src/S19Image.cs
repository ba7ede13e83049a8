using System;
using Microsoft.VisualBasic;

namespace FreescaleHelper
{
    /// <summary>
    /// Class for S19 Image
    /// </summary>
    public class S19Image
    {

        /// <summary>
        /// Once loaded, Data and Flag are parallel 64 KB arrays indexed by address. Flag 0 means
        /// unwritten, 1 means written by an S1 record, and 2 means a bootloader-table byte set by
        /// SetupVectorTable.
        /// </summary>
        public byte[] Data;
        public byte[] Flag;
        private uint _BootLoaderTable;

        /// <summary>
        /// Address of bootloader table
        /// </summary>
        public uint BootLoaderTable
        {
            get
            {
                return _BootLoaderTable;
            }
            set
            {
                _BootLoaderTable = value;
            }
        }
        private uint _InterruptTable;

        /// <summary>
        /// Address of interrup table
        /// </summary>
        public uint InterruptTable
        {
            get
            {
                return _InterruptTable;
            }
            set
            {
                _InterruptTable = value;
            }
        }
        private uint _MemStartB0;

        /// <summary>
        /// Start of memory
        /// </summary>
        public uint MemStartB0
        {
            get
            {
                return _MemStartB0;
            }
            set
            {
                _MemStartB0 = value;
            }
        }
        private uint _MemEndB0;

        /// <summary>
        /// End of memory
        /// </summary>
        public uint MemEndB0
        {
            get
            {
                return _MemEndB0;
            }
            set
            {
                _MemEndB0 = value;
            }
        }
        private uint _EraseBlockSize;

        /// <summary>
        /// Erase block size
        /// </summary>
        public uint EraseBlockSize
        {
            get
            {
                return _EraseBlockSize;
            }
            set
            {
                _EraseBlockSize = value;
            }
        }
        private uint _WriteBlockSize;

        /// <summary>
        /// Write block size
        /// </summary>
        public uint WriteBlockSize
        {
            get
            {
                return _WriteBlockSize;
            }
            set
            {
                _WriteBlockSize = value;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public S19Image()
        {
            Data = new byte[0];
            Flag = new byte[0];
            // With these defaults, the 0x40-byte area from 0xFFC0 to 0xFFFF is copied down to
            // 0xFBC0, and memory runs from 0x8000.
            BootLoaderTable = 0xFBC0;
            InterruptTable = 0xFFC0;
            MemStartB0 = 0x8000;
            MemEndB0 = 0xFFFF;
            EraseBlockSize = 0x200;
            WriteBlockSize = 0x40;
        }

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        public S19Image(uint uintBootLoaderTable, uint uintInterruptTable, uint uintMemStartB0, uint uintMemEndB0, uint uintEraseBlockSize, uint uintWriteBlockSize)
        {
            Data = new byte[0];
            Flag = new byte[0];
            BootLoaderTable = uintBootLoaderTable;
            InterruptTable = uintInterruptTable;
            MemStartB0 = uintMemStartB0;
            MemEndB0 = uintMemEndB0;
            EraseBlockSize = uintEraseBlockSize;
            WriteBlockSize = uintWriteBlockSize;
        }

        /// <summary>
        /// Load image from S19 string
        /// </summary>
        /// <param name="strS19File">Data</param>
        public void LoadFromS19String(string strS19File)
        {
            uint i;
            uint j;
            ulong s;
            try
            {
                // Lines are split on carriage return only. A following line feed stays at the
                // start of the next piece and is removed by the Trim below.
                string[] lines = strS19File.Split('\r');
                Data = new byte[0x10000];
                Flag = new byte[0x10000];
                // Clear buffer.
                int k = 0;
                // Every byte starts at 0xFF. Any unflagged gap that falls inside a write block is
                // therefore sent as 0xFF.
                do
                {
                    // Reset byte at location and mark it as unwritten.
                    Data[k] = 0xFF;
                    Flag[k] = 0;
                    // Next.
                    k += 1;
                }
                while (k <= 65535);
                // Process lines.
                foreach (string line in lines)
                {
                    var strLine = line;
                    // Process line.
                    if ((strLine = strLine.Trim()).StartsWith("S1"))
                    {
                        // Get byte count.
                        j = uint.Parse(strLine.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        // Get start address.
                        s = ulong.Parse(strLine.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
                        // Check sum.
                        i = j;
                        // The address high and low bytes are added to the running sum along with
                        // the count and data bytes.
                        i += uint.Parse(strLine.Substring(4, 2), System.Globalization.NumberStyles.HexNumber) & 0xFFu;
                        i += uint.Parse(strLine.Substring(6, 2), System.Globalization.NumberStyles.HexNumber) & 0xFFu;
                        // Process data.
                        int l = 0;
                        // The count covers the 2 address bytes, the data bytes and the 1 checksum
                        // byte, so there are j - 3 data bytes. For example, a count of 0x13 (19)
                        // gives 16 data bytes, with l running from 0 to 15.
                        var loopTo3 = (int)(j - 4L);
                        for (; l <= loopTo3; l++)
                        {
                            // Convert and save data.
                            Data[Convert.ToInt32((long)s + l)] = byte.Parse(strLine.Substring(8 + l * 2, 2), System.Globalization.NumberStyles.HexNumber);
                            // An address at or past 0x10000 throws here and is reported as a load
                            // error.
                            Flag[Convert.ToInt32((long)s + l)] = 1;
                            // Update checksum.
                            i = (uint)(i + Data[Convert.ToInt32((long)s + l)]);
                        }
                        // Compute and validate checksum.
                        if (((i + byte.Parse(strLine.Substring((int)(8L + ((long)j - 3L) * 2L), 2), System.Globalization.NumberStyles.HexNumber)) & 0xFFu) != 0xFFu)
                        {
                            throw new Exception("Checksum mismatch in record at address 0x" + Conversion.Hex(s).PadLeft(4, '0').ToUpper() + ".");
                        }
                    }
                    // Process line.
                    else if (strLine.StartsWith("S9"))
                    {
                        // Exit loop.
                        return;
                    }
                }
                // Only an S9 line ends loading normally, and any lines after it are ignored.
                // Records other than S1 and S9 are skipped.
                throw new Exception("S19 file not terminated.");
            }
            catch (Exception ex)
            {
                throw new Exception("LoadFromString Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Setup bootloader table : copy interrupt table into bootloader table
        /// </summary>
        public void SetupVectorTable()
        {
            bool bMask = default;
            uint i;
            uint j;
            try
            {
                // Copy interrupt table in bootloader table.
                j = BootLoaderTable;
                // Copies each 16-bit word from InterruptTable up to the top of memory. With the
                // defaults, the 32 words at 0xFFC0..0xFFFF land at 0xFBC0..0xFBFF. The loop ends
                // when i reaches 0x10000.
                for (i = InterruptTable; i <= 0xFFFE; i += 2u)
                {
                    Data[(int)j] = Data[(int)i];
                    Data[(int)j + 1] = Data[(int)i + 1];
                    j += 2;
                    // The copied area is flagged only if at least one interrupt word had both of
                    // its bytes written by the image.
                    if (Flag[(int)i] == 1 & Flag[(int)i + 1] == 1)
                        bMask = true;
                    // Mark cell as uninitialized.
                    Flag[(int)i] = 0;
                    // Clearing these flags leaves the interrupt table itself out of the script;
                    // only the copy in the bootloader table gets erased and written.
                    Flag[(int)i + 1] = 0;
                }

                // Mark jumps as bootable.
                if (bMask)
                {
                    // This equals j - 1, the last byte copied; with the defaults it is 0xFBFF.
                    var loopTo1 = (uint)(BootLoaderTable + (j - BootLoaderTable) - 1L);
                    for (i = BootLoaderTable; i <= loopTo1; i++)
                        Flag[(int)i] = 2;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SetupVectorTable Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Check that all written bytes lie inside the memory range
        /// </summary>
        /// <returns>True if image is valid</returns>
        public bool CheckImage()
        {
            try
            {
                uint i = 0;
                do
                {
                    // Only flag 1 is tested here, so bytes marked 2 by SetupVectorTable are not
                    // range-checked.
                    if (Flag[(int)i] == 1 && i < MemStartB0 | i >= MemEndB0)
                        return false;
                    i += 1u;
                }
                while (i <= 65535u);

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("CheckImage Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Generate Mcf file
        /// </summary>
        /// <param name="byteProduct">Product</param>
        /// <param name="byteMajor">Major version</param>
        /// <param name="byteMinor">Minor version</param>
        /// <param name="uintBuildNumber">Build number</param>
        /// <returns>Mcf content</returns>
        public string GenerateMcfString(byte byteProduct, byte byteMajor, byte byteMinor, ushort uintBuildNumber)
        {
            uint j;
            uint m;
            uint n;
            uint p;
            uint i;
            try
            {
                string strMcf = "# " + DateAndTime.Now.ToLongTimeString() + "\r\n";
                // Write script header
                strMcf = ScriptHeader() + "\r\n\r\n";
                // Set edit version
                strMcf = strMcf + ScriptVersion(byteProduct, byteMajor, byteMinor, uintBuildNumber) + "\r\n\r\n";
                // Hook to bootloader
                strMcf = strMcf + ScriptHookToBootloader() + "\r\n";
                strMcf = strMcf + ScriptSendAck() + "\r\n\r\n";
                // Search first erase block
                m = 0;
                // If no byte is flagged, this scan runs past the array and fails with an error.
                while (Flag[(int)m] == 0)
                {
                    // Next
                    m += 1u;
                }

                // Search last erase block
                n = 65536u;
                // n ends one past the last flagged byte.
                while (Flag[(int)(n - 1L)] == 0)
                {
                    // Next
                    n -= 1u;
                }

                // Process erase blocks
                for (p = m - m % EraseBlockSize; p < n; p += EraseBlockSize)
                {
                    // Search first byte to write in this erase block
                    j = p;
                    // Erase blocks step by EraseBlockSize starting from the erase block boundary at
                    // or below m, the first flagged address. Within each block, j moves to the
                    // first flagged byte and may run past the block end, in which case the block
                    // is skipped.
                    while (Flag[(int)j] == 0 & j < 65535L)
                    {
                        // Skip this byte
                        j += 1u;
                    }

                    // Search last byte to write in this erase block
                    i = Math.Min(p + EraseBlockSize, 65536u);
                    // i moves back to one past the last flagged byte of the block. For a block
                    // with nothing flagged, i ends at or below j.
                    while (Flag[(int)(i - 1L)] == 0 & i > 0L)
                    {
                        // Skip this byte
                        i -= 1u;
                    }

                    // Clamping to n keeps the final block from writing anything beyond the last
                    // flagged byte.
                    if (i > n)
                    {
                        // That's the end.
                        i = n;
                    }

                    // The erase command gets the first flagged address in the block, not p.
                    if (j < i)
                    {
                        // Erase erase block
                        strMcf = strMcf + ScriptEraseBlockCommand(j) + "\r\n";
                        strMcf = strMcf + ScriptWaitForAck() + "\r\n";
                        // Process write block in this erase block
                        while (j < i)
                        {
                            // Each write chunk is at most WriteBlockSize bytes. For example, j =
                            // 0x8000, i = 0x8050 and a block size of 0x40 give writes of 0x40
                            // bytes at 0x8000 and 0x10 bytes at 0x8040.
                            m = j + WriteBlockSize;
                            if (i < m)
                            {
                                // That's the end.
                                strMcf = strMcf + ScriptWriteBlockCommand(j, i - j) + "\r\n";
                            }
                            else
                            {
                                // Write block
                                strMcf = strMcf + ScriptWriteBlockCommand(j, m - j) + "\r\n";
                            }

                            strMcf = strMcf + ScriptWaitForAck() + "\r\n";
                            // Next
                            j += WriteBlockSize;
                        }

                        strMcf += "\r\n";
                    }
                }

                // Terminate script
                strMcf = strMcf + ScriptUnhookFromBootloader() + "\r\n";
                // The checksum covers every line written so far and is padded to at least four hex
                // digits.
                strMcf = strMcf + "\r\nCHECKSUM " + Conversion.Hex(ComputeCheckSum(strMcf)).PadLeft(4, '0') + "\r\n";
                return strMcf;
            }
            catch (Exception ex)
            {
                throw new Exception("ProcessToString Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Print hex byte
        /// </summary>
        /// <param name="uintByte">Byte</param>
        /// <returns>String</returns>
        private string HexByte(uint uintByte)
        {
            // Only the low 8 bits are printed, as two upper-case hex digits.
            return Conversion.Hex(uintByte & 0xFFL).PadLeft(2, '0').ToUpper();
        }

        /// <summary>
        /// Print hex word
        /// </summary>
        /// <param name="uintWord">Word</param>
        /// <returns>String</returns>
        private string HexWord(uint uintWord)
        {
            // Prints the low 16 bits as two bytes, high byte first; 0xFBC0 becomes "FB C0".
            return (Conversion.Hex((uintWord & 0xFF00L) >> 8).PadLeft(2, '0') + " " + Conversion.Hex(uintWord & 0xFFL).PadLeft(2, '0')).ToUpper();
        }

        /// <summary>
        /// Print script header as comments.
        /// </summary>
        /// <returns>String</returns>
        private string ScriptHeader()
        {
            return "# Date and time    : " + DateAndTime.Now.ToLongDateString() + ", " + DateAndTime.Now.ToLongTimeString() + "\r\n# Input file type  : S19\r\n# Bootloader table : 0x" + Conversion.Hex(BootLoaderTable).PadLeft(4, '0').ToUpper() + "\r\n# Interrupt table  : 0x" + Conversion.Hex(InterruptTable).PadLeft(4, '0').ToUpper() + "\r\n# Memory start     : 0x" + Conversion.Hex(MemStartB0).PadLeft(4, '0').ToUpper() + "\r\n# Memory end       : 0x" + Conversion.Hex(MemEndB0).PadLeft(4, '0').ToUpper() + "\r\n# Erase block size : 0x" + Conversion.Hex(EraseBlockSize).PadLeft(4, '0').ToUpper() + "\r\n# Write block size : 0x" + Conversion.Hex(WriteBlockSize).PadLeft(4, '0').ToUpper();
        }

        /// <summary>
        /// Print version
        /// </summary>
        /// <param name="byteProduct">Product</param>
        /// <param name="byteMajor">Major version</param>
        /// <param name="byteMinor">Minor version</param>
        /// <param name="uintBuildNumber">Build</param>
        /// <returns>Version string</returns>
        private string ScriptVersion(byte byteProduct, byte byteMajor, byte byteMinor, ushort uintBuildNumber)
        {
            return "PRODUCT " + HexByte(byteProduct) + "\r\nV.MAJOR " + HexByte(byteMajor) + "\r\nV.MINOR " + HexByte(byteMinor) + "\r\nV.BUILD " + Conversion.Hex(uintBuildNumber).PadLeft(4, '0');
        }

        /// <summary>
        /// Return Hook to bootloader script
        /// </summary>
        /// <returns>String</returns>
        private string ScriptHookToBootloader()
        {
            return "DO SB 15 16 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B 1B\r\nUNTIL RB 01 FC";
        }

        /// <summary>
        /// Return unhook from bootloader script
        /// </summary>
        /// <returns>String</returns>
        private string ScriptUnhookFromBootloader()
        {
            return "SB 01 51";
        }

        /// <summary>
        /// Return erase block command
        /// </summary>
        /// <param name="uintAddress">Address</param>
        /// <returns>String</returns>
        private string ScriptEraseBlockCommand(uint uintAddress)
        {
            return "SB 03 45 " + HexWord(uintAddress);
        }

        /// <summary>
        /// Return waitfor ACK command
        /// </summary>
        /// <returns>String</returns>
        private string ScriptWaitForAck()
        {
            return "RB 01 FC";
        }

        /// <summary>
        /// Return Send ACK command
        /// </summary>
        /// <returns>String</returns>
        private string ScriptSendAck()
        {
            return "SB 01 FC";
        }

        /// <summary>
        /// Return write block command
        /// </summary>
        /// <param name="uintAddress">Address</param>
        /// <param name="uintLength">Lenght</param>
        /// <returns>String</returns>
        private string ScriptWriteBlockCommand(uint uintAddress, uint uintLength)
        {
            // The first byte is the data length plus 4; for 0x40 data bytes the line starts "SB 44
            // 57". HexByte keeps only 8 bits, so a length above 0xFB wraps around.
            string value = "SB " + HexByte((uint)(uintLength + 4L)) + " 57 " + HexWord(uintAddress) + " " + HexByte(uintLength);
            uint i;
            var loopTo = (uint)(uintAddress + uintLength - 1L);
            for (i = uintAddress; i <= loopTo; i++)
                value = value + " " + HexByte(Data[(int)i]);
            return value;
        }

        /// <summary>
        /// Compute sum of image byte presents in image.
        /// </summary>
        /// <returns>Computed sum.</returns>
        private long ComputeSum()
        {
            uint uintSum = default;
            int i = 0;
            do
            {
                // Each written byte also adds its address to the sum, so the same byte value at
                // different addresses counts differently; the uint sum wraps modulo 2^32.
                uintSum += (uint)(Data[i] + Flag[i] * i);
                i += 1;
            }
            while (i <= 65535);
            return (long)uintSum;
        }

        /// <summary>
        /// Compute checksum
        /// </summary>
        /// <param name="strMcfFile">String</param>
        /// <returns>Computed checksum</returns>
        public static ushort ComputeCheckSum(string strMcfFile)
        {
            try
            {
                // The sum starts at 0xFFFFFFFF and subtracts the character code of every non-space
                // character on counted lines. Blank lines, comment lines, CHECKSUM lines, spacing
                // and letter case do not change the result. For example, "SB 01 51" subtracts the
                // codes of S, B, 0, 1, 5 and 1.
                uint cs = 0xFFFFFFFFu;
                foreach (string line in strMcfFile.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var strLine = line;
                    strLine = strLine.Trim().ToUpper();
                    if (strLine != "" && !strLine.StartsWith("#") && !strLine.StartsWith("CHECKSUM"))
                    {
                        foreach (var strElement in strLine.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var strHEX = strElement.Trim();
                            var loopTo = strHEX.Length - 1;
                            for (int i = 0; i <= loopTo; i++)
                            {
                                // Subtraction wraps around below zero, and only the low 16 bits
                                // are returned.
                                cs = (uint)(cs - Strings.Asc(strHEX[i]));
                            }
                        }
                    }
                }
                return (ushort)(cs & 0xFFFFul);
            }
            catch (Exception ex)
            {
                throw new Exception("ComputeCheckSum Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Validate checksum
        /// </summary>
        /// <param name="strMcfFile">String</param>
        /// <param name="uintCheckSum">Checksum</param>
        /// <returns>True if checksum is validated</returns>
        public static bool ValidateCheckSum(string strMcfFile, ushort uintCheckSum)
        {
            return ComputeCheckSum(strMcfFile) == uintCheckSum;
        }

    }
}
