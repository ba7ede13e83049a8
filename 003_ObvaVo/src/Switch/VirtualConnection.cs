
/*
 * Implements ICommPort as a connection that exchanges no data. It always reports itself open, not
 * Ethernet and answering pings. Every read yields zero or an empty string, and open, close,
 * restart, flush and all writes do nothing. The serial number and frame size passed to the
 * constructor are only stored.
 */
namespace ObvaVo.Switch
{
    public class VirtualConnection : ICommPort
    {
        public string SerialNumber;

        public EFrameSize FrameSize;

        public VirtualConnection(string serialNumber,  EFrameSize frameSize)
        {
            SerialNumber = serialNumber;
            FrameSize = frameSize;
        }

        public bool IsEthernet
        {
            get { return false; }
        }

        public bool IsOpen
        {
            get { return true; }
        }

        public bool HasPing()
        {
            return true;
        }

        public void Open()
        {

        }

        public void Restart()
        {

        }

        public void Close()
        {

        }

        /// <summary>
        /// With Available and BytesToRead both 0, a caller that polls for input before reading
        /// finds nothing waiting.
        /// </summary>
        public int Available
        {
            get { return 0; }
        }

        public string ReadExisting()
        {
            return "";
        }

        public int ReadByte()
        {
            return 0;
        }

        public void BeginStackWrite()
        {
        }

        public void Write(string text)
        {
        }

        public void Write(byte[] data, int startIndex, int length)
        {

        }

        public void EndStackWrite()
        {
        }

        public void Flush()
        {

        }

        public int BytesToRead
        {
            get { return 0; }
        }

        /// <summary>
        /// The end tokens and wait time are plain auto-properties, and nothing in this class reads
        /// them.
        /// </summary>
        public string OutputEndToken
        {
            get;
            set;
        }
        public string InputEndToken
        {
            get;
            set;
        }

        public int WaitTime
        {
            get;
            set;
        }

        public override string ToString()
        {
            return "Virtual";
        }

    }
}
