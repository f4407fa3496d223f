/*
 * A WPF dialog that edits one "duan zu" condition: the number positions it covers, two or more
 * number groups, and which hit counts are accepted. The constructor builds position toggles from
 * the current lottery's number group and play type, then fills the form from an existing condition
 * or from a new default one. Hit-count check boxes stay in step with the group editors, so each
 * box's label equals its index in the panel. On OK, BuildCondition validates the form and writes
 * the result back into Condition, which the caller reads after DialogResult is true.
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
using System.Windows.Media.Animation;
using Controls = ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DuanZuSettingEditWindow.xaml 断组条件编辑窗口
    /// </summary>
    public partial class DuanZuSettingEditWindow : Controls.RGBWindow
    {
        /// <summary>
        /// Display names of the positions in the chosen number group that the play type uses, in
        /// group order.
        /// </summary>
        List<string> numberPositions;
        /// <summary>
        /// Inclusive range of numbers offered when picking a group's members; the maximum's digit
        /// count also sets the zero-pad width.
        /// </summary>
        int _minValue;
        int _maxValue;

        public DuanZuSettingEditWindow()
        {
            InitializeComponent();
        }

        public DuanZuSettingEditWindow(LotteryPlayType playType, int minValue, int maxValue, string numberGroup = "", DataGroupPart_DuanZuCondition condition = null)
            : this()
        {
            CurrentPlayType = playType;
            _maxValue = maxValue;
            _minValue = minValue;

            // The positions offered are the members of the requested number group that the play
            // type also indexes.
            Dictionary<string, List<int>> numGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
            numberPositions = new List<string>();

            foreach (var no in numGroups[numberGroup])
            {
                if (CurrentPlayType.NumberIndexs.Contains(no))
                {
                    numberPositions.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[no].Name);
                }
            }

            foreach (var item in numberPositions)
            {
                var tb = new ToggleButton()
                {
                    Content = item
                };
                Controls.GlobalResourceService.SetStyleKey(tb, "ToggleButton_Select");

                NumberPositionsPanel.Children.Add(tb);
            }

            // Hit count "0" is added first, before any group editors, so the box at index i is
            // labelled i.
            CheckBox checkBox = new CheckBox()
            {
                Content = "0",
            };

            HitCountPanel.Children.Add(checkBox);

            if (condition != null)
            {
                Condition = condition;

                TextBox_Name.Text = Condition.ConditionTitle;

                // An empty Position means every listed position is selected.
                if (!String.IsNullOrWhiteSpace(Condition.Position))
                {
                    foreach (var no in Condition.Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        foreach (ToggleButton num in NumberPositionsPanel.Children)
                        {
                            if (num.Content.ToString() == no)
                            {
                                num.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToggleButton num in NumberPositionsPanel.Children)
                    {
                        num.IsChecked = true;
                    }
                }

                // A stored Value such as "01,02 - 03,04" produces one editor per group, and each
                // editor adds one hit-count box.
                foreach (var direction in Condition.Value.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    AddNumberGroupEditor(direction.Trim());
                }

                // Hit counts are stored as numbers that double as indexes into HitCountPanel,
                // which works only because labels match indexes. For example, "0,2" checks the
                // first and third boxes.
                foreach (var hitcount in Condition.HitCount.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    (HitCountPanel.Children[Convert.ToInt32(hitcount)] as ToggleButton).IsChecked = true;
                }
            }
            else
            {
                Condition = new DataGroupPart_DuanZuCondition(CurrentPlayType, numberGroup);

                TextBox_Name.Text = Condition.ConditionTitle;

                if (!String.IsNullOrWhiteSpace(Condition.Position))
                {
                    foreach (var no in Condition.Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        foreach (ToggleButton num in NumberPositionsPanel.Children)
                        {
                            if (num.Content.ToString() == no)
                            {
                                num.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToggleButton num in NumberPositionsPanel.Children)
                    {
                        num.IsChecked = true;
                    }
                }

                // A new condition starts with one empty group editor per listed position.
                for (int i = 0; i < NumberPositionsPanel.Children.Count; i++)
                {
                    AddNumberGroupEditor("");
                }

                (HitCountPanel.Children[0] as ToggleButton).IsChecked = true;
            }
        }

        public LotteryPlayType CurrentPlayType { get; private set; }

        public DataGroupPart_DuanZuCondition Condition { get; private set; }

        /// <summary>
        /// Adds a read-only group editor whose text can only be set through the number picker, and
        /// adds the next hit-count box with it. The new box's label is the panel count before the
        /// add, so labels run 0..n.
        /// </summary>
        private Controls.ButtonEditor AddNumberGroupEditor(string value = "")
        {
            Controls.ButtonEditor groupEditor = new Controls.ButtonEditor()
            {
                IsReadOnly = true,
                MinWidth = 150,
                Margin = new Thickness(5),
                Text = value,
            };

            groupEditor.ExtendButtonClick +=
                new RoutedEventHandler(groupEditor_ExtendButtonClick);

            NumberGroupsPanel.Children.Add(groupEditor);

            CheckBox checkBox = new CheckBox() 
            {
                Content = HitCountPanel.Children.Count.ToString(),
            };

            HitCountPanel.Children.Add(checkBox);

            // The extra hit-count row appears only past three boxes, which means more than two
            // groups. With two groups, boxes 0, 1 and 2 give a count of 3 and the row stays
            // collapsed.
            StackPanel_SelectData2.Visibility = HitCountPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;

            return groupEditor;
        }

        /// <summary>
        /// Removes the last group editor and the last hit-count box together, which keeps label
        /// equal to index. At least two groups are always kept.
        /// </summary>
        private void DeleteNumberGroupEditor()
        {
            if (NumberGroupsPanel.Children.Count <= 2)
            {
                Controls.RGBMessageBox.Show("至少需要保留两组号码！", "信息提示",
                    null, Controls.RGBMesType.警告, Controls.RGBMesButtons.确定取消);
                return;
            }

            NumberGroupsPanel.Children.RemoveAt(NumberGroupsPanel.Children.Count - 1);
            HitCountPanel.Children.RemoveAt(HitCountPanel.Children.Count - 1);

            StackPanel_SelectData2.Visibility = HitCountPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Validates the form in three stages and returns false at the first failure with a
        /// warning. Condition is written only once every check passes, so a failed OK leaves it
        /// unchanged.
        /// </summary>
        private bool BuildCondition()
        {
            StringBuilder sb = new StringBuilder();
            int cout = 0;
            foreach (ToggleButton item in NumberPositionsPanel.Children)
            {
                if (item.IsChecked == true)
                {
                    cout++;
                    sb.Append(item.Content.ToString());
                    sb.Append(" ");
                }
            }
            // A condition needs at least two positions.
            if (cout < 2)
            {
                Controls.RGBMessageBox.Show("请至少选择两个位置。", "信息提示",
                    null, Controls.RGBMesType.警告, Controls.RGBMesButtons.确定取消);
                return false;
            }

            string str1 = sb.ToString().Trim(new char[] { ' ' });

            sb = new StringBuilder();

            // Groups are joined with " - ", the same separator the constructor splits on. An empty
            // group stops the build and gets focus.
            foreach (Controls.ButtonEditor item in NumberGroupsPanel.Children)
            {
                if (String.IsNullOrWhiteSpace(item.Text))
                {
                    Controls.RGBMessageBox.Show("号码组中的数据不能为空。", "信息提示",
                        null, Controls.RGBMesType.警告, Controls.RGBMesButtons.确定取消);
                    item.Focus();
                    return false;
                }

                sb.Append(item.Text).Append(" - ");
            }

            // Drops the trailing " - " left after the last group.
            sb.Remove(sb.Length - 3, 3);

            string str2 = sb.ToString();

            sb = new StringBuilder();
            foreach (ToggleButton item in HitCountPanel.Children)
            {
                // Hidden boxes are skipped, so only visible hit counts are saved. The result is
                // comma-joined, for example "0,1".
                if (item.Visibility == Visibility.Visible && item.IsChecked == true)
                {
                    sb.Append(item.Content.ToString());
                    sb.Append(",");
                }
            }

            if (sb.Length == 0)
            {
                Controls.RGBMessageBox.Show("请选择断组个数。", "信息提示",
                        null, Controls.RGBMesType.警告, Controls.RGBMesButtons.确定取消);
                return false;
            }

            Condition.ConditionTitle = TextBox_Name.Text;
            Condition.Position = str1;
            Condition.Value = str2;
            Condition.HitCount = sb.ToString().Trim(new Char[] { ',' });

            return true;
        }

        /// <summary>
        /// Opens the number picker for the clicked group editor, with the editor's current
        /// comma-separated numbers preselected.
        /// </summary>
        void groupEditor_ExtendButtonClick(object sender, RoutedEventArgs e)
        {
            var editor = sender as Controls.ButtonEditor;

            List<int> selectItems = editor.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => Convert.ToInt32(x)).ToList();

            Dictionary<int, string> items = new Dictionary<int, string>();

            // Labels are zero-padded to the digit count of the maximum. For example, with a range
            // of 1..11 the format is "D2", so 1 shows as "01".
            for (int i = _minValue; i <= _maxValue; i++)
            {
                items.Add(i, i.ToString("D" + _maxValue.ToString().Length));
            }

            var selectlist = NumberSelectWindow.ShowNumberSelectDaliog(items, selectItems,
                 windowTitle: "断组-选择组号码", owner: Window.GetWindow(this));

            // A null result means the picker was cancelled, and the editor keeps its text.
            if (selectlist != null)
            {
                // Writes the selection back with the same pad width and the comma separator that
                // the parse above expects.
                editor.Text = selectlist.ToSplitNumberString(_maxValue.ToString().Length, ",");
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only after a successful build, so an invalid form keeps the
            // dialog open.
            if (BuildCondition())
            {
                DialogResult = true;
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            AddNumberGroupEditor("");
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteNumberGroupEditor();
        }

        /// <summary>
        /// Checks every hit-count box, hidden ones included.
        /// </summary>
        private void Button_SelectAll2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in HitCountPanel.Children)
            {
                item.IsChecked = true;
            }
        }

        private void Button_SelectNone2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in HitCountPanel.Children)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// Inverts each hit-count box.
        /// </summary>
        private void Button_SelectBack2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in HitCountPanel.Children)
            {
                item.IsChecked = !item.IsChecked.Value;
            }
        }

        private void Button_SelectNone3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in NumberPositionsPanel.Children)
            {
                item.IsChecked = false;
            }
        }

        private void Button_SelectAll3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in NumberPositionsPanel.Children)
            {
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// Inverts each position toggle.
        /// </summary>
        private void Button_SelectBack3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in NumberPositionsPanel.Children)
            {
                item.IsChecked = !item.IsChecked.Value;
            }
        }
    }
}
