/*
 * An exception type in the VLCP namespace that adds no members of its own beyond three
 * pass-through constructors.
 */
using System;
using System.Net.NetworkInformation;
using FreescaleHelper;

namespace ObvaVo.VLCP
{
    public class VlcpException : Exception
    {
        public VlcpException()
        {
        }

        public VlcpException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public VlcpException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
