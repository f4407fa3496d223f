/*
 * Holds a named extension condition with its raw input text and the names of the number groups it
 * depends on, and round-trips these through one XML element. No expression is built or checked
 * here, so Value is stored exactly as typed. Name and Value raise change notifications when they
 * really change. DependencyNormNames is a plain list property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 开奖数据扩展条件
    /// </summary>
    public class LotteryDataExtendCondition : NotifyPropertyChangedBase
    {
        /// <summary>
        /// 扩展条件（扩展条件)
        /// </summary>
        public const string EXTEND_CONDITION = "Extend_Condition";

        private string _name;
        private string _value = "";

        public LotteryDataExtendCondition()
        {

        }

        /// <summary>
        /// 条件名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value == _name) return;

                _name = value;

                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// 输入值：（1,2,3-5）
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

        /// <summary>
        /// 依赖的号码组名称
        /// </summary>
        public List<string> DependencyNormNames { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// 返回XML元素
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            // XAttribute rejects a null value, so Name must be set before saving. The default
            // constructor leaves it null.
            var xml = new XElement(EXTEND_CONDITION,
                       new XAttribute("Name", Name),
                       new XAttribute("Value", Value),
                       new XAttribute("DependencyNormNames", DependencyNormNames.ToSplitString(","))
           );

            return xml;
        }

        /// <summary>
        /// 设置数值，由xml加载
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(XElement xml)
        {
            Name = xml.Attribute("Name").Value;
            Value = xml.Attribute("Value").Value;
            // RemoveEmptyEntries makes an empty attribute load as an empty list, not a list with
            // one "" entry.
            DependencyNormNames = xml.Attribute("DependencyNormNames").Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
