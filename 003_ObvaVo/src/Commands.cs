using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;


using ObvaVo;
using ObvaVo.Scripts;

// List of NON Vlcp commands
namespace ObvaVo
{
    /// <summary>
    /// Class implementing SWITCH_CMD_SEND_BYTES_TO_UC
    /// </summary>
    public class ActionUsbSendBytesToUc : SwitchCommand
    {
        /// <summary>
        /// Send and read share command ID 6 and are told apart only by the Write or Read mode given
        /// to the base class.
        /// </summary>
        public const int CMDID = 6;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data to send</param>
        public ActionUsbSendBytesToUc(LandeNex product, byte[] data) : base(product, ECommandMode.Write, CMDID)
        {
            if (data != null)
                Data = new List<byte>(data);
        }

        /// <summary>
        /// Override compile to add data
        /// </summary>
        public override void Compile()
        {
            base.Compile();

            // The length is cast to one byte, so more than 255 bytes would wrap the length field,
            // for example 256 becomes 0.
            if (Data != null)
            {
                Output.Add((byte)Data.Count()); // data length
                Output.AddRange(Data);          // data
            }

            // The command ID, length and checksum are computed after the data is added, so they
            // cover the whole frame.
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            txtLog.Clear();
            base.Execute();
        }
    }

    /// <summary>
    /// Class implementing SWITCH_CMD_READ_BYTES_FROM_UC
    /// </summary>
    public class ActionUsbReadBytesFromUc : SwitchCommand
    {
        public const int CMDID = 6;
        /// <summary>
        /// Data count to be read
        /// </summary>
        public byte Count;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="count">Data count to be read</param>
        public ActionUsbReadBytesFromUc(LandeNex product, byte count) : base(product, ECommandMode.Read, CMDID)
        {
            Count = count;
        }

        /// <summary>
        /// Override compile to add data
        /// </summary>
        public override void Compile()
        {
            base.Compile();
            // The read request carries only the number of bytes wanted, from 0 to 255.
            Output.Add(Count);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            txtLog.Clear();
            base.Execute();
            // The reply bytes are taken from DataInput only after base.Execute returns.
            Data = DataInput;
        }
    }

    /// <summary>
    /// Class implementing ACT_USB_SEND_INT32_TO_IO_CARD
    /// </summary>
    public class ActionUsbSendInt32ToIoCard : VoyagerCommand
    {
        /// <summary>
        /// Data Count to send
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Address of command
        /// </summary>
        public short address { get; set; }

        /// <summary>
        /// IO Card Index
        /// </summary>
        public int IoCardIndex { get; set; }

        /// <summary>
        /// IO Card ID
        /// </summary>
        public int IoCardId { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">command address</param>
        /// <param name="data">value data</param>
        /// <param name="ioCardIndex">IO card Index</param>
        public ActionUsbSendInt32ToIoCard(LandeNex product, short address, int[] data, int ioCardIndex = 0)
            : base(product, ECommInterfaces.Usb, (byte)1)
        {
            this.address = address;
            IoCardIndex = ioCardIndex;
            // The card ID is derived from the index by SwitchCommand.IoCardIndexToId.
            IoCardId = SwitchCommand.IoCardIndexToId(ioCardIndex);

            // Data
            Data = new List<byte>();
            // A null data array throws here; each int adds four bytes, so the count byte wraps
            // once there are more than 63 values.
            foreach (int d in data)
            {
                Data.AddRange(ConversionHelper.Int32ToByteArray(d));
            }

            // Count includes byte for Count itself
            Count = Data.Count() + 1;
        }
        /// <summary>
        /// Override Compile
        /// </summary>
        public override void Compile()
        {
            // The frame starts with the address, as ActionUsbReadInt32FromIoCard's does.
            Output = new List<byte> { QuabeRex.MSB(address), QuabeRex.LSB(address) };
            if (Data != null)
            {
                Output.Add((byte)Count);        // Count
                Output.Add((byte)IoCardId);     // IO Card ID
                Output.AddRange(Data);          // Data
            }
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            txtLog.Clear();
            base.Execute();
        }
    }
}
