using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public class LotteryDataNorm
    {
        public const string CUSTOMGROUP = "自定义系列";

        public static List<string> SysMapNames { get; private set; }

        public static Dictionary<string, Dictionary<float, string>> Maps { get; private set; }

        public List<string> DependencyNormNames { get; set; }

        public int Index { get; set; }

        public string Name { get; private set; }

        public string Group { get; set; }

        public string Expression { get; set; }

        public string Tip { get; set; }

        public float MaxValue { get; set; }

        public float MinValue { get; set; }

        public string MapName { get; set; }

        /// <summary>
        /// 指标在最小值与最大值之间取不到的值
        /// </summary>
        public List<float> FN { get; set; }

        public Dictionary<float, string> Map
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.MapName))
                {
                    return null;
                }
                return LotteryDataNorm.Maps[this.MapName];
            }
        }

        public static void LoadSysMapNames(IEnumerable<string> sysMapNames)
        {
            LotteryDataNorm.SysMapNames = new List<string>();
            foreach (var current in sysMapNames)
            {
                LotteryDataNorm.SysMapNames.Add(current);
            }
        }

        public static void LoadMaps(XElement config)
        {
            if (config == null)
            {
                return;
            }
            LotteryDataNorm.Maps = new Dictionary<string, Dictionary<float, string>>(config.Elements("Map").Count<XElement>());
            Dictionary<float, string> dictionary;
            foreach (var current in config.Elements("Map"))
            {
                dictionary = new Dictionary<float, string>(current.Elements("Item").Count<XElement>());
                foreach (var current2 in current.Elements("Item"))
                {
                    dictionary.Add(Convert.ToSingle(current2.Attribute("Key").Value), current2.Attribute("Value").Value);
                }
                LotteryDataNorm.Maps[current.Attribute("Name").Value] = dictionary;
            }
        }

        public LotteryDataNorm(string name)
        {
            this.Name = name;
        }

        public LotteryDataNorm(XElement config = null)
        {
            if (config != null)
            {
                this.Load(config);
            }
        }

        public void Load(XElement config)
        {
            XAttribute xattribute = null;
            this.Name = config.Attribute("Name").Value;
            this.Expression = config.Attribute("Expression").Value;
            xattribute = config.Attribute("Tip");
            this.Tip = ((xattribute != null) ? xattribute.Value : null);
            xattribute = config.Attribute("MaxValue");
            // Missing bounds become float max/min, which are finite, so ToXml's infinity checks
            // still write them back out.
            this.MaxValue = ((xattribute != null) ? Convert.ToSingle(xattribute.Value) : float.MaxValue);
            xattribute = config.Attribute("MinValue");
            this.MinValue = ((xattribute != null) ? Convert.ToSingle(xattribute.Value) : float.MinValue);
            xattribute = config.Attribute("Map");
            this.MapName = ((xattribute != null) ? xattribute.Value : null);
            xattribute = config.Attribute("Group");
            this.Group = ((xattribute != null) ? xattribute.Value : "常规系列");
            xattribute = config.Attribute("DependencyNormNames");
            this.DependencyNormNames = ((xattribute == null) ? null : 
                xattribute.Value.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries).ToList<string>());
            xattribute = config.Attribute("Index");
            // A missing Index becomes int.MaxValue, which ToXml leaves out, so the value
            // round-trips.
            this.Index = ((xattribute != null) ? Convert.ToInt32(xattribute.Value) : int.MaxValue);
            xattribute = config.Attribute("FN");
            this.FN = ((xattribute == null) ? new List<float>() :
                xattribute.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToSingle(x)).ToList<float>());
        }

        public XElement ToXml()
        {
            XElement xElement = new XElement("Norm", new object[]
                {
                    new XAttribute("Name", this.Name), 
                    new XAttribute("Expression", this.Expression)
                });
            if (this.Index != 2147483647)
            {
                xElement.Add(new XAttribute("Index", this.Index));
            }
            if (!float.IsPositiveInfinity(this.MaxValue))
            {
                xElement.Add(new XAttribute("MaxValue", this.MaxValue));
            }
            if (!float.IsNegativeInfinity(this.MinValue))
            {
                xElement.Add(new XAttribute("MinValue", this.MinValue));
            }
            if (!string.IsNullOrWhiteSpace(this.Tip))
            {
                xElement.Add(new XAttribute("Tip", this.Tip));
            }
            if (!string.IsNullOrWhiteSpace(this.Group))
            {
                xElement.Add(new XAttribute("Group", this.Group));
            }
            if (!string.IsNullOrWhiteSpace(this.MapName))
            {
                xElement.Add(new XAttribute("Map", this.MapName));
            }
            if (this.DependencyNormNames != null && this.DependencyNormNames.Count != 0)
            {
                xElement.Add(new XAttribute("DependencyNormNames", 
                    this.DependencyNormNames.ToSplitString(",")));
            }
            if (this.FN != null && this.FN.Count != 0)
            {
                xElement.Add(new XAttribute("FN", this.FN.ToSplitString(",")));
            }
            return xElement;
        }

        public LotteryDataNorm DeepClone()
        {
            return new LotteryDataNorm((XElement)null)
            {
                Index = this.Index,
                Name = this.Name,
                Expression = this.Expression,
                MapName = this.MapName,
                Tip = this.Tip,
                MaxValue = this.MaxValue,
                MinValue = this.MinValue,
                Group = this.Group,
                DependencyNormNames = (this.DependencyNormNames == null) ? null : new List<string>(this.DependencyNormNames),
                FN = (this.FN == null) ? null : new List<float>(this.FN)
            };
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

#if false // 与 006 ZalvaNexLotteryNormAlarm.cs 的 NormComparer 重复，编译 006 版本
    public class NormComparer : IComparer<LotteryDataNorm>
    {
        public static NormComparer Default
        {
            get
            {
                return NormComparer._default;
            }
        }

        /// <summary>
        /// Same ordering as PlanComparer, except that among unknown groups the custom group always
        /// sorts last.
        /// </summary>
        public int Compare(LotteryDataNorm x, LotteryDataNorm y)
        {
            if (x.Group != y.Group)
            {
                int num = -1;
                int num2 = -1;
                bool flag = LotteryNormManager.GroupIndex.TryGetValue(x.Group, out num);
                bool flag2 = LotteryNormManager.GroupIndex.TryGetValue(y.Group, out num2);
                if (flag)
                {
                    if (flag2)
                    {
                        if (num >= num2)
                        {
                            return 1;
                        }
                        return -1;
                    }
                    return -1;
                }
                if (flag2)
                {
                    return 1;
                }
                if (x.Group == "自定义系列")
                {
                    return 1;
                }
                if (y.Group == "自定义系列")
                {
                    return -1;
                }
                return string.Compare(x.Group, y.Group);
            }
            else
            {
                if (x.Index < y.Index)
                {
                    return -1;
                }
                if (x.Index > y.Index)
                {
                    return 1;
                }
                return string.Compare(x.Name, y.Name);
            }
        }

        private static NormComparer _default = new NormComparer();
    }
#endif
}
