/*
 * Provides a WPF condition panel that turns a space-separated position list, a hyphen-separated
 * list of values and a hit count into one filter expression string, and saves and restores those
 * settings as an XML element. Assigning a different value to HitCount, Value or Position marks a
 * cached expression stale, and the Expression getter rebuilds it on the next read. LoadXml
 * restores NumberGroup before Position because, when no Position is stored, positions are derived
 * from that group's numbers filtered by the current play type. The edit button opens a modal
 * window bounded by the same filtered numbers, and the close button only raises OnAskDelete for
 * the owner to act on.
 */
using ZalvaNex.Controls;
using ZalvaNex.CP.App.Analysises.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 断组条件控件
    /// </summary>
    public partial class DataGroupPart_DuanZuCondition : UserControl ,IGroupCondition
    {
        /// <summary>
        /// Name of the XML element produced by ToXml.
        /// </summary>
        public const string DUANZUSETTING = "DuanZuSetting";

        /// <summary>
        /// A null group gives the plain title; the default empty string gives the same text, since
        /// prepending an empty string changes nothing.
        /// </summary>
        public DataGroupPart_DuanZuCondition(string numberGroup = "")
        {
            InitializeComponent();
            NumberGroup = numberGroup;
            if (numberGroup != null)
            {
                ConditionTitle = numberGroup + "断组设置";
            }
            else
            {
                ConditionTitle = "断组设置";
            }
        }
        /// <summary>
        /// Key into the current lottery's NumberGroups; the edit button and the Position fallback
        /// in LoadXml both look it up there, so it has to name an existing group before either
        /// runs.
        /// </summary>
        public string NumberGroup { get; set; }

        /// <summary>
        /// 是否可以删除条件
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
        /// <summary>
        /// 条件标题
        /// </summary>
        public string ConditionTitle
        {
            get { return this.CheckBox_IsConditionEnabled.Content != null ? this.CheckBox_IsConditionEnabled.Content.ToString() : null; }
            set { this.CheckBox_IsConditionEnabled.Content = value; }
        }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsConditionEnabled
        {
            // IsChecked is a nullable bool, so reading Value requires the checkbox to hold true or
            // false rather than the null state.
            get { return this.CheckBox_IsConditionEnabled.IsChecked.Value; }
            set { this.CheckBox_IsConditionEnabled.IsChecked = value; }
        }

        public string HitCount
        {
            get { return this.TextEditor_HitCount.Text; }
            set
            {
                // Unchanged text returns early so the cached expression stays valid; only a real
                // change assigned here marks it for rebuilding.
                if (value == this.TextEditor_HitCount.Text) return;
                _needUpdateExpression = true;
                this.TextEditor_HitCount.Text = value;
            }
        }
        public string Value
        {
            get { return this.TextEditor_Value.Text; }
            set
            {
                // Same staleness rule as HitCount; GetExpression splits this text on '-' into the
                // value list.
                if (value == this.TextEditor_Value.Text) return;
                _needUpdateExpression = true;
                this.TextEditor_Value.Text = value;
            }
        }
        public string Position
        {
            get { return this.TextEditor_Position.Text; }
            set
            {
                // Same staleness rule; GetExpression splits this text on spaces, dropping empty
                // entries, into the position names.
                if (value == this.TextEditor_Position.Text) return;
                _needUpdateExpression = true;
                this.TextEditor_Position.Text = value;
            }
        }

        /// <summary>
        /// Starts true so the first read of Expression builds the string.
        /// </summary>
        bool _needUpdateExpression = true;
        string _expression = "";
        /// <summary>
        /// The getter calls GetExpression only while the flag is set and then clears it, so
        /// repeated reads reuse the last string until an input changes.
        /// </summary>
        public string Expression
        {
            get
            {
                if (_needUpdateExpression)
                {
                    GetExpression();
                    _needUpdateExpression = false;
                }
                return _expression;
            }
            private set
            {
                if (_expression == value) return;
                _expression = value;
            }
        }

        /// <summary>
        /// Builds 在(相加(...),HitCount) with one 并(...) per value, each holding a 不在(position,value)
        /// for every position; for example Position "A B", Value "1-2" and HitCount "1" give
        /// 在(相加(并(不在(A,1),不在(B,1)),并(不在(A,2),不在(B,2))),1). A blank Value yields an empty
        /// expression.
        /// </summary>
        private void GetExpression()
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                Expression = "";
                return;
            }
            var poss = new List<string>();
            poss = Position.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var values = Value.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            StringBuilder builder = new StringBuilder();
            builder.Append("在(相加(");
            string pos;
            foreach (var item in values)
            {
                builder.Append("并(");
                foreach (var item2 in poss)
                {
                    pos = item2;
                    builder.Append("不在(");
                    builder.Append(pos);
                    builder.Append(",");
                    builder.Append(item);
                    builder.Append("),");
                }
                // Drops the comma after the last 不在 term before closing this 并 group.
                builder.Remove(builder.Length - 1, 1);
                builder.Append("),");
            }
            // Drops the comma after the last 并 group before closing 相加 and appending the hit
            // count.
            builder.Remove(builder.Length - 1, 1);
            builder.Append("),");
            builder.Append(HitCount);
            builder.Append(")");
            Expression = builder.ToString();
        }

        public override string ToString()
        {
            return "位置：" + Position + "    号码组：" + Value + "    断组个数：" + HitCount;
        }


        public event EventHandler OnAskDelete;
        /// <summary>
        /// IsConditionEnabled is written as "True" or "False" so LoadXml can read it back with
        /// Convert.ToBoolean.
        /// </summary>
        public XElement ToXml()
        {
            // XAttribute throws on a null value, so none of these properties may be null when
            // saving; the constructor can leave NumberGroup null, so it is omitted then.
            XElement xml = new XElement(DUANZUSETTING,
                new XAttribute("Position", Position),
                new XAttribute("Value", Value),
                new XAttribute("HitCount", HitCount),
                NumberGroup != null ? new XAttribute("NumberGroup", NumberGroup) : null,
                new XAttribute("ConditionTitle", ConditionTitle),
                new XAttribute("IsConditionEnabled", IsConditionEnabled.ToString()));
            return xml;
        }

        /// <summary>
        /// A missing attribute leaves the current value in place, except Position, which is rebuilt
        /// from NumberGroup; that is why NumberGroup is read first. Position, Value and HitCount
        /// are set through their properties, so a changed value marks the expression for
        /// rebuilding.
        /// </summary>
        public void LoadXml(XElement xml)
        {
            XAttribute xa = xml.Attribute("NumberGroup");
            if (xa != null)//兼容老版本
            {
                NumberGroup = xa.Value;
            }
            xa = xml.Attribute("Position");
            if (xa != null)
            {
                Position = xa.Value;
            }
            else
            {
                // Fallback: the names of the group's numbers that the current play type includes,
                // joined with spaces, which is the format GetExpression splits on.
                var groups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
                var infos = groups[NumberGroup];
                var infos2 = new List<LotteryNumberInfo>();
                foreach (var item in infos)
                {
                    if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(item))
                    {
                        infos2.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[item]);
                    }

                }
                Position = infos2.Select(x => x.Name).ToSplitString(" ");
            }
            xa = xml.Attribute("Value");
            if (xa != null)
            {
                Value = xa.Value;
            }
            xa = xml.Attribute("HitCount");
            if (xa != null)
            {
                HitCount = xa.Value;
            }
            xa = xml.Attribute("ConditionTitle");
            if (xa != null)
            {
                ConditionTitle = xa.Value;
            }
            xa = xml.Attribute("IsConditionEnabled");
            if (xa != null)
            {
                IsConditionEnabled = Convert.ToBoolean(xa.Value);
            }
        }

        /// <summary>
        /// Raises OnAskDelete only when there is a subscriber; removing the control is left to that
        /// subscriber.
        /// </summary>
        private void CloseButton_Click_1(object sender, RoutedEventArgs e)
        {
            if (OnAskDelete != null)
            {
                OnAskDelete(this, new EventArgs());
            }
        }

        /// <summary>
        /// Collects the group's numbers that belong to the current play type and passes their
        /// smallest MinValue and largest MaxValue to the editor as the allowed range, so at least
        /// one such number must exist. The window also receives this control and is shown modally.
        /// </summary>
        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            string key = this.NumberGroup;
            var groups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
            var infos = groups[key];
            var infos2 = new List<LotteryNumberInfo>();
            foreach (var item2 in infos)
            {
                if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(item2))
                {
                    infos2.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[item2]);
                }

            }
            DuanZuSettingEditWindow window = new DuanZuSettingEditWindow(infos2.Min(x => x.MinValue), infos2.Max(x => x.MaxValue), this.NumberGroup, this);
            window.Title = this.NumberGroup + "断组设置";
            window.Owner = Window.GetWindow(this);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }
    }
}
