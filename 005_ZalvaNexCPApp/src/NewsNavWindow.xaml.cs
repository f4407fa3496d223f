/*
 * Shows a web page sized from the current app's news settings, keeping the browser host hidden
 * behind a progress indicator until a navigation completes. When the window closes with the
 * checkbox ticked and a client present, it writes today's short date under "ShowNewsNav" in the
 * user settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;
using ZalvaNex.CP;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    public partial class NewsNavWindow : RGBWindow
    {
        public NewsNavWindow()
        {
            InitializeComponent();

            // The size values are cast to int, so any fractional part is dropped.
            NewsNavBrowser.Height = (int)CoreApp.Current.NewsHeight;
            NewsNavBrowser.Width = (int)CoreApp.Current.NewsWidth;

            this.NewsNavBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(NewsNavBrowser_Navigated);
            this.Loaded += new RoutedEventHandler(NewsNavWindow_Loaded);
        }

        void NewsNavWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The host stays hidden until the Navigated handler below makes it visible again.
            WindowsFormsHost_NewsNav.Visibility = System.Windows.Visibility.Hidden;
            ProgressIndicatorMain.IsIndicating = true;
            this.NewsNavBrowser.Navigate(CoreApp.Current.NewsUrl);
        }

        void NewsNavBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {            
            // Navigated fires for every completed navigation, so each later navigation also
            // reveals the host and stops the indicator.
            WindowsFormsHost_NewsNav.Visibility = System.Windows.Visibility.Visible;
            ProgressIndicatorMain.IsIndicating = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // IsChecked is a nullable bool, so both null and false skip the save.
            if(CheckBox_ShowWindow.IsChecked == true && CoreApp.CurApp.CurClient != null)
            {
                CoreApp.CurApp.CurClient.UserSettings.SetAttributeValue("ShowNewsNav", DateTime.Now.ToShortDateString(), "NewsNavWindow");
            }
        }
    }
}
