using System;

namespace ObvaVo
{
    /// <summary>
    /// This exception indicates an error decoding data from eeprom, parsing
    /// the data, or saving the data to eeprom.
    /// </summary>
    public class EepromException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EepromException() : base() { }

        /// <summary>
        /// Constructs an EepromException with a specific error string.
        /// </summary>
        /// <param name="message">String that explains error cause.</param>
        public EepromException(string message) : base(message) { }

        /// <summary>
        /// Constructs an EepromException that contains an inner exception.
        /// </summary>
        /// <param name="message">String that explains the error message.</param>
        /// <param name="inner">Inner exception that was caught and thrown with
        /// this exception.</param>
        public EepromException(string message, Exception inner) : base(message, inner) { }
    }
}
