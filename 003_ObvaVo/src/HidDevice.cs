/*
 * Wraps one Windows HID device, given its device path, for reading and writing reports. The
 * constructor splits the path on '#' to get InstanceId and UniqueID. While holding a HidHelper
 * permission, it opens short-lived handles to read the product strings, serial number, vendor and
 * product ids, and report capabilities. SpecialConnect must then open three long-lived handles,
 * which Read and Write pass to a report class. That class uses HidD_GetInputReport and
 * HidD_SetOutputReport when UseControlTransfert is set, and overlapped ReadFile and WriteFile with
 * a timeout otherwise. Byte 0 of every report is the report ID, which Read stores in ReportId and
 * Write puts in front of the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ObvaVo
{
    public class HidDevice
    {
        //Variables
        #region Variables

        private const string MODULE_NAME = "Hid";

        /// <summary>
        /// Query handle opened with no read or write access; the info methods reassign it, and
        /// after SpecialConnect it is the handle the control and feature transfers use.
        /// </summary>
        private SafeFileHandle m_hidHandle = null;
        /// <summary>
        /// Opened by SpecialConnect for overlapped reading; only the interrupt-transfer read uses
        /// it.
        /// </summary>
        private SafeFileHandle m_readHandle = null;
        /// <summary>
        /// Opened by SpecialConnect for overlapped writing; only the interrupt-transfer write uses
        /// it.
        /// </summary>
        private SafeFileHandle m_writeHandle = null;

        /// <summary>
        /// Filled by FindDeviceCapabilities during construction; the report size properties and the
        /// checks in Read and Write read it.
        /// </summary>
        private WinApi.Hid.HIDP_CAPS m_capabilities; // capabilites of the hid device

        private WinApi.Hid.HIDD_ATTRIBUTES m_deviceAttributes; // attributes of the hid device

        #endregion Variables

        //Properties
        #region Properties

        public string DevicePathName { get; private set; }

        public string ProductId { get; private set; }

        public string VendorId { get; private set; }

        public string InstanceId { get; private set; }

        public string VersionNumber { get; private set; }

        public string Manufacturer { get; private set; }

        public string PhysicalDescription { get; private set; }

        public string Product { get; private set; }

        public byte[] SerialNumber { get; private set; }

        /// <summary>
        /// Text form, through ConversionHelper, of the eight serial bytes produced by
        /// FormatSerialNumber.
        /// </summary>
        public string SerialNumberString
        {
            get
            {
                return ConversionHelper.BytesArrayToStringNoSpace(this.SerialNumber);
            }
        }

        public string UniqueID { get; private set; }

        /// <summary>
        /// Chooses the transfer used by Read and Write: true uses the HidD input and output report
        /// calls, false uses overlapped file I/O.
        /// </summary>
        public bool UseControlTransfert { get; set; }

        /// <summary>
        /// Report ID written as byte 0 of each outgoing report; every successful Read overwrites it
        /// with byte 0 of the report received.
        /// </summary>
        public byte ReportId { get; set; }

        /// <summary>
        /// Set from the input report length at construction and used as the read buffer size,
        /// report ID byte included.
        /// </summary>
        public int InputSize { get; set; }

        /// <summary>
        /// Set from the output report length at construction; Write allocates this many bytes and
        /// rejects data longer than it.
        /// </summary>
        public int OutputSize { get; set; }

        public bool ReadAvailable { get; private set; }

        public bool WriteAvailable { get; private set; }

        /// <summary>
        /// Input buffer count reported by the driver, or 2 when the query does not supply one.
        /// </summary>
        public int InputBufferSize { get; private set; }

        
        // The capabilities

        public int InputReportSize
        {
            get
            {
                return m_capabilities.InputReportByteLength;
                
            }
        }

        public int OutputReportSize
        {
            get
            {
                return m_capabilities.OutputReportByteLength;
            }
        }

        public int FeatureReportSize
        {
            get
            {
                return m_capabilities.FeatureReportByteLength;
            }
        }

        
        public string Description
        {
            get
            {
                // With a product string the text reads like "Pad (1234-5678) Serial: ...";
                // otherwise it is only vendor and product id, "1234-5678".
                if (Product != null && Product.Length > 0)
                {
                    return string.Format("{0} ({1}-{2}) Serial: {3}",Product, VendorId, ProductId, SerialNumberString);
                }
                else
                {
                    return string.Format("{0}-{1}", VendorId, ProductId);
                }
            }
        }
        #endregion Properties


        //Constructors
        #region Constructors
        /// <summary>
        /// Empty default constructor
        /// </summary>
        public HidDevice()
        {   
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="devicePath"></param>
        public HidDevice(string devicePath)
            : this()
        {
            this.DevicePathName = devicePath;
            // A path such as \\?\hid#vid_1234&pid_5678#7&1a2b&0&0000#{guid} splits into four
            // parts: part 2 becomes InstanceId ("7&1a2b&0&0000"), and parts 1 and 2 joined by "_"
            // become UniqueID. A path with fewer than three parts throws IndexOutOfRangeException.
            string[] arrayId = this.DevicePathName.Split(new String[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            this.InstanceId = arrayId[2];
            this.UniqueID = arrayId[1] + "_" + arrayId[2];
            // Device info is read here, so constructing a HidDevice already opens the device.
            this.GetDeviceInfo();
        }
        #endregion Constructors

        //Methods
        #region Methods

        #region Device Info
        /// <summary>
        /// Read information about a device
        /// </summary>
        private void GetDeviceInfo()
        {
            try
            {
                // The permission keyed by UniqueID is held for the whole query and released in the
                // finally block even if a call throws.
                HidHelper.GetPermission(this.UniqueID);

                lock (this)
                {
                    // Access 0 opens the device for queries only, sharing 3 lets others read and
                    // write it, and disposition 3 opens an existing device.
                    m_hidHandle = WinApi.Kernel32.FileIO.CreateFile(this.DevicePathName, 0, 3, IntPtr.Zero, 3, 0, 0);
                    if (m_hidHandle != null)
                    {
                        // get physical descriptor
                        var bufferPhysical = new byte[128];
                        // HID strings arrive as UTF-16 in 128-byte zeroed buffers that
                        // ConversionHelper turns into text; the physical descriptor call is given
                        // only 100 bytes of its buffer.
                        WinApi.Hid.HidD_GetPhysicalDescriptor(m_hidHandle, bufferPhysical, 100);
                        this.PhysicalDescription = ConversionHelper.BytesArrayToStringUnicode(bufferPhysical);

                        var bufferManufacturer = new byte[128];
                        WinApi.Hid.HidD_GetManufacturerString(m_hidHandle, bufferManufacturer, 128);
                        this.Manufacturer = ConversionHelper.BytesArrayToStringUnicode(bufferManufacturer);

                        byte[] bufferProduct = new byte[128];
                        WinApi.Hid.HidD_GetProductString(m_hidHandle, bufferProduct, 128);
                        this.Product = ConversionHelper.BytesArrayToStringUnicode(bufferProduct);

                        byte[] bufferSerialNumber = new byte[128];
                        WinApi.Hid.HidD_GetSerialNumberString(m_hidHandle, bufferSerialNumber, 128);
                        // The raw serial buffer is reduced to eight bytes; see FormatSerialNumber.
                        var nSerialNumber = this.FormatSerialNumber(bufferSerialNumber);
                        this.SerialNumber = nSerialNumber;

                        // HidD_GetAttributes needs the structure's Size field set to its own size
                        // before the call.
                        this.m_deviceAttributes.Size = Marshal.SizeOf(this.m_deviceAttributes);
                        WinApi.Hid.HidD_GetAttributes(this.m_hidHandle, ref this.m_deviceAttributes);
                        // Ids become four uppercase hex digits, so vendor id 0x12AB becomes
                        // "12AB".
                        this.VendorId = this.m_deviceAttributes.VendorID.ToString("X4");
                        this.ProductId = this.m_deviceAttributes.ProductID.ToString("X4");
                        this.VersionNumber = this.m_deviceAttributes.VersionNumber.ToString("X4");

                        // Capabilities must be read before the next lines, which copy the report
                        // lengths into InputSize and OutputSize.
                        this.FindDeviceCapabilities();


                        this.InputSize = this.m_capabilities.InputReportByteLength;

                        this.OutputSize = this.m_capabilities.OutputReportByteLength;

                        #region set device buffer size
                        //Default value 2
                        int numberOfBuffers = 2;
                        // The returned flag is ignored: if the query does not write a count, the
                        // default 2 stays.
                        this.GetNumberOfInputBuffers(ref numberOfBuffers);

                        this.InputBufferSize = numberOfBuffers;


                        #endregion set device buffer size
                        // FindDeviceCapabilities and GetNumberOfInputBuffers may each have stored
                        // their own handle in m_hidHandle, so this Close acts on whatever handle
                        // the field holds now.
                        this.m_hidHandle.Close();
                    }
                }
            }
            finally
            {
                HidHelper.ReleasePermission(this.UniqueID);
            }
        }

        /// <summary>
        /// Walks the first 16 bytes and keeps those at even indexes, the low byte of each of the
        /// first eight UTF-16 characters, then reverses them. With the 128-byte buffer this always
        /// yields eight bytes: a serial "1234" gives four zero bytes followed by the bytes of
        /// "4321".
        /// </summary>
        private byte[] FormatSerialNumber(byte[] nonFormattedSerialNumber)
        {
            List<byte> lstSerial = new List<byte>(16);

            int idx = 0;

            foreach (byte b in nonFormattedSerialNumber)
            {
                if ((idx & 1) == 0)
                {
                    lstSerial.Add(nonFormattedSerialNumber[idx]);
                    
                }
                idx++;
                if (idx == 16)
                {
                    break;
                }
            }

            lstSerial.Reverse();


            return lstSerial.ToArray();
        }

        private bool FlushQueue(SafeFileHandle hidHandle)
        {
            return WinApi.Hid.HidD_FlushQueue(hidHandle);
        }

        /// <summary>
        /// This method finds the device capabilities by calling a 
        /// method in the class HIDImports
        /// </summary>
        /// <returns></returns>
        private bool FindDeviceCapabilities()
        {
            // Returns the result of freeing the preparsed data when a pointer was obtained,
            // otherwise that of HidD_GetPreparsedData; the capabilities themselves land in
            // m_capabilities.
            var bSuccess = false;

            try
            {
                lock (this)
                {

                    m_hidHandle = WinApi.Kernel32.FileIO.CreateFile(this.DevicePathName, 0, 3, IntPtr.Zero, 3, 0, 0);
                    if (m_hidHandle != null)
                    {
                        IntPtr preParsedDataPointer = IntPtr.Zero;
                        // The preparsed data is allocated by the HID library; HidP_GetCaps reads
                        // the report lengths and usage from it, and it must be released with
                        // HidD_FreePreparsedData.
                        bSuccess = WinApi.Hid.HidD_GetPreparsedData(m_hidHandle, ref preParsedDataPointer);

                        // get the device capabilities
                        WinApi.Hid.HidP_GetCaps(preParsedDataPointer, ref m_capabilities);

                        // remove the buffer for the capabilities struct
                        if (preParsedDataPointer != IntPtr.Zero)
                            bSuccess = WinApi.Hid.HidD_FreePreparsedData(preParsedDataPointer);

                        m_hidHandle.Close();
                    }
                }
            }
            catch
            {
                throw;
            }

            return bSuccess;
        }

        internal string GetHidUsage()
        {
            var returnHidUsage = "";
            // Combines usage page and usage as page * 256 + usage: generic desktop page 1 with
            // mouse usage 2 gives 0x0102, and keyboard usage 6 gives 0x0106, matching
            // GenericDesktopUsage.
            var usage = (m_capabilities.UsagePage * 256) + m_capabilities.Usage;
            if (usage == Convert.ToInt32(GenericDesktopUsage.HID_USAGE_GENERIC_MOUSE))
            {
                returnHidUsage = "mouse";
            }
            else if (usage == Convert.ToInt32(GenericDesktopUsage.HID_USAGE_GENERIC_KEYBOARD))
            {
                returnHidUsage = "keyboard";
            }
            else
            {
                returnHidUsage = "other";
            }
            return returnHidUsage;
        }


        private bool GetNumberOfInputBuffers(ref int numberOfInputBuffers)
        {
            // On success the driver's input buffer count is written into numberOfInputBuffers; on
            // failure it is left unchanged. On Windows 98 Gold it is set to 2 without asking.
            var bSuccess = false;
            // later 98 gold editions and xp have support for this function
            // if we are successful with it return the count otherwise we are
            // going to use the default value 
            if (!OperatingSystemHelper.IsWindows98Gold())
            {
                lock (this)
                {
                    m_hidHandle = WinApi.Kernel32.FileIO.CreateFile(this.DevicePathName, 0, 3, IntPtr.Zero, 3, 0, 0);
                    if (m_hidHandle != null)
                    {
                        bSuccess = WinApi.Hid.HidD_GetNumInputBuffers(m_hidHandle, ref numberOfInputBuffers);
                        m_hidHandle.Close();
                    }
                }
            }
            else
            {
                numberOfInputBuffers = 2;
                bSuccess = true;
            }

            return bSuccess;
        }
        private void OutputDebugCapabilities()
        {
        }
        #endregion Device Info
        #region I/O


        public void SpecialConnect()
        {
            // Opens three handles on one path: a query handle, a read handle (0x80000000, generic
            // read) and a write handle (0x40000000, generic write). The last two use flag
            // 0x40000000 for overlapped I/O, which the interrupt transfers need. ReadAvailable and
            // WriteAvailable are set before the check that throws HidException.
            HidHelper.GetPermission(this.UniqueID);

            this.m_hidHandle = WinApi.Kernel32.FileIO.CreateFile(this.DevicePathName, 0, 3, IntPtr.Zero, 3, 0, 0);
            this.m_readHandle = WinApi.Kernel32.FileIO.CreateFile(this.DevicePathName, 0x80000000, 3, IntPtr.Zero, 3, 0x40000000, 0);
            this.m_writeHandle = WinApi.Kernel32.FileIO.CreateFile(this.DevicePathName, 0x40000000, 3, IntPtr.Zero, 3, 0x40000000, 0);

            this.ReadAvailable = this.m_readHandle != null && !this.m_readHandle.IsInvalid && !this.m_readHandle.IsClosed;
            this.WriteAvailable = this.m_writeHandle != null && !this.m_writeHandle.IsInvalid && !this.m_writeHandle.IsClosed;

            if (this.m_hidHandle == null || 
                ! this.ReadAvailable || 
                ! this.WriteAvailable || 
                this.m_hidHandle.IsClosed)
            {
                throw new HidException(string.Format("Unable to read with hid device '{0}'", this.Description));
            }
        }

        public bool SpecialIsConnected()
        {
            // hid is connected if all three handles are valid
            if (m_hidHandle == null || m_hidHandle.IsClosed || m_hidHandle.IsInvalid)
            {
                return false;
            }
            if (m_readHandle == null || m_readHandle.IsClosed || m_readHandle.IsInvalid)
            {
                return false;
            }
            if (m_writeHandle == null || m_writeHandle.IsClosed || m_writeHandle.IsInvalid)
            {
                return false;
            }

            return true;
        }

        public void SpecialDisconnect()
        {
            // close file handles - the wait to be sure to be closed
            try
            {
                // Each open handle is closed and the loop sleeps 1 ms until SafeHandle reports it
                // closed. The field is then set to null so SpecialIsConnected returns false; an
                // invalid handle is left in its field.
                if (m_hidHandle != null && !m_hidHandle.IsInvalid)
                {
                    m_hidHandle.Close();
                    while (!m_hidHandle.IsClosed)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    m_hidHandle = null;
                }
                if (m_readHandle != null && !m_readHandle.IsInvalid)
                {
                    m_readHandle.Close();
                    while (!m_readHandle.IsClosed)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    m_readHandle = null;
                }
                if (m_writeHandle != null && !m_writeHandle.IsInvalid)
                {
                    m_writeHandle.Close();
                    while (!m_writeHandle.IsClosed)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    m_writeHandle = null;
                }
            }
            finally
            {
                // Releases the permission taken by SpecialConnect even when closing a handle
                // throws.
                HidHelper.ReleasePermission(this.UniqueID);
            }
        }

        /// <summary>
        /// Perform a read.
        /// </summary>
        /// <param name="dataIn">Buffer to contain the data</param>
        public void Read(out byte[] dataIn, int waitOverride)
        {
            // Uses the handles from SpecialConnect. With InputSize 65, byte 0 of the 65-byte
            // buffer is stored in ReportId and bytes 1 to 64 are returned in dataIn, which has
            // InputSize - 1 bytes. waitOverride is the interrupt path's timeout in milliseconds;
            // the control path ignores it.
            if (m_capabilities.InputReportByteLength > 0)
            {
                // call the report's read function
                var readBuffer = new byte[this.InputSize];
                var success = false;
                string errorMessage = "";

                if (this.UseControlTransfert)
                {
                    var report = new ReportViaControlTransfer(m_hidHandle, m_readHandle, m_writeHandle);
                    // Both report classes implement ReportIn explicitly, so Read is reachable only
                    // through this interface cast, which succeeds for either class.
                    var report2 = report as ReportIn;
                    if (report2 != null)
                    {
                        report2.Read(ref readBuffer, waitOverride, ref success, ref errorMessage);
                    }
                }
                else
                {
                    var report = new ReportViaInterruptTransfer(m_hidHandle, m_readHandle, m_writeHandle);
                    var report2 = report as ReportIn;
                    if (report2 != null)
                    {
                        report2.Read(ref readBuffer, waitOverride, ref success, ref errorMessage);
                    }
                }



                if (!success)
                {
                    throw new HidException(string.Format("Error in HID Read: {0}",errorMessage));
                }

                // Failures have already thrown above, so the buffer here holds a completed report.
                byte val = readBuffer[0];
                this.ReportId = val;
                dataIn = new byte[InputSize - 1];
                for (int i = 1; i < readBuffer.Length; i++)
                {
                    dataIn[i - 1] = readBuffer[i];
                }

            }
            else
            {
                throw new HidException("Input Report Byte Length is 0. Unable to write data");
            }

        }

        /// <summary>
        /// Perform a write
        /// </summary>
        /// <param name="dataOut"></param>
        public void Write( byte[] dataOut)
        {

            #region write buffer checking

            // Data may use at most OutputReportByteLength - 1 bytes, because byte 0 carries the
            // report ID, and no more than OutputSize bytes; with an output report length of 65, 64
            // data bytes pass and 65 throw.
            if (m_capabilities.OutputReportByteLength <= 0)
            {
                throw new HidException("Supported Output Report Byte Length is 0. Unable to write data");
            }

            if (dataOut.Length >= m_capabilities.OutputReportByteLength)
            {
                throw new HidException(string.Format("Write buffer is bigger or equals to OutputReportByte ({0}). You can send up to OutputReportByte - 1 ({1}) bytes. (The first byte is used for the report ID).",
                    m_capabilities.OutputReportByteLength,
                    m_capabilities.OutputReportByteLength - 1));
            }

            if (dataOut.Length > OutputSize)
            {
                throw new HidException(string.Format("The specified data to send takes more space ({0}) than the specified output size ({1})",
                    dataOut.Length,
                    this.OutputSize));
            }
            #endregion write buffer checking

            

            // Bytes after the data stay zero, so a short dataOut is padded to the full report
            // size.
            byte[] writeBuffer = new byte[OutputSize];
            // ReportId is whatever the last Read received or the caller set.
            writeBuffer[0] = this.ReportId;
            dataOut.CopyTo(writeBuffer, 1);
            var success = false;
            string errorMessage = "";


            if (this.UseControlTransfert)
            {
                var report = new ReportViaControlTransfer(m_hidHandle, m_readHandle, m_writeHandle);
                // Write is an explicit interface member, so it is reached through the ReportOut
                // cast.
                var report2 = report as ReportOut;
                if (report2 != null)
                {
                    success = report2.Write(writeBuffer, ref errorMessage);
                }
            }
            else
            {
                var report = new ReportViaInterruptTransfer(m_hidHandle, m_readHandle, m_writeHandle);
                var report2 = report as ReportOut;
                if (report2 != null)
                {
                    success = report2.Write(writeBuffer, ref errorMessage);
                }
            }
            
            if (!success)
            {
                throw new HidException(string.Format("Error in HID Write: {0}",errorMessage));
            }            
        }
        #endregion I/O

        #endregion Methods

        #region Private Classes
        /// <summary>
        /// Stores the three handles given by HidDevice; the report classes use them but never close
        /// them.
        /// </summary>
        internal class BasicReport
        {
            
            protected SafeFileHandle m_hidHandle;
            protected SafeFileHandle m_readHandle;
            protected SafeFileHandle m_writeHandle;

            /// <summary>
            /// Instantiate the class
            /// </summary>
            internal BasicReport(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle)
            {
                this.m_hidHandle = hidHandle;
                this.m_readHandle = readHandle;
                this.m_writeHandle = writeHandle;
            }
        }
        
        /// <summary>
        /// Feature reports go through the query handle with HidD_GetFeature and HidD_SetFeature;
        /// errorMessage is left unchanged, so a failure carries no text.
        /// </summary>
        internal class FeatureReport : BasicReport , ReportIn, ReportOut
        {

            /// <summary>
            /// Instantiate the class
            /// </summary>
            internal FeatureReport(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle)
                : base(hidHandle, readHandle, writeHandle)
            {}
            

            void ReportIn.Read(ref byte[] inFeatureReportBuffer, int waitOverride, ref bool success, ref string errorMessage)
            {
                success = WinApi.Hid.HidD_GetFeature(this.m_hidHandle, inFeatureReportBuffer, inFeatureReportBuffer.Length);
            }

            bool ReportOut.Write(byte[] outFeatureReportBuffer, ref string errorMessage)
            {
                return WinApi.Hid.HidD_SetFeature(this.m_hidHandle, outFeatureReportBuffer, outFeatureReportBuffer.Length);
            }
        }
        
        /// <summary>
        /// Control-transfer reports also use the query handle and need no overlapped handles;
        /// errorMessage is never set here, so a failure reaches the caller with an empty message.
        /// </summary>
        internal class ReportViaControlTransfer : BasicReport, ReportIn, ReportOut
        {

            public ReportViaControlTransfer(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle)
                : base(hidHandle, readHandle, writeHandle)
            {}

            void ReportIn.Read(ref byte[] inputReportBuffer, int waitOverride, ref bool success, ref string errorMessage)
            {
                // The length given is the length of the buffer.
                success = WinApi.Hid.HidD_GetInputReport(this.m_hidHandle, inputReportBuffer, inputReportBuffer.Length);
            }

            bool ReportOut.Write(byte[] outputReportBuffer, ref string errorMessage)
            {

                // Holds the HidD_SetOutputReport result, true when the report was sent, and is
                // returned as the success flag.
                var somethingWrong = WinApi.Hid.HidD_SetOutputReport(this.m_hidHandle, outputReportBuffer, outputReportBuffer.Length);
                return somethingWrong;

            }
        }

        /// <summary>
        /// Performs overlapped transfers on the read and write handles, each call waiting on its
        /// own event up to a timeout.
        /// </summary>
        internal class ReportViaInterruptTransfer : BasicReport, ReportIn, ReportOut
        {
            /// <summary>
            /// Instantiate the class
            /// </summary>
            internal ReportViaInterruptTransfer(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle)
                : base(hidHandle, readHandle,writeHandle)
            {}
            void ReportIn.Read(ref byte[] inputReportBuffer, int waitOverride, ref bool success, ref string errorMessage)
            {
                IntPtr eventObject = IntPtr.Zero;
                NativeOverlapped readHidOverlapped = new NativeOverlapped();

                // Each call gets a fresh event and OVERLAPPED structure, so concurrent transfers
                // share no wait state.
                this.PrepareForOverlappedTransfer(out readHidOverlapped, out eventObject);

                // Windows fills this unmanaged buffer and uses the OVERLAPPED copy while the read
                // is pending, so both stay allocated until the read completes or is cancelled.
                IntPtr inputReportBufferPointer = Marshal.AllocHGlobal(inputReportBuffer.Length);
                IntPtr readHidOverlappedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(readHidOverlapped));
                Marshal.StructureToPtr(readHidOverlapped, readHidOverlappedPointer, false);
                int PreLength = 0;

                // A false result usually means the read is pending, and the event is then awaited
                // for waitOverride milliseconds.
                success = WinApi.Kernel32.FileIO.ReadFile(this.m_readHandle, inputReportBufferPointer, inputReportBuffer.Length, ref PreLength, readHidOverlappedPointer);
                if (!success)
                {
                    var waits = WinApi.Kernel32.Event.WaitForSingleObject(eventObject, waitOverride);
                    switch (waits)
                    {
                        //Returned because the specified object was signaled
                        case WinApi.Kernel32.Event.WAIT_OBJECT_0:
                            // bWait false suffices because the event is already signaled;
                            // PreLength receives the byte count.
                            success = WinApi.Kernel32.FileIO.GetOverlappedResult(this.m_readHandle, readHidOverlappedPointer, ref PreLength, false);
                            if (!success)
                            {
                                System.ComponentModel.Win32Exception exception = new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                errorMessage = string.Format("GetOverlappedResult failed: {0}", exception.Message);
                            }
                            break;
                        //Time out
                        case WinApi.Kernel32.Event.WAIT_TIMEOUT:
                        default:
                            success = false;
                            errorMessage = string.Format("WaitForSingleObject (hid read handle) time out ({0}ms)", waitOverride);
                            // On timeout the read is cancelled, and GetOverlappedResult with bWait
                            // true blocks until the cancel finishes, so the buffers freed below
                            // are no longer in use.
                            WinApi.Kernel32.FileIO.CancelIo(this.m_readHandle);
                            WinApi.Kernel32.FileIO.GetOverlappedResult(this.m_readHandle, readHidOverlappedPointer, ref PreLength, true);
                            break;
                    }
                }

                WinApi.Kernel32.FileIO.CloseHandle(eventObject);
                if (success)
                {
                    // Only on success are PreLength bytes copied into the caller's array; on
                    // failure the array keeps its previous contents.
                    Marshal.Copy(inputReportBufferPointer, inputReportBuffer, 0, PreLength);
                }
                Marshal.FreeHGlobal(inputReportBufferPointer);
                Marshal.FreeHGlobal(readHidOverlappedPointer);

            }

            bool ReportOut.Write(byte[] outputReportBuffer, ref string errorMessage)
            {
                var success = false;
                IntPtr eventObject = IntPtr.Zero;

                NativeOverlapped hidOverlapped = new NativeOverlapped();
                this.PrepareForOverlappedTransfer(out hidOverlapped, out eventObject);

                IntPtr outputReportBufferPointer = Marshal.AllocHGlobal(outputReportBuffer.Length);
                IntPtr hidOverlappedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(hidOverlapped));
                Marshal.StructureToPtr(hidOverlapped, hidOverlappedPointer, false);
                int SendLength = 0;
                // The managed array is pinned because WriteFile receives the array itself, which
                // must not move while the write is pending.
                GCHandle outputReportBufferHandle = GCHandle.Alloc(outputReportBuffer, GCHandleType.Pinned);

                // write the buffer to the device - this represents an output report
                success = WinApi.Kernel32.FileIO.WriteFile(this.m_writeHandle, outputReportBuffer, outputReportBuffer.Length, ref SendLength, hidOverlappedPointer);

                if (!success)
                {
                    // Writes use a fixed 5000 ms timeout, while reads take theirs from the caller.
                    var waitOverride = 5000;
                    var waits = WinApi.Kernel32.Event.WaitForSingleObject(eventObject, waitOverride);
                    switch (waits)
                    {
                        //Returned because the specified object was signaled
                        case WinApi.Kernel32.Event.WAIT_OBJECT_0:
                            success = WinApi.Kernel32.FileIO.GetOverlappedResult(this.m_writeHandle, hidOverlappedPointer, ref SendLength, false);
                            if (!success)
                            {
                                System.ComponentModel.Win32Exception exception = new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                errorMessage = string.Format("GetOverlappedResult failed: {0}", exception.Message);
                            }
                            break;
                        //Time out
                        case WinApi.Kernel32.Event.WAIT_TIMEOUT:
                        default:
                            success = false;
                            System.ComponentModel.Win32Exception exception2 = new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                            errorMessage = string.Format("Failed: {0}", exception2.Message) + System.Environment.NewLine;
                            errorMessage = errorMessage + string.Format("WaitForSingleObject (hid write handle) time out ({0}ms)",waitOverride);
                            // As in Read, the write is cancelled and awaited before its OVERLAPPED
                            // memory is freed.
                            WinApi.Kernel32.FileIO.CancelIo(this.m_writeHandle);
                            WinApi.Kernel32.FileIO.GetOverlappedResult(this.m_writeHandle, hidOverlappedPointer, ref SendLength, true);
                            break;
                    }
                }

                //close the event handles
                WinApi.Kernel32.FileIO.CloseHandle(eventObject);

                if (success)
                {
                    Marshal.Copy(outputReportBufferPointer, outputReportBuffer, 0, SendLength);
                }
                outputReportBufferHandle.Free();
                Marshal.FreeHGlobal(outputReportBufferPointer);
                Marshal.FreeHGlobal(hidOverlappedPointer);

                return success;
            
            }
            
            
            
            private void PrepareForOverlappedTransfer(out NativeOverlapped readHidOverlapped, out IntPtr eventObject)
            {
                // Creates an auto-reset event (second argument false) that starts unsignaled and
                // stores it in a zero-offset OVERLAPPED; each caller closes it with CloseHandle.
                eventObject = WinApi.Kernel32.Event.CreateEvent(IntPtr.Zero, false, false, null);
                readHidOverlapped = new NativeOverlapped();
                readHidOverlapped.OffsetLow = 0;
                readHidOverlapped.OffsetHigh = 0;
                readHidOverlapped.EventHandle = eventObject;
            }
        }
        
        
        #endregion Private Classes
        #region nested types

        /// <summary>
        /// Interface for read process
        /// </summary>
        internal interface ReportIn
        {
            /// <summary>
            /// The outcome comes back through success and errorMessage rather than a return value.
            /// </summary>
            void Read(ref byte[] readBuffer, int waitOverride, ref bool success, ref string errorMessage);
        }

        /// <summary>
        /// Interface for write process
        /// </summary>
        internal interface ReportOut
        {
            /// <summary>
            /// Returns true when the report was sent; errorMessage may hold the reason for a
            /// failure.
            /// </summary>
            bool Write(byte[] reportBuffer, ref string errorMessage);
        }
        #endregion nested types

    }

    /// <summary>
    /// Generic desktop usages as (usage page << 8) | usage.
    /// </summary>
    public enum GenericDesktopUsage
    {
        /// <summary>
        /// Page 1 in the high byte; the low byte is the mouse usage 2 or keyboard usage 6.
        /// </summary>
        HID_USAGE_GENERIC_MOUSE = 0x0102,
        HID_USAGE_GENERIC_KEYBOARD = 0x0106
    }
}
