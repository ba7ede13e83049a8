/*
 * Command identifiers that each fit in one byte, with explicit values that are not in sequence.
 */
namespace ObvaVo.Actions
{
    public enum EUcCommandId : byte
    {
        Connect = 22,
        Quit = 81,
        Info = 73,
        Erase = 69,
        Write = 87,
        Read = 82,
    }
}
