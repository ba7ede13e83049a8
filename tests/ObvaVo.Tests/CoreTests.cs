using System;
using System.IO;
using System.Xml.Serialization;
using ObvaVo.SydaLix.ViewModel;
using Xunit;

// The tests share the program's settings (Settings.Default): they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaVo.Tests
{
    /// <summary>
    /// The shared pieces every job rests on: the settings keys, the product definitions.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void EveryFirmwareSlotHasItsSettingsKeys()
        {
            // FirmwareFileInfo casts the settings named after its slot; a slot not exported yet has
            // no revision, so SvnExport looks one up.
            foreach (EFirmwareLocationPropertyName slot in Enum.GetValues(typeof(EFirmwareLocationPropertyName)))
            {
                var info = new FirmwareFileInfo(null, slot.ToString(), slot);
                Assert.IsType<string>(info.Location);
                Assert.IsType<string>(info.SvnLocation);
                Assert.Equal(0, info.SvnRevision);
            }
        }

        [Fact]
        public void AComponentWithoutRegisterMapLoadsAsTheFactoryReadsIt()
        {
            string xml = "<LandeNex name=\"Board\"><HardwareComponents><HardwareComponent name=\"HDMI receiver\" interface=\"01\" address=\"60\" registerAddressSize=\"01\" /></HardwareComponents></LandeNex>";
            var product = (LandeNex)new XmlSerializer(typeof(LandeNex)).Deserialize(new StringReader(xml));
            product.FinalizeDeserialization();
            product.HardwareComponents[0].LoadRegisterDefinitions(null, product);
            Assert.Null(product.HardwareComponents[0].RegisterDatabase);
        }
    }
}
