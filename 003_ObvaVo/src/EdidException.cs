using System;

namespace ObvaVo
{
    /// <summary>
    /// Represents an exception that occured during the EDID parse
    /// </summary>
    public class EdidException : Exception
    {
        public EdidException()
        {
        }
        public EdidException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Keeps the original failure as InnerException so its cause is still reported.
        /// </summary>
        public EdidException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
