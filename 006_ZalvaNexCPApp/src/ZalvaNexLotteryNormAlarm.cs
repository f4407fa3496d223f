/*
 * Supports alarms over LotteryDataNorm indicators. NormComparer sorts norms by group rank and then
 * by index. AlarmNormGroup bundles norms with Yilou and Series thresholds and switches to enable
 * each check, and AlarmInfo formats one triggered alarm. A group is saved to XML by norm name
 * only. LoadXml rebuilds it by resolving those names against a supplied norm list, so that list
 * must hold every named norm for loading to succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public class NormComparer : IComparer<LotteryDataNorm>
    {
        /// <summary>
        /// A shared stateless instance, so callers can sort without creating a comparer.
        /// </summary>
        public static NormComparer Default { get { return _default; } }

        private static NormComparer _default = new NormComparer();

        #region IComparer<LotteryDataNorm> 成员

        /// <summary>
        /// Groups listed in CoreNormManager.GroupIndex come first, ordered by their rank. Unlisted
        /// groups follow: the "自定义系列" group goes after the other unlisted ones, and the rest are
        /// ordered by String.Compare. Norms in the same group are ordered by Index.
        /// </summary>
        public int Compare(LotteryDataNorm x, LotteryDataNorm y)
        {
            if (x.Group != y.Group)
            {
                Int32 xInt = -1; Int32 yInt = -1;
                Boolean sameGroupx = CoreNormManager.GroupIndex.TryGetValue(x.Group, out xInt);
                Boolean sameGroupy = CoreNormManager.GroupIndex.TryGetValue(y.Group, out yInt);
                if (sameGroupx && sameGroupy)
                {
                    if (xInt >= yInt)
                        return 1;
                    else
                        return -1;
                }
                else if (sameGroupx)
                    return -1;
                else if (sameGroupy)
                    return 1;
                else if (x.Group == "自定义系列")
                    return 1;
                else if (y.Group == "自定义系列")
                    return -1;
                else
                    return String.Compare(x.Group, y.Group);
            }
            else
            {
                if (x.Index < y.Index)
                    return -1;
                else if (x.Index > y.Index)
                    return 1;
                else
                    return 0;
            }
        }

        #endregion
    }

    public class AlarmNormGroup
    {
        public AlarmNormGroup()
        {
            this.Norms = new List<LotteryDataNorm>();
            this.CheckYilou = true;
            this.CheckSeries = true;
        }

        /// <summary>
        /// Creates a one-norm group named after the norm plus a fixed suffix. Both checks start
        /// enabled, while the thresholds stay 0 until set or computed by InitYilouAndSeries.
        /// </summary>
        public AlarmNormGroup(LotteryDataNorm norm)
        {
            this.GroupName = norm.Name + "警报";
            this.Norms = new List<LotteryDataNorm>();
            this.Norms.Add(norm);
            this.CheckYilou = true;
            this.CheckSeries = true;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public String GroupName { get; set; }
        /// <summary>
        /// DMSM算法
        /// </summary>
        public List<LotteryDataNorm> Norms { get; private set; }
        /// <summary>
        /// 是否监控遗漏进度
        /// </summary>
        public Boolean CheckYilou { get; set; }
        /// <summary>
        /// 是否监控连出进度
        /// </summary>
        public Boolean CheckSeries { get; set; }
        /// <summary>
        /// 遗漏进度
        /// </summary>
        public Int32 Yilou { get; set; }
        /// <summary>
        /// 连出进度
        /// </summary>
        public Int32 Series { get; set; }

        /// <summary>
        /// Writes the settings as attributes and each norm as a Norm element holding only its Name,
        /// which LoadXml later maps back to objects.
        /// </summary>
        public XElement ToXml()
        {
            var result = new XElement("AlarmNormGroup",
                                      new XAttribute("GroupName", this.GroupName),
                                      new XAttribute("CheckYilou", this.CheckYilou),
                                      new XAttribute("CheckSeries", this.CheckSeries),
                                      new XAttribute("Yilou", this.Yilou),
                                      new XAttribute("Series", this.Series)
                                      );

            foreach (var item in this.Norms)
                result.Add(new XElement("Norm", item.Name)
                    );

            return result;
        }

        /// <summary>
        /// Attributes are parsed before norms are resolved, and a missing attribute makes .Value
        /// throw. At the first Norm name not found in normList, it returns false. The attributes
        /// have already been overwritten by then, and Norms holds only the names matched so far.
        /// </summary>
        public Boolean LoadXml(XElement config, List<LotteryDataNorm> normList)
        {
            this.Norms.Clear();

            this.GroupName = config.Attribute("GroupName").Value;
            this.CheckYilou = Convert.ToBoolean(config.Attribute("CheckYilou").Value);
            this.CheckSeries = Convert.ToBoolean(config.Attribute("CheckSeries").Value);
            this.Yilou = Convert.ToInt32(config.Attribute("Yilou").Value);
            this.Series = Convert.ToInt32(config.Attribute("Series").Value);

            foreach (var item in config.Elements("Norm"))
            {
                var temp = normList.FirstOrDefault(x => x.Name == item.Value);
                if (temp == null)
                    return false;
                else
                    this.Norms.Add(temp);
            }

            return true;
        }

        public void InitYilouAndSeries()
        {
            // Finds the widest range across all norms, from the lowest MinValue to the highest
            // MaxValue, each cast to Int32.
            Int32 min = Int32.MaxValue, max = Int32.MinValue;
            foreach (var item in this.Norms)
            {
                min = Math.Min(min, (Int32)item.MinValue);
                max = Math.Max(max, (Int32)item.MaxValue);
            }

            Int32 tempCount = max - min;
            // Series is the base-tempCount logarithm of 20, rounded up and multiplied by the norm
            // count, with a floor of 2. Yilou is tempCount divided by the norm count in integer
            // division, then doubled. Example: one norm over 0..9 gives tempCount 9, a logarithm
            // of about 1.36, Series 2 and Yilou 18. Two norms spanning 0..27 give Series 1×2 = 2
            // and Yilou 27/2×2 = 26.
            this.Series = (Int32)Math.Ceiling(Math.Log(20, tempCount)) * Norms.Count;
            if (this.Series < 2) this.Series = 2;

            this.Yilou = tempCount / Norms.Count * 2;
        }

        public AlarmNormGroup Clone()
        {
            // The norm list is copied, but it still holds the same LotteryDataNorm objects.
            return new AlarmNormGroup()
            {
                GroupName = this.GroupName,
                Norms = new List<LotteryDataNorm>(this.Norms),
                CheckYilou = this.CheckYilou,
                CheckSeries = this.CheckSeries,
                Yilou = this.Yilou,
                Series = this.Series
            };
        }

        public override string ToString()
        {
            return this.GroupName;
        }
    }

    public class AlarmInfo
    {
        public AlarmInfo(AlarmNormGroup normInfo, Single number, Int32 value, Boolean isYiLou)
        {
            this.NormInfo = normInfo;
            this.Number = number;
            this.Value = value;
            this.IsYiLou = isYiLou;
        }

        public AlarmNormGroup NormInfo { get; private set; }
        public Single Number { get; private set; }
        public Int32 Value { get; set; }
        public Boolean IsYiLou { get; set; }

        public override string ToString()
        {
            // With several norms the raw Number is shown. With one norm whose Map has an entry for
            // Number, the mapped label is shown instead. IsYiLou picks which of the two counting
            // words follows. The single-norm branch needs Norms to hold at least one norm.
            if (this.NormInfo.Norms.Count > 1)
                return this.NormInfo.GroupName + "：" + this.Number + (this.IsYiLou ? " 遗漏 " : " 连出 ") + this.Value + " 次";
            else
            {
                var normTemp = this.NormInfo.Norms[0];
                if (normTemp.Map != null && normTemp.Map.ContainsKey(this.Number))
                    return this.NormInfo.GroupName + "：" + normTemp.Map[this.Number] + (this.IsYiLou ? " 遗漏 " : " 连出 ") + this.Value + " 次";
                else
                    return this.NormInfo.GroupName + "：" + this.Number + (this.IsYiLou ? " 遗漏 " : " 连出 ") + this.Value + " 次";
            }
        }
    }
}
