/*
 * Registers a new account with the service. Registration first asks the index service for the
 * current service URL and IP and stores both in the shared app state. It then sends the form
 * fields as query parameters to the chosen address. If the lookup fails but a URL is already
 * known, registration goes ahead with that URL. If the registration request fails, it is retried
 * once against the IP. On success, the user name and plain password are kept in public properties
 * and the dialog closes with a true result.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using ZalvaNex.Controls;
using ZalvaNex.DataFormatters;
using System.Text;
using ZalvaNex.MessageInterface;
using System.Windows.Controls;
using ZalvaNex.Security;
using ZalvaNex.CP.App.Core;
using System.Net;

namespace ZalvaNex.CP.App
{
    public partial class RegWindow
    {
        public RegWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once the registration request has moved from the service URL to the IP; it limits
        /// the fallback to a single retry.
        /// </summary>
        private bool _useServiceIP;

        public string REG_UserName { get; private set; }
        public string REG_UserPwd { get; private set; }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            StartReg();
        }
        private void StartReg()
        {
            // Reset on each click so every new attempt starts with the URL, not the IP.
            _useServiceIP = false;
            var client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler((s, ev) =>
            {
                // DownloadStringAsync is started below from a pool thread, which has no UI
                // synchronization context, so the completed event can arrive off the UI thread.
                // The work is marshalled back before any control is touched.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    if (ev.Error != null)
                    {
                        if (!string.IsNullOrWhiteSpace(CoreApp.Current.ServiceUrl))
                        {
                            Reg();
                        }
                        else
                        {
                            RGBMessageBox.Show(ev.Error.Message, "网络错误", Window.GetWindow(this), RGBMesType.Error);
                        }
                        return;
                    }
                    var indexData = XElement.Parse(ev.Result);
                    // A missing Url or IP element throws here.
                    CoreApp.Current.ServiceUrl = indexData.Element("Url").Value;
                    CoreApp.Current.ServiceIP = indexData.Element("IP").Value;

                    Reg();
                }));
            });

            ProgressIndicatorMain.IsIndicating = true;
            Action action = () =>
            {
                client.DownloadStringAsync(new Uri(CoreApp.Current.IndexServiceUrl + "?" +
                    "Service=" + CoreApp.Current.ServiceID +
                    "&Type=xml", UriKind.Absolute));
            };
            // Starts the download on a pool thread through the delegate's BeginInvoke.
            action.BeginInvoke(null, null);
        }
        private void Reg()
        {
            // Fields are checked in form order; the first empty one gets focus and stops the
            // request.
            string userName = TextEditor_UserName.Text.Trim();
            if (string.IsNullOrWhiteSpace(userName))
            {
                RGBMessageBox.Show("用户名不能为空！");
                TextEditor_UserName.Focus();
                return;
            }
            string pwd = TextEditor_Pwd.Text.Trim();
            if (string.IsNullOrWhiteSpace(pwd))
            {
                RGBMessageBox.Show("密码不能为空！");
                TextEditor_Pwd.Focus();
                return;
            }
            // Only the SHA-256 hash of the password is sent.
            pwd = Cryptography.EncryptSHA256(pwd);

            string qq = TextEditor_QQ.Text.Trim();
            if (string.IsNullOrWhiteSpace(qq))
            {
                RGBMessageBox.Show("QQ不能为空！");
                TextEditor_QQ.Focus();
                return;
            }
            string email = TextEditor_Email.Text.Trim();
            if (string.IsNullOrWhiteSpace(email))
            {
                RGBMessageBox.Show("邮箱不能为空！");
                TextEditor_Email.Focus();
                return;
            }

            ProgressIndicatorMain.IsIndicating = true;
            // The chosen address is kept in shared state, so later requests made elsewhere through
            // ActualServiceUrl use the same one.
            CoreApp.Current.ActualServiceUrl = _useServiceIP ? CoreApp.Current.ServiceIP : CoreApp.Current.ServiceUrl;
            var client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            client.DownloadStringAsync(new Uri(CoreApp.Current.ActualServiceUrl + "?" +
                "Action=Reg" +
                "&UserName=" + userName +
                "&Pwd=" + pwd +
                "&QQ=" + qq +
                "&Email=" + email, UriKind.Absolute));
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            ProgressIndicatorMain.IsIndicating = false;
            if (e.Error != null)
            {
                // Example: a first failure against the URL, with an IP known, sets the flag and
                // calls Reg again. A second failure finds the flag set and shows the error.
                if (!_useServiceIP && !string.IsNullOrWhiteSpace(CoreApp.Current.ServiceIP))
                {
                    _useServiceIP = true;
                    Reg();
                    return;
                }
                else
                {
                    RGBMessageBox.Show(e.Error.Message, "网络错误");
                    return;
                }
            }
            var xml = XElement.Parse(e.Result);
            // "-2", "-4" and any other value except "1" all show Remark and stop; they differ only
            // in the dialog title.
            if (xml.Attribute("Result").Value == "-2")
            {
                RGBMessageBox.Show(xml.Attribute("Remark").Value, "错误提示");
                return;
            }
            if (xml.Attribute("Result").Value == "-4")
            {
                RGBMessageBox.Show(xml.Attribute("Remark").Value, "系统错误");
                return;
            }
            if (xml.Attribute("Result").Value != "1")
            {
                RGBMessageBox.Show(xml.Attribute("Remark").Value, "错误提示");
                return;
            }

            REG_UserName = TextEditor_UserName.Text.Trim();
            // The plain, unhashed password from the editor is kept, not the hash that was sent.
            REG_UserPwd = TextEditor_Pwd.Text.Trim();
            RGBMessageBox.Show(xml.Attribute("Remark").Value, "信息提示", null, RGBMesType.Success);
            // Setting DialogResult closes the window and returns true to the caller of ShowDialog.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_F_LotteryOnline_Click(object sender, RoutedEventArgs e)
        {

            // TouzhuUrl must already carry a query, since "&k=" is appended to it. For app name
            // "abc" and lottery 5, the tail is "&k=abc-5".
            AppServices.OpenUri(new Uri(
                  CoreApp.Current.ExtendProperties.TouzhuUrl + "&k=" +
                  CoreApp.Current.AppInnerName + "-" + 
                  CoreApp.Current.CurrentLotteryInfo.ID));
        }
    }
}
