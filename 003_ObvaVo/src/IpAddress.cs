using System.Net;

namespace ObvaVo
{
    /// <summary>
    /// An IPv4 address as its four bytes A.B.C.D.
    /// </summary>
    public class IpAddress
    {
        public byte A { get; set; }
        public byte B { get; set; }
        public byte C { get; set; }
        public byte D { get; set; }

        public IpAddress()
        {
        }

        public IpAddress(IPEndPoint endPoint)
        {
            // Only the first four bytes are read, which is the whole of an IPv4 address.
            byte[] bytes = endPoint.Address.GetAddressBytes();
            A = bytes[0];
            B = bytes[1];
            C = bytes[2];
            D = bytes[3];
        }
    }
}
