/*
 * States of an action: NotStarted is zero and every later state has a negative value.
 */
namespace ObvaVo.Automatisation
{
    public enum EActionState : int
    {
        NotStarted = 0,
        PreviewBegin = -1,
        InProgress = -2,
        ActionEnd = -3,
        Finished = -4,
        Cancelled = -5,
        Error = -6,
    }
}
