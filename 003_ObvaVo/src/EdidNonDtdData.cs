using System;
using System.Linq;
using System.Collections.Generic;

namespace ObvaVo
{
    /// <summary>
    /// Parse EDID device data (non-DTD). <p/>  
    /// Main entry point is Parse() method. The data parsed is available as separate
    /// objects
    /// </summary>
    public class EdidNonDtdData
    {
        // Serialized form of this EDID: This member must be the first to make auto-saving working!!
        public byte[] RawData { get; set; }

        // List of audio modes supported by the device
        public List<AudioData> AudioDataList { get; set; }

        // List of video modes supported by the device
        public List<VideoData> VideoDataList { get; set; }

        // Vendor/version specific information
        public CVendorData VendorData { get; set; }

        // Speaker configuration
        public CSpeakerData SpeakerData { get; set; }

        public EdidNonDtdData() { }

        // Constructor initializing rawdata attribute
        public EdidNonDtdData(byte[] rawData)
        {
            // Copying means later calls to Generate never alter the caller's array.
            this.RawData = (new List<byte>(rawData)).ToArray(); // make a copy
        }

        /// <summary>
        /// Parse RawData bytes to initialize all fields
        /// </summary>
        public void Parse()
        {
            // The lists are recreated on every call, so parsing again does not pile up entries.
            // VendorData and SpeakerData are only replaced when their blocks are present.
            AudioDataList = new List<AudioData>();
            VideoDataList = new List<VideoData>();

            byte index = 0;
            while (index < RawData.Count())
            {
                // The header byte holds the tag in bits 5-7 and the payload length in bits 0-4.
                // For example, 0x23 is an audio block with 3 payload bytes.
                byte tag = (byte)((RawData[index] & 0xE0) >> 5);    // 3 MSBits as tag code
                byte length = (byte)(RawData[index] & 0x1F);    // 5 LSBits bits as payload length

                switch (tag)
                {
                    case 1:     // Audio data block
                        // One audio descriptor is built for every 3 payload bytes.
                        for (byte i = 0; i < length; i += 3)    // 3 = audio descriptor raw data size
                        {
                            AudioData data = new AudioData(RawData, (byte)(index + 1 + i));
                            data.Parse();
                            AudioDataList.Add(data);
                        }
                        break;

                    case 2:     // Video data block
                        for (byte i = 0; i < length; i++)
                        {
                            VideoDataList.Add(new VideoData(RawData[index + 1 + i]));
                        }
                        // Parses every entry in the list, including entries added by earlier video
                        // blocks.
                        VideoDataList.ForEach(d => d.Parse());
                        break;

                    case 3:     // Vendor specific
                        this.VendorData = new CVendorData(RawData, (byte)(index + 1), length);
                        this.VendorData.Parse();
                        break;

                    case 4:     // Speaker description data block
                        this.SpeakerData = new CSpeakerData(RawData, (byte)(index + 1)); // Data size is fixed to 3
                        this.SpeakerData.Parse();
                        break;
                }

                // Unknown tags are skipped by their length. The index is a byte, so the walk
                // depends on the data being shorter than 256 bytes.
                index += (byte)(length + 1);    // +1 to take into account block header byte
            }
        }

        /// <summary>
        /// Generate RawData bytes
        /// </summary>
        public void Generate()
        {
            List<byte> theRawData = new List<byte>();

            // Add rawData for all collected blocks
            byte blockTag = 0x20;   // === Audio block === 
            // The length field has only 5 bits, so descriptors are written in blocks of at most
            // 10 (30 bytes). An empty list writes no block.
            byte dataSize;
            for (int start = 0; start < AudioDataList.Count(); start += 10)
            {
                dataSize = (byte)(AudioDataList.Skip(start).Take(10).Count() * 3 & 0x1F);    // 3 = Length of 1 audio block descriptor
                if (dataSize > 0)
                {
                    theRawData.Add((byte)(blockTag | dataSize));
                    foreach (AudioData audioData in AudioDataList.Skip(start).Take(10))
                    {
                        audioData.Generate();
                        theRawData.AddRange(audioData.RawData);
                    }
                }
            }

            blockTag = 0x40;    // === Video block === 
            // The same 5-bit limit applies here: modes are written in blocks of at most 31.
            for (int start = 0; start < VideoDataList.Count(); start += 31)
            {
                dataSize = (byte)(VideoDataList.Skip(start).Take(31).Count() & 0x1F);        // 1 = Length of 1 video block descriptor
                if (dataSize > 0)
                {
                    theRawData.Add((byte)(blockTag | dataSize));
                    foreach (VideoData videoData in VideoDataList.Skip(start).Take(31))
                    {
                        videoData.Generate();
                        theRawData.Add(videoData.RawData);
                    }
                }
            }

            blockTag = 0x60;    // === Vendor specific === 
            if (VendorData != null)
            {
                VendorData.Generate();
                if (VendorData.RawData.Count() > 0)
                {
                    // The payload size is combined with the tag to form the header byte.
                    theRawData.Add((byte)(blockTag | VendorData.RawData.Count()));
                    theRawData.AddRange(VendorData.RawData);
                }
            }

            blockTag = 0x83;    // === Speaker description === 
            if (SpeakerData != null)
            {
                SpeakerData.Generate();
                if (SpeakerData.RawData.Count() > 0)
                {
                    theRawData.Add(blockTag);
                    theRawData.AddRange(SpeakerData.RawData);
                }
            }

            // Blocks are always written in the order audio, video, vendor, speaker, whatever order
            // they were parsed in.
            this.RawData = theRawData.ToArray();
        }
    }
}
