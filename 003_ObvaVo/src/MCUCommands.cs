/*
 * Reads and writes single bytes in the micro-controller's register space through VoyagerCommand
 * exchanges. Each static helper builds a fresh MicroControllerReadCommand or
 * MicroControllerWriteCommand, calls Compile before Execute, and copies that command's TxtLog into
 * the caller's log; the masked variants add a read-modify-write on top. Compile puts the register
 * address and data length in front of the payload. Execute repeats the exchange until the returned
 * error code is accepted, then strips the three leading reply bytes. A null product makes every
 * helper skip the exchange, with reads yielding zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ObvaVo
{
    /// <summary>
    /// Contains specific Voyager command to read and write registers in the MCU.
    /// </summary>
    public abstract class MicroControllerCommand : VoyagerCommand
    {
        #region Basic Register Read/Write
        /// <summary>
        /// Reads four separate byte addresses in the order given and passes them to
        /// ConversionHelper.BytesToInt32 in that same order. Afterwards log holds only the last
        /// read's log. With a null product all four bytes are zero.
        /// </summary>
        public static int GetRegisterIntValue(LandeNex product, short MSBMSB, short MSBLSB, short LSBMSB, short LSBLSB, ref String log, List<MicroControllerCommand> commands = null)
        {
            MicroControllerCommand commandout = null;

            // ReadRegister hands back each executed read command through commandout, so the list
            // receives the commands (null when no product is given).
            var MSBMSByte = ReadRegister(product, MSBMSB, ref log, out commandout);
            if(commands != null)
                commands.Add(commandout);

            var MSBLSByte = ReadRegister(product, MSBLSB, ref log, out commandout);
            if (commands != null)
                commands.Add(commandout);

            var LSBMSByte = ReadRegister(product, LSBMSB, ref log, out commandout);
            if (commands != null)
                commands.Add(commandout);

            var LSBLSByte = ReadRegister(product, LSBLSB, ref log, out commandout);
            if (commands != null)
                commands.Add(commandout);
            return ConversionHelper.BytesToInt32(new[] { MSBMSByte, MSBLSByte, LSBMSByte, LSBLSByte });
        }

        /// <summary>
        /// Shared read path. Each call creates a new one-byte read command with a 1000 wait
        /// override, so no state is kept between reads. With a null product it returns 0, leaves
        /// log untouched and sets command to null.
        /// </summary>
        private static byte ReadRegister(LandeNex product, short address, ref String log, out MicroControllerCommand command)
        {
            command = null;
            if (product == null)
                return 0x00;

            var byteRead = new MicroControllerReadCommand(product, address, 1);
            byteRead.WaitOverride = 1000;
            byteRead.Compile();
            byteRead.Execute();
            log = byteRead.TxtLog;

            command = byteRead;
            // The read command sets RegisterValue only when exactly one data byte came back.
            // Otherwise this returns the property's initial value, which is 0 for a new command.
            return byteRead.RegisterValue;
        }

        /// <summary>
        /// Do the 2 minimum steps to read a byte from the specified address
        /// </summary>
        public static byte GetRegisterValue(LandeNex product, short address, ref String log, MicroControllerCommand command = null)
        {
            return ReadRegister(product, address, ref log, out command);
        }

        /// <summary>
        /// Writes one byte through a new write command with a 1000 wait override. A null product
        /// skips the write and leaves log unchanged.
        /// </summary>
        public static void SetRegisterValue(LandeNex product, short address, byte regValue, ref String log, MicroControllerCommand command = null)
        {
            if (product == null) 
                return;

            var byteSet = new MicroControllerWriteCommand(product, address, new[] { regValue });
            byteSet.WaitOverride = 1000;
            byteSet.Compile();
            byteSet.Execute();
            log = byteSet.TxtLog;

            if (command != null)
                command = byteSet;
        }

        /// <summary>
        /// Keeps only the register bits that are set in mask. For example, register 0xAC with mask
        /// 0x0F yields 0x0C.
        /// </summary>
        public static byte GetRegisterValueMask(LandeNex product, short address, byte mask, ref String log, MicroControllerCommand command = null)
        {
            return (byte) (GetRegisterValue(product, address, ref log, command) & mask);
        }

        /// <summary>
        /// Read-modify-write in two exchanges. The bits inside mask are cleared from the current
        /// value, then regValue is ORed in as given, without masking. For example, current 0xAC,
        /// mask 0x0F and regValue 0x05 give 0xA0 | 0x05 = 0xA5. log ends with the write's log.
        /// </summary>
        public static void SetRegisterValueMask(LandeNex product, short address, byte mask, ref String log, byte regValue, MicroControllerCommand command = null)
        {
            var oldReg = (byte)(GetRegisterValue(product, address, ref log, command) & ~mask);
            var writeReg = (byte)(oldReg | regValue);

            SetRegisterValue(product, address, writeReg, ref log, command);
        }
        #endregion

        public enum EMicroCommand
        {
            Read = 0x00,
            Write = 0x01
        }

        protected Int16 Address { get; set; }
        protected Byte DataLength { get; set; }

        public Byte RegisterValue { get; set; }

        public MicroControllerCommand(LandeNex product, EMicroCommand commandId, Int16 address, Byte dataLength, Byte[] data)
            : base(product, ECommInterfaces.None, (Byte) commandId, "MCU", "Micro-Controller command", 0x00,1000)
        {
            SetData(data);
            Address = address;
            DataLength = dataLength;
        }

        protected MicroControllerCommand(LandeNex product, EMicroCommand commandId, Int16 address, Byte dataLength, String name, String description)
            : base(product, ECommInterfaces.None, (Byte)commandId, name, description, 0x00, 1000)
        {
            Address = address;
            DataLength = dataLength;
        }
        /// <summary>
        /// Output is built in order. CompileData fills the payload first. Then the two bytes from
        /// ConversionHelper.Int16ToByteArray(Address) and the DataLength byte are inserted ahead of
        /// it at index 0. Only after that does CompileCommandIdLengthCheckSum run, so it sees the
        /// full address, length and payload sequence. Clearing txtLog first keeps each compile's
        /// log separate.
        /// </summary>
        public override void Compile()
        {
            txtLog.Clear();

            CompileData();

            var extraData = new List<Byte>();
            extraData.AddRange(ConversionHelper.Int16ToByteArray(Address));
            extraData.Add(DataLength);

            Output.InsertRange(0, extraData);

            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            // The whole exchange is repeated for as long as AnalyseErrorCode rejects the third
            // reply byte. A reply shorter than three bytes leaves the loop by throwing
            // VoyagerCommandException instead.
            do {
                base.Execute();

                // Check length of data returned
                if (DataInput.Count() < 3)
                {
                    throw new VoyagerCommandException(this, "Bad Input Data length received.");
                }
            }
            while (!AnalyseErrorCode(DataInput[2]));

            // Remove error code.
            DataInput = DataInput.GetRange(3, DataInput.Count() - 3);
        }

        
    }

    public class MicroControllerReadCommand : MicroControllerCommand
    {
        public MicroControllerReadCommand(LandeNex product, Int16 address, byte readSize)
            : base(product, EMicroCommand.Read, address, readSize, "MCU-R", "Micro-Controller READ command")
        {
        }

        public override void Execute()
        {

            base.Execute();

            if (DataInput.Count() == 1)
            {
                RegisterValue = DataInput[0];
            }
            
        }
    }

    public class MicroControllerWriteCommand : MicroControllerCommand
    {
        public MicroControllerWriteCommand(LandeNex product, Int16 address, byte[] data)
            : base(product, EMicroCommand.Write, address, (byte) data.Count(), "MCU-R", "Micro-Controller WRITE command")
        {
            SetData(data);
        }

        
    }
}
