/*
 * Builds and caches LandeNex product objects for the HID devices that Windows reports. Init reads
 * the registry XML once into ValvalinRoot. CreateLandeNex finds a device's vendor and product id
 * in that registry, deserializes the named definition file, attaches the device, then queries it
 * for basic information and register definitions. RefreshLandeNexList rescans the hardware, drops
 * cached products whose device is gone, adds products for new devices and raises
 * OnLandeNexUpdated. FindLandeNex returns a cached product or creates and caches one on demand.
 * Init has to succeed before any of these can create a product.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.IO;
using ObvaVo.SydaLix.ViewModel;
using System.ComponentModel;

namespace ObvaVo
{
    public class LandeNexFactory
    {
        /// <summary>
        /// Product id held in firmware register 0 (the major part of the firmware version).
        /// </summary>
        public enum EProductId : byte
        {
            Programmer = 0,
            Tx2 = 1,
            Rx2 = 2,
            SwitchMain = 3,
            SwitchIoCard = 4,
            SwitchMicro = 5,
            Tx4 = 6,
            Rx4 = 7,
            Ruby4xRouter = 8,
            ScalerRx = 9,
            VgaTx = 10,
            WallPlate = 11
        }

        #region Delegates
        public delegate void LandeNexUpdated();
        /// <summary>
        /// Raised at the end of every RefreshLandeNexList call that has subscribers, whether or not
        /// the cached list changed; handlers run synchronously on the refreshing thread.
        /// </summary>
        public event LandeNexUpdated OnLandeNexUpdated;
        #endregion

        #region Variables
        /// <summary>
        /// Static, so each newly built factory overwrites the value all instances see;
        /// CreateLandeNex hands it to every hardware component's LoadRegisterDefinitions.
        /// </summary>
        public static ValvalinViewModel Mvm { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Assigned only after Deserialize returns, so a later Init that fails keeps any registry
        /// parsed earlier.
        /// </summary>
        Valvalin ValvalinRoot { get; set; }
        /// <summary>
        /// One product per detected device; RefreshLandeNexList matches entries by UniqueID, while
        /// FindLandeNex compares vendor id, product id, serial string and device path.
        /// </summary>
        public List<LandeNex> CachedLandeNexs { get; set; }
        #endregion

        private string productsListFile = Constants.ResourcesXmlPath + "LandeNexs.xml";   // path to product registry file

        private XmlSerializer xmlProductListSerializer;      // links registry file to Valvalin class
        private XmlSerializer xmlProductSerializer;		   // Links XML Product file to LandeNex 

        public LandeNexFactory(ValvalinViewModel mvm)
        {
            Mvm = mvm;
            this.xmlProductListSerializer = new XmlSerializer(typeof(Valvalin)); 
            this.xmlProductSerializer = new XmlSerializer(typeof(LandeNex));
            this.CachedLandeNexs = new List<LandeNex>();
        }

        /// <summary>
        /// On a read or parse error ValvalinRoot stays null, which later makes every
        /// CreateLandeNex call log an error and return null.
        /// </summary>
        public void Init(BackgroundWorker worker)
        {
            // Open xml-file under resources, contains information about product types.
            try
            {
                // The using block closes the reader even when Deserialize throws, and the
                // exception then reaches the catch below.
                using (TextReader textReader = new StreamReader(productsListFile))
                    this.ValvalinRoot = (Valvalin)xmlProductListSerializer.Deserialize(textReader);
            }
            catch (Exception xmlExeption)
            {
                // Errors are logged, not rethrown, so start-up goes on without a registry;
                // XmlSerializer usually puts the parser's own message in InnerException, hence the
                // second line.
                worker.ReportLog("Product Factory", LogEntryStatus.Error, "XML Parsing error in file {0}: {1}", productsListFile, xmlExeption.Message);
                if (xmlExeption.InnerException != null)
                    worker.ReportLog("Product Factory", LogEntryStatus.Error, "Details: {0}", xmlExeption.InnerException.Message);
            }
        }

        public LandeNex CreateLandeNex(HidDevice device, BackgroundWorker worker)
        {
            if (ValvalinRoot == null)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Error, "LandeNex definition file not found");
                return null;
            }

            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Linking product to MagUI database...");
            // Ids are compared as strings with ==, which is exact and case-sensitive: "ABC" does
            // not match "abc".
            var productLinks = from productEntry in ValvalinRoot.Products
                               where productEntry.VendorId == device.VendorId &&
                                     productEntry.ProductId == device.ProductId
                               select productEntry.ProductDefinitionFile;

            // Only the first matching entry counts, so duplicates are ignored; the empty string
            // remains when nothing matches or the entry names no file, and the check below returns
            // null.
            string productFileName = "";
            foreach (string productFile in productLinks)
            {
                productFileName = productFile;
                break;
            }

            if (productFileName == "")
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Error, "Product definition file not specified ({0})", device.SerialNumberString);
                return null;
            }

            LandeNex newLandeNex = new LandeNex();

            try
            {
                // The registry's file name is appended to the resources path, so a value such as
                // "Tx.xml" is read from that same folder.
                using (TextReader textReader = new StreamReader(Constants.ResourcesXmlPath + productFileName))
                {
                    newLandeNex = (LandeNex)xmlProductSerializer.Deserialize(textReader);
	                // The device is attached before FinalizeDeserialization and before UpdateInfo
	                // below, which talks to it over USB.
	                newLandeNex.Hid = device;
                    newLandeNex.FinalizeDeserialization();
                }
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product definition successfully parsed.");
            }
            catch (Exception xmlExeption)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Error, "XML Parsing error in file {0}: {1}", productFileName, xmlExeption.Message);
                if (xmlExeption.InnerException != null)
                    worker.ReportLog("Valvalin", LogEntryStatus.Error, "Extra error details: {0}", xmlExeption.InnerException.Message);
                // Nothing is cached on a parse failure, so the same device is attempted again by
                // the next refresh or lookup.
                return null;
            }
            
            // Update minimal information and load register definitions
            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Communicating USB with device for minimal information...");
            try
            {
                // UpdateInfo runs before register definitions are loaded; an exception from either
                // step discards the partly built product and yields null.
                newLandeNex.UpdateInfo(worker);

                // Refill register values if register available
                foreach (var comp in newLandeNex.HardwareComponents)
                    comp.LoadRegisterDefinitions(Mvm, newLandeNex);
            }
            catch (Exception updateException)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Error, "A error occured while updating minimal product information: {0}", updateException.Message);
                return null;
            }

            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "LandeNex successfully initialized.");
            return newLandeNex;
        }
				
        /// <summary>
        /// Works in three stages: asks the Windows configuration manager to re-enumerate the device
        /// tree, rebuilds HidHelper's device list, then reconciles CachedLandeNexs with it by
        /// UniqueID. Products whose device is still present are kept as they are, not rebuilt.
        /// </summary>
        public void RefreshLandeNexList(BackgroundWorker worker)
        {
            #region Remove devices that doesn't exist anymore
            try
            {
                int deviceNode = 0;
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Scan for hardware changes...");
                // With a null device id CM_Locate_DevNodeA returns the root of the device tree,
                // and any nonzero code means failure; re-enumerating the root makes Windows rescan
                // for hardware. A failure is only logged and the refresh continues with the
                // current list.
                if (WinApi.Win32Api.CM_Locate_DevNodeA(ref deviceNode, null, 0) != 0)
                    throw new Exception("Unable to Locate DevNode");
                if (WinApi.Win32Api.CM_Reenumerate_DevNode(deviceNode, 0) != 0)
                    throw new Exception("Unable to reenumerate");
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Scan finished...");
            }
            catch (Exception e)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Error, e.Message);
            }

            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Refreshing Windows USB devices...");
            HidHelper.RefreshDeviceList();
            worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} device(s) found:", HidHelper.AvailableHidDevices.Count());
            foreach (HidDevice dev in HidHelper.AvailableHidDevices)
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Vendor: {0} Device: {1} Name: {2} Serial: {3}", dev.VendorId, dev.ProductId, dev.PhysicalDescription, dev.SerialNumberString);

            // Removals are gathered first, because changing CachedLandeNexs inside its own
            // foreach would throw.
            List<LandeNex> toRemove = new List<LandeNex>();
            foreach (LandeNex product in CachedLandeNexs)
            {
                HidDevice hidDevice = HidHelper.AvailableHidDevices.FirstOrDefault(item => product.UniqueID == item.UniqueID);
                if (hidDevice == null)
                    toRemove.Add(product);
                else
                    worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product with serial number {0} found (keeping).", product.SerialNumber.SerialNumberString);
            }
            foreach (LandeNex p in toRemove)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} is not detected anymore (removing...)", p.Description);
                CachedLandeNexs.Remove(p);
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product removed successfully.");
            }
            #endregion

            #region Add new and updated devices
            List<HidDevice> toAdd = new List<HidDevice>();
            // The reverse match picks up devices with no cached product, including ones whose
            // creation failed on an earlier refresh.
            foreach (HidDevice device in HidHelper.AvailableHidDevices)
            {
                LandeNex product = CachedLandeNexs.FirstOrDefault(item => device.UniqueID == item.UniqueID);
                if (product == null)
                    toAdd.Add(device);
                else
                    worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product with serial number is already present (keeping).", device.SerialNumberString);
            }
            foreach (HidDevice hd in toAdd)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "{0} is a new device (adding...)", hd.Description);
                // A null result is logged and not cached.
                LandeNex product = CreateLandeNex(hd, worker);
                if (product != null)
                {
                    CachedLandeNexs.Add(product);
                    worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Product added successfully.");
                }
                else
                    worker.ReportLog("Valvalin", LogEntryStatus.Error, "Invalid Product. (skipping)");
            }
            #endregion

            // Notify the other components
            if (OnLandeNexUpdated != null)
            {
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Notifying other components...");
                OnLandeNexUpdated(); 
                worker.ReportLog("Valvalin", LogEntryStatus.Ok, "Notification done.");
            }
        }

        /// <summary>
        /// Checks if an already created LandeNex is available. If not created it will do it. 
        /// </summary>
        public LandeNex FindLandeNex(HidDevice device)
        {
            // This match ignores UniqueID: a device equal in vendor, product and serial but with a
            // different DevicePathName is not found and gets a second product cached.
            foreach (var product in CachedLandeNexs)
                if (product.Hid.VendorId == device.VendorId &&
                    product.Hid.ProductId == device.ProductId &&
                    product.Hid.SerialNumberString == device.SerialNumberString &&
                    product.Hid.DevicePathName == device.DevicePathName)
                    return product;

            // UpdateInfo reports a failed attempt through the worker before it retries.
            LandeNex newProduct = CreateLandeNex(device, new BackgroundWorker { WorkerReportsProgress = true });
            // Only a non-null product is cached; a null is passed back to the caller.
            if (newProduct != null)
                CachedLandeNexs.Add(newProduct);

            return newProduct;
        }
    }
}
