/*
 * Checks norm reports and value maps through managers built on a per-test extend config file whose
 * name holds a fresh GUID, so the norms, reports and maps saved by one test never reach another.
 * Each save writes to that file, and a second manager on the same path reads it back. This shows
 * what survives: report norm order and flags, a deleted norm dropping out, and a user map. The
 * tests also check that a config element overlays display flags on a freshly loaded report, and
 * how alarm texts name mapped values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZalvaNex.CP.App;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Norms
{
    public class ReportAndMapTests
    {
        private readonly AppFixture _fixture = AppFixture.Instance;

        private string NewExtendPath()
        {
            // The "N" format gives 32 hex digits without dashes, so every call names a new file.
            return Path.Combine(_fixture.RootPath, "ExtendNormConfig_" + Guid.NewGuid().ToString("N") + ".xml");
        }

        [Fact]
        public void ReportsReloadFromTheUserFileAndTheirDisplaySettingsApplyOverTheDefaults()
        {
            string path = NewExtendPath();
            LotteryNormManager manager = _fixture.NewNormManager(path);
            // A user norm is saved first so that the report can hold a norm which is deleted
            // afterwards.
            manager.SaveNorm(new LotteryDataNorm("前二和") { Expression = "相加(万位,千位)", MaxValue = 18, MinValue = 0, Group = LotteryDataNorm.CUSTOMGROUP, Index = int.MaxValue });
            var report = new LotteryReport { Name = "冷热", ShowSourceDataFenBu = true, ShowAllData = true };
            foreach (string name in new[] { "和尾", "前二和", "跨度" })
            {
                report.Norms.Add(new ReportNorm { Norm = manager.GetNorm(name) });
            }
            // Both the report save and the norm delete are expected to give 1 through Result.
            Assert.Equal(1, manager.SaveReport(report, false).Result);
            Assert.Equal(1, manager.DeleteNorm(manager.GetNorm("前二和")).Result);

            // Read back by a new manager: the norms keep their order, a deleted norm drops out.
            LotteryReport reread = _fixture.NewNormManager(path).GetDataReportList().Single(x => x.Name == "冷热");
            Assert.Equal(new[] { "和尾", "跨度" }, reread.Norms.Select(x => x.Norm.Name));
            // ShowSourceData was never set and reads back false, while the two flags set above
            // read back true.
            Assert.Equal(new[] { false, true, true }, new[] { reread.ShowSourceData, reread.ShowSourceDataFenBu, reread.ShowAllData });

            // DataZHFXPage keeps each report's check boxes in ReportConfigs\<name>.xml (GetConfig) and
            // applies that file to the report it loads; attributes the file lacks keep their value.
            LotteryReport basic = manager.GetDataReportList().Single(x => x.Name == "基本分析");
            basic.ShowSourceData = false;
            basic.ShowSourceDataFenBu = true;
            // The config is taken after two flags were changed on this one report instance.
            XElement file = basic.GetConfig();
            // A second GetDataReportList call gives an instance that still shows the defaults,
            // untouched by the change above.
            LotteryReport fresh = manager.GetDataReportList().Single(x => x.Name == "基本分析");
            Assert.Equal(new[] { true, false, true }, new[] { fresh.ShowSourceData, fresh.ShowSourceDataFenBu, fresh.ShowAllData });
            fresh.ApplyConfig(file);
            // A config carrying only ShowAllData changes that flag and leaves the other two as the
            // first config set them.
            fresh.ApplyConfig(new XElement("Report", new XAttribute("ShowAllData", false)));
            Assert.Equal(new[] { false, true, false }, new[] { fresh.ShowSourceData, fresh.ShowSourceDataFenBu, fresh.ShowAllData });
            // After both configs the norm list keeps the default report's order.
            Assert.Equal(new[] { "和值", "跨度", "和尾" }, fresh.Norms.Select(x => x.Norm.Name));
        }

        [Fact]
        public void ValueMapsOfUserNormsAreSavedAndNameTheValuesOfSingleNormAlarms()
        {
            string path = NewExtendPath();
            LotteryNormManager manager = _fixture.NewNormManager(path);
            // The built-in 个位大小 maps value 1 to 大, while 跨度 has no map and its Map is null.
            Assert.Equal("大", manager.GetNorm("个位大小").Map[1]);
            Assert.Null(manager.GetNorm("跨度").Map);

            // DataNormEditWindow puts the entries under the map name, then saves the norm.
            LotteryDataNorm.Maps["奇偶"] = new Dictionary<float, string> { { 0, "偶" }, { 1, "奇" } };
            // The norm refers to its map only through MapName 奇偶, the key just set in the static
            // Maps.
            manager.SaveNorm(new LotteryDataNorm("个位奇偶") { Expression = "取模(个位,2)", MaxValue = 1, MinValue = 0, MapName = "奇偶", Group = LotteryDataNorm.CUSTOMGROUP, Index = int.MaxValue });
            LotteryNormManager reread = _fixture.NewNormManager(path);
            Dictionary<float, string> map = reread.GetNorm("个位奇偶").Map;
            // The norm read back from the file resolves its map to the two entries.
            Assert.Equal(new[] { "偶", "奇" }, new[] { map[0], map[1] });

            var single = new AlarmNormGroup(reread.GetNorm("个位大小"));
            // A single-norm group is named after the norm plus 警报 and shows the value through the
            // map, so 1 becomes 大 with an omission of 7; true selects the 遗漏 wording.
            Assert.Equal("个位大小警报：大 遗漏 7 次", new AlarmInfo(single, 1, 7, true).ToString());
            var houSan = new AlarmNormGroup { GroupName = "后三" };
            houSan.Norms.AddRange(new[] { "百位", "十位", "个位" }.Select(x => reread.GetNorm(x)));
            // A group of several norms shows the raw value 3, and false selects the 连出 wording.
            Assert.Equal("后三：3 连出 2 次", new AlarmInfo(houSan, 3, 2, false).ToString());
        }
    }
}
