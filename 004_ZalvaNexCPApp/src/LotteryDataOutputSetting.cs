/*
 * Holds one output record, made of a value string, a hit-count string and a number type, as a
 * bindable object that converts to and from an OutputSetting XML element. Value and HitCount start
 * empty and raise change notifications only when the text actually changes. ToXml writes all three
 * properties as attributes, and LoadXml reads them back in the same order.
 */
using System;
using System.Xml.Linq;
namespace ZalvaNex.CP.App
{
    public class LotteryDataOutputSetting : NotifyPropertyChangedBase
    {
        public const string OUTPUTSETTING = "OutputSetting";
        private string _hitCount = "";
        private string _value = "";

        public LotteryDataOutputSetting(int numberType = 0)
        {
            this.NumberType = numberType;
        }

        public int NumberType { get; set; }

        public string HitCount
        {
            get { return _hitCount; }
            set
            {
                if (value == _hitCount)
                {
                    return;
                }
                _hitCount = value;
                RaisePropertyChanged("HitCount");
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                {
                    return;
                }
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        #region 方法
        public override string ToString()
        {
            return "出号：" + Value + "    命中：" + HitCount;
        }

        public XElement ToXml()
        {
            XElement element = new XElement(OUTPUTSETTING,
                    new XAttribute("Value", this.Value),
                    new XAttribute("HitCount", this.HitCount),
                    new XAttribute("NumberType", this.NumberType));
            return element;
        }

        public void LoadXml(XElement xml)
        {
            // Every attribute must be present: a missing one makes Attribute return null and
            // .Value throw NullReferenceException. A non-numeric NumberType makes Convert.ToInt32
            // throw FormatException.
            this.Value = xml.Attribute("Value").Value;
            this.HitCount = xml.Attribute("HitCount").Value;
            this.NumberType = Convert.ToInt32(xml.Attribute("NumberType").Value);
        }
        #endregion
    }
}
