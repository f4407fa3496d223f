/*
 * Shows a news page in a hosted Windows Forms browser sized from the app settings, keeping the
 * host hidden and a progress indicator running until a navigation completes. On close, if the
 * checkbox is ticked and a client exists, the current short date string is stored as the
 * ShowNewsNav attribute of the user settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using ZalvaNex.WinAPI;
using System.Windows.Forms;

namespace ZalvaNex.CP.App
{
    public partial class NewsNavWindow : RGBRibbonWindow
    {
        public NewsNavWindow()
        {
            InitializeComponent();
            // The casts truncate any fractional part of the configured sizes.
            this.NewsNavBrowser.Height = (int)CoreApp.Current.NewsHeight;
            this.NewsNavBrowser.Width = (int)CoreApp.Current.NewsWidth;
            this.NewsNavBrowser.Navigated += this.NewsNavBrowser_Navigated;
            this.Loaded += this.NewsNavWindow_Loaded;
        }
        void NewsNavWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the host's layout space while the page loads; the
            // Navigated handler undoes both steps.
            this.WindowsFormsHost_NewsNav.Visibility = System.Windows.Visibility.Hidden;
            this.ProgressIndicatorMain.IsIndicating = true;
            this.NewsNavBrowser.Navigate(CoreApp.Current.NewsUrl);
        }
        private void NewsNavBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            this.WindowsFormsHost_NewsNav.Visibility = System.Windows.Visibility.Visible;
            this.ProgressIndicatorMain.IsIndicating = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate (null)
            // state as unchecked.
            if (this.CheckBox_ShowWindow.IsChecked==true && CoreClient.Current != null)
            {
                CoreClient.Current.UserSettings.SetAttributeValue("ShowNewsNav", DateTime.Now.ToShortDateString(), "NewsNavWindow");
            }
        }
    }
}
