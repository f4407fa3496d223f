/*
 * A single output-condition row in a group editor: it holds a position list, a number value and a
 * hit count in text editors, and turns them into a rule expression string. That expression is
 * built lazily; each property setter that changes an input sets a dirty flag, and the Expression
 * getter rebuilds the text only when the flag is set. ToXml and LoadXml save and restore the
 * inputs as attributes of one element. The edit button opens a modal window bounded by the value
 * range of the group's positions, and the close button only raises OnAskDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public partial class DataGroupPart_OutputCondition : UserControl, IGroupCondition
    {
        #region private field

        /// <summary>
        /// Starts true so the first read of Expression builds the text even if no setter has run
        /// yet.
        /// </summary>
        bool _needUpdateExpression = true;
        
        string _expression = "";
        
        #endregion

        #region ctor

        public DataGroupPart_OutputCondition(string numberGroup = "")
        {
            InitializeComponent();
            NumberGroup = numberGroup;
            // Defaults to the empty string, so an omitted argument still takes this branch and the
            // title is just the suffix.
            if (numberGroup != null)
            {
                ConditionTitle = numberGroup + "出号设置";
            }
            else
            {
                ConditionTitle = "出号设置";
            }
        }

        #endregion

        #region public event and inner event

        public event EventHandler OnAskDelete;

        #endregion

        #region property

        public string NumberGroup { get; set; }
        
        /// <summary>
        /// 设置该条件是否现实删除按钮
        /// </summary>
        public bool CanConditionDelete
        {
            get
            {
                return CloseButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                CloseButton.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 设置该条件标题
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

        /// <summary>
        /// 条件是否可用
        /// </summary>
        public bool IsConditionEnabled
        {
            get
            {
                // Reads IsChecked.Value, so this relies on the check box holding true or false
                // rather than no state.
                return this.CheckBox_IsConditionEnabled.IsChecked.Value;
            }
            set
            {
                this.CheckBox_IsConditionEnabled.IsChecked = value;
            }
        }

        public string HitCount
        {
            get
            {
                return this.TextEditor_HitCount.Text;
            }
            set
            {
                // Returns early on an unchanged value so the cached expression is not marked dirty
                // for nothing; HitCount, Value, Position and HasExtendRule setters all follow this
                // pattern.
                if (value == TextEditor_HitCount.Text) { return; }
                _needUpdateExpression = true;
                this.TextEditor_HitCount.Text = value;
            }
        }

        public string Value
        {
            get
            {
                return this.TextEditor_Value.Text;
            }
            set
            {
                if (value == TextEditor_Value.Text) { return; }
                _needUpdateExpression = true;
                this.TextEditor_Value.Text = value;
            }
        }

        public string Position
        {
            get
            {
                return this.TextEditor_Position.Text;
            }
            set
            {
                if (value == TextEditor_Position.Text) { return; }
                _needUpdateExpression = true;
                this.TextEditor_Position.Text = value;
            }
        }

        public bool HasExtendRule
        {
            get
            {
                return TextBlock_ExtendRule.Visibility == Visibility.Visible;
            }
            set
            {
                // The extend rule is stored only as the visibility of its text block, so the
                // comparison is against the current visibility.
                if (value == (TextBlock_ExtendRule.Visibility == Visibility.Visible))
                    return;
                _needUpdateExpression = true;
                TextBlock_ExtendRule.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Expression
        {
            get
            {
                // Clears the flag after GetExpression, so later reads reuse _expression until a
                // setter marks it dirty again.
                if (_needUpdateExpression)
                {
                    GetExpression();
                    _needUpdateExpression = false;
                }
                return _expression;
            }
            private set
            {
                if (_expression == value) { return; }
                _expression = value;
            }
        }

        #endregion

        #region public method

        /// <summary>
        /// Despite its name this returns nothing; it writes the result through the private
        /// Expression setter. An empty or whitespace Value, or a Position with no space-separated
        /// entries, yields an empty expression. Example with Position "A", Value "3", HitCount "1":
        /// the text is 在(在(A,3),1). With Position "A B", it becomes 在(相加(在(A,3),在(B,3)),1).
        /// </summary>
        private void GetExpression()
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                Expression = "";
                return;
            }
            var pl = new List<string>();
            // Splitting on single spaces with RemoveEmptyEntries means repeated spaces do not
            // create empty positions.
            pl = Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Without a position there is nothing to count the value in.
            if (pl.Count == 0)
            {
                Expression = "";
                return;
            }
            StringBuilder exp = new StringBuilder();
            // The extend-rule prefix is added only when there are two or more positions; a single
            // position ignores HasExtendRule. The opening 并( is closed by the matching check near
            // the end, so both conditions must stay identical.
            if (HasExtendRule && pl.Count > 1)
            {
                exp.Append("并(").Append("等于(不同数(").Append(pl.ToSplitString(",")).Append("),").Append(pl.Count).Append("),");
            }

            exp.Append("在(");
            if (pl.Count > 1)
            {
                exp.Append("相加(");
            }
            foreach (var s in pl)
            {
                string sr = s;
                exp.Append("在(");
                exp.Append(sr).Append(",").Append(Value);
                exp.Append("),");
            }
            // Drops the trailing comma after the last inner clause.
            exp.Remove(exp.Length - 1, 1);
            if (pl.Count > 1)
            {
                exp.Append(")");
            }

            // HitCount is appended as typed, so an empty hit count still produces a trailing comma
            // before the closing bracket.
            exp.Append(",").Append(HitCount).Append(")");
            if (HasExtendRule && pl.Count > 1)
            {
                exp.Append(")");
            }

            Expression = (exp.ToString());

        }

        public override string ToString()
        {
            return "位置：" + Position + "    号码：" + Value + "    命中个数：" + HitCount
                + (HasExtendRule ? "    附加规则：" + TextEditor_ExtendRule.Text : "");
        }

        public const string OUTPUTSETTING = "OutputSetting";

        /// <summary>
        /// Every attribute is written from the current control state; the boolean flags are stored
        /// as their ToString text, which LoadXml reads back with Convert.ToBoolean.
        /// </summary>
        public XElement ToXml()
        {
            XElement x = new XElement(OUTPUTSETTING
                , new XAttribute("Position", Position)
                , new XAttribute("Value", Value)
                , new XAttribute("HitCount", HitCount)
                , new XAttribute("NumberGroup", NumberGroup)
                , new XAttribute("ConditionTitle", ConditionTitle)
                , new XAttribute("IsConditionEnabled", IsConditionEnabled.ToString())
                , new XAttribute("HasExtendRule", HasExtendRule.ToString()));
            return x;
        }

        public void LoadXml(XElement xml)
        {
            // NumberGroup is restored first because the fallback for a missing Position attribute
            // looks the positions up by this group name.
            XAttribute tmp = xml.Attribute("NumberGroup");
            if (tmp != null) { NumberGroup = tmp.Value; }

            tmp = xml.Attribute("Position");
            if (tmp != null)
            {
                Position = tmp.Value;
            }
            else
            {
                // Without a stored Position, the list is rebuilt from the group's number indexes,
                // keeping only those in the current play type, and their names are joined with
                // spaces.
                var numGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
                var tmp1 = new List<LotteryNumberInfo>();
                foreach (var index in numGroups[this.NumberGroup])
                {
                    if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                    {
                        tmp1.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                    }
                }
                Position = tmp1.Select(x => x.Name).ToSplitString(" ");
            }

            tmp = xml.Attribute("Value");
            if (tmp != null) { Value = tmp.Value; }

            tmp = xml.Attribute("HitCount");
            if (tmp != null) { HitCount = tmp.Value; }

            tmp = xml.Attribute("HasExtendRule");
            // Each restored input goes through its property setter, so loading marks the
            // expression for rebuilding.
            if (tmp != null) { HasExtendRule = Convert.ToBoolean(tmp.Value); }

            tmp = xml.Attribute("ConditionTitle");
            if (tmp != null)
            {
                ConditionTitle = tmp.Value;
            }

            tmp = xml.Attribute("IsConditionEnabled");
            if (tmp != null)
            {
                IsConditionEnabled = Convert.ToBoolean(tmp.Value);
            }
        }

        #endregion

        private void CloseButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Only raises the request; removing the row is left to whoever handles the event.
            if (OnAskDelete != null)
            {
                OnAskDelete(this, new EventArgs());
            }
        }

        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            string name = this.NumberGroup;
            var numGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
            var numInfos = new List<LotteryNumberInfo>();
            // Collects the positions of this group that the current play type uses; their smallest
            // MinValue and largest MaxValue bound the edit window's value range.
            foreach (var index in numGroups[name])
            {
                if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                {
                    numInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                }
            }
            // The control itself is passed in, and the dialog is modal and centred on the window
            // that hosts this control.
            new OutputSettingEditWindow(numInfos.Min(x => x.MinValue), numInfos.Max(x => x.MaxValue), NumberGroup, this)
            {
                Title = NumberGroup + "出号设置",
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }
    }
}
