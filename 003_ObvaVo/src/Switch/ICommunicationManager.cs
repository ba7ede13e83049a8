/*
 * Implements ICommPort over a TCP connection to a fixed endpoint, next to a plain settings holder.
 * Open and Restart discard any earlier TcpClient and connect a new one with 3000 ms send and
 * receive timeouts; Close drops the client entirely. Text writes pass through a shared
 * StringBuilder. Outside stack mode each Write is sent at once as ASCII. Between BeginStackWrite
 * and EndStackWrite the text accumulates and goes out in one write. Byte writes and all reads go
 * straight to the network stream.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ObvaVo.Scaler;

namespace ObvaVo.Switch
{




   public class TcpIpCommandsManager : ICommPort
   {
       public String OutputEndToken { get; set; }
       public String InputEndToken { get; set; }

       public int WaitTime { get; set; }

       private IPEndPoint RemoteIpEndPoint { get; set; }

       private TcpClient TcpClient { get; set; }

       public bool IsEthernet
       {
           get { return true; }
       }

       /// <summary>
       /// Holds pending text for the socket. It is also the lock object that keeps Write,
       /// BeginStackWrite and EndStackWrite from interleaving.
       /// </summary>
       private StringBuilder Buffer = new StringBuilder();

       private bool StackMode = false;

       public TcpIpCommandsManager(IPEndPoint endPoint)
       {
            OutputEndToken = "";
            InputEndToken = "";
            WaitTime = 2000;            

            RemoteIpEndPoint = endPoint;

            TcpClient = new TcpClient();
            TcpClient.ReceiveTimeout = 3000;
            TcpClient.SendTimeout = 3000;
       }

       /// <summary>
       /// Calls EthernetUtil.Ping on the endpoint's address with 3 and a callback that ignores its
       /// messages.
       /// </summary>
       public bool HasPing()
       {
           return EthernetUtil.Ping(RemoteIpEndPoint.Address, 3, message => { });
       }

       public bool IsOpen
       {
           get
           {
               if (TcpClient == null)
               {
               return false;
               }
               return TcpClient.Connected;
           }
       }

       /// <summary>
       /// Does nothing without an endpoint. Otherwise a new client is always created, closing the
       /// old one first if it was connected, so calling Open on an open port reconnects. Connect
       /// blocks and throws if the connection cannot be made.
       /// </summary>
       public void Open()
       {
           if (RemoteIpEndPoint != null)
           {
               if (TcpClient == null)
               {
                   TcpClient = new TcpClient();
               }

               if (TcpClient.Connected)
               {
                   TcpClient.GetStream().Close();
                   TcpClient.Close();
                   TcpClient = new TcpClient();
               }
               else
               {
                   TcpClient = new TcpClient();
               }
               TcpClient.ReceiveTimeout = 3000;
               TcpClient.SendTimeout = 3000;


               TcpClient.Connect(RemoteIpEndPoint);
               
           }
       }

       /// <summary>
       /// Performs the same reconnect as Open, without the endpoint check.
       /// </summary>
       public void Restart()
       {
           if (TcpClient.Connected)
           {
               TcpClient.GetStream().Close();
               TcpClient.Close();
           }
           TcpClient = new TcpClient();
           TcpClient.ReceiveTimeout = 3000;
           TcpClient.SendTimeout = 3000;
           TcpClient.Connect(RemoteIpEndPoint);
       }

       /// <summary>
       /// After Close, IsOpen reports false and Open builds a new client.
       /// </summary>
       public void Close()
       {
           if (TcpClient != null && TcpClient.Connected)
           {
               TcpClient.GetStream().Close();
               TcpClient.Close();
           }

           TcpClient = null;
       }

       public int Available
       {
           get
           {
               if (!TcpClient.Connected)
               {
                   return 0;
               }
               return TcpClient.Available;
           }
       }

       /// <summary>
       /// Returns "" when disconnected or when nothing is pending. Otherwise it reads up to the
       /// byte count Available reported at that moment and decodes it as ASCII.
       /// </summary>
       public String ReadExisting()
       {
           if (!TcpClient.Connected)
           {
               return "";
           }
           if (TcpClient.Available == 0)
           {
               return "";
           }

           
           byte[] buffer = new byte[TcpClient.Available];

           TcpClient.GetStream().Read(buffer, 0, buffer.Count());

           ASCIIEncoding encoding = new ASCIIEncoding();

           String result = encoding.GetString(buffer);

           return result;
       }

       /// <summary>
       /// Returns 0, not -1, when the client is disconnected. Otherwise it uses the stream's
       /// ReadByte, which waits at most the receive timeout.
       /// </summary>
       public int ReadByte()
       {
           if (!TcpClient.Connected)
           {
               return 0;
           }
           return TcpClient.GetStream().ReadByte();
       }

       /// <summary>
       /// From here on, text writes are held in Buffer until EndStackWrite.
       /// </summary>
       public void BeginStackWrite()
       {
           lock (Buffer)
           {
               StackMode = true;
           }
       }

       public void Write(String text)
       {
           lock(Buffer)
           {
               Buffer.Append(text);

               if (!StackMode)
               {
                   WriteBuffer();
               }
           }
       }


       /// <summary>
       /// Bypasses Buffer and stack mode, so these bytes can go out ahead of text still held in
       /// stack mode.
       /// </summary>
       public void Write(byte[] data, int indexStart, int length)
       {
           TcpClient.GetStream().Write(data, indexStart, length);
       }

       /// <summary>
       /// Callers hold the lock on Buffer. The buffer is cleared only after the write returns.
       /// </summary>
       private void WriteBuffer()
       {
           ASCIIEncoding encoding = new ASCIIEncoding();

           byte[] buffer = encoding.GetBytes(Buffer.ToString());

           TcpClient.GetStream().Write(buffer, 0, buffer.Count());

           Buffer.Clear();
       }

       /// <summary>
       /// Turns stack mode off and sends everything gathered since BeginStackWrite as a single
       /// ASCII write.
       /// </summary>
       public void EndStackWrite()
       {
           lock (Buffer)
           {
               StackMode = false;
               WriteBuffer();
           }
       }

       /// <summary>
       /// Discards whatever input is pending by reading it and ignoring the result.
       /// </summary>
       public void Flush()
       {
           ReadExisting();
       }

       public override string ToString()
       {
           return RemoteIpEndPoint.ToString();
       }


       public int BytesToRead
       {
           get { return TcpClient.Available; }
       }

       
   }

   /// <summary>
   /// Plain flags with no behaviour in this class.
   /// </summary>
   public class UnsolicitedSettings
   {
       public bool Master { get; set; }
       public bool Com1 { get; set; }
       public bool Com2 { get; set; }
       public bool Com3 { get; set; }
       public bool Com4 { get; set; }
       public bool Ethernet { get; set; }
   }
}
