/*
 * Shows up to two messages, each in its own panel with its time and an optional link. If the
 * checkbox is ticked when the window closes, it stores the newest message time in the app settings
 * under this window's node. Constructing the window sets the static HasShow flag.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// MesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MesWindow : RGBRibbonWindow
    {
        public const string SETTING_NODE_NAME = "MesWindow";

        /// <summary>
        /// Set to true by every constructor call and never reset in this class.
        /// </summary>
        public static bool HasShow { get; set; }
        private DateTime _time;

        public MesWindow()
        {
            InitializeComponent();
            HasShow = true;
            Button_Close.Focus();
        }

        /// <summary>
        /// Only entries 0 and 1 are shown, and an entry with blank content leaves its panel
        /// untouched. data must not be empty, because Max throws on an empty list.
        /// </summary>
        public void LoadMesData(List<MesData> data)
        {
            if (data.Count > 0 && !string.IsNullOrWhiteSpace(data[0].Content))
            {
                this.MesPanel1.Visibility = System.Windows.Visibility.Visible;
                this.MesTextBlock1.Text = data[0].Content;
                this.MesTimeTextBlock1.Text = "消息时间：" + data[0].MesTime.ToString("yyyy-MM-dd HH:mm:ss");
                this.MesHyperlinkButton1.NavigateUri = data[0].Link;
                // A message without a link hides its link button.
                if (this.MesHyperlinkButton1.NavigateUri == null)
                {
                    this.MesHyperlinkButton1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if (data.Count > 1 && !string.IsNullOrWhiteSpace(data[1].Content))
            {
                this.MesPanel2.Visibility = System.Windows.Visibility.Visible;
                this.MesTextBlock2.Text = data[1].Content;
                this.MesTimeTextBlock2.Text = "消息时间：" + data[1].MesTime.ToString("yyyy-MM-dd HH:mm:ss");
                this.MesHyperlinkButton2.NavigateUri = data[1].Link;
                if (this.MesHyperlinkButton2.NavigateUri == null)
                {
                    this.MesHyperlinkButton2.Visibility = System.Windows.Visibility.Collapsed;
                }
            }


            // The newest time among all entries, not only the two shown; for example, times 10:00,
            // 12:00 and 11:00 give 12:00.
            _time = data.Max(x => x.MesTime);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // The time is saved only when the box is ticked at close, and it is formatted to whole
            // seconds.
            if (this.CheckBox_NewNotice.IsChecked.Value == true)
            {
                XElement element = CoreApp.Current.AppSettings;
                element.SetAttributeValue("MesTime", _time.ToString("yyyy-MM-dd HH:mm:ss"), SETTING_NODE_NAME);
            }
        }

        private void Button_Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }

    public class MesData
    {
        /// <summary>
        /// Content is the element's text. The Time attribute is required and parsed by
        /// Convert.ToDateTime. A missing or blank Link attribute leaves Link null, which hides the
        /// button.
        /// </summary>
        public void Load(XElement xml)
        {
            this.Content = xml.Value;
            XAttribute attribute = xml.Attribute("Time");
            this.MesTime = Convert.ToDateTime(attribute.Value);
            attribute = xml.Attribute("Link");
            if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
            {
                this.Link = new Uri(attribute.Value);
            }
        }

        public DateTime MesTime { get; set; }
        public string Content { get; set; }
        public Uri Link { get; set; }
    }
}
