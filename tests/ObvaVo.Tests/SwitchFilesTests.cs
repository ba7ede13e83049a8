using System.IO;
using System.Linq;
using ObvaVo.Switch;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The switch's XML files: aliases and zones saved and loaded.
    /// </summary>
    public class SwitchFilesTests
    {
        [Fact]
        public void AliasesAndZonesAreSavedAndLoadedAndABrokenFileGivesNull()
        {
            var file = Path.GetTempFileName();
            var aliases = new SwitchAliases();
            var alias = new SwitchAlias("SN0042") { Name = "Main hall" };
            alias.IoCards.Add(new IoCardAliases(1) { DuplexName = "Cameras" });
            alias.IoCards[0].Ports.Add(new PortAlias(3) { DuplexName = "Camera 3" });
            var zone = new ZoneAlias() { Name = "Stage", ZoneMode = ESystemMode.SingleSwitching, ZoneType = EZoneType.Sources, BackgroundColor = "Red" };
            zone.Ports.Add(new PortAlias(3) { SwitchSerialNumber = "SN0042" });
            alias.Zones.Add(zone);
            alias.PresetInfos.Add(new PresetInfo(1, "Show"));
            aliases.Switches.Add(alias);

            SwitchAliases.Save(aliases, file);
            var loaded = SwitchAliases.Load(file).Switches.Single();

            Assert.Equal("Main hall", loaded.Name);
            Assert.Equal("Camera 3", loaded.IoCards.Single().Ports.Single().DuplexName);
            var loadedZone = loaded.Zones.Single();
            Assert.Equal(new object[] { "Stage", ESystemMode.SingleSwitching, EZoneType.Sources, "Red" }, new object[] { loadedZone.Name, loadedZone.ZoneMode, loadedZone.ZoneType, loadedZone.BackgroundColor });
            Assert.Equal(3, loadedZone.Ports.Single().PortId);
            Assert.Equal("Show", loaded.PresetInfos.Single().Name);

            File.WriteAllText(file, "<Aliases><Switches>");
            Assert.Null(SwitchAliases.Load(file));
            Assert.NotNull(SwitchAliases.ErrorMessage);
            File.Delete(file);
        }
    }
}
