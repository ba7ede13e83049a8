/*
 * Action result, log source, flash pattern and icon enums for the UI.
 */
namespace ObvaVo.UI
{
    /// <summary>
    /// The passing outcomes are not contiguous: Pass is 2 and PassWithWarning is 4, with Fail 3
    /// between them.
    /// </summary>
    public enum ActionStatus : int
    {
        NotStartedYet = 0,
        InProgress = 1,
        Pass = 2,
        Fail = 3,
        PassWithWarning = 4,
        Skip = 5,
    }

    /// <summary>
    /// Source names of log entries.
    /// </summary>
    public enum EStatusId : int
    {
        USB = 0,
    }

    public enum EFlashPattern : int
    {
        Off = 0,
        On = 1,
        SlowFlash = 2,
        FastFlash = 3,
        OffBlink = 4,
        OnBlink = 5,
    }

    public enum EIconType : int
    {
        IconOk = 0,
        IconWarning = 1,
        IconError = 2,
        IconRefresh = 3,
    }
}
