/*
 * A user control for a group of norm conditions. It holds child DataGroupPart_NormCondition parts
 * in StackPanel_ConditionPanel and combines their expressions under one of four group modes stored
 * in GroupLuoJi. Expression joins the child expressions with commas and wraps them in the function
 * call for the current mode, returning null if any child has no expression. ToXml and LoadXml
 * round-trip the title, enabled flag, mode and one child element per condition, and LoadXml
 * rebuilds the children through the norm manager. The edit button opens a modal edit window, and
 * the close button raises OnAskDelete so the owner can remove the control.
 */
using ZalvaNex.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataGroupPart_NormGroupCondition.xaml 的交互逻辑
    /// </summary>
    public partial class DataGroupPart_NormGroupCondition : UserControl, IGroupCondition
    {

        /// <summary>
        /// Element name written by ToXml; LoadXml does not check it against the element it is
        /// given.
        /// </summary>
        public const string NORMGROUPCONDITION = "NormGroupCondition";
        /// <summary>
        /// Raised when the close button is clicked; removing the control is left to the handler.
        /// </summary>
        public event EventHandler OnAskDelete;
        /// <summary>
        /// Shared map from group mode number to the label shown in Run_ConditionLuoJi; the
        /// GroupLuoJi setter looks values up here, so only keys 1 to 4 have a label.
        /// </summary>
        public static Dictionary<int, string> GroupLuoJiMap { get; private set; }

        static DataGroupPart_NormGroupCondition()
        {
            GroupLuoJiMap = new Dictionary<int, string>();
            //成立条件：1同时成立(并)；2至少成立一个(或)；3不同时成立(不组中的条件只要条件有不成立就成立,否则不成立),4只成立一个(仅有一个条件成立)
            GroupLuoJiMap.Add(1, "同时成立");
            GroupLuoJiMap.Add(2, "至少成立一个");
            GroupLuoJiMap.Add(3, "不同时成立");
            GroupLuoJiMap.Add(4, "只成立一个");
        }

        /// <summary>
        /// Backing value for GroupLuoJi; this initial 1 does not update Run_ConditionLuoJi, so the
        /// label keeps its XAML text until the setter runs.
        /// </summary>
        private int _groupLuoJi = 1;


        public DataGroupPart_NormGroupCondition()
        {
            InitializeComponent();
        }

        public bool CanConditionEdit
        {
            get
            {
                // The button's visibility is the only stored state for this flag.
                return this.EditButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                this.EditButton.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool CanConditionDelete
        {
            get
            {
                return this.CloseButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                this.CloseButton.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public string ConditionTitle {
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
        public bool IsConditionEnabled
        {
            get
            {
                // IsChecked is a nullable bool, so .Value throws if the check box is ever left
                // indeterminate.
                return this.CheckBox_IsConditionEnabled.IsChecked.Value;
            }
            set
            {
                this.CheckBox_IsConditionEnabled.IsChecked = value;
            }
        }
        public int GroupLuoJi {
            get
            {
                return this._groupLuoJi;
            }
            set
            {
                this._groupLuoJi = value;
                // A value outside 1 to 4 throws KeyNotFoundException here, after the field has
                // already been changed.
                this.Run_ConditionLuoJi.Text = GroupLuoJiMap[this._groupLuoJi];
            }
        }

        public string Expression
        {
            get
            {
                StringBuilder _inner = new StringBuilder();
                string _childExpression;
                // The cast assumes every child of the panel is a DataGroupPart_NormCondition.
                foreach (DataGroupPart_NormCondition _item in this.StackPanel_ConditionPanel.Children)
                {
                    _childExpression = _item.Expression;
                    if (String.IsNullOrWhiteSpace(_childExpression))
                    {
                        // A single blank child expression makes the whole group expression null
                        // instead of a partial call.
                        return null;
                    }
                    _inner.Append(_childExpression)
                        .Append(",");
                }
                // Drops the trailing comma; with no child conditions the builder stays empty and the
                // result is an empty call such as 并().
                if (_inner.Length > 0)
                {
                    _inner.Remove(_inner.Length - 1, 1);
                }
                StringBuilder _sb = new StringBuilder();
                // Example: children with expressions A and B give 并(A,B) in mode 1 and 或(A,B) in
                // mode 2.
                if (this.GroupLuoJi == 1)
                {
                    _sb.Append("并(")
                        .Append(_inner.ToString())
                        .Append(")");
                }
                else if (this.GroupLuoJi == 2)
                {
                    _sb.Append("或(")
                        .Append(_inner.ToString())
                        .Append(")");
                }
                else if (this.GroupLuoJi == 3)
                {
                    // Mode 3 negates the mode-1 form, e.g. 不(并(A,B)).
                    _sb.Append("不(并(")
                        .Append(_inner.ToString())
                        .Append("))");
                }
                else if (this.GroupLuoJi == 4)
                {
                    // Mode 4 sums the child results and compares the sum with 1, e.g.
                    // 等于(相加(A,B),1).
                    _sb.Append("等于(相加(")
                        .Append(_inner.ToString())
                        .Append("),1)");
                }
                // If the field holds a mode outside 1 to 4, no branch appends anything and an
                // empty string is returned.
                return _sb.ToString();
            }
        }

        public override string ToString()
        {
            return this.ConditionTitle;
        }
        public XElement ToXml()
        {
            // XAttribute rejects a null value, so a check box with no content makes this
            // constructor throw.
            XElement _node = new XElement(NORMGROUPCONDITION,
                new XAttribute("ConditionTitle", this.ConditionTitle),
                new XAttribute("IsConditionEnabled", this.IsConditionEnabled.ToString()),
                new XAttribute("GroupLuoJi", this.GroupLuoJi));
            foreach (DataGroupPart_NormCondition _item in this.StackPanel_ConditionPanel.Children)
            {
                _node.Add(_item.ToXml());
            }
            return _node;
        }
        public void LoadXml(XElement xml)
        {
            XAttribute _attr = xml.Attribute("ConditionTitle");
            if (_attr != null)
            {
                this.ConditionTitle = _attr.Value;
            }
            _attr = xml.Attribute("IsConditionEnabled");
            if (_attr != null)
            {
                // Convert.ToBoolean reads the True/False text that ToXml writes.
                this.IsConditionEnabled = Convert.ToBoolean(_attr.Value);
            }
            _attr = xml.Attribute("GroupLuoJi");
            if (_attr != null)
            {
                this.GroupLuoJi = Convert.ToInt32(_attr.Value);
            }

            // Clearing first means loading replaces the current children instead of appending to
            // them.
            this.StackPanel_ConditionPanel.Children.Clear();

            string _normName;
            LotteryDataNorm _norm;
            DataGroupPart_NormCondition _conditionPart;
            foreach (XElement _xml in xml.Elements())
            {
                // Each child element must carry a Norm attribute; without it, Value is read from
                // null and throws.
                _normName = _xml.Attribute("Norm").Value;
                _norm = CoreClient.Current.NormManager.GetNorm(_normName);
                if (_norm == null)
                {
                    // Skips only the unknown norm; later conditions are still loaded.
                    continue;
                }
                _conditionPart = new DataGroupPart_NormCondition(_norm, ConditionPresentType.Auto);
                _conditionPart.LoadXml(_xml);
                _conditionPart.UpdateUIState(1);
                this.StackPanel_ConditionPanel.Children.Add(_conditionPart);
            }
        }

        public void Edit()
        {
            NormGroupConditionEditWindow _win = new NormGroupConditionEditWindow(this);
            // ShowDialog blocks until the window closes; the window is given this control to edit.
            _win.ShowDialog();
        }

        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.Edit();
        }

        private void CloseButton_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.OnAskDelete != null)
            {
                this.OnAskDelete(this, new EventArgs());
            }
        }
    }
}
