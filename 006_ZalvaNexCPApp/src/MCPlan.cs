/*
 * Turns an XML plan definition into a generator and judge for value sets tied to draw data.
 * LoadXml reads the key numbers and settings and fixes the value range to 0 through one less than
 * the current lottery's NumberInfos count, so it must run before GetDMSM, CheckDMSMCorrection or
 * GetGroupExpression, which all read KeyNumbers. GetDMSM finds where each key number sits in a
 * draw, feeds those positions and the term to PlanParameter.GetNextValue, and folds the results
 * into distinct values inside the range or inside DataDuring. CheckDMSMCorrection scores such a
 * set against another draw's key positions, and GetGroupExpression renders it as a nested
 * expression string.
 */
using ZalvaNex.CP.App;
using ZalvaNex.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 数据计划。
    /// </summary>
    public class MCPlan : NotifyPropertyChangedBase, IDataPlan
    {
        /// <summary>
        /// 默认计划系列名称。
        /// </summary>
        public const string DEFAULT_GROUPNAME = "名次系列";

        /// <summary>
        /// Sentinels until LoadXml: with min above max, CanScreenDataDuring stays false. LoadXml
        /// replaces them with 0 and NumberInfos.Count - 1; they are held as double, so the
        /// arithmetic in GetDMSM mixes double and int.
        /// </summary>
        private double _minValue = double.MaxValue, _maxValue = double.MinValue;
        private PlanParameter _curParameterCopy;
        private List<int> _dataDuring;
        /// <summary>
        /// Cache for SourceDataDuring, filled on first read and never cleared in this class, so it
        /// keeps the range in force at that moment.
        /// </summary>
        private Dictionary<int, string> _sourceDataDuring;
        /// <summary>
        /// Exposed through Parameters; this class itself never adds to it.
        /// </summary>
        private List<PlanParameter> _parameters = new List<PlanParameter>();

        public MCPlan() { }

        /// <summary>
        /// 获取一个值，确定当前胆杀计划是否属于用户自定义创建的计划。
        /// </summary>
        public bool IsCustomPlan => false;

        /// <summary>
        /// 获取一个值，确定是否可以将DataDuring属性的值应用于生成实际所选号码的数据集合。 
        /// 开启该属性为一个实际最小值与实际最大值之间的跨度大于1。
        /// </summary>
        public bool CanScreenDataDuring => (_maxValue - _minValue) > 1;

        /// <summary>
        /// 获取或设置实际所选号码组成的数据集合。
        /// </summary>
        public List<int> DataDuring
        {
            get => _dataDuring;

            set
            {
                _dataDuring = value;
                // Assigning the list also resets MaxDMSMCount: null falls back to the full range
                // (max - min, e.g. 9 for 0..9), otherwise one less than the list's count, e.g. 4
                // for five allowed values.
                if (_dataDuring == null)
                    MaxDMSMCount = (int)_maxValue - (int)_minValue;
                else
                    MaxDMSMCount = _dataDuring.Count - 1;
            }
        }

        /// <summary>
        /// 获取实际数据范围内，数据值和值所对应的字符串组成的字典（依赖于CoreApp类的CurrentLotteryInfo属性）。
        /// </summary>
        public Dictionary<int, string> SourceDataDuring
        {
            get
            {
                if (_sourceDataDuring == null)
                {
                    _sourceDataDuring = new Dictionary<int, string>();
                    // Keys run from min to max inclusive and each is used directly as an index
                    // into NumberInfos, so read this only after LoadXml has set the range.
                    for (int i = (int)_minValue; i <= _maxValue; i++)
                        _sourceDataDuring.Add(i, CoreApp.Current.CurrentLotteryInfo.NumberInfos[i].Name);
                }

                return _sourceDataDuring;
            }
        }

        /// <summary>
        /// 获取或设置计划的顺序。
        /// </summary>
        public int Index { get; set; } = 0;

        /// <summary>
        /// 获取或设置计划名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取或设置计划所属的系列。
        /// </summary>
        public string Group { get; private set; }

        /// <summary>
        /// 获取或设置计划的简单描述。
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 获取参数集合。
        /// </summary>
        public List<PlanParameter> Parameters => _parameters;

        /// <summary>
        /// 获取或设置当前计划参数副本。
        /// </summary>
        public PlanParameter CurParameterCopy
        {
            get => _curParameterCopy;

            set
            {
                if (_curParameterCopy == value)
                    return;
                _curParameterCopy = value;
                // Listeners may watch either "CurParameterCopy" or "CurrentParameter".
                RaisePropertyChanged("CurParameterCopy");
                RaisePropertyChanged("CurrentParameter");
            }
        }

        /// <summary>
        /// 参与计算胆/杀的号码，如给出的数据：1,2,3，计划将生成的胆/杀数据在该集合内。
        /// </summary>
        public List<int> KeyNumbers { get; private set; }

        /// <summary>
        /// 获取胆杀类型。
        /// </summary>
        public DMSMType DSType { get; private set; }

        /// <summary>
        /// Set by LoadXml to max - min and reset whenever DataDuring is assigned.
        /// </summary>
        public int MaxDMSMCount { get; private set; }

        /// <summary>
        /// For Dan plans LoadXml raises this to StandardCount; for other types it is 1.
        /// </summary>
        public int MinDMSMCount { get; private set; }

        public int DefaultDSCount { get; private set; }

        /// <summary>
        /// 获取默认计划周期。
        /// </summary>
        public int DefaultCycle { get; private set; }

        /// <summary>
        /// 判定标准个数，如判定胆中8个数命中了5个，则该胆判为4；如判定杀中8个数命中了1个，则该杀为7。
        /// </summary>
        public int StandardCount { get; private set; }

        /// <summary>
        /// 获取一个值，确定在判定胆杀时，是否将其它命中个数反应到判定结果中，如判定胆中8个数命中了5个，则该胆为5。
        /// </summary>
        public bool ShowRightCount { get; private set; }

        public void LoadXml(XElement config)
        {
            if (config == null)
                return;

            // KeyNumbers is required: without the attribute att is null and reading Value throws.
            // Entries are comma-separated decimal integers with empty pieces skipped, so "1,,2"
            // gives [1, 2].
            var att = config.Attribute("KeyNumbers");
            KeyNumbers = new List<int>(att.Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)));

            _minValue = 0;
            // The range is 0..Count-1 of the current lottery's NumberInfos, e.g. 10 entries give
            // 0..9 and MaxDMSMCount 9; DataDuring is not cleared here.
            _maxValue = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count - 1;
            MaxDMSMCount = (int)_maxValue - (int)_minValue;

            MinDMSMCount = 1;

            // A missing DSType leaves the property unchanged, and it decides the Dan and non-Dan
            // branches below.
            att = config.Attribute("DSType");
            if (att != null)
                DSType = (DMSMType)Convert.ToInt32(att.Value);

            att = config.Attribute("Name");
            if (att != null)
                Name = att.Value;

            att = config.Attribute("Group");
            Group = att == null ? DEFAULT_GROUPNAME : att.Value;

            att = config.Attribute("Description");
            if (att != null)
                Description = att.Value;

            att = config.Attribute("DefaultDSCount");
            // Default example with integer division: MaxDMSMCount 9 gives (9 + 1) / 3 + 1 = 4;
            // MaxDMSMCount 34 gives 12, capped to 10.
            DefaultDSCount = att == null ? Math.Min(10, (MaxDMSMCount + 1) / 3 + 1) : Convert.ToInt32(att.Value);

            att = config.Attribute("DefaultCycle");
            DefaultCycle = att == null ? 3 : Convert.ToInt32(att.Value);

            att = config.Attribute("StandardCount");
            // StandardCount must be read after DSType because its default and MinDMSMCount depend
            // on it: Dan plans default to 1 hit, others to KeyNumbers.Count misses.
            if (DSType == DMSMType.Dan)//如果为胆
            {
                StandardCount = att == null ? 1 : Convert.ToInt32(att.Value);
                MinDMSMCount = StandardCount;
            }
            else
            {
                StandardCount = att == null ? KeyNumbers.Count : Convert.ToInt32(att.Value);
                MinDMSMCount = 1;
            }

            att = config.Attribute("Index");
            // A missing Index becomes int.MaxValue, above any configured index.
            Index = att == null ? int.MaxValue : Convert.ToInt32(att.Value);

            att = config.Attribute("ShowRightCount");
            ShowRightCount = att == null ? false : Convert.ToBoolean(att.Value);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <param name="planParameter">自定义计划参数</param>
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            // A null parameter falls back to CurParameterCopy, which must then be set.
            if (planParameter == null)
                planParameter = this.CurParameterCopy;

            // Positions of each key number in this draw, -1 where absent.
            int[] curCycData = GetNormValue(data);

            List<int> ds = new List<int>(planParameter.DMSMCount);
            DMSMObject dmsm;

            // Each pass adds one value not already in ds, so the result holds exactly DMSMCount
            // distinct values or the method throws.
            for (int i = 0; i < planParameter.DMSMCount; i++)
            {
                int[] ks = new int[KeyNumbers.Count];
                int value = 0;
                for (int j = 0; j < KeyNumbers.Count; j++)
                {
                    // Absolute value turns an absent key's -1 into 1; the array is changed in
                    // place, so later passes see the same positive values.
                    curCycData[j] = Math.Abs(curCycData[j]);

                    ks[j] = planParameter.GetNextValue(i, curCycData[j], data.Term, (int)_minValue, (int)_maxValue);
                }
                // The per-key results are summed and folded into the range, e.g. range 0..9 with
                // ks summing to 23 gives 23 % 10 + 0 = 3.
                value = (int)(ks.Sum() % (_maxValue - _minValue + 1) + _minValue);

                // Searches outward from the folded value for one not yet taken, checking value,
                // value-1, value+1, value-2 and so on; e.g. with 3 and 4 taken and a start of 3,
                // the result is 2.
                int up = value, down = value - 1;
                // Without DataDuring a candidate must lie within [min, max]; with it, a candidate
                // must be a member of DataDuring, which may exclude values inside the range.
                if (DataDuring == null)
                {
                    while (true)
                    {
                        if (up <= _maxValue && !ds.Contains(up))
                        {
                            value = up;
                            break;
                        }
                        up++;
                        if (down >= _minValue && !ds.Contains(down))
                        {
                            value = down;
                            break;
                        }
                        down--;

                        // Both ends past the range means every candidate is taken or excluded, as
                        // when DMSMCount exceeds the number of allowed values.
                        if (down < _minValue && up > _maxValue)
                            throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                }
                else
                {
                    while (true)
                    {
                        if (DataDuring.Contains(up) && !ds.Contains(up))
                        {
                            value = up;
                            break;
                        }
                        up++;
                        if (DataDuring.Contains(down) && !ds.Contains(down))
                        {
                            value = down;
                            break;
                        }
                        down--;

                        if (down < _minValue && up > _maxValue)
                            throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                }
                ds.Add(value);
            }
            dmsm = new DMSMObject();
            // Sorted ascending before storing, so ActualValue, ValueList and PresentString share
            // one order; ValueList maps each value to its name through SourceDataDuring.
            ds = ds.OrderBy(x => x).ToList();
            dmsm.ActualValue = ds;
            dmsm.ValueList = ds.Select(x => SourceDataDuring[x]).ToList();
            dmsm.PresentString = dmsm.ValueList.ToSplitString(" ");
            dmsm.QunFaString = dmsm.PresentString;

            return dmsm;
        }

        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            // Key positions of this draw are compared with the set's values; -1 never falls in the
            // 0-based range, so an absent key counts as a miss for Dan and as a hit for other
            // types.
            int[] curCycData = GetNormValue(data);
            ObjectResult result = new ObjectResult(0);
            // Expects the List<int> stored by GetDMSM; any other ActualValue type makes values
            // null.
            List<int> values = dmsm.ActualValue as List<int>;
            int correctCount = 0;

            // Pass/fail mode: counting stops at StandardCount, a pass is reported as int.MaxValue
            // and a fail as 0. E.g. Dan with StandardCount 1 passes as soon as one key position is
            // in the set.
            if (!ShowRightCount)
            {
                if (DSType == DMSMType.Dan)
                {
                    foreach (int item in curCycData)
                    {
                        if (values.Contains(item))
                        {
                            correctCount++;
                            if (correctCount == StandardCount)
                                break;
                        }
                    }
                }
                else
                {
                    foreach (int item in curCycData)
                    {
                        if (!values.Contains(item))
                        {
                            correctCount++;
                            if (correctCount == StandardCount)
                                break;
                        }
                    }
                }
                result.Result = correctCount == StandardCount ? int.MaxValue : 0;
            }
            else
            {
                // Count mode: every hit is counted, and the count is reported once it reaches
                // StandardCount, e.g. StandardCount 2 with 3 hits gives 3, with 1 hit gives 0.
                if (DSType == DMSMType.Dan)
                {
                    foreach (int item in curCycData)
                    {
                        if (values.Contains(item))
                            correctCount++;
                    }
                }
                else
                {
                    foreach (int item in curCycData)
                    {
                        if (!values.Contains(item))
                            correctCount++;
                    }
                }
                result.Result = correctCount >= StandardCount ? correctCount : 0;
            }
            // Result.Data carries the draw as text: with NumberStringLen above 1 the values go
            // through ToSplitNumberString with that length and a space, otherwise the data is
            // joined with an empty separator.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
                result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            else
                result.Data = data.Data.ToSplitString("");
            return result;
        }

        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<string> values = dmsm.ValueList;
            StringBuilder sb = new StringBuilder();
            // Each key contributes one term, 在(key,values) for Dan or 不在(key,values) otherwise,
            // with ValueList joined by commas; the comma after the last term is removed before
            // closing.
            if (DSType == DMSMType.Dan)
            {
                // A single required hit joins the terms under 或(...), with the wrapper dropped for
                // a single key, e.g. keys 1 and 2 give 或(在(1,…),在(2,…)).
                if (StandardCount == 1)
                {
                    if (KeyNumbers.Count > 1)
                        sb.Append("或(");
                    for (int i = 0; i < KeyNumbers.Count; i++)
                    {
                        sb.Append("在(");
                        sb.Append(KeyNumbers[i]);
                        sb.Append(",");
                        sb.Append(values.ToSplitString(","));
                        sb.Append(")");
                        sb.Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    if (KeyNumbers.Count > 1)
                        sb.Append(")");
                }
                else
                {
                    // Higher thresholds wrap the terms as 大等于(相加(terms),StandardCount).
                    sb.Append("大等于(");
                    sb.Append("相加(");
                    for (int i = 0; i < KeyNumbers.Count; i++)
                    {
                        sb.Append("在(");
                        sb.Append(KeyNumbers[i]);
                        sb.Append(",");
                        sb.Append(values.ToSplitString(","));
                        sb.Append(")");
                        sb.Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(")");
                    sb.Append(",");
                    sb.Append(StandardCount);
                    sb.Append(")");
                }
            }
            else//如果为杀
            {
                // When every key must miss, the terms go inside 并(...); a lower StandardCount uses
                // the same 大等于(相加(...)) form as the Dan branch.
                if (StandardCount == KeyNumbers.Count)
                {
                    sb.Append("并(");
                    for (int i = 0; i < KeyNumbers.Count; i++)
                    {
                        sb.Append("不在(");
                        sb.Append(KeyNumbers[i]);
                        sb.Append(",");
                        sb.Append(values.ToSplitString(","));
                        sb.Append(")");
                        sb.Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(")");
                }
                else
                {
                    sb.Append("大等于(");
                    sb.Append("相加(");
                    for (int i = 0; i < KeyNumbers.Count; i++)
                    {
                        sb.Append("不在(");
                        sb.Append(KeyNumbers[i]);
                        sb.Append(",");
                        sb.Append(values.ToSplitString(","));
                        sb.Append(")");
                        sb.Append(",");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(")");
                    sb.Append(",");
                    sb.Append(StandardCount);
                    sb.Append(")");
                }
            }

            return sb.ToString();
        }

        //取奖号到KeyLine的归一化值
        private int[] GetNormValue(LotteryData data)
        {
            int[] ret = new int[KeyNumbers.Count];

            for (int i = 0; i < KeyNumbers.Count; i++)
            {
                // Only the first matching position is kept and -1 marks a key absent from the
                // draw, e.g. data values [5, 2, 9] and keys [9, 4] give [2, -1].
                ret[i] = -1;
                for (int j = 0; j < data.Data.Length; j++)
                {
                    if (data.Data[j].Value == KeyNumbers[i])
                    {
                        ret[i] = j;
                        break;
                    }

                }
            }

            return ret;
        }
    }
}
