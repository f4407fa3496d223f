/*
 * Shows a pop-up list of alarms in the bottom-right corner of the work area. ShowAlarm keeps one
 * window in a static reference, closing the previous one before opening a new one, and the Closed
 * handler clears that reference. The list box is bound directly to the alarm list passed in. Its
 * buttons change the selection or hand the selected alarms to subscribers of AppendGroup and
 * SendGroup. The no-alarm check box switches the client-wide IsAlarmMonitored flag, which the
 * alarm checker reads before each check.
 */
using ZalvaNex.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// Carries the alarm list to handlers; the list given is stored as is, so handlers get the same
    /// list object the sender built.
    /// </summary>
    public class AlarmEventArgs : EventArgs
    {
        public AlarmEventArgs(List<AlarmInfo> alarmInfos)
        {
            AlarmInfos = alarmInfos;
        }
        public List<AlarmInfo> AlarmInfos { get; private set; }
    }
    public partial class AlarmNoticeWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Window opened by the latest ShowAlarm call, or null once that window has closed.
        /// </summary>
        private static AlarmNoticeWindow _alarmWindow;

        /// <summary>
        /// Closes any window from an earlier call, then places the new one so its right and bottom
        /// edges meet the work area's; e.g. a 1920 by 1040 work area and a 300 by 200 window give
        /// Left 1620 and Top 840.
        /// </summary>
        public static AlarmNoticeWindow ShowAlarm(List<AlarmInfo> alarmInfos)
        {
            if (_alarmWindow != null)
            {
                _alarmWindow.Close();
            }
            _alarmWindow = new AlarmNoticeWindow();
            _alarmWindow.Top = SystemParameters.WorkArea.Height - _alarmWindow.Height;
            _alarmWindow.Left = SystemParameters.WorkArea.Width - _alarmWindow.Width;
            // Clears the static reference whenever the window closes, however it was closed.
            _alarmWindow.Closed += _alarmWindow_Closed;
            _alarmWindow.InnerShowAlarm(alarmInfos);
            return _alarmWindow;
        }

        private static void _alarmWindow_Closed(object sender, EventArgs e)
        {
            _alarmWindow = null;
        }
        public event EventHandler<AlarmEventArgs> AppendGroup;
        public event EventHandler<AlarmEventArgs> SendGroup;

        private DispatcherTimer _timer;
        private List<AlarmInfo> _alarmInfos;

        public AlarmNoticeWindow()
        {
            InitializeComponent();

            // Registered with handledEventsToo set to true, so the handlers still run when a child
            // control has already marked the mouse event handled.
            this.AddHandler(MouseEnterEvent, new MouseEventHandler(AlarmNoticeWindow_MouseEnter), true);
            this.AddHandler(MouseLeaveEvent, new MouseEventHandler(AlarmNoticeWindow_MouseLeave), true);
        }

        private void AlarmNoticeWindow_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void AlarmNoticeWindow_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void InnerShowAlarm(List<AlarmInfo> alarmInfos)
        {
            // The list box shows the caller's list itself; the selection buttons and group events
            // look items up in this same list.
            _alarmInfos = alarmInfos;
            AlarmListBox.ItemsSource = _alarmInfos;
            this.Show();
        }

        /// <summary>
        /// Fires once: the timer is stopped and dropped before the window closes.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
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
        /// Inverts the selection: items not selected become selected, and selected ones are
        /// cleared. Unselected items are collected before clearing, because clearing first would
        /// lose which items were selected.
        /// </summary>
        private void Button_SelectBack_Click(object sender, RoutedEventArgs e)
        {
            List<AlarmInfo> selectedAlarmInfos = new List<AlarmInfo>();
            List<AlarmInfo> unSelectedAlarmInfos = new List<AlarmInfo>();

            foreach (var item in _alarmInfos)
            {
                if (AlarmListBox.SelectedItems.Contains(item))
                {
                    selectedAlarmInfos.Add(item);
                }
                else
                {
                    unSelectedAlarmInfos.Add(item);
                }
            }
            AlarmListBox.SelectedItems.Clear();

            foreach (var item in unSelectedAlarmInfos)
            {
                AlarmListBox.SelectedItems.Add(item);
            }
            AlarmListBox.Focus();
        }

        /// <summary>
        /// Turns off alarm monitoring for the whole client, so CheckDataAlarmAsync returns without
        /// checking until the box is unchecked.
        /// </summary>
        private void checkBox_NoAlarm_Checked(object sender, RoutedEventArgs e)
        {
            CoreClient.Current.IsAlarmMonitored = false;
        }

        private void checkBox_NoAlarm_Unchecked(object sender, RoutedEventArgs e)
        {
            CoreClient.Current.IsAlarmMonitored = true;
        }

        private void button_Setting_Click(object sender, RoutedEventArgs e)
        {
            AlarmSettingWindow.ShowAlarmSettingWindow();
        }

        /// <summary>
        /// Shows a message and stops when nothing is selected. Otherwise it collects the selected
        /// alarms in the original list's order rather than selection order and raises AppendGroup;
        /// nothing happens when no handler is attached.
        /// </summary>
        private void button_AppendGroup_Click(object sender, RoutedEventArgs e)
        {
            if (AlarmListBox.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择要生成组号条件的警报信息。", "信息提示", this);
                return;
            }

            if (AppendGroup != null)
            {
                List<AlarmInfo> selectedAlarmInfos = new List<AlarmInfo>();
                foreach (var item in _alarmInfos)
                {
                    if (AlarmListBox.SelectedItems.Contains(item))
                    {
                        selectedAlarmInfos.Add(item);
                    }
                }
                AppendGroup(this, new AlarmEventArgs(selectedAlarmInfos));
            }
        }

        /// <summary>
        /// Same empty check and collection as the append button, but raises SendGroup.
        /// </summary>
        private void button_SendGroup_Click(object sender, RoutedEventArgs e)
        {
            if (AlarmListBox.SelectedItems.Count == 0)
            {
                RGBMessageBox.Show("请先选择要生成组号条件的警报信息。", "信息提示", this);
                return;
            }

            if (SendGroup != null)
            {
                List<AlarmInfo> selectedAlarmInfos = new List<AlarmInfo>();
                foreach (var item in _alarmInfos)
                {
                    if (AlarmListBox.SelectedItems.Contains(item))
                    {
                        selectedAlarmInfos.Add(item);
                    }
                }
                SendGroup(this, new AlarmEventArgs(selectedAlarmInfos));
            }
        }
    }
}
