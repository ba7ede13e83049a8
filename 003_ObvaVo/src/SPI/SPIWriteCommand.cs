/*
 * Base for SPI write commands: it passes 0 as the read length and forwards the data bytes, whose
 * count Compile writes into the header for the data-carrying types.
 */
namespace ObvaVo.SPI
{
    public abstract class SPIWriteCommand : SPICommand
    {
        public SPIWriteCommand(LandeNex product, SPITransactionType transactionType, EDestination destination, byte commandId, int address, byte[] data) : base(product, transactionType, destination, commandId, address, 0, data)
        {

        }
    }


}
