using System;

namespace ObvaVo.Switch
{

    /// <summary>
    /// Switch Exception class.
    /// </summary>
    public class SwitchException : Exception
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public SwitchException() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// The exception message.
        /// </param>
        public SwitchException(string message) : base(message) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// The exception message.
        /// </param>
        /// <param name="inner">
        /// The inner exception.
        /// </param>
        public SwitchException(string message, Exception inner) : base(message, inner) { }

    }

}
