using System;
using System.Runtime.InteropServices;

namespace WinApi
{
    /// <summary>
    /// Configuration manager (cfgmgr32) calls used to ask Windows for a scan of hardware changes.
    /// Both return CR_SUCCESS (0) on success.
    /// </summary>
    internal static class Win32Api
    {
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern int CM_Locate_DevNodeA(ref int pdnDevInst, string pDeviceID, int ulFlags);

        [DllImport("cfgmgr32.dll", SetLastError = true)]
        internal static extern int CM_Reenumerate_DevNode(int dnDevInst, int ulFlags);
    }
}
