using System;
using System.Linq;

namespace ObvaVo
{
    public static class DescriptorBlockFactory
    {
        /// <summary>
        /// Builds the typed wrapper for one 18-byte descriptor slot of a 128-byte block; address is
        /// the slot's start offset within rawData.
        /// </summary>
        public static DescriptorBlock Create(byte[] rawData, int address)
        {
            if (rawData.Count() != 128)
                throw new EdidException("Invalid block data");
            var bloc = new byte[18];
            Array.Copy(rawData, address, bloc, 0, 18);
            // A non-zero pixel clock in the first two bytes marks a detailed timing. Either
            // byte being non-zero counts here; only a clock of zero falls through to the
            // type switch.
            if (rawData[address] != 0 || rawData[address+1] != 0)
            {
                return new DetailedTimingBlock(bloc);
            }
            // For non-timing descriptors, byte 3 holds the tag; unknown tags still yield a plain
            // DescriptorBlock so the raw bytes are kept.
            var type = (DescriptionBlockType) rawData[address + 3];
            switch (type)
            {
                case DescriptionBlockType.SerialNumber:
                    return new SerialnumberBlock(bloc);
                case DescriptionBlockType.ASCII:
                    return new ASCIIStringBlock(bloc);
                case DescriptionBlockType.MonitorRangeLimits:
                    return new MonitorRangeLimitsBlock(bloc);
                case DescriptionBlockType.MonitorName:
                    return new MonitorNameBlock(bloc);
                default:
                    return new DescriptorBlock(type, bloc);

            }
        }
    }
}
