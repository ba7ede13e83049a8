using System.Net;

namespace ObvaVo
{
    /// <summary>
    /// An editable IPv4 address and TCP port; its text form is "A.B.C.D:Port".
    /// </summary>
    public class EthernetAddressViewModel : BasicViewModel
    {
        private byte _IpAddressA { get; set; }
        public byte IpAddressA
        {
            get { return _IpAddressA; }
            set
            {
                _IpAddressA = value;
                NotifyPropertyChanged("IpAddressA");
            }
        }

        private byte _IpAddressB { get; set; }
        public byte IpAddressB
        {
            get { return _IpAddressB; }
            set
            {
                _IpAddressB = value;
                NotifyPropertyChanged("IpAddressB");
            }
        }

        private byte _IpAddressC { get; set; }
        public byte IpAddressC
        {
            get { return _IpAddressC; }
            set
            {
                _IpAddressC = value;
                NotifyPropertyChanged("IpAddressC");
            }
        }

        private byte _IpAddressD { get; set; }
        public byte IpAddressD
        {
            get { return _IpAddressD; }
            set
            {
                _IpAddressD = value;
                NotifyPropertyChanged("IpAddressD");
            }
        }

        private ushort _Port { get; set; }
        public ushort Port
        {
            get { return _Port; }
            set
            {
                _Port = value;
                NotifyPropertyChanged("Port");
            }
        }

        public EthernetAddressViewModel()
        {
        }

        /// <summary>
        /// Reads an address saved as "A.B.C.D:Port".
        /// </summary>
        public EthernetAddressViewModel(string address)
        {
            string[] parts = address.Split('.', ':');
            IpAddressA = byte.Parse(parts[0]);
            IpAddressB = byte.Parse(parts[1]);
            IpAddressC = byte.Parse(parts[2]);
            IpAddressD = byte.Parse(parts[3]);
            Port = ushort.Parse(parts[4]);
        }

        public IPEndPoint ToEndPoint()
        {
            return new IPEndPoint(new IPAddress(new byte[] { IpAddressA, IpAddressB, IpAddressC, IpAddressD }), Port);
        }

        /// <summary>
        /// IPEndPoint writes an IPv4 address as "A.B.C.D:Port", the same form the string
        /// constructor reads back.
        /// </summary>
        public override string ToString()
        {
            return ToEndPoint().ToString();
        }
    }
}
