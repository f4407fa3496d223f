/*
 * Fills the purchase window's labels from CoreApp and decides how its three links behave. When
 * contact info is not hidden, each link gets a NavigateUri from the configured URLs. Otherwise no
 * link gets a NavigateUri. The contact panel is collapsed when no ContactQQ is set, and every link
 * instead shows a message with the contact QQ.
 */
using System;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 服务购买窗口
    /// </summary>
    public partial class ServiceBuyWindow : RGBWindow
    {
        public ServiceBuyWindow()
        {
            InitializeComponent();

            HyperlinkButton_SoftView.Content = CoreApp.Current.SoftListName;
            HyperlinkButton_SoftView.ToolTip = "点击进入" + CoreApp.Current.SoftListName;

            run_AppFullName.Text = CoreApp.Current.AppName;

            if (!CoreApp.CurApp.ExtendProperties.HideContactInfo)
            {
                // new Uri throws if a configured URL is empty or not absolute.
                buyUrl.NavigateUri = new Uri(CoreApp.Current.BuyUrl);

                HyperlinkButton_Contact.NavigateUri = new Uri(CoreApp.Current.ContactUrl);
                HyperlinkButton_SoftView.NavigateUri = new Uri(CoreApp.Current.SoftListUrl);
                return;
            }

            if (string.IsNullOrWhiteSpace(CoreApp.Current.ContactQQ))
            {
                StackPanel_Contact.Visibility = System.Windows.Visibility.Collapsed;
            }

            // All three links share one handler, so each shows the same message.
            buyUrl.Click += HyperlinkButton_Click;
            HyperlinkButton_Contact.Click += HyperlinkButton_Click;
            HyperlinkButton_SoftView.Click += HyperlinkButton_Click;
        }

        private void HyperlinkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RGBMessageBox.Show("请联系QQ：" + CoreApp.Current.ContactQQ, "信息提示");
        }
    }
}
