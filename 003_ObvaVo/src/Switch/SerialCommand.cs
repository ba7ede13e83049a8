/*
 * Defines exceptions for serial-link failures, with switch command errors as a subtype so that
 * catching SerialException also catches them. Some constructors fold the text sent and the text
 * received into the message.
 */
using System;
using System.Diagnostics;

namespace ObvaVo.Switch
{
    public class SerialException : Exception
    {
        public SerialException()
        {

        }

        public SerialException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message, the sent text and the received text are joined with labels into one message
        /// string.
        /// </summary>
        public SerialException(string message, string outputText, string currentInputText) :
            base(message + " Output Text: " + outputText + " Received Input Text: " + currentInputText)
        {
        }

        public SerialException(string message, Exception inner) :
            base(message, inner)
        {
        }
    }


    public class SwitchCommandException : SerialException
    {
        public SwitchCommandException()
        {

        }

        public SwitchCommandException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The full text is built here and passed to the single-string base constructor, so
        /// SerialException adds no labels of its own.
        /// </summary>
        public SwitchCommandException(string commandName, string message, string outputText, string currentInputText) :
            base("Switch Command: " + commandName + " Error: " + message + " Output Text: " + outputText + " Received Input Text: " + currentInputText)
        {
        }

        public SwitchCommandException(string message, Exception inner) :
            base(message, inner)
        {
        }
    }
}
