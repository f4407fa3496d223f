/*
 * Stores one output rule: the numbers to output, the hit count and the number group they belong
 * to. The setting can be shown as a one-line summary and round-tripped through XML. Value and
 * HitCount start as "" and notify only on real change. NumberGroup has no notification.
 */
using System;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 开奖数据源输出设置
    /// </summary>
    public class LotteryDataOutputSetting : NotifyPropertyChangedBase
    {
        /// <summary>
        /// 输出设置（输出设置）
        /// </summary>
        public const string OUTPUTSETTING = "OutputSetting";

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="numberGroup">号码组</param>
        public LotteryDataOutputSetting(string numberGroup = "")
        {
            NumberGroup = numberGroup;
        }

        /// <summary>
        /// 号码组
        /// </summary>
        public string NumberGroup { get; set; }

        /// <summary>
        /// 命中数
        /// </summary>
        public string HitCount
        {
            get
            {
                return _hitCount;
            }
            set
            {
                if (value == _hitCount) return;

                _hitCount = value;

                RaisePropertyChanged("HitCount");
            }
        }
        /// <summary>
        /// Starting at "" rather than null lets ToXml and ToString work before any value is
        /// assigned.
        /// </summary>
        private string _hitCount = "";

        /// <summary>
        /// 出号
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (value == _value) return;

                _value = value;

                RaisePropertyChanged("Value");
            }
        }
        private string _value = "";



        public override string ToString()
        {
            // For example, Value "1,2" and HitCount "3" display as "出号：1,2    命中：3".
            return "出号：" + Value + "    命中：" + HitCount;
        }

        /// <summary>
        /// 返回XML元素
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            var xml = new XElement(OUTPUTSETTING,
                       new XAttribute("Value", Value),
                       new XAttribute("HitCount", HitCount),
                       new XAttribute("NumberGroup", NumberGroup)
           );

            return xml;
        }

        /// <summary>
        /// 设置数值，由xml加载
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(XElement xml)
        {
            Value = xml.Attribute("Value").Value;
            HitCount = xml.Attribute("HitCount").Value;
            var nggAttr = xml.Attribute("NumberGroup");
            // NumberGroup is the only optional attribute: when it is absent, NumberGroup becomes
            // null instead of "". Value and HitCount must be present, or .Value throws.
            NumberGroup = nggAttr == null ? null : nggAttr.Value;
        }
    }
}
