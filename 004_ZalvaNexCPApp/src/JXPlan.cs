using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using ZalvaNex;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
#if false
    /// <summary>
    /// Combines several indicators into one plan, with one number per indicator, kept in the same
    /// order as Norms.
    /// </summary>
    public class JXPlan : NotifyPropertyChangedBase, IDataPlan
    {
        public const String DEFAULT_GROUPNAME = "精选系列";

        public JXPlan(IEnumerable<LotteryDataNorm> norms)
        {
            Norms = new List<LotteryDataNorm>(norms);
            // The pick count is fixed at one, so DefaultDSCount's fallback in LoadXml is always
            // Math.Min(10, 1) = 1.
            MaxDMSMCount = 1;
            MinDMSMCount = 1;
        }

        public int Index { get; set; }

        /// <summary>
        /// 规划名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 组名
        /// </summary>
        public string Group { get; private set; }

        /// <summary>
        /// 规划描述
        /// </summary>
        public string Description { get; set; }

        ObservableCollection<PlanParameter> _parameters = new ObservableCollection<PlanParameter>();
        /// <summary>
        /// 规划参数
        /// </summary>
        public ObservableCollection<PlanParameter> Parameters { get { return _parameters; } }

        private PlanParameter _curParameterCopy = null;
        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            set
            {
                if (_curParameterCopy == value) return;
                _curParameterCopy = value;
                RaisePropertyChanged("CurrentParameter");
            }
        }

        public List<LotteryDataNorm> Norms { get; private set; }

        public DMSMType DSType { get; private set; }

        public int MaxDMSMCount { get; private set; }

        public int MinDMSMCount { get; private set; }


        public int DefaultDSCount { get; private set; }

        public int DefaultCycle { get; private set; }

        public int StandardCount { get; private set; }

        /// <summary>
        /// A null config leaves every setting at its default. Missing attributes fall back to
        /// DEFAULT_GROUPNAME, 3, Norms.Count and int.MaxValue. Non-numeric values throw from
        /// Convert.ToInt32.
        /// </summary>
        public void LoadXml(XElement config)
        {
            if (config == null)
                return;
            XAttribute attr = config.Attribute("DSType");
            if (attr != null)
                DSType = (DMSMType)Convert.ToInt32(attr.Value);

            attr = config.Attribute("Name");
            if (attr != null)
                Name = attr.Value;

            attr = config.Attribute("Group");
            Group = attr != null ? attr.Value : DEFAULT_GROUPNAME;

            attr = config.Attribute("Description");
            if (attr != null)
                Description = attr.Value;

            attr = config.Attribute("DefaultDSCount");
            DefaultDSCount = attr != null ? Convert.ToInt32(attr.Value) : Math.Min(10, (MaxDMSMCount + 1) / 3 + 1);
            attr = config.Attribute("DefaultCycle");
            DefaultCycle = attr != null ? Convert.ToInt32(attr.Value) : 3;

            attr = config.Attribute("StandardCount");
            StandardCount = attr != null ? Convert.ToInt32(attr.Value) : Norms.Count;

            attr = config.Attribute("Index");
            Index = attr != null ? Convert.ToInt32(attr.Value) : int.MaxValue;
        }

        public override string ToString()
        {
            return Name;
        }

        public DMSMObject GetDMSM(LotteryData data)
        {
            int[] normValues = GetNormValue(data);

            int transformModulusCount = CurParameterCopy.Modulus.Length;
            List<int> numbers = new List<int>(Norms.Count);

            // Each indicator's pick goes at the same position as that indicator. Picks already
            // taken by earlier indicators are skipped, so positions never share a value.
            for (int i = 0; i < Norms.Count; i++)
            {

                if (i < transformModulusCount)
                {
                    float normInt = CurParameterCopy.GetTransformModulu(i) + 1;
                    normValues[i] = Math.Abs(normValues[i]);
                    // Same formula as BasicNormPlan. The modulus is this indicator's own range
                    // size, so the pick falls inside its MinValue..MaxValue.
                    int tmpValue = (int)(Math.Abs(((normInt + normValues[i]) / (data.Term % (normInt + normValues[i]) + 1)) * normInt) % (Norms[i].MaxValue - Norms[i].MinValue + 1) + Norms[i].MinValue);
                    int tmpValue2 = tmpValue;
                    tmpValue2 = tmpValue - 1;
                    while (true)
                    {
                        if (tmpValue <= Norms[i].MaxValue && !numbers.Contains(tmpValue))
                        {
                            break;
                        }
                        tmpValue++;
                        if (tmpValue2 >= Norms[i].MinValue && !numbers.Contains(tmpValue2))
                        {
                            // Falling through to the downward candidate keeps the single Add below
                            // the loop.
                            tmpValue = tmpValue2;
                            break;
                        }
                        tmpValue2--;
                        if (tmpValue2 < Norms[i].MinValue && tmpValue > Norms[i].MaxValue)
                            throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                    numbers.Add(tmpValue);
                }
                else
                {
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
            }

            int showLen = Norms.Max(x => x.MaxValue).ToString().Length;
            // The values are not sorted, because CheckDMSMCorrection compares them to indicator
            // values by position.
            return new DMSMObject() { ActualValue = numbers, PresentString = numbers.ToSplitNumberString(showLen, " - "), QunFaString = numbers.ToSplitNumberString(showLen, "-") };
        }

        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            ObjectResult result = new ObjectResult();
            int[] normValues = GetNormValue(data);
            List<int> numbers = dmsm.ActualValue as List<int>;
            // When StandardCount equals Norms.Count, every position must match for DM, or differ
            // for SM, and the result is Int32.MaxValue or 0. Otherwise the count of matching (DM)
            // or differing (SM) positions is returned once it reaches StandardCount.
            if (StandardCount == Norms.Count)
            {
                if (DSType == DMSMType.DM)
                {
                    int correctNumberCount = 1;
                    for (int i = 0; i < normValues.Length; i++)
                    {
                        if (numbers[i] != normValues[i])
                        {
                            correctNumberCount = 0;
                            break;
                        }
                    }
                    result.Result = correctNumberCount == 1 ? Int32.MaxValue : 0;
                }
                else
                {
                    int correctNumberCount = 1;
                    for (int i = 0; i < normValues.Length; i++)
                    {
                        if (numbers[i] == normValues[i])
                        {
                            correctNumberCount = 0;
                            break;
                        }
                    }
                    result.Result = correctNumberCount == 1 ? Int32.MaxValue : 0;
                }
            }
            else
            {
                if (DSType == DMSMType.DM)
                {
                    int correctNumberCount = 0;
                    for (int i = 0; i < normValues.Length; i++)
                    {
                        if (numbers[i] == normValues[i])
                        {
                            correctNumberCount++;
                        }
                    }
                    result.Result = correctNumberCount >= StandardCount ? correctNumberCount : 0;
                }
                else
                {
                    int correctNumberCount = 0;
                    for (int i = 0; i < normValues.Length; i++)
                    {
                        if (numbers[i] != normValues[i])
                        {
                            correctNumberCount++;
                        }
                    }
                    result.Result = correctNumberCount >= StandardCount ? correctNumberCount : 0;
                }
            }
            result.Data = GlobalManager.LotteryManager.GetDataStringForCurPlayType(data, GlobalManager.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");

            return result;
        }

        /// <summary>
        /// Builds one equality test per indicator, negated for SM. More than one test is wrapped in
        /// an AND group; the trailing comma is trimmed afterwards.
        /// </summary>
        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<int> numbers = dmsm.ActualValue as List<int>;
            StringBuilder builder = new StringBuilder();
            if (Norms.Count > 1)
            {
                builder.Append("并(");
            }
            for (int i = 0; i < numbers.Count; i++)
            {
                if (DSType == DMSMType.SM)
                {
                    builder.Append("不");
                }
                builder.Append("等于(");
                builder.Append(Norms[i].Name);
                builder.Append(",");
                builder.Append(numbers[i]);
                builder.Append(")");
                builder.Append(",");
            }
            builder.Remove(builder.Length - 1, 1);
            if (Norms.Count > 1)
            {
                builder.Append(")");
            }
            return builder.ToString();
        }

        DataVariable[] _dataVaribles;
        NumberFunction[] _functions;

        /// <summary>
        /// All functions share one variable array and one dictionary, so every formula reads the
        /// same bound draw digits.
        /// </summary>
        private void Init()
        {
            _dataVaribles = GlobalManager.NormManager.NewBasicNormVariables();
            Dictionary<int, NumberFunction> normDict = new Dictionary<int, NumberFunction>();
            _functions = new NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++)
            {
                string exp = GlobalManager.NormManager.GetActualExpression(Norms[i]);
                _functions[i] = NumberFunction.CreateFunction(exp, _dataVaribles, null, normDict);
            }
        }

        private int[] GetNormValue(LotteryData data)
        {
            if (_functions == null)
                Init();
            List<int> indexs = GlobalManager.LotteryManager.CurrentPlayType.NumberIndexs;
            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = data.Data[indexs[i]];
            }

            int[] normValue = new int[Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                float tmpv = _functions[i].GetData();
                if (float.IsNaN(tmpv))
                {
                    tmpv = Norms[i].MinValue;
                }
                normValue[i] = (int)tmpv;
            }

            // Functions are reset only after all of them are evaluated, so none is cleared while
            // the others still need their data.
            foreach (NumberFunction func in _functions)
            {
                func.ResetData();
            }

            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = null;
            }
            return normValue;
        }
    }
#endif


    /// <summary>
    /// 关联了彩种类型的数值
    /// </summary>
    public class TypedLotteryDataNorm
    {
        public List<LotteryPlayType> Types { get; set; }
        public LotteryDataNorm Norm { get; set; }
    }

    /// <summary>
    /// 关联了彩种类型的数据规划
    /// </summary>
    public class TypedLotteryDataPlan
    {
        public List<LotteryPlayType> Types { get; set; }
        public IDataPlan Plan { get; set; }
    }
}
