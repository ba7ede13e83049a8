/*
 * Script test that validates the product's HID descriptor: buffer and report sizes, read and write
 * capabilities, product and vendor IDs, version and serial number. Checks run in a fixed order and
 * the first mismatch throws ScriptActionException with its own message, so only one failure is
 * reported per run; Success is set only after every check passes.
 */
using System;
using System.Linq;

using ObvaVo;
using ObvaVo.Actions;
using System.Windows;
using System.ComponentModel;
using FreescaleHelper;

namespace ObvaVo.Tests
{
    public class TestHid : ScriptAction
    {
        protected LandeNex Product
        {
            get;
            set;
        }

        public override string Name
        {
            get { return "TestHid"; }
        }

        public override string Description
        {
            get { return "Test Hid"; }
        }

        public TestHid(LandeNex product, BackgroundWorker worker)
            : base(worker)
        {
            this.Product = product;
        }

        protected override void DoWork()
        {
            this.Success = false;
            Worker.ReportProgress(0);

            // A missing product is the only failure that also drives progress to 100 and logs an
            // Error entry before throwing.
            if (Product == null)
            {
                Worker.ReportProgress(100);
                Worker.ReportLog("Tests", LogEntryStatus.Error, "Fail");
                throw new ScriptActionException(this, "No Product Detected");
            }

            if (Product.Hid.DevicePathName.Count() < 0)
                throw new ScriptActionException(this, "Hid Test: Invalid DevicePathName"); 

            // String comparisons here and below use ==, so they are exact and case-sensitive.
            if (Product.Hid.Manufacturer != "DalteTor")
                throw new ScriptActionException(this, "Hid Test: Manufacturer name should be 'DalteTor'");
            
            // The messages give the expected sizes in hex: 32 is 0x20 and 65 is 0x41.
            if (Product.Hid.InputBufferSize != 32)
                throw new ScriptActionException(this, "Hid Test: InputBufferSize should be 0x20");

            if (Product.Hid.InputReportSize != 65)
                throw new ScriptActionException(this, "Hid Test: Input Report Size should be 0x41");

            if (Product.Hid.InputSize != 65)
                throw new ScriptActionException(this, "Hid Test: Input Size should be 0x41");

            if (Product.Hid.OutputReportSize != 65)
                throw new ScriptActionException(this, "Hid Test: Ouptut Report Size should be 0x41");

            if (Product.Hid.OutputSize != 65)
                throw new ScriptActionException(this, "Hid Test: Ouptut Size should be 0x41");

            // Product IDs are compared as four-character strings; only "0000" through "0008" pass.
            if (Product.Hid.ProductId != "0000" 
                && Product.Hid.ProductId != "0001"
                && Product.Hid.ProductId != "0002"
                && Product.Hid.ProductId != "0003"
                && Product.Hid.ProductId != "0004"
                && Product.Hid.ProductId != "0005"
                && Product.Hid.ProductId != "0006"
                && Product.Hid.ProductId != "0007"
                && Product.Hid.ProductId != "0008")
                throw new ScriptActionException(this, string.Format("Hid Test: Invalid Product ID: [{0}]", Product.Hid.ProductId));

            // Both capability flags must be true; either one false fails the test.
            if (Product.Hid.ReadAvailable == false)
                throw new ScriptActionException(this, "Hid Test: Read Cap missing.");

            if (Product.Hid.WriteAvailable == false)
                throw new ScriptActionException(this, "Hid Test: Write Cap missing.");

            if (Product.Hid.VendorId != "1234" && Product.Hid.VendorId != "2602")
                throw new ScriptActionException(this, String.Format("Hid Test: Invalid Vendor ID: '{0}'", Product.Hid.VendorId));

            if (Product.Hid.VersionNumber != "0100")
                throw new ScriptActionException(this, "Hid Test: Invalid Version Number");

            // Rejects a serial number that is null, empty, or sixteen F or sixteen 0 characters;
            // any other string passes, including ones of other lengths.
            if (Product.Hid.SerialNumberString == null || Product.Hid.SerialNumberString == "" || Product.Hid.SerialNumberString == "FFFFFFFFFFFFFFFF" || Product.Hid.SerialNumberString == "0000000000000000")
                throw new ScriptActionException(this, "Hid Test: Invalid Serial Number");

            Worker.ReportProgress(100);

            this.Success = true;
        }
    }
}
