using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace ZalvaNex.CP.App
{
#if false // DMSMResult、LotteryData、GSPlan 与 006 的同名类重复，编译 006 版本；此文件只编译 DWDSPlan
    /// <summary>
    /// 计划结果类，包含计划的完整信息：计划编号，胆码/杀码的区域，结束时间，预测对象，预测结果及得分
    /// </summary>
    public class DMSMResult
    {
        public static int TermLength { get { return GlobalManager.LotteryManager.CurrentLotteryInfo.MinTermStringCount; } }

        public int StartTerm { get; set; }

        public int EndTerm { get; set; }

        public int? ActualEndTerm { get; set; }
        public int? ActualEndTermIndex { get; set; }
        public string ActualEndData { get; set; }

        //计划结果,-1表示未开奖;0表示挂;其它正整数表示 中n
        public int Result { get; set; }

        //计划的预测对象,胆码/杀码（Deserialize）
        public DMSMObject Data { get; set; }

        public DMSMResult()
        {
            // New results start as -1, meaning not yet drawn.
            this.Result = -1;
        }

        public string GetPlanRegionString()
        {
            if (this.StartTerm != this.EndTerm)
            {
                return GetLastString(this.StartTerm, TermLength) + " - " + GetLastString(this.EndTerm, TermLength) + "期";
            }
            else
            {
                return GetLastString(this.EndTerm, TermLength) + "期";
            }
        }

        public string GetPlanEndString()
        {
            // A Result of -1 means the draw is still open. In that case ActualEndTerm is not read,
            // and the text shows the next term after the latest draw.
            if (this.Result == -1)
            {
                var datas = GlobalManager.DataManager.DataSource;
                if (datas != null && datas.Count != 0)
                {
                    return "第" + DataPlanSubPage.GetLastSubClycleIndex(this.StartTerm) + "期 - " + GetLastString(Convert.ToInt32(GlobalManager.LotteryManager.GetNextDataTerm(datas[datas.Count - 1].Term.ToString(), 1)), TermLength) + "期进行中...";
                }
                else
                {
                    return "进行中...";
                }
            }
            else
            {
                // This branch assumes ActualEndTerm and ActualEndTermIndex were set when Result
                // was assigned. The index is zero-based, so 1 is added for display.
                return "第" + (this.ActualEndTermIndex.Value + 1).ToString() + "期 - " + GetLastString(this.ActualEndTerm.Value, TermLength) + "期 - " + this.ActualEndData;
            }
        }

        public string GetPlanEndString_S()
        {
            if (this.Result == -1)
            {
                var datas = GlobalManager.DataManager.DataSource;
                if (datas != null && datas.Count != 0)
                {
                    // A single-term plan shows no progress text while it is still open.
                    if (this.StartTerm == this.EndTerm)
                    {
                        return "";
                    }
                    else
                    {
                        if (!ZalvaNex.CP.App.QunFaFormatEditWindow.ShowRightIndex)
                        {
                            return GetLastString(Convert.ToInt32(GlobalManager.LotteryManager.GetNextDataTerm(datas[datas.Count - 1].Term.ToString(), 1)), TermLength) + "期 ";
                        }
                        else
                        {
                            return GetLastString(Convert.ToInt32(GlobalManager.LotteryManager.GetNextDataTerm(datas[datas.Count - 1].Term.ToString(), 1)), TermLength) + "[" + DataPlanSubPage.GetLastSubClycleIndex(this.StartTerm) + "]期 ";
                        }
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                string tmpstr = " ";
                if (QunFaFormatEditWindow.ShowClycleData)
                {
                    // First throws if the actual end term is missing from the current data source.
                    var tmp = GlobalManager.DataManager.DataSource.First(x => x.Term == this.ActualEndTerm).DataString;

                    // Multi-character numbers keep their spaces and are wrapped in 【】, while
                    // single digits are joined with no spaces.
                    if (GlobalManager.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1)
                    {
                        tmpstr = "【" + tmp.Trim() + "】";
                    }
                    else
                    {
                        tmpstr = " " + tmp.Replace(" ", "") + " ";
                    }
                }
                if (this.StartTerm == this.EndTerm)
                {
                    return QunFaFormatEditWindow.ShowClycleData ? "开" + tmpstr : tmpstr;
                }
                else
                {
                    if (!QunFaFormatEditWindow.ShowRightIndex)
                    {
                        return GetLastString(this.ActualEndTerm.Value, TermLength) + "期" + tmpstr;
                    }
                    else
                    {
                        return GetLastString(this.ActualEndTerm.Value, TermLength) + "[" + DataPlanSubPage.GetLastSubClycleIndex(this.StartTerm) + "]期" + tmpstr;
                    }
                }
            }
        }

        public string GetPlanResultString()
        {
            if (this.Result == -1)
            {
                return "等开";
            }
            else if (this.Result == 0)
            {
                return "挂";
            }
            else if (this.Result == int.MaxValue)
            {
                return "中";
            }
            else
            {
                return "中 " + this.Result.ToString() + " 个";
            }
        }

        public string GetDMSMForecastString()
        {
            return this.Data.PresentString;
        }

        public string GetQunFaForecastString()
        {
            return this.Data.QunFaString;
        }

        public override string ToString()
        {
            return GetPlanRegionString() + "    " + GetPlanEndString() + "    " + GetPlanResultString() + "    " + GetDMSMForecastString();
        }

        private string GetLastString(int source, int Len)
        {
            string _coreString = source.ToString();
            // int.MaxValue means no trimming: the full term number is returned.
            if (Len == int.MaxValue)
            {
                return _coreString;
            }
            // Shorter numbers are left-padded with zeros, and longer ones keep their last Len
            // digits. E.g. 2024015 with Len 3 gives "015".
            if (_coreString.Length < Len)
            {
                return _coreString.PadLeft(Len, '0');
            }
            else if (_coreString.Length == Len)
            {
                return _coreString;
            }
            else
            {
                return _coreString.Substring(_coreString.Length - Len, Len);
            }
        }
    }

    /// <summary>
    /// 彩票数据类
    /// </summary>
    public class LotteryData
    {
        public LotteryData()
        {

        }

        public int Term { get; set; }

        public DateTime TermDate { get; set; }

        public DataEngine.DataVector[] Data { get; set; }

        public string DataString
        {
            get
            {
                if (this.Data != null)
                {
                    var _temps = new StringBuilder();
                    int len = GlobalManager.LotteryManager.CurrentLotteryInfo.NumberStringLen;
                    foreach (var item in this.Data)
                    {
                        _temps.Append(item.ToString().PadLeft(len, '0'));
                        _temps.Append(" ");
                    }

                    // Removes the trailing separator. The length check keeps an empty Data array
                    // from failing.
                    if (_temps.Length != 0)
                    { _temps.Remove(_temps.Length - 1, 1); }

                    return _temps.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public override string ToString()
        {
            return this.Term.ToString() + " | " + this.DataString;
        }
    }

    //*********************************************************************
    //
    // SJ_120 组六
    // 
    //*********************************************************************
    public class GSPlan : ZalvaNex.NotifyPropertyChangedBase, IDataPlan
    {
        public const string DEFAULT_GROUPNAME = "组选系列";

        PlanParameter _curParameterCopy;
        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            set
            {
                // Assigning the same instance again raises no change notification.
                if (_curParameterCopy == value)
                    return;
                _curParameterCopy = value;
                RaisePropertyChanged("CurrentParameter");
            }
        }

        public GSPlan(IEnumerable<LotteryDataNorm> norms)
        {
            // The shared range is the intersection of all norm ranges: the largest MinValue and
            // the smallest MaxValue. With no norms, the min and max stay at their double extremes.
            Norms = new List<LotteryDataNorm>(norms);
            foreach (var item in norms)
            {
                _minValue = Math.Max(_minValue, item.MinValue);
                _maxValue = Math.Min(_maxValue, item.MaxValue);
            }

            // MaxDMSMCount is the width of the narrowest shared range, one less than the number of
            // values it holds, so at least one value is always left out of the set.
            MaxDMSMCount = (int)_maxValue - (int)_minValue;
            MinDMSMCount = 1;
        }

        //SJ_120
        double _minValue = double.MinValue;
        double _maxValue = double.MaxValue;

        public void LoadXml(XElement config)
        {
            if (config == null)
                return;
            XAttribute xatt = config.Attribute("DSType");
            if (xatt != null)
            {
                this.DSType = (DMSMType)Convert.ToInt32(xatt.Value);
            }
            xatt = config.Attribute("Name");
            if (xatt != null)
            {
                this.Name = xatt.Value;
            }
            xatt = config.Attribute("Group");
            this.Group = xatt != null ? xatt.Value : DEFAULT_GROUPNAME;
            xatt = config.Attribute("Description");
            if (xatt != null)
            {
                this.Description = xatt.Value;
            }
            xatt = config.Attribute("DefaultDSCount");
            // With no attribute, the default is half of MaxDMSMCount, rounded down.
            DefaultDSCount = xatt != null ? Convert.ToInt32(xatt.Value) : MaxDMSMCount / 2;
            xatt = config.Attribute("DefaultCycle");
            DefaultCycle = xatt != null ? Convert.ToInt32(xatt.Value) : 3;

            xatt = config.Attribute("Index");
            // Plans with no Index get int.MaxValue, so they sort after indexed plans.
            Index = xatt != null ? Convert.ToInt32(xatt.Value) : int.MaxValue;

            xatt = config.Attribute("AllowSameNumber");
            AllowSameNumber = xatt != null ? Convert.ToBoolean(xatt.Value) : true;
        }

        public DMSMObject GetDMSM(LotteryData data)
        {
            int[] resultData = GetNormValue(data);

            int length = this.CurParameterCopy.Modulus.Length;

            var resultlist = new List<int>(CurParameterCopy.DMSMCount);

            for (int i = 0; i < this.CurParameterCopy.DMSMCount; i++)
            {
                int v;

                // Each result slot needs its own modulus, so a DMSMCount greater than
                // Modulus.Length throws instead of producing a value.
                if (i < length)
                {
                    int[] temp_sdValue = new int[Norms.Count];
                    int t = 0;
                    for (int j = 0; j < Norms.Count; j++)
                    {
                        // Each modulus yields a value in [_minValue, _maxValue]: the norm value
                        // plus the modulus is divided by (Term mod that sum + 1), scaled by the
                        // modulus, wrapped into the range and offset by _minValue. E.g. modulus 2
                        // gives value 3; with norm 4, Term 1001, range 0..9: 7 / (1001 % 7 + 1) *
                        // 3 = 21, and 21 % 10 + 0 = 1.
                        float value = CurParameterCopy.GetTransformModulu(i) + 1;
                        resultData[j] = Math.Abs(resultData[j]);
                        float tempd = Math.Abs((value + resultData[j]) / (data.Term % (value + resultData[j]) + 1) * value);
                        temp_sdValue[j] = (int)(Math.Abs(tempd) % (_maxValue - _minValue + 1) + _minValue);
                    }
                    // The per-norm values are summed and wrapped into the range again, so all
                    // norms together give one shared candidate t for slot i.
                    t = (int)(temp_sdValue.Sum() % (_maxValue - _minValue + 1) + _minValue);

                    // Probes outward from t, trying t, t-1, t+1, t-2 and so on, so duplicates are
                    // skipped and the nearest free value in range is taken. If every value in
                    // range is already used, the loop ends and an exception is thrown.
                    int v1 = t;
                    int v2 = v1 - 1;
                    do
                    {
                        if (v1 <= this._maxValue && !resultlist.Contains(v1))
                        {
                            v = v1;
                            goto loopend;
                        }
                        v1++;
                        if (v2 >= this._minValue && !resultlist.Contains(v2))
                        {
                            v = v2;
                            goto loopend;
                        }
                        v2--;
                    }
                    while (!(v2 < this._minValue) || !(v1 > this._maxValue));

                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
                else
                {
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
            loopend: resultlist.Add(v);
            }

            var m_SM = new DMSMObject();
            resultlist = resultlist.OrderBy(x => x).ToList();
            m_SM.ActualValue = resultlist;
            //设置胆码/杀码的预测值 
            int strLen = Norms.Max(x => x.MaxValue).ToString().Length;
            m_SM.PresentString = resultlist.ToSplitNumberString(strLen, " ");
            m_SM.QunFaString = resultlist.ToSplitNumberString(strLen, strLen > 1 ? " " : "");

            return m_SM;
        }

        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            var lotterydata = GetNormValue(data);
            var res = new ObjectResult();
            // When repeated numbers are not allowed, a draw with any repeated norm value always
            // scores 0, whether the plan is DM or SM.
            if (!AllowSameNumber && lotterydata.GroupBy(x => x).FirstOrDefault(x => x.Count() > 1) != null)
            {
                res.Result = 0;
            }
            else
            {
                var resultlist = dmsm.ActualValue as List<int>;
                // A hit requires every norm value of the draw to be inside the shared set. An SM
                // plan inverts this, so it hits only when at least one value falls outside the
                // set.
                int temp = 1;
                foreach (var item in lotterydata)
                {
                    if (!resultlist.Contains(item))
                    {
                        temp = 0;
                        break;
                    }
                }

                // int.MaxValue marks a full hit, and GetPlanResultString shows it as "中" with no
                // count.
                if (DSType == DMSMType.DM)
                {
                    res.Result = temp == 1 ? int.MaxValue : 0;
                }
                else
                {
                    res.Result = temp == 1 ? 0 : int.MaxValue;
                }
            }

            res.Data = GlobalManager.LotteryManager.GetDataStringForCurPlayType(data, GlobalManager.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
            return res;
        }

        public string GetGroupExpression(DMSMObject dmsm)
        {
            var resultlist = dmsm.ActualValue as List<int>;
            var retExp = new StringBuilder();
            // The outer 并( wrapper is added only when more than one clause is emitted, and
            // it is closed under the same condition below, so the brackets stay balanced.
            if (Norms.Count + (AllowSameNumber ? 0 : 1) > 1)
            {
                retExp.Append("并(");
            }
            if (!AllowSameNumber)
            {
                retExp.Append("等于(");
                retExp.Append("不同数(");
                retExp.Append(Norms.ToSplitString(","));
                retExp.Append(")");
                retExp.Append(",");
                retExp.Append(Norms.Count);
                retExp.Append(")");
                retExp.Append(",");
            }
            for (int i = 0; i < Norms.Count; i++)
            {
                retExp.Append("在(");
                retExp.Append(Norms[i].Name);
                retExp.Append(",");
                retExp.Append(resultlist.ToSplitString(","));
                retExp.Append(")");
                retExp.Append(",");
            }

            // Drops the trailing comma left by the last appended clause.
            retExp.Remove(retExp.Length - 1, 1);

            if (Norms.Count + (AllowSameNumber ? 0 : 1) > 1)
            {
                retExp.Append(")");
            }

            // For SM the whole expression is negated, not each clause separately as in the
            // per-position plan.
            if (DSType == ZalvaNex.CP.App.DMSMType.SM)
            {
                retExp.Insert(0, "不(");
                retExp.Append(")");
            }
            return retExp.ToString();
        }

        #region 私有方法

        DataEngine.DataVariable[] _dataVaribles;
        DataEngine.NumberFunction[] _functions;

        void Init()
        {
            _dataVaribles = GlobalManager.NormManager.NewBasicNormVariables();
            var funs = new Dictionary<int, DataEngine.NumberFunction>();
            _functions = new DataEngine.NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++)
            {
                _functions[i] = DataEngine.NumberFunction.CreateFunction(GlobalManager.NormManager.GetActualExpression(Norms[i]), _dataVaribles, null, funs);
            }
        }

        private int[] GetNormValue(LotteryData data)
        {

            // The functions are built lazily on first use and then reused. Norms are fixed after
            // construction, so this cache stays valid.
            if (_functions == null)
            {
                Init();
            }

            // Only the play type's number positions are loaded into the shared variables. They are
            // cleared again after evaluation, so the next draw never reads stale data.
            var nidxs = GlobalManager.LotteryManager.CurrentPlayType.NumberIndexs;
            for (int i = 0; i < nidxs.Count; i++)
                _dataVaribles[nidxs[i]].Data = data.Data[nidxs[i]];

            var result = new int[Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                float tmpd = _functions[i].GetData();
                // A NaN from a norm expression falls back to that norm's MinValue instead of being
                // cast to int.
                if (float.IsNaN(tmpd))
                {
                    tmpd = Norms[i].MinValue;
                }
                result[i] = (int)tmpd;
            }

            foreach (var item in _functions)
            {
                item.ResetData();
            }
            for (int i = 0; i < nidxs.Count; i++)
                _dataVaribles[nidxs[i]].Data = null;
            return result;
        }
        #endregion

        #region IDataPlan 成员



        public int Index { get; set; }

        public string Name { get; private set; }

        public string Group { get; private set; }

        public string Description { get; set; }

        ObservableCollection<PlanParameter> _parameters = new ObservableCollection<PlanParameter>();
        public ObservableCollection<PlanParameter> Parameters { get { return _parameters; } }

        public List<LotteryDataNorm> Norms { get; private set; }

        //胆码/杀码
        public DMSMType DSType { get; private set; }

        public int MaxDMSMCount { get; private set; }

        public int MinDMSMCount { get; private set; }

        public int DefaultDSCount { get; private set; }

        public int DefaultCycle { get; private set; }

        public bool AllowSameNumber { get; private set; }
        #endregion

        public override string ToString()
        {
            return Name;
        }
    }

#endif
    public class DWDSPlan : ZalvaNex.NotifyPropertyChangedBase, IDataPlan
    {
        public const string DEFAULT_GROUPNAME = "定位(直选)系列";
        PlanParameter _curParameterCopy;
        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            set
            {
                if (_curParameterCopy == value)
                    return;
                _curParameterCopy = value;
                RaisePropertyChanged("CurParameterCopy");
                RaisePropertyChanged("CurrentParameter");
            }
        }

        public DWDSPlan(IEnumerable<LotteryDataNorm> norms)
        {
            Norms = new List<LotteryDataNorm>(norms);
            int tempMax = int.MaxValue;
            foreach (var item in norms)
            {
                // Uses the narrowest per-position width, so DMSMCount never exceeds the number of
                // values any one position can hold.
                tempMax = Math.Min(tempMax, (int)item.MaxValue - (int)item.MinValue);
            }
            MaxDMSMCount = tempMax;
            MinDMSMCount = 1;
        }

        #region IDataPlan 成员

        public int Index { get; set; }

        public string Name { get; private set; }

        public string Group { get; private set; }

        public string Description { get; set; }

        List<PlanParameter> _parameters = new List<PlanParameter>();
        public List<PlanParameter> Parameters { get { return _parameters; } }

        public bool IsCustomPlan { get { return false; } }

        public bool CanScreenDataDuring { get { return false; } }

        public List<int> DataDuring { get; set; }

        public Dictionary<int, string> SourceDataDuring { get; private set; }

        public List<LotteryDataNorm> Norms { get; private set; }

        //胆码/杀码
        public DMSMType DSType { get; private set; }

        public int MaxDMSMCount { get; private set; }

        public int MinDMSMCount { get; private set; }

        public int DefaultDSCount { get; private set; }

        public int DefaultCycle { get; private set; }

        public int StandardCount { get; private set; }

        public void LoadXml(XElement config)
        {
            if (config == null)
                return;
            XAttribute xatt = config.Attribute("DSType");
            if (xatt != null)
            {
                this.DSType = (DMSMType)Convert.ToInt32(xatt.Value);
            }
            xatt = config.Attribute("Name");
            if (xatt != null)
            {
                this.Name = xatt.Value;
            }
            xatt = config.Attribute("Group");
            this.Group = xatt != null ? xatt.Value : DEFAULT_GROUPNAME;
            xatt = config.Attribute("Description");
            if (xatt != null)
            {
                this.Description = xatt.Value;
            }
            xatt = config.Attribute("DefaultDSCount");
            // Default count is about a third of the range, capped at 10. E.g. width 9 (values
            // 0..9) gives min(10, 10/3 + 1) = 4.
            DefaultDSCount = xatt != null ? Convert.ToInt32(xatt.Value) : Math.Min(10, ((MaxDMSMCount + 1) / 3) + 1);
            xatt = config.Attribute("DefaultCycle");
            DefaultCycle = xatt != null ? Convert.ToInt32(xatt.Value) : 3;
            xatt = config.Attribute("StandardCount");
            // StandardCount defaults to the number of positions, which turns on strict
            // all-position matching.
            StandardCount = xatt != null ? Convert.ToInt32(xatt.Value) : Norms.Count;
            xatt = config.Attribute("Index");
            Index = xatt != null ? Convert.ToInt32(xatt.Value) : int.MaxValue;
        }

        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            PlanParameter parameter = planParameter ?? this.CurParameterCopy;
            int[] resultData = GetNormValue(data);
            int length = parameter.Modulus.Length;
            List<List<int>> list = new List<List<int>>(this.Norms.Count);

            for (int i = 0; i < this.Norms.Count; i++)
            {
                List<int> list2 = new List<int>(parameter.DMSMCount);
                for (int j = 0; j < parameter.DMSMCount; j++)
                {
                    int v;
                    if (j < length)
                    {
                        // Same derivation as the shared group plan, but applied per position: each
                        // norm i gets its own list, wrapped into that norm's own
                        // MinValue..MaxValue.
                        float value = parameter.GetTransformModulu(j) + 1;
                        resultData[i] = Math.Abs(resultData[i]);
                        float t = Math.Abs((value + resultData[i]) / (data.Term % (value + resultData[i]) + 1) * value);
                        v = (int)(Math.Abs(t) % (Norms[i].MaxValue - Norms[i].MinValue + 1) + Norms[i].MinValue);
                        // Probes t, t-1, t+1, t-2 and so on within this position's range, skipping
                        // values already in this position's list. If the range is exhausted, an
                        // exception is thrown.
                        int v1 = v;
                        int v2 = v1 - 1;
                        do
                        {
                            if (v1 <= this.Norms[i].MaxValue && !list2.Contains(v1))
                            {
                                v = v1;
                                goto loopend;
                            }
                            v1++;
                            if (v2 >= this.Norms[i].MinValue && !list2.Contains(v2))
                            {
                                v = v2;
                                goto loopend;
                            }
                            v2--;
                        }
                        while (!(v2 < this.Norms[i].MinValue) || !(v1 > this.Norms[i].MaxValue));

                        throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                    else
                    {
                        throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                loopend: list2.Add(v);
                }

                list2 = list2.OrderBy(x => x).ToList();
                list.Add(list2);
            }

            var m_SM = new DMSMObject();
            m_SM.ActualValue = list;
            //设置胆码/杀码的预测值 
            var formatStr = new List<string>(list.Count);
            for (int j = 0; j < list.Count; j++)
            {
                int tlen = this.Norms[j].MaxValue.ToString().Length;
                formatStr.Add(list[j].ToSplitNumberString(tlen, tlen > 1 ? " " : ""));
            }
            m_SM.PresentString = formatStr.ToSplitString(" - ");
            m_SM.QunFaString = formatStr.ToSplitString("-");

            return m_SM;
        }

        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            var m_Score = new ObjectResult();
            int[] m_Values = GetNormValue(data);
            List<List<int>> resultlist = dmsm.ActualValue as List<List<int>>;

            // When StandardCount equals the number of positions, every position must match: a DM
            // plan hits only if each value is in its list, and an SM plan hits only if no value
            // is. In either case the result is int.MaxValue for a hit, otherwise 0.
            if (StandardCount == Norms.Count)//正常判断
            {
                if (this.DSType == DMSMType.DM)
                {
                    int tmp = 1;
                    for (int i = 0; i < m_Values.Length; i++)
                    {
                        if (!resultlist[i].Contains(m_Values[i]))
                        {
                            tmp = 0;
                            break;
                        }
                    }
                    m_Score.Result = tmp == 1 ? int.MaxValue : 0;
                }
                else
                {
                    int tmp = 1;
                    for (int i = 0; i < m_Values.Length; i++)
                    {
                        if (resultlist[i].Contains(m_Values[i]))
                        {
                            tmp = 0;
                            break;
                        }
                    }
                    m_Score.Result = tmp == 1 ? int.MaxValue : 0;
                }
            }
            else//有误差判断
            {
                if (this.DSType == DMSMType.DM)
                {
                    int locateok = 0;
                    for (int i = 0; i < m_Values.Length; i++)
                    {
                        if (resultlist[i].Contains(m_Values[i]))
                        {
                            locateok++;
                        }
                    }

                    m_Score.Result = locateok >= StandardCount ? locateok : 0;
                }
                else
                {
                    int locateok = 0;
                    for (int i = 0; i < m_Values.Length; i++)
                    {
                        if (!resultlist[i].Contains(m_Values[i]))
                        {
                            locateok++;
                        }
                    }
                    m_Score.Result = locateok >= StandardCount ? locateok : 0;
                }
            }

            m_Score.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
            return m_Score;
        }

        public string GetGroupExpression(DMSMObject dmsm)
        {
            var resultlist = dmsm.ActualValue as List<List<int>>;
            var retExp = new StringBuilder();
            if (Norms.Count > 1)
            {
                retExp.Append("并(");
            }

            for (int i = 0; i < resultlist.Count; i++)
            {
                // An SM plan negates each position's 在 clause on its own.
                if (this.DSType == DMSMType.SM)
                {
                    retExp.Append("不");
                }
                retExp.Append("在(");
                retExp.Append(Norms[i].Name);
                retExp.Append(",");
                retExp.Append(resultlist[i].ToSplitString(","));
                retExp.Append(")");
                retExp.Append(",");
            }

            retExp.Remove(retExp.Length - 1, 1);

            if (Norms.Count > 1)
            {
                retExp.Append(")");
            }

            return retExp.ToString();
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        private void Init()
        {
            _dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
            var funs = new Dictionary<string, DataEngine.NumberFunction>();
            _functions = new DataEngine.NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++)
            {
                _functions[i] = DataEngine.NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(Norms[i]), _dataVaribles, null, funs);
            }
        }

        DataEngine.DataVariable[] _dataVaribles;
        DataEngine.NumberFunction[] _functions;

        private int[] GetNormValue(LotteryData data)
        {

            if (_functions == null)
            {
                Init();
            }

            var nidxs = Enumerable.Range(0, _dataVaribles.Length).ToList();
            for (int i = 0; i < nidxs.Count; i++)
                _dataVaribles[nidxs[i]].Data = data.Data[nidxs[i]];

            var result = new int[Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                float tmpd = _functions[i].GetData();
                if (float.IsNaN(tmpd))
                {
                    tmpd = Norms[i].MinValue;
                }
                result[i] = (int)tmpd;
            }

            foreach (var item in _functions)
            {
                item.ResetData();
            }

            for (int i = 0; i < nidxs.Count; i++)
                _dataVaribles[nidxs[i]].Data = null;
            return result;
        }
    }
}
