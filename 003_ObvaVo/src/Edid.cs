/*
 * Holds an EDID image as raw bytes together with a base block and a CEA extension block built from
 * those bytes. Data can come from a byte array, from a text dump whose hex bytes follow a "|"
 * token on each line, or from another Edid. The byte-array and text paths accept only 128 or 256
 * bytes. Parse asks both blocks to decode themselves. Generate asks both to re-encode and copies
 * their bytes back into RawEdid. RawDataString holds either the text dump or the two blocks'
 * strings joined.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo
{
    public class Edid
    {    
        public byte[] RawEdid { get; set; }
        public EdidBaseBlock BaseBlock { get; set; }
        public EdidCeaBlock CeaBlock { get; set; }

        public Edid()
        {
            // The default image is 256 zero bytes, room for the base block and one extension
            // block.
            this.RawEdid = new byte[256];
            this.BaseBlock = new EdidBaseBlock();
            this.CeaBlock = new EdidCeaBlock();
        }

        public Edid(byte[] rawData)
        {
            // Only one block (128 bytes) or two blocks (256 bytes) are accepted; any other length
            // throws before anything is copied.
            if (rawData.Count() != 128 && rawData.Count() != 256)
            {
                throw new EdidException(string.Format("Invalid Edid Size {0}", rawData.Count()));
            }

            // A 128-byte input fills only the first half of this 256-byte array and leaves the
            // extension half as zeros, so RawEdid is 256 bytes on this path.
            this.RawEdid = new byte[256];
            rawData.CopyTo(this.RawEdid, 0);            

            if (this.RawEdid.Count() != 128 && this.RawEdid.Count() != 256)
            {
                throw new EdidException(string.Format("Invalid Edid Size {0}", this.RawEdid.Count()));
            }

            // Both blocks receive the whole 256-byte array.
            this.BaseBlock = new EdidBaseBlock(this.RawEdid);
            this.CeaBlock = new EdidCeaBlock(this.RawEdid);

            this.GenerateRawEdidString();
        }
        public Edid(string fileDAT)
        {
            if (fileDAT == null || fileDAT.Count() == 0)
            {
                throw new EdidException("Invalid DAT file");
            }

            this.RawDataString = fileDAT;

            List<byte> lst = new List<byte>();

            // Splits on CRLF, LF or CR line endings, whatever the platform newline is.
            var lines = fileDAT.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            // Only tokens after a "|" token on a line count as data, each parsed as hex: the line
            // "00 | 00 FF FF" adds 0x00, 0xFF and 0xFF and skips the leading 00. A token that is
            // not hex makes byte.Parse throw.
            foreach (var line in lines)
            {
                var items = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var bfHit = false;
                foreach (var item in items)
                {
                    if (item == "|")
                    {
                        bfHit = true;
                    }
                    else if (bfHit)
                    {
                        lst.Add(byte.Parse(item, System.Globalization.NumberStyles.HexNumber));
                    }
                }

            }
            // Unlike the byte-array path, RawEdid here has exactly the parsed length, 128 or 256.
            this.RawEdid = lst.ToArray();
            if (this.RawEdid.Count() != 128 && this.RawEdid.Count() != 256)
            {
                throw new EdidException(string.Format("Invalid Edid Size {0}", this.RawEdid.Count()));
            }

            this.BaseBlock = new EdidBaseBlock(this.RawEdid);
            this.CeaBlock = new EdidCeaBlock(this.RawEdid);
        }

        public Edid(Edid edid)
        {
            // The blocks are built from the source's blocks, then the source's raw bytes are
            // copied into this fresh 256-byte array.
            this.RawEdid = new byte[256];
            this.BaseBlock = new EdidBaseBlock(edid.BaseBlock);
            this.CeaBlock = new EdidCeaBlock(edid.CeaBlock);
            edid.RawEdid.CopyTo(this.RawEdid, 0);
        }

        public bool IsValid
        {
            get
            {
                // Checks only the fixed EDID header, bytes 00 FF FF FF FF FF FF 00 at the start of
                // the base block; the checksum and the rest are not tested.
                if (this.BaseBlock.RawData[0] != 0 ||
                   this.BaseBlock.RawData[1] != 255 ||
                   this.BaseBlock.RawData[2] != 255 ||
                   this.BaseBlock.RawData[3] != 255 ||
                   this.BaseBlock.RawData[4] != 255 ||
                   this.BaseBlock.RawData[5] != 255 ||
                   this.BaseBlock.RawData[6] != 255 ||
                   this.BaseBlock.RawData[7] != 0)
                {
                    return false;
                }
                return true;
            }
        }

        public void Parse()
        {
            // Any exception is caught and dropped, so a failure in BaseBlock.Parse also skips
            // CeaBlock.Parse and the caller gets no signal.
            try
            {
                this.BaseBlock.Parse();
                this.CeaBlock.Parse();
            }
            catch (Exception)
            {
            }

        }

        public void Generate()
        {
            this.BaseBlock.Generate();
            this.CeaBlock.Generate();

            // The base block always fills bytes 0 to 127; the CEA block's bytes go into 128 to 255
            // only when RawEdid is long enough.
            Array.Copy(this.BaseBlock.RawData, 0, this.RawEdid, 0, 128);

            if (this.RawEdid.Count() > 128)
            {
                Array.Copy(this.CeaBlock.RawData, 0, this.RawEdid, 128, 128);
            }
            else
            {
                var block2 = new byte[128];
                Array.Copy(this.CeaBlock.RawData, 0, block2, 0, 128);
            }

        }
        public string RawDataString { get; set; }

        public void GenerateRawEdidString()
        {
            // Called by the byte-array constructor; the text constructor stores the input text
            // here instead.
            this.RawDataString = this.BaseBlock.RawDataString + this.CeaBlock.RawDataString;
        }
    }
}
