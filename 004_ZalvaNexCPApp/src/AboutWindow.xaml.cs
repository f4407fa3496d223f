/*
 * Fills the about window's name and version text from the app resources and shows a link to the
 * company site, hiding the whole website panel when no URL is set.
 */
namespace ZalvaNex.CP.App
{
    using ZalvaNex.Controls;
    using System;
    using System.Windows;

    public partial class AboutWindow : RGBRibbonWindow
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            this.Run_AppName.Text = Properties.Resources.AppName;
            this.run_AppVision.Text = Properties.Resources.AppVersion;
            // A whitespace-only value counts as unset.
            if (!string.IsNullOrWhiteSpace(Properties.Resources.CompanyUrl))
            {
                this.HyperlinkButton_Main.NavigateUri = new Uri(Properties.Resources.CompanyUrl);
                this.HyperlinkButton_Main.Content = Properties.Resources.CompanyUrl;
            }
            else
            {
                this.WebSitePanel.Visibility = Visibility.Collapsed;
            }
        }
    }
}
