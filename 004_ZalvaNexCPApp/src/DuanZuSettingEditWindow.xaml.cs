/*
 * Lets the user edit a DataGroupPart_DuanZuCondition in a dialog by choosing which number
 * positions it covers, two or more groups of numbers, and which hit counts count as a match. The
 * constructor first builds one position toggle per usable position of the chosen number group. It
 * then either loads an existing condition's space-separated positions, dash-separated groups and
 * comma-separated hit counts, or starts a new condition. Adding or removing a group editor also
 * adds or removes one hit-count checkbox, so the checkbox labels run from 0 to the number of
 * groups. OK writes into Condition only when BuildCondition's checks pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using ZalvaNex.CP;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public partial class DuanZuSettingEditWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Inclusive bounds of the numbers offered in the group picker; the digit count of
        /// _maxValue also sets the zero-padded label width.
        /// </summary>
        int _minValue;
        int _maxValue;
        /// <summary>
        /// Display names of positions that are both in the chosen number group and in the current
        /// play type's NumberIndexs, kept in group order.
        /// </summary>
        List<string> numberPositions;

        /// <summary>
        /// Only loads the XAML; the overload below chains to this first so its panels exist before
        /// it fills them.
        /// </summary>
        public DuanZuSettingEditWindow(){
             InitializeComponent();
         }


        /// <summary>
        /// numberGroup is a key into CurrentLotteryInfo.NumberGroups. A given condition is edited
        /// in place and becomes Condition; otherwise a new one is created for numberGroup.
        /// </summary>
        public DuanZuSettingEditWindow(int minValue,int maxValue,string numberGroup="",DataGroupPart_DuanZuCondition condition = null)
            : this()
        {
            this._maxValue=maxValue;
            this._minValue=minValue;

            var dateGroups = CoreApp.Current.CurrentLotteryInfo.NumberGroups;
            numberPositions = new List<string>();
            foreach (var pos in dateGroups[numberGroup]){
                // Example: a group with positions 0 to 4 and NumberIndexs {2,3,4} yields three
                // toggles.
                if(CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(pos))
                    numberPositions.Add(CoreApp.Current.CurrentLotteryInfo.NumberInfos[pos].Name);
            }
            foreach (var item in numberPositions)
            {
                ToggleButton btn = new ToggleButton { Content = item };
                btn.SetStyleKey("ToggleButton_Select");
                NumberPositionsPanel.Children.Add(btn);
            }
            // The 0 box is added by hand because AddNumberGroupEditor labels each new box with the
            // current child count, so after n editors the boxes read 0 to n.
            var hitcount = new CheckBox { Content = "0" };
            HitCountPanel.Children.Add(hitcount);

            if (condition != null)
            {
                this.Condition = condition;
                this.TextBox_Name.Text = Condition.ConditionTitle;
                // Saved positions are matched to toggles by display name; an empty Position
                // selects every toggle.
                if(!string.IsNullOrWhiteSpace(Condition.Position))
                    foreach (var pos in Condition.Position.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        foreach (ToggleButton item in NumberPositionsPanel.Children)
                        {
                            if (item.Content.ToString() == pos)
                            {
                                item.IsChecked = true;
                            }
                        }
                    }
                else
                    foreach (ToggleButton item in NumberPositionsPanel.Children)
                    {
                        item.IsChecked = true;
                    }

                // BuildCondition joins groups with " - ", so splitting on '-' and trimming gives
                // back one editor per group.
                foreach(var value in Condition.Value.Split(new char[] { '-' },StringSplitOptions.RemoveEmptyEntries)){
                    AddNumberGroupEditor(value.Trim());
                }
                // Each saved hit count is used as an index into HitCountPanel, which works because
                // box k carries label k.
                foreach (var value in Condition.HitCount.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    (HitCountPanel.Children[Convert.ToInt32(value)] as ToggleButton).IsChecked = true;
                }
            }
            else
            {
                this.Condition = new DataGroupPart_DuanZuCondition(numberGroup);
                this.TextBox_Name.Text = Condition.ConditionTitle;
                if (!string.IsNullOrWhiteSpace(Condition.Position))
                    foreach (var pos in Condition.Position.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        foreach (ToggleButton item in NumberPositionsPanel.Children)
                        {
                            if (item.Content.ToString() == pos)
                            {
                                item.IsChecked = true;
                            }
                        }
                    }
                else
                    foreach (ToggleButton item in NumberPositionsPanel.Children)
                    {
                        item.IsChecked = true;
                    }
                //默认按位置个数构建输入号码框
                for (int i = 0; i < NumberPositionsPanel.Children.Count; i++)
                {
                    // A new condition starts with one empty group editor per position toggle.
                    AddNumberGroupEditor("");
                }
                (HitCountPanel.Children[0] as ToggleButton).IsChecked = true;
            }
        }

        public DataGroupPart_DuanZuCondition Condition { get; private set; }

        /// <summary>
        /// The editor is read-only, so its text changes only through the number picker; each call
        /// also appends the next hit-count checkbox.
        /// </summary>
        ButtonEditor AddNumberGroupEditor(string value="")
        {
            var groupEditor = new ButtonEditor { IsReadOnly = true, MinWidth = 150, Margin = new Thickness(5), Text = value };
            groupEditor.ExtendButtonClick += new RoutedEventHandler(groupEditor_ExtendButtonClick);
            NumberGroupsPanel.Children.Add(groupEditor);

            CheckBox hitCount = new CheckBox { Content = HitCountPanel.Children.Count.ToString() };
            HitCountPanel.Children.Add(hitCount);
            // The hit-count select bar shows only with more than three checkboxes, that is, more
            // than two groups.
            StackPanel_SelectData2.Visibility = HitCountPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;     
            return groupEditor;
        }

        void DeleteNumberGroupEditor()
        {
            // Keeps at least two groups; the last editor and the highest hit-count box are removed
            // together so labels stay equal to their indexes.
            if (NumberGroupsPanel.Children.Count <= 2)
            {
                RGBMessageBox.Show("至少需要保留两组号码！");
                return;
            }
            NumberGroupsPanel.Children.RemoveAt(NumberGroupsPanel.Children.Count - 1);
            HitCountPanel.Children.RemoveAt(HitCountPanel.Children.Count - 1);
            StackPanel_SelectData2.Visibility = HitCountPanel.Children.Count > 3 ? Visibility.Visible : Visibility.Collapsed;     
        }

        /// <summary>
        /// Returns false after showing a message at the first failed check, leaving Condition
        /// unchanged; only a full pass writes all four fields.
        /// </summary>
        bool BuildCondition()
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;

            foreach (ToggleButton item in NumberPositionsPanel.Children)
            {
                if (item.IsChecked== true)
                {
                    count++;
                    sb.Append(item.Content.ToString()).Append(" ");
                }
            }

            // A condition needs at least two selected positions.
            if (count < 2)
            {
                RGBMessageBox.Show("请至少选择两个位置。");
                return false;
            }
            var position= sb.ToString().Trim(new char[] { ' ' });

            sb= new StringBuilder();
            // Example: groups "01,02" and "05" build "01,02 - 05 - ", and the trailing " - " is
            // cut off below.
            foreach (ButtonEditor item in NumberGroupsPanel.Children)
            {
                if (string.IsNullOrWhiteSpace(item.Text))
                {
                    RGBMessageBox.Show("号码组中的数据不能为空。");
                    item.Focus();
                    return false;
                }
                sb.Append(item.Text).Append(" - ");
            }
            sb.Remove(sb.Length - 3, 3);
            var value= sb.ToString();

            //验证中奖数量
            sb = new StringBuilder();
            foreach (ToggleButton item in HitCountPanel.Children)
            {
                // Example: with boxes 0 and 2 checked the hit count becomes "0,2" once the
                // trailing comma is trimmed.
                if (item.Visibility == Visibility.Visible && item.IsChecked==true)
                {
                    sb.Append(item.Content.ToString());
                    sb.Append(",");
                }
            }
            if (sb.Length == 0)
            {
                RGBMessageBox.Show("请选择断组个数。");
                return false;
            }


            Condition.ConditionTitle = this.TextBox_Name.Text;
            Condition.Position = position;
            Condition.Value = value;
            Condition.HitCount = value = sb.ToString().Trim(new char[] { ',' });
            return true;
        }

        void groupEditor_ExtendButtonClick(object sender, RoutedEventArgs e)
        {
            ButtonEditor editor = sender as ButtonEditor;

            // The editor's current comma-separated numbers are parsed so the picker opens with
            // them preselected.
            var strValues = editor.Text.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
            var values = strValues.Select(x => Convert.ToInt32(x)).ToList();

            Dictionary<int, string> dicValues = new Dictionary<int, string>();
            // Example: min 1 and max 33 give keys 1 to 33 labelled "01" to "33".
            for (int i = _minValue; i <= _maxValue; i++)
            {
                dicValues.Add(i, i.ToString("D"+this._maxValue.ToString().Length));
            }
            var selectedvalue= NumberSelectWindow.ShowNumberSelectDaliog(dicValues, values,title:"断组-选择组号码",owner:Window.GetWindow(this));
            // A null result leaves the editor text as it was.
            if (selectedvalue != null)
            {
                editor.Text = selectedvalue.ToSplitNumberString(this._maxValue.ToString().Length);
            }
        }


        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (BuildCondition())
            {
                // Setting DialogResult closes the dialog; on failed validation it stays open.
                this.DialogResult = true;
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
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
        /// The "2" handlers act on the hit-count boxes.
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
        private void Button_SelectBack2_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in HitCountPanel.Children)
            {
                // Inverts each box separately rather than setting all of them to one state.
                item.IsChecked = !item.IsChecked;
            }
        }

        private void Button_SelectNone3_Click(object sender, RoutedEventArgs e)
        {
            // The "3" handlers act on the position toggles.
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
        private void Button_SelectBack3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton item in NumberPositionsPanel.Children)
            {
                item.IsChecked = !item.IsChecked;
            }
        }
    }
}
