/*
 * Lets the user edit a lottery output filter held as two comma-separated lists: the chosen numbers
 * and the accepted hit counts. The constructor fills one panel with a ball toggle button for each
 * number from minValue to maxValue, and another with check boxes for hit counts 0 to maxHitCount.
 * It then checks the items named in an existing condition. OK writes the checked items back into
 * Condition and closes with a true result only when both lists are non-empty. The select-all,
 * select-none and invert buttons each act on one panel.
 */
using System.Windows.Controls;
using ZalvaNex.Controls;
using System.Text;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// OutputSettingEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OutputSettingEditWindow : RGBRibbonWindow
    {

        public OutputSettingEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fields are set before Init because Init reads them to build the panels, and this()
        /// runs InitializeComponent first so the panels already exist.
        /// </summary>
        public OutputSettingEditWindow(int minValue, int maxValue, int maxHitCount, LotteryDataOutputSetting condition = null)
            : this()
        {
            this._maxValue = maxValue;
            this._minValue = minValue;
            this._maxHitCount = maxHitCount;
            Init();
            if (condition != null)
            {
                this.Condition = condition;

                // Each number maps to the child at offset number minus _minValue; with minValue 1,
                // the stored text "07" parses to 7 and checks child 6.
                foreach(string str in this.Condition.Value.Split(','))
                {
                    (NumbersPanel.Children[Convert.ToInt32(str) - _minValue] as System.Windows.Controls.Primitives.ToggleButton).IsChecked = true;
                }

                // Hit-count children start at 0, so a stored count is also its own index.
                foreach (string str in this.Condition.HitCount.Split(','))
                {
                    (HitCountPanel.Children[Convert.ToInt32(str)] as System.Windows.Controls.Primitives.ToggleButton).IsChecked = true;
                }
            }
            else
            {
                // With no existing condition, hit count 1 is preselected so the dialog opens with
                // one hit count already chosen.
                this.Condition = new LotteryDataOutputSetting("");
                (HitCountPanel.Children[Math.Min(1, HitCountPanel.Children.Count - 1)] as ToggleButton).IsChecked = true;
            }
        }

        /// <summary>
        /// Holds the setting the caller passed in, or a new one. BuildCondition writes into this
        /// object, so a caller's own setting is changed in place on OK.
        /// </summary>
        public LotteryDataOutputSetting Condition { get; private set; }

        private int _minValue;
        private int _maxValue;
        private int _maxHitCount = 1;
        private void Init()
        {
            for (int n = _minValue; n <= _maxValue; n++)
            {
                System.Windows.Controls.Primitives.ToggleButton btn = new System.Windows.Controls.Primitives.ToggleButton();
                // Pads with leading zeros to the current lottery's number length, so 7 becomes
                // "07" for length 2; this text is what BuildCondition saves and what the
                // constructor parses back.
                btn.Content = n.ToString("d" + CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberStringLen);
                ZalvaNex.Controls.GlobalResourceService.SetStyleKey(btn, "ToggleButton_Ball");
                NumbersPanel.Children.Add(btn);
            }
            // The inclusive bound gives maxHitCount + 1 boxes, so a maxHitCount of 0 still yields
            // one box.
            for (int n = 0; n <= _maxHitCount; n++)
            {
                CheckBox btn = new CheckBox();
                btn.Content = n.ToString();
                HitCountPanel.Children.Add(btn);
            }
            // The bulk-selection rows are shown only when their panel has more than three items.
            StackPanel_SelectData.Visibility = NumbersPanel.Children.Count > 3 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            StackPanel_SelectData2.Visibility = HitCountPanel.Children.Count > 3 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private bool BuildCondition()
        {
            StringBuilder sb = new StringBuilder();
            // CheckBox derives from ToggleButton, so this cast and the hit-count loop below work
            // for both panels.
            foreach (System.Windows.Controls.Primitives.ToggleButton item in NumbersPanel.Children)
            {
                if (item.IsChecked == true)
                {
                    sb.Append(item.Content.ToString());
                    sb.Append(",");
                }
            }
            if (sb.Length == 0)
            {
                RGBMessageBox.Show("请至少选择一个号码。","信息提示");
                return false;
            }
            // Trim removes the trailing comma left by the loop. Value is written before the
            // hit-count check, so a failure there still leaves the new numbers in Condition.
            Condition.Value = sb.ToString().Trim(',');
            sb = new StringBuilder();
            foreach (System.Windows.Controls.Primitives.ToggleButton item in HitCountPanel.Children)
            {
                if (item.IsChecked == true)
                {
                    sb.Append(item.Content.ToString());
                    sb.Append(",");
                }
            }
            if (sb.Length == 0)
            {
                RGBMessageBox.Show("请选择命中的个数。","信息提示");
                return false;
            }
            Condition.HitCount = sb.ToString().Trim(',');
            return true;
        }

        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; if a check fails, the window stays open
            // after the message.
            if (BuildCondition())
            {
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton item in NumbersPanel.Children)
            {
                item.IsChecked = true;
            }
        }

        private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton item in NumbersPanel.Children)
            {
                item.IsChecked = false;
            }

        }

        private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton item in NumbersPanel.Children)
            {
                // Flips each button's own state rather than the selection as a whole.
                item.IsChecked = !item.IsChecked.Value;
            }

        }

        private void Button_SelectAll2_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton item in HitCountPanel.Children)
            {
                item.IsChecked = true;
            }
        }

        private void Button_SelectNone2_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton item in HitCountPanel.Children)
            {
                item.IsChecked = false;
            }

        }

        private void Button_SelectBack2_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton item in HitCountPanel.Children)
            {
                item.IsChecked = !item.IsChecked.Value;
            }

        }
    }
}
