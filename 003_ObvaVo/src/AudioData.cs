using System;
using System.Linq;
using System.Collections.Generic;

namespace ObvaVo
{
    /// <summary>
    /// Descriptor for the audio support
    /// </summary>
    public class AudioData
    {
        /// <summary>
        /// Values are the format codes read from bits 3-7 of the first descriptor byte, so they
        /// must not be renumbered.
        /// </summary>
        public enum EAudioFormat
        {
            Linear_Pulse_Code_Modulation = 1,
            AC_3 = 2,
            MPEG1 = 3,
            MP3 = 4,
            MPEG2 = 5,
            AAC = 6,
            DTS = 7,
            ATRAC = 8,
            One_bit_audio = 9,
            DD_Plus = 10,
            DTS_HD = 11,
            MLP_Dolby_TrueHD = 12,
            DST_Audio = 13,
            Microsoft_WMA_Pro = 14,
        }

        /// <summary>
        /// Alias of AudioFormatDictionary. Both return the same instance, so a change made through
        /// either is seen by both.
        /// </summary>
        public static Dictionary<EAudioFormat, string> AudioFormats { get { return AudioFormatDictionary; } }
        public static Dictionary<EAudioFormat, string> AudioFormatDictionary = new Dictionary<EAudioFormat, string>()
        {
            {EAudioFormat.Linear_Pulse_Code_Modulation, "Linear Pulse Code Modulation (LPCM)"},
            {EAudioFormat.AC_3, "AC-3"},
            {EAudioFormat.MPEG1, "MPEG1 (Layers 1 and 2)"},
            {EAudioFormat.MP3, "MP3"},
            {EAudioFormat.MPEG2, "MPEG2"},
            {EAudioFormat.AAC, "AAC"},
            {EAudioFormat.DTS, "DTS"},
            {EAudioFormat.ATRAC, "ATRAC"},
            {EAudioFormat.One_bit_audio, "One-bit audio (SACD)"},
            {EAudioFormat.DD_Plus, "DD+"},
            {EAudioFormat.DTS_HD, "DTS-HD"},
            {EAudioFormat.MLP_Dolby_TrueHD, "MLP/Dolby TrueHD"},
            {EAudioFormat.DST_Audio, "DST Audio"},
            {EAudioFormat.Microsoft_WMA_Pro, "Microsoft WMA Pro"}
        };

        // Serialized form of this audio data: This member must be the first to make auto-saving working!!
        public byte[] RawData = new byte[3];

        public EAudioFormat AudioFormat { get; set; }

        /// <summary>
        /// 1 to 8 audio channels. In EDID, range 0 to 7
        /// </summary>
        public byte Channels { get; set; }
        public bool IsSampling32Supported { get; set; }
        public bool IsSampling44Supported { get; set; }
        public bool IsSampling48Supported { get; set; }
        public bool IsSampling88Supported { get; set; }
        public bool IsSampling96Supported { get; set; }
        public bool IsSampling176Supported { get; set; }
        public bool IsSampling192Supported { get; set; }
        /// <summary>
        /// Audio word size for Linear PCM (16, 20 or 24)
        /// In other audio format description byte3 indicates the maximum
        /// bit rate divided by 8 KHz
        /// </summary>
        public short MaxBitRate { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public AudioData() {}

        /// <summary>
        /// Constructor copying input byte array
        /// </summary>
        /// <param name="rawEdidData">whole EDID array data</param>
        /// <param name="pos">position of the 3 byte raw audio format in the EDID data</param>
        public AudioData(byte[] rawEdidData, byte pos)
        {
            // Copies exactly 3 bytes starting at pos. Because pos is a byte, the descriptor must
            // start within the first 256 bytes of the array.
            Array.Copy(rawEdidData, pos, RawData, 0, 3);
        }

        /// <summary>
        /// Parse RawData bytes to initialize fields
        /// </summary>
        public void Parse()
        {
            // The format code is bits 3-7 of byte 0. A code with no enum member still casts
            // without error but has no entry in AudioFormats.
            AudioFormat = (EAudioFormat)(RawData[0] >> 3);
            // Bits 0-2 store the channel count minus one. For example, 0x09 gives format 1 (LPCM)
            // with 2 channels.
            Channels = (byte)((RawData[0] & 0x07) + 1);

            // Byte 1 is a mask of supported sampling rates. Bit 7 is ignored.
            byte samplingFlag = RawData[1];
            IsSampling32Supported = ((samplingFlag & 0x01) == 0x01);    // Bit 0
            IsSampling44Supported = ((samplingFlag & 0x02) == 0x02);    // Bit 1
            IsSampling48Supported = ((samplingFlag & 0x04) == 0x04);    // Bit 2
            IsSampling88Supported = ((samplingFlag & 0x08) == 0x08);    // Bit 3
            IsSampling96Supported = ((samplingFlag & 0x10) == 0x10);    // Bit 4
            IsSampling176Supported = ((samplingFlag & 0x20) == 0x20);   // Bit 5
            IsSampling192Supported = ((samplingFlag & 0x40) == 0x40);   // Bit 6

            // For LPCM, byte 2 is a word-size mask. When several bits are set, later checks
            // overwrite earlier ones, so the largest size wins: 0x07 gives 24. If no bit is set,
            // MaxBitRate keeps its previous value.
            if (AudioFormat == EAudioFormat.Linear_Pulse_Code_Modulation)
            {
                byte wordSizeFlag = RawData[2];
                if ((wordSizeFlag & 0x01) == 0x01)  // Bit 0
                    this.MaxBitRate = 16;
                if ((wordSizeFlag & 0x02) == 0x02)  // Bit 1
                    this.MaxBitRate = 20;
                if ((wordSizeFlag & 0x04) == 0x04)  // Bit 2
                    this.MaxBitRate = 24;         
            }
            else
            {
                // Other formats store the maximum bit rate divided by 8. For example, 0x50 (80)
                // gives 640.
                this.MaxBitRate = (short)(RawData[2] * 8);
            }
        }

        /// <summary>
        /// Generate Raw data array
        /// </summary>
        public void Generate()
        {
            List<byte> rawDataList = new List<byte>();
            // Inverse of Parse: the format code goes back into bits 3-7 and the channel count
            // minus one into bits 0-2. LPCM with 2 channels gives 0x09.
            rawDataList.Add((byte)(((byte)AudioFormat << 3) | (Channels - 1) & 0x07));

            byte samplingFlag = 0x00;
            if (IsSampling32Supported) samplingFlag |= 0x01;
            if (IsSampling44Supported) samplingFlag |= 0x02;
            if (IsSampling48Supported) samplingFlag |= 0x04;
            if (IsSampling88Supported) samplingFlag |= 0x08;
            if (IsSampling96Supported) samplingFlag |= 0x10;
            if (IsSampling176Supported) samplingFlag |= 0x20;
            if (IsSampling192Supported) samplingFlag |= 0x40;

            rawDataList.Add(samplingFlag);

            byte wordSizeFlag = 0x00;
            // Sets every word size up to MaxBitRate, so 24 writes 0x07, which Parse reads back as
            // 24.
            if (AudioFormat == EAudioFormat.Linear_Pulse_Code_Modulation)
            {
                if (MaxBitRate >= 16) wordSizeFlag |= 0x01;   // 16 bits supported
                if (MaxBitRate >= 20) wordSizeFlag |= 0x02;   // 20 bits supported
                if (MaxBitRate >= 24) wordSizeFlag |= 0x04;   // 24 bits supported
            }
            else
            {
                // Integer division drops the remainder, so 640 and 645 both write 80.
                wordSizeFlag = (byte)(this.MaxBitRate / 8);
            }
            rawDataList.Add(wordSizeFlag);

            // Replaces the array rather than filling the old one. The result is always 3 bytes
            // long.
            this.RawData = rawDataList.ToArray();
        }
    }
}
