/*
 * Shows up to two messages, each in its own panel with its text, a formatted time and an optional
 * link. When the window closes, it can store the newest message time in the app settings under the
 * MesWindow node. The constructor sets the static HasShow flag. LoadMesData should run before the
 * window closes, because OnClosed saves the time that LoadMesData recorded.
 */
using Hardcodet.Wpf.TaskbarNotification;
using ZalvaNex.Controls;
using ZalvaNex.WinAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ZalvaNex.CP.App
{
    public partial class MesWindow : RGBWindow
    {
        public const string SETTING_NODE_NAME = "MesWindow";

        public MesWindow()
        {
            this.InitializeComponent();
            // This static flag is shared by all instances and is set on construction; nothing here
            // clears it.
            HasShow = true;
            Button_Close.Focus();
        }
        /// <summary>
        /// Only the first two entries are displayed, and an entry whose Content is blank leaves its
        /// panel untouched.
        /// </summary>
        public void LoadMesData(List<MesData> data)
        {
            if (data.Count > 0 && !string.IsNullOrWhiteSpace(data[0].Content))
            {
                MesPanel1.Visibility = Visibility.Visible;
                MesTextBlock1.Text = data[0].Content;
                MesTimeTextBlock1.Text = "消息时间：" + data[0].MesTime.ToString("yyyy-MM-dd HH:mm:ss");

                MesHyperlinkButton1.NavigateUri = data[0].Link;
                if (MesHyperlinkButton1.NavigateUri == null)
                {
                    MesHyperlinkButton1.Visibility = Visibility.Collapsed;
                }
            }

            if (data.Count > 1 && !string.IsNullOrWhiteSpace(data[1].Content))
            {
                MesPanel2.Visibility = Visibility.Visible;
                MesTextBlock2.Text = data[1].Content;
                MesTimeTextBlock2.Text = "消息时间：" + data[1].MesTime.ToString("yyyy-MM-dd HH:mm:ss");

                MesHyperlinkButton2.NavigateUri = data[1].Link;
                if (MesHyperlinkButton2.NavigateUri == null)
                {
                    MesHyperlinkButton2.Visibility = Visibility.Collapsed;
                }
            }

            // The stored time is the latest time across every entry, including hidden ones, and
            // Max throws on an empty list.
            _time = data.Max(x => x.MesTime);
        }
        private System.DateTime _time;

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static bool HasShow { get; set; }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // The time is saved only when the checkbox is ticked. If LoadMesData never ran, _time
            // still holds DateTime's default value.
            if (CheckBox_NewNotice.IsChecked.Value && CheckBox_NewNotice.IsChecked == true)
            {
                CoreApp.Current.AppSettings.SetAttributeValue("MesTime", _time.ToString("yyyy-MM-dd HH:mm:ss"), SETTING_NODE_NAME);
            }
        }
    }
}
