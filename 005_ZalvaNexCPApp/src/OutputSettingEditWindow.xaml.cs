/*
 * Dialog that edits one output condition for a number group: its title, extend-rule flag, chosen
 * positions, chosen numbers and accepted hit counts. The main constructor collects the position
 * names the play type uses. Init builds toggle buttons for those positions, buttons for each
 * number from min to max, and hit-count check boxes 0..N. The constructor then checks buttons to
 * match an existing or new condition. Position toggles are ignored until loading ends; after that
 * each toggle recomputes which hit counts are offered. OK runs BuildCondition, which validates the
 * selection and writes it back into Condition as delimited strings before DialogResult is set
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
namespace ZalvaNex.CP.App
{
	/// <summary>
	/// OutputSettingEditWindow.xaml 的交互逻辑
	/// </summary>
	public partial class OutputSettingEditWindow : RGBWindow
	{
		/// <summary>
		/// Builds the XAML panels; the main constructor chains here so the panels exist before Init
		/// fills them.
		/// </summary>
		public OutputSettingEditWindow()
		{
			this.InitializeComponent();
		}
        /// <summary>
        /// Inclusive number range. NumbersPanel holds one button per value, so value v sits at
        /// child index v - _minValue.
        /// </summary>
        int _minValue = 0;
        int _maxValue = 9;
        /// <summary>
        /// Display names of the positions in the chosen group that the play type also uses, in
        /// group order; Init and the hit-count range both depend on its count.
        /// </summary>
        List<string> numberPositions = new List<string>();
        /// <param name="minValue">号码组的值的最小值</param>
        /// <param name="maxValue">号码组的值的最大值</param>
        /// <param name="numberGroup">号码组的名称</param>
        public OutputSettingEditWindow(LotteryPlayType playType, int minValue, int maxValue, 
            string numberGroup = "", DataGroupPart_OutputCondition condition = null) : this()
        {
            CurrentPlayType = playType;
            _maxValue = maxValue;
            _minValue = minValue;
            //初始化位置
            var numberIndexGroup = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
            // Only positions whose index the play type lists are kept, so the position buttons and
            // hit-count range match the play type, not the whole group.
            numberPositions = new List<string>();
            foreach (var numberIndex in numberIndexGroup[numberGroup])
            {
                if (CurrentPlayType.NumberIndexs.Contains(numberIndex))
                {
                    numberPositions.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[numberIndex].Name);
                }
            }
            Init();
            if (condition != null)
            {
                Condition = condition;
                this.TextBox_Name.Text = Condition.ConditionTitle;
                this.CheckBox_ExtendRule.IsChecked = Condition.HasExtendRule;
                //选中位置
                if (!string.IsNullOrWhiteSpace(Condition.Position))
                {
                    // Position is stored as names separated by spaces, so each name is matched
                    // against button text.
                    var ps = Condition.Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var p in ps)
                    {
                        foreach (ToggleButton btn in NumberPositionsPanel.Children)
                        {
                            if (btn.Content.ToString() == p)
                            {
                                btn.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    // An empty stored position means every position is selected.
                    foreach (ToggleButton btn in NumberPositionsPanel.Children)
                    {
                        btn.IsChecked = true;
                    }
                }
                //选中号码
                var vs = Condition.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var v in vs)
                {
                    (NumbersPanel.Children[Convert.ToInt32(v) - _minValue] as ToggleButton).IsChecked = true;
                }
                //命中的个数
                var counts = Condition.HitCount.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var count in counts)
                {
                    (HitCountPanel.Children[Convert.ToInt32(count)] as ToggleButton).IsChecked = true;
                }
            }
            else
            {
                // A new condition supplies the default title, extend-rule flag and position text
                // that fill the controls below.
                Condition = new DataGroupPart_OutputCondition(CurrentPlayType, numberGroup);

                this.TextBox_Name.Text =  Condition.ConditionTitle;
                this.CheckBox_ExtendRule.IsChecked = Condition.HasExtendRule;
                if (!string.IsNullOrWhiteSpace(Condition.Position))
                {
                    var ps = Condition.Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var p in ps)
                    {
                        foreach (ToggleButton btn in NumberPositionsPanel.Children)
                        {
                            if (btn.Content.ToString() == p)
                            {
                                btn.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToggleButton btn in NumberPositionsPanel.Children)
                    {
                        btn.IsChecked = true;
                    }
                }
                (HitCountPanel.Children[Math.Min(1, HitCountPanel.Children.Count - 1)] as ToggleButton).IsChecked = true; //命中一个
            }
            // Set only after all restoring is done, so the position handlers skip every check made
            // above and visibility is computed once on the next line.
            hasLoadCondition = true;
            UpdateHitCheckBoxVisible();
        }

        /// <summary>
        /// 当前玩法
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }
        /// <summary>
        /// 当前设置的条件
        /// </summary>
        public DataGroupPart_OutputCondition Condition { get; private set; }
        private void Init()
        {
            foreach (var positionName in numberPositions)
            {
                ToggleButton tb = new ToggleButton() { Content = positionName };
                GlobalResourceService.SetStyleKey(tb, "ToggleButton_Select");
                tb.Checked += positionbutton_Checked;
                tb.Unchecked += positionbutton_Unchecked;
                NumberPositionsPanel.Children.Add(tb);
            }
            for (int i = _minValue; i <= _maxValue; i++)
            {
                // Pads labels to the lottery's number width, e.g. width 2 turns 5 into "05";
                // BuildCondition saves these labels, and the select helpers parse them back with
                // Convert.ToInt32.
                ToggleButton tb = new ToggleButton() { Content = i.ToString("d" + CoreApp.Current.CurrentLotteryInfo.NumberStringLen) , };
                GlobalResourceService.SetStyleKey(tb, "ToggleButton_Select");
                NumbersPanel.Children.Add(tb);
            }
            // Inclusive loop: N positions give N + 1 boxes labeled 0..N.
            for (int i = 0; i <= numberPositions.Count; i++)
            {
                var cb = new CheckBox() { Content = i.ToString() };
                HitCountPanel.Children.Add(cb);
            }
            // The quick-select rows appear only when a panel has more than three entries.
            StackPanel_SelectData.Visibility = NumbersPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
            StackPanel_SelectData2.Visibility = HitCountPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Ignored while the constructor restores selections; afterwards any position change
        /// updates the offered hit counts.
        /// </summary>
        void positionbutton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!hasLoadCondition)
            {
                return;
            }
            UpdateHitCheckBoxVisible();
        }

        void positionbutton_Checked(object sender, RoutedEventArgs e)
        {
            if (!hasLoadCondition)
            {
                return;
            }
            UpdateHitCheckBoxVisible();
        }

        /// <summary>
        /// False during construction; gates the position toggle handlers.
        /// </summary>
        bool hasLoadCondition = false;
        //命中的个数的CheckBox的可见性控制
        private void UpdateHitCheckBoxVisible()
        {
            // Starts at 1 so count 0 stays available: with 2 of 3 positions checked, checkedCount
            // is 3 and boxes 0, 1, 2 show while 3 is collapsed. Hidden boxes keep their checked
            // state but BuildCondition skips them.
            int checkedCount = 1;
            foreach (ToggleButton tb in NumberPositionsPanel.Children)
            {
                if (tb.IsChecked == true)
                {
                    checkedCount++;
                }
            }
            for (int i = 0; i < HitCountPanel.Children.Count; i++)
            {
                if (i < checkedCount)
                {
                    (HitCountPanel.Children[i] as CheckBox).Visibility = Visibility.Visible;
                }
                else
                {
                    (HitCountPanel.Children[i] as CheckBox).Visibility = Visibility.Collapsed;
                }
            }
        }

        //根据选择生产条件
        private bool BuildCondition()
        {
            //选择位置
            StringBuilder sb = new StringBuilder();
            // Collects checked position names joined by spaces, the format the constructor splits
            // when reloading.
            foreach (ToggleButton tb in NumberPositionsPanel.Children)
            {
                if (tb.IsChecked == true)
                {
                    sb.Append(tb.Content.ToString());
                    sb.Append(" ");
                }
            }
            if (sb.Length == 0)
            {
                RGBMessageBox.Show("请至少选择一个位置。");
                return false;
            }
            // Trim drops the trailing separator, e.g. "A B " becomes "A B".
            string Position = sb.ToString().Trim(new char[] { ' ' });
            sb = new StringBuilder();
            // Numbers are saved as their padded button labels, joined by commas.
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                if (tb.IsChecked == true)
                {
                    sb.Append(tb.Content.ToString());
                    sb.Append(",");
                }
            }
            if (sb.Length == 0)
            {
                RGBMessageBox.Show("请至少选择一个号码。");
                return false;
            }
            string Value = sb.ToString().Trim(new char[] { ',' });
            sb = new StringBuilder();
            // Only visible boxes count, so a checked count above the current position selection is
            // not saved.
            foreach (CheckBox cb in HitCountPanel.Children)
            {
                if (cb.Visibility == Visibility.Visible)
                {
                    if (cb.IsChecked == true)
                    {
                        sb.Append(cb.Content.ToString());
                        sb.Append(",");
                    }
                }
            }
            if (sb.Length == 0)
            {
                RGBMessageBox.Show("请选择命中的个数。");
                return false;
            }
            // Condition is changed only after all three checks pass; on failure it stays as it was
            // and the dialog stays open.
            Condition.ConditionTitle = this.TextBox_Name.Text;
            Condition.Position = Position;
            Condition.Value = Value; 
            Condition.HitCount = sb.ToString().Trim(new char[] { ',' });
            Condition.HasExtendRule = this.CheckBox_ExtendRule.IsChecked.Value;
            return true;
        }

        /// <summary>
        /// DialogResult is left unset when validation fails, so the user can correct the selection.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            //生成条件
            if (BuildCondition())
            {
                this.DialogResult = true;
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                tb.IsChecked = true;
            }
        }

        private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                tb.IsChecked = false;
            }
        }

        private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                tb.IsChecked = !tb.IsChecked.Value;
            }
        }

        /// <summary>
        /// Midpoint of the range, e.g. 0..9 gives 4.5, selecting 5..9. With 1..11 the midpoint is
        /// 6, so 6 is picked by neither this nor the small selector.
        /// </summary>
        private void Button_SelectDa_Click(object sender, RoutedEventArgs e)
        {
            float mi = (_maxValue + _minValue) / 2f;
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                // Labels are zero-padded strings such as "05", which Convert.ToInt32 reads as 5.
                int i = Convert.ToInt32(tb.Content);
                tb.IsChecked= i > mi;
            }
        }

        private void Button_SelectXiao_Click(object sender, RoutedEventArgs e)
        {
            float mi = (_maxValue + _minValue) / 2f;
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                int i = Convert.ToInt32(tb.Content);
                tb.IsChecked = i < mi;
            }
        }

        /// <summary>
        /// Replaces the whole selection with the odd numbers of the range.
        /// </summary>
        private void Button_SelectDan_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                int i = Convert.ToInt32(tb.Content);
                tb.IsChecked = i % 2 == 1;
            }
        }

        private void Button_SelectShuang_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumbersPanel.Children)
            {
                int i = Convert.ToInt32(tb.Content);
                tb.IsChecked = i % 2 == 0;
            }
        }

        /// <summary>
        /// These loops treat the hit-count boxes as ToggleButton, their base class, and also change
        /// hidden boxes.
        /// </summary>
        private void Button_SelectAll2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in HitCountPanel.Children)
            {
                tb.IsChecked = true;
            }
        }

        private void Button_SelectNone2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in HitCountPanel.Children)
            {
                tb.IsChecked = false;
            }
        }

        private void Button_SelectBack2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in HitCountPanel.Children)
            {
                tb.IsChecked = !tb.IsChecked.Value;
            }
        }

        /// <summary>
        /// Each position change raises Checked or Unchecked, so the hit-count visibility updates
        /// after these bulk actions too.
        /// </summary>
        private void Button_SelectNone3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumberPositionsPanel.Children)
            {
                tb.IsChecked = false;
            }
        }

        private void Button_SelectAll3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumberPositionsPanel.Children)
            {
                tb.IsChecked = true;
            }
        }

        private void Button_SelectBack3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton tb in NumberPositionsPanel.Children)
            {
                tb.IsChecked = !tb.IsChecked.Value;
            }
        }
    }
}
