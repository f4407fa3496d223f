/*
 * Picks a set of candidate numbers for one LotteryDataNorm from past draws and scores that set
 * against a draw. LoadXml supplies NumberIndexs, which GetDMSM needs. GetDMSM walks back through
 * the draw history collecting distinct values at those positions, optionally only those in
 * DataDuring, and packs the chosen numbers into a DMSMObject with display strings.
 * CheckDMSMCorrection evaluates the norm on a draw through GetNormValue and scores the set by
 * DSType; GetNormValue compiles the norm's expression once through the current client's
 * NormManager, so a client must be logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalvaNex.DataEngine;
using System.Xml.Linq;
using ZalvaNex;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 多数多错方案
    /// </summary>
    public class Extend_YLHZDSPlan : NotifyPropertyChangedBase, IDataPlan {
        private List<PlanParameter> _parameters = new List<PlanParameter>();
        private PlanParameter _curParameterCopy;
        private DataVariable[] _dataVaribles;
        /// <summary>
        /// _function and _dataVaribles are created together on the first GetNormValue call and
        /// reused for every later call.
        /// </summary>
        private NumberFunction _function;
        private List<int> _dataDuring;
        private Dictionary<int, string> _sourceDataDuring;

        /// <summary>
        /// MaxDMSMCount starts as the norm's span minus FN.Count: MinValue 0, MaxValue 9 and an
        /// empty FN give 9.
        /// </summary>
        public Extend_YLHZDSPlan(LotteryDataNorm norm) {
            this.Norm = norm;
            this.MaxDMSMCount = (int)this.Norm.MaxValue - (int)this.Norm.MinValue - this.Norm.FN.Count;
            this.MinDMSMCount = 1;
        }

        /// <summary>
        /// 固定返回为真
        /// </summary>
        public bool IsCustomPlan {
            get {
                return true;
            }
        }

        public virtual bool CanScreenDataDuring {
            get {
                // True only when the norm spans at least three values; a 0 to 1 range gives 1 > 1,
                // which is false.
                return this.Norm.MaxValue - this.Norm.MinValue > 1;
            }
        }

        /// <summary>
        /// 在copy时需对此属性赋值
        /// </summary>
        public List<int> DataDuring {
            get {
                return this._dataDuring;
            }
            // Assigning also resets MaxDMSMCount. Null restores the full-range figure, while a
            // list of five allowed values caps the set at four. DefaultDSCount, computed in
            // LoadXml, is not recalculated here.
            set {//方法集中于数据筛选的方案，只是copy时做了筛选，方案间相互独立，无须clone
                this._dataDuring = value;
                if (this._dataDuring == null) {
                    this.MaxDMSMCount = (int)this.Norm.MaxValue - (int)this.Norm.MinValue - this.Norm.FN.Count;
                } else {
                    this.MaxDMSMCount = this._dataDuring.Count - 1;
                }
            }
        }

        /// <summary>
        /// Built once and cached, with one entry per integer from MinValue to MaxValue. Each entry
        /// shows the Map text when the norm has one for that value. Otherwise it shows the number
        /// zero-padded to the digit count of MaxValue, so with MaxValue 27 the value 5 shows as 05.
        /// </summary>
        public Dictionary<int, string> SourceDataDuring {
            get {
                if (this._sourceDataDuring == null) {
                    this._sourceDataDuring = new Dictionary<int, string>();
                    string format = "D" + this.Norm.MaxValue.ToString().Length.ToString();
                    if (this.Norm.Map == null) {
                        for (int i = (int)this.Norm.MinValue; i <= this.Norm.MaxValue; i++) {
                            this._sourceDataDuring.Add(i, i.ToString(format));
                        }
                    } else {
                        for (int i = (int)this.Norm.MinValue; i <= this.Norm.MaxValue; i++) {
                            string str = null;
                            if (this.Norm.Map.TryGetValue(i, out str)) {
                                this._sourceDataDuring.Add(i, str);
                            } else {
                                this._sourceDataDuring.Add(i, i.ToString(format));
                            }
                        }
                    }
                }
                return this._sourceDataDuring;
            }
        }

        public int Index {
            get;
            set;
        }

        /// <summary>
        /// 对方案本身进行描述的属性，用于【通用专用】、【个人方案】等类型的方案
        /// </summary>
        public string Name {
            get;
            private set;
        }

        public string Group {
            get;
            private set;
        }

        public string Description {
            get;
            private set;
        }

        public List<PlanParameter> Parameters {
            get {
                return this._parameters;
            }
        }

        /// <summary>
        /// Raises change notifications under both CurParameterCopy and CurrentParameter; assigning
        /// the same instance raises nothing.
        /// </summary>
        public PlanParameter CurParameterCopy {
            get {
                return this._curParameterCopy;
            }
            set {
                if (ReferenceEquals(this._curParameterCopy, value)) {
                    return;
                }
                this._curParameterCopy = value;
                this.RaisePropertyChanged("CurParameterCopy");
                this.RaisePropertyChanged("CurrentParameter");
            }
        }

        /// <summary>
        /// 方案playtype的类型
        /// </summary>
        public LotteryDataNorm Norm {
            get;
            private set;
        }

        /// <summary>
        /// 方案playtype的类型
        /// </summary>
        public DMSMType DSType {
            get;
            private set;
        }

        public int MaxDMSMCount {
            get;
            private set;
        }

        public int MinDMSMCount {
            get;
            private set;
        }

        public int DefaultDSCount {
            get;
            private set;
        }

        public int DefaultCycle {
            get;
            private set;
        }

        public List<int> NumberIndexs {
            get;
            set;
        }

        /// <summary>
        /// A null config leaves everything unset, including NumberIndexs, which GetDMSM needs.
        /// Every attribute except NumberIndexs is optional.
        /// </summary>
        public virtual void LoadXml(XElement config) {
            if (config == null) {
                return;
            }

            XAttribute xa = config.Attribute("DSType");
            if (xa != null) {
                this.DSType = (DMSMType)Convert.ToInt32(xa.Value);
            }
            xa = config.Attribute("Name");
            if (xa != null) {
                this.Name = xa.Value;
            }
            xa = config.Attribute("Group");
            if (xa != null) {
                this.Group = xa.Value;
            }
            xa = config.Attribute("Description");
            if (xa != null) {
                this.Description = xa.Value;
            }
            xa = config.Attribute("DefaultDSCount");
            if (xa != null) {
                this.DefaultDSCount = Convert.ToInt32(xa.Value);
            } else {
                // The default size comes from MaxDMSMCount, which must already hold its final
                // value: 2 gives 1, 9 gives min(10, 5) + 1 = 6, and 30 gives min(10, 15) + 1 = 11.
                if (this.MaxDMSMCount < 3) {
                    this.DefaultDSCount = 1;
                } else {
                    this.DefaultDSCount = Math.Min(10, (this.MaxDMSMCount + 1) / 2) + 1;
                }
            }
            xa = config.Attribute("DefaultCycle");
            if (xa != null) {
                this.DefaultCycle = Convert.ToInt32(xa.Value);
            } else {
                this.DefaultCycle = 3;
            }
            xa = config.Attribute("Index");
            // A missing Index becomes int.MaxValue.
            this.Index = xa != null ? Convert.ToInt32(xa.Value) : int.MaxValue;
            xa = config.Attribute("NumberIndexs");
            if (xa != null) {
                // Comma-separated positions into each draw's Data. Empty entries are dropped, so
                // 0,,2 gives [0, 2], while non-numeric text throws FormatException.
                this.NumberIndexs = xa.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
            } else {
                throw new Exception("NumberIndexs不能为空！");
            }
        }
        public override string ToString() {
            return this.Name;
        }

        /// <summary>
        /// 获取含具体号码的胆码对象
        /// </summary>
        /// <param name="data"></param>
        /// <param name="planParameter">为空时使用当前参数</param>
        /// <returns></returns>
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter) {
            // Falls back to CurParameterCopy, which must then be set, because DMSMCount is read
            // from it.
            if (planParameter == null) {
                planParameter = this.CurParameterCopy;
            }

            LotteryData d = data;
            // One slot per value in the norm's range, so the walk stops as soon as every possible
            // value has been seen.
            int maxCnt = (int)(Norm.MaxValue - Norm.MinValue + 1);
            List<int> baseList = new List<int>(maxCnt);
            List<int> numberList = new List<int>(planParameter.DMSMCount);
            int i;
            if (this.DataDuring == null) {
                // Walks from the given draw to older ones through PrevData, appending each value
                // at the NumberIndexs positions the first time it appears. After the reversal, the
                // list runs from the value whose latest appearance is oldest to the most recent
                // one. With one index and draws, newest first, of 3, 5, 3, 7, it collects [3, 5,
                // 7] and reverses to [7, 5, 3], so a count of 2 picks 7 and 5.
                while (d != null && baseList.Count < maxCnt) {
                    foreach (int index in this.NumberIndexs) {
                        int v = (int)d.Data[index].Value;
                        if (!baseList.Contains(v)) {
                            baseList.Add(v);
                        }
                    }
                    d = d.PrevData;
                }
                baseList.Reverse();

                if (baseList.Count >= planParameter.DMSMCount) {
                    numberList.AddRange(baseList.Take(planParameter.DMSMCount));
                } else {
                    numberList.AddRange(baseList);
                }
                if (numberList.Count < planParameter.DMSMCount) {
                    // Runs only when history yields fewer distinct values than DMSMCount. It fills
                    // from MinValue upward with values not chosen yet, stopping at DMSMCount or
                    // MaxValue.
                    for (i = (int)this.Norm.MinValue; i <= (int)this.Norm.MaxValue && numberList.Count < planParameter.DMSMCount; i++) {
                        if (!numberList.Contains(i)) {
                            numberList.Add(i);
                        }
                    }
                }
            } else {
                // The same walk, limited to values in DataDuring: the stop count is DataDuring's
                // size, and the fill-up also skips values outside it.
                maxCnt = this.DataDuring.Count;
                while (d != null && baseList.Count < maxCnt) {
                    foreach (int index in this.NumberIndexs) {
                        int v = (int)d.Data[index].Value;
                        if (!baseList.Contains(v) && this.DataDuring.Contains(v)) {
                            baseList.Add(v);
                        }
                    }
                    d = d.PrevData;
                }
                baseList.Reverse();

                if (baseList.Count >= planParameter.DMSMCount) {
                    numberList.AddRange(baseList.Take(planParameter.DMSMCount));
                } else {
                    numberList.AddRange(baseList);
                }
                if (numberList.Count < planParameter.DMSMCount) {
                    for (i = (int)this.Norm.MinValue; i <= (int)this.Norm.MaxValue && numberList.Count < planParameter.DMSMCount; i++) {
                        if (!numberList.Contains(i) && this.DataDuring.Contains(i)) {
                            numberList.Add(i);
                        }
                    }
                }
            }

            // Both branches build the same three forms. QunFaString uses a space only for
            // multi-digit ranges, so [1, 5, 7] in a 0 to 9 range gives 157, while a range up to 27
            // gives 01 05 27.
            DMSMObject result = new DMSMObject();
            // Digit count of MaxValue, such as 2 for 27, used as the padding width.
            int r_numLen = this.Norm.MaxValue.ToString().Length;
            if (this.Norm.Map != null) {
                Dictionary<float, string> map = this.Norm.Map;
                List<string> list = new List<string>(numberList.Count);
                foreach (int v in numberList) {
                    float v2 = v;
                    string item = v2.ToString();
                    // TryGetValue sets item to null on a miss, so the PadLeft fallback formats
                    // the number itself. Keys are floats because Map is keyed by float.
                    if (map.TryGetValue(v2, out item)) {
                        list.Add(item);
                    } else {
                        list.Add(v2.ToString().PadLeft(r_numLen, '0'));
                    }
                }
                result.PresentString = list.ToSplitString(" ");
                result.QunFaString = list.ToSplitString((r_numLen > 1) ? " " : "");
                result.ValueList = list;
            } else {
                result.PresentString = numberList.ToSplitNumberString(r_numLen, " ");
                result.QunFaString = numberList.ToSplitNumberString(r_numLen, (r_numLen > 1) ? " " : "");
                result.ValueList = numberList.Select(x => x.ToString().PadLeft(r_numLen, '0')).ToList();
            }
            // ActualValue keeps the chosen integers; CheckDMSMCorrection and GetGroupExpression
            // cast it back to List<int>.
            result.ActualValue = numberList;
            return result;
        }

        /// <summary>
        /// Scores 0x7fffffff when the draw's norm value is in the set for a DanMa plan, or outside
        /// the set for any other DSType, and 0 otherwise.
        /// </summary>
        public virtual ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm) {
            int v = this.GetNormValue(data);
            ObjectResult checkResult = new ObjectResult(0, null);
            List<int> numberList = dmsm.ActualValue as List<int>;
            if (this.DSType == DMSMType.DanMa) {
                checkResult.Result = (numberList.Contains(v) ? 0x7fffffff : 0);
            } else {
                checkResult.Result = (numberList.Contains(v) ? 0 : 0x7fffffff);
            }
            // Data is the draw's numbers as text. When NumberStringLen exceeds 1, it comes from
            // ToSplitNumberString with that length and a space; otherwise the numbers are joined
            // with no separator.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1) {
                checkResult.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            } else {
                checkResult.Data = data.Data.ToSplitString("");
            }
            return checkResult;
        }

        /// <summary>
        /// DanMa wraps the norm name and the comma-joined set in the 在( prefix, and other types in
        /// 不在(. For example, a set [1, 5] on norm X gives 在(X,1,5).
        /// </summary>
        public virtual string GetGroupExpression(DMSMObject dmsm) {
            List<int> temp = dmsm.ActualValue as List<int>;
            if (this.DSType == DMSMType.DanMa) {
                return "在(" + this.Norm.Name + "," + temp.ToSplitString(",") + ")";
            }
            return "不在(" + this.Norm.Name + "," + temp.ToSplitString(",") + ")";
        }

        /// <summary>
        /// On first use, creates the basic variables from the current client's NormManager and
        /// compiles the norm's actual expression over them. That pair is cached, so later calls
        /// reuse it even if the current client changes.
        /// </summary>
        protected int GetNormValue(LotteryData data) {
            if (this._function == null) {
                this._dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
                this._function = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(this.Norm), this._dataVaribles, null, null);
            }
            for (int i = 0; i < this._dataVaribles.Length; i++) {
                // Variable i takes the draw's i-th data entry, so Data must have at least as many
                // entries as there are variables.
                this._dataVaribles[i].Data = data.Data[i];
            }

            float value = this._function.GetData();
            this._function.ResetData();
            // A NaN result counts as MinValue; the float is then truncated to int.
            if (float.IsNaN(value)) {
                value = this.Norm.MinValue;
            }
            // Clearing each variable leaves the cached variables holding no reference to this draw
            // between calls.
            foreach (var item in this._dataVaribles) {
                item.Data = null;
            }
            return (int)value;
        }
    }
}
