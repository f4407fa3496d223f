/*
 * Turns one prediction plan's outcome into the text shown in plan lists and QunFa output.
 * DMSMObject carries the predicted item as a display string, a QunFa string, an actual value and a
 * value list. DMSMResult records the plan's start and end terms, where it actually ended, and a
 * Result code. In that code, -1 means not yet settled, 0 maps to ErrorNick, Int32.MaxValue maps to
 * RightNick, and any other value maps to RightNick with a count. The string methods read
 * formatting switches and loaded data from CoreApp.Current, and every term is padded or cut by
 * GetLastString to MinTermStringCount digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaNex.CP.App
{
    public class DMSMObject
    {
        public string PresentString { get; set; }
        public string QunFaString { get; set; }
        public object ActualValue { get; set; }
        public List<String> ValueList { get; set; }

        public override string ToString()
        {
            return this.PresentString;
        }
    }

    public class DMSMResult
    {
        public DMSMResult()
        {
            // Starts unsettled; the end-string and result-string methods treat -1 as the pending
            // case.
            this.Result = -1;
        }

        /// <summary>
        /// Read from the current lottery on every access, so it follows a change of lottery;
        /// Int32.MaxValue means terms are shown in full.
        /// </summary>
        public static Int32 TermLength { get { return CoreApp.Current.CurrentLotteryInfo.MinTermStringCount; } }

        public Int32 StartTerm { get; set; }
        public Int32 EndTerm { get; set; }

        public Int32? ActualEndTerm { get; set; }
        public Int32? ActualEndTermIndex { get; set; }
        public String ActualEndData { get; set; }

        public Int32 Result { get; set; }

        public DMSMObject Data { get; set; }

        /// <summary>
        /// 获取方案启始期
        /// </summary>
        /// <returns></returns>
        public String GetPlanRegionString()
        {
            // A one-term plan shows just its term; otherwise it shows a start-to-end range, each
            // side cut to TermLength digits.
            if (this.StartTerm != this.EndTerm)
                return this.GetLastString(this.StartTerm, TermLength) + " - " + this.GetLastString(this.EndTerm, TermLength) + "期";
            else
                return this.GetLastString(this.EndTerm, TermLength) + "期";
        }

        /// <summary>
        /// 获取方案结束期
        /// </summary>
        /// <returns></returns>
        public String GetPlanEndString()
        {
            // Pending with loaded data: the text runs from the start cycle index to the term after
            // the latest loaded one, found by GetNextDataTerm with a step of 1. Settled: both
            // ActualEndTermIndex and ActualEndTerm must have values, because .Value throws
            // otherwise. The stored index is shown plus one.
            if (this.Result == -1)
            {
                var list = CoreApp.Current.CurrentClient.DataManager.DataSource;
                if (list != null && list.Count > 0)
                {
                    Int32 StartClycleIndex = DataPlanSubPage.GetLastSubClycleIndex(this.StartTerm);
                    Int32 lastTerm = Convert.ToInt32(CoreApp.Current.CurrentLotteryInfo.GetNextDataTerm(list[list.Count - 1].Term.ToString(), 1));
                    return "第" + StartClycleIndex.ToString() + "期 - " +
                           this.GetLastString(lastTerm, TermLength) + "期进行中...";
                }
                else
                    return "进行中...";
            }
            else
                return "第" + (this.ActualEndTermIndex.Value + 1).ToString() + "期 - " +
                       this.GetLastString(this.ActualEndTerm.Value, TermLength) + "期 - " +
                       this.ActualEndData;
        }

        /// <summary>
        /// 获取方案结束期(群发)
        /// </summary>
        /// <returns></returns>
        public String GetPlanEndString_S()
        {
            if (this.Result == -1)
            {
                var list = CoreApp.Current.CurrentClient.DataManager.DataSource;
                if (list != null && list.Count > 0)
                {
                    // A pending one-term plan contributes no end text to the QunFa format.
                    if (this.StartTerm == this.EndTerm)
                        return "";

                    Int32 lastTerm = Convert.ToInt32(CoreApp.Current.CurrentLotteryInfo.GetNextDataTerm(list[list.Count - 1].Term.ToString(), 1));
                    // When ShowRightIndex is on, the start cycle index is added in full-width
                    // parentheses after the next term.
                    if (CoreApp.Current.CurrentClient.PlanQunFaFormatManager.ShowRightIndex)
                    {
                        Int32 StartClycleIndex = DataPlanSubPage.GetLastSubClycleIndex(this.StartTerm);
                        return this.GetLastString(lastTerm, TermLength) + "（" + StartClycleIndex.ToString() + "）期 ";
                    }
                    else
                        return this.GetLastString(lastTerm, TermLength) + "期 ";
                }
                else
                    return "";
            }
            else
            {
                // Defaults to a single space, so the term suffix stays separated when data display
                // is off.
                String dataStr = " ";
                if (CoreApp.Current.CurrentClient.PlanQunFaFormatManager.ShowClycleData)
                {
                    // Looks up the loaded row for ActualEndTerm, which must be present because
                    // DataString is read directly from the lookup result. Multi-digit numbers are
                    // trimmed and bracketed. Single-digit numbers lose their spaces, so "3 5 7"
                    // becomes " 357 ".
                    dataStr = CoreApp.Current.CurrentClient.DataManager.DataSource.FirstOrDefault(x => x.Term == this.ActualEndTerm).DataString;
                    if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
                        dataStr = "【" + dataStr.Trim() + "】";
                    else
                        dataStr = " " + dataStr.Replace(" ", "") + " ";
                }

                // For a one-term plan only the drawn data is shown, with a literal prefix when
                // data display is on.
                if (this.StartTerm == this.EndTerm)
                {
                    if (CoreApp.Current.CurrentClient.PlanQunFaFormatManager.ShowClycleData)
                        return "开" + dataStr;
                    else
                        return dataStr;
                }

                if (CoreApp.Current.CurrentClient.PlanQunFaFormatManager.ShowRightIndex)
                    return this.GetLastString(this.ActualEndTerm.Value, TermLength) + "（" +
                           (this.ActualEndTermIndex.Value + 1).ToString() + "）期" + dataStr;
                else
                    return this.GetLastString(this.ActualEndTerm.Value, TermLength) + "期" + dataStr;
            }
        }

        /// <summary>
        /// 获取方案结果
        /// </summary>
        /// <returns></returns>
        public String GetPlanResultString(Boolean isOrigin = false)
        {
            // isOrigin selects fixed literal texts instead of the nicknames configured in
            // PlanQunFaFormatManager; the Result codes map the same way in both branches. Example:
            // Result 3 gives RightNick followed by " 3 " and a counting word.
            if (!isOrigin)
            {
                if (this.Result == -1)
                    return CoreApp.Current.CurrentClient.PlanQunFaFormatManager.WaitNick;
                else if (this.Result == 0)
                    return CoreApp.Current.CurrentClient.PlanQunFaFormatManager.ErrorNick;
                else if (this.Result == Int32.MaxValue)
                    return CoreApp.Current.CurrentClient.PlanQunFaFormatManager.RightNick;
                else
                    return CoreApp.Current.CurrentClient.PlanQunFaFormatManager.RightNick + " " + this.Result.ToString() + " 个";
            }
            else
            {
                if (this.Result == -1)
                    return "等开";
                else if (this.Result == 0)
                    return "挂";
                else if (this.Result == Int32.MaxValue)
                    return "中";
                else
                    return "中 " + this.Result.ToString() + " 个";
            }
        }

        /// <summary>
        /// 获取DMSM预测结果
        /// </summary>
        /// <returns></returns>
        public String GetDMSMForecastString()
        {
            return this.Data.PresentString;
        }

        /// <summary>
        /// 获取群发预测结果
        /// </summary>
        /// <returns></returns>
        public String GetQunFaForecastString()
        {
            return this.Data.QunFaString;
        }

        public override String ToString()
        {
            // Joins the region, end, result and forecast texts with four spaces each. Data must be
            // set, because the forecast reads Data.PresentString.
            return this.GetPlanRegionString() + "    " +
                   this.GetPlanEndString() + "    " +
                   this.GetPlanResultString() + "    " +
                   this.GetDMSMForecastString();
        }

        /// <summary>
        /// Fits a term to Len digits: shorter values are zero-padded on the left and longer ones
        /// keep only their last Len digits. Example: 2023045 with Len 3 gives "045", and 7 with Len
        /// 3 gives "007".
        /// </summary>
        private String GetLastString(Int32 source, Int32 Len)
        {
            var ret = source.ToString();
            if (Len == Int32.MaxValue)
                return ret;
            else if (ret.Length < Len)
                return ret.PadLeft(Len, '0');
            else if (ret.Length == Len)
                return ret;
            else
                return ret.Substring(ret.Length - Len, Len);
        }
    }
}
