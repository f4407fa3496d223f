/*
 * Picks the values of one norm that have gone longest without appearing. GetDMSM walks back from
 * the given draw collecting distinct norm values in order of appearance, then reverses them so the
 * least recently seen comes first. It takes planParameter.DMSMCount of them and tops up a short
 * list with unseen values counting up from MinValue. When DataDuring is set, only values in it are
 * collected or added. The chosen values are then formatted, through Norm.Map when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public class Extend_YLHZPlan : Extend_BasicPlan
    {
        public Extend_YLHZPlan(LotteryDataNorm norm)
            : base(norm)
        {  
        }

        public override string DefaultGroup
        {
            get { return "遗漏回追系列"; }
        }

        public override DMSMObject GetDMSM(LotteryData data, PlanParameter planParameter)
        {
            if (planParameter == null)
            {
                // A null parameter falls back on CurParameterCopy.
                planParameter = this.CurParameterCopy;
            }
            var tempdata = data;
            var range = (int)(Norm.MaxValue - Norm.MinValue + 1);
            List<int> missingValue = new List<int>(range);
            List<int> resultList = new List<int>(planParameter.DMSMCount);
            DMSMObject reval;
            if (DataDuring == null)
            {

                // Stops once every value of the range has appeared or history ends; over 0..9 with
                // recent values 3,5,3,8 the list grows 3,5,8, and after reversing, the value last
                // seen furthest back leads.
                while (tempdata != null && missingValue.Count < range)
                {
                    var expectResult = GetNormValue(tempdata);
                    if (!missingValue.Contains(expectResult))
                    {
                        missingValue.Add(expectResult);
                    }
                    tempdata = (LotteryData)tempdata.PrevData;
                }
                missingValue.Reverse();
                if (missingValue.Count >= planParameter.DMSMCount)
                {
                    resultList.AddRange(missingValue.Take(planParameter.DMSMCount));
                }
                else
                {
                    resultList.AddRange(missingValue);
                }
                // Values never met in the walked history are added in ascending order until the
                // count is reached.
                if (resultList.Count < planParameter.DMSMCount)
                {
                    for (int i = (int)Norm.MinValue; i <= (int)Norm.MaxValue && resultList.Count < planParameter.DMSMCount; i++)
                    {
                        if (!resultList.Contains(i))
                        {
                            resultList.Add(i);
                        }
                    }
                }
            }
            else
            {
                // The target becomes the size of DataDuring, so the walk stops once every allowed
                // value has appeared.
                range = DataDuring.Count;
                while (tempdata != null && missingValue.Count < range)
                {
                    var expectResult = GetNormValue(tempdata);
                    if (!missingValue.Contains(expectResult) && DataDuring.Contains(expectResult))
                    {
                        missingValue.Add(expectResult);
                    }
                    tempdata = (LotteryData)tempdata.PrevData;
                }
                missingValue.Reverse();
                if (missingValue.Count >= planParameter.DMSMCount)
                {
                    resultList.AddRange(missingValue.Take(planParameter.DMSMCount));
                }
                else
                {
                    resultList.AddRange(missingValue);
                }
                if (resultList.Count < planParameter.DMSMCount)
                {
                    for (int i = (int)Norm.MinValue; i <= (int)Norm.MaxValue && resultList.Count < planParameter.DMSMCount; i++)
                    {
                        if (!resultList.Contains(i) && DataDuring.Contains(i))
                        {
                            resultList.Add(i);
                        }
                    }
                }
            }
            reval = new DMSMObject();

            int numLen;
            // Width is the character length of MaxValue's text, e.g. 2 for 12.
            numLen = Norm.MaxValue.ToString().Length;
            if (Norm.Map != null)
            {
                var map = Norm.Map;
                List<string> tempList = new List<string>(resultList.Count);
                foreach (var temp in resultList)
                {
                    // The Map is keyed by float, so the int is converted before the lookup. A
                    // missed lookup pads the key's own text instead.
                    float key = (float)temp;
                    string str = key.ToString();
                    if (map.TryGetValue(key, out str))
                    {
                        tempList.Add(str);
                    }
                    else
                    {
                        tempList.Add(key.ToString().PadLeft(numLen, '0'));
                    }
                }
                reval.PresentString = tempList.ToSplitString(" ");
                // QunFaString keeps the space separator only for multi-digit widths, so
                // single-digit values run together.
                reval.QunFaString = tempList.ToSplitString(numLen > 1 ? " " : "");
                reval.ValueList = tempList;
            }
            else
            {
                reval.PresentString = resultList.ToSplitNumberString(numLen, " ");
                reval.QunFaString = resultList.ToSplitNumberString(numLen, numLen > 1 ? " " : "");
                // ValueList pads each number with zeros, e.g. 7 becomes "07" at width 2.
                reval.ValueList = resultList.Select(x => x.ToString().PadLeft(numLen, '0')).ToList();
            }
            reval.ActualValue = resultList;
            return reval;
        }
    }
}
