/*
 * Builds and runs device command 0x01, which copies a 24-bit address range from a source area to a
 * destination area chosen by ECopyOptions. It also passes a checksum for the device to compare
 * against. The constructor converts the four addresses to byte arrays once. Compile must run
 * before Execute so the parameter block and framing exist. Execute turns the device's mismatch
 * code into a CommandException and lets other error codes propagate as raised.
 */
namespace ObvaVo   
{
    using System.Collections.Generic;

    public class CopyDataWithChecksumCheck : McSpiCommand
    {
        public const byte Id = 0x01;

        /// <summary>
        /// These numeric values are sent as the first parameter byte, so each must match what the
        /// device expects for that copy direction.
        /// </summary>
        public enum ECopyOptions
        {
            TempToLocal = 0,
			TempToExternal = 1,
			TempToFibersRuby = 2,
			LocalToEeprom = 3,
			TempToFibersTitan = 4
        }

        protected ECopyOptions DestinationOverride { get; set; }
        protected byte[] SourceAddressStart { get; set; }
        protected byte[] SourceAddressEnd { get; set; }
        protected byte[] DestinationAddressStart { get; set; }
        protected byte[] DestinationAddressEnd { get; set; }
        protected byte Checksum { get; set; }

        public CopyDataWithChecksumCheck(LandeNex product, ECopyOptions destinationOverride, int sourceAddressStart, int sourceAddressEnd, int destinationAddressStart, int destinationAddressEnd, byte checkSumToVerify)
            : base(product, Id, null)
        {
            Name = "CPY-DAT-CKS";
            Description = "> Copy Data With Checksum Check";
            DestinationOverride = destinationOverride;
            // Compile sends only the first three bytes of each converted address, so each address
            // must fit in 24 bits.
            SourceAddressStart = ConversionHelper.Int24ToByteArray(sourceAddressStart);
            SourceAddressEnd = ConversionHelper.Int24ToByteArray(sourceAddressEnd);
            DestinationAddressStart = ConversionHelper.Int24ToByteArray(destinationAddressStart);
            DestinationAddressEnd = ConversionHelper.Int24ToByteArray(destinationAddressEnd);
            Checksum = checkSumToVerify;
        }

        public override void Compile()
        {
            CompileData();
            // The pair 0, 13 matches the number of parameter bytes after it: four 3-byte addresses
            // plus the one checksum byte make 13.
            List<byte> headerData = new List<byte>()
                              {
                                (byte)DestinationOverride, 0, 13,
                                SourceAddressStart[0], SourceAddressStart[1], SourceAddressStart[2],
                                SourceAddressEnd[0], SourceAddressEnd[1], SourceAddressEnd[2],
                                DestinationAddressStart[0], DestinationAddressStart[1],DestinationAddressStart[2],
                                DestinationAddressEnd[0], DestinationAddressEnd[1], DestinationAddressEnd[2],
                                Checksum
                              };
            // The header goes in at index 0, ahead of whatever CompileData put into Output. The
            // framing step runs last so that it covers the whole block.
            Output.InsertRange(0, headerData);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {

            base.Execute();
            try
            {
                byte error_code = Input[4];
                byte returned_data = Input[5];
                //check answer
                AnalyseErrorCode(error_code);
                
            }
            catch (VoyagerCommandException ex)
            {
                // Only this code is remapped to a checksum message; any other
                // VoyagerCommandException is rethrown unchanged.
                if (ex.ErrorCode == 0x05)//XOR data does not match
                {
                    throw new CommandException(string.Format("Copy Data returned bad checksum"));
                }
                throw ex;
            }
        }
    }
}
