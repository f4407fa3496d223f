/*
 * Checks that SettingManager writes attribute values to an XML file, either on each set or only on
 * Save. A new instance must read the values back typed, falling back to the given default when the
 * file, node or attribute is missing, or when the value does not convert. Each test works under
 * its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using Xunit;
using ZalvaNex;

namespace ZalvaNex.Tests.Base
{
    public class SettingManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ZalvaNexSettings_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void ValuesSetAreReadBackByNewInstance()
        {
            string path = Path.Combine(_folder, "User", "Settings.xml");
            // With true, each SetAttributeValue writes the file at once, creating the missing User
            // folder, as the reread without any Save shows.
            SettingManager settings = new SettingManager(path, true);
            settings.SetAttributeValue("ServiceUrl", "http://127.0.0.1/");
            settings.SetAttributeValue("DataDuring", 300.ToString(), "DataPlanSubPage");
            settings.SetAttributeValue("CheckBox_MaxRight", true.ToString(), "DataPlanSubPage");
            settings.SetAttributeValue("MaxRight", 2.5.ToString(), "DataPlanSubPage");

            SettingManager reread = new SettingManager(path, true);
            Assert.Equal("http://127.0.0.1/", reread.GetAttributeValue<string>("ServiceUrl", ""));
            Assert.Equal(300, reread.GetAttributeValue<int>("DataDuring", 100, "DataPlanSubPage"));
            Assert.True(reread.GetAttributeValue<bool>("CheckBox_MaxRight", false, "DataPlanSubPage"));
            Assert.Equal(2.5, reread.GetAttributeValue<double>("MaxRight", 3, "DataPlanSubPage"));
            Assert.Equal("300", reread.GetAttributeValue("DataDuring", "DataPlanSubPage"));
            // Without a node name the root is searched, where DataDuring was never set, so the
            // default 100 comes back.
            Assert.Equal(100, reread.GetAttributeValue<int>("DataDuring", 100));
        }

        [Fact]
        public void WithoutAutoSaveFileChangesOnlyOnSave()
        {
            string path = Path.Combine(_folder, "WindowStates", "ZalvaNex.Controls.RGBWindow");
            SettingManager settings = new SettingManager(path, false);
            settings.SetAttributeValue("WindowState", "Maximized");
            // With false, the values set stay in memory until Save.
            Assert.False(File.Exists(path));

            settings.Save();
            Assert.Equal("Maximized", new SettingManager(path, false).GetAttributeValue<string>("WindowState", ""));
        }

        [Fact]
        public void MissingFileNodeAttributeOrBadValueGiveDefaults()
        {
            string path = Path.Combine(_folder, "Settings.xml");
            SettingManager missing = new SettingManager(path, true);
            Assert.Equal(7, missing.GetAttributeValue<int>("ChartType", 7, "DataTendency"));
            Assert.Null(missing.GetAttributeValue("Theme", "DataTendency"));

            // The value 'abc' does not convert to int, so the reread returns the default 7.
            missing.SetAttributeValue("ChartType", "abc", "DataTendency");
            SettingManager reread = new SettingManager(path, true);
            Assert.Equal(7, reread.GetAttributeValue<int>("ChartType", 7, "DataTendency"));
            Assert.Equal(1, reread.GetAttributeValue<int>("StatisticsType", 1, "DataTendency"));
            Assert.Equal("-", reread.GetAttributeValue<string>("SplitString2", "-", "QunFaFormatEditWindow"));
            Assert.True(reread.GetAttributeValue<bool>("EnableSoundTip", true));

            // A truncated, unparsable file still yields defaults rather than an exception.
            File.WriteAllText(path, "<Settings");
            Assert.Equal(7, new SettingManager(path, true).GetAttributeValue<int>("ChartType", 7, "DataTendency"));
        }
    }
}
