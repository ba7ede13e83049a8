using System;
using System.Runtime.InteropServices;

namespace WinApi.Kernel32
{
    /// <summary>
    /// kernel32 event calls used by the overlapped HID transfers. The constant values match the
    /// Windows headers.
    /// </summary>
    internal static class Event
    {
        internal const int WAIT_OBJECT_0 = 0;
        internal const int WAIT_TIMEOUT = 0x102;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);
    }
}
