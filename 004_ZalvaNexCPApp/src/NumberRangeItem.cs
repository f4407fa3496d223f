/*
 * Holds one group's number-range input as raw text plus a type code, parses it into a list of
 * integers, and saves or loads it as XML. Parsing reports problems through the Error property
 * instead of throwing, and ToXml refuses to export text that fails to parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public class NumberRangeItem : NotifyPropertyChangedBase 
    {
        string _value = "";
        string _error = "";

        public NumberRangeItem(string group, int rangeType)
        {
            Group = group;
            RangeType = rangeType;
        }

        public string Name
        {
            get
            {
                // RangeType 1 gives the 胆码 suffix; any other value gives 排除.
                return Group + (RangeType == 1 ? "胆码" : "排除");
            }
        }

        /// <summary>
        /// Group and RangeType have private setters used by the constructor and LoadXml, and they
        /// raise no change notification.
        /// </summary>
        public string Group
        {
            private set;
            get;
        }

        /// <summary>
        /// 1表示胆码，2表示排除
        /// </summary>
        public int RangeType
        {
            private set;
            get;
        }

        /// <summary>
        /// 输入的字符串比如： 1,2,3,5-8
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
            private set
            {
                if (_error== value)
                    return;
                _error = value;
                RaisePropertyChanged("Error");
            }
        }

        /// <summary>
        /// 获取实际数字结果
        /// </summary>
        /// <returns></returns>
        public List<int> GetActualValue()        
        {
            try
            {
                // Example: "1,2,3,5-8" splits into 1, 2, 3 and 5-8, and the range expands
                // inclusively to [1,2,3,5,6,7,8]. Empty pieces from doubled commas are dropped,
                // duplicates are kept, and a range whose start exceeds its end adds nothing.
                var ss = Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<int> actVal = new List<int>();
                foreach (string s in ss)
                {
                    var ss2 = s.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    // Only the first two parts are used, so 1-2-3 reads as 1-2. A lone "5-" or
                    // "-5" is left with one part once empty entries are removed, and it yields 5.
                    if (ss2.Length > 1)
                    {
                        int from = Convert.ToInt32(ss2[0]);
                        int end = Convert.ToInt32(ss2[1]);
                        for (int i = from; i <= end; i++)
                        {
                            actVal.Add(i);
                        }
                    }
                    else
                    {
                        actVal.Add(Convert.ToInt32(ss2[0]));
                    }
                }
                Error = "";
                return actVal;
            }
            catch
            {
                Error = "输入格式错误，请修正!";
                return null;
            }
        }

        /// <summary>
        /// 导出XML
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            // Parsing here only validates; the attribute stores the raw Value text, not the
            // expanded list.
            var xx = GetActualValue();
            if (xx == null)
                return null;

            XElement root = new XElement("NumberRangeItem");
            root.Add(new XAttribute("Group", Group));
            root.Add(new XAttribute("RangeType", RangeType));
            root.Add(new XAttribute("Value", Value));
            return root;
        }

        /// <summary>
        /// 导入XML数据
        /// </summary>
        /// <param name="config"></param>
        public void LoadXml(XElement config)
        {
            // Each attribute must be present. Value goes through its setter so that bound views
            // are notified.
            Group = config.Attribute("Group").Value;
            RangeType = Convert.ToInt32(config.Attribute("RangeType").Value);
            Value = config.Attribute("Value").Value;
        }
    }
}
