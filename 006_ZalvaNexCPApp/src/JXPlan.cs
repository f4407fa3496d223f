/*
 * Generates and checks position-by-position codes: each norm yields exactly one code from its own
 * MinValue..MaxValue range, and each draw value is compared with the code at the same position.
 * Norm values come from expressions compiled once in Init and evaluated per draw in GetNormValue.
 * GetDMSM turns them into codes through the plan parameter, CheckDMSMCorrection scores a draw
 * either on all positions or on at least StandardCount of them, and GetGroupExpression states the
 * same rule as an expression string. LoadXml supplies name, grouping and defaults after
 * construction, and this code never reads DataDuring.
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
    /// 精选玩法系列
    /// 形式如：[开奖号码1,开奖号码2,开奖号码3,...] 对应 [胆码/杀码1,胆码/杀码2,胆码/杀码3,...]
    /// 例：定胆-后3码定胆 将开奖号码后三位与3个胆码一一对比，若对应相同则中奖
    /// </summary>
    public class JXPlan : NotifyPropertyChangedBase, IDataPlan {
        /// <summary>
        /// 默认玩法分组
        /// </summary>
        public const string DEFAULT_GROUPNAME = "精选系列";

        public JXPlan(IEnumerable<LotteryDataNorm> norms) {
            this.Norms = new List<LotteryDataNorm>(norms);
            // The count is fixed at one code per position, so both bounds are 1.
            this.MaxDMSMCount = 1;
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
        public bool CanScreenDataDuring {
            get { return false; }
        }
        /// <summary>
        /// 期号列表
        /// </summary>
        public List<Int32> DataDuring {
            get;
            set;
        }
        /// <summary>
        /// 胆码/杀码数据来源信息
        /// </summary>
        public Dictionary<int, string> SourceDataDuring {
            // Never assigned in this class, so it stays null.
            get;
            private set;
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
                // Reassigning the same instance raises nothing. Both names are raised because
                // listeners may watch either one.
                if (this._curParameterCopy == value) { return; }
                this._curParameterCopy = value;
                this.RaisePropertyChanged("CurParameterCopy");
                this.RaisePropertyChanged("CurrentParameter");
            }
        }

        public List<LotteryDataNorm> Norms {
            get;
            private set;
        }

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
        /// 标准中奖个数
        /// </summary>
        public int StandardCount { get; private set; }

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
            // With MaxDMSMCount fixed at 1, the default works out to Math.Min(10, 2 / 3 + 1) = 1.
            this.DefaultDSCount = attribute != null ? Convert.ToInt32(attribute.Value) : Math.Min(10, (this.MaxDMSMCount + 1)/3 + 1);
            attribute = config.Attribute("DefaultCycle");
            this.DefaultCycle = attribute != null ? Convert.ToInt32(attribute.Value) : 3;
            attribute = config.Attribute("StandardCount");
            // Defaults to the norm count, which selects all-positions scoring in
            // CheckDMSMCorrection and GetGroupExpression; a smaller value switches both methods to
            // counting positions.
            this.StandardCount = attribute != null ? Convert.ToInt32(attribute.Value) : this.Norms.Count;
            attribute = config.Attribute("Index");
            // A missing Index becomes Int32.MaxValue, so the plan sorts last within its group and
            // DSType.
            this.Index = attribute != null ? Convert.ToInt32(attribute.Value) : Int32.MaxValue;
        }

        public override string ToString() {
            return this.Name;
        }
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter) {
            if (planParameter == null) {
                // A null parameter falls back to CurParameterCopy, which must then be set.
                planParameter = this.CurParameterCopy;
            }
            int[] values = this.GetNormValue(data);
            int p = planParameter.Modulus.Length;
            List<int> result = new List<int>(this.Norms.Count);
            // Position n uses norm n's absolute value and that norm's own range.
            for (int n = 0; n < this.Norms.Count; n++) {
                values[n] = Math.Abs(values[n]);
                int num = planParameter.GetNextValue(n, values[n], data.Term, (Int32)this.Norms[n].MinValue, (Int32)this.Norms[n].MaxValue);
                // If num already appears at an earlier position, the search widens alternately up
                // then down: in range 0..9 with earlier codes [4] and num 4, it checks 4, then 3,
                // and picks 3. Codes therefore stay distinct across positions.
                int up = num;
                int down = up-1;
                bool found = false;
                do {
                    if (up <= Norms[n].MaxValue && !result.Contains(up)) {
                        num = up;
                        found = true;
                        break;
                    }
                    up++;
                    if (down >= Norms[n].MinValue && !result.Contains(down)) {
                        num = down;
                        found = true;
                        break;
                    }
                    down--;
                } while (down >= Norms[n].MinValue || up <= Norms[n].MaxValue);
                // Reached when every value in the norm's range is already used by earlier
                // positions.
                if (!found) {
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
                result.Add(num);
            }
            // Codes stay in position order and are not sorted. Width is the digit count of the
            // largest MaxValue, and QunFaString uses the client's ZhiXuanSplit with whitespace
            // trimmed.
            var u_numLen = this.Norms.Max(x => x.MaxValue).ToString().Length;
            return new DMSMObject() {
                ActualValue = result,
                PresentString = result.ToSplitNumberString(u_numLen, CoreApp.Current.CurrentClient.ZhiXuanSplit),
                QunFaString = result.ToSplitNumberString(u_numLen, CoreApp.Current.CurrentClient.ZhiXuanSplit.Trim()),
                ValueList = result.Select(x => { return x.ToString().PadLeft(u_numLen, '0'); }).ToList()
            };
        }
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm) {
            var result = new ObjectResult(0, null, null);
            var values = this.GetNormValue(data);
            // valList must hold at least as many codes as there are norms, because it is indexed
            // by position.
            var valList = dmsm.ActualValue as List<int>;
            // When StandardCount equals the norm count, every position decides. DM needs all
            // positions equal, while the other type needs all positions to differ; success scores
            // Int32.MaxValue.
            if (this.StandardCount == this.Norms.Count) {
                if (this.DSType == DMSMType.DM) {
                    int rfr = 1;
                    for (int n = 0; n < values.Length; n++) {
                        if (valList[n] != values[n]) {
                            rfr = 0;
                            break;
                        }
                    }
                    result.Result = rfr == 1 ? Int32.MaxValue : 0;
                } else {
                    int rfr = 1;
                    for (int n = 0; n < values.Length; n++) {
                        if (valList[n] == values[n]) {
                            rfr = 0;
                            break;
                        }
                    }
                    result.Result = rfr == 1 ? Int32.MaxValue : 0;
                }
            } else {
                // Otherwise the matching positions (DM) or differing positions are counted, and
                // the count is the result only if it reaches StandardCount. With StandardCount 2,
                // draw [1,2,3] and codes [1,2,9], DM gives 2 and the other type gives 0, since
                // only one position differs.
                if (this.DSType == DMSMType.DM) {
                    int rfr = 0;
                    for (int n = 0; n < values.Length; n++) {
                        if (valList[n] == values[n]) {
                            rfr++;
                        }
                    }
                    result.Result = rfr >= this.StandardCount ? rfr : 0;
                } else {
                    int rfr = 0;
                    for (int n = 0; n < values.Length; n++) {
                        if (valList[n] != values[n]) {
                            rfr++;
                        }
                    }
                    result.Result = rfr >= this.StandardCount ? rfr : 0;
                }
            }
            // The draw text is zero-padded and space-separated for multi-digit number strings;
            // otherwise the raw values are joined.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen>1) {
                result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            } else {
                result.Data = data.Data.ToSplitString();
            }
            return result;
        }
        public string GetGroupExpression(DMSMObject dmsm) {
            var values = dmsm.ActualValue as List<int>;
            StringBuilder builder = new StringBuilder();
            // Full scoring emits one 等于 term per position, wrapped in 并(...) only when there are
            // several norms, and DSType SM turns each term into 不等于. For norms A and B with codes
            // 1 and 2 this gives 并(等于(A,1),等于(B,2)).
            if (this.StandardCount == this.Norms.Count) {
                if (this.Norms.Count > 1) {
                    builder.Append("并(");
                }
                for (int i = 0; i < values.Count; i++) {
                    if (this.DSType == DMSMType.SM) {
                        builder.Append("不");
                    }
                    builder.Append("等于(");
                    builder.Append(this.Norms[i].Name);
                    builder.Append(",");
                    builder.Append(values[i]);
                    builder.Append(")");
                    builder.Append(",");
                }
                // Removes the trailing comma after the last term.
                builder.Remove(builder.Length - 1, 1);
                if (this.Norms.Count > 1) {
                    builder.Append(")");
                }
            } else {
                // Partial scoring places the same per-position terms inside 相加 and compares the
                // sum with StandardCount through 大等于, e.g. 大等于(相加(等于(A,1),等于(B,2)),1).
                builder.Append("大等于(相加(");
                for (int i = 0; i < values.Count; i++) {
                    if (this.DSType == DMSMType.SM) {
                        builder.Append("不");
                    }
                    builder.Append("等于(");
                    builder.Append(this.Norms[i].Name);
                    builder.Append(",");
                    builder.Append(values[i]);
                    builder.Append(")");
                    builder.Append(",");
                }
                builder.Remove(builder.Length - 1, 1);
                builder.Append("),");
                builder.Append(this.StandardCount);
                builder.Append(")");
            }
            return builder.ToString();
        }
        private DataVariable[] _dataVaribles = null;
        private NumberFunction[] _functions = null;
        /// <summary>
        /// Creates fresh basic variables and compiles each norm's expression against them, sharing
        /// one variable dictionary among the functions.
        /// </summary>
        private void Init() {
            this._dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables(); //新建数据基本单元变量
            var variableDictionary = new Dictionary<String, NumberFunction>();
            this._functions = new NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++) {
                _functions[i] = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(Norms[i]), this._dataVaribles, null, variableDictionary);
            }
        }
        /// <summary>
        /// Compiles lazily, binds data.Data by index to the variables, maps NaN to the norm's
        /// MinValue, truncates to int, then resets the functions and unbinds the variables for the
        /// next call.
        /// </summary>
        private int[] GetNormValue(LotteryData data) {
            if (this._functions == null) {
                this.Init();
            }
            for (int i = 0; i < this._dataVaribles.Length; i++) {
                this._dataVaribles[i].Data = data.Data[i];
            }
            var result = new int[this.Norms.Count];
            for (int i = 0; i < this._functions.Length; i++) {
                var value = this._functions[i].GetData(); 
                if(float.IsNaN(value)){
                    value = Norms[i].MinValue;
                }
                result[i] = (int)value;
            }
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
