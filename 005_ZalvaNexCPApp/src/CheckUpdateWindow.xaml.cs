/*
 * Checks a remote XML manifest for a newer version of this app and, when one exists that the user
 * has not muted, shows itself as a modal dialog with a link to it. CheckUpdate starts an
 * asynchronous download, and the completion handler compares versions and fills in the link.
 * OnClosed records the offered version when the user ticks the no-notice box, which mutes that
 * version and older ones.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Net;
using System.Windows.Resources;
using Ionic.Zip;
using System.IO.Packaging;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// CheckUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CheckUpdateWindow : ZalvaNex.Controls.RGBWindow
    {
        /// <summary>
        /// Settings node under which UserSettings keeps the muted version.
        /// </summary>
        private const string SETTING_NODE_NAME = "CheckUpdateWindow";
        public CheckUpdateWindow()
        {
            InitializeComponent();
        }
        public void CheckUpdate()
        {
            if (string.IsNullOrWhiteSpace(CoreApp.Current.UpdateUrl))
            {
                return;
            }

            WebClient client = new WebClient()
            {
                Encoding = CoreApp.Current.ServiceEncoding
            };
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            // The random id makes every request URL distinct, so a cached reply to an earlier URL
            // is not reused.
            client.DownloadStringAsync(new Uri(CoreApp.Current.UpdateUrl + "?id=" + Guid.NewGuid().ToString(), UriKind.Absolute));
        }

        /// <summary>
        /// Set by the completion handler before the window is shown; OnClosed stores it.
        /// </summary>
        private Version _newVersion;

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Any failure while parsing or reading the manifest, such as an element lacking an
            // expected attribute, ends in the empty catch and no window is shown.
            try
            {
                if (e.Error != null)
                {
                    return;
                }
                XElement element = XElement.Parse(e.Result);
                // Picks the manifest entry whose ID attribute equals this app's ServiceID.
                XElement appInfo = element.Elements().FirstOrDefault(x => x.Attribute("ID").Value == CoreApp.Current.ServiceID);
                if (appInfo == null)
                {
                    return;
                }
                _newVersion = Version.Parse(appInfo.Attribute("Version").Value);
                // The stored version defaults to "0.0.0"; e.g. with 1.2.0 stored, a manifest
                // offering 1.2.0 is skipped but one offering 1.3.0 goes on.
                if (Version.Parse(CoreApp.Current.CurrentClient.UserSettings.GetAttributeValue<string>("NoNoticeAppVerison", "0.0.0", SETTING_NODE_NAME)) >= _newVersion)
                {
                    return;
                }

                // Nothing is shown when the running version is already equal or newer.
                if (CoreApp.Current.AppVersion >= _newVersion)
                {
                    return;
                }
                // When contact info is hidden, the link shows ContactQQ and points to ContactQQUrl
                // instead of the download Url.
                if (!LotteryApp.CurApp.ExtendProperties.HideContactInfo)
                {
                    HyperlinkButton_NewApp.Content = "点击下载最新版本：" + appInfo.Attribute("Name").Value + " " + appInfo.Attribute("Version").Value;
                    HyperlinkButton_NewApp.NavigateUri = new Uri(appInfo.Attribute("Url").Value, UriKind.Absolute);
                }
                else
                {
                    HyperlinkButton_NewApp.Content = "联系QQ " + CoreApp.Current.ContactQQ + " 索要最新版本：" + appInfo.Attribute("Name").Value + " " + appInfo.Attribute("Version").Value;
                    HyperlinkButton_NewApp.NavigateUri = new Uri(CoreApp.Current.ContactQQUrl);
                }
                this.ShowDialog();
            }
            catch
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (CheckBox_NewNotice.IsChecked == true)
            {
                // Storing the offered version makes the check in the completion handler skip it
                // and any lower version on later checks.
                CoreApp.Current.CurrentClient.UserSettings.SetAttributeValue("NoNoticeAppVerison", _newVersion.ToString(), SETTING_NODE_NAME);
            }
        }
    }
}
