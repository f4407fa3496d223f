/*
 * Holds the shareable parameter behind a plan: a byte table plus counts and flags, with change
 * notifications on its Name, DMSMCount, PlanCycle and AutoExecute setters. GetNextValue mixes
 * three table bytes chosen from the value, term and index into a number inside a given range;
 * MCPlan.GetDMSM calls it once per key for each output value. The table is allocated lazily with
 * zeros, filled randomly by ResetModulus or replaced by LoadXml, and ToXml writes it as
 * comma-separated decimals that LoadXml reads back. CustomPlanBuilder separately reads a name,
 * comma-separated key data, a PlanType and optional remarks from one XML element.
 */
using ZalvaNex.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 计划参数。
    /// 该参数是可共享的。
    /// </summary>
    public class PlanParameter : NotifyPropertyChangedBase
    {
        public const string XML_NODE_NAME = "PlanParameter";

        private int _maxDMSMCount;
        private bool _autoExecute;
        private byte[] _modulus;
        private string _name = "";
        private int _dmsmCount = 1;
        private int _planCycle = 3;

        public PlanParameter(int maxDMSMCount) { _maxDMSMCount = maxDMSMCount; }

        /// <summary>
        /// True only after LoadXml ran with a non-null element; DeepClone does not copy it.
        /// </summary>
        public bool HasInit { get; private set; }

        /// <summary>
        /// 获取或设置一个值，该值指示是否开启自运行。
        /// </summary>
        public bool AutoExecute
        {
            get => _autoExecute;

            set
            {
                if (_autoExecute == value)
                    return;
                _autoExecute = value;
                RaisePropertyChanged(nameof(AutoExecute));
            }
        }

        /// <summary>
        /// 获取或设置参数名称。
        /// </summary>
        public string Name
        {
            get => _name;

            set
            {
                if (_name == value)
                    return;
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// 获取参数值（在序列化到XML时，以分隔符“,”连接的十进制保存）。
        /// </summary>
        public byte[] Modulus
        {
            get
            {
                // The lazily created table has max(maxDMSMCount, 10) bytes, e.g. 34 gives 34 bytes
                // and 5 gives 10.
                if (_modulus == null)
                    _modulus = new byte[_maxDMSMCount > 10 ? _maxDMSMCount : 10];
                return _modulus;
            }
        }

        /// <summary>
        /// 获取或设置胆码/杀码的默认个数。
        /// </summary>
        public int DMSMCount
        {
            get => _dmsmCount;

            set
            {
                if (_dmsmCount == value)
                    return;
                _dmsmCount = value;
                RaisePropertyChanged(nameof(DMSMCount));
            }
        }

        /// <summary>
        /// 获取或设置计划周期。
        /// </summary>
        public int PlanCycle
        {
            get => _planCycle;

            set
            {
                if (_planCycle == value)
                    return;
                _planCycle = value;
                RaisePropertyChanged(nameof(PlanCycle));
            }
        }

        public int LatestStartTerm { get; set; }

        /// <summary>
        /// Formats the table as two-digit lowercase hex joined by "-", e.g. bytes 10 and 255 give
        /// "0a-ff"; this differs from the decimal, comma-separated form used by ToXml and LoadXml.
        /// </summary>
        public string GetModulusString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte row in Modulus)
            {
                sb.Append(row.ToString("x2"));
                sb.Append("-");
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public XElement ToXml()
        {
            return new XElement(XML_NODE_NAME,
                new XAttribute("Name", Name),
                new XAttribute("Modulus", Modulus == null ? "" : Modulus.ToSplitString(",")),
                new XAttribute("DMSMCount", DMSMCount),
                new XAttribute("PlanCycle", PlanCycle),
                new XAttribute("LatestStartTerm", LatestStartTerm),
                new XAttribute("AutoExecute", AutoExecute));
        }

        public void LoadXml(XElement config)
        {
            if (config == null)
                return;

            var attr = config.Attribute("Name");
            if (attr != null)
                Name = attr.Value;

            attr = config.Attribute("Modulus");
            // A loaded table keeps the length written in the XML, which may differ from the lazily
            // allocated size; each piece must parse as a byte, 0 to 255.
            if (attr != null)
                _modulus = attr.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToByte(x)).ToArray();

            attr = config.Attribute("DMSMCount");
            if (attr != null)
                DMSMCount = Convert.ToInt32(attr.Value);

            attr = config.Attribute("PlanCycle");
            if (attr != null)
                PlanCycle = Convert.ToInt32(attr.Value);

            attr = config.Attribute("LatestStartTerm");
            if (attr != null)
                LatestStartTerm = Convert.ToInt32(attr.Value);

            attr = config.Attribute("AutoExecute");
            if (attr != null)
                AutoExecute = Convert.ToBoolean(attr.Value);

            HasInit = true;
        }

        /// <summary>
        /// 使用自定义规则，计算胆码/杀码值。
        /// </summary>
        /// <param name="index">当前数字在集合中的位置索引</param>
        /// <param name="nowValue">当前数字值</param>
        /// <param name="nowTerm">当前期号</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        public int GetNextValue(int index, int nowValue, int nowTerm, int minValue, int maxValue)
        {
            // Example with a 10-byte table, range 0..9, index 0, nowValue 2, nowTerm 5: the start
            // index is 7; with m[7]=1 and m[1]=2, k1=1, k2=m[1%5]=2, k3=m[2%5+5]=m[7]=1, so k=3,
            // then (3+2)/(5%5+1)*3 = 15 and 15 % 10 + 0 = 5.
            index = (nowValue + nowTerm + index) % Modulus.Length;
            // The table is split in halves: k2 comes from the first half and k3 from the second,
            // so the table needs at least two bytes.
            int modu = Modulus.Length / 2;
            int k1 = Modulus[index];
            int k2 = Modulus[k1 % modu];
            int k3 = Modulus[k2 % modu + modu];
            // k is a float, so the division and modulo in the return are floating-point; the +1
            // keeps k at least 1 when a byte is zero, and Math.Abs keeps the result non-negative
            // before it is folded into min..max.
            float k = k1 * k2 * k3 + 1;
            return (int)(Math.Abs((k + nowValue) / (nowTerm % (k + nowValue) + 1) * k) % (maxValue - minValue + 1) + minValue);
        }

        /// <summary>
        /// Mixes three bytes: the byte at index, a byte picked from the first half, and a byte
        /// picked from the second half. E.g. table length 10, m[i]=7: b2=m[7%5]=m[2]. With m[2]=3,
        /// b3=m[3%5+5]=m[8]. The result is 7*3*m[8].
        /// </summary>
        public float GetTransformModulu(int index)
        {
            int num = this.Modulus.Length / 2;
            byte b = this.Modulus[index];
            byte b2 = this.Modulus[(int)(b % num)];
            byte b3 = this.Modulus[(int)(b2 % num + num)];
            // The bytes multiply as int, at most 255^3 = 16,581,375, which a float still holds
            // exactly; unlike GetNextValue no 1 is added, so any zero byte gives 0.
            return (float)(b * b2 * b3);
        }

        /// <summary>
        /// 重置参数值。
        /// </summary>
        public void ResetModulus()
        {
            // The static Random is shared by every instance and System.Random is not thread-safe,
            // hence the lock; the start term is reset together with the table.
            lock (_random)
            {
                _random.NextBytes(Modulus);
                LatestStartTerm = 0;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public PlanParameter DeepClone()
        {
            PlanParameter planParameter = new PlanParameter(_maxDMSMCount) { Name = Name, DMSMCount = DMSMCount, PlanCycle = PlanCycle, LatestStartTerm = LatestStartTerm, AutoExecute = AutoExecute };
            // The clone's table has its own lazily allocated size, max(maxDMSMCount, 10); bytes
            // are copied up to the shorter length, so a longer loaded table is cut and a shorter
            // one leaves trailing zeros.
            for (int j = 0; j < Modulus.Length && j < planParameter.Modulus.Length; j++)
                planParameter.Modulus[j] = Modulus[j];
            return planParameter;
        }

        private static Random _random = new Random();
    }

    /// <summary>
    /// “胆杀实时器”自定义胆杀计划构建器。
    /// </summary>
    public class CustomPlanBuilder
    {
        public const string GROUP = "自定义计划系列";

        public CustomPlanBuilder(XElement config)
        {
            LoadConfig(config);
        }

        public string Name { get; private set; }

        public string[] KeyDatas { get; private set; }

        public PlanType CustomPlanType { get; private set; }

        public string DMRemarks { get; private set; }

        public string SMRemarks { get; set; }

        private void LoadConfig(XElement config)
        {
            // Name, KeyDatas and Type are required; Type goes through Enum.Parse, which accepts a
            // PlanType member name or a numeric string and throws on other text. KeyDatas stay
            // strings, with empty pieces dropped.
            Name = config.Attribute("Name").Value;
            KeyDatas = config.Attribute("KeyDatas").Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            CustomPlanType = (PlanType)Enum.Parse(typeof(PlanType), config.Attribute("Type").Value);
            var att = config.Attribute("DMRemark");
            // DMRemark and SMRemark are optional and become null when absent.
            DMRemarks = att == null ? null : att.Value;
            att = config.Attribute("SMRemark");
            SMRemarks = att == null ? null : att.Value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
