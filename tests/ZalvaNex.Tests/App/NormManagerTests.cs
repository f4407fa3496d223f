/*
 * Tests the norm manager that the shared fixture builds over the shipped norm config. The tests
 * cover expanding a norm down to basic variables and running the result on the data engine,
 * checking norm code and names, saving, rereading and deleting user norms, and saving and deleting
 * reports. They also check norms and expressions against a play type's positions. Each test builds
 * its own manager over a new user norm file under the fixture's temporary root, so saved norms and
 * reports stay within that test.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalvaNex.CP.App;
using ZalvaNex.DataEngine;

namespace ZalvaNex.Tests.App
{
    public class NormManagerTests
    {
        /// <summary>
        /// Reading Instance builds the fixture once per process, and its constructor installs the
        /// test AppLinker that NewNormManager reads the norm config from.
        /// </summary>
        private readonly AppFixture _fixture = AppFixture.Instance;

        [Fact]
        public void ActualExpressionExpandsNormsToBasicVariables()
        {
            LotteryNormManager manager = _fixture.NewNormManager();
            // The norm is replaced by its definition all the way down, so the expected text holds
            // only position variables and engine functions.
            string exp = manager.GetActualExpression(manager.GetNorm("和尾"));
            Assert.Equal("取模(相加(万位,千位,百位,十位,个位),10)", exp);

            // The expanded text runs on the engine alone, without the norm table.
            var rows = new List<DataVector[]> { new[] { 1f, 2f, 3f, 4f, 9f }.Select(x => new DataVector { Value = x }).ToArray() };
            // The single draw 1,2,3,4,9 sums to 19, and 19 modulo 10 gives 9, so the expanded text
            // alone yields the one value 9.
            Assert.Equal(new List<float> { 9f }, new NumberFunctionHelper(exp, manager.NewBasicNormVariables(), rows).GetData());
        }

        [Fact]
        public void CheckNormCodeReportsErrorsDependenciesAndNames()
        {
            LotteryNormManager manager = _fixture.NewNormManager();
            // Result -1 marks rejected code, and for too few arguments the message in Data names
            // the function.
            ObjectResult bad = manager.CheckNormCode("相加(万位)");
            Assert.Equal(-1, bad.Result);
            Assert.Contains("相加", (string)bad.Data);
            Assert.Equal(-1, manager.CheckNormCode("未知(万位,1)").Result);

            // With a new name, Result is 1 and Data lists the norms the code depends on: 和值 is a
            // norm while 万位 is a basic variable, so only 和值 appears.
            ObjectResult ok = manager.CheckNormCode("相加(和值,万位)", "新指标");
            Assert.Equal(1, ok.Result);
            Assert.Equal(new List<string> { "和值" }, ok.Data);
            // Valid code is still refused with -1 when the name is already taken by a built-in
            // norm or by a position variable.
            Assert.Equal(-1, manager.CheckNormCode("相加(万位,千位)", "跨度").Result);
            Assert.Equal(-1, manager.CheckNormCode("相加(万位,千位)", "万位").Result);
        }

        [Fact]
        public void UserNormsAreSavedReadBackAndDeletedWithTheirDependencies()
        {
            // A fixed path lets a second manager reopen the file that the first one wrote.
            string path = System.IO.Path.Combine(_fixture.RootPath, "ExtendNormConfig_" + System.Guid.NewGuid().ToString("N") + ".xml");
            LotteryNormManager manager = _fixture.NewNormManager(path);
            int changed = 0;
            manager.NormsCollectionChanged += (s, e) => changed++;
            manager.SaveNorm(new LotteryDataNorm("前二和") { Expression = "相加(万位,千位)", MaxValue = 18, MinValue = 0, Group = LotteryDataNorm.CUSTOMGROUP, Index = int.MaxValue, FN = new List<float>() });
            manager.SaveNorm(new LotteryDataNorm("前二和尾") { Expression = "取模(前二和,10)", MaxValue = 9, MinValue = 0, Group = LotteryDataNorm.CUSTOMGROUP, Index = int.MaxValue, DependencyNormNames = new List<string> { "前二和" } });
            Assert.Equal(2, changed);

            LotteryNormManager reread = _fixture.NewNormManager(path);
            LotteryDataNorm norm = reread.GetNorm("前二和");
            Assert.Equal("相加(万位,千位)", norm.Expression);
            Assert.Equal(18f, norm.MaxValue);
            Assert.Equal(LotteryDataNorm.CUSTOMGROUP, reread.GetDataNormList().Last().Group);
            // Checking under the name of a saved user norm gives 2, whereas the built-in name 跨度
            // gave -1 above.
            Assert.Equal(2, reread.CheckNormCode("相加(万位,百位)", "前二和").Result);

            // Order matters here: a built-in norm cannot be deleted, and 前二和 is refused while 前二和尾
            // lists it as a dependency, but it deletes once that dependent is gone.
            Assert.Equal(-1, reread.DeleteNorm(reread.GetNorm("和值")).Result);
            Assert.Equal(-1, reread.DeleteNorm(norm).Result);
            Assert.Equal(1, reread.DeleteNorm(reread.GetNorm("前二和尾")).Result);
            Assert.Equal(1, reread.DeleteNorm(norm).Result);
            // A new manager over the same file no longer finds the norm, so the deletion was
            // written to disk.
            Assert.Null(_fixture.NewNormManager(path).GetNorm("前二和"));
        }

        [Fact]
        public void ReportsAreCheckedSavedAndDeleted()
        {
            LotteryNormManager manager = _fixture.NewNormManager();
            // The codes are -2 for a built-in report's name, 1 for a free name, and -3 once a
            // saved report holds the name.
            Assert.Equal(-2, manager.CheckReportName("基本分析").Result);
            Assert.Equal(1, manager.CheckReportName("我的方案").Result);

            var report = new LotteryReport { Name = "我的方案", ShowSourceData = true };
            report.Norms.Add(new ReportNorm { Norm = manager.GetNorm("跨度") });
            Assert.Equal(1, manager.SaveReport(report, true).Result);
            Assert.Equal(-3, manager.CheckReportName("我的方案").Result);
            Assert.Equal(-3, manager.SaveReport(report, false).Result);

            LotteryReport saved = manager.GetDataReportList().Single(x => x.Name == "我的方案");
            Assert.True(saved.ShowSourceData);
            // The saved entry points to the manager's own norm instance, and an unset ShowType
            // reads back as 1.
            Assert.Same(manager.GetNorm("跨度"), saved.Norms.Single().Norm);
            Assert.Equal(1, saved.Norms[0].ShowType);

            Assert.Equal(-1, manager.DeleteReport("基本分析").Result);
            Assert.Equal(1, manager.DeleteReport("我的方案").Result);
            Assert.Equal(new[] { "基本分析" }, manager.GetDataReportList().Select(x => x.Name));
        }

        [Fact]
        public void NormsAndExpressionsAreCheckedAgainstThePlayTypePositions()
        {
            LotteryNormManager manager = _fixture.NewNormManager();
            LotteryPlayType houSan = manager.PlayTypes.Single(x => x.TypeName == "后三");

            // 后三 covers 百位, 十位 and 个位. A norm over those passes with 1, while 和值 reads all five
            // positions and gives 0 with its name in Remarks.
            Assert.Equal(1, manager.CheckNormForPlayType(manager.GetNorm("后三和值"), houSan).Result);
            var result = manager.CheckNormForPlayType(manager.GetNorm("和值"), houSan);
            Assert.Equal(0, result.Result);
            Assert.Equal("和值", result.Remarks);

            // For an expression, Remarks names the first position outside the play type, here 千位.
            var expResult = manager.CheckExpForPlayType(manager.GetActualExpression("相加(千位,个位)"), houSan);
            Assert.Equal(0, expResult.Result);
            Assert.Equal("千位", expResult.Remarks);
            Assert.Equal(1, manager.CheckExpForPlayType(manager.GetActualExpression("跨度(百位,十位,个位)"), manager.PlayTypes[0]).Result);
        }
    }
}
