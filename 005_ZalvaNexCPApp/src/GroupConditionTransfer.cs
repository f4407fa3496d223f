/*
 * Turns saved data plans and alarm records into group conditions for the current play type, and
 * gathers mismatch notices in one shared message window. GetGroupConditionFromDataPlan first
 * checks that the plan's expression uses only norms the play type allows. It then picks a
 * condition kind by plan type: a single-norm condition, an output condition over number positions,
 * an XML-loaded norm group, or, if none of those applies, an expression condition.
 * GetGroupConditionFromAlarmInfo groups alarms by their IsYiLou flag and norm group name and makes
 * at most one condition per group. GetGroupName maps a set of number names to the number group
 * that holds them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using ZalvaNex.CP;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public static class GroupConditionTransfer
    {
        /// <summary>
        /// The window and its text block are created together. Only the window field is cleared on
        /// close; the text block is replaced the next time a window is built.
        /// </summary>
        private static RGBWindow _mesWindow;
        private static TextBlock _mesTextBlock;

        private static void ShowMesWindow(string mes)
        {
            // A new window is built only for the first message after startup, or after the user
            // has closed the last one. Later messages are appended to the window that is already
            // open.
            if (_mesWindow == null)
            {
                _mesWindow = new RGBWindow() { Title = "与当前缩水组号玩法不匹配的条件", WindowStartupLocation = WindowStartupLocation.CenterScreen, Width = 600, Height = 300, Topmost = true };
                // Closing sets the field back to null, so the next message opens a fresh window
                // with empty text instead of writing into a closed one.
                _mesWindow.Closed+=new EventHandler(_mesWindow_Closed);
                _mesTextBlock = new TextBlock();
                ScrollViewer sv = new ScrollViewer();
                sv.Margin = new Thickness(10, 38, 10, 10);
                sv.BorderThickness = new Thickness(0);
                sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                sv.Content = _mesTextBlock;
                _mesWindow.Content = sv;
                _mesWindow.Show();
            }
            // Each message is followed by a blank line, so entries stay apart in the scrolling
            // text.
            _mesTextBlock.Text += mes +"\r\n\r\n";
        }

        private static void _mesWindow_Closed(object sender, EventArgs e)
        {
            _mesWindow = null;
        }

        /// <summary>
        /// Returns the key of the first number group whose numbers' names include every name in
        /// norms, or null when no group holds them all. For example, with groups A = {first,
        /// second} and B = {third}, the names [second] give A, and [second, third] give null.
        /// </summary>
        private static string GetGroupName(List<string> norms)
        {
            // With a single group its key is returned without checking norms at all.
            if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count == 1)
            {
                return CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.First();
            }
            else
            {
                foreach (KeyValuePair<string, List<int>> group in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
                {
                    List<string> normNames = new List<string>(group.Value.Count);
                    foreach (int number in group.Value)
                    {
                        normNames.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[number].Name);
                    }
                    bool isGroup = true;
                    // An empty norms list matches the first group enumerated, because nothing
                    // fails the containment check.
                    foreach (string normName in norms)
                    {
                        if (!normNames.Contains(normName))
                        {
                            isGroup = false;
                            break;
                        }
                    }
                    if (isGroup)
                        return group.Key;
                }
            }
            return null;
        }

        public static IGroupCondition GetGroupConditionFromDataPlan(IDataPlan plan, DMSMObject data, LotteryPlayType playType, bool isPro)
        {
            // The plan's group expression for this data is resolved through NormManager before the
            // play-type check. The expression-condition branch at the end works on the unresolved
            // expression instead.
            string exp = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetActualExpression(plan.GetGroupExpression(data));

            ResultBase result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.CheckExpForPlayType(exp, playType);
            // A Result of 0 means the expression uses a norm the play type forbids; Remarks names
            // that norm, and it is quoted twice in the message.
            if (result.Result == 0)
            {
                ShowMesWindow("《" + plan.Name + "》计划数据包含了 “" + result.Remarks + "” 指标，但是 “" + playType.TypeName + "” 不允许 “" + result.Remarks + "” 指标。");
                return null;
            }

            if (plan is BasicNormPlan)
            {
                LotteryDataNorm norm = (plan as BasicNormPlan).Norm;
                // A basic plan without a norm yields null and shows no message.
                if (norm == null)
                    return null;
                DataGroupPart_NormCondition condition = new DataGroupPart_NormCondition(norm, ConditionPresentType.Auto);
                // DefinedMulti plans become 遗漏 conditions; every other DSType becomes 杀号.
                condition.ExpressionType = plan.DSType == DMSMType.DefinedMulti ? ConditionType.遗漏 : ConditionType.杀号;
                // For this plan kind ActualValue is read as a List<int> and stored as a
                // comma-separated list.
                condition.Value = (data.ActualValue as List<int>).ToSplitString(",");
                return condition;
            }

            if (plan is DSPlan)
            {
                List<string> numNames = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Select(x => x.Name).ToList();
                DSPlan dsplan = plan as DSPlan;
                // The output condition applies only when every norm of the plan is one of the
                // lottery's numbers. Otherwise none of this block runs, and the plan falls through
                // to the later branches.
                bool isCondition = true;
                foreach (LotteryDataNorm norm in dsplan.Norms)
                {
                    if (!numNames.Contains(norm.Name))
                    {
                        isCondition = false;
                        break;
                    }
                }
                if (isCondition)
                {
                    // May be null when the norms span more than one number group.
                    string groupName = GetGroupName(dsplan.Norms.Select(x => x.Name).ToList());

                    DataGroupPart_OutputCondition condition = new DataGroupPart_OutputCondition(playType, groupName);
                    condition.ConditionTitle = plan.Name;
                    condition.Position = dsplan.Norms.Select(x => x.Name).ToSplitString(" ");
                    List<int> nums = data.ActualValue as List<int>;
                    condition.Value = nums.ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, ",");
                    // Non-DefinedMulti plans require zero hits.
                    if (plan.DSType != DMSMType.DefinedMulti)
                        condition.HitCount = "0";
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        // For DefinedMulti, every hit count from StandardCount up to the norm
                        // count is accepted. For example, StandardCount 2 with 4 norms gives
                        // "2,3,4".
                        for (int i = dsplan.StandardCount; i <= dsplan.Norms.Count; i++)
                        {
                            sb.Append(i).Append(",");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        condition.HitCount = sb.ToString();
                    }
                    return condition;
                }
            }

            if (plan is GSPlan)
            {
                List<string> numNames = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Select(x => x.Name).ToList();
                GSPlan gsplan = plan as GSPlan;
                bool isCondition = true;
                foreach (LotteryDataNorm norm in gsplan.Norms)
                {
                    if (!numNames.Contains(norm.Name))
                    {
                        isCondition = false;
                        break;
                    }
                }
                if (isCondition)
                {
                    string groupName = GetGroupName(gsplan.Norms.Select(x => x.Name).ToList());

                    DataGroupPart_OutputCondition condition = new DataGroupPart_OutputCondition(playType, groupName);
                    condition.ConditionTitle = plan.Name;
                    condition.Position = gsplan.Norms.Select(x => x.Name).ToSplitString(" ");
                    // The extend rule is switched on exactly when the plan does not allow the same
                    // number twice.
                    condition.HasExtendRule = !gsplan.AllowSameNumber;

                    List<int> nums = data.ActualValue as List<int>;
                    condition.Value = nums.ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, ",");
                    // Zero hits for non-DefinedMulti plans; otherwise all norms must hit. For
                    // example, 3 norms give "3".
                    if (plan.DSType != DMSMType.DefinedMulti)
                        condition.HitCount = "0";
                    else
                        condition.HitCount = gsplan.Norms.Count.ToString();
                    return condition;
                }
            }

            DWDSPlan dwdsPlan = plan as DWDSPlan;

            // Only a DWDSPlan whose StandardCount equals its norm count becomes a norm group. Any
            // other DWDSPlan goes on to the expression branch.
            if (dwdsPlan != null && dwdsPlan.StandardCount == dwdsPlan.Norms.Count)
            {
                DWDSPlan dws = plan as DWDSPlan;

                //组复合杀号
                DataGroupPart_NormGroupCondition resultGroup = new DataGroupPart_NormGroupCondition(playType);
                resultGroup.ConditionTitle = plan.Name;
                resultGroup.GroupLuoJi = 1;

                int expType;
                // The integer value of the plan's DSType becomes each Norm_Condition's
                // ExpressionType attribute.
                expType = (int)plan.DSType;
                if (!isPro)
                    resultGroup.CanConditionEdit = false;

                XElement configNode = new XElement("NormGroupCondition");
                // ActualValue is a list of lists, one per norm in the same order as dws.Norms.
                // Entry i becomes the Value attribute of norm i.
                List<List<int>> nums = data.ActualValue as List<List<int>>;

                int index = 0;
                foreach (LotteryDataNorm norm in dws.Norms)
                {
                    configNode.Add(
                        new XElement("Norm_Condition", new XAttribute("Norm", norm.Name), new XAttribute("ExpressionType", expType.ToString()),
                            new XAttribute("Value", nums[index].ToSplitString(","))));
                    index++;
                }

                resultGroup.LoadXml(configNode);

                return resultGroup;
            }

            // The fallback branch covers every plan not returned above. Its raw expression is
            // checked, and the check's Data carries the names of the norms it depends on.
            string expression = plan.GetGroupExpression(data);
            string planName = plan.Name;
            ObjectResult result2 = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.CheckNormCode(expression);
            List<string> dependNormNames = null;
            if (result2.Result == 1)
            {
                dependNormNames = result2.Data as List<string>;
            }
            else
            {
                // An expression that fails the check shows an error box and yields null.
                RGBMessageBox.Show(result2.Data != null ? result2.Data.ToString() : result2.Remarks, result2.Remarks, null, RGBMesType.ERROR);
                return null;
            }
            //表达式条件
            DataGroupPart_ExtendCondition resultClient = new DataGroupPart_ExtendCondition(playType);
            resultClient.ConditionTitle = planName;
            resultClient.Value = expression;
            resultClient.DependencyNormNames = dependNormNames;
            if (!isPro)
                resultClient.CanConditionEdit = false;
            return resultClient;
        }

        /// <summary>
        /// Each distinct pair of IsYiLou flag and norm GroupName yields at most one condition, so
        /// an empty alarm list gives an empty list. The first alarm of a group supplies the norms,
        /// and all alarms in the group supply the numbers.
        /// </summary>
        public static List<IGroupCondition> GetGroupConditionFromAlarmInfo(List<AlarmInfo> alarmInfos, LotteryPlayType playType, bool isPro)
        {
            List<IGroupCondition> conditions = new List<IGroupCondition>();
            var yilouGroups = alarmInfos.GroupBy(x => x.IsYiLou);
            foreach (var yilouGroup in yilouGroups)
            {
                var normGroups = yilouGroup.GroupBy(x => x.NormInfo.GroupName);
                foreach (var normGroup in normGroups)
                {
                    List<AlarmInfo> infos = normGroup.ToList();
                    AlarmInfo info = infos[0];
                    bool isCondition = true;
                    // There is no break here, so every disallowed norm of the group gets its own
                    // message before the group is skipped.
                    foreach (var norm in info.NormInfo.Norms)
                    {
                        var result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.CheckNormForPlayType(norm, playType);
                        if (result.Result == 0)
                        {
                            isCondition = false;
                            ShowMesWindow("《" + normGroup.Key + "》数据包含了 “" + result.Remarks + "” 指标，但是 “" + playType.TypeName + "” 不允许 “" + result.Remarks + "” 指标。");
                        }
                    }
                    if (isCondition)
                    {
                        AlarmInfo searchInfo = info;

                        //单指标条件
                        if (searchInfo.NormInfo.Norms.Count == 1)
                        {
                            LotteryDataNorm normConditon = searchInfo.NormInfo.Norms[0];
                            DataGroupPart_NormCondition condition = new DataGroupPart_NormCondition(normConditon, ConditionPresentType.Auto);
                            condition.ExpressionType = searchInfo.IsYiLou ? ConditionType.遗漏 : ConditionType.杀号;
                            // The width passed is the digit count of the norm's MaxValue; for
                            // example, MaxValue 35 gives width 2.
                            condition.Value = infos.Select(x => x.Number).ToSplitNumberString(normConditon.MaxValue.ToString().Length, ",");
                            conditions.Add(condition);
                        }
                        else
                        {
                            // The group name is empty here, whereas the data-plan path looks it up
                            // with GetGroupName.
                            DataGroupPart_OutputCondition condition = new DataGroupPart_OutputCondition(playType, "" );
                            condition.ConditionTitle = searchInfo.NormInfo.GroupName + (searchInfo.IsYiLou ? "遗漏定码" : "连出杀码");
                            condition.Position = searchInfo.NormInfo.Norms.Select(x => x.Name).ToSplitString(" ");
                            List<int> nums = infos.Select(x => (int)x.Number).ToList();
                            condition.Value = nums.ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, ",");
                            if (searchInfo.IsYiLou)
                            {
                                StringBuilder commSb = new StringBuilder();
                                // Yi-lou groups accept any hit count from 1 to the norm count, for
                                // example "1,2,3" for three norms. Other groups require zero hits.
                                for (int i = 1; i <= searchInfo.NormInfo.Norms.Count; i++)
                                {
                                    commSb.Append(i).Append(",");
                                }
                                commSb.Remove(commSb.Length - 1, 1);
                                condition.HitCount = commSb.ToString();
                            }
                            else
                                condition.HitCount = "0";

                            conditions.Add(condition);
                        }
                    }
                }
            }
            return conditions;
        }
    }
}
