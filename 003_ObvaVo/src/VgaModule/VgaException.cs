/*
 * Exception whose constructors build messages with string.Format, optionally chaining an inner
 * exception or prefixing a command.
 */
using System;

namespace ObvaVo.VgaModule {
  public class VgaException : Exception {
    public VgaException() : base() { }
    /// <summary>
    /// Braces in message are format placeholders, so a literal brace must be doubled.
    /// </summary>
    public VgaException(string message, params object[] args)
      : base(string.Format(message, args)) {
    }
    public VgaException(Exception inner, string message, params object[] args)
      : base(string.Format(message, args), inner) {
    }

    /// <summary>
    /// Message becomes "[Cmd: &lt;cmd text&gt;]: &lt;formatted message&gt;".
    /// </summary>
    public VgaException(GProbeCommand cmd, string message, params object[] args)
      : base(string.Format("[Cmd: {0}]: {1}", cmd.ToString(), string.Format(message, args))) {
    }
    public VgaException(Exception inner, GProbeCommand cmd, string message, params object[] args)
      : base(string.Format("[Cmd: {0}]: {1}", cmd.ToString(), string.Format(message, args)), inner) {
    }
  }
}
