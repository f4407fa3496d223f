/*
 * Derives a set of numbers from one draw. It does this by evaluating each norm's expression on the
 * draw, mixing the values with a coefficient from the plan parameter's byte table and the draw's
 * term, and folding the result into the range that all norms share. The constructor fixes that
 * shared range and MaxDMSMCount, and LoadXml then fills in the settings read from configuration.
 * GetDMSM builds the DMSMObject, CheckDMSMCorrection scores a draw against such an object, and
 * GetGroupExpression renders it as expression text. All three evaluate norms through GetNormValue,
 * which builds the compiled functions lazily and reuses one variable array on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public class DSPlan : NotifyPropertyChangedBase, IDataPlan
    {
        /// <summary>
        /// Group that LoadXml assigns when the config has no Group attribute.
        /// </summary>
        public const string DEFAULT_GROUPNAME = "不定位系列";

        /// <summary>
        /// Parameter that GetDMSM uses when the caller passes null. Setting it also raises a change
        /// notification for CurrentParameter.
        /// </summary>
        private PlanParameter _curParameterCopy;

        private List<LotteryDataNorm> _norms;

        private DataVariable[] _dataVaribles;

        private NumberFunction[] _functions;

        private List<PlanParameter> _parameters = new List<PlanParameter>();

        /// <summary>
        /// Starts at the extremes so the constructor's Max/Min loop narrows it to the intersection
        /// of all norm ranges.
        /// </summary>
        private double _minValue = double.MinValue;

        private double _maxValue = double.MaxValue;

        public List<LotteryDataNorm> Norms
        {
            get
            {
                return this._norms;
            }
            private set
            {
                this._norms = value;
            }
        }

        public int Index { get; set; }

        public string Name { get; private set; }

        public string Group { get; private set; }

        public string Description { get; set; }

        public List<PlanParameter> Parameters
        {
            get
            {
                return this._parameters;
            }
        }

        public bool IsCustomPlan { get { return false; } }

        public bool CanScreenDataDuring { get { return false; } }

        public List<int> DataDuring { get; set; }

        public Dictionary<int, string> SourceDataDuring { get; private set; }

        public PlanParameter CurParameterCopy
        {
            get
            {
                return this._curParameterCopy;
            }
            set
            {
                if (this._curParameterCopy == value)
                {
                    return;
                }
                this._curParameterCopy = value;
                base.RaisePropertyChanged("CurParameterCopy");
                base.RaisePropertyChanged("CurrentParameter");
            }
        }

        public DMSMType DSType { get; private set; }

        public int MaxDMSMCount { get; private set; }

        public int MinDMSMCount { get; private set; }

        public int DefaultDSCount { get; private set; }

        public int DefaultCycle { get; private set; }

        public int StandardCount { get; private set; }

        /// <summary>
        /// Example: norms with ranges 0..9 and 1..27 give _minValue 1, _maxValue 9 and MaxDMSMCount
        /// 8. MinDMSMCount stays 1 only until LoadXml replaces it with StandardCount.
        /// </summary>
        public DSPlan(IEnumerable<LotteryDataNorm> norms)
        {
            this.Norms = new List<LotteryDataNorm>(norms);
            foreach (var current in norms)
            {
                this._minValue = Math.Max(this._minValue, (double)current.MinValue);
                this._maxValue = Math.Min(this._maxValue, (double)current.MaxValue);
            }
            this.MaxDMSMCount = (int)this._maxValue - (int)this._minValue;
            this.MinDMSMCount = 1;
        }

        public void LoadXml(XElement config)
        {
            if (config == null)
            {
                return;
            }
            XAttribute xattribute = config.Attribute("DSType");
            if (xattribute != null)
            {
                this.DSType = (DMSMType)Convert.ToInt32(xattribute.Value);
            }
            xattribute = config.Attribute("Name");
            if (xattribute != null)
            {
                this.Name = xattribute.Value;
            }
            xattribute = config.Attribute("Group");
            this.Group = ((xattribute != null) ? xattribute.Value : "不定位系列");
            xattribute = config.Attribute("Description");
            if (xattribute != null)
            {
                this.Description = xattribute.Value;
            }
            xattribute = config.Attribute("DefaultDSCount");
            // The default depends on MaxDMSMCount from the constructor. For example, 8 gives
            // (9)/3+1 = 4, and 32 gives 12, which is capped to 10.
            this.DefaultDSCount = ((xattribute != null) ? Convert.ToInt32(xattribute.Value) : Math.Min(10, (this.MaxDMSMCount + 1) / 3 + 1));
            xattribute = config.Attribute("DefaultCycle");
            this.DefaultCycle = ((xattribute != null) ? Convert.ToInt32(xattribute.Value) : 3);
            xattribute = config.Attribute("StandardCount");
            this.StandardCount = ((xattribute != null) ? Convert.ToInt32(xattribute.Value) : 1);
            // Keeps the minimum pick count equal to the number of hits a check requires.
            this.MinDMSMCount = this.StandardCount;
            xattribute = config.Attribute("Index");
            // A missing Index becomes int.MaxValue, so PlanComparer sorts the plan after plans
            // with explicit indices in the same group and DSType.
            this.Index = ((xattribute != null) ? Convert.ToInt32(xattribute.Value) : 2147483647);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Fills DMSMCount slots one at a time. Each slot takes a per-norm value from that slot's
        /// transformed coefficient, sums those values into the range, then searches outward for a
        /// number not yet picked. The list is sorted before it is formatted.
        /// </summary>
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            // Either the argument or CurParameterCopy must be non-null here.
            PlanParameter parameter = planParameter ?? this.CurParameterCopy;
            int[] normValue = this.GetNormValue(data);
            int num = parameter.Modulus.Length;
            List<int> list = new List<int>(parameter.DMSMCount);
            for (int i = 0; i < parameter.DMSMCount; i++)
            {
                // GetTransformModulu reads Modulus[i], so there must be at least as many table
                // entries as requested numbers.
                if (i >= num)
                {
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
                int[] array = new int[this.Norms.Count];
                int num2 = 0;
                for (int j = 0; j < this.Norms.Count; j++)
                {
                    float num3 = (float)parameter.GetTransformModulu(i) + 1f;
                    // Overwrites the norm values with their absolute values in place. Repeating
                    // this for every slot has no further effect.
                    normValue[j] = Math.Abs(normValue[j]);
                    // Example: num3 7, norm value 5, term 100 gives 12 / (100 % 12 + 1) * 7 =
                    // 16.8. With range 1..9, the next line gives 16.8 % 9 + 1 = 8.8, which
                    // truncates to 8.
                    float num4 = (num3 + (float)normValue[j]) / (data.Term % (num3 + (float)normValue[j]) + 1f) * num3;
                    array[j] = (int)(Math.Abs(num4) % (this._maxValue - this._minValue + 1.0) + this._minValue);
                }
                // The sum is folded into the range in the same way. For example, 8 + 3 = 11 gives
                // 11 % 9 + 1 = 3.
                num2 = (int)(array.Sum() % (this._maxValue - this._minValue + 1.0) + this._minValue);
                int num5 = num2;
                int num6 = num5 - 1;
                // Tries the candidate itself, then alternates upward and downward, so the nearest
                // unused number wins. Example: picked {3,4} and candidate 3 yields 2. The loop
                // throws only when both directions have run past the range.
                while(true)
                {
                    if (num5 <= this._maxValue && !list.Contains(num5))
                    {
                        num2 = num5;
                        break;
                    }
                    num5++;
                    if (num6 >= this._minValue && !list.Contains(num6))
                    {
                        num2 = num6;
                        break;
                    }
                    num6--;
                    if (num6 < this._minValue && num5 > this._maxValue)
                    {
                        throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                }
             
                list.Add(num2);
            }
            DMSMObject dMSMObject = new DMSMObject();
            // Sorting makes the output order independent of the order in which slots were picked.
            list = (from x in list
                    orderby x
                    select x).ToList<int>();
            dMSMObject.ActualValue = list;
            // The field width comes from the digit count of the largest norm MaxValue, so MaxValue
            // 27 gives width 2. QunFaString drops the separator when the width is 1.
            int maxNumberStringLen = (from x in this.Norms
                                      select x.MaxValue).Max().ToString().Length;
            dMSMObject.PresentString = ((IEnumerable<int>)list).ToSplitNumberString(maxNumberStringLen, " ");
            dMSMObject.QunFaString = list.ToSplitNumberString(maxNumberStringLen, maxNumberStringLen > 1 ? " " : "");
            return dMSMObject;
        }

        /// <summary>
        /// Counts the draw's norm values that appear among the picked numbers, stopping once
        /// StandardCount is reached. For DM, reaching the count scores int.MaxValue and otherwise
        /// 0; every other DSType inverts this. Example: StandardCount 1, norm values {3,7} and
        /// picks {2,7} give 1 hit, so DM scores int.MaxValue and SM scores 0.
        /// </summary>
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            int[] normValue = this.GetNormValue(data);
            ObjectResult objectResult = new ObjectResult();
            // ActualValue must hold a List<int>, as GetDMSM stores.
            List<int> mnums = dmsm.ActualValue as List<int>;
            int num = 0;
            int[] array = normValue;
            for (int i = 0; i < array.Length; i++)
            {
                int item = array[i];
                if (mnums.Contains(item))
                {
                    num++;
                    if (num == this.StandardCount)
                    {
                        break;
                    }
                }
            }
            switch (this.DSType)
            {
                case DMSMType.DM:
                    objectResult.Result = ((num == this.StandardCount) ? 2147483647 : 0);
                    break;
                default:
                    objectResult.Result = ((num == this.StandardCount) ? 0 : 2147483647);
                    break;
            }
            // Formats the draw using the current lottery's number width, not the norm-derived
            // width that GetDMSM uses.
            objectResult.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
            return objectResult;
        }

        /// <summary>
        /// With StandardCount 1, builds one outer call listing a membership term per norm (norm
        /// name followed by the picked numbers). Otherwise the membership terms are summed and
        /// compared against StandardCount. For SM, either form is wrapped in one more outer call.
        /// </summary>
        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<int> list = dmsm.ActualValue as List<int>;
            StringBuilder stringBuilder = new StringBuilder();
            if (this.StandardCount == 1)
            {
                stringBuilder.Append("或(");
                for (int i = 0; i < this.Norms.Count; i++)
                {
                    stringBuilder.Append("在(");
                    stringBuilder.Append(this.Norms[i].Name);
                    stringBuilder.Append(",");
                    stringBuilder.Append(list.ToSplitString(","));
                    stringBuilder.Append(")");
                    stringBuilder.Append(",");
                }
                // Drops the comma after the last membership term before the call is closed.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                stringBuilder.Append(")");
                if (this.DSType == DMSMType.SM)
                {
                    stringBuilder.Insert(0, "不(");
                    stringBuilder.Append(")");
                }
            }
            else
            {
                stringBuilder.Append("大等于(");
                stringBuilder.Append("相加(");
                for (int i = 0; i < this.Norms.Count; i++)
                {
                    stringBuilder.Append("在(");
                    stringBuilder.Append(this.Norms[i].Name);
                    stringBuilder.Append(",");
                    stringBuilder.Append(list.ToSplitString(","));
                    stringBuilder.Append(")");
                    stringBuilder.Append(",");
                }
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                stringBuilder.Append(")");
                stringBuilder.Append(",");
                stringBuilder.Append(this.StandardCount);
                stringBuilder.Append(")");
                if (this.DSType == DMSMType.SM)
                {
                    stringBuilder.Insert(0, "不(");
                    stringBuilder.Append(")");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates fresh basic variables and compiles one function per norm, in Norms order. All
        /// functions share that variable array and one function dictionary, so setting the
        /// variables once feeds every function.
        /// </summary>
        private void Init()
        {
            this._dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
            Dictionary<string, NumberFunction> funcs = new Dictionary<string, NumberFunction>();
            this._functions = new NumberFunction[this.Norms.Count];
            for (int i = 0; i < this.Norms.Count; i++)
            {
                this._functions[i] = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(this.Norms[i]), this._dataVaribles, (Dictionary<string, string>)null, funcs);
            }
        }

        /// <summary>
        /// Compiles the functions on first use. It then binds each variable to the draw value at
        /// the same index and evaluates every norm, so data.Data needs at least as many entries as
        /// there are variables.
        /// </summary>
        private int[] GetNormValue(LotteryData data)
        {
            if (this._functions == null)
            {
                this.Init();
            }
            List<int> numberIndexs = Enumerable.Range(0, this._dataVaribles.Length).ToList();
            for (int i = 0; i < numberIndexs.Count; i++)
            {
                this._dataVaribles[numberIndexs[i]].Data = data.Data[numberIndexs[i]];
            }
            int[] array = new int[this.Norms.Count];
            for (int j = 0; j < this._functions.Length; j++)
            {
                float data2 = this._functions[j].GetData();
                if (float.IsNaN(data2))
                {
                    // Example: a NaN result for a norm with MinValue 0 becomes 0.
                    data2 = this.Norms[j].MinValue;
                }
                // The cast truncates toward zero, so 4.9 becomes 4 and -1.5 becomes -1.
                array[j] = (int)data2;
            }
            NumberFunction[] functions = this._functions;
            for (int k = 0; k < functions.Length; k++)
            {
                NumberFunction numberFunction = functions[k];
                numberFunction.ResetData();
            }
            // Setting the variables back to null leaves the shared array holding no draw between
            // calls.
            for (int l = 0; l < numberIndexs.Count; l++)
            {
                this._dataVaribles[numberIndexs[l]].Data = null;
            }
            return array;
        }
    }
}
