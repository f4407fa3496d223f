/*
 * Points the three hyperlink controls at URLs taken from resource strings. The System.Uri
 * constructor throws if a resource is not an absolute URI.
 */
using System.Windows;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// TrySoftNoticeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrySoftNoticeWindow : Controls.RGBRibbonWindow
    {
        public TrySoftNoticeWindow()
        {
            this.InitializeComponent();
            this.buyUrl.NavigateUri = new System.Uri(Properties.Resources.BuyUrl);
            this.HyperlinkButton_Contact.NavigateUri = new System.Uri(Properties.Resources.ContactUrl);
            this.HyperlinkButton_CaiPiaoOnline.NavigateUri = new System.Uri(Properties.Resources.LotteryOnline);
        }
    }
}
