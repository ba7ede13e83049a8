/*
 * Builds and parses a USB request that reads Count unsigned 32-bit integers at an address on an io
 * card reached through the module. Compile lays out the request bytes. Execute runs the base
 * exchange, checks that the reply echoes the address and the card id, then cuts the payload into
 * integers stored in ValueInt.
 */
using System;
using System.Linq;

namespace ObvaVo
{
    public class ActionUsbReadInt32FromIoCard : VoyagerCommand
    {
        public const int InterfaceID = 0x06;
        public short Address { get; set; }
        public byte Count { get; set; }
        public int IoCardIndex { get; set; }
        public int IoCardId { get; set; }
        public UInt32[] ValueInt { get; set; }

        public ActionUsbReadInt32FromIoCard(LandeNex product,
            short address, byte integerCount, int ioCardIndex = 0)
            : base(product, ECommInterfaces.USBSPI, 0x00, null) //Module is the master of this comm from PC to Valvalin
        {
            Address = address;
            Count = integerCount;
            IoCardIndex = ioCardIndex;
            // The caller's card index is mapped to the id that is sent in the request and expected
            // back in the reply.
            IoCardId = SwitchCommand.IoCardIndexToId(ioCardIndex);
            WaitOverride = 10000;
        }

        public override void Compile()
        {
            CompileData();
            Output.Add(QuabeRex.MSB(Address));
            Output.Add(QuabeRex.LSB(Address));
            // The length byte counts four bytes per integer plus one, so for Count 2 it is 9.
            Output.Add((byte)(Count * 4 + 1));
            Output.Add((byte)(IoCardId));
            CompileCommandIdLengthCheckSum();
        } // Compile  

        public override void Execute()
        {
            txtLog.Clear();
            base.Execute();
            if (DataInput[0] != QuabeRex.MSB(Address))
            {
                throw new VoyagerCommandException(this, "Wrong address MSB value");
            }
            if (DataInput[1] != QuabeRex.LSB(Address))
            {
                throw new VoyagerCommandException(this, "Wrong address LSB value");
            }
            // A non-zero status byte goes to AnalyseErrorCode; if that call returns, checking goes
            // on with the card id.
            if (DataInput[2] != 0)
            {
                AnalyseErrorCode(DataInput[2]);
            }
            if (DataInput[3] != IoCardId)
            {
                throw new VoyagerCommandException(this, "Wrong io card id");
            }
            Data = DataInput.GetRange(4, DataInput.Count() - 4);
            // A payload that is not a whole number of integers, or not exactly Count of them,
            // is rejected with an exception.
            if (Data.Count() % 4 != 0)
            {
                throw new VoyagerCommandException(this, "Payload length is not a multiple of 4");
            }
            if (Data.Count() / 4 != Count)
            {
                throw new VoyagerCommandException(this, "Wrong integer count");
            }
            ValueInt = new uint[Count];
            // Each integer takes four consecutive payload bytes, so with Count 2 the payload has 8
            // bytes and the integers start at offsets 0 and 4.
            for (var i = 0; i < Count; i++)
            {
                var offset = i * 4;
                ValueInt[i] = (uint)ConversionHelper.BytesToInt32(
                    new byte[] { Data[offset], Data[offset + 1], Data[offset + 2], Data[offset + 3] });
            }
        } // Execute
    } // ActionUsbReadInt32FromIoCard
}
