/*
 * Checks the forecasting plans held by a norm manager. Each test picks a plan by name, asks
 * GetDMSM for numbers forecast from term 5 of a seven-term draw set, and checks the picks, their
 * display and group-send strings, and the group expression they become. CheckDMSMCorrection is run
 * against other terms, int.MaxValue meaning a hit and 0 a miss. Plans evaluate norms through the
 * logged-in client, so WithClient logs in a client of its own when none exists and logs it off
 * afterwards. Further tests cover plan parameter coefficients, custom plans saved to a per-test
 * config file, and the group-send text options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZalvaNex.CP;
using ZalvaNex.CP.App;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Plans
{
    [Collection("App")]
    public class PlanTests
    {
        /// <summary>
        /// Plans evaluate their norms through the logged-in client's norm manager. Without a login,
        /// a client of its own is logged in for the call and logged off after it.
        /// </summary>
        private static void WithClient(Action action)
        {
            LotteryApp app = AppFixture.Instance.App;
            // An existing login is reused as it is and left logged in afterwards.
            if (app.CurClient != null)
            {
                action();
                return;
            }
            var client = new LotteryClient(3600) { ServiceState = -1, SessionID = "s2", SessionCode = "c2", UserInfo = new UserExtendInfo { UserName = "plans" } };
            // Login must throw an IOException here or the assertion fails; the call runs through
            // AppFixture.RunForeground.
            AppFixture.RunForeground(() => Assert.ThrowsAny<IOException>(() => app.Login(client)));
            try { action(); }
            finally { AppFixture.RunForeground(() => Assert.ThrowsAny<IOException>(() => app.Logoff())); }
        }

        /// <summary>Terms 1..7; term 5 is the draw the forecasts are made from.</summary>
        private static List<LotteryData> Draws()
        {
            var manager = new LotteryDataSourceManager(10);
            // Each line is a term, a tab and five comma-separated digits; in the returned list
            // d[4] is term 5, d[5] term 6 and d[6] term 7.
            string lines = "1\t0,0,0,0,1\n2\t0,0,0,0,2\n3\t0,0,0,0,3\n4\t0,0,0,0,1\n5\t9,0,3,4,5\n6\t0,9,7,5,1\n7\t0,0,9,7,8\n";
            // Every line gets a tab-separated draw time and a CRLF ending before import; fields
            // split on tab and digits on comma.
            AppFixture.RunForeground(() => manager.ImportData(lines.Replace("\n", "\t2024-01-01 10:00:00\r\n"), new[] { "\t" }, new[] { "," }, false));
            return manager.DataSource;
        }

        private static IDataPlan Plan(CoreNormManager manager, string name)
        {
            // Single throws when the name is missing or repeated in the plan list.
            return manager.GetDataPlanList().Single(x => x.Name == name);
        }

        [Fact]
        public void FormulaPlansDeriveTheirForecastFromTheCoefficients()
        {
            List<LotteryData> d = Draws();
            LotteryNormManager manager = AppFixture.Instance.NewNormManager();
            WithClient(() =>
            {
                // All-zero coefficients: a norm value v of term 5 maps to (1 + v) / (5 % (1 + v) + 1),
                // so 0 -> 1, 3 -> 2, 4 -> 5, 5 -> 1.
                IDataPlan gs = Plan(manager, "后三组选");
                DMSMObject dmsm = gs.GetDMSM(d[4], new PlanParameter(gs.MaxDMSMCount) { DMSMCount = 3 });
                // 2 + 5 + 1 = 8; repeats take the nearest free value, first below then above.
                Assert.Equal(new List<int> { 7, 8, 9 }, dmsm.ActualValue);
                Assert.Equal("7 8 9", dmsm.PresentString);
                Assert.Equal("789", dmsm.QunFaString);
                Assert.Equal("并(在(百位,7,8,9),在(十位,7,8,9),在(个位,7,8,9))", gs.GetGroupExpression(dmsm));
                // Term 7 has 百位, 十位, 个位 of 9, 7, 8, all among 7, 8, 9, so it hits; term 6 has 7,
                // 5, 1 and misses.
                Assert.Equal(int.MaxValue, gs.CheckDMSMCorrection(d[6], dmsm).Result);
                Assert.Equal(0, gs.CheckDMSMCorrection(d[5], dmsm).Result);
                // Data holds the five digits of the checked term as one string.
                Assert.Equal("00978", gs.CheckDMSMCorrection(d[6], dmsm).Data);

                IDataPlan jx = Plan(manager, "后二定位");
                dmsm = jx.GetDMSM(d[4], new PlanParameter(jx.MaxDMSMCount));
                // The same formula gives one value per position: 十位 4 becomes 5 / (5 % 5 + 1) = 5
                // and 个位 5 becomes 6 / (5 % 6 + 1) = 1.
                Assert.Equal(new List<int> { 5, 1 }, dmsm.ActualValue);
                Assert.Equal("并(等于(十位,5),等于(个位,1))", jx.GetGroupExpression(dmsm));
                // Term 6 has 十位 5 and 个位 1, a hit; term 7 has 7 and 8, a miss.
                Assert.Equal(int.MaxValue, jx.CheckDMSMCorrection(d[5], dmsm).Result);
                Assert.Equal(0, jx.CheckDMSMCorrection(d[6], dmsm).Result);

                IDataPlan zx = Plan(manager, "后二直选");
                dmsm = zx.GetDMSM(d[4], new PlanParameter(zx.MaxDMSMCount) { DMSMCount = 2 });
                Assert.Equal(new[] { new[] { 5, 0 }, new[] { 5, 1 } }, dmsm.ActualValue as List<int[]>);
                Assert.Equal("50 51", dmsm.PresentString);
                Assert.Equal("或(并(等于(十位,5),等于(个位,0)),并(等于(十位,5),等于(个位,1)))", zx.GetGroupExpression(dmsm));
                // Pairs read as (十位,个位): term 6 ends in 51, the second pair, so it hits, while
                // term 7's 78 is not listed.
                Assert.Equal(int.MaxValue, zx.CheckDMSMCorrection(d[5], dmsm).Result);
                Assert.Equal(0, zx.CheckDMSMCorrection(d[6], dmsm).Result);

                // The key number 9 stands at position 0 in term 5; positions run 0..4.
                IDataPlan mc = Plan(manager, "号码9位置");
                dmsm = mc.GetDMSM(d[4], new PlanParameter(mc.MaxDMSMCount) { DMSMCount = 2 });
                // Positions are shown by their names; term 6 has 9 at 千位, a hit, while term 7 has
                // it at 百位, a miss.
                Assert.Equal(new List<int> { 0, 1 }, dmsm.ActualValue);
                Assert.Equal("万位 千位", dmsm.PresentString);
                Assert.Equal("在(9,万位,千位)", mc.GetGroupExpression(dmsm));
                Assert.Equal(int.MaxValue, mc.CheckDMSMCorrection(d[5], dmsm).Result);
                Assert.Equal(0, mc.CheckDMSMCorrection(d[6], dmsm).Result);
            });
        }

        [Fact]
        public void HistoryPlansWalkBackAndFillUpWithinTheDataRange()
        {
            List<LotteryData> d = Draws();
            LotteryNormManager manager = AppFixture.Instance.NewNormManager();
            WithClient(() =>
            {
                // 个位 from term 5 back: 5, 1, 3, (1), 2; the longest missing come first.
                IDataPlan yl = Plan(manager, "个位遗漏回追");
                DMSMObject dmsm = yl.GetDMSM(d[4], new PlanParameter(yl.MaxDMSMCount) { DMSMCount = 3 });
                Assert.Equal(new List<int> { 2, 3, 1 }, dmsm.ActualValue);
                Assert.Equal("在(个位,2,3,1)", yl.GetGroupExpression(dmsm));
                // Term 3 has 个位 3, which is among the picks, a hit; term 5's own 个位 5 is not, a
                // miss.
                Assert.Equal(int.MaxValue, yl.CheckDMSMCorrection(d[2], dmsm).Result);
                Assert.Equal(0, yl.CheckDMSMCorrection(d[4], dmsm).Result);
                // With six picks the history yields 2, 3, 1, 5, and the lowest unused digits 0 and
                // 4 fill the remaining places.
                Assert.Equal(new List<int> { 2, 3, 1, 5, 0, 4 }, yl.GetDMSM(d[4], new PlanParameter(yl.MaxDMSMCount) { DMSMCount = 6 }).ActualValue);

                // P5: a source range keeps only its values and caps the count below its size.
                yl.DataDuring = new List<int> { 0, 1, 4, 5 };
                Assert.Equal(3, yl.MaxDMSMCount);
                // Of the history only 1 and 5 lie in the range, 1 having been missing longer, and
                // the lowest unused range value 0 fills the third place.
                Assert.Equal(new List<int> { 1, 5, 0 }, yl.GetDMSM(d[4], new PlanParameter(yl.MaxDMSMCount) { DMSMCount = 3 }).ActualValue);
                yl.DataDuring = null;
                // Clearing the range restores a cap of 9, one below the ten digits.
                Assert.Equal(9, yl.MaxDMSMCount);

                // (十位,个位) from term 5 back: 45, 01, 03, (01), 02; then the lowest unused pairs.
                IDataPlan dx = Plan(manager, "后二回追");
                dmsm = dx.GetDMSM(d[4], new PlanParameter(dx.MaxDMSMCount) { DMSMCount = 3 });
                // The picked pairs are shown as two-digit strings in ascending order.
                Assert.Equal("01 03 45", dmsm.PresentString);
                Assert.Equal("或(并(等于(十位,0),等于(个位,1)),并(等于(十位,0),等于(个位,3)),并(等于(十位,4),等于(个位,5)))", dx.GetGroupExpression(dmsm));
                // Term 4 ends in 01, which is picked, a hit; term 2 ends in 02, a miss.
                Assert.Equal(int.MaxValue, dx.CheckDMSMCorrection(d[3], dmsm).Result);
                Assert.Equal(0, dx.CheckDMSMCorrection(d[1], dmsm).Result);
                Assert.Equal("00 01 02 03 04 45", dx.GetDMSM(d[4], new PlanParameter(dx.MaxDMSMCount) { DMSMCount = 6 }).PresentString);
            });
        }

        [Fact]
        public void OldPlanTypesAreBuiltFromTheConfigAndForecast()
        {
            List<LotteryData> d = Draws();
            LotteryNormManager manager = AppFixture.Instance.NewNormManager();
            // The plan type is checked from the config alone, before any client is logged in.
            Assert.IsType<BasicNormPlan>(Plan(manager, "和尾定码"));
            WithClient(() =>
            {
                // All-zero coefficients: each pick starts from (1 + v) / (5 % (1 + v) + 1) of the
                // norm value v of term 5 (9,0,3,4,5); a taken pick moves one up, then one down.
                IDataPlan ds = Plan(manager, "后三不定位");
                Assert.IsType<DSPlan>(ds);
                // 百位 3 -> 2, 十位 4 -> 5, 个位 5 -> 1: 2 + 5 + 1 = 8 for every pick.
                DMSMObject dmsm = ds.GetDMSM(d[4], new PlanParameter(ds.MaxDMSMCount) { DMSMCount = 3 });
                Assert.Equal(new List<int> { 7, 8, 9 }, dmsm.ActualValue);
                Assert.Equal("或(在(百位,7,8,9),在(十位,7,8,9),在(个位,7,8,9))", ds.GetGroupExpression(dmsm));
                // Term 6 has 百位 7, which is enough for this 或 expression to hit; term 2's 0, 0, 2
                // match none of 7, 8, 9.
                Assert.Equal(int.MaxValue, ds.CheckDMSMCorrection(d[5], dmsm).Result);
                Assert.Equal(0, ds.CheckDMSMCorrection(d[1], dmsm).Result);
                // Data is the digits of the checked term 6 as one string.
                Assert.Equal("09751", ds.CheckDMSMCorrection(d[5], dmsm).Data);

                // Each position on its own: 十位 4 -> 5, 4; 个位 5 -> 1, 0.
                IDataPlan dw = Plan(manager, "后二定位定码");
                Assert.IsType<DWDSPlan>(dw);
                dmsm = dw.GetDMSM(d[4], new PlanParameter(dw.MaxDMSMCount) { DMSMCount = 2 });
                // Positions are separated by " - ", and each one lists its picks in ascending
                // order.
                Assert.Equal("45 - 01", dmsm.PresentString);
                Assert.Equal("并(在(十位,4,5),在(个位,0,1))", dw.GetGroupExpression(dmsm));
                // Term 6 has 十位 5 and 个位 1, both picked; term 7 has 7 and 8, neither picked.
                Assert.Equal(int.MaxValue, dw.CheckDMSMCorrection(d[5], dmsm).Result);
                Assert.Equal(0, dw.CheckDMSMCorrection(d[6], dmsm).Result);

                // 和尾 of term 5 is 1 -> 1, 0.
                IDataPlan basic = Plan(manager, "和尾定码");
                dmsm = basic.GetDMSM(d[4], new PlanParameter(basic.MaxDMSMCount) { DMSMCount = 2 });
                Assert.Equal(new List<int> { 0, 1 }, dmsm.ActualValue);
                // Term 4 (0,0,0,0,1) hits and term 6 (0,9,7,5,1) misses.
                Assert.Equal(int.MaxValue, basic.CheckDMSMCorrection(d[3], dmsm).Result);
                Assert.Equal(0, basic.CheckDMSMCorrection(d[5], dmsm).Result);

                // Two neighbouring positions in turn: 万位 9 -> 1, 0 and 千位 0 -> 1, 0.
                IDataPlan lx = Plan(manager, "连续两位定码");
                Assert.IsType<LXDSPlan>(lx);
                dmsm = lx.GetDMSM(d[4], new PlanParameter(lx.MaxDMSMCount) { DMSMCount = 2 });
                // Each of the two neighbouring positions shows its picks 1 and 0, giving "10 -
                // 10".
                Assert.Equal("10 - 10", dmsm.PresentString);
                // Term 4 (0,0,0,0,1) hits and term 6 (0,9,7,5,1) misses.
                Assert.Equal(int.MaxValue, lx.CheckDMSMCorrection(d[3], dmsm).Result);
                Assert.Equal(0, lx.CheckDMSMCorrection(d[5], dmsm).Result);
            });
        }

        [Fact]
        public void TuplePlansDeriveTheirDefaultCountFromTheirSize()
        {
            LotteryNormManager manager = AppFixture.Instance.NewNormManager();
            // 十位 x 个位: 100 tuples, at most 99 picked; the default is min(10, 100 / 3 + 1) = 10.
            Assert.Equal(99, Plan(manager, "后二直选").MaxDMSMCount);
            Assert.Equal(10, Plan(manager, "后二直选").DefaultDSCount);
            // 后二回追 is given the same default count of 10.
            Assert.Equal(10, Plan(manager, "后二回追").DefaultDSCount);
        }

        [Fact]
        public void MappedHistoryPlanShowsUnmappedValuesAsNumbers()
        {
            List<LotteryData> d = Draws();
            AppFixture.Instance.NewNormManager();
            LotteryDataNorm.Maps["一"] = new Dictionary<float, string> { { 1, "一" } };
            var norm = new LotteryDataNorm("个位一") { Expression = "个位", MinValue = 0, MaxValue = 9, MapName = "一", FN = new List<float>() };
            // The plan is built straight from the norm, not from the manager's config, and LoadXml
            // gives it NumberIndexs 4.
            var yl = new Extend_YLHZDSPlan(norm);
            yl.LoadXml(new System.Xml.Linq.XElement("Plan", new System.Xml.Linq.XAttribute("NumberIndexs", "4")));
            // 个位 from term 5 back gives 2, 3, 1; only 1 has a map entry.
            Assert.Equal("2 3 一", yl.GetDMSM(d[4], new PlanParameter(yl.MaxDMSMCount) { DMSMCount = 3 }).PresentString);
        }

        [Fact]
        public void PlanParameterResetCloneAndXmlRules()
        {
            var p = new PlanParameter(12) { Name = "公式1", DMSMCount = 4, PlanCycle = 2, LatestStartTerm = 5 };
            // The coefficient array takes the requested size but holds at least 10 entries, so
            // asking for 3 gives 10.
            Assert.Equal(12, p.Modulus.Length);
            Assert.Equal(10, new PlanParameter(3).Modulus.Length);

            // New coefficients make the saved start term meaningless.
            p.ResetModulus();
            Assert.Equal(0, p.LatestStartTerm);
            // After the reset at least one coefficient is non-zero.
            Assert.Contains(p.Modulus, x => x != 0);

            PlanParameter clone = p.DeepClone();
            Assert.Equal(p.Modulus, clone.Modulus);
            Assert.Equal(new object[] { "公式1", 4, 2 }, new object[] { clone.Name, clone.DMSMCount, clone.PlanCycle });
            // Flipping the clone's first coefficient leaves the original unchanged, so the clone
            // has its own array.
            clone.Modulus[0] ^= 1;
            Assert.NotEqual(p.Modulus[0], clone.Modulus[0]);

            // Saved and read back as the plan page does; a longer saved set is cut to the clone's size.
            var read = new PlanParameter(3);
            // A set of 12 coefficients read into a parameter made with 3 keeps all 12, and HasInit
            // turns true.
            read.LoadXml(p.ToXml());
            Assert.True(read.HasInit);
            Assert.Equal(p.Modulus, read.Modulus);
            // read was made with 3, so its clone takes the first 10 of the 12 coefficients.
            Assert.Equal(p.Modulus.Take(10), read.DeepClone().Modulus);
            read.LoadXml(new System.Xml.Linq.XElement("PlanParameter", new System.Xml.Linq.XAttribute("Modulus", "10,255")));
            // Modulus is read as decimal and shown as two-digit lowercase hex joined by '-': 10
            // becomes 0a and 255 becomes ff.
            Assert.Equal("0a-ff", read.GetModulusString());
        }

        [Fact]
        public void CustomPlansAreSavedReloadedAndDeleted()
        {
            List<LotteryData> d = Draws();
            string path = Path.Combine(AppFixture.Instance.RootPath, "PlanConfig_" + Guid.NewGuid().ToString("N") + ".xml");
            LotteryNormManager manager = AppFixture.Instance.NewNormManager(path);
            int changed = 0;
            // Counts every PlansCollectionChanged raised by the saves below.
            manager.PlansCollectionChanged += (s, e) => changed++;

            Assert.Equal(new[] { PlanType.公式, PlanType.麻吃, PlanType.定位, PlanType.趣味 }, manager.GetAllCustomPlanBuilders().Select(x => x.CustomPlanType));
            // JXPlan is not one of the four builder types, so the save is refused with -1.
            Assert.Equal(-1, manager.SaveCustomPlan("直选", PlanType.JXPlan, DMSMType.定码, new List<string> { "万位", "千位" }, "").Result);
            Assert.Equal(1, manager.SaveCustomPlan("前二杀", PlanType.公式, DMSMType.定码, new List<string> { "万位", "千位" }, "旧").Result);
            // Saving again under an existing name replaces the plan: the reread list holds a
            // single 前二杀, carrying this save's kill type and description.
            Assert.Equal(1, manager.SaveCustomPlan("前二杀", PlanType.公式, DMSMType.杀码, new List<string> { "万位", "千位" }, "前二杀码").Result);
            Assert.Equal(1, manager.SaveCustomPlan("12位置", PlanType.麻吃, DMSMType.定码, new List<string> { "1", "2" }, null).Result);
            Assert.Equal(1, manager.SaveCustomPlan("前二定位", PlanType.定位, DMSMType.定码, new List<string> { "万位", "千位" }, null).Result);
            Assert.Equal(1, manager.SaveCustomPlan("前二趣味", PlanType.趣味, DMSMType.杀码, new List<string> { "万位", "千位" }, null).Result);
            // Five saves succeed, counting the repeat of 前二杀, and the refused save raises no
            // change.
            Assert.Equal(5, changed);

            LotteryNormManager reread = AppFixture.Instance.NewNormManager(path);
            List<IDataPlan> custom = reread.GetDataPlanList().Where(x => x.Group == CustomPlanBuilder.GROUP).ToList();
            Assert.Equal(new[] { "前二杀", "12位置", "前二定位", "前二趣味" }, custom.Select(x => x.Name));
            // custom[2], the 定位 plan, is a DSPlan over the two given norms, and custom[3], the 趣味
            // plan, is a DWDSPlan.
            Assert.Equal(new[] { "万位", "千位" }, ((DSPlan)custom[2]).Norms.Select(x => x.Name));
            Assert.Equal(DMSMType.SM, ((DWDSPlan)custom[3]).DSType);
            var sha = (GSPlan)custom[0];
            Assert.Equal(DMSMType.SM, sha.DSType);
            Assert.Equal("前二杀码", sha.Description);
            // The 麻吃 plan turns its position strings "1" and "2" into key numbers.
            Assert.Equal(new List<int> { 1, 2 }, ((MCPlan)custom[1]).KeyNumbers);

            // A kill plan hits when the drawn positions are not all among its numbers.
            var dmsm = new DMSMObject { ActualValue = new List<int> { 0, 9 } };
            Assert.Equal("不(并(在(万位,0,9),在(千位,0,9)))", sha.GetGroupExpression(dmsm));
            WithClient(() =>
            {
                // Term 5 starts 9,0, both among 0,9, so the kill misses with 0; term 3 starts 0,0,
                // and 0 is not among 1,9, so it hits.
                Assert.Equal(0, sha.CheckDMSMCorrection(d[4], dmsm).Result);
                Assert.Equal(int.MaxValue, sha.CheckDMSMCorrection(d[2], new DMSMObject { ActualValue = new List<int> { 1, 9 } }).Result);
            });

            // A built-in plan is not deleted as a custom one, and the call gives -1.
            Assert.Equal(-1, reread.DeleteCustomPlan(Plan(reread, "后三组选")).Result);
            Assert.Equal(1, reread.DeleteCustomPlan(sha).Result);
            // A new manager on the same file no longer lists the deleted plan, and the other
            // custom plans keep their order.
            Assert.Equal(new[] { "12位置", "前二定位", "前二趣味" }, AppFixture.Instance.NewNormManager(path).GetDataPlanList().Where(x => x.Group == CustomPlanBuilder.GROUP).Select(x => x.Name));
        }

        [Fact]
        public void GroupSendTextFollowsTheFormatOptions()
        {
            WithClient(() =>
            {
                PlanQunFaFormat format = CoreApp.Current.CurrentClient.PlanQunFaFormatManager;
                var hit = new DMSMResult { StartTerm = 240101028, EndTerm = 240101030, Result = int.MaxValue, Data = new DMSMObject { PresentString = "1 2 3", QunFaString = "123" } };
                // The region shows the last three digits of each term, joined by " - " and
                // followed by 期; a single term is shown once.
                Assert.Equal("028 - 030期", hit.GetPlanRegionString());
                Assert.Equal("031期", new DMSMResult { StartTerm = 240101031, EndTerm = 240101031 }.GetPlanRegionString());
                Assert.Equal("123", hit.GetQunFaForecastString());
                // A result with no outcome set reads 等开.
                Assert.Equal("等开", new DMSMResult().GetPlanResultString());

                format.RightNick = "对";
                try
                {
                    // A hit shows the configured RightNick, while passing true gives 中 instead.
                    Assert.Equal("对", hit.GetPlanResultString());
                    Assert.Equal("中", hit.GetPlanResultString(true));
                    // A partial count shows the nick followed by the count, and 0 shows 挂.
                    Assert.Equal("对 2 个", new DMSMResult { Result = 2 }.GetPlanResultString());
                    Assert.Equal("挂", new DMSMResult { Result = 0 }.GetPlanResultString());
                }
                finally
                {
                    // Set back to 中 because the format belongs to the shared client that later
                    // tests also use.
                    format.RightNick = "中";
                }
            });
        }
    }
}
