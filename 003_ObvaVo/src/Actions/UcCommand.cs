/*
 * Builds the byte frames sent to the switch micro-controller. Each subclass sets Id, the expected
 * reply length AnswerCount, and BytesToSend. In every subclass here, BytesToSend starts with the
 * Id byte, followed by whatever address, count and data fields that command uses.
 * ActionWriteUcFirmware builds these frames from the script and sends BytesToSend; AnswerCount
 * sizes the read-back of a UcRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Actions
{
    public class UcCommand
    {
        #region Privates
        /// <summary>
        /// ExecuteUsbCommands compares bytes returned by the micro-controller against this value.
        /// CreateUcCommands discards any script frame whose id equals it.
        /// </summary>
        public static byte AckId = 0xFC;

        public byte[] BytesToSend;
        public byte AnswerCount;
        public byte[] Answer;
        #endregion

        #region Properties
        public EUcCommandId Id { get; set; }
        /// <summary>
        /// True only when Answer holds exactly one byte and that byte is AckId. A null or longer
        /// answer gives false.
        /// </summary>
        public bool Ack
        {
            get
            {
                if (Answer == null)
                    return false;
                if (Answer.Count() != 1)
                    return false;
                if (Answer[0] != UcCommand.AckId)
                    return false;
                return true;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Leaves every field unset; the subclasses fill them in.
        /// </summary>
        public UcCommand()
        {
        }

        public override string ToString()
        {
            return ConversionHelper.BytesArrayToString(BytesToSend, 0);
        }
        #endregion
    }

    public class UcConnect : UcCommand
    {
        #region Privates
        /// <summary>
        /// These bytes are sent after the Id byte, making the Connect frame 21 bytes long.
        /// </summary>
        private static readonly byte[] Data =
        {
            0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B,
            0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B
        };
        #endregion

        #region Methods
        public UcConnect()
        {
            Id = EUcCommandId.Connect;
            AnswerCount = 0x01;
            List<byte> l = new List<byte>();
            l.Add((byte)Id);
            l.AddRange(Data);
            BytesToSend = l.ToArray();
        }
        #endregion
    }

    public class UcQuit : UcCommand
    {
        #region Methods
        public UcQuit()
        {
            Id = EUcCommandId.Quit;
            AnswerCount = 0x00;
            List<byte> l = new List<byte>();
            l.Add((byte)Id);
            BytesToSend = l.ToArray();
        }
        #endregion
    }

    public class UcGetInfo : UcCommand
    {
        #region Methods
        public UcGetInfo()
        {
            Id = EUcCommandId.Info;
            AnswerCount = 0xFF;
            List<byte> l = new List<byte>();
            l.Add((byte)Id);
            BytesToSend = l.ToArray();
        }
        #endregion
    }

    public class UcErase : UcCommand
    {
        #region Privates
        public short Address;
        #endregion

        #region Methods
        public UcErase(short address)
        {
            Id = EUcCommandId.Erase;
            AnswerCount = 0x01;
            Address = address;
            List<byte> l = new List<byte>();
            l.Add((byte)Id);
            // The address bytes come directly after the Id, which is where CreateUcCommands reads
            // them from.
            l.AddRange(ConversionHelper.Int16ToByteArray(Address));
            BytesToSend = l.ToArray();
        }
        #endregion
    }

    public class UcWrite : UcCommand
    {
        #region Privates
        public Int16 Address;
        public byte Count;
        public byte[] Data;
        #endregion

        #region Methods
        public UcWrite(Int16 address, byte[] data)
        {
            Id = EUcCommandId.Write;
            AnswerCount = 0x01;
            Address = address;
            Data = data;
            // Cast to byte, so a payload over 255 bytes wraps around; 300 bytes would give 44.
            Count = (byte)Data.Count();
            List<byte> l = new List<byte>();
            l.Add((byte)Id);
            l.AddRange(ConversionHelper.Int16ToByteArray(Address));
            l.Add((byte)Data.Count());
            l.AddRange(Data);
            BytesToSend = l.ToArray();
        }
        #endregion
    }

    public class UcRead : UcCommand
    {
        #region Privates
        public Int16 Address;
        public byte[] Data;
        #endregion

        #region Methods
        public UcRead(Int16 address, byte count)
        {
            Id = EUcCommandId.Read;
            // ExecuteUsbCommands waits for exactly this many bytes during read-back. It is also
            // sent as the frame's last byte.
            AnswerCount = count;
            Address = address;
            List<byte> l = new List<byte>();
            l.Add((byte)Id);
            l.AddRange(ConversionHelper.Int16ToByteArray(Address));
            l.Add(AnswerCount);
            BytesToSend = l.ToArray();
        }
        #endregion
    }
}
