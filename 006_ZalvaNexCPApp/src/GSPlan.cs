/*
 * Generates and checks group-style codes, where position does not matter: every draw value is
 * tested against one shared pool of codes. Each norm's value comes from an expression compiled
 * once in Init and evaluated per draw in GetNormValue. GetDMSM feeds those values through the plan
 * parameter to pick distinct codes, CheckDMSMCorrection scores a draw against a code set, and
 * GetGroupExpression states the same rule as an expression string. The number range is the widest
 * MinValue..MaxValue over all norms, and DataDuring can narrow both the candidate numbers and the
 * code-count cap. LoadXml fills the name, grouping and defaults after construction.
 */
namespace ZalvaNex.CP.App {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using ZalvaNex;
    using ZalvaNex.CP;
    using ZalvaNex.DataEngine;
    /// <summary>
    /// 组选系列玩法
    /// 形式如：从 [开奖号码1，开奖号码2，开奖号码3，...] 中取 DMSMCount 个胆码进行相应的玩法
    /// </summary>
    public class GSPlan : NotifyPropertyChangedBase, IDataPlan {
        /// <summary>
        /// 默认玩法分组
        /// </summary>
        public const string DEFAULT_GROUPNAME = "组选系列";

        /// <summary>
        /// Running minimum and maximum over all norms, seeded with the opposite extremes so the
        /// first norm replaces them; together they bound every generated code.
        /// </summary>
        private double _minValue = Double.MaxValue;
        private double _maxValue = Double.MinValue;

        public GSPlan(IEnumerable<LotteryDataNorm> norms) {
            this.Norms = new List<LotteryDataNorm>(norms);
            foreach (var item in norms) {
                this._minValue = Math.Min(this._minValue, item.MinValue);
                this._maxValue = Math.Max(this._maxValue, item.MaxValue);
            }
            // One less than the number of values in the range: norms spanning 0..9 give a cap of
            // 9.
            this.MaxDMSMCount = (int)this._maxValue - (int)this._minValue;
            this.MinDMSMCount = 1;
        }

        /// <summary>
        /// 是否为自定义玩法
        /// </summary>
        public Boolean IsCustomPlan {
            get { return false; }
        }
        /// <summary>
        /// 当前玩法是否可以设置数据期数
        /// </summary>
        public bool CanScreenDataDuring{
            // True only when the range covers at least three values, e.g. 0..2 but not 0..1.
            get { return this._maxValue - this._minValue > 1; }
        }
        /// <summary>
        /// 期号列表
        /// </summary>
        List<Int32> _dataDuring;
        public List<Int32> DataDuring {
            get { return this._dataDuring; }
            // With a restricted list, the cap becomes its count minus one; setting null restores
            // the range-based cap. LoadXml's DefaultDSCount default reads this cap, so the result
            // depends on whether DataDuring was set before LoadXml ran.
            set {
                this._dataDuring = value;
                if (this._dataDuring == null) {
                    this.MaxDMSMCount = (int)_maxValue - (int)this._minValue;
                } else {
                    this.MaxDMSMCount = this._dataDuring.Count - 1;
                }
            }
        }
        /// <summary>
        /// 胆码/杀码数据来源信息
        /// </summary>
        Dictionary<Int32, String> _sourceDataDuring = null;
        public Dictionary<int, string> SourceDataDuring {
            get {
                // Built on first read and cached afterwards: every integer from min to max
                // inclusive, zero-padded to the digit count of the max, so in a 1..11 range the
                // value 1 maps to "01".
                if (_sourceDataDuring == null) {
                    _sourceDataDuring = new Dictionary<int, string>();
                    var format = "D" + ((int)this._maxValue).ToString().Length.ToString();
                    for (int i = (int)this._minValue; i <= _maxValue; i++) {
                        this._sourceDataDuring.Add(i, i.ToString(format));
                    }
                }
                return _sourceDataDuring;
            }
        }
        /// <summary>
        /// 玩法序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 玩法名称
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// 玩法分组名称
        /// </summary>
        public String Group { get; private set; }

        /// <summary>
        /// 玩法简介
        /// </summary>
        public String Description { get; set; }

        List<PlanParameter> _parameters = new List<PlanParameter>();
        public List<PlanParameter> Parameters { get { return this._parameters; } }

        private PlanParameter _curParameterCopy;
        public PlanParameter CurParameterCopy {
            get { return this._curParameterCopy; }
            set {
                // Reassigning the same instance raises no notification.
                if (this._curParameterCopy == value) { return; }
                this._curParameterCopy = value;
                // Listeners may watch either "CurParameterCopy" or "CurrentParameter".
                this.RaisePropertyChanged("CurParameterCopy");
                this.RaisePropertyChanged("CurrentParameter");
            }
        }

        /// <summary>
        /// 开奖号码规范
        /// </summary>
        public List<LotteryDataNorm> Norms { get; private set; }

        /// <summary>
        /// 玩法类型
        /// </summary>
        public DMSMType DSType { get; private set; }

        /// <summary>
        /// 最大胆码/杀码个数
        /// </summary>
        public int MaxDMSMCount { get; private set; }

        /// <summary>
        /// 最小胆码/杀码个数
        /// </summary>
        public int MinDMSMCount { get; private set; }

        /// <summary>
        /// 默认胆码杀码个数
        /// </summary>
        public int DefaultDSCount { get; private set; }

        /// <summary>
        /// 默认执行周期
        /// </summary>
        public int DefaultCycle { get; private set; }

        /// <summary>
        /// 是否允许相同数字
        /// </summary>
        public Boolean AllowSameNumber { get; private set; }
        /// <summary>
        /// 从Xml配置节读取玩法
        /// </summary>
        /// <param name="config">配置节</param>
        public void LoadXml(XElement config) {
            if (config == null) { return; }
            XAttribute attribute = config.Attribute("DSType");
            if (attribute != null) {
                this.DSType = (DMSMType)Convert.ToInt32(attribute.Value);
            }
            attribute = config.Attribute("Name");
            if (attribute != null) {
                this.Name = attribute.Value;
            }
            attribute = config.Attribute("Group");
            this.Group = attribute != null ? attribute.Value : DEFAULT_GROUPNAME;

            attribute = config.Attribute("Description");
            if (attribute != null) {
                this.Description = attribute.Value;
            }
            attribute = config.Attribute("DefaultDSCount");
            // Defaults to three quarters of the current cap, rounded down: a cap of 9 gives 27 / 4
            // = 6.
            this.DefaultDSCount = attribute != null ? Convert.ToInt32(attribute.Value) : this.MaxDMSMCount * 3 / 4;
            attribute = config.Attribute("DefaultCycle");
            this.DefaultCycle = attribute != null ? Convert.ToInt32(attribute.Value) : 3;

            attribute = config.Attribute("Index");
            // Plans without an Index get Int32.MaxValue, so PlanComparer places them after indexed
            // plans of the same group and DSType.
            this.Index = attribute != null ? Convert.ToInt32(attribute.Value) : Int32.MaxValue;

            attribute = config.Attribute("AllowSameNumber");
            this.AllowSameNumber = attribute != null ? Convert.ToBoolean(attribute.Value) : true;
            // When draw values must all differ and every one must appear among the codes, a set
            // with fewer codes than norms can never hit, so the minimum rises to the norm count.
            if (!this.AllowSameNumber) {
                this.MinDMSMCount = Norms.Count;
            }
        }

        public override string ToString() {
            return this.Name;
        }
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter) {
            // A null parameter falls back to CurParameterCopy, which must then be set.
            if (planParameter == null) {
                planParameter = this.CurParameterCopy;
            }
            int[] values = this.GetNormValue(data);
            int p = planParameter.Modulus.Length;
            List<int> result = new List<int>(planParameter.DMSMCount);
            int[] nums = null;
            int num = 0;
            // Each round picks one code, so DMSMCount rounds yield that many distinct codes.
            for (int n = 0; n < planParameter.DMSMCount; n++) {
                nums = new int[this.Norms.Count];
                for (int i = 0; i < this.Norms.Count; i++) {
                    values[i] = Math.Abs(values[i]);
                    // Every norm's absolute value is mapped through the parameter for round n,
                    // using the shared min and max.
                    nums[i] = planParameter.GetNextValue(n, values[i], data.Term, (Int32)_minValue, (Int32)_maxValue);
                }
                // The per-norm results are summed and folded into the range: for 0..9 a sum of 23
                // gives 23 % 10 + 0 = 3.
                num = (int)(nums.Sum() % (_maxValue - _minValue + 1) + _minValue);
                int up = num;
                int down = num - 1;
                bool found = false;
                // If the folded number is already taken, or lies outside DataDuring in the second
                // branch, the search alternates outward, trying up and then down one step wider
                // each pass: with 3 and 4 taken and num 3, it checks 3, then 2, and picks 2. The
                // loop ends once both directions have left the range.
                if (this.DataDuring == null) {
                    do {
                        if (up <= _maxValue && !result.Contains(up)) {
                            num = up;
                            found = true;
                            break;
                        } up++;
                        if (down >= _minValue && !result.Contains(down)) {
                            num = down;
                            found = true;
                            break;
                        } down--;
                    } while (down >= _minValue || up <= _maxValue);
                } else {
                    do {
                        if (this.DataDuring.Contains(up) && !result.Contains(up)) {
                            num = up;
                            found = true;
                            break;
                        } up++;
                        if (this.DataDuring.Contains(down) && !result.Contains(down)) {
                            num = down;
                            found = true;
                            break;
                        } down--;
                    } while (down >= _minValue || up <= _maxValue);
                }
                // Reached when no unused candidate remains, e.g. when DMSMCount exceeds the number
                // of available values.
                if (!found) {
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
                result.Add(num);
            }
            DMSMObject info = new DMSMObject();
            // Codes are sorted ascending, since their order carries no meaning for this plan.
            result = result.OrderBy(x => x).ToList();
            info.ActualValue = result;
            // Width is the digit count of the largest norm MaxValue. QunFaString joins
            // single-digit codes with no separator, and ValueList pads 5 to "05" when the width is
            // 2.
            var u_numLen = this.Norms.Max(x => x.MaxValue).ToString().Length;
            info.PresentString = result.ToSplitNumberString(u_numLen, " ");
            info.QunFaString = result.ToSplitNumberString(u_numLen, u_numLen > 1 ? " " : "");
            info.ValueList = result.Select(x => { return x.ToString().PadLeft(u_numLen, '0'); }).ToList();
            return info;
        }
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm) {
            var normValue = this.GetNormValue(data);
            ObjectResult result = new ObjectResult(0, null, null);

            // When repeated draw values are not allowed, a draw containing any duplicate scores 0
            // whatever the codes are.
            if (!this.AllowSameNumber && normValue.GroupBy(x => x).Count(x => x.Count() > 1) > 0) {
                result.Result = 0;
            } else {
                List<int> values = dmsm.ActualValue as List<int>;
                int fushi = 1;
                // fushi stays 1 only if every draw value is among the codes: draw [3,5,3] against
                // codes [3,5,7] qualifies.
                foreach (var item in normValue) {
                    if (!values.Contains(item)) { fushi = 0; break; }
                }
                // For DSType DM, full containment scores Int32.MaxValue; otherwise scoring is
                // inverted, and containment scores 0.
                if (this.DSType == DMSMType.DM) {
                    result.Result = fushi == 1 ? Int32.MaxValue : 0;
                } else {
                    result.Result = fushi == 1 ? 0 : Int32.MaxValue;
                }
            }
            // The draw text is zero-padded and space-separated when the lottery's number strings
            // are longer than one digit; otherwise the raw values are joined.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen>1) {
                result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            } else {
                result.Data = data.Data.ToSplitString();
            }
            return result;
        }
        public String GetGroupExpression(DMSMObject dmsm) {
            var values = dmsm.ActualValue as List<int>;
            StringBuilder builder = new StringBuilder();
            builder.Append("并(");
            // This clause compares the 不同数 count over all norms with the norm count, mirroring the
            // duplicate check in CheckDMSMCorrection.
            if (!AllowSameNumber) {
                builder.Append("等于(");
                builder.Append("不同数(");
                builder.Append(this.Norms.ToSplitString(","));
                builder.Append(")");
                builder.Append(",");
                builder.Append(Norms.Count);
                builder.Append(")");
                builder.Append(",");
            }
            // One 在 term per norm, each listing the whole code set: norms A and B with codes 1 and
            // 2 give 在(A,1,2),在(B,1,2).
            for (int i = 0; i < this.Norms.Count; i++) {
                builder.Append("在(");
                builder.Append(this.Norms[i].Name);
                builder.Append(",");
                builder.Append(values.ToSplitString(","));
                builder.Append(")");
                builder.Append(",");
            }
            // Drops the trailing comma left by the last term before closing 并(.
            builder.Remove(builder.Length - 1, 1);
            builder.Append(")");

            // For DSType SM the whole expression is wrapped in 不(...).
            if (this.DSType == DMSMType.SM) {
                builder.Insert(0, "不(");
                builder.Append(")");
            }
            return builder.ToString();
        }
        private DataVariable[] _dataVaribles = null;
        private NumberFunction[] _functions = null;

        /// <summary>
        /// Creates fresh basic variables for this plan and compiles every norm's expression against
        /// them; one variable dictionary is shared by all the functions.
        /// </summary>
        private void Init() {
            this._dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables(); //新建数据基本单元变量
            var variableDictionary = new Dictionary<String, NumberFunction>();
            this._functions = new NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++) {
                _functions[i] = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(Norms[i]), this._dataVaribles, null, variableDictionary);
            }
        }
        private int[] GetNormValue(LotteryData data) {
            // The norm functions are compiled lazily, on the first evaluation.
            if (this._functions == null) {
                this.Init();
            }
            // Binds the draw's i-th value to the i-th basic variable, so data.Data needs at least
            // as many entries as there are variables.
            for (int i = 0; i < this._dataVaribles.Length; i++) {
                this._dataVaribles[i].Data = data.Data[i];
            }
            var result = new int[this.Norms.Count];
            for (int i = 0; i < this._functions.Length; i++) {
                var value = this._functions[i].GetData();
                // A NaN result is replaced by the norm's MinValue, and the value is then truncated
                // to int.
                if (float.IsNaN(value)) {
                    value = Norms[i].MinValue;
                }
                result[i] = (int)value;
            }
            // Resets the functions and unbinds the variables, so the next call starts from the
            // same state and no reference to this draw is kept.
            foreach (var item in this._functions) {
                item.ResetData();
            }
            foreach (var item in this._dataVaribles) {
                item.Data = null;
            }
            return result;
        }
    }
}
