using System;
using ObvaVo.Actions;

namespace ObvaVo
{
    public class HidException : Exception
    {
        public HidException(string message)
            : base(message)
        {
        }
    }

    public class ScriptException : Exception
    {
        public ScriptException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A failed script action; OperationCancelled tells a cancelled action from a failed one.
    /// </summary>
    public class ScriptActionException : Exception
    {
        public ScriptAction Action { get; private set; }

        public bool OperationCancelled
        {
            // Only the direct inner exception is checked. A cancellation wrapped one level deeper
            // counts as a failure.
            get { return InnerException is OperationCanceledException; }
        }

        /// <summary>
        /// Without an innerException, OperationCancelled is false.
        /// </summary>
        public ScriptActionException(ScriptAction action, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Action = action;
        }
    }
}
