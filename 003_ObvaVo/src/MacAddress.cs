namespace ObvaVo
{
    /// <summary>
    /// A MAC address as its six bytes A to F.
    /// </summary>
    public class MacAddress
    {
        public byte A { get; set; }
        public byte B { get; set; }
        public byte C { get; set; }
        public byte D { get; set; }
        public byte E { get; set; }
        public byte F { get; set; }
    }
}
