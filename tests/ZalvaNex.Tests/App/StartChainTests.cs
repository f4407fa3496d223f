/*
 * Drives the start path against the shared app: it checks the lottery settings and writes 30 draws
 * to the user's data file. A login then runs until the main window would open, after which the
 * test checks the client's draws, norms, play types and plans. A second test imports tab-separated
 * draw text twice and checks which terms survive. Draw slices a fixed digit string so every
 * expected value can be recomputed in the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZalvaNex.CP;
using ZalvaNex.CP.App;

namespace ZalvaNex.Tests.App
{
    [Collection("App")]
    public class StartChainTests
    {
        private const string Digits = "314159265358979323846264338327950288419716939937510582097494459230781640628620899862803482534211706798214808651328230664709384460955058223172535940812848111745";

        /// <summary>
        /// Draw(i) is the five digits at positions 5i to 5i+4, so Draw(0) is 3,1,4,1,5; an index
        /// whose slice runs past the string's end throws.
        /// </summary>
        public static int[] Draw(int i)
        {
            return Enumerable.Range(0, 5).Select(k => Digits[i * 5 + k] - '0').ToArray();
        }

        [Fact]
        public void LoginLoadsSettingsDrawsNormsAndPlans()
        {
            LotteryApp app = AppFixture.Instance.App;
            Assert.Equal("ssc", app.CurrentLotteryInfo.ID);
            Assert.Equal(new[] { "万位", "千位", "百位", "十位", "个位" }, app.CurrentLotteryInfo.NumberInfos.Select(x => x.Name));
            Assert.True(app.AllowTry);
            Assert.Equal(1000, app.ExtendProperties.MaxDataCount);

            // 30 draws in the file the data manager loads: <user folder><lottery ID>_data.xml
            var data = new XElement("Data", Enumerable.Range(0, 30).Select(i => new XElement("Item",
                new XAttribute("ID", 240101001 + i), new XAttribute("CPData", string.Join(",", Draw(i))),
                new XAttribute("Date", "2024-01-01 09:10:00"))));
            // The folder is the user name under the config root and matches UserName tester below;
            // the backslashes tie the path to Windows.
            Directory.CreateDirectory(app.ConfigRootPath + "tester\\");
            data.Save(app.ConfigRootPath + "tester\\ssc_data.xml");

            var client = new LotteryClient(3600) { ServiceState = -1, SessionID = "s1", SessionCode = "c1", UserInfo = new UserExtendInfo { UserName = "tester" } };
            // Login throws on reaching the main window, and the asserts below check what the
            // earlier steps left behind.
            AppFixture.RunForeground(() =>
            {
                // OnLogin opens the main window, a WPF step that cannot load here; every login
                // step before it has run when it throws.
                Assert.ThrowsAny<IOException>(() => app.Login(client));
            });

            Assert.Same(client, app.CurClient);
            Assert.Equal("彩票数据分析 试用版 1.0.0.0", app.AppFullName);
            Assert.True(client.IsFirstLogin);
            Assert.True(File.Exists(client.UserLotteryFolderPath + "\\Demo_Settings.xml"));

            List<LotteryData> draws = client.DataManager.DataSource;
            Assert.Equal(30, draws.Count);
            // The 30 terms run from 240101001 to 240101030, so the latest is 240101001 + 29.
            Assert.Equal(240101030, client.DataManager.LatestDataTerm);
            Assert.Equal(Draw(29), draws[29].Data.Select(x => (int)x.Value));
            Assert.Same(draws[28], draws[29].PrevData);

            CoreNormManager norms = client.NormManager;
            Assert.IsType<LotteryNormManager>(norms);
            Assert.Equal(new[] { "五星", "后三" }, norms.PlayTypes.Select(x => x.TypeName));
            Assert.Equal("万位", norms.GetDataNormList()[0].Name);
            Assert.Equal(new[] { "后三组选", "和尾遗漏回追", "后二定位", "后二直选", "后二回追", "号码9位置", "个位遗漏回追", "和尾定码", "后三不定位", "后二定位定码", "连续两位定码" }, norms.GetDataPlanList().Select(x => x.Name));

            // The 和尾 plan picks the values missing longest, found by walking back through the draws.
            IDataPlan plan = norms.GetDataPlanList()[1];
            var seen = new List<int>();
            for (int i = 29; i >= 0 && seen.Count < 10; i--)
            {
                int tail = Draw(i).Sum() % 10;
                if (!seen.Contains(tail)) seen.Add(tail);
            }
            seen.Reverse();
            DMSMObject dmsm = plan.GetDMSM(draws[29], new PlanParameter(plan.MaxDMSMCount) { DMSMCount = 3 });
            Assert.Equal(seen.Take(3), dmsm.ActualValue as List<int>);
            Assert.Equal("在(和尾," + string.Join(",", seen.Take(3)) + ")", plan.GetGroupExpression(dmsm));
        }

        [Fact]
        public void ImportAppendsOnlyNewerDrawsLinksAndTrims()
        {
            // The 5 bounds how many draws are kept: six imported terms end as the newest five.
            var manager = new LotteryDataSourceManager(5);
            string Lines(params int[] terms) => string.Concat(terms.Select(t => t + "\t" + string.Join("|", Draw(t)) + "\t2024-01-01 10:00:00\r\n"));
            AppFixture.RunForeground(() =>
            {
                manager.ImportData(Lines(1, 2, 3, 4), new[] { "\t" }, new[] { ",", "|", " " }, false);
                // Term 3 is not newer than 4 and is skipped, and terms 1 to 6 are then trimmed to
                // 2 to 6.
                manager.ImportData(Lines(3, 5, 6), new[] { "\t" }, new[] { ",", "|", " " }, true);
            });

            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, manager.DataSource.Select(x => x.Term));
            Assert.Equal(6, manager.LatestDataTerm);
            Assert.Null(manager.DataSource[0].PrevData);
            Assert.Same(manager.DataSource[2], manager.DataSource[3].PrevData);
            // DataSource[3] is term 5, and index -1 on its position 1 reads the previous draw's
            // value, Draw(4)[1].
            Assert.Equal(Draw(4)[1], manager.DataSource[3].Data[1][-1]);
        }
    }
}
