using System.IO;
using ObvaVo.Automatisation;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// Automated production scripts as the engine reads them: the entries it refuses.
    /// </summary>
    public class ScriptAutomatisationTests
    {
        private static void Load(string body)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<AutomatisationScript Name=\"t\">" + body + "</AutomatisationScript>");
            // The constructor checks the entries and throws AutomatisationException for the ones
            // it refuses.
            new AutomatisationScript(null, file, AutomatisationScriptsEngine.ReadScriptFile(file));
        }

        [Fact]
        public void AnActionNamingAnUndefinedActorIsRefused()
        {
            // Only the actor Tx is defined, but the action names Rx.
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
