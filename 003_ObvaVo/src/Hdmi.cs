/*
 * Reads and writes single HDMI chip registers over the HDMI command interface. The static helpers
 * pick a module id for each transmitter and receiver, join it with the register address into a
 * 16-bit address, and run a read or write command. Compile puts the address bytes and the data
 * length in front of the data. Execute repeats the exchange until AnalyseErrorCode accepts the
 * status byte at index 2, then strips the first three reply bytes so that DataInput holds only the
 * payload.
 */
namespace ObvaVo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    public abstract class HdmiCommand : VoyagerCommand
    {
        public static byte GetTransmitterAValue(LandeNex product, byte address, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            return GetRegisterValue(product, 118, address, command, destination);
        }

        public static void SetTransmitterAValue(LandeNex product, byte address, byte regValue, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            SetRegisterValue(product, 118, address, regValue, command, destination);
        }

        public static byte GetTransmitterBValue(LandeNex product, byte address, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            return GetRegisterValue(product, 126, address, command, destination);
        }

        public static void SetTransmitterBValue(LandeNex product, byte address, byte regValue, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            SetRegisterValue(product, 126, address, regValue, command, destination);
        }

        public static byte GetReceiverAValue(LandeNex product, byte address, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            return GetRegisterValue(product, 96, address, command, destination);
        }

        public static void SetReveicerAValue(LandeNex product, byte address, byte regValue, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            SetRegisterValue(product, 96, address, regValue, command, destination);
        }

        public static byte GetReceiverBValue(LandeNex product, byte address, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            return GetRegisterValue(product, 104, address, command, destination);
        }

        public static void SetReveicerBValue(LandeNex product, byte address, byte regValue, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            SetRegisterValue(product, 104, address, regValue, command, destination);
        }


        protected static byte GetRegisterValue(LandeNex product, byte moduleId, byte address, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            // Without a product nothing is sent and 0 is returned, which looks the same as a
            // register holding 0.
            if (product == null)
            {
                return 0x00;
            }

            // The module id fills the high byte: module 118 with register 0x10 gives 0x7610. All
            // module ids used here are below 128, so the value stays positive.
            short hdmiAddress = (short) ((moduleId << 8) | address);
            HdmiReadCommand cmd = new HdmiReadCommand(product, destination, hdmiAddress, 1);
            cmd.Compile();
            cmd.Execute();

            if (command != null)
            {
                command = cmd;
            }

            // Stays 0 when the reply payload is not exactly one byte.
            return cmd.RegisterValue;
        }

        protected static void SetRegisterValue(LandeNex product, byte moduleId, byte address, byte regValue, HdmiCommand command = null, EDestination destination = EDestination.Local)
        {
            if (product == null)
            {
                return;
            }

            short hdmiAddress = (short) ((moduleId << 8) | address);
            HdmiWriteCommand cmd = new HdmiWriteCommand(product, destination, hdmiAddress, new byte[] { regValue });
            cmd.Compile();
            cmd.Execute();

            if (command != null)
            {
                command = cmd;
            }
        }

        protected EDestination Destination { get; set; }
        
        protected short Address { get; set; }
        
        protected byte DataLength { get; set; }

        public byte RegisterValue { get; set; }
       
        public HdmiCommand(LandeNex product, EDestination destination, byte commandId, short address, byte dataLength, byte[] data)
            : base(product, ECommInterfaces.HdmiCommand, commandId, data)
        {
            this.Address = address;
            this.DataLength = dataLength;
            this.Destination = destination;
        }

        public override void Compile()
        {
            this.CompileData();
            List<byte> parameters = new List<byte>();
            // The 16-bit address comes first, then the length byte, ahead of the already compiled
            // data.
            parameters.AddRange(ConversionHelper.Int16ToByteArray(this.Address));
            parameters.Add(this.DataLength);
            this.Output.InsertRange(0, parameters);
            this.CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            byte code = 0x00;

            // Resends the whole command each time AnalyseErrorCode returns false; within this
            // loop, only a reply under three bytes breaks out, by throwing.
            do
            {

                base.Execute();

                if (this.DataInput.Count() < 3)
                {
                    throw new CommandException("Bad Input Data");
                }

                code = this.DataInput[2];
            }
            while (!AnalyseErrorCode(code));

            // Drops the three leading reply bytes, the status at index 2 included, so a one-byte
            // read leaves exactly the register value.
            this.DataInput = this.DataInput.GetRange(3, this.DataInput.Count() - 3);
        }

        
    }

    public class HdmiReadCommand : HdmiCommand
    {
        /// <summary>
        /// Command id 0x00 marks a read; readSize goes out as the length byte and no data follows.
        /// </summary>
        public HdmiReadCommand(LandeNex product, EDestination destination, short address, byte readSize)
            : base(product, destination, 0x00, address, readSize, null)
        {
        }

        public override void Execute()
        {
            base.Execute();

            // Only a one-byte payload sets RegisterValue; larger reads leave it unchanged and the
            // bytes stay in DataInput.
            if (this.DataInput.Count() == 1)
            {
                this.RegisterValue = this.DataInput[0];
            }
        }
    }

    public class HdmiWriteCommand : HdmiCommand
    {
        /// <summary>
        /// Command id 0x01 marks a write; the length byte is the data count, so more than 255 bytes
        /// would wrap around.
        /// </summary>
        public HdmiWriteCommand(LandeNex product, EDestination destination, short address, byte[] data)
            : base(product, destination, 0x01, address, (byte)data.Count(), data)
        {
        }
    }
}
