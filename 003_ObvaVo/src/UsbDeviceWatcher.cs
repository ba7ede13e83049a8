/*
 * Reacts to USB controller device links appearing or disappearing in WMI, filtered against a fixed
 * set of device identifiers. Start registers a creation query and a deletion query, and each
 * arriving event goes to AnalyseEvent with a flag saying whether the device was added. A HID
 * arrival raises the change event only after the HID device list shows the device. A HID removal
 * raises it after a short pause. Stop halts whichever watchers exist.
 */
using System;
using System.Linq;
using System.Management;
using ObvaVo.SydaLix.ViewModel;
using System.Threading;
using System.Collections.Generic;
using System.Windows;

namespace ObvaVo
{
   /// <summary>
   /// Watches WMI for USB controller device links being created or deleted. It logs matching
   /// devices and raises OnLandeNexDeviceChanged for the HID entries only.
   /// </summary>
   public class UsbDeviceWatcher
    {
        /// <summary>
        /// The view model supplies the logger that every log entry below is written to.
        /// </summary>
        public ValvalinViewModel Mvm { get; set; }

        ManagementEventWatcher usbCreateWatcher;
        ManagementEventWatcher usbDestroyWatcher;

        public event OnLandeNexDeviceChangedEvent OnLandeNexDeviceChanged;
        public delegate void OnLandeNexDeviceChangedEvent();

        public UsbDeviceWatcher(ValvalinViewModel mvm)
        {
            Mvm = mvm;
        }

        /// <summary>
        /// Both watchers share one scope and the 100 ms WITHIN interval, which is how often WMI
        /// checks for new instances. An exception during setup is caught, so Start returns normally
        /// and any watcher not yet created stays null.
        /// </summary>
        public void Start()
        {
            ManagementOperationObserver observer = new ManagementOperationObserver();
            ManagementScope scope = new ManagementScope(@"root\CIMV2");
            scope.Options.EnablePrivileges = true;

            System.TimeSpan pollInterval;
            pollInterval = new TimeSpan(0, 0, 0, 0, 100);

            try
            {
                WqlEventQuery createQuery = new WqlEventQuery();
                createQuery.EventClassName = "__InstanceCreationEvent";
                createQuery.WithinInterval = pollInterval;
                createQuery.Condition = "TargetInstance ISA 'Win32_USBControllerDevice' ";

                usbCreateWatcher = new ManagementEventWatcher(scope, createQuery);
                // The lambda fixes deviceAdded to true here and to false for the deletion watcher,
                // so one analysis routine serves both.
                usbCreateWatcher.EventArrived += new EventArrivedEventHandler((object sender, EventArrivedEventArgs e) => AnalyseEvent(e, true));
                usbCreateWatcher.Start();

                WqlEventQuery destroyQuery = new WqlEventQuery();
                destroyQuery.EventClassName = "__InstanceDeletionEvent";
                destroyQuery.WithinInterval = pollInterval;
                destroyQuery.Condition = "TargetInstance ISA 'Win32_USBControllerDevice' ";

                usbDestroyWatcher = new ManagementEventWatcher(scope, destroyQuery);
                usbDestroyWatcher.EventArrived += new EventArrivedEventHandler((object sender, EventArrivedEventArgs e) => AnalyseEvent(e, false));
                usbDestroyWatcher.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// WMI raises EventArrived on a background thread, so the waits and the message box below
        /// block that thread and not the UI. TryStart marks when analysis began, for the 120-second
        /// limit below.
        /// </summary>
        private void AnalyseEvent(EventArrivedEventArgs arg, bool deviceAdded)
        {
            DateTime TryStart = DateTime.Now;

            /* Retrieves which USB device was connected (extracts its VID and PID) */
            /* Properties exposed by the USB controller add/remove event:
             * 
             * Dependent   -   the description of the device that triggered the event
             * 
             * The values from Dependent are enough to recognize our device
             */
            foreach (PropertyData pd in arg.NewEvent.Properties)
            {
                ManagementBaseObject mbc = null;

                // Only embedded objects are inspected, which covers TargetInstance. Its Dependent
                // property is the reference to the device entry.
                if ((mbc = pd.Value as ManagementBaseObject) != null)
                {
                    foreach (PropertyData pdf in mbc.Properties)
                    {
                        if (pdf.Name == "Dependent")
                        {
                            string result = pdf.Value.ToString();
                            if (//Hid Class | VID | PID 
                                result.Contains(@"USB\\VID_1234&PID_0001", StringComparison.InvariantCultureIgnoreCase) ||
                                result.Contains(@"USB\\VID_1234&PID_0002", StringComparison.InvariantCultureIgnoreCase) ||
                                result.Contains(@"USB\\VID_1234&PID_0003", StringComparison.InvariantCultureIgnoreCase) ||
                                result.Contains(@"USB\\VID_2602", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (deviceAdded)
                                    Mvm.Logger.Log = new LogEntry("UsbWatcher", LogEntryStatus.Ok, "New USB Device Detected: '{0}'", result);
                                else
                                    Mvm.Logger.Log = new LogEntry("UsbWatcher", LogEntryStatus.Ok, "Device USB unplugged: '{0}'", result);

                                // A USB match ends the analysis here, so the remaining properties
                                // are not checked against the HID list.
                                return;
                            }

                            if (//Hid Class | VID | PID 
                                result.Contains(@"HID\\VID_1234&PID_0001", StringComparison.InvariantCultureIgnoreCase) ||
                                result.Contains(@"HID\\VID_1234&PID_0002", StringComparison.InvariantCultureIgnoreCase) ||
                                result.Contains(@"HID\\VID_1234&PID_0003", StringComparison.InvariantCultureIgnoreCase) ||
                                result.Contains(@"HID\\VID_2602", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (deviceAdded)
                                    Mvm.Logger.Log = new LogEntry("UsbWatcher", LogEntryStatus.Ok, "New Device Detected: '{0}'", result);
                                else
                                    Mvm.Logger.Log = new LogEntry("UsbWatcher", LogEntryStatus.Ok, "Device unplugged: '{0}'", result);

                                // Without a subscriber, a HID match is only logged, and the loop
                                // moves on to any further properties.
                                if (OnLandeNexDeviceChanged != null)
                                {
                                    if (deviceAdded)
                                    {
                                        // Take a reference shaped like
                                        // \\HOST\root\cimv2:Win32_PnPEntity.DeviceID="HID\\VID_AAAA&PID_BBBB\\1&2&0&0000".
                                        // Its pieces are HOST, root,
                                        // cimv2:Win32_PnPEntity.DeviceID=, HID, AAAA, BBBB and
                                        // 1&2&0&0000, so items 4 to 6 give the vendor, product and
                                        // instance. Fewer than 7 pieces skips this property.
                                        string[] ids = result.Split(new string[] { "VID_", "&PID_", "\\", "\"" }, StringSplitOptions.RemoveEmptyEntries);
                                        if (ids.Count() < 7)
                                            continue;

                                        string vendorId = ids[4];
                                        string productId = ids[5];
                                        string instanceId = ids[6];

                                        bool boCont = false;
                                        // Polls every 200 ms, refreshing the HID list each time,
                                        // until an entry matches all three ids, and only then
                                        // raises the event so handlers find the device present.
                                        // Because TryStart is not reset, once 120 seconds have
                                        // passed the OK/Cancel prompt appears on every further
                                        // pass. Cancel returns without raising the event.
                                        while (!boCont)
                                        {
                                            if ((DateTime.Now - TryStart).TotalSeconds > 120)
                                            {
                                                var retCancel = MessageBox.Show("SydaLix is unable to see the USB device. Press OK to retry or CANCEL to skip this device", "SydaLix", MessageBoxButton.OKCancel);
                                                if (retCancel == MessageBoxResult.Cancel)
                                                    return;
                                            }

                                            Thread.Sleep(200);
                                            HidHelper.RefreshDeviceList();
                                            List<HidDevice> list = HidHelper.AvailableHidDevices;
                                            HidDevice t =
                                                list.FirstOrDefault(
                                                    item =>
                                                    item.VendorId == vendorId && item.ProductId == productId &&
                                                    item.InstanceId.Equals(instanceId, StringComparison.InvariantCultureIgnoreCase));
                                            if (t == null)
                                                Mvm.Logger.Log = new LogEntry("UsbWatcher", LogEntryStatus.Ok, "USB device is being installed (waiting)");
                                            else
                                            {
                                                Mvm.Logger.Log = new LogEntry("UsbWatcher", LogEntryStatus.Ok, "Device Installed!");
                                                OnLandeNexDeviceChanged(); // now that device was already installed we can act upon it
                                                boCont = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A removal raises the event after a 200 ms pause, without
                                        // checking the HID list.
                                        Thread.Sleep(200);
                                        OnLandeNexDeviceChanged();
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Either watcher may be null if Start was never called or failed before creating it.
        /// </summary>
        public void Stop()
        {
            if (usbDestroyWatcher != null)
                usbDestroyWatcher.Stop();

            if (usbCreateWatcher != null)
                usbCreateWatcher.Stop();
        }
    }
}
