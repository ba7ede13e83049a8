using System;

namespace ObvaVo.SPI
{
    /// <summary>
    /// Version: 1.0
    /// Issue 1: Write enable command
    /// </summary>
    public class SPIWriteEnableCommand : SPIWriteCommand
    {
        #region public const
        /// <summary>
        /// The write enable has no address and no data, so Compile sends a length byte of 0.
        /// </summary>
        public const byte Id = 0x06;
        #endregion

        #region constructor
        public SPIWriteEnableCommand(LandeNex product, EDestination destination)
            : base(product, SPITransactionType.WriteNoAddressNoData, destination, Id, 0x0, null)
        {
            Name = "SPI-WREN";
            Description = "> Spi Write Enable";
        }
        #endregion

        #region overriden functions
        public override void Execute()
        {
            txtLog.Clear();
            base.Execute();
        }
        #endregion
    }

    /// <summary>
    /// Version: 1.0
    /// Issue 1: write disable command
    /// </summary>
    public class SPIWriteDisableCommand : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0x04;
        #endregion

        #region constructor
        public SPIWriteDisableCommand(LandeNex product, EDestination destination)
            : base(product, SPITransactionType.WriteNoAddressNoData, destination, Id, 0x0, null)
        {
            Name = "SPI-WRDI";
            Description = "> Spi Write Disable";

        }
        #endregion
    }

    /// <summary>
    /// Version: 1.0
    /// Issue 1:Write status register command
    /// SPI_WRSR CcNn
    /// 0 0 000001 00 00 00 01

    /// </summary>
    public class SPIWriteStatusRegisterCommand : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0x01;
        #endregion
        #region constructor
        /// <summary>
        /// The one status byte is sent as the payload, so Compile writes a length of 1.
        /// </summary>
        public SPIWriteStatusRegisterCommand(LandeNex product, EDestination destination, byte data)
            : base(product, SPITransactionType.WriteNoAddressData, destination, Id, 0x00, new byte[] { data })
        {
            Name = "SPI-WRSR";
            Description = "> Spi Write Status Register";
        }
        #endregion

    }


    /// <summary>  
    /// Version: 1.0
    /// Issue 1:READ command
    /// REMARK:This command will overwrite 55 bytes
    /// SPI_READ  Ccnn
    /// </summary>
    public class SPIREADCommand : SPIReadCommand
    {
        #region public const
        public const byte Id = 0x03;
        #endregion
        #region constructor

        /// <summary>
        /// This always asks for 0x37 bytes, which is 55, from the given 24-bit address. Callers
        /// stepping through memory must advance by 55.
        /// </summary>
        public SPIREADCommand(LandeNex product, EDestination destination, int address)
            : base(product, SPITransactionType.ReadAddressData, destination, Id, address, 0x37)
        {
            Name = "SPI-READ";
            Description = "> Spi READ";
        }
        #endregion

    }

    /// <summary>  32MB Memory per SPI chip. Dual SPI bus Design
    /// Version: 1.1
    /// Issue 1: Chip erase command 
    /// REMARK: Fiber is 32MB, per chip
    /// CCNN: 199(0b c7) Direction: Module - Source  Length of user data: 0
    /// SPI-Chip-Erase  uses only the most significant address bit A21 to determine 
    ///  which page 0x1FFFE0 is on.  
    /// </summary>
    public class SPIChipEraseCommand : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0xc7;
        #endregion
        #region constructor
        /// <summary>
        /// Chip erase takes no address, so the whole chip at the destination is erased.
        /// </summary>
        public SPIChipEraseCommand(LandeNex product, EDestination destination)
            : base(product, SPITransactionType.WriteNoAddressNoData, destination, Id, 0x0, null)
        {
            Name = "SPI---CE";
            Description = "> Spi Chip Erase";
        }
        #endregion


    }

    /// <summary>
    /// Version: 1.0
    /// Issue 1:Block erase command (0x52)64KB Memory Per SPI chip. Dual SPI bus Design
    /// </summary>
    public class SPIBlockErase32Command : SPIWriteCommand
    {
        #region constructor
        public const byte Id = 0x52;

        /// <summary>
        /// The address is sent as 24 bits, so only the low 3 bytes of the int reach the device.
        /// </summary>
        public SPIBlockErase32Command(LandeNex product, EDestination destination, int address)
            : base(product, SPITransactionType.WriteAddressNoData, destination, Id, address, null)
        {
            Name = "SPI-BE32";
            Description = "> Spi Block Erase";
        }
        #endregion

    }
    /// <summary>   256KB Memory Per SPI chip. 
    /// Version: 1.0
    /// Issue 1:Block erase command (0xd8) Dual SPI bus Design
    /// </summary>
    public class SPIBlockErase64Command : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0xd8;//216 
        #endregion
        #region constructor
        /// <summary>
        /// Both block-erase variants share the Description text and differ only in the id byte.
        /// </summary>
        public SPIBlockErase64Command(LandeNex product, EDestination destination, int address)
            : base(product, SPITransactionType.WriteAddressNoData, destination, Id, address, null)
        {
            Name = "SPI-BE64";
            Description = "> Spi Block Erase";
        }
        #endregion


    }
    /// <summary> 4KB Memory Per SPI chip.
    /// Version: 1.0
    /// Issue 1:Sector erase command (0x20)Dual SPI bus Design
    /// </summary> 
    public class SPISectorEraseCommand : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0x20;
        #endregion
        #region constructor
        /// <summary>
        /// The erase granularity is set by the device, and this code does not align the address.
        /// </summary>
        public SPISectorEraseCommand(LandeNex product, EDestination destination, int address)
            : base(product, SPITransactionType.WriteAddressNoData, destination, Id, address, null)
        {
            Name = "SPI---SE";
            Description = "> Spi Sector Erase";
        }
        #endregion

    }

    /// <summary>
    /// Version: 1.0
    /// Issue 1: SPI_PPBegin  
    /// </summary>
    public class SPIPPBeginCommand : SPIWriteCommand
    {
        #region public const
        /// <summary>
        /// The three page-program stages all use id 0x02 and differ only in transaction type. Begin
        /// carries the address, Continue pushes more data, and End is a non-push write that
        /// finishes the sequence.
        /// </summary>
        public const byte Id = 0x02;
        #endregion
        #region constructor
        /// <summary>
        /// Compile writes the payload length into a single byte, so data longer than 255 bytes
        /// would wrap.
        /// </summary>
        public SPIPPBeginCommand(LandeNex product, EDestination destination, int address, byte[] data)
            : base(product, SPITransactionType.PushWriteAddressData, destination, Id, address, data)
        {
            Name = "SPI-PP1";
            Description = "> Spi Page Program Begin (PP1)";

        }
        #endregion
    }



    /// <summary>
    /// Version: 1.0
    /// Issue 1: SPI_PPContinue  (0i .. n)
    /// </summary>
    public class SPIPPContinueCommand : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0x02;
        #endregion

        #region constructor

        /// <summary>
        /// There is no address here, so the device continues from the address given in PP1.
        /// </summary>
        public SPIPPContinueCommand(LandeNex product, EDestination destination, byte[] data)
            : base(product, SPITransactionType.PushWriteNoAddressData, destination, Id, 0x000000, data)
        {
            Name = "SPI-PP2";
            Description = "> Spi Page Program Continue (PP2)";
        }
        #endregion

    }

    /// <summary>
    /// Version: 1.0
    /// Issue 1: SPI_PPEnd 
    /// </summary>
    public class SPIPPEndCommand : SPIWriteCommand
    {
        #region public const
        public const byte Id = 0x02;
        #endregion
        #region constructor
        /// <summary>
        /// This must come after PP1 and any PP2 steps on the same destination.
        /// </summary>
        public SPIPPEndCommand(LandeNex product, EDestination destination, byte[] data)
            : base(product, SPITransactionType.WriteNoAddressData, destination, Id, 0x0, data)  
        {
            Name = "SPI-PP3";
            Description = "> Spi Page Program End (PP3)";
        }
        #endregion
    }
}
