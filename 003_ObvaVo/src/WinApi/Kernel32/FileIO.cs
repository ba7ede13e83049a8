/*
 * Declares kernel32 bindings and the flag values they take. Callers open a path with CreateFile,
 * move raw bytes with ReadFile and WriteFile, and use CancelIo and GetOverlappedResult for
 * overlapped transfers.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WinApi.Kernel32
{
    internal static class FileIO
    {
        internal const int OPEN_EXISTING = 3;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint GENERIC_READ = 0x80000000;

        internal const int FILE_SHARE_READ = 0x1;
        internal const int FILE_SHARE_WRITE = 0x2;

        /// <summary>
        /// This is the native failure value of CreateFile. With a SafeFileHandle return, a failure
        /// shows up as IsInvalid.
        /// </summary>
        internal const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Has the same value as GENERIC_WRITE but belongs in dwFlagsAndAttributes, not
        /// dwDesiredAccess.
        /// </summary>
        internal const int FILE_FLAG_OVERLAPPED = 0x40000000;

        [StructLayout(LayoutKind.Sequential)]
        internal class SECURITY_ATTRIBUTES
        {
            internal int nLength = 0;
            internal int lpSecurityDescriptor = 0;
            internal int bInheritHandle = 0;
        }

        /// <summary>
        /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error after a
        /// false or invalid result.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode,
            IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        /// <summary>
        /// The buffer is unmanaged memory owned by the caller. For an overlapped read it must stay
        /// allocated until the operation completes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadFile(SafeFileHandle hFile, IntPtr lpBuffer, int nNumberOfBytesToRead,
            ref int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, int nNumberOfBytesToWrite,
            ref int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Int32 CancelIo(SafeFileHandle hFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool GetOverlappedResult(SafeFileHandle hFile, IntPtr lpOverlapped,
            ref int lpNumberOfBytesTransferred, bool bWait);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean CloseHandle(IntPtr handle);
    }
}
