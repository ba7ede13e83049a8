/*
 * Managed declarations of Windows hid.dll functions and structures. They query attributes, strings
 * and capabilities, and read or write input, output and feature reports on a device handle that is
 * already open. Each import sets SetLastError, so after a false return Marshal.GetLastWin32Error
 * gives the cause. HidP_GetCaps and HidP_GetValueCaps need the pointer from HidD_GetPreparsedData,
 * which must later be released with HidD_FreePreparsedData.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WinApi
{
    internal static class Hid
    {
        /// <summary>
        /// Report-type values for the ReportType parameter of HidP_GetValueCaps.
        /// </summary>
        internal const short HidP_Input = 0;
        internal const short HidP_Output = 1;
        internal const short HidP_Feature = 2;

        /// <summary>
        /// Discards any input reports already queued for the handle.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_FlushQueue", SetLastError = true)]
        internal static extern bool HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        /// <summary>
        /// Releases the data HidD_GetPreparsedData allocated; call it once per successful get,
        /// after the last HidP_ call that uses it.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_FreePreparsedData", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        /// <summary>
        /// HIDD_ATTRIBUTES.Size must hold the marshalled struct size before this call.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetAttributes", SetLastError = true)]
        internal static extern bool HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        /// <summary>
        /// In this and the other report calls, the buffer's first byte is the report id, and its
        /// length should be at least the matching HIDP_CAPS report byte length.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetFeature", SetLastError = true)]
        internal static extern bool HidD_GetFeature(SafeFileHandle HidDeviceObject, byte[] lpReportBuffer, int ReportBufferLength);

        /// <summary>
        /// Fetches an input report on request, apart from the queued input stream.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetInputReport", SetLastError = true)]
        internal static extern bool HidD_GetInputReport(SafeFileHandle HidDeviceObject, byte[] lpReportBuffer, int ReportBufferLength);

        /// <summary>
        /// Writes the device interface class GUID for HID devices; it returns nothing, so there is
        /// no status to check.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetHidGuid", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", EntryPoint = "HidD_GetNumInputBuffers", SetLastError = true)]
        internal static extern bool HidD_GetNumInputBuffers(SafeFileHandle HidDeviceObject, ref int NumberBuffers);

        /// <summary>
        /// Allocates preparsed data and writes its pointer into the ref argument; pair it with
        /// HidD_FreePreparsedData.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetPreparsedData", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", EntryPoint = "HidD_SetFeature", SetLastError = true)]
        internal static extern bool HidD_SetFeature(SafeFileHandle HidDeviceObject, byte[] lpReportBuffer, int ReportBufferLength);

        /// <summary>
        /// Sets how many input reports are queued for this handle; HidD_FlushQueue empties that
        /// queue.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_SetNumInputBuffers", SetLastError = true)]
        internal static extern bool HidD_SetNumInputBuffers(SafeFileHandle HidDeviceObject, int NumberBuffers);

        [DllImport("hid.dll", EntryPoint = "HidD_SetOutputReport", SetLastError = true)]
        internal static extern bool HidD_SetOutputReport(SafeFileHandle HidDeviceObject, byte[] lpReportBuffer, int ReportBufferLength);

        /// <summary>
        /// Returns a status int rather than a bool, so success is HIDP_STATUS_SUCCESS, not any
        /// non-zero value.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidP_GetCaps", SetLastError = true)]
        internal static extern int HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        /// <summary>
        /// ValueCapsLength goes in as the number of value-caps entries the byte buffer can hold and
        /// comes back as the number written, so the buffer must be sized for that many entries.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidP_GetValueCaps", SetLastError = true)]
        internal static extern int HidP_GetValueCaps(int ReportType, byte[] ValueCaps, ref int ValueCapsLength, IntPtr PreparsedData);

        [DllImport("hid.dll", EntryPoint = "HidD_GetPhysicalDescriptor", SetLastError = true)]
        internal static extern bool HidD_GetPhysicalDescriptor(SafeFileHandle HidDeviceObject, byte[] lpBuffer, int BufferLength);

        /// <summary>
        /// The string calls write UTF-16 text into the byte buffer, ended by a null character, so
        /// decode with a Unicode encoding.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetManufacturerString", SetLastError = true)]
        internal static extern bool HidD_GetManufacturerString(SafeFileHandle HidDeviceObject, byte[] lpBuffer, int BufferLength);

        [DllImport("hid.dll", EntryPoint = "HidD_GetProductString", SetLastError = true)]
        internal static extern bool HidD_GetProductString(SafeFileHandle HidDeviceObject, byte[] lpBuffer, int BufferLength);

        [DllImport("hid.dll", EntryPoint = "HidD_GetSerialNumberString", SetLastError = true)]
        internal static extern bool HidD_GetSerialNumberString(SafeFileHandle HidDeviceObject, byte[] lpBuffer, int BufferLength);

        /// <summary>
        /// Size (4 bytes) plus three ushorts is 10 bytes, padded to 12 by sequential layout; 12 is
        /// the value Size must hold.
        /// </summary>
        internal struct HIDD_ATTRIBUTES
        {
            internal int Size;
            internal ushort VendorID;
            internal ushort ProductID;
            internal ushort VersionNumber;
        }

        /// <summary>
        /// Filled by HidP_GetCaps; the three report byte lengths give the buffer sizes for the
        /// report calls, report id byte included.
        /// </summary>
        internal struct HIDP_CAPS
        {
            internal short Usage;
            internal short UsagePage;
            internal short InputReportByteLength;
            internal short OutputReportByteLength;
            internal short FeatureReportByteLength;
            /// <summary>
            /// The 17-element Reserved array keeps the counts that follow at their native offsets;
            /// the field order must not change.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            internal short[] Reserved;
            internal short NumberLinkCollectionNodes;
            internal short NumberInputButtonCaps;
            internal short NumberInputValueCaps;
            internal short NumberInputDataIndices;
            internal short NumberOutputButtonCaps;
            internal short NumberOutputValueCaps;
            internal short NumberOutputDataIndices;
            internal short NumberFeatureButtonCaps;
            internal short NumberFeatureValueCaps;
            internal short NumberFeatureDataIndices;
        }
    }
}
