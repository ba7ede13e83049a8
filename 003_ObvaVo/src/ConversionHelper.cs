/*
 * Converts between byte arrays, hex or decimal text, ASCII and UTF-16 strings, and 16-, 24-, 32-
 * and 64-bit integers through static methods that share one ASCII encoder. Integer packing and
 * unpacking put the most significant byte first unless an invert flag asks for the reverse order.
 * The text helpers build on each other: the IntNToBytesString helpers pack a value with the
 * integer packers and print it with BytesArrayToString, StringWithSpaceToInt32 parses with
 * StringToByteArray and then BytesToInt32, and the binary mode of Int32ToString goes through
 * IntToBinary. On malformed input some parsers throw and others return a fixed fallback value.
 */
namespace ObvaVo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    public class ConversionHelper
    {
        /// <summary>
        /// One ASCIIEncoding instance is shared by all the ASCII conversions; characters outside
        /// 0–127 are turned into the encoder's replacement character rather than raising an error.
        /// </summary>
        private static ASCIIEncoding Enc = new ASCIIEncoding();

        public static string BytesArrayToStringUnicode(byte[] data)
        {
            // A UnicodeEncoding built with no arguments reads UTF-16 little-endian; every NUL
            // character is then removed, so zero padding in a fixed-size buffer disappears from
            // the string, as does any embedded NUL.
            UnicodeEncoding u = new UnicodeEncoding();
            string s = u.GetString(data).Replace("\0", "");
            return s;
        }

        public static string BytesArrayToStringAscii(byte[] data)
        {
            return Enc.GetString(data);
        }

        /// <summary>
        /// The caller's array is replaced, not filled: the ref parameter ends up pointing at a new
        /// array holding one byte per character.
        /// </summary>
        public static void CharArrayToBytesArray(char[] charArray, ref byte[] bytesArray)
        {
            bytesArray = Enc.GetBytes(charArray);
        }

        /// <summary>
        /// A null target receives the newly encoded array. A target at least as long gets the bytes
        /// copied to its start, and its remaining bytes keep their values. A shorter target is left
        /// untouched. Example: "AB" written into {9,9,9,9} gives {0x41,0x42,9,9}.
        /// </summary>
        public static void StringAsciiToBytesArray(string userString, ref byte[] data)
        {
            byte[] bytesArray = Enc.GetBytes(userString.ToCharArray());
            if (data == null)
            {
                data = bytesArray;
            }
            else if (data.Count() >= bytesArray.Count())
            {
                bytesArray.CopyTo(data, 0);
            }
        }

        /// <summary>
        /// Convert a byte[] into a string
        /// using a bytes per line split served as a parameter
        /// </summary>
        /// <param name="data">byte array data</param>
        /// <param name="bytesPerLine">parameter for the splitting in new line</param>
        /// <param name="sizeToShow">Size of the data to take in account, 0 is for everything</param>
        /// <param name="fillingSpace">The spacing to insert between each bytes</param>
        public static string BytesArrayToString(byte[] data, int bytesPerLine, int sizeToShow = 0, string fillingSpace = " ")
        {
            // A null array yields an empty string rather than an exception.
            if (data == null)
            {
                return "";
            }
            string result = "";
            // With line splitting on, the result starts with a line break, so even the first byte
            // is preceded by fillingSpace; the Trim at the end removes that leading break, and the
            // separator too when it is whitespace.
            if (bytesPerLine > 0)
            {
                result = Environment.NewLine;
            }
            // a counts bytes from 1, so a % bytesPerLine hits zero after each full line, and a >=
            // sizeToShow stops the loop once sizeToShow bytes have been written.
            int a = 1;
            foreach (var b in data)
            {
                if (result != "")
                {
                    result += fillingSpace;
                }
                // Example: {0xAB,0x01,0x02} with bytesPerLine 0 gives "AB 01 02"; with sizeToShow
                // 2 it gives "AB 01".
                result += b.ToString("X2");
                if (bytesPerLine != 0 && (a % bytesPerLine) == 0)
                {
                    result += Environment.NewLine;
                }
                // A sizeToShow of 0 means no limit; a limit larger than the array prints the whole
                // array.
                if ((sizeToShow != 0) && (a >= sizeToShow))
                {
                    break;
                }
                a++;
            }
            // Trim strips only whitespace, which includes the line break left after a full final
            // line.
            result = result.Trim();
            return result;
        }

        public static string BytesArrayChunkToString(byte[] data, int chunkSize)
        {
            if (data == null)
            {
                return "";
            }
            string result = "";
            int a = 1;
            // Hex digits run together, with a space after every chunkSize bytes: {1,2,3,4,5} with
            // chunkSize 2 gives "0102 0304 05", and the trailing space left after an exact
            // multiple is trimmed. A chunkSize of 0 or less yields one unbroken string.
            foreach (var b in data)
            {
                result += b.ToString("X2");
                if ((chunkSize > 0) && ((a % chunkSize) == 0))
                {
                    result += " ";
                }
                a++;
            }
            result = result.Trim();
            return result;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte with no separator, e.g. {0x0A,0xFF} gives
        /// "0AFF". This method has no null check, so a null array throws NullReferenceException.
        /// </summary>
        public static string BytesArrayToStringNoSpace(byte[] data)
        {
            string result = "";
            foreach (var b in data)
            {
                result += b.ToString("X2");
            }
            return result;
        }

        public static byte[] Int16ToByteArray(short data)
        {
            // The high byte goes first (big-endian): 0x1234 gives {0x12,0x34}, and -2 gives
            // {0xFF,0xFE} because the shift keeps the sign.
            var low = (byte)data;
            var high = (byte)(data >> 8);
            return new byte[] { high, low };
        }

        public static byte[] UInt16ToByteArray(ushort data)
        {
            var low = (byte)data;
            var high = (byte)(data >> 8);
            return new byte[] { high, low };
        }

        /// <summary>
        /// By default the most significant byte comes first, and invert returns the least
        /// significant byte first: 0x01020304 gives {01,02,03,04}, or {04,03,02,01} inverted.
        /// </summary>
        public static byte[] Int32ToByteArray(int data, bool invert = false)
        {
            var b1 = (byte)data;
            var b2 = (byte)(data >> 8);
            var b3 = (byte)(data >> 16);
            var b4 = (byte)(data >> 24);
            if (invert)
            {
                return new byte[] { b1, b2, b3, b4 };
            }
            else
            {
                return new byte[] { b4, b3, b2, b1 };
            }
        }

        /// <summary>
        /// Uses the same byte order rules as Int32ToByteArray, for unsigned values.
        /// </summary>
        public static byte[] UInt32ToByteArray(uint data, bool invert = false)
        {
            var b1 = (byte)data;
            var b2 = (byte)(data >> 8);
            var b3 = (byte)(data >> 16);
            var b4 = (byte)(data >> 24);
            if (invert)
            {
                return new byte[] { b1, b2, b3, b4 };
            }
            else
            {
                return new byte[] { b4, b3, b2, b1 };
            }
        }

        /// <summary>
        /// Keeps only the low three bytes, most significant first, and drops the top byte without
        /// any error: 0x12345678 gives {0x34,0x56,0x78}.
        /// </summary>
        public static byte[] Int24ToByteArray(int data)
        {
            var b1 = (byte)data;
            var b2 = (byte)(data >> 8);
            var b3 = (byte)(data >> 16);
            return new byte[] { b3, b2, b1 };
        }

        /// <summary>
        /// Applies the same three-byte rule to an unsigned value.
        /// </summary>
        public static byte[] Int24ToByteArray(uint data)
        {
            var b1 = (byte)data;
            var b2 = (byte)(data >> 8);
            var b3 = (byte)(data >> 16);
            return new byte[] { b3, b2, b1 };
        }

        /// <summary>
        /// Requires exactly two bytes, read big-endian. The int sum is cast down to short
        /// (unchecked), so {0xFF,0xFE} gives -2. A null array makes Count() throw
        /// ArgumentNullException.
        /// </summary>
        public static short ByteArrayToInt16(byte[] data)
        {
            if (data.Count() != 2)
            {
                throw new ArgumentException("Byte array doesn't have a size of 2");
            }
            short res = (short)((data[0] << 8) + data[1]);
            return res;
        }

        /// <summary>
        /// Takes two bytes only, big-endian by default, and invertbytes reads them little-endian:
        /// {0x12,0x34} gives 0x1234, or 0x3412 inverted. The result is never negative.
        /// </summary>
        public static ushort ByteArrayToUInt16(byte[] data, bool invertbytes = false)
        {
            if (data.Count() != 2)
            {
                throw new ArgumentException("Byte array doesn't have a size of 2");
            }
            ushort res;
            if (invertbytes)
            {
                res = (ushort)((data[1] << 8) + data[0]);
            }
            else
            {
                res = (ushort)((data[0] << 8) + data[1]);
            }
            return res;
        }

        /// <summary>
        /// Only lengths 1 to 4 return a value, with the bytes read big-endian. An empty array and
        /// lengths 5 to 8 reach the final throw, and longer arrays hit the first one.
        /// </summary>
        public static int BytesToInt32(params byte[] data)
        {
            if (data.Count() < 0 || data.Count() > 8)
            {
                throw new ArgumentException("Byte array doesn't have a valid size.");
            }
            // A single byte is returned as 0–255.
            if (data.Count() == 1)
            {
                return data[0];
            }
            // Two bytes go through the signed 16-bit path, so {0xFF,0xFE} yields -2, not 65534;
            // StringWithSpaceToInt32 pads to four bytes to avoid this.
            if (data.Count() == 2)
            {
                return ByteArrayToInt16(data);
            }
            // Three bytes are never sign-extended: {0xFF,0xFF,0xFF} gives 16777215.
            if (data.Count() == 3)
            {
                int res24 = (data[0] << 16) + (data[1] << 8) + data[2];
                return res24;
            }
            // Four bytes fill all 32 bits, so a first byte of 0x80 or more gives a negative
            // result, e.g. {0xFF,0xFF,0xFF,0xFE} is -2.
            if (data.Count() == 4)
            {
                int res24 = (data[0] << 24) + (data[1] << 16) + (data[2] << 8) + data[3];
                return res24;
            }
            throw new ArgumentException("Byte array doesn't have a valid size.");
        }

        /// <summary>
        /// Works like BytesToInt32 but returns an unsigned value and lets the caller choose the
        /// byte order. For lengths 2 to 4, invert reads the bytes least significant first; for a
        /// single byte it has no effect. Only lengths 1 to 4 return a value.
        /// </summary>
        public static uint BytesToUInt32(byte[] data, bool invert = false)
        {
            if (data.Count() < 0 || data.Count() > 8)
            {
                throw new ArgumentException("Byte array doesn't have a valid size.");
            }
            if (data.Count() == 1)
            {
                return data[0];
            }
            if (data.Count() == 2)
            {
                return ByteArrayToUInt16(data, invert);
            }
            if (data.Count() == 3)
            {
                // Example: {0x01,0x02,0x03} gives 0x010203, or 0x030201 with invert.
                if (invert)
                {
                    uint res24 = ((uint)data[2] << 16) + ((uint)data[1] << 8) + (uint)data[0];
                    return res24;
                }
                else
                {
                    uint res24 = ((uint)data[0] << 16) + ((uint)data[1] << 8) + (uint)data[2];
                    return res24;
                }
            }
            if (data.Count() == 4)
            {
                if (invert)
                {
                    uint res24 = ((uint)data[3] << 24) + ((uint)data[2] << 16) + ((uint)data[1] << 8) + (uint)data[0];
                    return res24;
                }
                else
                {
                    uint res24 = ((uint)data[0] << 24) + ((uint)data[1] << 16) + ((uint)data[2] << 8) + (uint)data[3];
                    return res24;
                }
            }
            throw new ArgumentException("Byte array doesn't have a valid size.");
        }

        /// <summary>
        /// Requires exactly eight bytes, read big-endian. A first byte of 0x80 or more makes the
        /// result negative, and any other length throws ArgumentException.
        /// </summary>
        public static long BytesToLong(byte[] data)
        {
            if (data.Count() == 8)
            {
                long res = ((long)data[0] << 56) + (((long)data[1]) << 48) + (((long)data[2]) << 40) + (((long)data[3]) << 32) +
                (((long)data[4]) << 24) + ((long)data[5] << 16) + ((long)data[6] << 8) + data[7];
                return res;
            }
            throw new ArgumentException("Byte array doesn't have a valid size.");
        }

        /// <param name="data"></param>
        /// <param name="isHex">true if input data needs to parsed as hex value. False is parsed as decimal.</param>
        public static byte[] StringToByteArray(string data, bool isHex = true)
        {
            // Only a lowercase "0x" is stripped, wherever it appears, and this happens in decimal
            // mode as well; "0X12" stays four characters long and so falls under the length rule
            // below.
            data = data.Replace("0x", "");

            var bytesList = new List<byte>();
            var trimData = data.Trim();
            // Spaces, commas, periods and hyphens all separate bytes, and the empty parts left by
            // consecutive separators are skipped: "0x12, 0x34" becomes "12, 34", which splits into
            // "12", "" and "34" and gives {0x12,0x34}.
            var inputDataPerBytes = trimData.Split(new char[] { ' ', ',', '.', '-' });
            foreach (var bytesPart in inputDataPerBytes)
            {
                if (isHex)
                {
                    // 2 digit max per byte
                    if (bytesPart.Count() > 2)
                    {
                        // An over-long part does not throw. The whole result becomes a single zero
                        // byte, which cannot be told apart from parsing "0".
                        return new byte[] { 0 };
                    }
                    else if (bytesPart.Count() > 0)
                    {
                        // Non-hex characters make Convert.ToByte throw FormatException.
                        byte valueToAdd = Convert.ToByte(bytesPart, 16);
                        bytesList.Add(valueToAdd);
                    }
                }
                else
                {
                    // 3 digit max per byte
                    if (bytesPart.Count() > 3)
                    {
                        // Applies the same over-long rule to decimal parts, here with a limit of
                        // three digits.
                        return new byte[] { 0 };
                    }
                    else if (bytesPart.Count() > 0)
                    {
                        // A three-digit value above 255, such as "256", throws OverflowException,
                        // and non-digits throw FormatException.
                        byte valueToAdd = Convert.ToByte(bytesPart, 10);
                        bytesList.Add(valueToAdd);
                    }
                }
            }
            // Empty input, or input made only of separators, gives an empty array.
            return bytesList.ToArray();
        }

        /// <summary>
        /// Parses hex text with StringToByteArray, e.g. "12 34" gives 0x1234 = 4660. More than four
        /// bytes returns 0, and so does the single-zero-byte fallback for over-long parts.
        /// </summary>
        public static int StringWithSpaceToInt32(string data)
        {
            var arrayInput = new List<byte>(StringToByteArray(data));
            if (arrayInput.Count() > 4)
            {
                return 0;
            }
            // MSB check
            if (arrayInput.Count() < 4)
            {
                // Leading zero bytes are inserted until there are four, so BytesToInt32 always
                // takes its four-byte path: "FF FE" becomes {0,0,0xFF,0xFE} = 65534 rather than
                // the -2 its two-byte path would give. Empty input pads to 0, and parse exceptions
                // from StringToByteArray propagate.
                for (int i = arrayInput.Count(); i < 4; i++)
                {
                    arrayInput.Insert(0, 0);
                }
            }
            return BytesToInt32(arrayInput.ToArray());
        }

        /// <summary>
        /// Reads pairs of hex digits with no separators. An odd length gets a leading '0', so "ABC"
        /// becomes "0ABC" and gives {0x0A,0xBC}. Invalid digits throw, and empty input gives an
        /// empty array.
        /// </summary>
        public static byte[] StringNoSpaceToByteArray(string data)
        {
            var bytesList = new List<byte>();
            var trimData = data.Trim();
            if ((trimData.Count() % 2) != 0)
            {
                trimData = trimData.Insert(0, "0");
            }
            for (int i = 0; i < trimData.Count(); i += 2)
            {
                byte valueToAdd = Convert.ToByte(trimData.Substring(i, 2), 16);
                bytesList.Add(valueToAdd);
            }
            return bytesList.ToArray();
        }

        /// <summary>
        /// Any exception from StringNoSpaceToByteArray, including the one a null input causes,
        /// makes this return false with dataOut left null.
        /// </summary>
        public static bool TryStringNoSpaceToByteArray(string dataIn, out byte[] dataOut)
        {
            dataOut = null;
            try
            {
                dataOut = StringNoSpaceToByteArray(dataIn);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static string ZeroStringFromBytes(int iBytesCount)
        {
            // Uses two hex digits per byte: 3 gives the format "X6" and the string "000000".
            int p2 = 2 * iBytesCount;
            return (0).ToString("X" + p2.ToString());
        }

        public static byte MergeBytes(byte MSB, byte LSB)
        {
            // Keeps the low nibble of each argument, with MSB's nibble going to the high half: MSB
            // 0x1A and LSB 0x3B give 0xAB.
            return (byte)(((((MSB << 4) & 0xF0) | ((LSB) & 0x0F))));
        }

        public static void UnMergeBytes(byte value, out byte MSB, out byte LSB)
        {
            // Reverses MergeBytes: 0xAB gives MSB 0x0A and LSB 0x0B.
            MSB = (byte)((value & 0xF0) >> 4);
            LSB = (byte)(value & 0x0F);
        }

        public static string Int32ToBytesString(int value)
        {
            // A bytesPerLine of 0 gives a single space-separated line: 0x01020304 gives "01 02 03
            // 04"; the Int24 and Int16 variants print three and two bytes.
            return BytesArrayToString(Int32ToByteArray(value), 0);
        }

        public static string Int24ToBytesString(int value)
        {
            return BytesArrayToString(Int24ToByteArray(value), 0);
        }

        public static string Int16ToBytesString(short value)
        {
            return BytesArrayToString(Int16ToByteArray(value), 0);
        }

        /// <summary>
        /// Base 2 prints all 32 bits in space-separated groups of four through IntToBinary. Base 16
        /// prints uppercase hex without padding, so negative values show their two's complement,
        /// e.g. -1 as "FFFFFFFF". Every other base falls back to decimal. showBase adds "0b" or
        /// "0x" only in the first two cases.
        /// </summary>
        public static string Int32ToString(int value, int displayBase = 10, bool showBase = false)
        {
            string prefix = "";
            switch (displayBase)
            {
                // Binary
                case 2:
                    prefix = showBase ? "0b" : "";
                    return prefix + IntToBinary(value);
                // Hex
                case 16:
                    prefix = showBase ? "0x" : "";
                    return prefix + value.ToString("X");
                // Decimal and default
                case 10:
                default:
                    return value.ToString();
            }
        }

        public static string Int24ToString(int value, int displayBase = 10)
        {
            // Masking with 0xFFFFFF keeps the low 24 bits and makes the value non-negative, so -1
            // prints as 16777215 in decimal; no base prefix is ever added.
            return Int32ToString(value & 0xFFFFFF, displayBase);
        }

        /// <summary>
        /// Converts only a boxed byte, Int16 or Int32; any other type, such as long or uint,
        /// returns "00". The value is first printed as fixed-width hex (2, 4 or 8 digits) so that
        /// its leading zeros survive.
        /// </summary>
        public static string IntToBinary(object value, bool spaceBetweenBytes = true)
        {
            string byteToDisplay = "00";

            if (value is byte)
            {
                byteToDisplay = ((byte)value).ToString("X2");
            }
            else if (value is Int16)
            {
                byteToDisplay = ((Int16)value).ToString("X4");
            }
            else if (value is Int32)
            {
                byteToDisplay = ((Int32)value).ToString("X8");
            }
            else
            {
                return "00";
            }

            var sb = new StringBuilder();
            // Each hex digit expands to four bits, and spaceBetweenBytes puts a space between
            // those 4-bit groups: byte 0xA5 gives "1010 0101". The digits come from the X format,
            // so only uppercase letters need cases.
            foreach (char hex in byteToDisplay)
            {
                if ((spaceBetweenBytes) && (sb.Length > 0))
                {
                    sb.Append(" ");
                }
                switch (hex)
                {
                    case '0':
                        sb.Append("0000");
                        break;
                    case '1':
                        sb.Append("0001");
                        break;
                    case '2':
                        sb.Append("0010");
                        break;
                    case '3':
                        sb.Append("0011");
                        break;
                    case '4':
                        sb.Append("0100");
                        break;
                    case '5':
                        sb.Append("0101");
                        break;
                    case '6':
                        sb.Append("0110");
                        break;
                    case '7':
                        sb.Append("0111");
                        break;
                    case '8':
                        sb.Append("1000");
                        break;
                    case '9':
                        sb.Append("1001");
                        break;
                    case 'A':
                        sb.Append("1010");
                        break;
                    case 'B':
                        sb.Append("1011");
                        break;
                    case 'C':
                        sb.Append("1100");
                        break;
                    case 'D':
                        sb.Append("1101");
                        break;
                    case 'E':
                        sb.Append("1110");
                        break;
                    case 'F':
                        sb.Append("1111");
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
