/*
 * Base for plans driven by a single norm. It turns the norm's value range into selectable labels,
 * evaluates the norm for a draw, scores a selection against that value, and renders the selection
 * as a group expression. Subclasses supply the default group and the way a selection is built for
 * a draw, and settings are read by LoadXml. The norm's expanded expression is compiled on first
 * use and then reused. The basic variables are filled from each draw's numbers and cleared after
 * evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 单指标扩展方案的基类：按一个指标的取值出定码/杀码
    /// </summary>
    public abstract class Extend_BasicPlan : NotifyPropertyChangedBase, IDataPlan {
        /// <summary>
        /// Parameters returns this same list, so callers add to it directly.
        /// </summary>
        private List<PlanParameter> _parameters = new List<PlanParameter>();
        private PlanParameter _curParameterCopy;
        private List<int> _dataDuring;
        private Dictionary<int, string> _sourceDataDuring;
        private DataVariable[] _dataVaribles;
        private NumberFunction _function;

        public Extend_BasicPlan(LotteryDataNorm norm) {
            this.Norm = norm;
            // For a norm ranging over 0..9, at most 9 of the 10 possible values can be selected.
            this.MaxDMSMCount = (int)this.Norm.MaxValue - (int)this.Norm.MinValue;
            this.MinDMSMCount = 1;
        }

        /// <summary>
        /// 未配置Group时使用的分组
        /// </summary>
        public abstract string DefaultGroup { get; }

        public abstract DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter);

        public LotteryDataNorm Norm { get; private set; }
        public int Index { get; set; }
        public string Name { get; private set; }
        public string Group { get; private set; }
        public string Description { get; private set; }
        public bool IsCustomPlan { get { return true; } }
        /// <summary>
        /// Screening needs at least three possible values; a 0..1 norm cannot be screened.
        /// </summary>
        public bool CanScreenDataDuring { get { return this.Norm.MaxValue - this.Norm.MinValue > 1; } }
        public DMSMType DSType { get; private set; }
        public int MaxDMSMCount { get; private set; }
        public int MinDMSMCount { get; private set; }
        public int DefaultDSCount { get; private set; }
        public int DefaultCycle { get; private set; }
        public List<PlanParameter> Parameters { get { return this._parameters; } }

        public List<int> DataDuring {
            get { return this._dataDuring; }
            set {
                this._dataDuring = value;
                // With a screened list, the maximum is one less than its length, so 5 kept values
                // allow 4. Null restores the full-range limit.
                this.MaxDMSMCount = value == null ? (int)this.Norm.MaxValue - (int)this.Norm.MinValue : value.Count - 1;
            }
        }

        public Dictionary<int, string> SourceDataDuring {
            get {
                if (this._sourceDataDuring == null) {
                    this._sourceDataDuring = new Dictionary<int, string>();
                    // Labels are zero-padded to the length of MaxValue's text, so with 0..12 the
                    // value 3 shows as "03". A map entry replaces the padded label. The table is
                    // built once and cached.
                    string format = "D" + this.Norm.MaxValue.ToString().Length;
                    for (int i = (int)this.Norm.MinValue; i <= this.Norm.MaxValue; i++) {
                        string str;
                        this._sourceDataDuring.Add(i, this.Norm.Map != null && this.Norm.Map.TryGetValue(i, out str) ? str : i.ToString(format));
                    }
                }
                return this._sourceDataDuring;
            }
        }

        public PlanParameter CurParameterCopy {
            get { return this._curParameterCopy; }
            set {
                // Assigning the same instance raises nothing. A new value raises change notices
                // for both CurParameterCopy and CurrentParameter.
                if (ReferenceEquals(this._curParameterCopy, value)) {
                    return;
                }
                this._curParameterCopy = value;
                this.RaisePropertyChanged("CurParameterCopy");
                this.RaisePropertyChanged("CurrentParameter");
            }
        }

        public virtual void LoadXml(XElement config) {
            if (config == null) {
                return;
            }
            XAttribute xa = config.Attribute("DSType");
            if (xa != null) {
                this.DSType = (DMSMType)Convert.ToInt32(xa.Value);
            }
            xa = config.Attribute("Name");
            // A missing Name falls back to the norm name and a missing Group to DefaultGroup.
            // DSType and Description keep their current values when absent.
            this.Name = xa != null ? xa.Value : this.Norm.Name;
            xa = config.Attribute("Group");
            this.Group = xa != null ? xa.Value : this.DefaultGroup;
            xa = config.Attribute("Description");
            if (xa != null) {
                this.Description = xa.Value;
            }
            xa = config.Attribute("DefaultDSCount");
            // The default is half of MaxDMSMCount, but at least 1, so a 0..9 norm gives 9/2 = 4.
            // MaxDMSMCount is the constructor's value unless DataDuring was set first.
            // DefaultCycle defaults to 3.
            this.DefaultDSCount = xa != null ? Convert.ToInt32(xa.Value) : Math.Max(1, this.MaxDMSMCount / 2);
            xa = config.Attribute("DefaultCycle");
            this.DefaultCycle = xa != null ? Convert.ToInt32(xa.Value) : 3;
            xa = config.Attribute("Index");
            this.Index = xa != null ? Convert.ToInt32(xa.Value) : int.MaxValue;
        }

        /// <summary>
        /// 定码：指标值在所选号码中为中；杀码：不在其中为中。中为int.MaxValue，错为0
        /// </summary>
        public virtual ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm) {
            // ActualValue must be a List<int>. For example, with [2,5] and a norm value of 5,
            // DSType DM scores int.MaxValue and any other DSType scores 0.
            bool contains = (dmsm.ActualValue as List<int>).Contains(this.GetNormValue(data));
            ObjectResult result = new ObjectResult(((this.DSType == DMSMType.DM) == contains) ? int.MaxValue : 0);
            // Data holds the draw as text: fixed-width values joined by spaces when numbers take
            // more than one character, otherwise the values run together.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1) {
                result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            } else {
                result.Data = data.Data.ToSplitString("");
            }
            return result;
        }

        public virtual string GetGroupExpression(DMSMObject dmsm) {
            // For example, DM with norm N and values [1,3] gives 在(N,1,3), and any other type
            // gives 不在(N,1,3).
            return (this.DSType == DMSMType.DM ? "在(" : "不在(") + this.Norm.Name + "," + (dmsm.ActualValue as List<int>).ToSplitString(",") + ")";
        }

        /// <summary>
        /// 计算一期数据的指标值，不能计算时取指标最小值
        /// </summary>
        protected int GetNormValue(LotteryData data) {
            if (this._function == null) {
                // The expression comes from the current client's norm manager. The variables are
                // kept so that later calls can fill them by position.
                this._dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
                this._function = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(this.Norm), this._dataVaribles, null, null);
            }
            for (int i = 0; i < this._dataVaribles.Length; i++) {
                // Draw numbers are assigned by index, so data.Data must list positions in the same
                // order as the variables.
                this._dataVaribles[i].Data = data.Data[i];
            }
            float value = this._function.GetData();
            // Resetting the function and clearing the variables prepare the compiled function for
            // the next draw.
            this._function.ResetData();
            foreach (var item in this._dataVaribles) {
                item.Data = null;
            }
            // NaN becomes MinValue; any other value is truncated by the cast, so 3.7 becomes 3.
            return (int)(float.IsNaN(value) ? this.Norm.MinValue : value);
        }

        public override string ToString() {
            return this.Name;
        }
    }
}
