/*
 * Flash page and header sizes, both 256; the BootBin and BinOffset enum members use the same 256.
 */
namespace ObvaVo
{
    public static class FlashMemory
    {
        public const int PageSize = 256;
        public const int HeaderSize = 256;
    }
}
