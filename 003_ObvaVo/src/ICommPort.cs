/*
 * Contract for a link to a device, which reports whether it is Ethernet. It exposes ping, open,
 * restart and close, byte and text reads, and writes that can be bracketed by BeginStackWrite and
 * EndStackWrite. It also carries settable end tokens and a wait time.
 */
namespace ObvaVo
{
    public interface ICommPort
    {
        bool IsEthernet { get; }

        bool IsOpen { get; }

        bool HasPing();

        void Open();

        void Restart();

        void Close();

        int Available { get; }

        string ReadExisting();

        int ReadByte();

        void BeginStackWrite();

        void Write(string text);

        void Write(byte[] data, int startIndex, int length);

        void EndStackWrite();

        void Flush();

        int BytesToRead { get; }

        string OutputEndToken { get; set; }

        string InputEndToken { get; set; }

        int WaitTime { get; set; }
    }
}
