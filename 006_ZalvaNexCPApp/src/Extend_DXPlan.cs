/*
 * Builds a candidate set of value combinations across several norms for a plan configured from
 * XML. GetDMSM walks back through earlier draws and evaluates every norm on each draw through
 * GetNormValue. It encodes each combination as one mixed-radix index to skip duplicates and keeps
 * only combinations that pass CheckInnerData. A short list is topped up by counting through all
 * combinations from the minimum values. The norm functions and per-norm value lists are built
 * lazily on the first evaluation and reused; CheckDMSMCorrection and GetGroupExpression read back
 * the int[] rows stored in ActualValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// The filtering mode set by LoadXml (IsAscending, IsDiff, or neither) decides which rows
    /// GetDMSM and CheckInnerData accept.
    /// </summary>
    public class Extend_DXPlan : ZalvaNex.NotifyPropertyChangedBase, IDataPlan
    {
        /// <summary>
        /// Group assigned by LoadXml when the configuration has no Group attribute.
        /// </summary>
        public const string DEFAULT_GROUPNAME = "历史回追大底系列";

        List<PlanParameter> _parameters = new List<PlanParameter>();
        /// <summary>
        /// Parameter set that GetDMSM falls back on when it is passed null.
        /// </summary>
        PlanParameter _curParameterCopy;
        /// <summary>
        /// Variables bound to a draw's raw numbers while the norm functions are evaluated; created
        /// in Init.
        /// </summary>
        DataVariable[] _dataVaribles;
        /// <summary>
        /// One compiled function per norm, in Norms order; null until the first GetNormValue call
        /// triggers Init.
        /// </summary>
        NumberFunction[] _functions;
        /// <summary>
        /// For each norm, every integer from MinValue to MaxValue in order; a value's position in
        /// its list is its digit in the mixed-radix index.
        /// </summary>
        List<List<int>> _dataMap;
        /// <summary>
        /// Product of the norm range sizes, e.g. two norms over 0..9 give 100.
        /// </summary>
        int _allZuhe;

        public Extend_DXPlan(IEnumerable<LotteryDataNorm> norms)
        {
            this.Norms = new List<LotteryDataNorm>(norms);
            var tempZuhe = 1;
            foreach (var temp in norms)
            {
                // Each range counts both ends, so MinValue 0 and MaxValue 9 contribute a factor of
                // 10.
                tempZuhe *= (int)(temp.MaxValue - temp.MinValue + 1);
            }
            _allZuhe = tempZuhe;
            this.MinDMSMCount = 1;
        }

        public bool IsCustomPlan
        {
            get
            {
                return true;
            }
        }

        public bool CanScreenDataDuring
        {
            get
            {
                return false;
            }
        }

        public List<int> DataDuring
        {
            get;
            set;
        }

        public Dictionary<int, string> SourceDataDuring
        {
            get;
            private set;
        }

        public int Index
        {
            get;
            set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Group
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            set;
        }

        public List<PlanParameter> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public PlanParameter CurParameterCopy
        {
            get
            {
                return _curParameterCopy;
            }
            set
            {
                // Assigning the same instance returns early, so no change notifications are raised
                // when nothing changed.
                if (object.ReferenceEquals(_curParameterCopy, value))
                {
                    return;
                }
                _curParameterCopy = value;
                this.RaisePropertyChanged("CurParameterCopy");
                // Listeners bound to the CurrentParameter name are told as well, since both names
                // are raised on each real change.
                this.RaisePropertyChanged("CurrentParameter");
            }
        }

        public List<LotteryDataNorm> Norms
        {
            get;
            private set;
        }

        public DMSMType DSType
        {
            get;
            private set;
        }

        public int MaxDMSMCount
        {
            get;
            private set;
        }

        public int MinDMSMCount
        {
            get;
            private set;
        }

        public int DefaultDSCount
        {
            get;
            private set;
        }

        public int DefaultCycle
        {
            get;
            private set;
        }

        public bool IsDiff
        {
            get;
            private set;
        }

        public bool IsAscending
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads plan settings from attributes; a null element leaves everything as it is, and a
        /// missing attribute either keeps the current value or takes the default assigned below.
        /// Non-numeric or non-boolean text throws from Convert.
        /// </summary>
        public void LoadXml(System.Xml.Linq.XElement config)
        {
            if (config == null)
            {
                return;
            }

            var tempAttri = config.Attribute("DSType");
            if (tempAttri != null)
            {
                this.DSType = (DMSMType)Convert.ToInt32(tempAttri.Value);
            }

            tempAttri = config.Attribute("Name");
            if (tempAttri != null)
            {
                this.Name = tempAttri.Value;
            }

            tempAttri = config.Attribute("Group");
            this.Group = tempAttri == null ? DEFAULT_GROUPNAME : tempAttri.Value;

            tempAttri = config.Attribute("Description");
            if (tempAttri != null)
            {
                this.Description = tempAttri.Value;
            }

            tempAttri = config.Attribute("DefaultDSCount");
            // Derived default when the attribute is absent, capped at 10; for example MaxDMSMCount
            // 26 gives (27 / 3) + 1 = 10. MaxDMSMCount is only read further down, so the derived
            // value is set again once it is known.
            this.DefaultDSCount = tempAttri == null ? Math.Min(10, (this.MaxDMSMCount + 1) / 3 + 1) : Convert.ToInt32(tempAttri.Value);

            tempAttri = config.Attribute("DefaultCycle");
            this.DefaultCycle = tempAttri == null ? 3 : Convert.ToInt32(tempAttri.Value);

            tempAttri = config.Attribute("Index");
            // Without an Index attribute the plan gets int.MaxValue.
            this.Index = tempAttri == null ? int.MaxValue : Convert.ToInt32(tempAttri.Value);

            tempAttri = config.Attribute("IsDiff");
            this.IsDiff = tempAttri == null ? false : Convert.ToBoolean(tempAttri.Value);

            tempAttri = config.Attribute("IsAscending");
            this.IsAscending = tempAttri == null ? false : Convert.ToBoolean(tempAttri.Value);

            tempAttri = config.Attribute("MaxDMSMCount");
            // For an ascending plan the maximum is never derived, so a missing MaxDMSMCount
            // attribute throws.
            if (this.IsAscending && tempAttri == null)
            {
                throw new System.Exception("递增型的单选计划配置需要指定最大定码个数！");
            }
            if (tempAttri != null)
            {
                this.MaxDMSMCount = Convert.ToInt32(tempAttri.Value);
            }
            else
            {
                // When all values must differ, each later norm loses one more choice: two norms
                // over 0..9 with empty FN give 10 × 9 = 90, so MaxDMSMCount is 89.
                if (IsDiff)
                {
                    double zuheDiff = 1;
                    for (int i = 0; i < Norms.Count; i++)
                    {
                        var temp = Norms[i];
                        zuheDiff *= (temp.MaxValue - temp.MinValue - temp.FN.Count + 1 - i);
                    }
                    this.MaxDMSMCount = (int)zuheDiff - 1;
                }
                else
                {
                    // Otherwise each norm's range shrinks by its FN count; two norms over 0..9
                    // with one FN value each give 9 × 9 = 81 and MaxDMSMCount 80.
                    var tempZuhe = 1;
                    foreach (var temp in Norms)
                    {
                        tempZuhe *= (int)(temp.MaxValue - temp.MinValue - temp.FN.Count + 1);
                    }
                    this.MaxDMSMCount = tempZuhe - 1;
                }
            }
            // Recomputes the derived default now that MaxDMSMCount is final; with 89 this gives
            // min(10, 90 / 3 + 1) = 10.
            if (config.Attribute("DefaultDSCount") == null)
            {
                this.DefaultDSCount = Math.Min(10, (this.MaxDMSMCount + 1) / 3 + 1);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        #region IDataPlan

        /// <summary>
        /// Returns planParameter.DMSMCount distinct combinations, first from history starting at
        /// the given draw and moving back, then by enumeration; it throws if the enumeration wraps
        /// past the last combination before the list is full.
        /// </summary>
        public DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            if (planParameter == null)
            {
                planParameter = this.CurParameterCopy;
            }
            var tempData = data;
            var resultList = new List<int[]>(planParameter.DMSMCount);
            List<int> dataStack = new List<int>();

            // Walks back through PrevData until the list is full or history ends.
            while (tempData != null && resultList.Count < planParameter.DMSMCount)
            {
                var expectResult = GetNormValue(tempData);
                int nExpectResult = 0;
                // Encodes the row as a mixed-radix number whose digit for each norm is the value's
                // position in _dataMap; with three norms over 0..9, (3,5,7) becomes 3 × 100 + 5 ×
                // 10 + 7 = 357.
                for (int i = 0; i < Norms.Count; i++)
                {
                    int removescalar = 1;
                    for (int j = Norms.Count - 1; j > i; j--)
                    {
                        removescalar *= _dataMap[j].Count;
                    }
                    nExpectResult += (_dataMap[i].IndexOf(expectResult[i])) * removescalar;
                }
                // Only rows passing the filter and not already present are kept, so a combination
                // repeated in history is counted once.
                if (CheckInnerData(expectResult) && !dataStack.Contains(nExpectResult))
                {
                    dataStack.Add(nExpectResult);
                    resultList.Add(expectResult);
                }
                tempData = (LotteryData)tempData.PrevData;
            }
            List<int> startVal = null;
            // startVal is only needed for the fill-up phase and begins at every norm's MinValue.
            if (resultList.Count < planParameter.DMSMCount)
            {
                startVal = new List<int>();
                for (int i = 0; i < Norms.Count; i++)
                {
                    startVal.Add((int)Norms[i].MinValue);
                }
            }
            // Enumerates combinations in odometer order, adding each one that passes the same
            // filter and duplicate check as the history phase.
            while (resultList.Count < planParameter.DMSMCount)
            {
                var temp = new int[Norms.Count];
                int ntemp = 0;
                for (int i = 0; i < Norms.Count; i++)
                {
                    temp[i] = startVal[i];
                    var removescalar = 1;
                    for (int j = Norms.Count - 1; j > i; j--)
                    {
                        removescalar *= _dataMap[j].Count;
                    }
                    ntemp += (_dataMap[i].IndexOf(temp[i])) * removescalar;
                }
                if (CheckInnerData(temp) && !dataStack.Contains(ntemp))
                {
                    dataStack.Add(ntemp);
                    resultList.Add(temp);
                }

                // Advances the odometer: the last norm increments first, and a norm at MaxValue
                // resets to MinValue and carries leftwards, so (0,9) over 0..9 becomes (1,0).
                int resultFlag = 1;
                for (int i = Norms.Count - 1; i >= 0; i--)
                {
                    if (startVal[i] < Norms[i].MaxValue)
                    {
                        startVal[i]++;
                        resultFlag = 1;
                        break;
                    }
                    else
                    {
                        startVal[i] = (int)Norms[i].MinValue;
                        resultFlag = 0;
                    }
                }
                // resultFlag stays 0 only when every norm was at MaxValue, meaning the counter
                // wrapped after the last combination, so no further row can be found.
                if (resultFlag == 0)
                {
                    throw new System.Exception("扩展大底计划异常！");
                }
            }

            DMSMObject tempDMSM = new DMSMObject();
            tempDMSM.ValueList = new List<string>();
            List<string> tempGroup;
            int minLen;
            // Sorts the rows by the text ToSplitNumberString gives them, using the character
            // length of the largest MaxValue as its width.
            resultList = resultList.OrderBy(x => x.ToSplitNumberString(((int)Norms.Max(
                                delegate (LotteryDataNorm y)
                                {
                                    return y.MaxValue;
                                })).ToString().Length, ",")).ToList();
            // One string per row; each norm's value is appended to it in turn.
            tempGroup = new List<string>(resultList.Count);
            for (int i = 0; i < resultList.Count; i++)
            {
                tempGroup.Add(string.Empty);
            }
            double MaxValue = this.Norms.Max(
                                delegate(LotteryDataNorm x)
                                {
                                    return x.MaxValue;
                                }
                            );
            // Width is the character length of the largest MaxValue's text: 9 gives 1, 12 gives 2.
            minLen = MaxValue.ToString().Length;
            // Single-digit values are written plainly; a norm's Map, when it has an entry for the
            // value, replaces the number with the mapped text.
            if (minLen == 1)
            {
                for (int i = 0; i < this.Norms.Count; i++)
                {
                    var norm = Norms[i];
                    var fsMap = norm.Map;
                    // ValueList is filled norm by norm, so it holds every row's first value, then
                    // every row's second value; rows (1,2) and (3,4) give ValueList 1,3,2,4 and
                    // row strings "12" and "34".
                    for (int j = 0; j < resultList.Count; j++)
                    {
                        var temp = resultList[j][i].ToString();
                        string mapped;
                        if (fsMap != null && fsMap.TryGetValue(resultList[j][i], out mapped))
                        {
                            temp = mapped;
                        }
                        tempGroup[j] += temp;
                        tempDMSM.ValueList.Add(temp);
                    }
                }

                tempDMSM.ActualValue = resultList;
                tempDMSM.PresentString = tempGroup.ToSplitString(" ");
                tempDMSM.QunFaString = tempDMSM.PresentString;
            }
            else
            {
                // Wider values are zero-padded with a D format, e.g. 5 becomes "05" when the width
                // is 2.
                string formatStr = "D" + minLen;
                for (int i = 0; i < this.Norms.Count; i++)
                {
                    var norm = Norms[i];
                    var fsMap = norm.Map;
                    for (int j = 0; j < resultList.Count; j++)
                    {
                        var temp = resultList[j][i].ToString(formatStr);
                        string mapped;
                        if (fsMap != null && fsMap.TryGetValue(resultList[j][i], out mapped))
                        {
                            temp = mapped;
                        }
                        tempGroup[j] += temp;
                        tempDMSM.ValueList.Add(temp);
                    }
                }
                tempDMSM.ActualValue = resultList;
                tempDMSM.PresentString = tempGroup.ToSplitString(" ");
                tempDMSM.QunFaString = tempDMSM.PresentString;
            }
            return tempDMSM;
        }

        /// <summary>
        /// Decodes a mixed-radix index back into its row and filters it; the inverse of the
        /// encoding in GetDMSM, so 357 over three 0..9 norms gives (3,5,7).
        /// </summary>
        private bool CheckInnerData(int nIndex)
        {
            int index = nIndex;
            var temp = new int[this.Norms.Count];
            for (int i = 0; i < this.Norms.Count; i++)
            {
                int removescalar = 1;
                for (int j = Norms.Count - 1; j > i; j--)
                {
                    removescalar *= _dataMap[j].Count;
                }
                temp[i] = _dataMap[i][index / removescalar];
                index = index % removescalar;
            }
            return CheckInnerData(temp);
        }

        /// <summary>
        /// The modes are exclusive and checked in order: IsAscending wins over IsDiff, and FN
        /// exclusion applies only when neither is set.
        /// </summary>
        private bool CheckInnerData(int[] numberItem)
        {
            if (IsAscending)
            {
                // Values must strictly increase: (1,3,5) passes, (1,1,2) fails.
                for (int i = 0; i < numberItem.Length; i++)
                {
                    if (i == 0)
                    { continue; }
                    else if (numberItem[i] <= numberItem[i - 1])
                    {
                        return false;
                    }
                }
                return true;
            }
            else if (IsDiff)
            {
                // Every value must be distinct across the norms.
                List<int> tempList = new List<int>();
                foreach (var temp in numberItem)
                {
                    if (tempList.Contains(temp))
                    {
                        return false;
                    }
                    else
                    {
                        tempList.Add(temp);
                    }
                }
                return true;
            }
            else
            {
                // Each value must be absent from its own norm's FN list.
                for (int i = 0; i < numberItem.Length; i++)
                {
                    var norm = this.Norms[i];
                    if (norm.FN.Contains(numberItem[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Evaluates the draw's norms and looks for an identical row in the plan's ActualValue; the
        /// first full match stops the search.
        /// </summary>
        public ObjectResult CheckDMSMCorrection(LotteryData data, DMSMObject dmsm)
        {
            var tag = GetNormValue(data);
            ObjectResult reval = new ObjectResult(0);
            var exprList = dmsm.ActualValue as List<int[]>;
            int findFlag = 0;
            foreach (var r in exprList)
            {
                if (findFlag == 1)
                {
                    break;
                }
                int flag = 1;
                for (int i = 0; i < r.Length; i++)
                {
                    if (r[i] != tag[i])
                    {
                        flag = -1;
                        break;
                    }
                }
                if (flag == 1)
                {
                    flag = 1;
                    findFlag = 1;
                    break;
                }
            }
            // For a DS plan a match scores int.MaxValue and a miss 0; for any other type the
            // scores are swapped.
            if (this.DSType == DMSMType.DS)
            {
                reval.Result = (findFlag == 1 ? int.MaxValue : 0);
            }
            else
            {
                reval.Result = (findFlag == 1 ? 0 : int.MaxValue);
            }

            // The draw's numbers are shown at the lottery's number width with spaces when that
            // width exceeds one character, otherwise run together.
            if (CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1)
            {
                reval.Data = data.Data.Select(x => x.Value).ToSplitNumberString(CoreApp.Current.CurrentLotteryInfo.NumberStringLen, " ");
            }
            else
            {
                reval.Data = data.Data.ToSplitString("");
            }

            return reval;
        }

        /// <summary>
        /// Renders the rows as a nested expression: each row is 并(...) over 等于(norm name,value)
        /// terms, several rows are wrapped in 或(...), and an SM plan is wrapped in 不(...). Rows
        /// (1,2),(3,4) over norms A and B give 或(并(等于(A,1),等于(B,2)),并(等于(A,3),等于(B,4))).
        /// </summary>
        public string GetGroupExpression(DMSMObject dmsm)
        {
            var exprList = dmsm.ActualValue as List<int[]>;
            var tempBuilder = new StringBuilder();
            if (exprList.Count > 1)
            {
                tempBuilder.Append("或(");
            }
            for (int i = 0; i < exprList.Count; i++)
            {
                tempBuilder.Append("并(");
                for (int j = 0; j < Norms.Count; j++)
                {
                    tempBuilder.Append("等于(").Append(Norms[j].Name).Append(",").Append(exprList[i][j]).Append("),");
                }
                // Drops the comma after the row's last term.
                tempBuilder.Remove(tempBuilder.Length - 1, 1);
                tempBuilder.Append(")");
                tempBuilder.Append(",");
            }
            // Drops the comma after the last row.
            tempBuilder.Remove(tempBuilder.Length - 1, 1);
            if (exprList.Count > 1)
            {
                tempBuilder.Append(")");
            }
            if (this.DSType == DMSMType.SM)
            {
                tempBuilder.Insert(0, "不(");
                tempBuilder.Append(")");
            }
            return tempBuilder.ToString();
        }

        #endregion

        /// <summary>
        /// Compiles one function per norm from its actual expression, all sharing the basic
        /// variables and one symbol table, then lists each norm's integer values for the radix
        /// encoding.
        /// </summary>
        void Init()
        {
            _dataVaribles = CoreApp.Current.CurrentClient.NormManager.NewBasicNormVariables();
            Dictionary<string, NumberFunction> symbolTable = new Dictionary<string, NumberFunction>();
            _functions = new NumberFunction[Norms.Count];
            for (int i = 0; i < Norms.Count; i++)
            {
                _functions[i] = NumberFunction.CreateFunction(CoreApp.Current.CurrentClient.NormManager.GetActualExpression(Norms[i]), _dataVaribles, null, symbolTable);
            }

            _dataMap = new List<List<int>>(Norms.Count);
            for (int i = 0; i < Norms.Count; i++)
            {
                List<int> vals = new List<int>((int)Norms[i].MaxValue - (int)Norms[i].MinValue + 1);
                for (int j = (int)Norms[i].MinValue; j <= (int)Norms[i].MaxValue; j++)
                {
                    vals.Add(j);
                }
                _dataMap.Add(vals);
            }
        }

        /// <summary>
        /// Evaluates every norm on one draw: binds the variables to data.Data, reads each function,
        /// then resets the functions and clears the variables so the next call starts fresh.
        /// </summary>
        int[] GetNormValue(LotteryData data)
        {
            // Initialization happens lazily here on the first call.
            if (_functions == null)
            {
                Init();
            }
            for (int i = 0; i < _dataVaribles.Length; i++)
            {
                // Variable i takes data.Data[i], so the draw needs at least as many entries as
                // there are variables.
                _dataVaribles[i].Data = data.Data[i];
            }
            var values = new int[this.Norms.Count];
            for (int i = 0; i < _functions.Length; i++)
            {
                var d = _functions[i].GetData();
                // A NaN result falls back to the norm's MinValue; other results are truncated by
                // the int cast, e.g. 3.7 becomes 3.
                if (float.IsNaN(d))
                {
                    d = this.Norms[i].MinValue;
                }
                values[i] = (int)d;
            }
            foreach (var t in _functions)
            {
                t.ResetData();
            }
            foreach (var t in _dataVaribles)
            {
                t.Data = null;
            }
            return values;
        }
    }
}
