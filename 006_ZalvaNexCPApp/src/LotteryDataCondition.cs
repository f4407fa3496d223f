/*
 * Turns one number's condition text such as "1,3-5" into a nested function-style expression over
 * the Norm's expression, and saves or restores that input as XML. Setting Value or ExpressionType
 * rebuilds Expression and Error at once through GetExpression, and reading Expression while it is
 * empty rebuilds it too. Both results are replaced together on every rebuild. Expression is null
 * whenever Error holds a message, and ToXml writes nothing in that case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 开奖数据源条件（公式）
    /// </summary>
    public class LotteryDataCondition : NotifyPropertyChangedBase
    {
        /// <summary>
        /// 基本条件（公式）
        /// </summary>
        public const string BASIC_CONDITION = "Basic_Condition";

        /// <summary>
        /// _value starts as "" and _expression as null, so the first read of Expression sets Error
        /// to the empty-input message.
        /// </summary>
        private ConditionType _expressionType;
        private string _value = "";
        private string _error;
        private string _expression;

        /// <summary>
        /// 对应的开奖字段名指标
        /// </summary>
        public LotteryDataNorm Norm { get; private set; }
        /// <summary>
        /// 初始化开奖数据源条件(公式)
        /// </summary>
        /// <param name="norm">开奖数据字段</param>
        public LotteryDataCondition(LotteryDataNorm norm)
        {
            // Every expression is built from Norm.Expression, so a condition cannot exist without
            // a norm.
            if (norm == null)
            {
                throw new Exception("norm不能为 null ！");
            }

            Norm = norm;
        }

        /// <summary>
        /// 表达类型
        /// </summary>
        public ConditionType ExpressionType
        {
            get
            {
                return _expressionType;
            }
            set
            {
                // Unlike Value, there is no equality check here: every assignment rebuilds the
                // expression and raises the change event, even for the same type.
                _expressionType = value;

                GetExpression();

                RaisePropertyChanged("ExpressionType");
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

                GetExpression();

                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// 错误信息，没有错误时候，为空 String.Empty
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
            private set
            {
                _error = value;

                RaisePropertyChanged("Error");
            }
        }

        /// <summary>
        /// 计算表达式
        /// </summary>
        public string Expression
        {
            get
            {
                // Lazy rebuild: a condition whose Value and type were never set still gets an
                // Error when Expression is first read.
                if (string.IsNullOrEmpty(_expression))
                {
                    GetExpression();
                }

                return _expression;
            }
            private set
            {
                // Only a real change raises the event, so an unchanged rebuild stays silent. Error
                // raises its event on every assignment.
                if (_expression == value) return;

                _expression = value;

                RaisePropertyChanged("Expression");
            }
        }

        /// <summary>
        /// Ranges become 并(大等于(E,a),小等于(E,b)) with both ends inclusive. Plain values are gathered
        /// into a single 在(E,...) clause. Exclude wraps the whole result in 不(...). A failed parse
        /// leaves Error set and Expression null.
        /// </summary>
        private void GetExpression()
        {
            var result_info = new ObjectResult();

            try
            {
                if (string.IsNullOrEmpty(Value))
                {
                    Error = "输入不能为空，请修正！";
                    Expression = null;
                    return;
                }

                var temp = new StringBuilder();

                if (ExpressionType == ConditionType.Exclude)
                {
                    temp.Append("不("); //添加不(
                }

                // RemoveEmptyEntries drops the blanks in input such as "1,,2", so extra commas are
                // ignored.
                var valueStrArr_temp = Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                var valueStrList_sectionStyle = valueStrArr_temp.Where(x => x.IndexOf('-', 1) > 0).ToList(); //区间方式集合
                // Convert.ToSingle throws on non-numeric text, and the catch below reports that as
                // a format error. A leading minus sign is a negative value, not a range.
                var valueList_enumStyle = valueStrArr_temp.Where(x => x.IndexOf('-', 1) < 0).Select(x => Convert.ToSingle(x)).ToList();  //枚举方式集合      

                // The 或( wrapper is added only when more than one clause will be produced. The
                // same test at the end adds the matching ")", so the two checks must stay
                // identical.
                if (valueStrList_sectionStyle.Count > 1 || (valueStrList_sectionStyle.Count != 0 && valueList_enumStyle.Count != 0))
                {
                    temp.Append("或(");
                }


                foreach (var str in valueStrList_sectionStyle) //区间拼接
                {
                    var valueArr = new[] { str.Substring(0, str.IndexOf('-', 1)), str.Substring(str.IndexOf('-', 1) + 1) };

                    // A range splits at the first minus after its leading character, so "-3--1"
                    // reads as -3 to -1. A piece that is not a number, such as the empty end of
                    // "3-", lands in the catch and sets the format error.
                    var valueList = valueArr.Select(x => Convert.ToSingle(x)).ToList();

                    temp.Append("并(");
                    temp.Append("大等于(").Append(Norm.Expression).Append(",")
                        .Append(valueList[0])
                        .Append(")");
                    temp.Append(",");
                    temp.Append("小等于(").Append(Norm.Expression).Append(",")
                        .Append(valueList[1])
                        .Append(")");

                    // Each range ends with a comma. That comma separates it from the next range or
                    // from the 在 clause that follows.
                    temp.Append("),");
                }


                if (valueList_enumStyle.Count == 0)
                {
                    // With no plain values, the comma after the last range is trimmed. For
                    // example, "3-5" gives 并(大等于(E,3),小等于(E,5)). "3-5,7-9" gives 或(并(...),并(...)).
                    temp.Remove(temp.Length - 1, 1);
                }
                else
                {
                    temp.Append("在(");
                    temp.Append(Norm.Expression).Append(",").Append(valueList_enumStyle.ToSplitString(","));
                    temp.Append(")");
                }

                if (valueStrList_sectionStyle.Count > 1 || (valueStrList_sectionStyle.Count != 0 && valueList_enumStyle.Count != 0))
                {
                    temp.Append(")");
                }

                if (ExpressionType == ConditionType.Exclude)
                {
                    temp.Append(")"); //添加)
                }

                // Success clears Error to an empty string, not null. Error is the value callers
                // test for "no error".
                Error = "";
                Expression = temp.ToString();
            }
            catch
            {
                Error = "输入格式错误，请修正！";
                Expression = null;
            }
        }

        public override string ToString()
        {
            return Norm.Name;
        }

        /// <summary>
        /// 返回XML元素
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            // Empty or invalid input is not saved. Reading Expression here may run GetExpression
            // first.
            if (string.IsNullOrWhiteSpace(Expression)) return null;

            var xml = new XElement(BASIC_CONDITION,
                       new XAttribute("Norm", Norm.Name),
                       new XAttribute("ExpressionType", (int)ExpressionType),
                       new XAttribute("Value", Value)
           );

            return xml;
        }

        /// <summary>
        /// 设置数值，由xml加载
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(XElement xml)
        {
            // ExpressionType is set before Value, and each assignment rebuilds the expression. The
            // Norm attribute is not read back: Norm stays the one given to the constructor. A
            // missing ExpressionType or Value attribute makes .Value throw a
            // NullReferenceException.
            ExpressionType = (ConditionType)Convert.ToInt32(xml.Attribute("ExpressionType").Value);
            Value = xml.Attribute("Value").Value;
        }
    }
}
