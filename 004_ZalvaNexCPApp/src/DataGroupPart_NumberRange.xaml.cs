/*
 * A WPF control that edits one number-range condition for a named group of number positions,
 * either as free text or as a grid of toggle buttons with one button for each value between the
 * group's smallest and largest number. Value is the shared state. In button mode its getter lazily
 * rebuilds the text from the checked buttons whenever the button events have marked it stale, and
 * its setter parses text back into button states. Expression is derived lazily from Value, using
 * the group's positions that the current play type includes, with RangeType choosing the
 * connective and negation. ToXml and LoadXml persist the group, range type, value and enabled
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ZalvaNex.Controls;
using ZalvaNex;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public partial class DataGroupPart_NumberRange : UserControl, IGroupCondition
    {
        /// <summary>
        /// Group, RangeType and PresentType are assigned before Init because Init reads all three
        /// to build the title, the tooltip and the button grid.
        /// </summary>
        public DataGroupPart_NumberRange(string group,RangeType rangeType,ConditionPresentType presentType = ConditionPresentType.Chart)
        {
            InitializeComponent();

            this.Group = group;
            this.RangeType = rangeType;
            this.PresentType = presentType;

            Init();
        }

        /// <summary>
        /// Starts true so the first read of Expression computes it; every Value set and every
        /// button change sets it again.
        /// </summary>
        private bool _needUpdateExpression = true;
        private string _expression = "";

        /// <summary>
        /// Set only in button mode (by Init and the button events); while true, the Value getter
        /// regenerates the text from the buttons.
        /// </summary>
        private bool _needUpdateValue;
        /// <summary>
        /// Stays null in text mode; in button mode it maps each number value to its button,
        /// covering _minDataValue through _maxDataValue.
        /// </summary>
        private Dictionary<int, ToggleButton> _buttons;
        /// <summary>
        /// Bounds of the union of the group's position ranges, filled by Init and reused by the
        /// Value setter and the big/small menu items.
        /// </summary>
        private int _maxDataValue;
        private int _minDataValue;
        private int _numberLen;

        public ConditionPresentType PresentType
        {
            get;
            private set;
        }
        /// <summary>
        /// 条件标题
        /// </summary>
        public string ConditionTitle
        {
            get
            {
                return this.CheckBox_IsConditionEnabled.Content.ToString();
            }
        }
        /// <summary>
        /// 分组名
        /// </summary>
        public string Group
        {
            get;
            private set;
        }
        /// <summary>
        /// 范围类型
        /// </summary>
        public RangeType RangeType
        {
            get;
            private set;
        }
        /// <summary>
        ///此条件是否启用
        /// </summary>
        public bool IsConditionEnabled
        {
            // IsChecked is a nullable bool; reading Value assumes the checkbox never holds the
            // indeterminate state.
            get { return CheckBox_IsConditionEnabled.IsChecked.Value; }
            set
            {
                CheckBox_IsConditionEnabled.IsChecked = value;
            }
        }

        public string Value
        {
            get
            {
                // In text mode this flag is never set, so the getter just returns whatever the
                // text box holds.
                if (_needUpdateValue)
                {
                    _needUpdateValue = false;
                    // Keys of the checked buttons, sorted ascending so consecutive runs can be
                    // detected.
                    var query = from x in _buttons where x.Value.IsChecked == true select x.Key;
                    List<int> list =(from y in query orderby y select y).ToList<int>();

                    StringBuilder sb = new StringBuilder();
                    List<int> temp = new List<int>();
                    // Compresses runs: three or more consecutive numbers become "a-b" and a pair
                    // stays "a,b". Trace for checked 1,2,3,5,7,8: temp collects 1 and 2, the gap
                    // after 3 emits "1-3,", 5 emits "5,", temp collects 7, and the last element 8
                    // emits "7,8", giving "1-3,5,7,8".
                    for (int i = 0; i < list.Count; i++)
                    {
                        int num = list[i];
                        // For every element except the last, a gap to the next number closes the
                        // current run.
                        if (i < list.Count - 1)
                        {
                            if (list[i + 1] - num != 1)
                            {
                                // temp holds the earlier members of the run, not num itself, so a
                                // count above one means the run has at least three numbers.
                                if (temp.Count == 0)
                                {
                                    sb.Append(num);
                                }
                                else
                                {
                                    if (temp.Count > 1)
                                    {
                                        sb.Append(temp[0]).Append("-").Append(num);
                                    }
                                    else
                                    {
                                        sb.Append(temp[0]).Append(",").Append(num);
                                    }
                                    temp.Clear();
                                }
                                sb.Append(",");
                            }
                            else
                            {
                                // The next number is exactly one higher, so num extends the
                                // current run.
                                temp.Add(num);
                            }
                        }
                        else
                        {
                            // The last element always closes whatever run is open, and no trailing
                            // comma is added.
                            if (temp.Count == 0)
                            {
                                sb.Append(num);
                            }
                            else
                            {
                                if (temp.Count > 1)
                                {
                                    sb.Append(temp[0]).Append("-").Append(num);
                                }
                                else
                                {
                                    sb.Append(temp[0]).Append(",").Append(num);
                                }
                                temp.Clear();
                            }
                        }
                    }
                    // The result is written back to the text box, so both modes return the text
                    // box contents.
                    TextEditor_Number.Text = sb.ToString();
                }
                return TextEditor_Number.Text;
            }
            set
            {
                // In text mode, an unchanged value returns early and leaves the cached expression
                // as it is.
                if (this._buttons == null && this.TextEditor_Number.Text == value)
                {
                    return;
                }
                this.TextEditor_Number.Text = value;
                if (this._buttons != null)
                {
                    // Checking buttons in the loop below fires the Checked and Unchecked handlers,
                    // which set this flag back to true whenever a state changes, so the next read
                    // rebuilds normalized text from the buttons.
                    this._needUpdateValue = false;
                    foreach (ToggleButton button in this._buttons.Values)
                    {
                        button.IsChecked = new bool?(false);
                    }
                    string text = this.TextEditor_Number.Text;
                    char[] separator = new char[]
					{
						','
					};
                    // Each comma-separated entry is either an inclusive range "a-b" or a single
                    // number; Convert.ToInt32 throws on text that is not a number.
                    string[] array = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < array.Length; i++)
                    {
                        string text2 = array[i];
                        if (text2.Contains("-"))
                        {
                            char[] separator2 = new char[]
							{
								'-'
							};
                            string[] array2 = text2.Split(separator2, StringSplitOptions.RemoveEmptyEntries);
                            int num = Convert.ToInt32(array2[0]);
                            int num2 = Convert.ToInt32(array2[1]);
                            // "3-5" checks 3, 4 and 5; a reversed range such as "5-3" checks
                            // nothing because the loop never runs.
                            for (int j = num; j <= num2; j++)
                            {
                                // Numbers outside the button range are ignored rather than
                                // indexed, so they vanish the next time the text is rebuilt.
                                if (j >= this._minDataValue && j <= this._maxDataValue)
                                {
                                    this._buttons[j].IsChecked = new bool?(true);
                                }
                            }
                        }
                        else
                        {
                            int num3 = Convert.ToInt32(text2);
                            if (num3 >= this._minDataValue && num3 <= this._maxDataValue)
                            {
                                this._buttons[num3].IsChecked = new bool?(true);
                            }
                        }
                    }
                }
                this._needUpdateExpression = true;
            }
        }
        public string Expression
        {
            get
            {
                // The expression is computed only on the first read after a change, then served
                // from _expression.
                if (_needUpdateExpression)
                {
                    GetExpression();
                    _needUpdateExpression = false;
                }
                return _expression;
            }
            private set
            {
                if (_expression == value)
                {
                    return;
                }
                _expression = value;
            }
        }
        private void GetExpression()
        {
            // Reads Value, which in button mode may first regenerate the text from the buttons.
            if (string.IsNullOrWhiteSpace(this.Value))
            {
                this.Expression = "";
                return;
            }
            // Expands the text into a flat list, e.g. "1-3,5" gives 1, 2, 3, 5; for an entry with
            // several dashes, only the first two parts are used.
            string[] numberList = this.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<int> list = new List<int>();

            foreach (var item in numberList)
            {
                string[] numbers = item.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                int number1;
                int number2;
                // Entries that are not numbers are skipped.
                if (numbers.Length > 1)
                {
                    if (int.TryParse(numbers[0], out number1) && int.TryParse(numbers[1], out number2))
                    {
                        for (int i = number1; i <= number2; i++)
                        {
                            list.Add(i);
                        }
                    }
                }
                else if (numbers.Length == 1 && int.TryParse(numbers[0], out number1))
                {
                    list.Add(number1);
                }
            }
            if (list.Count == 0)
            {
                this.Expression = "";
                return;
            }

            // Positions come from the group's indexes, filtered to those the current play type
            // includes; Init and EditButton_Click_1 use the same lookup.
            Dictionary<string, List<int>> numberGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

            List<LotteryNumberInfo> items = new List<LotteryNumberInfo>();
            foreach (int index in numberGroups[this.Group])
            {
                if(CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                    items.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
            }

            StringBuilder sb = new StringBuilder();

            // Other range types emit one clause per position listing all chosen numbers, wrapped
            // in 或( for TuoDan or 并( otherwise when there are several positions, and prefixed with
            // 不 for ShaMa. For positions A and B under TuoDan the shape is
            // 或(在(A,numbers),在(B,numbers)).
            if (this.RangeType != RangeType.DanMa)
            {
                if (items.Count > 1)
                {
                    if (this.RangeType == RangeType.TuoDan)
                    {
                        sb.Append("或(");
                    }
                    else
                    {
                        sb.Append("并(");
                    }
                }

                foreach (var item in items)
                {
                    string name = item.Name;
                    if (this.RangeType == RangeType.ShaMa)
                    {
                        sb.Append("不");
                    }
                    sb.Append("在(");
                    sb.Append(name);
                    sb.Append(",");
                    sb.Append(list.ToSplitString(","));
                    sb.Append("),");
                }
                // Drops the comma after the last clause.
                sb.Remove(sb.Length - 1, 1);

                if (items.Count > 1)
                {
                    sb.Append(")");
                }
            }
            else
            {
                // DanMa instead emits one clause per chosen number listing all position names,
                // joined by 并( when there are several numbers, so each number is required
                // somewhere among the positions.
                if (list.Count > 1)
                {
                    sb.Append("并(");
                }

                foreach (var item in list)
                {
                    sb.Append("在(");
                    sb.Append(item);
                    sb.Append(",");
                    sb.Append(items.Select(x => x.Name).ToSplitString(","));
                    sb.Append("),");
                }
                sb.Remove(sb.Length - 1, 1);

                if (list.Count > 1)
                {
                    sb.Append(")");
                }
            }
            this.Expression = sb.ToString();
            return;
        }
        

        private void Init()
        {
            RangeType rangeType = this.RangeType;
            // The default branch covers ShaMa and any other range type, giving it the exclusion
            // title and tooltip.
            switch (rangeType)
            {
                case RangeType.TuoDan:
                    this.TextBlock_ConditionName.Text = this.Group + "拖码";
                    this.ToolTip = "选择的号码至少出一个";
                    break;
                case RangeType.DanMa:
                    this.TextBlock_ConditionName.Text = this.Group + "胆码";
                    this.ToolTip = "选择的号码必出";
                    break;
                default:
                    this.TextBlock_ConditionName.Text = this.Group + "排除";
                    this.ToolTip = "选择的号码不会出现";
                    break;
            }

            Dictionary<string, List<int>> numberGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

            List<LotteryNumberInfo> items = new List<LotteryNumberInfo>();
            foreach (int index in numberGroups[this.Group])
            {
                if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                    items.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
            }

            // The range spans all included positions, e.g. positions ranging 0..9 and 1..11 give
            // 0..11.
            _maxDataValue = items.Max(x => x.MaxValue);
            _minDataValue = items.Min(x => x.MinValue);
            _numberLen = CoreApp.Current.CurrentLotteryInfo.NumberStringLen;

            // Code mode keeps the text editor, and so does Auto when the span exceeds 9: 0..9
            // (span 9) gets ten buttons, while 1..11 (span 10) stays text.
            if (this.PresentType == ConditionPresentType.Code || (this.PresentType == ConditionPresentType.Auto && (_maxDataValue - _minDataValue > 9)))
            {
                return;
            }
            else
            {
                // Forces the first Value read to rebuild from the buttons; with none checked, that
                // yields an empty string.
                this._needUpdateValue = true;

                Grid_Number.Visibility = Visibility.Collapsed;
                Grid_SelectNumber.Visibility = Visibility.Visible;

                this._buttons = new Dictionary<int, ToggleButton>(_maxDataValue - _minDataValue + 1);

                for (int j = _minDataValue; j <= _maxDataValue; j++)
                {
                    // Labels are zero-padded to the lottery's digit width, e.g. 7 with width 2
                    // shows "07"; the odd/even and big/small menus parse these labels back with
                    // Convert.ToInt32.
                    ToggleButton button = new ToggleButton
                    {
                        Content = j.ToString("d" + this._numberLen)
                    };
                    GlobalResourceService.SetStyleKey(button, "ToggleButton_Select");
                    button.Checked += new RoutedEventHandler(this.button_Checked);
                    button.Unchecked += new RoutedEventHandler(this.button_Unchecked);
                    this.WrapPanel_Number.Children.Add(button);
                    this._buttons.Add(j, button);
                }
            }
        }

        /// <summary>
        /// Reading Value here may first regenerate the text from the buttons; RangeType is written
        /// as its enum name so LoadXml can read it back with Enum.Parse.
        /// </summary>
        public XElement ToXml()
        {
            XElement element = new XElement("NumberRangeItem");
            element.Add(new XAttribute("Group", this.Group));
            element.Add(new XAttribute("IsConditionEnabled", this.IsConditionEnabled));
            element.Add(new XAttribute("RangeType", this.RangeType));
            element.Add(new XAttribute("Value", this.Value));
            return element;
        }

        /// <summary>
        /// The Group, RangeType and Value attributes are read without a null check;
        /// IsConditionEnabled is optional, and when it is absent the checkbox keeps its current
        /// state.
        /// </summary>
        public void LoadXml(XElement config)
        {
            this.Group = config.Attribute("Group").Value;
            this.RangeType = (RangeType)Enum.Parse(typeof(RangeType), config.Attribute("RangeType").Value);
            // Assigning Value re-applies button states in button mode and marks the expression
            // stale.
            this.Value = config.Attribute("Value").Value;
            XAttribute enabledAttribute = config.Attribute("IsConditionEnabled");
            if (enabledAttribute != null)
            {
                this.IsConditionEnabled = Convert.ToBoolean(enabledAttribute.Value);
            }
        }

        #region 号码选择处理

        /// <summary>
        /// Builds a value-to-label map over the same min..max range and the same padding as the
        /// button grid, then opens the selection dialog seeded with the current Value.
        /// </summary>
        private void EditButton_Click_1(object sender, RoutedEventArgs e)
        {
            Dictionary<int, string> list = new Dictionary<int, string>();
            Dictionary<string, List<int>> numberGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;

            List<LotteryNumberInfo> items = new List<LotteryNumberInfo>();
            foreach (int index in numberGroups[this.Group])
            {
                if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(index))
                    items.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[index]);
            }
            int maxDataValue = items.Max(x => x.MaxValue);
            int minDataValue = items.Min(x => x.MinValue);

            for (int i = minDataValue; i <= maxDataValue; i++)
            {
                list.Add(i, i.ToString("D" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen.ToString()));
            }

            string title = "选择" + Group + (RangeType == RangeType.TuoDan ? "拖码" : RangeType == RangeType.DanMa ? "胆码" : "要排除的号码");
            string noChangedTip = null;

            string text = NumberSelectWindow.ShowNumberSelectDaliog(list, Value, noChangedTip, null, null, title, Window.GetWindow(this));
            // A null result leaves Value unchanged; any other text goes through the Value setter.
            if (text != null)
            {
                Value = text;
            } 
        }

        private void button_Unchecked(object sender, RoutedEventArgs e)
        {

            // Only marks both caches stale; the text itself is rebuilt on the next Value read.
            _needUpdateValue = true;
            _needUpdateExpression = true;
        }

        private void button_Checked(object sender, RoutedEventArgs e)
        {

            // Same as unchecking: both caches are marked stale so Value and Expression are rebuilt
            // lazily.
            _needUpdateValue = true;
            _needUpdateExpression = true;
        }

        #endregion

        #region 选择号码表现处理
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // The selection panel animation is played only in button mode.
            if (this.Grid_SelectNumber.Visibility != Visibility.Visible)
                return;
            this.BeginStoryboard(this.FindResource("Storyboard_ShowSelectPanel_Begin") as System.Windows.Media.Animation.Storyboard);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (this.Grid_SelectNumber.Visibility != Visibility.Visible)
                return;
            this.BeginStoryboard(this.FindResource("Storyboard_ShowSelectPanel_End") as System.Windows.Media.Animation.Storyboard);
        }


        /// <summary>
        /// Walks the panel's buttons, which is a no-op in text mode where the panel stays empty;
        /// each state change fires the stale-marking handlers.
        /// </summary>
        private void SelectAll()
        {
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                item.IsChecked = true;
            }
        }

        private void SelectNone()
        {
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                item.IsChecked = false;
            }
        }

        private void SelectBack()
        {
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                // Inverts each button, so checked 1,2 out of 1..4 becomes 3,4.
                item.IsChecked = !item.IsChecked.Value;
            }
        }

        private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();
        }

        private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            SelectBack();
        }

        #region 右键菜单
        private void MenuItem_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        private void MenuItem_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            SelectNone();

        }

        private void MenuItem_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            SelectBack();
        }

        private void MenuItem_SelectDan_Click(object sender, RoutedEventArgs e)
        {
            int num;
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                // Parses the zero-padded label, then checks odd numbers and unchecks all others.
                num = Convert.ToInt32(item.Content);
                item.IsChecked = ((num % 2) == 1);
            }
        }

        private void MenuItem_SelectShuang_Click(object sender, RoutedEventArgs e)
        {
            int num;
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                // Checks even numbers, including 0, and unchecks odd ones.
                num = Convert.ToInt32(item.Content);
                item.IsChecked = ((num % 2) == 0);
            }
        }

        private void MenuItem_SelectDa_Click(object sender, RoutedEventArgs e)
        {
            // The threshold is the midpoint of the range; for 1..11 it is 6, so "big" checks 7..11
            // and 6 falls in neither half, while for 0..9 the midpoint 4.5 splits 5 and 5.
            float  z = (_maxDataValue + _minDataValue) / 2f;
            int num;
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                num = Convert.ToInt32(item.Content);
                item.IsChecked = (num > z);
            }
        }

        private void MenuItem_SelectXiao_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same midpoint as the big selection, checking only values strictly below it.
            float z = (_maxDataValue + _minDataValue) / 2f;
            int num;
            foreach (ToggleButton item in WrapPanel_Number.Children)
            {
                num = Convert.ToInt32(item.Content);
                item.IsChecked = (num < z);
            }

        }

        #endregion
        private void UserControl_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The context menu opens only when the button grid is showing.
            if (this.Grid_SelectNumber.Visibility != Visibility.Visible)
            {
                return;
            }
            if (this.ContextMenu != null)
            {
                this.ContextMenu.IsOpen = true;
            }
        }
        #endregion

    }
}
