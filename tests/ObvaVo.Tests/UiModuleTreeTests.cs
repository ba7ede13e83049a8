using System;
using System.Linq;
using System.Xml;
using ObvaVo.Localization;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The shipped module tree as MagUiModulesFactory reads it: an unknown name would add a null
    /// node, a missing Information would make SelectModule throw, a missing display name shows the id.
    /// </summary>
    public class UiModuleTreeTests
    {
        [Fact]
        public void ShippedTreeNamesKnownModulesWithDisplayNames_AndEveryPage()
        {
            var doc = new XmlDocument();
            doc.Load(Constants.ApplicationPath + "Resources\\Settings\\Settings.xml");
            XmlElement root = (XmlElement)doc.SelectNodes("Settings/Module")[0];
            var names = new[] { root }.Concat(root.SelectNodes(".//Modules/Module").Cast<XmlElement>())
                                      .Select(e => e.GetAttribute("name")).ToList();

            EMagUIModule id;
            Assert.All(names, n => Assert.True(Enum.TryParse(n, out id), n));
            Assert.Equal(names.Count, names.Distinct().Count());
            var withoutPage = new[] { EMagUIModule.AuxModule, EMagUIModule.AdvancedFirmwareUpdate };
            foreach (EMagUIModule module in Enum.GetValues(typeof(EMagUIModule)))
            {
                Assert.NotNull(LocMainWindow.ResourceManager.GetString(module.ToString()));
                Assert.True(withoutPage.Contains(module) || names.Contains(module.ToString()), module.ToString());
            }
        }
    }
}
