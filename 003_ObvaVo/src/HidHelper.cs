/*
 * Keeps a process-wide list of the HID devices present and serializes access to a device by its
 * unique ID. The static constructor fetches the HID class GUID and enumerates once, and
 * RefreshDeviceList rebuilds the list on demand. GetPermission and ReleasePermission wrap one
 * named Mutex per ID, cached in UsbAccess. They have to be called in pairs on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinApi;
using System.Windows.Threading;
using System.Windows;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo
{
    public static class HidHelper
    {
        /// <summary>
        /// RefreshDeviceList replaces this list as a whole and the code here never edits it in
        /// place, so a reader holding the old list keeps a consistent snapshot.
        /// </summary>
        public static List<HidDevice> AvailableHidDevices { get; set; }
        /// <summary>
        /// One named Mutex per unique ID. Named mutexes are system-wide, so access is serialized
        /// across processes as well. Entries are never removed, and every access happens under a
        /// lock on this dictionary.
        /// </summary>
        private static System.Collections.Generic.Dictionary<String, System.Threading.Mutex> UsbAccess;

        public static Guid HidGuid { get { return s_hidGuid; } }
        static Guid s_hidGuid = Guid.Empty;
        static HidHelper()
        {
            Hid.HidD_GetHidGuid(ref s_hidGuid);
            AvailableHidDevices = new List<HidDevice>();
            UsbAccess = new Dictionary<string, System.Threading.Mutex>();
            RefreshDeviceList();
        }

        public static void RefreshDeviceList()
        {
            List<HidDevice> tmp = new List<HidDevice>();
            SetupDiHelper helper = new SetupDiHelper();
            // Only device paths for the HID GUID are returned. A path whose HidDevice constructor
            // throws is skipped, so the list holds only devices that were built without error.
            helper.FindDevicesFromGUID(HidGuid);
            foreach (string devicePath in helper.DeviceCompliantList)
            {
                try
                {
                    var device = new HidDevice(devicePath);
                    tmp.Add(device);
                }
                catch (Exception)
                {
                }
            }

            AvailableHidDevices = tmp;
        }

        /// <summary>
        /// Returns each device's Description, not its path, in list order.
        /// </summary>
        public static List<string> GetDevicePathList()
        {
            var list = new List<string>();

            foreach (var device in AvailableHidDevices)
            {
                list.Add(device.Description);
            }

            return list;
        }

        /// <summary>
        /// Exact, case-sensitive path match; returns the first match, or null when none matches.
        /// </summary>
        public static HidDevice FindDevice(string devicePath)
        {
            var deviceQuery = AvailableHidDevices.Where(
                device => device.DevicePathName == devicePath);

            if (deviceQuery.Count() == 0)
                return null;

            return deviceQuery.ElementAt(0);
        }

        /// <summary>
        /// Vendor and product IDs are compared ignoring case; returns the first match, or null when
        /// none matches.
        /// </summary>
        public static HidDevice FindDevice(string vendorId, string productId)
        {
            var deviceQuery = AvailableHidDevices.Where(device =>
                string.Compare(device.VendorId, vendorId, true) == 0 &&
                string.Compare(device.ProductId, productId, true) == 0);

            if (deviceQuery.Count() == 0)
                return null;

            return deviceQuery.ElementAt(0);
        }

        public static void GetPermission(string uniqueID)
        {
            System.Threading.Mutex mutex;
            lock (UsbAccess)
            {
                if (!UsbAccess.ContainsKey(uniqueID))
                {
                    UsbAccess[uniqueID] = new System.Threading.Mutex(false, uniqueID);
                }
                mutex = UsbAccess[uniqueID];
            }

            bool isAccessGranted = false;
            // Up to 20 waits of 1 s each. Each timeout posts a warning to the main window's logger
            // through Dispatch when its DataContext is a ValvalinViewModel, and 20 timeouts in a
            // row throw HidException.
            for (int i = 0; i < 20; ++i)      //repeat every second for 20 seconds
            {
                if (!mutex.WaitOne(1000))
                {
                    Application.Current.Dispatch(() =>
                        {
                            if (Application.Current.MainWindow.DataContext is ValvalinViewModel)
                            {
                                var valvalinVm = (ValvalinViewModel)Application.Current.MainWindow.DataContext;
                                valvalinVm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "Waiting for USB access...");
                            }
                        });
                }
                else
                {
                    isAccessGranted = true;
                    break;
                }
            }

            if (!isAccessGranted)
                throw new HidException(String.Format("Error: USB [Ser#: {0}] lock for more than 10 seconds. Cancelling USB transaction.", uniqueID));
        }

        public static void ReleasePermission(string uniqueID)
        {
            lock (UsbAccess)
            {
                // Throws KeyNotFoundException for an ID never passed to GetPermission.
                // ReleaseMutex throws ApplicationException when the calling thread does not own
                // the mutex, so release has to happen on the thread that acquired it.
                UsbAccess[uniqueID].ReleaseMutex();
            }
        }
    }
}
