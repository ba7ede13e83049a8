/*
 * Three read commands, each built on SPIReadCommand with a fixed command id and expected reply
 * length. Their properties expose the reply that SPICommand.Execute has already stripped of its
 * header. SPIReadIdCommand and SPIReadChipInfo both send 0x9F and expect three bytes; the
 * chip-info command decodes them into manufacturer, product and custom bytes and derives a block
 * size from them. SPIReadStatusRegisterCommand reads one status byte, and its GetLatest property
 * re-executes the command every time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.SPI
{
    /// <summary>
    /// Version: 1.0
    /// Issue 1: Read Id command
    /// </summary>
    public class SPIReadIdCommand : SPIReadCommand
    {
        #region public const
        public const byte Id = 0x9F;
        public const byte Length = 0x3;
        #endregion
        #region property 
        public List<byte> SPI_ID
        {
            get
            {
                if (DataInput == null)
                {
                    throw new CommandException("Trying to get a command's result before running it!");
                }
                // Because Execute has already removed the three header bytes, this compares the
                // payload alone with the three bytes that were requested.
                if (DataInput.Count() != Length)
                {//not possible
                    throw new CommandException("Data Input is invalid");
                }

                // GetRange returns a new list, so callers get their own three-byte list rather
                // than DataInput itself.
                return DataInput.GetRange(0, Length);
            }
        }
        #endregion

        #region constructor
        public SPIReadIdCommand(LandeNex product, EDestination destination)
            : base(product, SPITransactionType.ReadNoAddressData, destination, Id, 0x0, Length)
        {
            Name = "SPI-RDID";
        }
        #endregion
    }


    public class SPIReadChipInfo : SPIReadCommand
    {
        #region public const
        public const byte Id = 0x9F;
        public const byte Length = 0x3;
        #endregion

        #region constructor
        public SPIReadChipInfo(LandeNex product, EDestination destination)
            : base(product, SPITransactionType.ReadNoAddressData, destination, Id, 0x0, Length)
        {
            Name = "SPI-READ-CHIP-INFO";
            Description = "> Spi Read Chip Info";
        }
        #endregion

        #region overriden functions
        public override void Execute()
        {
            // The log is cleared before the exchange so it holds only this run's text.
            txtLog.Clear();
            base.Execute();
        }
        /// <summary> maunufactuer Id: example 01
        /// </summary>
        public byte ManufacturerId
        {
            get
            {
                return DataInput[0];
            }
        }
        /// <summary> Product Id
        /// </summary>
        public byte ProductId
        {
            get
            {
                return DataInput[1];
            }
        }
        /// <summary> Customize byte: example 24
        /// </summary>
        public byte CustomByte
        {
            get
            {
                return DataInput[2];
            }
        }
        public int BlockSize
        {
            get
            {
                // Only a manufacturer byte of 0x01 or 0x20 together with product byte 0x20 gives
                // 262144 (256 KB); for example, 0x20,0x20 gives 262144, while 0x20,0x30 falls
                // through to 65536.
                if ((ManufacturerId == 0x1 || ManufacturerId == 0x20) &&
                     ProductId == 0x20)
                {
                    return 256 * 1024;
                }
                return 256 * 256;
            }
        }

        public int EraseBlockTime
        {
            get
            {
                if (BlockSize == 1024 * 1024)
                    return 25;
                return 200;
            }
        }

        public bool Is128MbMemory
        {
            get
            {
                // All three ID bytes must match; a chip reporting 0x20,0x20,0x18 also falls in the
                // 256 KB BlockSize case above.
                return (DataInput[0] == 0x20 && DataInput[1] == 0x20 && DataInput[2] == 0x18);
            }
        }
        #endregion
    }

    /// <summary>     (MAC side, Ruby only)
    /// 
    /// CCNN: 05(0b 0x05)    Direction: Module - Source
    /// </summary>
    public class SPIReadStatusRegisterCommand : SPIReadCommand
    {
        #region public const
        public const byte Id = 0x05;
        public const byte Length = 0x1;

        /// <summary>
        /// Bits of the status register.
        /// </summary>
        [Flags]
        public enum ReadResult : uint
        {
            /// <summary>
            /// Test StatusRegister against this mask; for example, a status byte of 0x03 has bit 0
            /// set, so the chip reports busy.
            /// </summary>
            Busy = 0x01
        }
        #endregion
        #region property 
        public byte StatusRegister
        {
            get
            {
                if (DataInput == null)
                {
                    throw new CommandException("Trying to get a command's result before running it!");
                }
                // A count other than one byte is rejected, so the returned value always comes from
                // a single-byte payload.
                if (DataInput.Count() != Length)
                {//not possible
                    throw new CommandException("Data Input is invalid");
                }

                return DataInput[0];
            }

        }
        #endregion
        #region constructor
        public SPIReadStatusRegisterCommand(LandeNex product, EDestination destination)
            : base(product, SPITransactionType.ReadNoAddressData, destination, Id, 0x0, Length)
        {
            Name = "SPI-RDSR";
            Description = "> Spi Read Status Register";
        }
        #endregion

        #region overriden functions
        public override void Execute()
        {
            txtLog.Clear();
            base.Execute();
        }
        #endregion
        #region public methods
        public byte GetLatest
        {
            get
            {
                // Each read of this property calls Execute again (not Compile) and returns byte 0
                // without the null and length checks that StatusRegister applies, so it suits
                // polling the busy bit.
                Execute();

                return DataInput[0];
            }
        }

        #endregion
    }

}
