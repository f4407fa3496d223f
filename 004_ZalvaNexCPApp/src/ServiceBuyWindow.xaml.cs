/*
 * Fills the service purchase window with the app name and three link targets, all taken from the
 * app's resource strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 服务购买界面
    /// </summary>
    public partial class ServiceBuyWindow : RGBRibbonWindow
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public ServiceBuyWindow()
        {
            InitializeComponent();

            this.run_AppFullName.Text = Properties.Resources.AppName;
            // Each new Uri call throws UriFormatException if its resource string is not a valid
            // absolute URI, so the window would fail to open.
            this.buyUrl.NavigateUri = new Uri(Properties.Resources.BuyUrl);
            this.HyperlinkButton_Contact.NavigateUri = new Uri(Properties.Resources.ContactUrl);
            this.HyperlinkButton_CaiPiaoOnline.NavigateUri = new Uri(Properties.Resources.LotteryOnline);
        }
    }
}
