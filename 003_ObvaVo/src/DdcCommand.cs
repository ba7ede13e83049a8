/*
 * Frames register reads and writes sent over the DDC interface: Compile prepends a two-byte
 * register address and a length to the payload, and Execute retries the exchange, checks the
 * status byte and strips the three-byte reply header. GetRegisterValue and SetRegisterValue each
 * wrap one DdcReadCommand or DdcWriteCommand, compiling and executing it in a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo;

namespace ObvaVo
{
    /// <summary>
    /// DDC status codes, compared with the byte ErrorCode of a DdcCommand.
    /// </summary>
    public static class EDdcCommandError
    {
        public const byte NoDdcAck = 0x03;
    }

    public abstract class DdcCommand : VoyagerCommand
    {
        public static byte DDC_Interface = 0x03;
        public static byte DDC_Register = 0xA0;

        public static byte GetRegisterValue(LandeNex product, byte address, ref DdcCommand command, EDestination destination = EDestination.Local)
        {
            if (product == null)
                return 0;

            // The 0xA0 page goes in the high byte and the register offset in the low byte, e.g.
            // address 0x51 gives 0xA051.
            short addr = (short)((DDC_Register << 8) + address);
            var command1 = new DdcReadCommand(product, destination, addr, 0x01);
            command1.Compile();
            command1.Execute();
            command = command1;
            return command1.RegisterValue;
        }

        protected static void SetRegisterValue(LandeNex product, byte address, byte regValue, DdcCommand command = null, EDestination destination = EDestination.Local)
        {
            if (product == null)
                return;

            // The write uses the same 0xA0 page in the high byte that GetRegisterValue adds.
            short addr = (short)((DDC_Register << 8) + address);
            var command1 = new DdcWriteCommand(product, destination, addr, new byte[] { regValue });
            command1.Compile();
            command1.Execute();

            if (command != null)
                command = command1;
        }

        protected EDestination Destination { get; set; }

        protected short Address { get; set; }

        protected byte DataLength { get; set; }

        public byte RegisterValue { get; set; }

        public DdcCommand(LandeNex product, EDestination destination, byte commandId, short address, byte dataLength, byte[] data)
            : base(product, ECommInterfaces.INTERFACE_DDC, commandId, data)
        {
            this.Address = address;
            this.DataLength = dataLength;
            Destination = destination;
        }

        public override void Compile()
        {
            // Payload bytes go into Output first; the header is then inserted in front, so the
            // order is address, length, payload before CompileCommandIdLengthCheckSum runs on the
            // complete frame.
            CompileData();

            List<byte> headers = new List<byte>();
            headers.AddRange(ConversionHelper.Int16ToByteArray(Address));
            headers.Add(DataLength);
            Output.InsertRange(0, headers);

            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            // At most four exchanges happen: m reaches 5 on the fifth pass and breaks before
            // sending. The loop ends early when the status byte (third reply byte) is 3, which is
            // recorded as ErrorCode, or when AnalyseErrorCode accepts the status.
            int m = 0;
            do
            {
                m++;
                if (m >= 5)
                    break;
                
                base.Execute();
                if (DataInput.Count() < 3)
                    throw new CommandException("Bad Input Data");

                if (DataInput[2] == 3)
                {
                    this.ErrorCode = 3;
                    break;
                }
                
            } while (!AnalyseErrorCode(DataInput[2]));

            // Only the data after the three header bytes is kept, so DataInput holds the register
            // bytes alone.
            this.DataInput = DataInput.GetRange(3, DataInput.Count() - 3);
        }
    }
}
