/*
 * Shows alarm entries in a window placed at the bottom-right of the work area, and keeps at most
 * one such window open through a static field that the Closed handler resets. Users pick entries
 * with the select-all, select-none and invert buttons. The append and send buttons pass the
 * selected entries, in list order, to subscribers of AppendGroup or SendGroup. A checkbox turns
 * alarm monitoring for the current client off and on, and another button opens the alarm settings
 * window.
 */
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using ZalvaNex.WinAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// AlarmNoticeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmNoticeWindow : RGBWindow
    {
        public event EventHandler<AlarmEventArgs> AppendGroup;
        public event EventHandler<AlarmEventArgs> SendGroup;

        /// <summary>
        /// Holds the alarm window that is open now; ShowAlarm sets it and the Closed handler clears
        /// it.
        /// </summary>
        private static AlarmNoticeWindow _alarmWindow = null;
        public static AlarmNoticeWindow ShowAlarm(List<AlarmInfo> alarmInfos)
        {
            //关闭已有的窗口
            if (_alarmWindow != null)
            {
                // Closing raises Closed, which sets the field to null before the line below
                // overwrites it.
                _alarmWindow.Close();
            }

            _alarmWindow = new AlarmNoticeWindow();
            // Uses the window's designed Height and Width to place it flush with the bottom-right
            // of the work area; for example, a work area 1040 high and a window 200 high give Top
            // 840.
            _alarmWindow.Top = SystemParameters.WorkArea.Height - _alarmWindow.Height;
            _alarmWindow.Left = SystemParameters.WorkArea.Width - _alarmWindow.Width;
            _alarmWindow.Closed += _alarmWindow_Closed;
            _alarmWindow.InnerShowAlarm(alarmInfos);
            return _alarmWindow;
        }

        static void _alarmWindow_Closed(object sender, EventArgs e)
        {
            _alarmWindow = null;
        }

        private System.Windows.Threading.DispatcherTimer _timer;


        List<AlarmInfo> _alarmInfos;

        public AlarmNoticeWindow()
        {
            this.InitializeComponent();

            // The true argument makes these handlers run even for mouse events that child controls
            // have already marked handled.
            base.AddHandler(RGBWindow.MouseEnterEvent, new MouseEventHandler(AlarmNoticeWindow_MouseEnter), true);
            base.AddHandler(RGBWindow.MouseLeaveEvent, new MouseEventHandler(AlarmNoticeWindow_MouseLeave), true);

        }

        void AlarmNoticeWindow_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        void AlarmNoticeWindow_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        void InnerShowAlarm(List<AlarmInfo> alarmInfos)
        {
            this._alarmInfos = alarmInfos;
            AlarmListBox.ItemsSource = _alarmInfos;
            this.Show();
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped and dropped first so it cannot tick again while the window
            // closes.
            _timer.Stop();
            _timer = null;
            this.Close();
        }

        private void Button_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            AlarmListBox.SelectAll();
            AlarmListBox.Focus();
        }

        private void Button_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            AlarmListBox.SelectedItems.Clear();
            AlarmListBox.Focus();
        }
        /// <summary>
        /// Inverts the selection over _alarmInfos: with entries A, B and C and only A selected, B
        /// and C end up selected.
        /// </summary>
        private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            var ts1 = new List<AlarmInfo>();
            var ts2 = new List<AlarmInfo>();
            foreach (var item in _alarmInfos)
            {
                if (AlarmListBox.SelectedItems.Contains(item))
                {
                    ts1.Add(item);
                }
                else
                {
                    ts2.Add(item);
                }
            }

            AlarmListBox.SelectedItems.Clear();
            foreach (var item in ts2)
            {
                AlarmListBox.SelectedItems.Add(item);
            }
            AlarmListBox.Focus();
        }

        private void checkBox_NoAlarm_Checked_1(object sender, RoutedEventArgs e)
        {
            // Checking the box turns alarm monitoring off for the current client, and unchecking
            // it turns monitoring back on.
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.IsAlarmMonitored = false;
        }

        private void checkBox_NoAlarm_Unchecked_1(object sender, RoutedEventArgs e)
        {
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.IsAlarmMonitored = true;
        }

        private void button_Setting_Click_1(object sender, RoutedEventArgs e)
        {
            AlarmSettingWindow.ShowAlarmSettingWindow();
        }

        private void button_AppendGroup_Click_1(object sender, RoutedEventArgs e)
        {
            if (AlarmListBox.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择要生成组号条件的警报信息。", "信息提示", this);
                return;
            }
            // An empty selection shows a prompt and returns; with a selection but no subscribers,
            // the click does nothing.
            if (this.AppendGroup != null)
            {
                // Rebuilds the selection in _alarmInfos order rather than click order, so
                // selecting C and then A yields [A, C].
                var tl = new List<AlarmInfo>();
                foreach (var item in this._alarmInfos)
                {
                    if (AlarmListBox.SelectedItems.Contains(item)) tl.Add(item);
                }
                this.AppendGroup(this, new AlarmEventArgs(tl));
            }
        }

        private void button_SendGroup_Click_1(object sender, RoutedEventArgs e)
        {
            if (AlarmListBox.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择要生成组号条件的警报信息。", "信息提示", this);
                return;
            }
            if (this.SendGroup != null)
            {
                // Uses the same list-order rule as the append button, but the entries go to
                // SendGroup subscribers.
                var tl = new List<AlarmInfo>();
                foreach (var item in this._alarmInfos)
                {
                    if (AlarmListBox.SelectedItems.Contains(item)) tl.Add(item);
                }
                this.SendGroup(this, new AlarmEventArgs(tl));
            }
        }
    }
}
