using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ObvaVo.Properties;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The switch's XML files: aliases and zones saved and loaded, and its daily log files.
    /// </summary>
    public class SwitchFilesTests
    {
        [Fact]
        public void AliasesAndZonesAreSavedAndLoadedAndABrokenFileGivesNull()
        {
            // GetTempFileName creates the file empty, and Save writes over it.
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

            // The round trip covers every nesting level: switch, IO card, port, zone with its
            // port, and preset.
            SwitchAliases.Save(aliases, file);
            var loaded = SwitchAliases.Load(file).Switches.Single();

            Assert.Equal("Main hall", loaded.Name);
            Assert.Equal("Camera 3", loaded.IoCards.Single().Ports.Single().DuplexName);
            var loadedZone = loaded.Zones.Single();
            Assert.Equal(new object[] { "Stage", ESystemMode.SingleSwitching, EZoneType.Sources, "Red" }, new object[] { loadedZone.Name, loadedZone.ZoneMode, loadedZone.ZoneType, loadedZone.BackgroundColor });
            Assert.Equal(3, loadedZone.Ports.Single().PortId);
            Assert.Equal("Show", loaded.PresetInfos.Single().Name);

            // This is XML cut off after its opening tags. Load returns null rather than throwing,
            // and it leaves the reason in the static ErrorMessage.
            File.WriteAllText(file, "<Aliases><Switches>");
            Assert.Null(SwitchAliases.Load(file));
            Assert.NotNull(SwitchAliases.ErrorMessage);
            File.Delete(file);
        }

        [Fact]
        public void OldLogFilesAreDeletedAfterTheLifetimeInWeeks()
        {
            // Daily files are named Log_<month>_<day>_<year>.txt; a lifetime of 2 keeps two weeks.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Func<int, string> logOf = days =>
            {
                var date = DateTime.Now.AddDays(-days);
                // Month and day have no leading zeros, so 9 March 2024 gives Log_3_9_2024.txt.
                var path = Path.Combine(folder, string.Format("Log_{0}_{1}_{2}.txt", date.Month, date.Day, date.Year));
                File.WriteAllText(path, "");
                return path;
            };
            // Ten days back lies inside the two-week lifetime, and twenty days back lies outside
            // it.
            var recent = logOf(10);
            var old = logOf(20);
            // The settings are global, so the current values are kept to be put back.
            string root = Settings.Default.ValvalinControlLogFilesRoot;
            int lifetime = Settings.Default.ValvalinControlLogFileLifeTime;
            Settings.Default.ValvalinControlLogFilesRoot = folder;
            Settings.Default.ValvalinControlLogFileLifeTime = 2;

            // The view model's commands hold WPF types, so the check is called directly.
            var log = FormatterServices.GetUninitializedObject(typeof(SwitchLogViewModel));
            // No constructor has run on this object, so the check runs without any state a
            // constructor would set.
            typeof(SwitchLogViewModel).GetMethod("MethodCheckLogFileLifeTime", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(log, null);

            // The settings are put back before the asserts, so a failing assert does not leave the
            // temporary folder as the log root.
            Settings.Default.ValvalinControlLogFilesRoot = root;
            Settings.Default.ValvalinControlLogFileLifeTime = lifetime;
            Assert.True(File.Exists(recent));
            Assert.False(File.Exists(old));
            Directory.Delete(folder, true);
        }
    }
}
