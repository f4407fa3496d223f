/*
 * Checks a remote XML feed for a newer build of this application and shows itself as a modal
 * download prompt only when that build is newer than both the running version and any version the
 * user opted out of. CheckUpdate starts an asynchronous download, and the completion handler picks
 * the entry whose ID matches the current service. The version found is kept in a field so that
 * closing the window can store it as the opt-out.
 */
using ZalvaNex.Controls;
using System;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using System.Xml.Linq;
namespace ZalvaNex.CP.App
{
    /// <summary>
    /// CheckUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CheckUpdateWindow : RGBRibbonWindow
    {
        private const string SETTING_NODE_NAME = "CheckUpdateWindow";

        #region 属性
        private Version _newVersion;
        #endregion

        #region 构造
        public CheckUpdateWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region 方法
        public void CheckUpdate()
        {
            WebClient client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            client.DownloadStringCompleted += client_DownloadStringCompleted;
            // A fresh GUID in the query string makes each request URL unique, so caches cannot
            // serve a stale feed.
            client.DownloadStringAsync(new Uri(Properties.Resources.UpdateUrl + "?id=" + Guid.NewGuid().ToString(), UriKind.Absolute));
        }
        #endregion

        #region 事件
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Any failure, such as malformed XML or a missing attribute, ends the check silently
            // without showing the window.
            try
            {
                if (e.Error != null)
                {
                    return;
                }
                XElement root = XElement.Parse(e.Result);
                var appitem = root.Elements().FirstOrDefault(x => x.Attribute("ID").Value == CoreApp.Current.ServiceID);
                if (appitem == null)
                {
                    return;
                }
                _newVersion = appitem.Attribute("Version").Value.GetVersion();
                var noNoticeVersion = CoreClient.Current.UserLotterySettings.GetAttributeValue<string>
                    ("NoNoticeAppVerison", "0", SETTING_NODE_NAME).GetVersion();
                // For example, an opt-out stored as 2.1 suppresses a feed version of 2.1 but not
                // 2.2.
                if (noNoticeVersion >= this._newVersion)
                {
                    return;
                }
                if (CoreApp.Current.AppVersion >= this._newVersion)
                {
                    return;
                }

                HyperlinkButton_NewApp.Content = "点击下载最新版本：" + appitem.Attribute("Name").Value + " " + appitem.Attribute("Version").Value;
                HyperlinkButton_NewApp.NavigateUri = new Uri(appitem.Attribute("Url").Value, UriKind.Absolute);
                this.ShowDialog();
            }
            catch { }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (CheckBox_NewNotice.IsChecked == true && CheckBox_NewNotice.IsChecked != null)
            {
                CoreClient.Current.UserLotterySettings.SetAttributeValue("NoNoticeAppVerison",
                    this._newVersion.ToString(), SETTING_NODE_NAME);
            }
        }
        #endregion
    }
}
