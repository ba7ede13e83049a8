 /*
  * Converts between an 18-byte detailed timing descriptor and a ModeSpecificTimings object. Parse
  * unpacks 8-bit fields that are extended by 2-bit or 4-bit pieces taken from shared bytes, then
  * derives totals, back porches and frequencies. Generate packs the same fields back into the
  * existing raw array without calling base.Generate.
  */
 using System;

namespace ObvaVo
{
    public class DetailedTimingBlock : DescriptorBlock
    {
        public const byte TimingBlockSize = 18;


        public ModeSpecificTimings Timings { get; set; }

        public DetailedTimingBlock() :
            base(DescriptionBlockType.None, new byte[18])
        {
        }

        /// <summary>
        /// Creates a new DetailedTimingBlock object that uses the specified block data
        /// </summary>
        /// <param name="rawDescriptorBlock"></param>
        public DetailedTimingBlock(byte[] rawDescriptorBlock) :
            base(DescriptionBlockType.None, rawDescriptorBlock)
        {
        }

        
       public override void Parse()
        {
            Timings = new ModeSpecificTimings();
            // The pixel clock is stored little-endian in bytes 0 and 1 in units of 10 kHz, and
            // multiplying by 10 gives kHz. For example, 0x02, 0x3A gives 14850, which becomes
            // 148500 here and 148.5 after the final division.
            Timings.PClk = ( RawDescriptorBlock[1] << 8 | RawDescriptorBlock[0]) * 10.0;

            Byte Hlow = RawDescriptorBlock[2];
            Byte Vlow = RawDescriptorBlock[5];
            // The upper nibble of byte 4 gives bits 8 to 11 of the active width. For example, byte
            // 2 = 0x80 with a high nibble of 7 gives 0x780 = 1920.
            short Hhigh = (short)((RawDescriptorBlock[4] & 0xF0) << 4);
            short Vhigh = (short)((RawDescriptorBlock[7] & 0xF0) << 4);
            Timings.Hactive = Hhigh | Hlow;
            Timings.Vactive = Vhigh | Vlow;
            Byte Hblank = RawDescriptorBlock[3];
            Byte Vblank = RawDescriptorBlock[6];
            // The lower nibbles of bytes 4 and 7 give bits 8 to 11 of the blanking values.
            Hhigh = (short)((RawDescriptorBlock[4] & 0x0F) << 8);
            Vhigh = (short)((RawDescriptorBlock[7] & 0x0F) << 8);
            var hblanking = Hhigh | Hblank;
            var vblanking = Vhigh | Vblank;
            Timings.Htotal = Timings.Hactive + hblanking;
            Timings.Vtotal = Timings.Vactive + vblanking;


            // Byte 11 packs the upper bits of the sync fields: bits 7-6 for the horizontal front
            // porch, 5-4 for the horizontal sync width, 3-2 for the vertical front porch and 1-0
            // for the vertical sync width.
            Timings.Hfront = (short)((short)RawDescriptorBlock[8] |
                                     (short)((RawDescriptorBlock[11] & 0xC0) << 2));
            Timings.Hsync = (short)((short)RawDescriptorBlock[9] |
                                    (short)((RawDescriptorBlock[11] & 0x30) << 4));
            Timings.Vfront = (short)((short)((RawDescriptorBlock[10] & 0xF0) >> 4) |
                                     (short)((RawDescriptorBlock[11] & 0x0C) << 2));
            Timings.Vsync = (short)((short)(RawDescriptorBlock[10] & 0x0F) |
                                    (short)((RawDescriptorBlock[11] & 0x03) << 4));

            // The back porch is whatever is left of the blanking after the sync pulse and the
            // front porch.
            Timings.Hback = hblanking - Timings.Hsync - Timings.Hfront;
            Timings.Vback = vblanking - Timings.Vsync - Timings.Vfront;


            Timings.Hsize = RawDescriptorBlock[12] | (short) ((RawDescriptorBlock[14] & 0xF0) << 4);
            Timings.Vsize = RawDescriptorBlock[13] | (short)((RawDescriptorBlock[14] & 0x0F) << 8);
            Timings.Hborder = RawDescriptorBlock[15];
            Timings.Vborder = RawDescriptorBlock[16];
            Timings.IsInterlace = (RawDescriptorBlock[17] & 0x80) > 0;
            Timings.StereoMode = (StereoMode)(RawDescriptorBlock[17] & (0x01+0x20+0x40));
            Timings.Sync = (Sync)(RawDescriptorBlock[17] & 0x1E);

            // The frequencies are computed while PClk is still in kHz, which gives Hfreq in kHz
            // and Vfreq in Hz. The conversion of PClk to MHz has to come after them.
            Timings.Hfreq = Timings.PClk / Timings.Htotal;
            Timings.Vfreq = (Timings.PClk * 1000) / ((double)Timings.Htotal * (double)Timings.Vtotal);

            Timings.PClk = Timings.PClk / 1000;

        }

        public override void Generate()
        {
            // Expects PClk in MHz, as Parse leaves it, and converts it back to 10 kHz units. For
            // example, 148.5 becomes 14850.
            double pixelClock = Math.Round(Timings.PClk * 100);
            RawDescriptorBlock[0] = (byte)(int)pixelClock;
            RawDescriptorBlock[1] = (byte)((int)pixelClock >> 8);

            RawDescriptorBlock[2] = (byte)Timings.Hactive;
            RawDescriptorBlock[3] = (byte)Timings.Hblanking;
            RawDescriptorBlock[4] = (byte)((Timings.Hactive & 0xF00) >> 4 | (Timings.Hblanking & 0xF00) >> 8);

            RawDescriptorBlock[5] = (byte)Timings.Vactive;
            RawDescriptorBlock[6] = (byte)Timings.Vblanking;
            RawDescriptorBlock[7] = (byte)((byte)((Timings.Vactive & 0xFF00) >> 4) | (byte)((Timings.Vblanking & 0xF00) >> 8));

            RawDescriptorBlock[8] = (byte) Timings.Hfront;
            RawDescriptorBlock[9] = (byte) Timings.Hsync;
            RawDescriptorBlock[10] = (byte)((byte)((Timings.Vfront & 0x0F) << 4) | (byte)(Timings.Vsync & 0x0F));
            RawDescriptorBlock[11] = (byte)((byte)((Timings.Hfront & 0x300) >> 2) | (byte)((Timings.Hsync & 0x300) >> 4) | (byte)((Timings.Vfront & 0x030) >> 2) | (byte)((Timings.Vsync & 0x030) >> 4));

            // Hsize and Vsize are reloaded from the raw bytes 12 to 14 before being written back,
            // so those bytes keep the sizes already in the raw block.
            Timings.Hsize = RawDescriptorBlock[12] | (short)((RawDescriptorBlock[14] & 0xF0) << 4);
            Timings.Vsize = RawDescriptorBlock[13] | (short)((RawDescriptorBlock[14] & 0x0F) << 8);
            RawDescriptorBlock[12] = (byte)(Timings.Hsize & 0xFF);
            RawDescriptorBlock[13] = (byte)(Timings.Vsize & 0xFF);
            RawDescriptorBlock[14] = (byte)((Timings.Hsize & 0xF00) >> 4 | (Timings.Vsize & 0xF00) >> 8);

            RawDescriptorBlock[15] = (byte)Timings.Hborder;
            RawDescriptorBlock[16] = (byte)Timings.Vborder;
            
            // Byte 17 is rebuilt from the sync bits, and bit 7 is then set for interlaced modes.
            RawDescriptorBlock[17] = (byte)Timings.Sync;
            if (Timings.IsInterlace) RawDescriptorBlock[17] |= 0x80;

        }

    }
}
