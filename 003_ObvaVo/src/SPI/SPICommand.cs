/*
 * Builds the byte frame for SPI commands and checks the device's reply. The constructor stores the
 * transaction type, destination, SPI command id, expected read length and address. Compile lets
 * CompileData fill Output, then puts a header in front of it: destination, command id, a length
 * byte and, for addressed types, a three-byte address. It then calls
 * CompileCommandIdLengthCheckSum. Execute runs the base exchange, checks the error byte at reply
 * index 2 and then drops the first three reply bytes, so subclasses read their payload from
 * DataInput index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.SPI
{
    public abstract class SPICommand : VoyagerCommand
    {
        #region SPI Transaction type definition(Base on A2040EM3SD1V01--SST2016-00106)
        /// <summary>
        /// Each value is cast to a byte and handed to the base constructor as the command code, so
        /// these numbers go out exactly as written.
        /// </summary>
        public enum SPITransactionType
        {
            ReadNoAddressData = 0xb,
            ReadAddressData = 0xf,
            WriteNoAddressNoData = 0x8,
            WriteAddressNoData = 0xc,
            WriteNoAddressData=0xA,
            PushWriteNoAddressData=0x2,
            WriteAddressData=0xe,
            PushWriteAddressData=0x6
        }

        #endregion
        #region Attributes
        protected SPITransactionType TransactionType { get; set; }
        protected EDestination Destination { get; set; }
        protected byte SPICommandId { get; set; }
        protected byte DataLength { get; set; }
        public int Address { get; set; }
        #endregion

        #region constructor
        public SPICommand(LandeNex product, SPITransactionType transactionType,EDestination destination,
                          byte spiCommandId , int address,  byte dataLength, byte[] data)
            : base(product, ECommInterfaces.Spi, (byte)transactionType, data)
        {
            // AllFiber is rejected before any property is set, so a command always targets one
            // resolved destination.
            if (destination == EDestination.AllFiber)
                throw new CommandException(string.Format("Fiber destination hasn't been resolve (ruby or titan) [{0}]", this.GetType().ToString()));
            TransactionType = transactionType;
            Destination = destination;
            SPICommandId = spiCommandId;
            DataLength = dataLength;
            Address = address;
        }
        #endregion

        #region overriden functions
        public override void Compile()
        {
            txtLog.Clear();
            CompileData();
            List<byte> preInsert = new List<byte>();
            //destination
            preInsert.Add((byte)Destination);
            //command Id
            preInsert.Add(SPICommandId);
            // >read?
            if (TransactionType == SPITransactionType.ReadAddressData ||
                TransactionType == SPITransactionType.ReadNoAddressData)
            {
                // Read types send the number of bytes they expect back, because they carry no data
                // of their own.
                preInsert.Add(DataLength);
            }
            // >write?
            else if ((TransactionType == SPITransactionType.WriteAddressData) ||
                     (TransactionType == SPITransactionType.WriteNoAddressData) ||
                     (TransactionType == SPITransactionType.PushWriteAddressData) ||
                     (TransactionType == SPITransactionType.PushWriteNoAddressData))
            {
                //>>output length
                preInsert.Add((byte)(Output.Count()));
            }
            else
            {
                // This branch is reached only by WriteNoAddressNoData and WriteAddressNoData,
                // which send 0 as the length.
                preInsert.Add(0);
            }
            // >readaddressdata
            if ((TransactionType == SPITransactionType.PushWriteAddressData) ||
                (TransactionType == SPITransactionType.ReadAddressData) ||
                (TransactionType == SPITransactionType.WriteAddressData) ||
                (TransactionType == SPITransactionType.WriteAddressNoData))
            {
                //> address
                byte ad1 = (byte)Address;
                byte ad2 = (byte)(Address >> 8);
                byte ad3 = (byte)(Address >> 16);
                // The address goes most significant byte first, and bits above 24 are dropped; for
                // example, 0x123456 is sent as 0x12, 0x34, 0x56.
                preInsert.AddRange(new byte[] { ad3, ad2, ad1 });
            }

            // Inserting at index 0 keeps the data after the header; for ReadAddressData the order
            // is destination, id, length, three address bytes, then whatever CompileData put in
            // Output.
            Output.InsertRange(0, preInsert);
            // double check
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            base.Execute();
            // After base.Execute the first three reply bytes are header, with the error code at
            // index 2; it is checked before they are removed.
            byte errorCode = DataInput[2];
            AnalyseErrorCode(errorCode);
            //remove pre bytes 
            DataInput = DataInput.GetRange(3, DataInput.Count() - 3);
        }
        #endregion
    }
}
