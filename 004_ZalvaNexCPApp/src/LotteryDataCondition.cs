/*
 * Turns one typed filter on a single norm into an expression string and keeps it current. Setting
 * Value or ExpressionType rebuilds Expression at once and reports any failure through Error, and
 * the Expression getter also rebuilds when the cached text is empty. Value is a comma list whose
 * items are either numbers or low-high ranges, and Exclude wraps the whole result in 不(…). ToXml
 * and LoadXml round-trip the two user inputs in an element named by BASIC_CONDITION, while the
 * norm comes only from the constructor.
 */
using ZalvaNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public class LotteryDataCondition : NotifyPropertyChangedBase
    {
        #region 构造函数
        /// <summary>
        /// The norm is fixed for the object's life: its Expression is the operand of every
        /// generated test, and its Name is what ToString and ToXml show.
        /// </summary>
        public LotteryDataCondition(LotteryDataNorm norm)
        {
            if (norm == null)
            {
                throw (new Exception("norm不能为 null ！"));
            }
            this.Norm = norm;
        }
        #endregion

        #region 数据访问，处理


        /// <summary>
        /// 基本条件XML源  节点名称
        /// </summary>
        public const string BASIC_CONDITION = "Basic_Condition";


        public LotteryDataNorm Norm { get; private set; }

        /// <summary>
        /// 选择、排斥类型
        /// </summary>
        private ConditionType _expressionType;
        public ConditionType ExpressionType
        {
            get
            {
                return _expressionType;
            }
            set
            {
                // Rebuilds even when the type is unchanged, unlike Value, which ignores an equal
                // assignment.
                this._expressionType = value;
                this.GetExpression();
                this.RaisePropertyChanged("ExpressionType");
            }
        }

        private string _value = "";
        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // An equal value returns here, so neither a rebuild nor a change notification
                // happens.
                if (value == this._value)
                {
                    return;
                }

                this._value = value;
                this.GetExpression();
                this.RaisePropertyChanged("Value");
            }
        }

        private string _error;
        public string Error
        {
            get
            {
                return this._error;
            }
            private set
            {
                this._error = value;
                this.RaisePropertyChanged("Error");
            }
        }

        /// <summary>
        /// 得到实际执行的Expression
        /// </summary>
        private void GetExpression()
        {
            #region
            // Ranges become 并 of a 大等于 and a 小等于 test, plain numbers are gathered into one 在 test,
            // and two or more parts are wrapped in 或. Example with norm expression E and Value
            // "1-3,5,7": the range gives 并(大等于(E,1),小等于(E,3)) and a comma, then comes 在(E, with 5
            // and 7 joined by ToSplitString, then ")". A range mixed with plain numbers wraps the
            // whole in 或(…), and Exclude then adds 不( before it and ) after it.
            try
            {
                if (string.IsNullOrWhiteSpace(this.Value))//如果值为空则设置错误并返回
                {
                    this.Error = "输入不能为空，请修正！";
                    this.Expression = null;
                    return;
                }
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (this.ExpressionType == ConditionType.Exclude)
                {
                    sb.Append("不(");
                }

                // Empty items from doubled or trailing commas are dropped. A non-numeric item, or
                // a range with fewer than two numbers such as "5-", throws and ends in the catch
                // as a format error, and numbers after a range's second are ignored.
                var temps = this.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var temps1 = temps.Where(x => x.Contains('-')).ToList();
                var temps2 = temps.Where(x => !x.Contains('-')).Select(x => Convert.ToSingle(x)).ToList();


                // The same test later closes the 或( opened here; a single range, or plain numbers
                // alone, need no 或.
                if (temps1.Count > 1 || (temps1.Count != 0 && temps2.Count != 0))
                {
                    sb.Append("或(");
                }

                foreach (var item in temps1)
                {
                    var sub = item.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    var temp = sub.Select(x => Convert.ToSingle(x)).ToList();
                    sb.Append("并(");
                    sb.Append("大等于(").Append(this.Norm.Expression).Append(",").Append(temp[0]).Append(")");
                    sb.Append(",");
                    sb.Append("小等于(").Append(this.Norm.Expression).Append(",").Append(temp[1]).Append(")");
                    sb.Append("),");
                }
                if (temps2.Count == 0)//去除最后一个',',如果后面没有条件
                {
                    sb.Remove(sb.Length - 1, 1);
                }
                else
                {
                    sb.Append("在(");
                    sb.Append(this.Norm.Expression).Append(",").Append(temps2.ToSplitString(","));
                    sb.Append(")");
                }
                
                if (temps1.Count > 1 || (temps1.Count != 0 && temps2.Count != 0))
                {
                    sb.Append(")");
                }
                if (this.ExpressionType == ConditionType.Exclude)
                {
                    sb.Append(")");
                }
                // Success sets Error to an empty string, not null.
                this.Error = "";
                this.Expression = sb.ToString();
            }
            catch
            {
                this.Error = "输入格式错误，请修正！";
                this.Expression = null;
                return;
            }
            #endregion
        }

        private string _expression;
        public string Expression
        {
            get
            {
                // A null, empty or failed expression is rebuilt on every read, so reading
                // Expression can also reset Error.
                if (string.IsNullOrWhiteSpace(this._expression))
                {
                    this.GetExpression();
                }

                return this._expression;
            }
            private set
            {
                if (this._expression == value)
                {
                    return;
                }

                this._expression = value;
                this.RaisePropertyChanged("Expression");
            }
        }

        #endregion

        #region 方法
        public override string ToString()
        {
            return this.Norm.Name;
        }

        public XElement ToXml()
        {
            // Reading Expression may rebuild it; invalid input gives null instead of an element.
            if (string.IsNullOrWhiteSpace(this.Expression))
            {
                return null;
            }

            // ExpressionType is stored as its integer and Value as the raw text, not the built
            // expression; the norm is written by name only and LoadXml does not read it back.
            var result = new XElement(BASIC_CONDITION,
                new XAttribute("Norm", this.Norm.Name),
                new XAttribute("ExpressionType", (int)this.ExpressionType),
                new XAttribute("Value", this.Value));

            return result;
        }

        public void LoadXml(XElement xml)
        {
            // The type is set before Value, so the first rebuild uses the old Value. If the stored
            // Value equals the current one its setter skips, but the type change has already
            // rebuilt. A missing attribute throws, because Attribute returns null for it.
            this.ExpressionType = (ConditionType)Convert.ToInt32(xml.Attribute("ExpressionType").Value);
            this.Value = xml.Attribute("Value").Value;
        }

        #endregion
    }

   
}
