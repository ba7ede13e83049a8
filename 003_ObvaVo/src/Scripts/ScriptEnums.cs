/*
 * Script command kinds, message targets and script status; the status values run NotStarted,
 * InProgress, three completion levels, then Cancelling and Error.
 */
namespace ObvaVo.Scripts
{
    public enum ECommandId : int
    {
        Read = 0,
        Write = 1,
    }

    public enum EDirection : int
    {
        Left = 0,
        Right = 1,
    }

    public enum EMessageOutput : int
    {
        Output = 0,
        Log = 1,
    }

    public enum EScriptStatus : int
    {
        NotStarted = 0,
        InProgress = 1,
        FunctionCompleted = 2,
        CommandCompleted = 3,
        ScriptCompleted = 4,
        Cancelling = 5,
        Error = 6,
    }
}
