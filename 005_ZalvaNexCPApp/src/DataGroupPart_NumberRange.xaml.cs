/*
 * A WPF user control lets the user pick a set of numbers for one number group, then turns that set
 * into a condition expression string. The constructor stores the play type, group, range type and
 * presentation, and then calls Init. Init either shows a text box or builds one ToggleButton per
 * number. Value and Expression are cached. Button or text changes only raise the _needUpdateValue
 * and _needUpdateExpression flags, and the next read rebuilds the compact text, such as "1-3,5",
 * or the expression. ToXml and LoadXml store Group, RangeType, Value and the enabled flag as
 * attributes of one element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 数字范围条件控件，可用于拖码，胆码以及杀码条件
    /// </summary>
    public partial class DataGroupPart_NumberRange : UserControl,IGroupCondition
    {
        #region 字段区

        /// <summary>
        /// 数字范围条件XML节点名称
        /// </summary>
        public const string NUMBERRANGE_CONDITION = "NumberRangeItem";

        /// <summary>
        /// 是否需要更新控件UI值
        /// </summary>
        private bool _needUpdateValue;

        /// <summary>
        /// 与数字对应的按钮
        /// </summary>
        private Dictionary<int, ToggleButton> _buttons;

        /// <summary>
        /// 最大值
        /// </summary>
        private int _maxDataValue;

        /// <summary>
        /// 最小值
        /// </summary>
        private int _minDataValue;

        /// <summary>
        /// 数字的字符串宽度
        /// </summary>
        private int _numberLen;

        /// <summary>
        /// 是否需要更新生成条件表达式
        /// </summary>
        private bool _needUpdateExpression = true;

        /// <summary>
        /// 条件表达式
        /// </summary>
        private ConditionExpData _expression;

        /// <summary>
        /// 是否请求删除条件的事件
        /// </summary>
        public event EventHandler OnAskDelete;
        #endregion

        #region 构造函数
        public DataGroupPart_NumberRange(LotteryPlayType playType,string group,RangeType rangeType,ConditionPresentType presentType = ConditionPresentType.Chart)
        {
            // Creates the named elements (the checkbox, TextEditor_Number, the grids and
            // WrapPanel_Number) that the property accessors and Init use, so it has to run first.
            InitializeComponent();
            CurrentPlayType = playType;

            Group = group;

            RangeType = rangeType;

            PresentType = presentType;

            // Init reads all four properties set above, so it must run after them.
            Init();
        }
        #endregion

        #region 属性区
        /// <summary>
        /// 当前玩法
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        /// <summary>
        /// 条件表现方式
        /// </summary>
        public ConditionPresentType PresentType
        {
            get; private set;
        }

        /// <summary>
        /// 条件名称
        /// </summary>
        public string ConditionTitle
        {
            get { return CheckBox_IsConditionEnabled.Content.ToString(); }
        }

        /// <summary>
        /// 条件分组名称
        /// </summary>
        public string Group
        {
            get; private set;
        }

        /// <summary>
        /// 数字范围条件的类型
        /// </summary>
        public RangeType RangeType
        {
            get; private set;
        }

        /// <summary>
        /// 该条件是否可用
        /// </summary>
        public bool IsConditionEnabled
        {
            get
            {
                // IsChecked is a bool?, so reading .Value throws if the checkbox is ever in the
                // indeterminate (null) state.
                return CheckBox_IsConditionEnabled.IsChecked.Value;
            }
            set
            {
                CheckBox_IsConditionEnabled.IsChecked = value;
            }
        }

        /// <summary>
        /// 获取或者设置条件的值
        /// </summary>
        public string Value
        {
            get
            {
                // In text mode no buttons exist and this flag is never raised, so the typed text
                // is returned as it is; in button mode the text is rebuilt from the checked
                // buttons.
                if (_needUpdateValue)
                {
                    _needUpdateValue = false;

                    // Numbers of the checked buttons in ascending order, which the run detection
                    // below requires.
                    var selectIds = _buttons.Where(x => x.Value.IsChecked == true).Select(y => y.Key).Select(z=>z).OrderBy(s=>s).ToList();

                    StringBuilder sb = new StringBuilder();

                    // Holds the earlier members of the current run of consecutive numbers; the
                    // number that ends the run is not added, so Count is the run length minus one.
                    List<int> ids = new List<int>();

                    // Worked example: checked 1,2,3,5,7,8 gives "1-3,5,7,8"; runs of three or more
                    // become "start-end", while a run of two is written as two comma-separated
                    // numbers.
                    for (int i = 0; i < selectIds.Count; i++)
                    {
                        var id = selectIds[i];

                        if (i < selectIds.Count - 1)
                        {
                            // A gap to the next number closes the current run, or emits a lone
                            // number if no run is open, and is followed by a separator comma.
                            if (selectIds[i + 1] - id != 1)
                            {                                
                                if (ids.Count == 0)
                                {
                                    sb.Append(id);
                                }
                                else
                                {
                                    // Count above one means at least three consecutive numbers
                                    // (for example ids [1,2] plus id 3), so a range is written;
                                    // Count of one means just a pair.
                                    if (ids.Count > 1)
                                    {
                                        sb.Append(ids[0]).Append("-").Append(id);                                        
                                    }
                                    else
                                    {
                                        sb.Append(ids[0]).Append(",").Append(id);
                                    }
                                    ids.Clear();
                                }
                                sb.Append(",");
                            }
                            else
                            {
                                // The next number is consecutive, so this one joins the open run
                                // and nothing is written yet.
                                ids.Add(id);  
                            }
                        }
                        else
                        {
                            // The last number closes any open run the same way but gets no
                            // trailing comma.
                            if (ids.Count == 0)
                            {
                                sb.Append(id);
                            }
                            else
                            {
                                if (ids.Count >1)
                                {
                                    sb.Append(ids[0]).Append("-").Append(id);
                                }
                                else
                                {
                                    sb.Append(ids[0]).Append(",").Append(id);
                                }
                                ids.Clear();
                            }
                        }
                    }

                    // Writes the rebuilt text into the editor so the text and the buttons agree;
                    // with nothing checked the text becomes empty.
                    TextEditor_Number.Text = sb.ToString();
                }
                return TextEditor_Number.Text;
            }
            set
            {
                // The early exit only applies in text mode; in button mode the buttons are always
                // re-applied from the value.
                if(_buttons==null&&TextEditor_Number.Text==value)
                {
                    return;
                }
                TextEditor_Number.Text = value;

                if(_buttons!=null)
                {
                    // The Checked and Unchecked handlers fired by the loops below raise this flag
                    // again whenever a button changes state, so the next read re-renders the text
                    // in compact form, for example "1,2,3" becomes "1-3".
                    _needUpdateValue = false;

                    foreach (var button in _buttons.Values)
                    {
                        button.IsChecked = false;
                    }

                    // Expected format: comma-separated items, each a single number or "start-end";
                    // a non-numeric item makes Convert.ToInt32 throw out of this setter.
                    var splitIds = TextEditor_Number.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var splitId in splitIds)
                    {
                        if (splitId.Contains("-"))
                        {
                            var section = splitId.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                            var start = Convert.ToInt32(section[0]);

                            var end = Convert.ToInt32(section[1]);

                            // A reversed range such as "5-3" checks nothing.
                            for (int i = start; i <= end; i++)
                            {
                                // Numbers outside the button range are skipped rather than looked
                                // up, so with buttons 0..9 the item "8-12" checks only 8 and 9.
                                if (i >= _minDataValue && i <= _maxDataValue)
                                {
                                    _buttons[i].IsChecked = true;
                                }                                
                            }
                        }
                        else
                        {
                            var id = Convert.ToInt32(splitId);

                            if (id >= _minDataValue && id <= _maxDataValue)
                            {
                                _buttons[id].IsChecked = true;
                            }                            
                        }
                    }
                }

                // Any assignment, in either mode, makes the cached expression stale.
                _needUpdateExpression = true;
            }
        }

        /// <summary>
        /// 条件表达式
        /// </summary>
        public ConditionExpData Expression
        {
            get
            {
                // GetExpression runs only after a change; reading Value inside it may also rebuild
                // the text first.
                if (_needUpdateExpression)
                {
                    _expression = GetExpression();
                    _needUpdateExpression = false;
                }
                return _expression;
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 获取当前设置下的条件表达式
        /// </summary>
        private ConditionExpData GetExpression()
        {
            if(string.IsNullOrWhiteSpace(Value))
            {
                // Empty or whitespace input yields default(ConditionExpData), not the -1 error
                // result built in the catch block.
                return default(ConditionExpData);
            }

            // Any parse or build failure below is turned into the error result; numbers are not
            // checked against the value range here.
            try
            {
                // Expands the text into a flat list, for example "1-3,5" gives 1,2,3,5; duplicates
                // such as in "1-3,2" are kept.
                var ids = Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                List<int> selectIds = new List<int>();

                foreach (var id in ids)
                {
                    var section = id.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                    // A single number splits into one part; for a reversed range such as "5-3" the
                    // loop below adds nothing.
                    if (section.Length>1)
                    {
                        var start = Convert.ToInt32(section[0]);

                        var end = Convert.ToInt32(section[1]);

                        for (int i = start; i <= end; i++)
                        {
                            selectIds.Add(i);
                        }
                    }
                    else
                    {
                        selectIds.Add(Convert.ToInt32(section[0]));
                    }                    
                }


                // Keeps only the group's positions that the current play type uses, the same
                // filter that Init and EditButton_Click_1 apply.
                var infosGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

                List<LotteryNumberInfo> infos = new List<LotteryNumberInfo>();

                foreach (var index in infosGroup[Group])
                {
                    if (CurrentPlayType.NumberIndexs.Contains(index))
                    {
                        infos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                    }
                }

                StringBuilder exp = new StringBuilder();

                // For TuoDan and the exclusion type, one 在(position,list) clause is written per
                // position; the exclusion type prefixes each clause with 不. With more than one
                // position the clauses are wrapped in 或( ) for TuoDan and in 并( ) otherwise. For
                // example, positions A and B with TuoDan give 或(在(A,L),在(B,L)).
                if (RangeType != RangeType.DanMa)
                {
                    if (infos.Count>1)
                    {
                        if (RangeType == RangeType.TuoDan)
                        {
                            exp.Append("或(");
                        }
                        else
                        {
                            exp.Append("并(");
                        }
                    }

                    foreach (var info in infos)
                    {
                        string name = info.Name;

                        if (RangeType == RangeType.ShaMa)
                        {
                            exp.Append("不");
                        }
                        exp.Append("在(");
                        exp.Append(name);
                        exp.Append(",");
                        exp.Append(selectIds.ToSplitString(","));
                        exp.Append("),");
                    }

                    // Drops the trailing comma after the last clause; with no positions the
                    // builder is empty, so this throws and the catch returns the error result.
                    exp.Remove(exp.Length - 1, 1);

                    if (infos.Count>1)
                    {
                        exp.Append(")");
                    }                    
                }
                else
                {
                    // For DanMa the clauses are written per selected number, each listing every
                    // position's name, and they are wrapped in 并( ) when more than one number is
                    // selected.
                    if(selectIds.Count>1)
                    {
                        exp.Append("并(");
                    }

                    foreach (var selectId in selectIds)
                    {
                        exp.Append("在(");
                        exp.Append(selectId);
                        exp.Append(",");
                        exp.Append(infos.Select(x => x.Name).ToSplitString(","));
                        exp.Append("),");
                    }

                    // Input made only of commas, such as ",,", leaves selectIds empty, so this
                    // Remove throws and the error result is returned.
                    exp.Remove(exp.Length - 1, 1);
                    if (selectIds.Count > 1)
                    {
                        exp.Append(")");
                    }
                }
                // Code 1 marks success, with the expression text and no message.
                return new ConditionExpData(1, exp.ToString(), null);
            }
            catch
            {
                return new ConditionExpData(-1, null, "输入格式错误！");
            }
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void Init()
        {
            #region 初始化控件本身显示

            // Every RangeType other than TuoDan and DanMa is shown as an exclusion condition.
            switch (RangeType)
            {
                case RangeType.TuoDan:
                    TextBlock_ConditionName.Text = Group + "拖码";
                    ToolTip = "选择的号码至少出一个";
                    break;
                case RangeType.DanMa:
                    TextBlock_ConditionName.Text = Group + "胆码";
                    ToolTip = "选择的号码必出";
                    break;
                default:
                    TextBlock_ConditionName.Text = Group + "排除";
                    ToolTip = "选择的号码不会出现";
                    break;
            }
            #endregion

            var indexDict = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

            List<LotteryNumberInfo> infos = new List<LotteryNumberInfo>();

            foreach (var index in indexDict[Group])
            {
                if (CurrentPlayType.NumberIndexs.Contains(index))
                {
                    infos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                }
            }

            // The value range spans all the filtered positions, for example positions 0..9 and
            // 1..11 give 0..11; if the filter leaves no positions, Max throws and the constructor
            // fails.
            _maxDataValue = infos.Max(x => x.MaxValue);

            _minDataValue = infos.Min(x => x.MinValue);

            // Pad width for number labels; with width 2, the value 5 is shown as "05".
            _numberLen = CoreApp.Current.CurrentLotteryInfo.NumberStringLen;

            #region 如果范围过大，直接使用文本模式
            // Code always uses text mode; Smart uses it when the range covers more than ten
            // numbers, for example 1..11 has a span of 10 > 9, while 0..9 still gets buttons. In
            // text mode _buttons stays null and only the TextChanged handler marks the expression
            // stale.
            if (PresentType==ConditionPresentType.Code||(PresentType==ConditionPresentType.Smart&&_maxDataValue-_minDataValue>9))
            {
                TextEditor_Number.TextChanged += TextEditor_Number_TextChanged;
                return;
            }
            #endregion


            // Makes the first Value read build the text from the buttons rather than return the
            // editor's initial text.
            _needUpdateValue = true;
            Grid_Number.Visibility = Visibility.Collapsed;
            Grid_SelectNumber.Visibility = Visibility.Visible;

            #region 初始化按钮

            // One button per number from min to max inclusive, keyed by the number so the Value
            // setter can index buttons directly.
            _buttons = new Dictionary<int, ToggleButton>(_maxDataValue - _minDataValue + 1);

         

            for (int i = _minDataValue; i <= _maxDataValue; i++)
            {
                ToggleButton button = new ToggleButton() { Content = i.ToString("d" + _numberLen) };

                button.SetStyleKey("ToggleButton_Select");

                // Both handlers only raise the cache flags; the actual work happens on the next
                // Value or Expression read.
                button.Checked += button_Checked;

                button.Unchecked += button_Unchecked;                
                
                WrapPanel_Number.Children.Add(button);

                _buttons.Add(i, button);
            }
            #endregion
        }

        /// <summary>
        /// 需要更新条件表达式
        /// </summary>
        private void TextEditor_Number_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hooked only in text mode, where there are no buttons, so only the expression cache
            // needs invalidating.
            _needUpdateExpression = true;
        }
        #endregion

        #region 接口方法
        /// <summary>
        /// 生产XML
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement(NUMBERRANGE_CONDITION);

            xe.Add(new XAttribute("Group", Group));

            xe.Add(new XAttribute("IsConditionEnabled", IsConditionEnabled));

            xe.Add(new XAttribute("RangeType", RangeType));

            // Reading Value here may first rebuild the text from the buttons, so the compact form
            // is what gets saved.
            xe.Add(new XAttribute("Value", Value));

            return xe;
        }

        /// <summary>
        /// 加载XML
        /// </summary>
        public void LoadXml(XElement config)
        {
            // Group and RangeType are replaced, but Init is not run again, so the title, tooltip,
            // buttons and value range stay as the constructor built them; GetExpression and ToXml
            // use the new values.
            Group = config.Attribute("Group").Value;

            RangeType = (RangeType)Enum.Parse(typeof(RangeType), config.Attribute("RangeType").Value);

            // The Group, RangeType and Value attributes must be present, because a missing one
            // makes .Value throw; the Value setter then re-applies the buttons.
            Value = config.Attribute("Value").Value;

            var item = config.Attribute("IsConditionEnabled");

            // IsConditionEnabled is optional; when it is absent, the current checkbox state is
            // kept.
            if (item != null)
            {
                IsConditionEnabled = Convert.ToBoolean(item.Value);
            }
        }
        #endregion

        #region 事件响应区
        /// <summary>
        /// 编辑选择的号码
        /// </summary>
        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            Dictionary<int, string> infos = new Dictionary<int, string>();

            var infosGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

            List<LotteryNumberInfo> tmpInfos = new List<LotteryNumberInfo>();

            foreach (var index in infosGroup[Group])
            {
                if (CurrentPlayType.NumberIndexs.Contains(index))
                {
                    tmpInfos.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
                }
            }

            // Recomputes the same value range as Init, so the dialog offers exactly the numbers
            // the buttons cover.
            int maxValue = tmpInfos.Max(x => x.MaxValue);

            int minValue = tmpInfos.Min(x => x.MinValue);

            for (int i = minValue; i <= maxValue; i++)
            {
                // Maps each number to its padded label for the dialog.
                infos.Add(i, i.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen));
            }

            var title = "选择" + Group + (RangeType == RangeType.TuoDan ? "拖码" : RangeType == RangeType.DanMa ? "胆码" : "要排除的号码");

            // Passes the current text as the preselection; a null result leaves Value unchanged.
            var selectNumber = NumberSelectWindow.ShowNumberSelectDaliog(infos, Value, windowTitle: title, owner: Window.GetWindow(this));

            if (selectNumber != null)
            {
                // Goes through the setter, so the buttons or the text are refreshed and the
                // expression is marked stale.
                Value = selectNumber;
            }
        }

        /// <summary>
        /// 有一个按钮被取消选择
        /// </summary>
        void button_Unchecked(object sender, RoutedEventArgs e)
        {
            _needUpdateValue = true;
            _needUpdateExpression = true;
        }

        /// <summary>
        /// 有一个按钮被选择
        /// </summary>
        void button_Checked(object sender, RoutedEventArgs e)
        {
            _needUpdateValue = true;
            _needUpdateExpression = true;
        }
       

        /// <summary>
        /// 鼠标进入，显示选择区域
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // The animations only apply in button mode; in text mode the selection grid stays
            // collapsed.
            if (Grid_SelectNumber.Visibility != Visibility.Visible)
                return;

            BeginStoryboard(FindResource("Storyboard_ShowSelectPanel_Begin") as Storyboard);
        }

        /// <summary>
        /// 鼠标离开，选择区域，消失
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (Grid_SelectNumber.Visibility != Visibility.Visible)
                return;

            BeginStoryboard(FindResource("Storyboard_ShowSelectPanel_End") as Storyboard);
        }

        /// <summary>
        /// 选择所有选项
        /// </summary>
        private void SelectAll()
        {
            // Each state change fires the button handlers, which mark both caches stale; in text
            // mode the panel has no children, so this does nothing.
            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                x.IsChecked = true;
            }
        }

        /// <summary>
        /// 取消选择所有选项
        /// </summary>
        private void SelectNone()
        {
            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                x.IsChecked = false;
            }
        }

        /// <summary>
        /// 反选
        /// </summary>
        private void SelectBack()
        {
            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                x.IsChecked = !x.IsChecked.Value;
            }
        }

        /// <summary>
        /// 选择全部
        /// </summary>
        private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// 选择无
        /// </summary>
        private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
        }

        /// <summary>
        /// 反选
        /// </summary>
        private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            SelectBack();
        }

        /// <summary>
        /// 选择所有
        /// </summary>
        private void MenuItem_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// 取消选择
        /// </summary>
        private void MenuItem_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
        }

        /// <summary>
        /// 反选
        /// </summary>
        private void MenuItem_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            SelectBack();
        }

        /// <summary>
        /// 选择单数
        /// </summary>
        private void MenuItem_SelectDan_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                // Content is the padded label, for example "05", which Convert.ToInt32 parses back
                // to 5.
                int data = Convert.ToInt32(x.Content);
                x.IsChecked = data % 2 == 1;
            }
        }

        /// <summary>
        /// 选择双数
        /// </summary>
        private void MenuItem_SelectShuang_Click(object sender, RoutedEventArgs e)
        {

            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                int data = Convert.ToInt32(x.Content);
                x.IsChecked = data % 2 == 0;
            }
        }

        /// <summary>
        /// 选择大数
        /// </summary>
        private void MenuItem_SelectDa_Click(object sender, RoutedEventArgs e)
        {

            // The midpoint is kept fractional; for 0..9 it is 4.5, so 5 to 9 count as large; for
            // 1..11 it is 6, and 6 is chosen by neither the large nor the small selection.
            float mid = (float)(_maxDataValue + _minDataValue) / 2;

            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                int data = Convert.ToInt32(x.Content);
                x.IsChecked = data > mid;
            }
        }

        /// <summary>
        /// 选择小数
        /// </summary>
        private void MenuItem_SelectXiao_Click(object sender, RoutedEventArgs e)
        {
            float mid = (float)(_maxDataValue + _minDataValue) / 2;

            foreach (ToggleButton x in WrapPanel_Number.Children)
            {
                int data = Convert.ToInt32(x.Content);
                x.IsChecked = data < mid;
            }
        }

        /// <summary>
        /// 显示对号数字区域的相关菜单
        /// </summary>
        private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The context menu is only offered in button mode.
            if (Grid_SelectNumber.Visibility != Visibility.Visible)
                return;

            if (ContextMenu != null)
            {
                ContextMenu.IsOpen = true;
            }
        }        
        #endregion
    }
}
