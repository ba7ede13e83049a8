using System;

namespace ObvaVo
{
    /// <summary>
    /// Parse Vendor data in the EDID (opaque stream) for display purpose
    /// </summary>
    public class CVendorData
    {
        // Serialized form of this Vendor data: This member must be the first to make auto-saving working!!
        public byte[] RawData;

        /// <summary>
        /// Format description to give user information about the vendor <p/>
        /// E.g.: LENOVO: 03 0C 00 10 00 B8 55
        /// </summary>
        public string VendorDataStr { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CVendorData() { }

        /// <summary>
        /// Constructor copying input byte array
        /// </summary>
        /// <param name="rawData">whole EDID array data</param>
        /// <param name="pos">position of vendor specific data in the EDID raw array</param>
        /// <param name="dataSize">size in bytes of this structure (byte0 raw data)</param>
        public CVendorData(byte[] rawData, byte pos, byte dataSize)
        {
            // The size comes from the block header, so the whole payload is copied. A size of 0
            // gives an empty array.
            RawData = new byte[dataSize];
            Array.Copy(rawData, pos, RawData, 0, dataSize);
        }

        /// <summary>
        /// Parse RawData bytes to initialize the fields
        /// </summary>
        public void Parse()
        {
            // The bytes are shown as space-separated text. Generate reads this same string back,
            // so editing it changes the bytes written.
            VendorDataStr = ConversionHelper.BytesArrayToString(RawData, 0, 0, " ");
        }

        /// <summary>
        /// Generate RawData bytes
        /// </summary>
        public void Generate()
        {
            // Replaces RawData. An empty result makes EdidNonDtdData.Generate leave the vendor
            // block out.
            RawData = ConversionHelper.StringToByteArray(VendorDataStr, true);
        }

    }
}
