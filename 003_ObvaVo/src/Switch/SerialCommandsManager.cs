/*
 * Implements ICommPort over a SerialPort supplied by the caller, forwarding each call directly to
 * it. There is no buffering: BeginStackWrite and EndStackWrite do nothing, so every Write goes out
 * immediately. HasPing always reports true.
 */
using System;
using System.IO.Ports;
using ObvaVo.Scaler;

namespace ObvaVo.Switch
{
   public class SerialCommandsManager : ICommPort
   {
       public String OutputEndToken { get; set; }

       public String InputEndToken { get; set; }

       public int WaitTime { get; set; }

       public SerialPort SerialPort { get; set; }

       public SerialCommandsManager(SerialPort port)
       {
           SerialPort = port;
           OutputEndToken = "";
           InputEndToken = "";
           WaitTime = 2000;
       }

       public bool IsEthernet
       {
           get { return false;
           }
       }

       public bool IsOpen
       {
           get { return SerialPort.IsOpen; }
       }

       public bool HasPing()
       {
           return true;
       }

       public void Open()
       {
           if (!SerialPort.IsOpen)
           {
               SerialPort.Open();
           }
       }

       /// <summary>
       /// Only opens the port if it is closed; an already open port is left as it is rather than
       /// reconnected.
       /// </summary>
       public void Restart()
       {
           Open();
       }

       public void Close()
       {
           if (SerialPort.IsOpen)
           {
               SerialPort.Close();
           }
       }

       public int Available {
           get {
               return SerialPort.BytesToRead;
           }
       }

       public String ReadExisting()
       {
           return SerialPort.ReadExisting();
       }

       public int BytesToRead {
       get { return SerialPort.BytesToRead; } }

       /// <summary>
       /// Blocks until a byte arrives or the port's ReadTimeout expires.
       /// </summary>
       public int ReadByte()
       {
           return SerialPort.ReadByte();
       }

       public void BeginStackWrite()
       {
           
       }

       public void Write(String text)
       {
           SerialPort.Write(text);
       }


       public void Write(byte[] data, int indexStart, int length)
       {
           SerialPort.Write(data, indexStart, length);
       }

       public void EndStackWrite()
       {
           
       }

       /// <summary>
       /// Discards pending input by reading it and ignoring the result.
       /// </summary>
       public void Flush()
       {
           ReadExisting();
       }

       public override string ToString()
       {
           return SerialPort.PortName;
       }
   }
}
