using System.IO;
using System.Linq;
using ObvaVo.Actions;
using ObvaVo.Automatisation;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// Automated production scripts (job 12) as the engine reads them: the file's variables, roles
    /// and actions, and the entries the engine refuses.
    /// </summary>
    public class ScriptAutomatisationTests
    {
        private static void Load(string body)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<AutomatisationScript Name=\"t\">" + body + "</AutomatisationScript>");
            new AutomatisationScript(null, file, AutomatisationScriptsEngine.ReadScriptFile(file));
        }

        [Fact]
        public void TheShippedProductionScriptReadsIntoTypedVariablesRolesAndActions()
        {
            var xml = AutomatisationScriptsEngine.ReadScriptFile(Constants.ResourcesAutomatisationPath + "UsbDeviceCheck.xml");

            Assert.Equal("USB device check", xml.Name);
            Assert.Equal("-", xml.Description[1].Indent);
            var v = xml.Variables.Single();
            Assert.Equal(1000, new AutomatisationVariable(v.Name, v.Description, v.Type, v.DefaultValue, v.MaxLength).Value);
            var a = xml.Actors.Single();
            Assert.Equal(Actor.ERole.Generic, new Actor(a.Name, a.Role).Role);
            Assert.Equal(new[] { "Connect", "HidTest", "LedTest", "PlaySound" }, xml.Actions.Select(x => x.Type));
            Assert.Equal("Device", xml.Actions[0].Actor);
            Assert.Equal("BeepFrequency", xml.Actions[3].Parameters[0].Variable);
            Assert.Equal("300", xml.Actions[3].Parameters[1].Value);
        }

        [Fact]
        public void AnActionNamingAnUndefinedActorIsRefused()
        {
            var e = Assert.Throws<AutomatisationException>(() => Load(
                "<Actors><Actor Name=\"Tx\" Role=\"TX\" /></Actors><Actions><Action Name=\"c\" Actor=\"Rx\" Type=\"Connect\" /></Actions>"));
            Assert.Contains("Actor 'Rx' specified in Action 'c'", e.Message);
        }

        [Fact]
        public void AVariableOfAnUnknownTypeIsRefusedWithItsName()
        {
            var e = Assert.Throws<AutomatisationException>(() => Load(
                "<Variables><Variable Name=\"Speed\" Type=\"Float\" DefaultValue=\"1\" /></Variables>"));
            Assert.StartsWith("Cannot create variable 'Speed'", e.Message);
            Assert.Contains("Not supported variable type: Float", e.Message);
        }
    }
}
