/*
 * Adapts the CustomUsbComm channel of the view model to ICommPort, writing with SendByte and
 * reading with ReceiveByte. Incoming text collects in the Stream buffer. Available and BytesToRead
 * each poll the device and append to the buffer before reporting its length. ReadByte consumes one
 * character at a time, and ReadExisting drains everything. Open, Close, Restart and the
 * stack-write calls do nothing, and the port always reports itself open and answering pings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo;

namespace ObvaVo
{
    public class GenericUsbComm : ICommPort
    {
        public ValvalinViewModel Mvm;
        public LandeNex Product;
        private byte SendByte;
        private byte ReceiveByte;

        /// <summary>
        /// Holds text already read from the device but not yet consumed; every read member shares
        /// it, so text pulled in while checking Available is still returned by a later read.
        /// </summary>
        private StringBuilder Stream = new StringBuilder();

        public GenericUsbComm(LandeNex product, byte sendByte, byte receiveByte)
        {
            Product = product;
            Mvm = Product.Mvm;
            SendByte = sendByte;
            ReceiveByte = receiveByte;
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

        public int Available
        {
            get
            {
                Stream.Append(Mvm.CustomUsbComm.Read(ReceiveByte));
                return Stream.Length;
            }
        }

        public string ReadExisting()
        {
            Stream.Append(Mvm.CustomUsbComm.Read(ReceiveByte));
            var temp = Stream.ToString();
            Stream.Clear();
            return temp;
        }

        public int ReadByte()
        {
            // Polls only when the buffer is empty, so characters left by an earlier read come out
            // first; if the poll adds nothing, 0 is returned.
            if (Stream.Length == 0) Stream.Append(Mvm.CustomUsbComm.Read(ReceiveByte));

            if (Stream.Length > 0)
            {
                char a = Stream.ToString()[0];
                Stream.Remove(0, 1);
                return a;
            }
            return 0;
        }

        public void BeginStackWrite()
        {
        }

        public void Write(string text)
        {
            Mvm.CustomUsbComm.Write(text, SendByte);
        }

        /// <summary>
        /// Each byte is appended as the character with the same value, so {65} becomes "A". The loop also stops
        /// at the end of the array.
        /// </summary>
        public void Write(byte[] data, int startIndex, int length)
        {
            var text = new StringBuilder();

            for (int i = startIndex; i < data.Count() && i < startIndex + length; i++)
            {
                text.Append((char)data[i]);
            }

            Mvm.CustomUsbComm.Write(text.ToString(), SendByte);
        }

        public void EndStackWrite()
        {
        }

        public void Flush()
        {
            // The poll result is thrown away and the buffer cleared, so both pending device text
            // and buffered text are dropped.
            Mvm.CustomUsbComm.Read(ReceiveByte);
            Stream.Clear();
        }

        public int BytesToRead
        {
            get
            {
                Stream.Append(Mvm.CustomUsbComm.Read(ReceiveByte));
                return Stream.Length;
            }
        }

        public string OutputEndToken { get; set; }

        public string InputEndToken { get; set; }

        public int WaitTime { get; set; }

        public override string ToString()
        {
            return "USB";
        }
    }
}
