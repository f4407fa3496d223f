/*
 * Fills the window with the application name and version from CoreApp.Current, and shows the
 * company link only when the extended properties don't hide contact info and the URL isn't blank;
 * otherwise the whole website panel is collapsed.
 */
using ZalvaNex.Controls;
using ZalvaNex.DataEngine;
using ZalvaNex.WinAPI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : RGBWindow
    {
        public AboutWindow()
        {
            InitializeComponent();

            this.Run_AppName.Text = CoreApp.Current.AppName;
            this.run_AppVision.Text = CoreApp.Current.AppVersion.ToString();

            //隐藏联系信息
            if (!CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.ExtendProperties.HideContactInfo && !string.IsNullOrWhiteSpace(CoreApp.Current.CompanyUrl))
            {
                // A non-blank URL that is not a valid absolute URI makes this constructor throw.
                this.HyperlinkButton_Main.NavigateUri = new Uri(CoreApp.Current.CompanyUrl);
                this.HyperlinkButton_Main.Content = CoreApp.Current.CompanyUrl;
            }
            else
            {
                this.WebSitePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
