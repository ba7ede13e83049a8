/*
 * Defines the base for commands sent over the MCU interface, plus a checksum-verification command
 * built on it. VerifyChecksum takes a destination and a 24-bit start and end address, given either
 * as three-byte lists or as integers. It rejects the unresolved AllFiber destination. On Execute
 * it reads back the checksum the device computed so the caller can compare it. Compile must run
 * before Execute.
 */
namespace ObvaVo   
{
    using System.Collections.Generic;

    public abstract class McSpiCommand : VoyagerCommand
    {
        /// <summary>
        /// Every subclass shares the same interface, base name, description and numeric settings; a
        /// subclass may overwrite Name and Description afterwards.
        /// </summary>
        public McSpiCommand(LandeNex product, byte commandId, byte[] data)
            : base(product, ECommInterfaces.MCU, commandId, "SPI-CMD", "SPI commands", 0, 240000)
        {
            SetData(data);
        }

        public override void Execute()
        {
            base.Execute();
        }
    }

    public class VerifyChecksum : McSpiCommand
    {
        protected EDestination Destination {get; set;}
        /// <summary>
        /// Compile reads the first three entries of each list, so lists passed to the first
        /// constructor need at least three bytes.
        /// </summary>
        private List<byte> AddressStart { get; set;}
        private List<byte> AddressEnd { get; set;}
        private byte CheckSumToVerify { get; set; }
        // return value
        public byte ReturnedChecksum { get; protected set; }
    
        public VerifyChecksum(LandeNex product, EDestination destination, List<byte> addressStart, List<byte> addressEnd, byte checkSumToVerify)
            : base(product, 0, null)
        {
            if (destination == EDestination.AllFiber)
            {
                throw new CommandException(string.Format("Fiber destination hasn't been resolve (ruby or titan) [{0}]", GetType().ToString()));
            }
            Destination = destination;
            Name="Verify Flash memory Checksum with Firmware File";
            AddressStart = addressStart;
            AddressEnd = addressEnd;
            CheckSumToVerify = checkSumToVerify;
        }

        public VerifyChecksum(LandeNex product, EDestination destination, int addressStart, int addressEnd, byte checkSumToVerify)
            : base(product , 0, null)
        {
            if (destination == EDestination.AllFiber)
            {
                throw new CommandException(string.Format("Fiber destination hasn't been resolve (ruby or titan) [{0}]", GetType().ToString()));
            }
            Destination = destination;
            Name = "Verify Flash memory Checksum with Firmware File";
            AddressStart = new List<byte>(ConversionHelper.Int24ToByteArray(addressStart));
            AddressEnd = new List<byte>(ConversionHelper.Int24ToByteArray(addressEnd));
            CheckSumToVerify = checkSumToVerify;
        }

        public override void Compile()
        {
            CompileData();
            // The pair 0, 7 matches the seven parameter bytes after it: two 3-byte addresses plus
            // the checksum.
            List<byte> headerData = new List<byte>() { (byte)Destination, 0, 7, AddressStart[0], AddressStart[1],AddressStart[2], AddressEnd[0], AddressEnd[1], AddressEnd[2], CheckSumToVerify };
            Output.InsertRange(0, headerData);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            txtLog.AppendFormat("> {0}", Name);
            base.Execute();
            
            byte error_code = DataInput[2];
            // Code 0x05 is accepted alongside 0x00 so the device's checksum is still read back. In
            // CopyDataWithChecksumCheck the same code means a checksum mismatch, so comparing
            // ReturnedChecksum is left to the caller. Any other code goes to AnalyseErrorCode.
            if (error_code == 0x00 || error_code == 0x05) 
            {
                ReturnedChecksum = DataInput[3]; 
            }
            else
            {
                AnalyseErrorCode(error_code);
            }
        }
    }
}
