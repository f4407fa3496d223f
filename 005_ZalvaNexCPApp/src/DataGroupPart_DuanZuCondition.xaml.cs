/*
 * A WPF panel holds one break-group condition: a position list, a dash-separated set of values and
 * a hit count, each backed by a text editor, plus an enable checkbox whose content is the title.
 * Assigning Position, Value or HitCount through their setters marks the cached expression stale,
 * and the next read of Expression rebuilds it with GetExpression. ToXml and LoadXml round-trip the
 * same six attributes, and LoadXml reads NumberGroup first because its Position fallback looks up
 * that group. The edit button derives a value range from the current lottery's number infos and
 * opens a modal editor that receives this control. The close button only raises OnAskDelete for
 * the owner to act on.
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
    /// <summary>
    /// 断组设置Part
    /// </summary>
    public partial class DataGroupPart_DuanZuCondition : UserControl, IGroupCondition
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="playType"></param>
        /// <param name="numberGroup"></param>
        public DataGroupPart_DuanZuCondition(LotteryPlayType playType, string numberGroup = "")
        {
            this.InitializeComponent();
            this.CurrentPlayType = playType;
            this.NumberGroup = numberGroup;
            // A null numberGroup and the default empty string both give the bare suffix as the
            // title; any other name is prefixed, so group "A" gives "A断组设置".
            if (numberGroup != null)
            {
                this.ConditionTitle = numberGroup + "断组设置";
            }
            else
            {
                this.ConditionTitle = "断组设置";
            }
        }

        #endregion

        #region IGroupCondition 成员

        #region CurrentPlayType

        /// <summary>
        /// 当前玩法类型
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        #endregion
        #region NumberGroup

        /// <summary>
        /// 号码组
        /// </summary>
        public string NumberGroup { get; set; }

        #endregion
        #region CanConditionDelete
        /// <summary>
        /// 条件是否可以删除
        /// </summary>
        public bool CanConditionDelete
        {
            get
            {
                // Backed by the close button's visibility: only Visible reads as true, so a button
                // made Hidden elsewhere reads as false. Setting false collapses the button.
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
                // The title is stored as the checkbox content and read back through ToString.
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
                // IsChecked is a nullable bool, so .Value throws InvalidOperationException if the
                // checkbox holds the indeterminate null state.
                return this.CheckBox_IsConditionEnabled.IsChecked.Value;
            }
            set
            {
                this.CheckBox_IsConditionEnabled.IsChecked = value;
            }
        }
        #endregion
        #region HitCount
        /// <summary>
        /// 命中个数
        /// </summary>
        public string HitCount
        {
            get
            {
                return this.TextEditor_HitCount.Text;
            }
            set
            {
                // Assigning the same text does nothing, so the cached expression stays valid;
                // different text marks it stale before the editor is updated. Value and Position
                // follow the same rule.
                if (value == this.TextEditor_HitCount.Text)
                {
                    return;
                }
                _needUpdateExpression = true;
                this.TextEditor_HitCount.Text = value;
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
                if (value == this.TextEditor_Value.Text)
                {
                    return;
                }
                _needUpdateExpression = true;
                this.TextEditor_Value.Text = value;
            }
        }
        #endregion
        #region Position
        /// <summary>
        /// 位置表达式
        /// </summary>
        public string Position
        {
            get
            {
                return this.TextEditor_Position.Text;
            }
            set
            {
                if (value == this.TextEditor_Position.Text)
                {
                    return;
                }
                _needUpdateExpression = true;
                this.TextEditor_Position.Text = value;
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
                // Lazy cache: GetExpression runs on the first read and again only after a setter
                // has changed Position, Value or HitCount. Otherwise the stored result is
                // returned.
                if (_needUpdateExpression)
                {
                    _expression = GetExpression();
                    _needUpdateExpression = false;
                }
                return _expression;
            }
        }

        private ConditionExpData GetExpression()
        {
            // A blank value gives the type's default instead of an expression, which callers see
            // apart from the -1 error result.
            if (string.IsNullOrWhiteSpace(Value))
            {
                return default(ConditionExpData);
            }
            try
            {
                //计算表达式
                List<string> pList = new List<string>();
                // Positions are split on spaces and values on dashes. RemoveEmptyEntries drops
                // repeated separators, so "A  B" gives [A, B] and "1--2" gives [1, 2].
                pList = Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                List<string> vList = Value.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                StringBuilder sb = new StringBuilder();
                // Builds one 并(...) per value, holding a 不在(position,value) for every position.
                // These are summed with 相加 and compared by 在 against HitCount. For Position "A B",
                // Value "1-2" and HitCount "1" the result is
                // 在(相加(并(不在(A,1),不在(B,1)),并(不在(A,2),不在(B,2))),1).
                sb.Append("在(相加(");
                foreach (string v in vList)
                {
                    sb.Append("并(");
                    foreach (string p in pList)
                    {
                        sb.Append("不在(");
                        sb.Append(p);//位置
                        sb.Append(",");
                        sb.Append(v);//字符
                        sb.Append("),");
                    }
                    // Drops the comma left after the last 不在(...) before the 并 group is closed.
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append("),");
                }
                // Drops the comma left after the last 并(...) group. HitCount is then appended
                // exactly as typed, with no check here.
                sb.Remove(sb.Length - 1, 1);
                sb.Append("),");
                sb.Append(HitCount);
                sb.Append(")");
                // Code 1 with the text marks success; the catch instead returns -1 with no text
                // and a message.
                return new ConditionExpData(1, sb.ToString(), null);
            }
            catch
            {
                return new ConditionExpData(-1, null, "条件输入错误！");
            }
        }
        #endregion
        #region ToString

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Display text with the position, value and hit count labels only. NumberGroup and the
            // enabled state are left out.
            return "位置：" + Position + "    号码组：" + Value + "    断组个数：" + HitCount;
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
            // XAttribute rejects a null value. A null NumberGroup is omitted; a title-less
            // checkbox makes this throw.
            return new XElement(DUANZUSETTING,
                //位置
                new XAttribute("Position", Position),
                //值
                new XAttribute("Value", Value),
                //命中个数
                new XAttribute("HitCount", HitCount),
                //序列名
                NumberGroup != null ? new XAttribute("NumberGroup", NumberGroup) : null,
                //条件标题
                new XAttribute("ConditionTitle", ConditionTitle),
                //是否启用
                new XAttribute("IsConditionEnabled", IsConditionEnabled.ToString())
             );
        }

        /// <summary>
        /// 加载Xml
        /// </summary>
        public void LoadXml(XElement xml)
        {
            //序列名
            XAttribute aNumberGroup = xml.Attribute("NumberGroup");
            // NumberGroup is read before Position because the Position fallback below indexes the
            // group dictionary with it.
            if (aNumberGroup != null)
            {
                this.NumberGroup = aNumberGroup.Value;
            }
            //位置
            XAttribute aPosition = xml.Attribute("Position");
            if (aPosition != null)
            {
                // Goes through the property setter, so a changed position also marks the cached
                // expression stale.
                this.Position = aPosition.Value;
            }
            else
            {
                //默认使用号码组中的所有位置
                Dictionary<string, List<int>> numberGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
                List<LotteryNumberInfo> numberList = new List<LotteryNumberInfo>();
                // Throws KeyNotFoundException when NumberGroup is not a key of the current
                // lottery's groups, and ArgumentNullException when it is null.
                foreach (int index in numberGroups[NumberGroup])
                {
                    // Keeps only the group's indices that the current play type also uses, in the
                    // group's own order.
                    if (CurrentPlayType.NumberIndexs.Contains(index))
                    {
                        numberList.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                    }
                }
                // Names are joined with single spaces, which is the separator GetExpression splits
                // on.
                Position = numberList.Select(x => x.Name).ToSplitString(" ");
            }
            //值
            XAttribute aValue = xml.Attribute("Value");
            if (aValue != null)
            {
                this.Value = aValue.Value;
            }
            //命中个数
            XAttribute aHitCount = xml.Attribute("HitCount");
            if (aHitCount != null)
            {
                this.HitCount = aHitCount.Value;
            }
            //条件标题
            XAttribute aConditionTitle = xml.Attribute("ConditionTitle");
            if (aConditionTitle != null)
            {
                this.ConditionTitle = aConditionTitle.Value;
            }
            //是否启用
            XAttribute aIsConditionEnabled = xml.Attribute("IsConditionEnabled");
            if (aIsConditionEnabled != null)
            {
                // Convert.ToBoolean accepts "True" or "False" in any case, matching what ToXml
                // writes. Any other text throws FormatException.
                this.IsConditionEnabled = Convert.ToBoolean(aIsConditionEnabled.Value);
            }
        }
        #endregion

        #endregion
        #region 变量
        /// <summary>
        /// 断组设置名
        /// </summary>
        public const string DUANZUSETTING = "DuanZuSetting";
        //是否需要更新表达式
        private bool _needUpdateExpression = true;
        private ConditionExpData _expression;
        #endregion

        private void CloseButton_Click_1(object sender, RoutedEventArgs e)
        {
            // The control does not remove itself. The subscriber decides what deletion means.
            if (this.OnAskDelete != null)
            {
                this.OnAskDelete(this, new EventArgs());
            }
        }

        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            //获取所有与该条件相关的标识符的名称
            string numberGroup = NumberGroup;
            Dictionary<string, List<int>> numberGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
            List<LotteryNumberInfo> numberList = new List<LotteryNumberInfo>();
            // Same filtering as the Position fallback in LoadXml: this group's indices that the
            // play type uses.
            foreach (int index in numberGroups[numberGroup])
            {
                if (CurrentPlayType.NumberIndexs.Contains(index))
                {
                    numberList.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                }
            }
            // The window gets the lowest MinValue and the highest MaxValue across those numbers,
            // plus this control. Min and Max throw InvalidOperationException if no index of the
            // group belongs to the play type.
            var win = new DuanZuSettingEditWindow(CurrentPlayType, numberList.Min(x => x.MinValue), numberList.Max(x => x.MaxValue), NumberGroup, this)
            {
                Title = NumberGroup + "断组设置",
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // Modal: the call blocks until the editor window closes.
            win.ShowDialog();
        }
    }
}
