using System;

namespace ObvaVo.Automatisation
{
    /// <summary>
    /// Distinct type so catch blocks can separate automation failures from other exceptions. It
    /// holds no state of its own: the message and cause pass unchanged to Exception, so wrap a
    /// lower-level error with the two-argument constructor to keep it in InnerException.
    /// </summary>
    public class AutomatisationException : Exception
    {
        //
        // Summary:
        //     Initializes a new instance of the ObvaVo.Automatisation.AutomatisationException class with default
        //     properties.
        public AutomatisationException()
        { }

        //
        // Summary:
        //     Initializes a new instance of the ObvaVo.Automatisation.AutomatisationException class with a specified
        //     error message.
        //
        // Parameters:
        //   message:
        //     The message that describes the error.
        public AutomatisationException(string message)
            : base(message) { }

        //
        // Summary:
        //     Initializes a new instance of the ObvaVo.Automatisation.AutomatisationException class with a specified
        //     error message and a reference to the inner exception that is the cause of this
        //     exception.
        //
        // Parameters:
        //   message:
        //     The error message that explains the reason for the exception.
        //
        //   inner:
        //     The exception that is the cause of the current exception. If the innerException
        //     parameter is not null, the current exception is raised in a catch block that
        //     handles the inner exception.
        public AutomatisationException(string message, Exception inner)
            : base(message, inner) { }
    }
}
