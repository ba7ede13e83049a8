using System;
using System.Runtime.InteropServices;

namespace WinApi.Kernel32
{
    /// <summary>
    /// kernel32 FormatMessage. The Unicode string is passed pinned, so the text of the system
    /// error is written into the caller's preallocated buffer; it returns the characters written.
    /// </summary>
    internal static class ErrorCode
    {
        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int FormatMessage(int dwFlags, ref long lpSource, int dwMessageId, int dwLanguageId,
            string lpBuffer, int nSize, int Arguments);
    }
}
