/*
 * A static factory for the command objects used to talk to a VGA module. Each method builds one
 * command from its arguments and returns it without sending anything. The methods cover debug
 * mode, auto phase, firmware and chip queries, RAM, register and flash access, resets, and a fast
 * flash write split into primer, data, begin, middle and end parts.
 */
namespace ObvaVo.VgaModule
{
    public static class VgaCommands
    {
        public static GProbeCustomCommand CreateCustom(EGProbeCustomCommandId id, byte[] extraData)
        {
            return new GProbeCustomCommand(id, extraData);
        }

        public static EnterDebugMode CreateEnterDebugMode()
        {
            return new EnterDebugMode();
        }

        public static ExitDebugMode CreateExitDebugMode()
        {
            return new ExitDebugMode();
        }

        public static AutoPhaseAdjust CreateAutoPhaseAdjust()
        {
            return new AutoPhaseAdjust();
        }

        public static GProbeGetFirmwareVersion CreateGetFirmwareVersion()
        {
            return new GProbeGetFirmwareVersion();
        }

        public static ChipInformation CreateGetChipInfo()
        {
            return new ChipInformation();
        }

        /// <summary>
        /// The address width differs between variants. WriteRam, FlashRead and FlashWrite take a
        /// 16-bit address, while ReadRam2, WriteRam2 and the fast flash data commands take a 32-bit
        /// one.
        /// </summary>
        public static WriteRam CreateRamWrite(ushort address, byte[] data)
        {
            return new WriteRam(address, data);
        }

        public static ReadRam2 CreateRamRead2(uint address, uint count)
        {
            return new ReadRam2(address, count);
        }

        public static WriteRam2 CreateRamWrite2(uint address, byte[] data)
        {
            return new WriteRam2(address, data);
        }

        public static RunCode CreateRunCode(ushort code)
        {
            return new RunCode(code);
        }

        public static FlashErase CreateFlashErase()
        {
            return new FlashErase();
        }

        public static FlashRead CreateFlashRead(ushort address, uint count)
        {
            return new FlashRead(address, count);
        }

        public static FlashWrite CreateFlashWrite(ushort address, byte[] data)
        {
            return new FlashWrite(address, data);
        }

        public static ReadRegister CreateReadRegister(ushort address)
        {
            return new ReadRegister(address);
        }

        public static WriteRegister CreateWriteRegister(ushort address, ushort data)
        {
            return new WriteRegister(address, data);
        }

        /// <summary>
        /// The reset type byte is passed through without any check.
        /// </summary>
        public static Reset CreateReset(byte resetType)
        {
            return new Reset(resetType);
        }

        public static FlashId CreateFlashId()
        {
            return new FlashId();
        }

        public static FastFlashWritePrimer CreateFastFlashWritePrimer()
        {
            return new FastFlashWritePrimer();
        }

        public static FastFlashWriteData CreateFastFlashWriteData(uint address, byte[] data)
        {
            return new FastFlashWriteData(address, data);
        }

        /// <summary>
        /// Builds a raw command with EGProbeCommand.None around the caller's bytes. The handling
        /// byte is cast unchecked to EGProbeHandling, so a value that is not a named member is
        /// passed on as it is.
        /// </summary>
        public static GProbeCommand CreateCustomCommand(byte[] data, byte handling)
        {
            return new GProbeCommand(EGProbeCommand.None, data, (EGProbeHandling)handling, 0, 0);
        }

        /// <summary>
        /// The begin part takes the address and the total byte count. The middle part takes only
        /// data, and the end part only a 16-bit CRC.
        /// </summary>
        public static FastFlashWriteDataBegin CreateFastFlashWriteDataBegin(uint address, uint totalCount)
        {
            return new FastFlashWriteDataBegin(address, totalCount);
        }
        public static FastFlashWriteDataMiddle CreateFastFlashWriteDataMiddle(byte[] data)
        {
            return new FastFlashWriteDataMiddle(data);
        }
        public static FastFlashWriteDataEnd CreateFastFlashWriteDataEnd(ushort crc)
        {
            return new FastFlashWriteDataEnd(crc);
        }
    }
}
