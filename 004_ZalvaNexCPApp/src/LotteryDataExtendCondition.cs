/*
 * Holds a named condition with its text value and the names of the indicators it depends on, and
 * round-trips them through one XML element. Name and Value raise change notifications only when
 * the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using ZalvaNex;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 数据扩展关联条件
    /// </summary>
    public class LotteryDataExtendCondition : NotifyPropertyChangedBase
    {
        public const String EXTEND_CONDITION = "Extend_Condition";
        public LotteryDataExtendCondition()
        {

        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _value = "";
        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                RaisePropertyChanged("Value");
            }

        }

        public List<string> DependencyNormNames { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public XElement ToXml()
        {
            // Dependency names are written as one comma-joined attribute, which LoadXml splits
            // back.
            XElement xml = new XElement(EXTEND_CONDITION, new XAttribute("Name", Name), new XAttribute("Value", Value), new XAttribute("DependencyNormNames", DependencyNormNames.ToSplitString(",")));
            return xml;
        }

        public void LoadXml(XElement xml)
        {
            // Each of the three attributes must exist; a missing one makes .Value throw
            // NullReferenceException.
            Name = xml.Attribute("Name").Value;
            Value = xml.Attribute("Value").Value;
            // Empty entries are dropped, so an empty attribute gives an empty list and stray
            // commas add nothing.
            DependencyNormNames = xml.Attribute("DependencyNormNames").Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
