/*
 * Builds one number group's output setting from positions, a number value, a hit count and an
 * extend-rule flag, and turns it into a condition expression string wrapped in ConditionExpData.
 * The property setters write into the editors and mark the cached expression stale, and Expression
 * rebuilds it through GetExpression only on the next read after such a change. ToXml and LoadXml
 * save and restore the same fields as attributes of an OutputSetting element. When Position is
 * absent, LoadXml fills it with the names of the group's numbers that the play type uses. The edit
 * button opens OutputSettingEditWindow as a modal dialog, bounded by those numbers' minimum and
 * maximum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataGroupPart_OutputCondition.xaml 的交互逻辑
    /// </summary>
    public partial class DataGroupPart_OutputCondition : UserControl, IGroupCondition
    {
        /// <summary>
        /// Element name written by ToXml for this condition.
        /// </summary>
        public const string OUTPUTSETTING = "OutputSetting";

        /// <summary>
        /// Cached result of GetExpression, valid only while _needUpdateExpression is false.
        /// </summary>
        private ConditionExpData _expression;
        /// <summary>
        /// Starts true so the first read of Expression builds the cache. It is set again only by
        /// the HitCount, Value, Position and HasExtendRule setters.
        /// </summary>
        private bool _needUpdateExpression = true;

        public event EventHandler OnAskDelete;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="playType">当前玩法</param>
        /// <param name="numberGroup">号码组</param>
        public DataGroupPart_OutputCondition(LotteryPlayType playType, string numberGroup = "")
            : base()
        {
            InitializeComponent();

            this.CurrentPlayType = playType;
            this.NumberGroup = numberGroup;
            // With the default empty numberGroup the title is just "出号设置". Only a null group skips
            // the prefix.
            ConditionTitle = numberGroup != null ? (numberGroup + "出号设置") : "出号设置";
        }

        #endregion

        /// <summary>
        /// 当前玩法
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }
        /// <summary>
        /// 号码组
        /// </summary>
        public string NumberGroup { get; set; }
        /// <summary>
        /// 条件可以删除
        /// </summary>
        public bool CanConditionDelete { get { return CloseButton.Visibility == Visibility.Visible; } set { CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        /// <summary>
        /// 整个出号设置的标题
        /// </summary>
        public string ConditionTitle { get { return CheckBox_IsConditionEnabled.Content == null ? null : CheckBox_IsConditionEnabled.Content.ToString(); } set { CheckBox_IsConditionEnabled.Content = value; } }
        /// <summary>
        /// 条件是否可用
        /// </summary>
        public bool IsConditionEnabled { get { return CheckBox_IsConditionEnabled.IsChecked.Value; } set { CheckBox_IsConditionEnabled.IsChecked = value; } }
        /// <summary>
        /// 命中次数
        /// </summary>
        public string HitCount
        {
            get { return TextEditor_HitCount.Text; }
            set
            {
                // An unchanged value returns early, so rewriting the same text does not force the
                // expression to be rebuilt.
                if (value == TextEditor_HitCount.Text) { return; }
                this._needUpdateExpression = true;
                TextEditor_HitCount.Text = value;
            }
        }
        /// <summary>
        /// 号码
        /// </summary>
        public string Value
        {
            get { return TextEditor_Value.Text; }
            set
            {
                if (value == TextEditor_Value.Text) { return; }
                this._needUpdateExpression = true;
                TextEditor_Value.Text = value;
            }
        }
        /// <summary>
        /// 位置
        /// </summary>
        public string Position
        {
            get { return TextEditor_Position.Text; }
            set
            {
                if (value == TextEditor_Position.Text) { return; }
                this._needUpdateExpression = true;
                TextEditor_Position.Text = value;
            }
        }
        /// <summary>
        /// 是否自定义附加规则
        /// </summary>
        public bool HasExtendRule
        {
            get { return TextBlock_ExtendRule.Visibility == Visibility.Visible; }
            set
            {
                // Compares against the current visibility so that only a real change of the flag
                // marks the expression stale.
                if (value == (TextBlock_ExtendRule.Visibility == Visibility.Visible)) { return; }
                this._needUpdateExpression = true;
                TextBlock_ExtendRule.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #region 来自IGroupCondition

        /// <summary>
        /// Lazy cache. A blank Value or empty Position gives default(ConditionExpData), and that
        /// result is cached too until a setter changes something.
        /// </summary>
        public ConditionExpData Expression { get { if (this._needUpdateExpression) { this._expression = this.GetExpression(); this._needUpdateExpression = false; } return this._expression; } }

        /// <summary>
        /// 获取条件表达式数据信息
        /// </summary>
        private ConditionExpData GetExpression()
        {
            if (string.IsNullOrWhiteSpace(this.Value)) { return default(ConditionExpData); }

            // Positions are space-separated tokens, and repeated spaces yield no empty entries.
            // For example, "A  B" gives two positions, A and B.
            var positions = this.Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (positions.Count == 0) { return default(ConditionExpData); }
            StringBuilder sb = new StringBuilder();

            // The extend rule only matters with two or more positions. It wraps the whole
            // expression in 并(等于(不同数(positions),count), …). A single position gets no wrapper even
            // when the flag is set.
            if (this.HasExtendRule && positions.Count > 1)
            {
                sb.Append("并(等于(不同数(").Append(positions.ToSplitString(",")).Append("),").Append(positions.Count).Append("),");
            }

            // Trace for positions A B, value V, hit count H, no extend rule:
            // 在(相加(在(A,V),在(B,V)),H). With one position A it is 在(在(A,V),H).
            sb.Append("在(");
            if (positions.Count > 1) { sb.Append("相加("); }
            foreach (var x in positions)
            {
                sb.Append("在(");
                sb.Append(x);
                sb.Append(",");
                sb.Append(this.Value);
                sb.Append("),");
            }
            // Drops the trailing comma of the last 在(...) item; zero positions returned earlier.
            sb.Remove(sb.Length - 1, 1);
            // Closes 相加( only when it was opened at the same count check above.
            if (positions.Count > 1) { sb.Append(")"); }

            sb.Append(",");
            sb.Append(this.HitCount);
            sb.Append(")");

            // Closes the 并( wrapper under the same condition that opened it, so the parentheses
            // stay balanced.
            if (this.HasExtendRule && positions.Count > 1)
            {
                sb.Append(")");
            }

            // The number 1 is passed unchanged into ConditionExpData together with the built text.
            return new ConditionExpData(1, sb.ToString());
        }

        #endregion

        #region IConditionInterface

        public override string ToString()
        {
            // The extend-rule editor's text appears only while the extend rule is shown.
            return "位置：" + this.Position + "    号码：" + this.Value + "    命中个数：" + this.HitCount + (this.HasExtendRule ? "    附加规则：" + this.TextEditor_ExtendRule.Text : "");
        }

        public XElement ToXml()
        {
            return new XElement(OUTPUTSETTING,
                new XAttribute("Position", this.Position),
                new XAttribute("Value", this.Value),
                new XAttribute("HitCount", this.HitCount),
                new XAttribute("NumberGroup", this.NumberGroup),
                new XAttribute("ConditionTitle", this.ConditionTitle),
                new XAttribute("IsConditionEnabled", this.IsConditionEnabled.ToString()),
                new XAttribute("HasExtendRule", this.HasExtendRule.ToString()));
        }

        /// <summary>
        /// Each attribute is optional, and a missing one leaves the current value in place.
        /// HasExtendRule and IsConditionEnabled go through Convert.ToBoolean, which accepts
        /// "True"/"False" as written by ToXml.
        /// </summary>
        public void LoadXml(XElement xml)
        {
            var temp = xml.Attribute("NumberGroup");
            // NumberGroup must be read first because the Position fallback below looks up the
            // group by it.
            if (temp != null) { NumberGroup = temp.Value; }

            temp = xml.Attribute("Position");
            if (temp != null) { Position = temp.Value; }
            else
            {
                // Fallback position list: the group's number indexes kept only if the play type
                // uses them, mapped to their names in group order.
                var numberGroupDict = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

                var numberInfos = new List<LotteryNumberInfo>();
                foreach (var i in numberGroupDict[NumberGroup])
                {
                    if (CurrentPlayType.NumberIndexs.Contains(i))
                    {
                        numberInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[i]);
                    }
                }
                // Assigned through the setter, so the expression is marked stale like any other
                // change.
                Position = numberInfos.Select(x => x.Name).ToSplitString(" ");
            }

            temp = xml.Attribute("Value");
            if (temp != null) { Value = temp.Value; }

            temp = xml.Attribute("HitCount");
            if (temp != null) { HitCount = temp.Value; }

            temp = xml.Attribute("HasExtendRule");
            if (temp != null) { HasExtendRule = Convert.ToBoolean(temp.Value); }

            temp = xml.Attribute("ConditionTitle");
            if (temp != null) { ConditionTitle = temp.Value; }

            temp = xml.Attribute("IsConditionEnabled");
            if (temp != null) { IsConditionEnabled = Convert.ToBoolean(temp.Value); }
        }

        #endregion

        #region Event Handler

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // The event is raised only when a handler is attached.
            if (OnAskDelete != null)
            {
                this.OnAskDelete(this, new EventArgs());
            }
        }

        private void OnEditButtonClick(object sender, RoutedEventArgs e)
        {
            //弹窗编辑附加规则
            string numberGroup = this.NumberGroup;
            var numberGroupDict = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

            var numberInfos = new List<LotteryNumberInfo>();
            // Same index filtering as the LoadXml fallback. The dialog's value range is the lowest
            // MinValue and highest MaxValue over these numbers.
            foreach (var i in numberGroupDict[numberGroup])
            {
                if (CurrentPlayType.NumberIndexs.Contains(i))
                {
                    numberInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[i]);
                }
            }

            Window win = new OutputSettingEditWindow(this.CurrentPlayType, numberInfos.Min(x => x.MinValue), numberInfos.Max(x => x.MaxValue), this.NumberGroup, this);
            win.Title = this.NumberGroup + "出号设置";
            // The owner and CenterOwner center the dialog over the window that hosts this control.
            // ShowDialog blocks until it closes.
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            win.ShowDialog();
        }

        #endregion
    }
}
