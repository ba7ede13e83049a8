/*
 * Keeps a static cache of LandeNex products in step with the HID devices currently attached.
 * RefreshLandeNexList asks Windows to re-scan hardware and refreshes HidHelper's device list. It
 * then drops cached products whose UniqueID is no longer present, creates products for unmatched
 * devices through LandeNexFactory using Mvm, and raises OnLandeNexUpdated. FindLandeNex looks up a
 * product by its HID identity and creates and caches one on a miss. Progress and errors go to the
 * supplied worker's log.
 */
using ObvaVo.SydaLix.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ObvaVo
{
    public static class LandeNexHelper
    {
        public delegate void LandeNexUpdated();
        /// <summary>
        /// Raised on the thread that calls RefreshLandeNexList, after all removals and additions
        /// are done, and only when at least one handler is attached.
        /// </summary>
        public static event LandeNexUpdated OnLandeNexUpdated;
        public static ValvalinViewModel Mvm { get; set; }

        /// <summary>
        /// No locking guards this list, so both methods read and change it without synchronization.
        /// </summary>
        public static List<LandeNex> CachedLandeNexs { get; set; }

        static LandeNexHelper()
        {
            CachedLandeNexs = new List<LandeNex>();
        }

        /// <summary>
        /// A failure in the hardware re-scan is caught and logged without stopping the method: the
        /// device list refresh, cache reconciliation and notification still run.
        /// </summary>
        public static void RefreshLandeNexList(BackgroundWorker worker)
        {
            /////////////////////////////////////////////////////////////////////
            //
            // Check for hardware condition changes (new devices)
            try
            {
                int devNode = 0;
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Scan for hardware changes...");

                //Use CM_Locate_DevNode to retrieve information about
                //any hardware device supported by the computer and that has
                //been detected for this build of Windows 2000 or later.
                int devnodeResult = WinApi.Win32Api.CM_Locate_DevNodeA(ref devNode, null, 0);

                // Zero is the Configuration Manager success code. Any other result is turned into
                // an exception, which the catch below logs.
                if (devnodeResult != 0)
                {
                    throw new Exception("Unable to Locate DevNode");
                }
                else
                {
                    // CM_Locate_DevNode with a null device ID returns the root of the device tree.
                    // Re-enumerating from there asks Windows to detect devices added or removed
                    // since the last scan.
                    int nReenumerateResult = WinApi.Win32Api.CM_Reenumerate_DevNode(devNode, 0);

                    if (nReenumerateResult != 0)
                    {
                        throw new Exception("Unable to reenumerate");
                    }
                    else
                    {
                        worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Scan finished...");
                    }
                }
            }
            catch (Exception e)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Error, e.Message);
            }

            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Refreshing Windows USB devices...");
            HidHelper.RefreshDeviceList();

            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} device(s) found:", HidHelper.AvailableHidDevices.Count());

            foreach (var d in HidHelper.AvailableHidDevices)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Vendor: {0} Device: {1} Name: {2} Serial: {3}",
                    d.VendorId, d.ProductId, d.PhysicalDescription, d.SerialNumberString);
            }

            /////////////////////////////////////////////////////////////////////
            //
            // Check for devices that have been removed.
            List<LandeNex> removedProducts = new List<LandeNex>();
            // Removals are collected first and applied in a second loop, because removing from
            // CachedLandeNexs while enumerating it would make the foreach throw
            // InvalidOperationException.
            foreach (LandeNex product in CachedLandeNexs)
            {
                // Matching here is by UniqueID only, unlike FindLandeNex, which compares vendor,
                // product, serial number and device path.
                var hid = HidHelper.AvailableHidDevices.FirstOrDefault(item => product.UniqueID == item.UniqueID);

                if (hid == null)
                {
                    removedProducts.Add(product);
                }
                else
                {
                    worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product with serial number {0} found (keeping).", product.SerialNumber.SerialNumberString);
                }
            }
            foreach (var p in removedProducts)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} is not detected anymore (removing...)", p.Description);

                CachedLandeNexs.Remove(p);

                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product removed successfully.");
            }

            /////////////////////////////////////////////////////////////////////
            //
            // Check for new devices
            List<HidDevice> newDevices = new List<HidDevice>();
            // Each device is checked against the cache as it stood before any additions. So two
            // available devices that share an uncached UniqueID are both treated as new, and each
            // is passed to the factory.
            foreach (var device in HidHelper.AvailableHidDevices)
            {
                var magProd = CachedLandeNexs.FirstOrDefault(item => device.UniqueID == item.UniqueID);
                if (magProd == null)
                {
                    newDevices.Add(device);
                }
                else
                {
                    worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product with serial number is already present (keeping).", device.SerialNumberString);
                }
            }
            foreach (var newHid in newDevices)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} is a new device (adding...)", newHid.Description);

                // A null result from the factory leaves the device out of the cache, so the same
                // device is offered to the factory again on the next refresh.
                LandeNex product = LandeNexFactory.CreateLandeNex(Mvm, newHid, worker);
                if (product != null)
                {
                    CachedLandeNexs.Add(product);

                    worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product added successfully.");
                }
                else
                {
                    worker.ReportLog("Valvalin", LogEntryStatus.Error, "Invalid Product. (skipping)");
                }
            }

            if (OnLandeNexUpdated != null)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Notifying other components...");
                OnLandeNexUpdated();
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Notification done.");
            }
        }

        /// <summary>
        /// A product matches only when vendor ID, product ID, serial number string and device path
        /// all equal the device's. On a miss, the factory is called with no worker, and a non-null
        /// result is cached so the next lookup for the same device finds it. Returns null when the
        /// factory does.
        /// </summary>
        public static LandeNex FindLandeNex(HidDevice device)
        {
            foreach (LandeNex prod in CachedLandeNexs)
            {
                if (prod.Hid.VendorId == device.VendorId &&
                    prod.Hid.ProductId == device.ProductId &&
                    prod.Hid.SerialNumberString == device.SerialNumberString &&
                    prod.Hid.DevicePathName == device.DevicePathName)
                {
                    return prod;
                }
            }

            LandeNex product = LandeNexFactory.CreateLandeNex(Mvm, device, null);

            if (product != null)
            {
                CachedLandeNexs.Add(product);
            }

            return product;
        }
    }
}
