/*
 * Turns the last Win32 error into text. It reads the error code and has the FormatMessage wrapper
 * write the system message into a 129-character buffer with a limit of 128. When more than two
 * characters come back, it removes the two at the end of the returned length, the trailing line
 * break, and wraps the result with the calling function's name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WinApi
{
    internal static class Helper
    {
        internal static string GetLastErrorToString(string lastFunctionCalled)
        {
            Int32 error_rc = Marshal.GetLastWin32Error();
            String buffer = new String(Convert.ToChar(0), 129);
            Int64 res = 0;

            Int32 errorLen = WinApi.Kernel32.ErrorCode.FormatMessage(4096, ref res, error_rc, 0, buffer, 128, 0);

            if (errorLen > 2)
            {
                buffer = buffer.Remove(errorLen - 2, 2);
            }

            buffer = "\r\n" + lastFunctionCalled + "\r\nResult = " + buffer + "\r\n";

            return buffer;
        }
    }
}
