using System;
using System.IO;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// Serial numbers of the USB products: fabric, date and board number in eight bytes, and the
    /// production board numbers they are made from.
    /// </summary>
    public class UsbSerialNumberTests
    {
        [Fact]
        public void SerialNumberIsFabricDateAndBoardNumberInEightBytes()
        {
            var made = new SerialNumber(42, EFabric.LinearHK, new DateTime(2024, 3, 9));
            Assert.Equal("0012024030900042", made.SerialNumberString);
            Assert.Equal(new byte[] { 0x00, 0x12, 0x02, 0x40, 0x30, 0x90, 0x00, 0x42 }, made.Binary);

            var read = new SerialNumber(made.Binary);
            Assert.Equal(EFabric.LinearHK, read.Fabric);
            Assert.Equal(new DateTime(2024, 3, 9), read.Date);
            Assert.Equal(42, read.Id);
            Assert.True(read == made);

            // An erased EEPROM reads all ones: board 1 of the first fabric.
            var erased = new SerialNumber(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            Assert.Equal(EFabric.NewMilford, erased.Fabric);
            Assert.Equal(1, erased.Id);
        }

        [Fact]
        public void BoardNumbersCountPerFabricAndDayFromOneAndAreKept()
        {
            if (File.Exists(Constants.ProductionPath + "BoardNumbers.xml"))
                File.Delete(Constants.ProductionPath + "BoardNumbers.xml");
            var manager = new BoardNumberManager();
            Assert.Equal(1, manager.FindBoardNumber(EFabric.LinearHK));
            manager.Increment(EFabric.LinearHK);
            manager.Increment(EFabric.LinearHK);
            Assert.Equal(1, manager.FindBoardNumber(EFabric.Accutronics));

            Assert.Equal(3, new BoardNumberManager().FindBoardNumber(EFabric.LinearHK));

            // A file cut short (a save that did not end) is left as it is, not replaced by an
            // empty history.
            var file = Constants.ProductionPath + "BoardNumbers.xml";
            var cut = File.ReadAllText(file);
            cut = cut.Substring(0, cut.Length / 2);
            File.WriteAllText(file, cut);
            Assert.Throws<System.Xml.XmlException>(() => new BoardNumberManager());
            Assert.Equal(cut, File.ReadAllText(file));
            File.Delete(file);
        }
    }
}
