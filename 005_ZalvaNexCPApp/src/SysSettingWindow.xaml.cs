/*
 * Edits client options in a modal dialog: sound tip, auto update, alarm monitoring, four split
 * strings and the theme colour. The constructor hides rows according to ExtendProperties,
 * ServiceState and the current lottery's number groups, then loads current values. Button_OK_Click
 * writes them back. A negative ServiceState blocks saving and colour changes and opens
 * ServiceBuyWindow instead. The colour handler stores the colour at once and offers a restart
 * through Logoff.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 系统设置窗口
    /// </summary>
    public partial class SysSettingWindow : RGBWindow
    {
        /// <summary>
        /// Only this constructor hooks Loaded, so the split-box focus happens only when a type is
        /// passed. With value 1 the first split box gets focus.
        /// </summary>
        public SysSettingWindow(int settingType)
            : this()
        {
            //settingType 0：系统设置 1：拆分设置
            _settingType = settingType;

            Loaded += SysSettingWindow_Loaded;
        }

        private int _settingType;

        public SysSettingWindow()
        {
            InitializeComponent();

            // A ServiceState from 0 to 3 hides the theme and alarm rows even when allowed. For
            // example, state 2 hides them, while 4 or -1 leaves them shown if the matching
            // ExtendProperties flag allows it.
            if (!CoreApp.CurApp.ExtendProperties.AllowSetThemeColor ||
                (CoreApp.CurApp.CurClient.ServiceState >= 0 &&
                 CoreApp.CurApp.CurClient.ServiceState < 4))
            {
                StackPanel_Theme.Visibility = Visibility.Collapsed;
            }

            if (!CoreApp.CurApp.ExtendProperties.AllowAlarm ||
                (CoreApp.CurApp.CurClient.ServiceState >= 0 &&
                 CoreApp.CurApp.CurClient.ServiceState < 4))
            {
                StackPanel_Alarm.Visibility = Visibility.Collapsed;
            }

            if (CoreApp.CurApp.ExtendProperties.HideSouShui)
            {
                GroupTitle_SSZH.Visibility = Visibility.Collapsed;
            }

            Run_LotteryName.Text = CoreApp.Current.CurrentLotteryInfo.Name;

            CheckBox_EnableSoundTip.IsChecked = CoreApp.Current.EnableSoundTip;
            CheckBox_AutoUpdateData.IsChecked = CoreApp.CurApp.CurClient.AutoUpdateData;
            CheckBox_Alarm.IsChecked = CoreApp.CurApp.CurClient.IsAlarmMonitored;

            // With one group or none, both extra split labels are hidden. With more groups, Split3
            // is hidden when the group under the second key, in Keys order, has one entry or
            // fewer.
            if (CoreApp.Current.CurrentLotteryInfo.NumberGroups.Count <= 1)
            {
                TextBlock_Split2.Visibility = Visibility.Collapsed;
                TextBlock_Split3.Visibility = Visibility.Collapsed;
            }
            else if (CoreApp.Current.CurrentLotteryInfo.NumberGroups[
                CoreApp.Current.CurrentLotteryInfo.NumberGroups.Keys.ToList()[1]].Count <= 1)
            {
                TextBlock_Split3.Visibility = Visibility.Collapsed;
            }

            // The four boxes map in order to ZHSplit, ZFHSplit, FHSplit and ZhiXuanSplit.
            TextEditor_Split1.Text = CoreApp.CurApp.CurClient.ZHSplit;
            TextEditor_Split2.Text = CoreApp.CurApp.CurClient.ZFHSplit;
            TextEditor_Split3.Text = CoreApp.CurApp.CurClient.FHSplit;
            TextEditor_Split4.Text = CoreApp.CurApp.CurClient.ZhiXuanSplit;
        }

        private void SysSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_settingType == 1)
            {
                TextEditor_Split1.Focus();
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // A negative ServiceState saves nothing. The purchase window is shown modally over
            // this one, and this dialog then closes with false.
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                ServiceBuyWindow serviceBuyWindow = new ServiceBuyWindow()
                {
                    Owner = Window.GetWindow(this)
                };

                serviceBuyWindow.ShowDialog();

                DialogResult = false;
                return;
            }

            // Values are copied back only here, so Cancel leaves the client settings unchanged.
            // Theme colour is the exception, since the colour handler writes it directly.
            CoreApp.Current.EnableSoundTip = CheckBox_EnableSoundTip.IsChecked.Value;

            CoreApp.CurApp.CurClient.AutoUpdateData = CheckBox_AutoUpdateData.IsChecked.Value;
            CoreApp.CurApp.CurClient.IsAlarmMonitored = CheckBox_Alarm.IsChecked.Value;

            CoreApp.CurApp.CurClient.ZHSplit = TextEditor_Split1.Text;
            CoreApp.CurApp.CurClient.ZFHSplit = TextEditor_Split2.Text;
            CoreApp.CurApp.CurClient.FHSplit = TextEditor_Split3.Text;
            CoreApp.CurApp.CurClient.ZhiXuanSplit = TextEditor_Split4.Text;

            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Border_SetThemeColor_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A negative state opens the purchase window and leaves the colour untouched.
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                ServiceBuyWindow serviceBuyWindow = new ServiceBuyWindow()
                {
                    Owner = Window.GetWindow(this)
                };

                serviceBuyWindow.ShowDialog();
                return;
            }

            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Builds an ARGB hex string of two digits per channel. For example, A 255, R 16, G
                // 32, B 48 gives "#FF102030".
                CoreApp.CurApp.CurClient.ThemeColor = "#" + colorDialog.Color.A.ToString("X2") +
                                                      colorDialog.Color.R.ToString("X2") +
                                                      colorDialog.Color.G.ToString("X2") +
                                                      colorDialog.Color.B.ToString("X2");

                // The stored string is turned back into a Color so the border previews the new
                // colour at once.
                Color color = StyleService.GetColor(CoreApp.CurApp.CurClient.ThemeColor);

                Border_SetThemeColor.Background = new SolidColorBrush(color);

                // The colour is already stored before asking, so declining keeps it for the next
                // start. OK calls Logoff.
                if (RGBMessageBox.Show("软件重启之后，新设置的主题颜色才能生效。是否立即重启软件？", "信息提示", this,
                    RGBMesType.Ask, RGBMesButtons.OKCancel) == RGBMesResult.OK)
                {
                    CoreApp.Current.Logoff();
                }
            }
        }

        private void Button_AlarmSetting_Click_1(object sender, RoutedEventArgs e)
        {
            // Opens the alarm settings through AlarmSettingWindow's static helper. Nothing here
            // reads a result from it.
            AlarmSettingWindow.ShowAlarmSettingWindow(); //提示设置窗口
        }
    }
}
