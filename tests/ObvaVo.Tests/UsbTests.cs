using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ObvaVo.Scripts;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// USB products through the layers that load under Mono: the product list, the
    /// product definitions and their register maps as the factory reads them, the frames of the
    /// product commands and the register programmer's reply checks. The exchange itself goes
    /// through hid.dll and is followed through the code.
    /// </summary>
    public class UsbTests
    {
        /// <summary>
        /// A product definition file as LandeNexFactory.CreateLandeNex reads it, with the register
        /// maps of its components (CreateLandeNex then asks the device over USB).
        /// </summary>
        private static LandeNex LoadDefinition(string fileName)
        {
            using (TextReader reader = new StreamReader(Constants.ResourcesXmlPath + fileName))
            {
                var product = (LandeNex)new XmlSerializer(typeof(LandeNex)).Deserialize(reader);
                product.FinalizeDeserialization();
                foreach (var component in product.HardwareComponents)
                    component.LoadRegisterDefinitions(null, product);
                return product;
            }
        }

        [Fact]
        public void ProductListNamesEveryUsbProduct_AndTheirDefinitionsLoadWithRegisterMaps()
        {
            var log = new List<LogEntry>();
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => log.Add((LogEntry)e.UserState);
            var factory = new LandeNexFactory(null);
            factory.Init(worker);
            Assert.Empty(log);
            var root = (Valvalin)typeof(LandeNexFactory).GetProperty("ValvalinRoot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory);

            // Each USB product id (EProductId, Programmer to Ruby4xRouter) under both vendor ids, as
            // HidDevice formats them for CreateLandeNex
            foreach (string vendor in new[] { "1234", "2602" })
                for (int id = (int)LandeNexFactory.EProductId.Programmer; id <= (int)LandeNexFactory.EProductId.Ruby4xRouter; id++)
                    Assert.Single(root.Products, p => p.VendorId == vendor && p.ProductId == id.ToString("X4"));

            foreach (string file in root.Products.Select(p => p.ProductDefinitionFile).Distinct())
            {
                HardwareComponent mcu = LoadDefinition(file).FindHardwareComponent(0, 0);
                Assert.Equal("MCU", mcu.RegisterDatabase.Name);
                Assert.Contains(mcu.RegisterDatabase.CommandsCategories.SelectMany(c => c.Sections).SelectMany(s => s.Registers), r => r.Address == "4203");
            }

            LandeNex valvalin = LoadDefinition("Valvalin.xml");
            // EEPROM pages 0xA0 to 0xAE are one component
            HardwareComponent eeprom = valvalin.FindHardwareComponent(2, 0xA6);
            Assert.Equal("EEPROM", eeprom.RegisterDatabase.Name);
            Assert.Equal(8, eeprom.LatencyWait);
            Assert.Equal("DDC", valvalin.FindHardwareComponent(3, 0xA0).RegisterDatabase.Name);
        }

        [Fact]
        public void Rs232SettingBitsReplaceOnlyTheirField()
        {
            // RsConfig2 bits 2-3 (parity) set to 1 in 0xFF, bit 4 (stop) set to 1 in 0x00
            Assert.Equal(0xF7, QuabeRex.SetSubByte(0xFF, 2, 2, 1));
            Assert.Equal(0x10, QuabeRex.SetSubByte(0x00, 4, 1, 1));
        }

        [Fact]
        public void FrameIsLengthCommandAndInterfaceNibblesDataAndChecksum()
        {
            var product = new LandeNex();
            var read = new MicroControllerReadCommand(product, 0x4203, 1);
            read.Compile();
            // length 6, MCU read (command 0, interface 0), address 0x4203, one byte, checksum
            Assert.Equal(new byte[] { 0x06, 0x00, 0x42, 0x03, 0x01, 0xB4 }, read.Output.ToArray());

            var write = new VoyagerCommand(product, ECommInterfaces.Eeprom, 1, new byte[] { 0x10, 0x20 });
            write.Compile();
            // write (command 1) on the EEPROM interface (2)
            Assert.Equal(new byte[] { 0x05, 0x12, 0x10, 0x20, 0xB9 }, write.Output.ToArray());

            var toIoCard = new ActionUsbSendInt32ToIoCard(product, 0x0102, new[] { 5 }, 2);
            toIoCard.Compile();
            // write (command 1) to the I/O card interface (6): address 0x0102, count 5, card id 9, one int
            Assert.Equal(new byte[] { 0x0B, 0x16, 0x01, 0x02, 0x05, 0x09, 0x00, 0x00, 0x00, 0x05, 0xC9 }, toIoCard.Output.ToArray());
        }

        [Fact]
        public void RegisterProgrammerReadsAnEepromRegisterOnItsPage_AndRefusesABadReply()
        {
            HardwareComponent eeprom = LoadDefinition("Valvalin.xml").FindHardwareComponent(2, 0xA0);
            var read = MultiRegisterCommand.CreateReadCommand(null, eeprom, 0x0123, 2);
            Assert.True(read.Pack());
            // read on interface 2, I2C page 0xA2, offset 0x23, two bytes
            Assert.Equal(new byte[] { 0x06, 0x02, 0xA2, 0x23, 0x02, 0x31 }, read.DataOut.ToArray());

            read.DataIn = new List<byte> { 0x08, 0x02, 0xA2, 0x23, 0x00, 0x11, 0x22, 0xFE };
            Assert.True(read.Unpack());
            Assert.Equal(new byte[] { 0x11, 0x22 }, read.Data.ToArray());

            read.DataIn[6] = 0x23;
            Assert.False(read.Unpack());
            // the reply of another register
            read.DataIn = new List<byte> { 0x08, 0x02, 0xA2, 0x24, 0x00, 0x11, 0x22, 0xFD };
            Assert.False(read.Unpack());
        }
    }
}
