/*
 * Base for SPI read commands: it forwards the expected reply length and passes no data bytes, so
 * Compile writes that length into the header.
 */
namespace ObvaVo.SPI
{
    public abstract class SPIReadCommand : SPICommand
    {
        public SPIReadCommand(LandeNex product, SPITransactionType transactionType, EDestination destination, byte commandId, int address, byte dataLength) : base(product, transactionType, destination, commandId, address, dataLength, null)
        {

        }
    }


}
