/*
 * Produces and scores picks that give each of several consecutive norms its own set of candidate
 * values. The constructor caps the set size, and LoadXml fills the names, defaults and Count.
 * GetDMSM evaluates the norms for a draw and, for each of the first Count norms, derives DMSMCount
 * distinct values from the parameter moduli. CheckDMSMCorrection and GetGroupExpression slide
 * those sets across the norm list as a window of consecutive norms. Norm functions are compiled
 * lazily on the first GetNormValue call, and only DSType DS is accepted when checking and
 * rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalvaNex.DataEngine;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace ZalvaNex.CP.App
{
    public class LXDSPlan : NotifyPropertyChangedBase, IDataPlan
    {
        public const string DEFAULT_GROUPNAME = "连续定杀系列";
        private PlanParameter _curParameterCopy;
        private DataVariable[] _dataVaribles;
        private NumberFunction[] _functions;
        private List<PlanParameter> _parameters = new List<PlanParameter>();

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public LXDSPlan(IEnumerable<LotteryDataNorm> norms)
        {
            this.Norms = new List<LotteryDataNorm>(norms);
            int massTypeCount = int.MaxValue;
            foreach (LotteryDataNorm norm in norms)
            {
                // MaxDMSMCount is the smallest MaxValue - MinValue among the norms, one less than
                // the value count of the narrowest norm. Example: norms 0..9 and 1..6 give min(9,
                // 5) = 5. With no norms it stays int.MaxValue.
                massTypeCount = Math.Min(massTypeCount, (int)norm.MaxValue - (int)norm.MinValue);
            }
            MaxDMSMCount = massTypeCount;
            MinDMSMCount = 1;
        }

        #region 属性
        public int Index { get; set; }

        /// <summary>
        /// 计划名称
        /// </summary>
        public string Name { get; private set; }

        public string Group { get; private set; }

        public string Description { get; set; }

        public List<PlanParameter> Parameters
        {
            get { return _parameters; }
        }

        public bool IsCustomPlan { get { return false; } }

        public bool CanScreenDataDuring { get { return false; } }

        public List<int> DataDuring { get; set; }

        public Dictionary<int, string> SourceDataDuring { get; private set; }

        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            // Raises change notifications under both CurParameterCopy and CurrentParameter, only
            // when a different reference is assigned.
            set
            {
                if (_curParameterCopy == value)
                {
                    return;
                }
                _curParameterCopy = value;
                RaisePropertyChanged("CurParameterCopy");
                RaisePropertyChanged("CurrentParameter");
            }
        }

        public List<LotteryDataNorm> Norms { get; private set; }

        public DMSMType DSType { get; private set; }

        public int MaxDMSMCount { get; private set; }

        public int MinDMSMCount { get; private set; }

        public int DefaultDSCount { get; private set; }

        public int DefaultCycle { get; private set; }

        /// <summary>
        /// Number of consecutive norms that get their own value set. LoadXml defaults it to
        /// Norms.Count - 1, and it stays 0 if LoadXml never runs. GetDMSM indexes Norms with it, so
        /// it must not exceed Norms.Count.
        /// </summary>
        public int Count { get; private set; } 
        #endregion

        #region 公共方法
        public void LoadXml(XElement config)
        {
            if (config == null)
            {
                return;
            }
            XAttribute attribute = config.Attribute("DSType");
            if (attribute != null)
            {
                this.DSType = (DMSMType)Convert.ToInt32(attribute.Value);
            }
            attribute = config.Attribute("Name");
            if (attribute != null)
            {
                this.Name = attribute.Value;
            }
            attribute = config.Attribute("Group");
            this.Group = attribute != null ? attribute.Value : DEFAULT_GROUPNAME;

            attribute = config.Attribute("Description");
            if (attribute != null)
            {
                this.Description = attribute.Value;
            }

            attribute = config.Attribute("DefaultDSCount");
            // Example: a narrowest norm of 0..9 gives MaxDMSMCount 9, so (9 + 1) / 3 + 1 = 4.
            this.DefaultDSCount = attribute != null ? Convert.ToInt32(attribute.Value) : Math.Min(10, (MaxDMSMCount + 1) / 3 + 1);

            attribute = config.Attribute("DefaultCycle");
            this.DefaultCycle = attribute != null ? Convert.ToInt32(attribute.Value) : 3;

            attribute = config.Attribute("Index");
            this.Index = attribute != null ? Convert.ToInt32(attribute.Value) : int.MaxValue;

            attribute = config.Attribute("Count");
            this.Count = attribute != null ? Convert.ToInt32(attribute.Value) : Norms.Count - 1;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// planParameter overrides CurParameterCopy when it is not null. Set i belongs to norm i
        /// and holds DMSMCount distinct values, with value j coming from modulus j. The method
        /// throws when DMSMCount exceeds the number of moduli or the norm's range.
        /// </summary>
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            PlanParameter parameter = planParameter ?? CurParameterCopy;
            int[] normValues = GetNormValue(data);
            int modulusCount = parameter.Modulus.Length;
            List<List<int>> dmsms = new List<List<int>>(Count);
            for (int i = 0; i < Count; i++)
            {
                List<int> dmsm = new List<int>(parameter.DMSMCount);
                for (int j = 0; j < parameter.DMSMCount; j++)
                {
                    if (j < modulusCount)
                    {
                        float modulus = parameter.GetTransformModulu(j) + 1;
                        normValues[i] = Math.Abs(normValues[i]);
                        // Example: modulus 2, norm value 5, Term 100 and norm 0..9 give 7 / (100 %
                        // 7 + 1) * 2 ≈ 4.67; % 10 + 0 keeps 4.67, which truncates to 4.
                        int temp = (int)(Math.Abs(((modulus + normValues[i]) / (data.Term % (modulus + normValues[i]) + 1)) * modulus) % (this.Norms[i].MaxValue - this.Norms[i].MinValue + 1) + this.Norms[i].MinValue);
                        // Probes for a value not yet in this set, within [MinValue, MaxValue], in
                        // the order temp, temp-1, temp+1, temp-2, and so on. For example, if 4 is
                        // taken, 3 is tried before 5.
                        int temp1 = temp;
                        int temp2 = temp1 - 1;
                        bool chose = false;
                        do
                        {
                            if (temp1 <= Norms[i].MaxValue && !dmsm.Contains(temp1))
                            {
                                chose = true;
                                temp = temp1;
                                break;
                            }
                            temp1++;
                            if (temp2 >= Norms[i].MinValue && !dmsm.Contains(temp2))
                            {
                                chose = true;
                                temp = temp2;
                                break;
                            }
                            temp2--;
                        }
                        while (temp2 >= Norms[i].MinValue || temp1 <= Norms[i].MaxValue);
                        if (!chose)
                        {
                            // Thrown when every value of the norm is already in the set.
                            throw new Exception("获取胆码/杀码时出错：GetDMSM");
                        }
                        dmsm.Add(temp);
                    }
                    else
                    {
                        throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                }
                dmsms.Add(dmsm);
            }
            DMSMObject result = new DMSMObject();
            List<string> temp1str = new List<string>(dmsms.Count);
            for (int i = 0; i < dmsms.Count; i++)
            {
                // Each set is formatted with its own norm's digit width, with spaces between
                // values only for multi-digit norms. PresentString and QunFaString differ only in
                // the separator between sets.
                int numberStrLen = Norms[i].MaxValue.ToString().Length;
                temp1str.Add(dmsms[i].ToSplitNumberString(numberStrLen, numberStrLen > 1 ? " " : ""));
            }
            result.ActualValue = dmsms;
            result.PresentString = temp1str.ToSplitString(" - ");
            result.QunFaString = temp1str.ToSplitString("-");
            return result;
        }

        /// <summary>
        /// A hit means some window of dmsms.Count consecutive norms has every norm value inside the
        /// matching set. Example: 4 norms and 2 sets test the starts 0, 1 and 2. A hit scores
        /// int.MaxValue and a miss scores 0; SM throws.
        /// </summary>
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            ObjectResult result = new ObjectResult();
            int[] normValues = GetNormValue(data);
            List<List<int>> dmsms = dmsm.ActualValue as List<List<int>>;
            if (this.DSType == DMSMType.DS)
            {
                int flag = 0;
                for (int i = 0; i <= normValues.Length - dmsms.Count; i++)
                {
                    int flag1 = 1;
                    for (int j = 0; j < dmsms.Count; j++)
                    {
                        if (!dmsms[j].Contains(normValues[i + j]))
                        {
                            flag1 = 0;
                            break;
                        }
                    }
                    if (flag1 == 1)
                    {
                        flag = 1;
                        break;
                    }
                }
                result.Result = flag == 1 ? int.MaxValue : 0; 
            }
            else
            {
                throw new Exception("不支持连续计划类杀码");
            }
            // Data lists the draw's raw values using the current lottery's number width.
            result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
            return result;
        }

        /// <summary>
        /// Renders one 并 group per window start, each holding 在(norm,values) for every set; 或 wraps
        /// the groups only when there are fewer sets than norms. Example: norms A, B, C and sets
        /// L0, L1 give 或(并(在(A,L0),在(B,L1)),并(在(B,L0),在(C,L1))).
        /// </summary>
        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<List<int>> dmsms = dmsm.ActualValue as List<List<int>>;
            StringBuilder rulesString = new StringBuilder();
            if (dmsms.Count < Norms.Count)
            {
                rulesString.Append("或(");
            }
            for (int i = 0; i <= Norms.Count - dmsms.Count; i++)
            {
                rulesString.Append("并(");
                for (int j = 0; j < dmsms.Count; j++)
                {
                    // SM is rejected inside the loop, so it throws only once a group is being
                    // written.
                    if (DSType == DMSMType.SM)
                    {
                        throw new Exception("不支持连续计划类杀码");
                    }
                    rulesString.Append("在(");
                    rulesString.Append(this.Norms[i + j].Name);
                    rulesString.Append(",");
                    rulesString.Append(dmsms[j].ToSplitString(","));
                    rulesString.Append(")");
                    rulesString.Append(",");
                }
                rulesString.Remove(rulesString.Length - 1, 1);
                rulesString.Append(")");
                rulesString.Append(",");
            }
            rulesString.Remove(rulesString.Length - 1, 1);
            if (dmsms.Count < Norms.Count)
            {
                rulesString.Append(")");
            }
            return rulesString.ToString();
        }
        #endregion

        /// <summary>
        /// Compiles one NumberFunction per norm over a shared variable array and function table
        /// taken from the current client's norm manager.
        /// </summary>
        private void Init()
        {
            _dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
            Dictionary<string, NumberFunction> functionTable = new Dictionary<string, NumberFunction>();
            this._functions = new NumberFunction[Norms.Count];
            for (int j = 0; j < this.Norms.Count; j++)
            {
                this._functions[j] = (NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(this.Norms[j]), _dataVaribles, null, functionTable));
            }
        }

        private int[] GetNormValue(LotteryData data)
        {
            if (_functions == null)
            {
                Init();
            }
            // Every variable is loaded, so data.Data must have at least as many entries as there
            // are variables. The variables keep this draw's data until the next call overwrites
            // them.
            List<int> indexs = Enumerable.Range(0, _dataVaribles.Length).ToList();
            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = data.Data[indexs[i]];
            }

            int[] normValues = new int[Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                float temp = _functions[i].GetData();
                // NaN falls back to the norm's MinValue; any other result is truncated to int.
                if (float.IsNaN(temp))
                {
                    temp = this.Norms[i].MinValue;
                }
                normValues[i] = (int)temp;
            }
            foreach (NumberFunction function in this._functions)
            {
                function.ResetData();
            }
            return normValues;
        }
    }
}
