/*
 * Notice dialog whose links depend on HideContactInfo. When it is false, the links navigate to the
 * configured buy, contact and software-list addresses. When it is true, no addresses are set and
 * each click only shows the ContactQQ value in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ZalvaNex;
using ZalvaNex.Controls;
using ZalvaNex.CP;
using Ionic.Zip;

namespace ZalvaNex.CP.App
{
    public partial class TrySoftNoticeWindow : RGBWindow
    {
        public TrySoftNoticeWindow()
        {
            InitializeComponent();
            this.HyperlinkButton_SoftView.Content = CoreApp.Current.SoftListName;
            this.HyperlinkButton_SoftView.ToolTip = "点击进入" + CoreApp.Current.SoftListName;

            if (!CoreApp.CurApp.ExtendProperties.HideContactInfo)
            {
                this.buyUrl.NavigateUri = new Uri(CoreApp.Current.BuyUrl);
                this.HyperlinkButton_Contact.NavigateUri = new Uri(CoreApp.Current.ContactUrl);
                this.HyperlinkButton_SoftView.NavigateUri = new Uri(CoreApp.Current.SoftListUrl);
            }
            else
            {
                // The contact row is hidden when ContactQQ is blank, while the buy and
                // software-list links still show the message on click.
                if (string.IsNullOrWhiteSpace(CoreApp.Current.ContactQQ))
                {
                    this.StackPanel_Contact.Visibility = Visibility.Collapsed;
                }
                this.buyUrl.Click+=HyperlinkButton_Click;
                this.HyperlinkButton_Contact.Click+=HyperlinkButton_Click;
                this.HyperlinkButton_SoftView.Click+=HyperlinkButton_Click;
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            RGBMessageBox.Show("请联系QQ：" + CoreApp.Current.ContactQQ, "信息提示");
        }
    }
}
