/*
 * Exception for command errors whose extra constructors build a message from the command name, a
 * line number and either a text or a bad parameter with its value.
 */
using System;

namespace ObvaVo
{
    public class CommandException : Exception
    {
        public CommandException() {}
        public CommandException(string message) : base(message) { }
        public CommandException(string message, Exception inner) : base(message, inner) { }

        public CommandException(string commandName, int line, string message)
            : base(string.Format("Command Exception [{0}] line {1}: {2}", commandName, line, message)) { }
        public CommandException(string commandName, int line, string parameter, string value)
            : base(string.Format("Command Exception [{0}] line {1}: Invalid parameter '{2}': {3}", commandName, line, parameter, value)) { }
    }
}
