/*
 * Builds pick/kill number sets from a fixed list of norms, each covering an integer range
 * MinValue..MaxValue, and checks them against drawn data. LoadXml sets names, defaults and
 * MaxDMSMCount from XML attributes. GetDMSM asks the plan parameter for one value per norm for
 * each requested item. It encodes each combination as a mixed-radix index so that a rejected or
 * repeated combination can be swapped for the nearest valid, unused one. CheckDMSMCorrection and
 * GetGroupExpression take the object GetDMSM returns and score it or turn it into an expression.
 * GetNormValue lazily runs Init on first use, then evaluates each norm's expression for one data
 * row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public class ExtendNormPlan : NotifyPropertyChangedBase, IDataPlan
    {
        public const string DEFAULT_GROUPNAME = "直选大底系列";

        /// <summary>
        /// Copies the norms and multiplies their range sizes into _allZuhe, which is the number of
        /// distinct value combinations across all norms.
        /// </summary>
        public ExtendNormPlan(IEnumerable<LotteryDataNorm> norms)
        {
            Norms = new List<LotteryDataNorm>(norms);
            int number = 1;
            foreach (var item in norms)
            {
                number = number * (int)(item.MaxValue - item.MinValue + 1);
            }
            // For example, three norms each 0..9 give 10*10*10 = 1000, and for them the valid
            // combination indexes are 0..999.
            _allZuhe = number;
            MinDMSMCount = 1;
        }

        public bool IsCustomPlan
        {
            get { return false; }
        }
        public bool CanScreenDataDuring
        {
            get { return false; }
        }

        /// <summary>
        /// Each entry of _dataMap lists every integer of one norm's range in ascending order, so a
        /// value's position in it is that norm's digit in the combination index.
        /// </summary>
        private List<PlanParameter> _parameters = new List<PlanParameter>();
        private PlanParameter _curParameterCopy;
        private DataVariable[] _dataVaribles;
        private NumberFunction[] _functions;
        private List<List<int>> _dataMap;
        private int _allZuhe;

        #region IDataPlan 成员

        public List<int> DataDuring { get; set; }

        public Dictionary<int, string> SourceDataDuring { get; private set; }

        public int Index { get; set; }

        public string Name { get; private set; }
        public string Group { get; private set; }
        public string Description
        {
            get;
            set;
        }

        public List<PlanParameter> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Raises change notifications for both CurParameterCopy and CurrentParameter, and does so
        /// only when the reference actually changes.
        /// </summary>
        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            set
            {
                if (_curParameterCopy == value) return;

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

        public bool IsDiff { get; private set; }
        public bool IsAscending { get; private set; }

        /// <summary>
        /// A null config leaves every property unchanged. Missing attributes fall back to defaults:
        /// Group uses DEFAULT_GROUPNAME, DefaultCycle 3, Index int.MaxValue, and IsDiff and
        /// IsAscending false.
        /// </summary>
        public void LoadXml(XElement config)
        {
            if (config == null)
                return;
            var att = config.Attribute("DSType");
            if (att != null)
                DSType = (DMSMType)Convert.ToInt32(att.Value);

            att = config.Attribute("Name");
            if (att != null)
                Name = att.Value;

            att = config.Attribute("Group");
            Group = att != null ? att.Value : DEFAULT_GROUPNAME;
            att = config.Attribute("Description");
            if (att != null)
                Description = att.Value;

            att = config.Attribute("DefaultDSCount");
            // When the attribute is absent this default is provisional; it is computed again below
            // once MaxDMSMCount has been read.
            DefaultDSCount = att != null ? Convert.ToInt32(att.Value) : Math.Min(10, (MaxDMSMCount + 1) / 3 + 1);

            att = config.Attribute("DefaultCycle");
            DefaultCycle = att != null ? Convert.ToInt32(att.Value) : 3;

            att = config.Attribute("Index");
            Index = att != null ? Convert.ToInt32(att.Value) : int.MaxValue;

            att = config.Attribute("IsDiff");
            IsDiff = att != null ? Convert.ToBoolean(att.Value) : false;
            att = config.Attribute("IsAscending");
            IsAscending = att != null ? Convert.ToBoolean(att.Value) : false;

            att = config.Attribute("MaxDMSMCount");
            // An ascending plan has no formula for its maximum count here, so it must state
            // MaxDMSMCount in the XML or loading throws.
            if (IsAscending && att == null)
            {
                throw new Exception("递增型的单选计划配置需要指定最大定码个数！");
            }

            //计算允许的最大定胆个数
            if (att != null)
                MaxDMSMCount = Convert.ToInt32(att.Value);
            else if (IsDiff)
            {
                // For distinct-value plans each later norm has one fewer choice. Three norms 0..9
                // with empty FN give 10*9*8 = 720, so MaxDMSMCount is 719.
                double number = 1;
                for (int i = 0; i < Norms.Count; i++)
                {
                    LotteryDataNorm item = Norms[i];
                    number *= (item.MaxValue - item.MinValue - item.FN.Count + 1) - i;
                }

                MaxDMSMCount = ((int)number) - 1;
            }
            else
            {
                // Each norm's range size minus its excluded FN values is multiplied together.
                // Three norms 0..9 with empty FN give 1000, so MaxDMSMCount is 999.
                int number = 1;
                foreach (var item in Norms)
                {
                    number *= (int)(item.MaxValue - item.MinValue - item.FN.Count + 1);
                }

                MaxDMSMCount = number - 1;
            }

            // Uses the final MaxDMSMCount: 999 gives Math.Min(10, 1000/3+1) = 10, and 8 gives
            // 9/3+1 = 4.
            if (config.Attribute("DefaultDSCount") == null)
                DefaultDSCount = Math.Min(10, (MaxDMSMCount + 1) / 3 + 1);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A null planParameter falls back to CurParameterCopy. For each of DMSMCount items, one
        /// value per norm comes from GetNextValue, seeded by the absolute norm value of this data
        /// row and the term. The items are then made unique and valid, sorted, and formatted.
        /// </summary>
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            if (planParameter == null)
                planParameter = CurParameterCopy;
            int[] normValue = GetNormValue(data);
            int modulusLength = planParameter.Modulus.Length;

            float tmpAllZuhe = _allZuhe;
            List<int[]> itemValues = new List<int[]>(planParameter.DMSMCount);
            List<int> itemIndexValues = new List<int>();
            for (int i = 0; i < planParameter.DMSMCount; i++)
            {
                int[] tmpItems = new int[Norms.Count];
                int nIndex = 0;
                for (int j = 0; j < Norms.Count; j++)
                {
                    normValue[j] = Math.Abs(normValue[j]);
                    int tmpValue = planParameter.GetNextValue(i, normValue[j], data.Term, (int)Norms[j].MinValue, (int)Norms[j].MaxValue);
                    tmpItems[j] = tmpValue;

                     // The index is mixed-radix, with the last norm as the lowest digit. With
                     // three 0..9 norms, values (3,5,7) give 3*100 + 5*10 + 7 = 357.
                     int acc = 1;
                     for (int m = Norms.Count - 1; m > j; m--)
                     {
                         acc *= _dataMap[m].Count;
                     }
                     nIndex += _dataMap[j].IndexOf(tmpItems[j]) * acc;
                }

                bool find = false;
                // A combination that fails CheckInnerData or matches an earlier item's index is
                // replaced by the nearest acceptable index, searching outward.
                if (CheckInnerData(tmpItems) == false || itemIndexValues.Contains(nIndex))
                {
                    // The search tests indexes in the order nIndex, nIndex-1, nIndex+1, nIndex-2
                    // and so on. It skips sides that leave 0..tmpAllZuhe-1 and throws once both
                    // sides run out.
                    int j = nIndex, upindex = j - 1;
                    while (true)
                    {
                        if (j < tmpAllZuhe && (itemIndexValues.Contains(j) == false && CheckInnerData(j))) { find = true; nIndex = j; break; }
                        j++;
                        if (upindex >= 0 && (itemIndexValues.Contains(upindex) == false && CheckInnerData(upindex))) { find = true; nIndex = upindex; break; }
                        upindex--;
                        if (upindex < 0 && j >= tmpAllZuhe)
                        {
                            throw new Exception("获取胆码/杀码时出错：GetDMSM");
                        }
                    }
                }
                // Decodes the replacement index back into per-norm values. With three 0..9 norms,
                // 358 becomes 358/100=3, remainder 58; 58/10=5, remainder 8; so (3,5,8).
                if (find)
                {
                    int number = nIndex;
                    for (int j = 0; j < Norms.Count; j++)
                    {
                        int acc = 1;
                        for (int m = Norms.Count - 1; m > j; m--)
                        {
                            acc *= _dataMap[m].Count;
                        }
                        tmpItems[j] = _dataMap[j][number / acc];
                        number = number % acc;
                    }
                }

                itemIndexValues.Add(nIndex);
                itemValues.Add(tmpItems);
            }

            DMSMObject obj = new DMSMObject();
            obj.ValueList = new List<string>();
            // Orders items by the string ToSplitNumberString builds from their values, using the
            // digit width of the largest MaxValue, so the sort is by string, not by number.
            itemValues = itemValues.OrderBy(x => x.ToSplitNumberString(((int)Norms.Max(y => y.MaxValue)).ToString().Length, ",")).ToList();
            List<string> strDSMs = new List<string>(itemValues.Count);
            for (int i = 0; i < itemValues.Count; i++)
                strDSMs.Add("");
            int strLen = Norms.Max(y => y.MaxValue).ToString().Length;
            // Single-digit norms print values plainly. Otherwise values are zero-padded, so with
            // strLen 2 a 7 prints as "07". A norm's Map entry, if present, replaces the printed
            // value.
            if (strLen == 1)
            {
                for (int c = 0; c < Norms.Count; c++)
                {
                    var dics = Norms[c].Map;
                    for (int i = 0; i < itemValues.Count; i++)
                    {
                        string str = itemValues[i][c].ToString();
                        string mapStr;
                        if (dics != null && dics.TryGetValue(itemValues[i][c], out mapStr))
                            str = mapStr;
                        strDSMs[i] += str;
                        // ValueList is filled norm by norm, so all items' first-norm strings come
                        // before any second-norm strings.
                        obj.ValueList.Add(str);
                    }
                }

                obj.ActualValue = itemValues;
                // Each item's norm strings are concatenated with no separator, and items are
                // joined with spaces. QunFaString is identical to PresentString.
                obj.PresentString = strDSMs.ToSplitString((" "));
                obj.QunFaString = obj.PresentString;
            }
            else
            {
                var numberFromatStr = "D" + strLen.ToString();
                for (int c = 0; c < Norms.Count; c++)
                {
                    var dics = Norms[c].Map;
                    for (int i = 0; i < itemValues.Count; i++)
                    {
                        string str = itemValues[i][c].ToString(numberFromatStr);
                        string mapStr;
                        if (dics != null && dics.TryGetValue(itemValues[i][c], out mapStr))
                            str = mapStr;
                        strDSMs[i] += str;
                        obj.ValueList.Add(str);
                    }
                }

                obj.ActualValue = itemValues;
                obj.PresentString = strDSMs.ToSplitString((" "));
                obj.QunFaString = obj.PresentString;
            }
            return obj;
        }

        /// <summary>
        /// Decodes a combination index into per-norm values the same way GetDMSM does, then applies
        /// the array check.
        /// </summary>
        private bool CheckInnerData(int nIndex)
        {
            int number = nIndex;
            int[] numberItem = new int[Norms.Count];
            for (int i = 0; i < Norms.Count; i++)
            {
                int acc = 1;
                for (int j = Norms.Count - 1; j > i; j--)
                {
                    acc *= _dataMap[j].Count;
                }
                numberItem[i] = _dataMap[i][number / acc];
                number = number % acc;
            }
            return CheckInnerData(numberItem);
        }

        /// <summary>
        /// Only one rule applies: ascending plans need strictly increasing values, distinct-value
        /// plans need no repeats, and any other plan rejects a value listed in its norm's FN. The
        /// FN check runs only in that last case.
        /// </summary>
        private bool CheckInnerData(int[] numberItem)
        {
            if (IsAscending)
            {
                for (int i = 0; i < numberItem.Length; i++)
                {
                    if (i != 0 && numberItem[i] <= numberItem[i - 1])
                        return false;
                }
                return true;
            }
            if (IsDiff)
            {
                List<int> vList = new List<int>();
                foreach (var item in numberItem)
                {
                    if (vList.Contains(item))
                        return false;
                    vList.Add(item);
                }
                return true;
            }
            else
            {
                for (int i = 0; i < numberItem.Length; i++)
                {
                    if (Norms[i].FN.Contains(numberItem[i]))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Tests whether the row's norm values exactly equal any item, stopping at the first match.
        /// </summary>
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            int[] normValue = GetNormValue(data);
            ObjectResult result = new ObjectResult(0, null, null);
            var dmsms = dmsm.ActualValue as List<int[]>;
            int iCrt = 0;
            foreach (var item in dmsms)
            {
                if (iCrt == 1)
                    break;
                int flag = 1;
                for (int i = 0; i < item.Length; i++)
                {
                    if (item[i] != normValue[i])
                    {
                        flag = -1;
                        break;
                    }
                }

                if (flag == 1)
                    iCrt = 1;
            }
            // For a pick set (DM) a hit scores int.MaxValue and a miss 0. A kill set (SM) scores
            // the reverse.
            if (DSType == DMSMType.DM)
                result.Result = iCrt == 1 ? int.MaxValue : 0;
            else
                result.Result = iCrt == 1 ? 0 : int.MaxValue;

            // The row's numbers are shown zero-padded with spaces when the current lottery uses
            // multi-digit numbers, and concatenated otherwise.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
                result.Data = data.Data.Select(x => x.Value).ToSplitNumberString(
                    CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            else
                result.Data = data.Data.ToSplitString("");
            return result;
        }

        /// <summary>
        /// Builds one clause per item that ANDs a 等于(norm name,value) test for every norm. The
        /// clauses are wrapped in 或( ) only when there is more than one item. For example, one item
        /// on norms A and B gives 并(等于(A,1),等于(B,2)). Kill sets are wrapped in 不( ).
        /// </summary>
        public string GetGroupExpression(DMSMObject dmsm)
        {
            List<int[]> values = dmsm.ActualValue as List<int[]>;
            StringBuilder sb = new StringBuilder();
            if (values.Count > 1)
                sb.Append("或(");
            for (int i = 0; i < values.Count; i++)
            {
                sb.Append("并(");
                for (int j = 0; j < Norms.Count; j++)
                {
                    sb.Append("等于(").Append(Norms[j].Name).Append(",").Append(values[i][j]).Append("),");
                }
                // Drops the trailing comma after the last 等于 term. The later Remove drops the
                // comma after the last clause.
                sb.Remove(sb.Length - 1, 1);
                sb.Append(")");
                sb.Append(",");
            }
            sb.Remove(sb.Length - 1, 1);
            if (values.Count > 1)
                sb.Append(")");
            if (DSType == DMSMType.SM)
            {
                sb.Insert(0, "不(");
                sb.Append(")");
            }
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Creates the basic data variables and compiles each norm's expression against them,
        /// sharing one cache across norms. It also fills _dataMap.
        /// </summary>
        private void Init()
        {
            _dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
            Dictionary<string, NumberFunction> varCache = new Dictionary<string, NumberFunction>();
            _functions = new NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++)
            {
                _functions[i] = NumberFunction.CreateFunction(
                    CoreApp.Current.CurrentClient.NormManager.GetActualExpression(Norms[i]),
                    _dataVaribles, null, varCache);
            }
            _dataMap = new List<List<int>>(Norms.Count);
            for (int i = 0; i < Norms.Count; i++)
            {
                List<int> list = new List<int>((int)Norms[i].MaxValue - (int)Norms[i].MinValue + 1);
                for (int j = (int)Norms[i].MinValue; j <= (int)Norms[i].MaxValue; j++)
                {
                    list.Add(j);
                }
                _dataMap.Add(list);
            }
        }

        /// <summary>
        /// Binds the row's numbers to the variables, evaluates each norm, and truncates the result
        /// to int. A NaN result becomes the norm's MinValue.
        /// </summary>
        private int[] GetNormValue(LotteryData data)
        {
            if(_functions == null)
                Init();
            for (int i = 0; i < _dataVaribles.Length; i++)
            {
                _dataVaribles[i].Data = data.Data[i];
            }
            int[] laston = new int[Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                float v = _functions[i].GetData();
                if (float.IsNaN(v))
                    v = Norms[i].MinValue;
                laston[i] = (int)v;
            }
            // Resets the functions and detaches the row data so the next call starts from a clean
            // state.
            foreach (var item in _functions)
            {
                item.ResetData();
            }
            foreach (var item in _dataVaribles)
            {
                item.Data = null;
            }
            return laston;
        }
    }
}
