/*
 * Turns one lottery indicator into a plan that picks numbers to keep (DM) or to kill (SM).
 * GetNormValue evaluates the indicator's expression against a draw. GetDMSM turns that value, the
 * draw's term and the parameter's moduli into a sorted set of distinct numbers inside the
 * indicator's range. CheckDMSMCorrection later tests a draw's indicator value against that set,
 * and GetGroupExpression writes the set as a membership condition. The compiled expression and its
 * variables are cached on first use and shared by every call, so calls on one instance are
 * expected to run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using ZalvaNex;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 基本杀胆规划
    /// </summary>
    public class BasicNormPlan : NotifyPropertyChangedBase, IDataPlan
    {
        public BasicNormPlan(LotteryDataNorm norm, DMSMType dsType)
        {
            this.Norm = norm;
            this.DSType = dsType;
            this.Name = Norm.Name + (DSType == DMSMType.DM ? "定码" : "杀码");
            // MaxDMSMCount is the range width minus one, so MaxDMSMCount + 1 is the count of
            // values in the range: MinValue 0 and MaxValue 9 give 9 here and 10 candidate numbers.
            MaxDMSMCount = (int)Norm.MaxValue - (int)Norm.MinValue;
            MinDMSMCount = 1;
            Index = norm.Index;
        }

        public int Index { get; set; }

        /// <summary>
        /// 规划名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 组名
        /// </summary>
        public string Group { get { return Norm.Group; } }

        /// <summary>
        /// 规划描述
        /// </summary>
        public string Description { get { return Norm.Tip; } }

        private List<PlanParameter> _parameters = new List<PlanParameter>();
        /// <summary>
        /// 规划参数
        /// </summary>
        public List<PlanParameter> Parameters { get { return _parameters; } }

        public bool IsCustomPlan { get { return false; } }

        public bool CanScreenDataDuring { get { return false; } }

        public List<int> DataDuring { get; set; }

        public Dictionary<int, string> SourceDataDuring { get; private set; }

        /// <summary>
        /// Parameter used by GetDMSM when the caller passes none.
        /// </summary>
        private PlanParameter _curParameterCopy = null;
        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            set
            {
                if (_curParameterCopy == value) return;
                _curParameterCopy = value;
                RaisePropertyChanged("CurParameterCopy");
                // CurrentParameter is raised as well, so bindings on that name refresh too.
                RaisePropertyChanged("CurrentParameter");
            }
        }

        public LotteryDataNorm Norm { get; private set; }

        public DMSMType DSType { get; private set; }

        public int MaxDMSMCount { get; private set; }

        public int MinDMSMCount { get; private set; }

        /// <summary>
        /// Default pick count is a third of the range size, capped at 10, plus one; a range of 10
        /// values gives Min(10, 3) + 1 = 4.
        /// </summary>
        public int DefaultDSCount { get { return Math.Min(10, (MaxDMSMCount + 1) / 3) + 1; } }

        public int DefaultCycle { get { return 3; } }

        public void LoadXml(XElement config)
        {

        }

        public override string ToString()
        {
            return Name;
        }

        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            // A passed parameter wins; otherwise the current copy is used, which must then be set.
            PlanParameter parameter = planParameter ?? CurParameterCopy;
            int normValue = GetNormValue(data);

            int transformModulusCount = parameter.Modulus.Length;
            // ds is the range size, used as the modulus so the raw pick lands in
            // MinValue..MaxValue.
            int ds = MaxDMSMCount + 1;

            List<int> numbers = new List<int>(parameter.DMSMCount);
            for (int i = 0; i < parameter.DMSMCount; i++)
            {
                // Each pick needs its own modulus; asking for more picks than Modulus holds
                // throws.
                if (i < transformModulusCount)
                {
                    float normInt = parameter.GetTransformModulu(i) + 1;
                    normValue = Math.Abs(normValue);
                    // Worked in float: with normInt 3, normValue 5 and term 17 the sum is 8, 17 %
                    // 8 + 1 = 2, 8 / 2 * 3 = 12, and for a range 0..9 (ds 10) 12 % 10 + 0 gives
                    // pick 2.
                    int tmpValue = (int)(Math.Abs(((normInt + normValue) / (data.Term % (normInt + normValue) + 1)) * normInt) % ds + Norm.MinValue);
                    int tmpValue2 = tmpValue - 1;
                    // On a collision the search moves outward, trying the next higher value, then
                    // the next lower, alternately, and takes the first unused one in range; once
                    // both directions leave the range every value is taken and the method throws.
                    while (true)
                    {
                        if (tmpValue <= Norm.MaxValue && !numbers.Contains(tmpValue))
                        {
                            numbers.Add(tmpValue);
                            break;
                        }
                        tmpValue++;
                        if (tmpValue2 >= Norm.MinValue && !numbers.Contains(tmpValue2))
                        {
                            numbers.Add(tmpValue2);
                            break;
                        }
                        tmpValue2--;
                        if (tmpValue2 < Norm.MinValue && tmpValue > Norm.MaxValue)
                            throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                }
                else
                {
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
            }

            DMSMObject result = new DMSMObject();

            // Sorting makes the strings and ActualValue list picks in ascending order, whatever
            // order the search found them in.
            numbers = numbers.OrderBy(x => x).ToList();

            // Display width is the digit count of MaxValue, e.g. 2 for 27.
            int showLen = Norm.MaxValue.ToString().Length;
            if (Norm.Map != null)
            {
                // Numbers with a map entry are shown by their label, others by their own digits.
                Dictionary<float, string> map = Norm.Map;
                List<string> tmp = new List<string>(numbers.Count);
                foreach (var item in numbers)
                {
                    float fitem = item;
                    string titem;
                    if (!map.TryGetValue(fitem, out titem))
                        titem = fitem.ToString();
                    tmp.Add(titem);
                }
                result.PresentString = tmp.ToSplitNumberString(showLen, " ");
                // QunFaString drops the separator when values are one digit wide.
                result.QunFaString = tmp.ToSplitNumberString(showLen, showLen > 1 ? " " : "");
            }
            else
            {
                result.PresentString = numbers.ToSplitNumberString(showLen, " ");
                result.QunFaString = numbers.ToSplitNumberString(showLen, showLen > 1 ? " " : "");
            }

            // ActualValue holds the raw ints; CheckDMSMCorrection and GetGroupExpression cast it
            // back to List<int>.
            result.ActualValue = numbers;

            return result;
        }

        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            // The indicator is recomputed for the draw being checked, not taken from the draw the
            // picks came from.
            int normValue = GetNormValue(data);

            ObjectResult result = new ObjectResult();
            List<int> numbers = dmsm.ActualValue as List<int>;
            if (DSType == DMSMType.DM)
            {
                // Int32.MaxValue marks a hit and 0 a miss: DM hits when the value is among the
                // picks, SM when it is not.
                result.Result = numbers.Contains(normValue) ? Int32.MaxValue : 0;
            }
            else
            {
                result.Result = numbers.Contains(normValue) ? 0 : Int32.MaxValue;
            }
            // Data carries the draw's own numbers, formatted with the current lottery's number
            // width.
            result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");

            return result;
        }

        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<int> numbers = dmsm.ActualValue as List<int>;
            if (DSType == DMSMType.DM)
            {
                // The condition names the indicator followed by the picks joined with commas: 在
                // for DM, 不在 for SM.
                return "在(" + Norm.Name + "," + numbers.ToSplitString(",") + ")";
            }
            else
            {
                return "不在(" + Norm.Name + "," + numbers.ToSplitString(",") + ")";
            }
        }

        /// <summary>
        /// Compiled expression and its variables, built once on the first GetNormValue call and
        /// reused afterwards.
        /// </summary>
        NumberFunction _function;
        DataVariable[] _dataVaribles;
        private int GetNormValue(LotteryData data)
        {
            if (_function == null)
            {
                _dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
                _function = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(Norm), _dataVaribles, null);
            }
            // Variable i is bound to draw slot i, so data.Data needs at least as many entries as
            // there are variables.
            List<int> indexs = Enumerable.Range(0, _dataVaribles.Length).ToList();
            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = data.Data[indexs[i]];
            }

            float normValue = _function.GetData();
            // Reset right after reading, so the next call evaluates from fresh bindings.
            _function.ResetData();
            // An undefined result falls back to MinValue.
            if (float.IsNaN(normValue))
            {
                normValue = Norm.MinValue;
            }


            // Bindings are cleared so the cached variables keep no reference to this draw.
            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = null;
            }
            // The cast truncates toward zero.
            return (int)normValue;
        }
    }
}
