/*
 * A WPF panel holds one free-form extended condition: a typed expression text, a negation
 * checkbox, an enable checkbox whose content is the title, and a list of dependency names that
 * this class only stores and serializes. Editing the text or toggling negation fires handlers that
 * mark the cached expression stale, and reading Expression rebuilds it from the current text.
 * ToXml writes five attributes and LoadXml reads them back, also accepting a Name attribute for
 * the title. EditCode, also reached from the edit button, opens a modal editor that receives this
 * control. The close button only raises OnAskDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 扩展条件Part
    /// </summary>
    public partial class DataGroupPart_ExtendCondition : UserControl, IGroupCondition
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="playType"></param>
        public DataGroupPart_ExtendCondition(LotteryPlayType playType)
        {
            this.InitializeComponent();
            this.CurrentPlayType = playType;
        }

        #endregion

        #region IGroupCondition 成员

        #region CurrentPlayType

        /// <summary>
        /// 当前玩法类型
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        #endregion

        #region CanConditionEdit

        /// <summary>
        /// 条件是否可以设置
        /// </summary>
        public bool CanConditionEdit
        {
            get
            {
                // Backed by the edit button's visibility: only Visible reads as true, and setting
                // false collapses the button.
                return this.EditButton.Visibility == Visibility.Visible;
            }
            set
            {
                this.EditButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion
        #region CanConditionDelete
        /// <summary>
        /// 条件是否可以删除
        /// </summary>
        public bool CanConditionDelete
        {
            get
            {
                return this.CloseButton.Visibility == Visibility.Visible;
            }
            set
            {
                this.CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion
        #region ConditionTitle
        /// <summary>
        /// 条件标题
        /// </summary>
        public string ConditionTitle
        {
            get
            {
                if (this.CheckBox_IsConditionEnabled.Content != null)
                {
                    return this.CheckBox_IsConditionEnabled.Content.ToString();
                }
                return null;
            }
            set
            {
                this.CheckBox_IsConditionEnabled.Content = value;
            }
        }
        #endregion
        #region IsConditionEnabled
        /// <summary>
        /// 条件是否启用
        /// </summary>
        public bool IsConditionEnabled
        {
            get
            {
                // IsChecked is nullable, so .Value throws InvalidOperationException if the
                // checkbox holds the indeterminate null state.
                return this.CheckBox_IsConditionEnabled.IsChecked.Value;
            }
            set
            {
                this.CheckBox_IsConditionEnabled.IsChecked = value;
            }
        }
        #endregion
        #region TheNot
        /// <summary>
        /// 是否将条件变为非
        /// </summary>
        public bool TheNot
        {
            get
            {
                // Same nullable read as IsConditionEnabled. Toggling this box runs the Checked and
                // Unchecked handlers below, which mark the cached expression stale.
                return this.CheckBox_TheNot.IsChecked.Value;
            }
            set
            {
                this.CheckBox_TheNot.IsChecked = value;
            }
        }
        #endregion
        #region Value
        /// <summary>
        /// 条件值
        /// </summary>
        public string Value
        {
            get
            {
                return this.TextEditor_Value.Text;
            }
            set
            {
                // This setter leaves the cache flag alone. The TextChanged handler below is what
                // marks the expression stale.
                if (value == this.TextEditor_Value.Text)
                {
                    return;
                }
                this.TextEditor_Value.Text = value;
            }
        }
        #endregion
        #region Expression
        /// <summary>
        /// 当前标识符的表达式（布尔表达式）
        /// </summary>
        public ConditionExpData Expression
        {
            get
            {
                if (_needUpdateExpression)
                {
                    // Blank text gives the type's default rather than an expression.
                    if (string.IsNullOrWhiteSpace(Value))
                    {
                        _expression = default(ConditionExpData);
                    }
                    else
                    {
                        // Negation wraps the raw text without parsing it, so Value "X" with TheNot
                        // checked gives 不(X).
                        if (TheNot)
                        {
                            _expression = new ConditionExpData(1, "不(" + Value + ")", null);
                        }
                        else
                        {

                            _expression = new ConditionExpData(1, Value, null);
                        }
                    }
                }
                return _expression;
            }
        }
        #endregion
        #region DependencyNormNames
        /// <summary>
        /// 依赖的族
        /// </summary>
        public List<string> DependencyNormNames { get; set; }
        #endregion
        #region ToString

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The title alone serves as the display text, and it is null when the checkbox has no
            // content.
            return ConditionTitle;
        }

        #endregion
        #region Xml

        /// <summary>
        /// 请求删除
        /// </summary>
        public event EventHandler OnAskDelete;

        /// <summary>
        /// 生成Xml节点
        /// </summary>
        public XElement ToXml()
        {
            // XAttribute rejects null values, so a null title makes this throw. Dependency names
            // are joined with commas, and LoadXml splits them on commas again.
            return new XElement(EXTEND_CONDITION,
                new XAttribute("ConditionTitle", this.ConditionTitle),
                new XAttribute("Value", this.Value),
                new XAttribute("DependencyNormNames", this.DependencyNormNames.ToSplitString(",")),
                new XAttribute("IsConditionEnabled", this.IsConditionEnabled.ToString()),
                new XAttribute("TheNot", this.TheNot.ToString())
              );
        }

        /// <summary>
        /// 加载Xml
        /// </summary>
        public void LoadXml(XElement xml)
        {
            // The title comes from ConditionTitle, or else from a Name attribute. If neither
            // exists, reading .Value below throws NullReferenceException.
            XAttribute aName = xml.Attribute("ConditionTitle");
            if (aName == null)
            {
                aName = xml.Attribute("Name");
            }
            this.ConditionTitle = aName.Value;
            // Value and DependencyNormNames are required: a missing attribute gives null, and
            // reading .Value on it throws.
            this.Value = xml.Attribute("Value").Value;
            // Empty entries are dropped, so "a,,b" gives [a, b] and an empty attribute gives an
            // empty list.
            this.DependencyNormNames = xml.Attribute("DependencyNormNames").Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // The enable and negation attributes are optional. When one is absent, its checkbox
            // keeps its current state.
            XAttribute aIsConditionEnabled = xml.Attribute("IsConditionEnabled");
            if (aIsConditionEnabled != null)
            {
                this.IsConditionEnabled = Convert.ToBoolean(aIsConditionEnabled.Value);
            }
            XAttribute aTheNot = xml.Attribute("TheNot");
            if (aTheNot != null)
            {
                this.TheNot = Convert.ToBoolean(aTheNot.Value);
            }
        }
        #endregion

        #endregion
        #region 变量
        /// <summary>
        /// 扩展条件名
        /// </summary>
        public const string EXTEND_CONDITION = "Extend_Condition";
        //是否需要更新表达式
        private bool _needUpdateExpression = true;
        private ConditionExpData _expression;
        #endregion

        #region 事件函数
        public void EditCode()
        {
            // Passes this control as the condition to edit and null as the third argument.
            // ShowDialog blocks until the window closes.
            var win = new ExtendConditionEditWindow(CurrentPlayType, this, null)
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            win.ShowDialog();
        }
        #endregion
        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.EditCode();
        }

        private void CloseButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Raised only when there is a subscriber; removal is left to that subscriber.
            if (this.OnAskDelete != null)
            {
                this.OnAskDelete(this, new EventArgs());
            }
        }

        private void TextEditor_Value_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Marks the cached expression stale so that the next Expression read rebuilds it from
            // the new text.
            _needUpdateExpression = true;
        }

        /// <summary>
        /// Both negation toggles mark the cache stale, because the 不(...) wrapper depends on
        /// TheNot.
        /// </summary>
        private void CheckBox_TheNot_Checked_1(object sender, RoutedEventArgs e)
        {
            _needUpdateExpression = true;
        }

        private void CheckBox_TheNot_Unchecked_1(object sender, RoutedEventArgs e)
        {
            _needUpdateExpression = true;
        }
    }
}
