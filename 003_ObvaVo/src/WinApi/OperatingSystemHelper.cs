using System;

namespace ObvaVo
{
    /// <summary>
    /// Windows version checks for the HID calls that first editions lack.
    /// </summary>
    public static class OperatingSystemHelper
    {
        /// <summary>
        /// True on the first edition of Windows 98 (4.10.1998), which has no HidD_GetNumInputBuffers.
        /// </summary>
        public static bool IsWindows98Gold()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32Windows && os.Version.Major == 4 && os.Version.Minor == 10 && os.Version.Build == 1998;
        }
    }
}
