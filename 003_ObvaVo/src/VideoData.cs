/*
 * Holds one short video descriptor byte, as read from a video data block, and moves between that
 * byte and two properties: a native flag and a mode code. The constructor only stores the byte,
 * Parse splits it into IsNative and ModeDescription, and Generate rebuilds RawData from those
 * properties. EdidNonDtdData creates one instance per payload byte of a tag-2 block and parses it,
 * and later calls Generate and writes RawData back out. ModeDescriptions turns a mode into the
 * text shown to the user and is shared by all instances.
 */
using System.Linq;
using System.Collections.Generic;

namespace ObvaVo
{
    /// <summary>
    /// Descriptor for the video output supported by the device
    /// </summary>
    public class VideoData
    {
        /// <summary>
        /// Only the first member has an explicit value, and each later member takes the previous
        /// value plus one. The order of members therefore fixes the code read and written for each
        /// mode: Mode_480p is 2, Mode_720p is 4, Mode_1080p is 16 and the last member,
        /// Mode_1080p120, is 63. Inserting, removing or reordering a member changes the meaning of
        /// existing bytes.
        /// </summary>
        public enum EModeDescription
        {
            /// <summary>
            /// The explicit 1 anchors the whole numbering, so code 0 has no named member.
            /// </summary>
            Mode_DMT0659 = 1,
            Mode_480p,
            Mode_480pH,
            Mode_720p,
            Mode_1080i,
            Mode_480i,
            Mode_480iH,
            Mode_240p,
            Mode_240pH,
            Mode_480i4x,
            Mode_480i4xH,
            Mode_240p4x,
            Mode_240p4xH,
            Mode_480p2x,
            Mode_480p2xH,
            Mode_1080p,
            Mode_576p,
            Mode_576pH,
            Mode_720p50,
            Mode_1080i25,
            Mode_576i,
            Mode_576iH,
            Mode_288p,
            Mode_288pH,
            Mode_576i4x,
            Mode_576i4xH,
            Mode_288p4x,
            Mode_288p4xH,
            Mode_576p2x,
            Mode_576p2xH,
            Mode_1080p50,
            Mode_1080p24,
            Mode_1080p25,
            Mode_1080p30,
            Mode_480p4x,
            Mode_480p4xH,
            Mode_576p4x,
            Mode_576p4xH,
            /// <summary>
            /// Mode_108Oi25 has code 39 and is a separate member from Mode_1080i25, which has code
            /// 20. Each has its own dictionary entry.
            /// </summary>
            Mode_108Oi25,
            Mode_1080i50,
            Mode_720p100,
            Mode_576p100,
            Mode_576p100H,
            Mode_576i50,
            Mode_576i50H,
            Mode_1080i60,
            Mode_720p120,
            Mode_480p119,
            Mode_480p119H,
            Mode_480i59,
            Mode_480i59H,
            Mode_576p200,
            Mode_576p200H,
            Mode_576i100,
            Mode_576i100H,
            Mode_480p239,
            Mode_480p239H,
            Mode_480i119,
            Mode_480i119H,
            Mode_720p24,
            Mode_720p25,
            Mode_720p30,
            /// <summary>
            /// Code 63 is the highest named value, so every named code fits in the low seven bits
            /// that Parse reads.
            /// </summary>
            Mode_1080p120
        }

        /// <summary>
        /// Format description to give user information on the video mode <p/>
        /// </summary>
        public static Dictionary<EModeDescription, string> ModeDescriptions { get { return ModeDescriptionDictionary; } }
        /// <summary>
        /// The ModeDescriptions property returns this same static instance. Both are public and can
        /// be changed, and any change is seen by every caller. It has one entry for each enum
        /// member. Each string gives a short label, the aspect ratio, the resolution and the
        /// refresh rate, padded so they line up in columns when displayed. A code of 0 or above 63
        /// still casts in Parse, but to a value with no named member and no entry here.
        /// </summary>
        public static Dictionary<EModeDescription, string> ModeDescriptionDictionary = new Dictionary<EModeDescription, string>()
        {
            {EModeDescription.Mode_DMT0659, "DMT0659   4:3   640x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_480p, "480p      4:3   720x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_480pH, "480pH    16:9   720x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_720p, "720p     16:9   1280x720p @ 59.94/60Hz"},
            {EModeDescription.Mode_1080i, "1080i    16:9   1920x1080i @ 59.94/60Hz"},
            {EModeDescription.Mode_480i, "480i      4:3   720(1440)x480i @ 59.94/60Hz"},
            {EModeDescription.Mode_480iH, "480iH    16:9   720(1440)x480i @ 59.94/60Hz"},
            {EModeDescription.Mode_240p, "240p      4:3   720(1440)x240p @ 59.94/60Hz"},
            {EModeDescription.Mode_240pH, "240pH    16:9   720(1440)x240p @ 59.94/60Hz"},
            {EModeDescription.Mode_480i4x, "480i4x    4:3   (2880)x480i @ 59.94/60Hz"},
            {EModeDescription.Mode_480i4xH, "480i4xH  16:9   (2880)x480i @ 59.94/60Hz"},
            {EModeDescription.Mode_240p4x, "240p4x    4:3   (2880)x240p @ 59.94/60Hz"},
            {EModeDescription.Mode_240p4xH, "240p4xH  16:9   (2880)x240p @ 59.94/60Hz"},
            {EModeDescription.Mode_480p2x, "480p2x    4:3   1440x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_480p2xH, "480p2xH  16:9   1440x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_1080p, "1080p    16:9   1920x1080p @ 59.94/60Hz"},
            {EModeDescription.Mode_576p, "576p      4:3   720x576p @ 50Hz"},
            {EModeDescription.Mode_576pH, "576pH    16:9   720x576p @ 50Hz"},
            {EModeDescription.Mode_720p50, "720p50   16:9   1280x720p @ 50Hz"},
            {EModeDescription.Mode_1080i25, "1080i25  16:9   1920x1080i @ 50Hz"},
            {EModeDescription.Mode_576i, "576i      4:3   720(1440)x576i @ 50Hz"},
            {EModeDescription.Mode_576iH, "576iH    16:9   720(1440)x576i @ 50Hz"},
            {EModeDescription.Mode_288p, "288p      4:3   720(1440)x288p @ 50Hz"},
            {EModeDescription.Mode_288pH, "288pH    16:9   720(1440)x288p @ 50Hz"},
            {EModeDescription.Mode_576i4x, "576i4x    4:3   (2880)x576i @ 50Hz"},
            {EModeDescription.Mode_576i4xH, "576i4xH  16:9   (2880)x576i @ 50Hz"},
            {EModeDescription.Mode_288p4x, "288p4x    4:3   (2880)x288p @ 50Hz"},
            {EModeDescription.Mode_288p4xH, "288p4xH  16:9   (2880)x288p @ 50Hz"},
            {EModeDescription.Mode_576p2x, "576p2x    4:3   1440x576p @ 50Hz"},
            {EModeDescription.Mode_576p2xH, "576p2xH  16:9   1440x576p @ 50Hz"},
            {EModeDescription.Mode_1080p50, "1080p50  16:9   1920x1080p @ 50Hz"},
            {EModeDescription.Mode_1080p24, "1080p24  16:9   1920x1080p @ 23.98/24Hz"},
            {EModeDescription.Mode_1080p25, "1080p25  16:9   1920x1080p @ 25Hz"},
            {EModeDescription.Mode_1080p30, "1080p30  16:9   1920x1080p @ 29.97/30Hz"},
            {EModeDescription.Mode_480p4x, "480p4x    4:3   (2880)x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_480p4xH, "480p4xH  16:9   (2880)x480p @ 59.94/60Hz"},
            {EModeDescription.Mode_576p4x, "576p4x    4:3   (2880)x576p @ 50Hz"},
            {EModeDescription.Mode_576p4xH, "576p4xH  16:9   (2880)x576p @ 50Hz"},
            {EModeDescription.Mode_108Oi25, "108Oi25  16:9   1920x1080i(1250 Total) @ 50Hz"},
            {EModeDescription.Mode_1080i50, "1080i50  16:9   1920x1080i @ 100Hz"},
            {EModeDescription.Mode_720p100, "720p100  16:9   1280x720p @ 100Hz"},
            {EModeDescription.Mode_576p100, "576p100   4:3   720x576p @ 100Hz"},
            {EModeDescription.Mode_576p100H, "576p100H 16:9   720x576p @ 100Hz"},
            {EModeDescription.Mode_576i50, "576i50    4:3   720(1440)x576i @ 100Hz"},
            {EModeDescription.Mode_576i50H, "576i50H  16:9   720(1440)x576i @ 100Hz"},
            {EModeDescription.Mode_1080i60, "1080i60  16:9   1920x1080i @ 119.88/120Hz"},
            {EModeDescription.Mode_720p120, "720p120  16:9   1280x720p @ 119.88/120Hz"},
            {EModeDescription.Mode_480p119, "480p119   4:3   720x480p @ 119.88/120Hz"},
            {EModeDescription.Mode_480p119H, "480p119H 16:9   720x480p @ 119.88/120Hz"},
            {EModeDescription.Mode_480i59, "480i59    4:3   720(1440)x480i @ 119.88/120Hz"},
            {EModeDescription.Mode_480i59H, "480i59H  16:9   720(1440)x480i @ 119.88/120Hz"},
            {EModeDescription.Mode_576p200, "576p200   4:3   720x576p @ 200Hz"},
            {EModeDescription.Mode_576p200H, "576p200H 16:9   720x576p @ 200Hz"},
            {EModeDescription.Mode_576i100, "576i100   4:3   720(1440)x576i @ 200Hz"},
            {EModeDescription.Mode_576i100H, "576i100H 16:9   720(1440)x576i @ 200Hz"},
            {EModeDescription.Mode_480p239, "480p239   4:3   720x480p @ 239.76/240Hz"},
            {EModeDescription.Mode_480p239H, "480p239H 16:9   720x480p @ 239.76/240Hz"},
            {EModeDescription.Mode_480i119, "480i119   4:3   720(1440)x480i @ 239.76/240Hz"},
            {EModeDescription.Mode_480i119H, "480i119H 16:9   720(1440)x480i @ 239.76/240Hz"},
            {EModeDescription.Mode_720p24, "720p24   16:9   1280x720p @ 23.98/24Hz"},
            {EModeDescription.Mode_720p25, "720p25   16:9   1280x720p @ 25Hz"},
            {EModeDescription.Mode_720p30, "720p30   16:9   1280x720p @ 29.97/30Hz"},
            {EModeDescription.Mode_1080p120, "1080p120 16:9   1920x1080p @ 119.88/120Hz"},
        };

        // Serialized form of this Video data: This member must be the first to make auto-saving working!!
        // Raw form of SVD (short video descriptor)
        public byte RawData;

        /// <summary>
        /// User defined property of this video mode. Illegal when a video mode
        /// is a DMT mode
        /// </summary>
        public bool IsNative { get; set; }

        /// <summary>
        /// Initialized from RawData[0:6]
        /// </summary>
        public EModeDescription ModeDescription { get; set; }

        // Default constructor
        public VideoData() { }

        // Construction with video output
        public VideoData(byte rawData) 
        {
            // Only the byte is stored here. IsNative and ModeDescription keep their defaults,
            // false and 0, until Parse is called.
            this.RawData = rawData;
        }

        /// <summary>
        /// Parse RawData byte to initialize all fields
        /// </summary>
        public void Parse()
        {
            // Bit 7 carries the native flag. For example, 0x90 (1001 0000) sets IsNative to true.
            this.IsNative = ((RawData & 0x80) == 0x80);
            // The low seven bits are cast directly to the enum, with no range check. Continuing
            // the example, 0x90 & 0x7F gives 0x10, which is 16, or Mode_1080p.
            this.ModeDescription = (EModeDescription)(RawData & 0x7F);
        }

        /// <summary>
        /// Generate RawData byte
        /// </summary>
        public void Generate()
        {
            // Generate replaces RawData completely: it writes the mode code first, then sets bit 7
            // if the mode is native. Because named codes stop at 63, the code never touches the
            // flag bit. For example, Mode_720p (4) marked native gives 0x84. Parse followed by
            // Generate reproduces any byte whose low seven bits fall in the range 1 to 63.
            RawData = (byte)ModeDescription;
            if (IsNative)
                RawData |= 0x80;
        }
    }
}
