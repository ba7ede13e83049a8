/*
 * Bit and byte helpers that split integers into nibbles, bytes and bit fields, plus two CRC-16
 * routines over the 0x1021 polynomial. QuabeRex.CRC16 shifts each byte through the register one
 * bit at a time. Crc16Ccitt builds a 256-entry lookup table once in its constructor and then
 * consumes one whole byte per step.
 */
using System;
using System.Linq;
using System.Text;

namespace ObvaVo
{
    public static class QuabeRex
    {

        /// <summary>
        /// Truncates toward zero: position 1 of total 3 gives 33.33, returned as 33.
        /// </summary>
        public static int FindPercentInt(int position, int total)
        {
            return (int)((double)position / (double)total * 100d);
        }

        /// <summary>
        /// Low and high nibble of a byte: 0xA7 yields 0x7 here and 0xA from ByteMSB.
        /// </summary>
        internal static byte ByteLSB(byte val)
        { return (byte)(val & 0x0F); }
        internal static byte ByteMSB(byte val)
        { return (byte)((val & 0xF0) >> 4); }

        /// <summary>
        /// Extracts count bits starting at bit offset: b = 0b10110100 with offset 2 and count 3
        /// gives 0b101 = 5.
        /// </summary>
        internal static byte GetSubByte(byte b, int offset, int count)
        {
            return (byte)((b >> offset) & ((1 << count) - 1));
        }

        /// <summary>
        /// Clears the field, then ORs in value masked to count bits, so any higher bits of value
        /// are dropped: b = 0xFF, offset 4, count 2, value 1 gives 0xCF | 0x10 = 0xDF.
        /// </summary>
        internal static byte SetSubByte(byte b, int offset, int count, byte value)
        {
            return (byte)((b & ~(((1 << count) - 1) << offset)) | ((value << offset) & (((1 << count) - 1) << offset)));
        }


        internal static short GetSubShort(short b, int offset, int count)
        {
            return (short)((b >> offset) & ((1 << count) - 1));
        }


        internal static int GetSubInt(int b, int offset, int count)
        {
            return (int)((b >> offset) & ((1 << count) - 1));
        }

        internal static byte LSB(short val)
        { return (byte)(val); }
        internal static byte MSB(short val)
        { return (byte)(val >> 8); }

        /// <summary>
        /// These four helpers return the bytes of an int from low to high: 0x11223344 yields 0x44,
        /// 0x33, 0x22, 0x11.
        /// </summary>
        internal static byte LLSB(int val)
        { return (byte)(val); }
        internal static byte MLSB(int val)
        { return (byte)((val >> 8)); }
        internal static byte LMSB(int val)
        { return (byte)((val >> 16)); }
        internal static byte MMSB(int val)
        { return (byte)((val >> 24)); }


        internal static short ToShort(byte MSB, byte LSB)
        { return ConversionHelper.ByteArrayToInt16(new byte[] { MSB, LSB }); }


        /// <summary>
        /// Feeds bytes in array order, most significant bit first, with the register starting at
        /// 0x1021 rather than zero; an empty array returns that starting value.
        /// </summary>
        public static ushort CRC16(byte[] binData)
        {
            int len = binData.Count();
            int pos = 0;
            byte dX;
            ushort CrcX = 0x1021;
            while (len > 0)
            {
                byte data = binData[pos++];
                for (int i = 8; i > 0; i--)
                {
                    // Bit 7 of dX is the incoming data bit XORed with the register's top bit; when
                    // it is set, the shifted register takes the polynomial.
                    dX = (byte)(data ^ (CrcX >> 8));
                    CrcX <<= 1;
                    if (((byte)dX & 0x80) != 0)
                    {
                        CrcX ^= 0x1021;//CCITT
                    }
                    data <<= 1;
                }
                len--;
            }
            return CrcX;
        }
    }

    public class Crc16Ccitt
    {
        /// <summary>
        /// 4129 is 0x1021, the same polynomial QuabeRex.CRC16 uses.
        /// </summary>
        const ushort poly = 4129;
        ushort initialValue;
        ushort[] table = new ushort[256];

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The table index is the register's high byte XORed with the next input byte, and
                // the cast cuts the int-wide shift back to 16 bits.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // BitConverter emits the two bytes in the platform's byte order, low byte first on
            // little-endian machines.
            return BitConverter.GetBytes(crc);
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            // Entry i is the register produced by shifting byte i, placed in the high half,
            // through eight steps that start from a zero register.
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }
    }
}
