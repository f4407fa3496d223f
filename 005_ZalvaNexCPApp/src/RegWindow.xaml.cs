/*
 * Runs account registration in two stages: StartReg asks the index service for the service's Url
 * and IP, stores them in CoreApp, and then calls Reg. Reg checks the form, hashes the password and
 * sends the request to the chosen address. client_DownloadStringCompleted reads the reply. On a
 * network failure it retries once against the IP. On success it fills REG_UserName and REG_UserPwd
 * and closes the dialog with true. _useServiceIP carries the URL-or-IP choice between these steps.
 */
using System;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using ZalvaNex.Controls;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 账户申请窗口
    /// </summary>
    public partial class RegWindow : RGBWindow
    {
        public RegWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// False while requests go to ServiceUrl. The Reg completion handler sets it true for its
        /// single retry against ServiceIP. StartReg resets it, so each click starts again from the
        /// URL.
        /// </summary>
        private bool _useServiceIP;

        /// <summary>
        /// 登陆界面申请账户之后的用户名
        /// </summary>
        public string REG_UserName { get; private set; }

        /// <summary>
        /// 登陆界面申请账户之后的密码
        /// </summary>
        public string REG_UserPwd { get; private set; }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            StartReg();
        }

        /// <summary>
        /// 开始注册
        /// </summary>
        private void StartReg()
        {
            _useServiceIP = false;

            WebClient webClient = new WebClient
            {
                Encoding = CoreApp.Current.ServiceEncoding
            };

            // The download is started from a pool thread, so this handler is sent back through
            // Dispatcher.BeginInvoke before it touches any controls.
            webClient.DownloadStringCompleted += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressIndicatorMain.IsIndicating = false;

                if (e.Error != null)
                {
                    // If the lookup fails but a ServiceUrl is still held from an earlier lookup,
                    // registration goes ahead with that saved address instead of stopping.
                    if (!string.IsNullOrWhiteSpace(CoreApp.Current.ServiceUrl))
                    {
                        Reg();

                        return;
                    }

                    RGBMessageBox.Show(e.Error.Message, "网络错误", Window.GetWindow(this), RGBMesType.Error,
                        RGBMesButtons.OK);

                    return;
                }

                // The reply must be XML with Url and IP child elements. If either is missing,
                // .Value throws.
                var root = XElement.Parse(e.Result);

                CoreApp.Current.ServiceUrl = root.Element("Url").Value;
                CoreApp.Current.ServiceIP = root.Element("IP").Value;

                Reg();
            }));

            ProgressIndicatorMain.IsIndicating = true;

            System.Threading.Tasks.Task.Run(() =>
            {
                webClient.DownloadStringAsync(
                    new Uri(CoreApp.Current.IndexServiceUrl + "?Service=" + CoreApp.Current.ServiceID + "&Type=xml",
                        UriKind.Absolute));
            });
        }

        /// <summary>
        /// 注册账户
        /// </summary>
        private void Reg()
        {
            // Fields are checked in order: user name, password, QQ, e-mail. The first blank one
            // gets a message and focus, and nothing is sent. The progress indicator is already off
            // here because both callers clear it before calling Reg.
            string userName = TextEditor_UserName.Text.Trim();

            if (string.IsNullOrWhiteSpace(userName))
            {
                RGBMessageBox.Show("用户名不能为空！", "信息提示");
                TextEditor_UserName.Focus();
                return;
            }

            string userPwd = TextEditor_Pwd.Text.Trim();

            if (string.IsNullOrWhiteSpace(userPwd))
            {
                RGBMessageBox.Show("密码不能为空！", "信息提示");
                TextEditor_Pwd.Focus();
                return;
            }

            // Only the SHA-256 form of the trimmed password is put into the request.
            userPwd = Cryptography.EncryptSHA256(userPwd);

            string userQQ = TextEditor_QQ.Text.Trim();

            if (string.IsNullOrWhiteSpace(userQQ))
            {
                RGBMessageBox.Show("QQ不能为空！", "信息提示");
                TextEditor_QQ.Focus();
                return;
            }

            string userEmail = TextEditor_Email.Text.Trim();

            if (string.IsNullOrWhiteSpace(userEmail))
            {
                RGBMessageBox.Show("邮箱不能为空！", "信息提示");
                TextEditor_Email.Focus();
                return;
            }

            ProgressIndicatorMain.IsIndicating = true;

            // The first attempt targets ServiceUrl. A retry after a failure has _useServiceIP true
            // and targets ServiceIP. The choice is kept in ActualServiceUrl.
            CoreApp.Current.ActualServiceUrl = _useServiceIP
                ? CoreApp.Current.ServiceIP
                : CoreApp.Current.ServiceUrl;

            WebClient webClient = new WebClient { Encoding = CoreApp.Current.ServiceEncoding };

            webClient.DownloadStringCompleted += client_DownloadStringCompleted;

            webClient.DownloadStringAsync(new Uri(CoreApp.Current.ActualServiceUrl + "?Action=Reg&UserName=" +
                                                  Uri.EscapeDataString(userName) +
                                                  "&Pwd=" + userPwd + "&QQ=" + Uri.EscapeDataString(userQQ) +
                                                  "&Email=" + Uri.EscapeDataString(userEmail), UriKind.Absolute));
        }

        /// <summary>
        /// 查询回调
        /// </summary>
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            ProgressIndicatorMain.IsIndicating = false;

            if (e.Error != null)
            {
                // Only one retry is made. On the first failure, if an IP is known, the flag flips
                // and Reg resends. A second failure, or a failure with no IP, shows the error.
                if (!_useServiceIP && !string.IsNullOrWhiteSpace(CoreApp.Current.ServiceIP))
                {
                    _useServiceIP = true;
                    Reg();
                    return;
                }

                RGBMessageBox.Show(e.Error.Message, "网络错误");

                return;
            }


            XElement root = XElement.Parse(e.Result);

            // Result is compared as a string. -2 and -4 show Remark under different titles, any
            // other value except 1 shows it as an error, and 1 means success. A missing Result or
            // Remark attribute throws.
            if (root.Attribute("Result").Value == "-2")
            {
                RGBMessageBox.Show(root.Attribute("Remark").Value, "错误提示");
                return;
            }

            if (root.Attribute("Result").Value == "-4")
            {
                RGBMessageBox.Show(root.Attribute("Remark").Value, "系统错误");
                return;
            }

            if (root.Attribute("Result").Value != "1")
            {
                RGBMessageBox.Show(root.Attribute("Remark").Value, "错误提示");
                return;
            }

            // The properties take the trimmed plain text from the boxes, not the hash that was
            // sent, for the caller to read after ShowDialog returns true.
            REG_UserName = TextEditor_UserName.Text.Trim();
            REG_UserPwd = TextEditor_Pwd.Text.Trim();

            RGBMessageBox.Show(root.Attribute("Remark").Value, "信息提示", null,RGBMesType.Information,RGBMesButtons.OK);

            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_F_LotteryOnline_Click(object sender, RoutedEventArgs e)
        {
            // TouzhuUrl must already hold a query string, since "&k=" is appended followed by the
            // app inner name and the current lottery ID joined by a hyphen.
            AppServices.OpenUri(new Uri(CoreApp.CurApp.ExtendProperties.TouzhuUrl + "&k=" + CoreApp.Current.AppInnerName + "-" + CoreApp.Current.CurrentLotteryInfo.ID));
        }
    }
}
