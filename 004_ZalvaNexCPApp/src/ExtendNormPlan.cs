/*
 * Produces and scores picks, where each pick is one whole combination of values across several
 * norms, for a draw. LoadXml fills the names and defaults from XML. GetDMSM evaluates the norms
 * for a draw, turns each parameter modulus into one combination, and keeps the picks distinct by
 * probing nearby mixed-radix indexes. CheckDMSMCorrection tests whether a later draw's norm values
 * equal any pick, and GetGroupExpression renders the picks as a nested rule expression. Norm
 * evaluation is lazy: the first GetNormValue call runs Init, which compiles the norm functions and
 * builds _dataMap, so GetDMSM must call GetNormValue before it touches _dataMap.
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
    public class ExtendNormPlan : NotifyPropertyChangedBase, IDataPlan
    {
        /// <summary>
        /// Group that LoadXml assigns when the config has no Group attribute.
        /// </summary>
        public const string DEFAULT_GROUPNAME = "单选(大底)系列";
        private PlanParameter _curParameterCopy;
        /// <summary>
        /// Shared input variables for all compiled norm functions; GetNormValue fills them for each
        /// draw and sets them back to null afterwards.
        /// </summary>
        private DataVariable[] _dataVaribles;
        private NumberFunction[] _functions;
        /// <summary>
        /// _dataMap[i] lists every integer from Norms[i].MinValue to MaxValue in order; a value's
        /// position in that list is its digit in the mixed-radix combination index. Init builds it.
        /// </summary>
        private List<List<int>> _dataMap;
        private ObservableCollection<PlanParameter> _parameters = new ObservableCollection<PlanParameter>();

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ExtendNormPlan(IEnumerable<LotteryDataNorm> norms)
        {
            this.Norms = new List<LotteryDataNorm>(norms);
            double massTypeCount = 1;
            foreach (LotteryDataNorm norm in norms)
            {
                massTypeCount *= norm.MaxValue - norm.MinValue + 1;
            }
            // MaxDMSMCount is the number of value combinations minus one, which is the largest
            // combination index. Example: two norms of 0..9 give 10 * 10 = 100 combinations, so
            // MaxDMSMCount is 99.
            MaxDMSMCount = (int)massTypeCount - 1;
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

        public ObservableCollection<PlanParameter> Parameters
        {
            get { return _parameters; }
        }

        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            // Raises a change notification, under the name CurrentParameter, only when a different
            // reference is assigned.
            set
            {
                if (_curParameterCopy == value)
                {
                    return;
                }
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

        #endregion
        #region 公共方法
        /// <summary>
        /// A null config leaves everything unchanged. Missing attributes leave Name, Description
        /// and DSType as they were, while Group, DefaultDSCount, DefaultCycle and Index fall back
        /// to defaults. Numeric attributes go through Convert.ToInt32, so non-numeric text throws
        /// FormatException.
        /// </summary>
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
            // The default is (MaxDMSMCount + 1) / 3 + 1, capped at 10. One norm of 0..9 gives 10 /
            // 3 + 1 = 4; two such norms give 100 / 3 + 1 = 34, which is capped to 10.
            this.DefaultDSCount = attribute != null ? Convert.ToInt32(attribute.Value) : Math.Min(10, (MaxDMSMCount + 1) / 3 + 1);

            attribute = config.Attribute("DefaultCycle");
            this.DefaultCycle = attribute != null ? Convert.ToInt32(attribute.Value) : 3;

            attribute = config.Attribute("Index");
            // Without an Index attribute the plan gets int.MaxValue.
            this.Index = attribute != null ? Convert.ToInt32(attribute.Value) : int.MaxValue;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns CurParameterCopy.DMSMCount distinct combinations, one per modulus.
        /// CurParameterCopy must be set. The method throws if DMSMCount exceeds the number of
        /// moduli or the number of combinations.
        /// </summary>
        public DMSMObject GetDMSM(LotteryData data)
        {
            // Must run first: on first use it calls Init, which builds the _dataMap read below.
            int[] normValues = GetNormValue(data);
            int modulusCount = CurParameterCopy.Modulus.Length;
            // Number of distinct combination indexes; valid indexes run from 0 to totalCount - 1.
            float totalCount = MaxDMSMCount + 1;
            List<int[]> dmsm = new List<int[]>(CurParameterCopy.DMSMCount);
            // Combination indexes already taken, so that every pick differs.
            List<int> usedMaps = new List<int>();
            for (int i = 0; i < CurParameterCopy.DMSMCount; i++)
            {
                if (i < modulusCount)
                {
                    int[] actualDS = new int[this.Norms.Count];

                    int map = 0;
                    for (int j = 0; j < this.Norms.Count; j++)
                    {
                        // Modulus i drives pick i, and the same modulus is applied to every norm
                        // of that pick.
                        float modulus = CurParameterCopy.GetTransformModulu(i) + 1;
                        normValues[j] = Math.Abs(normValues[j]);
                        // Float arithmetic folded into the norm's range. Example: transformed
                        // modulus 1 (so modulus 2), norm value 5, Term 100, norm 0..9. Then 2 + 5
                        // = 7, 100 % 7 = 2, 7 / 3 * 2 ≈ 4.67, 4.67 % 10 + 0 = 4.67, truncated to
                        // 4.
                        actualDS[j] = (int)(Math.Abs(((modulus + normValues[j]) / (data.Term % (modulus + normValues[j]) + 1)) * modulus) % (this.Norms[j].MaxValue - this.Norms[j].MinValue + 1) + this.Norms[j].MinValue);
                        int baseMap = 1;
                        // baseMap is the product of the value counts of all later norms, which is
                        // the place value of norm j. Example: two norms of 0..9 with values (3, 7)
                        // give map = 3 * 10 + 7 * 1 = 37.
                        for (int k = this.Norms.Count - 1; k > j; k--)
                        {
                            baseMap *= this._dataMap[k].Count;
                        }
                        map += this._dataMap[j].IndexOf(actualDS[j]) * baseMap;
                    }

                    // Probes outward from map for an index that is in range and not yet used. The
                    // order is map, map-1, map+1, map-2, map+2, and so on; for example, with 37
                    // already used, 36 is taken before 38.
                    int temp = map;
                    int temp1 = temp - 1;
                    bool chose = false;
                    do
                    {
                        if (temp < totalCount && !usedMaps.Contains(temp))
                        {
                            chose = true;
                            map = temp;
                            break;
                        }
                        temp++;
                        if (temp1 >= 0 && !usedMaps.Contains(temp1))
                        {
                            chose = true;
                            map = temp1;
                            break;
                        }
                        temp1--;
                    }
                    while (temp1 >= 0 || temp < totalCount);
                    if (chose)
                    {
                        // Decodes the chosen index back into one value per norm by dividing by
                        // each place value. For example, 36 with two 0..9 norms gives (3, 6).
                        int temp2 = map;
                        for (int j = 0; j < this.Norms.Count; j++)
                        {
                            int temp3 = 1;
                            for (int k = this.Norms.Count - 1; k > j; k--)
                            {
                                temp3 *= this._dataMap[k].Count;
                            }
                            actualDS[j] = this._dataMap[j][temp2 / temp3];
                            temp2 %= temp3;
                        }
                    }
                    else
                    {
                        throw new Exception("获取胆码/杀码时出错：GetDMSM");
                    }
                    usedMaps.Add(map);
                    dmsm.Add(actualDS);
                }
                else
                {
                    // Reached when DMSMCount is larger than the number of moduli.
                    throw new Exception("获取胆码/杀码时出错：GetDMSM");
                }
            }
            DMSMObject result = new DMSMObject();

            // Picks are sorted by the text ToSplitNumberString produces, using the digit count of
            // the largest MaxValue, so the output order follows the values, not the modulus order.
            dmsm = dmsm.OrderBy((x) => { return x.ToSplitNumberString(((int)this.Norms.Max((y) => y.MaxValue)).ToString().Length, ","); }).ToList();
            List<string> strs = new List<string>(dmsm.Count);
            for (int i = 0; i < dmsm.Count; i++)
            {
                strs.Add("");
            }
            // The digit count of the largest maximum chooses the layout. With single-digit norms,
            // each pick is written back to back and the picks are joined with ToSplitString and a
            // space. With wider norms, values are zero-padded and the picks are joined line by
            // line.
            int numberStringLength = this.Norms.Max((x) => x.MaxValue).ToString().Length;
            if (numberStringLength == 1)
            {
                for (int i = 0; i < this.Norms.Count; i++)
                {
                    // A norm's Map, when present, supplies display text in place of the number.
                    Dictionary<float, string> map = this.Norms[i].Map;
                    for (int j = 0; j < dmsm.Count; j++)
                    {
                        string dsStr = dmsm[j][i].ToString();
                        if (map != null)
                        {
                            map.TryGetValue(dmsm[j][i], out dsStr);
                        }
                        strs[j] = strs[j] + dsStr;
                    }
                }
                // ActualValue holds the sorted List<int[]>; CheckDMSMCorrection and
                // GetGroupExpression cast it back to that type.
                result.ActualValue = dmsm;
                result.PresentString = strs.ToSplitString(" ");
                result.QunFaString = result.PresentString;
            }
            else
            {
                // The D format zero-pads to the widest maximum; for example, 7 becomes "07" when
                // the largest maximum has two digits.
                string format = "D" + numberStringLength;
                for (int i = 0; i < this.Norms.Count; i++)
                {
                    Dictionary<float, string> map = this.Norms[i].Map;
                    for (int j = 0; j < dmsm.Count; j++)
                    {
                        string dsStr = dmsm[j][i].ToString(format);
                        if (map != null)
                        {
                            map.TryGetValue(dmsm[j][i], out dsStr);
                        }
                        if (i == 0)
                        {
                            strs[j] = strs[j] + dsStr;
                        }
                        else
                        {
                            strs[j] = strs[j] + " " + dsStr;
                        }
                    }
                }
                result.ActualValue = dmsm;
                result.PresentString = strs.ToSplitString("\r\n");
                result.QunFaString = result.PresentString;
            }
            return result;
        }

        /// <summary>
        /// flag becomes 1 when some pick matches every norm value of the draw exactly. For DSType
        /// DS a match scores int.MaxValue and a miss scores 0; for any other DSType the two scores
        /// are swapped. dmsm.ActualValue must be the List&lt;int[]&gt; made by GetDMSM.
        /// </summary>
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            ObjectResult result = new ObjectResult();
            int[] normValues = GetNormValue(data);
            List<int[]> dmsms = dmsm.ActualValue as List<int[]>;
            int flag = 0;
            foreach (int[] dms in dmsms)
            {
                // Stops scanning once a matching pick has been found.
                if (flag == 1)
                {
                    break;
                }
                int flag2 = 1;
                for (int k = 0; k < dms.Length; k++)
                {
                    if (dms[k] != normValues[k])
                    {
                        flag2 = -1;
                        break;
                    }
                }
                if (flag2 == 1)
                {
                    flag = 1;
                }
            }
            if (this.DSType == DMSMType.DS)
            {
                result.Result = flag == 1 ? int.MaxValue : 0;
            }
            else
            {
                result.Result = flag == 1 ? 0 : int.MaxValue;
            }
            // Data holds the draw text for the current play type, with spaces between numbers when
            // numbers are wider than one character.
            result.Data = GlobalManager.LotteryManager.GetDataStringForCurPlayType(data, GlobalManager.LotteryManager.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
            return result;
        }

        /// <summary>
        /// Builds 或(并(等于(norm,value),...),...) with one 并 group per pick. 或 is added only for two
        /// or more picks, and SM wraps the whole expression in 不(...). Example: one pick (3, 7)
        /// over norms A and B gives 并(等于(A,3),等于(B,7)).
        /// </summary>
        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<int[]> dmsms = dmsm.ActualValue as List<int[]>;
            StringBuilder rulesString = new StringBuilder();
            if (dmsms.Count > 1)
            {
                rulesString.Append("或(");
            }
            for (int i = 0; i < dmsms.Count; i++)
            {
                rulesString.Append("并(");
                for (int j = 0; j < this.Norms.Count; j++)
                {
                    rulesString.Append("等于(").Append(this.Norms[j].Name).Append(",").Append(dmsms[i][j]).Append("),");
                }
                // Drops the comma after the last 等于 term. The Remove after the loop drops the
                // comma after the last 并 group, so at least one pick is needed; with none, that
                // Remove throws ArgumentOutOfRangeException.
                rulesString.Remove(rulesString.Length - 1, 1);
                rulesString.Append(")");
                rulesString.Append(",");
            }
            rulesString.Remove(rulesString.Length - 1, 1);
            if (dmsms.Count > 1)
            {
                rulesString.Append(")");
            }
            if (this.DSType == DMSMType.SM)
            {
                rulesString.Insert(0, "不(");
                rulesString.Append(")");
            }
            return rulesString.ToString();
        }
        #endregion
        /// <summary>
        /// Compiles one NumberFunction per norm over a fresh shared variable array and a shared
        /// function table, then fills _dataMap. Bounds are cast to int, so a norm from 0 to 9
        /// yields [0, 1, ..., 9].
        /// </summary>
        private void Init()
        {
            _dataVaribles = GlobalManager.NormManager.NewBasicNormVariables();
            Dictionary<int, NumberFunction> functionTable = new Dictionary<int, NumberFunction>();
            this._functions = new NumberFunction[Norms.Count];
            for (int j = 0; j < this.Norms.Count; j++)
            {
                this._functions[j] = (NumberFunction.CreateFunction(GlobalManager.NormManager.GetActualExpression(this.Norms[j]), _dataVaribles, null, functionTable));
            }
            _dataMap = new List<List<int>>(Norms.Count);
            for (int i = 0; i < Norms.Count; i++)
            {
                int count = (int)Norms[i].MaxValue - (int)Norms[i].MinValue + 1;
                List<int> temp = new List<int>(count);
                for (int j = (int)Norms[i].MinValue; j <= Norms[i].MaxValue; j++)
                {
                    temp.Add(j);
                }
                _dataMap.Add(temp);
            }
        }

        /// <summary>
        /// Loads only the number positions of the current play type into the shared variables,
        /// evaluates each norm, then resets the functions and sets those variables back to null
        /// before returning.
        /// </summary>
        private int[] GetNormValue(LotteryData data)
        {
            if (_functions == null)
            {
                Init();
            }
            List<int> indexs = GlobalManager.LotteryManager.CurrentPlayType.NumberIndexs;
            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = data.Data[indexs[i]];
            }

            int[] normValue = new int[Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                float temp = _functions[i].GetData();
                // A NaN result falls back to the norm's MinValue; any other result is truncated to
                // int.
                if (float.IsNaN(temp))
                {
                    temp = this.Norms[i].MinValue;
                }
                normValue[i] = (int)temp;
            }
            foreach (NumberFunction function in this._functions)
            {
                function.ResetData();
            }
            for (int i = 0; i < indexs.Count; i++)
            {
                _dataVaribles[indexs[i]].Data = null;
            }
            return normValue;
        }

    }
}
