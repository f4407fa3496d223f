/*
 * Drives a login form that takes a user name and password, restores earlier logins from per-user
 * XML files, and signs the user in through three chained HTTP requests. StartLogin asks an index
 * service for the server's IP and address, PreLogin sends the user name with a signature built
 * from the SHA-256 password hash and gets back a session ID and code, and Login redeems that
 * session for user and term data before handing the filled LotteryClient to CoreApp.Current.Login.
 * Each request's completion handler starts the next step, and _tryTimes picks whether the IP or
 * the address is contacted, so a failed PreLogin can be retried once on the address. The password
 * is kept only as a hash in _sha256Pwd, which any edit of the password text clears so the next
 * attempt hashes the new text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Win32;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    public partial class LoginWindow : RGBWindow
    {

        public const string APP_MODEL = "AppModel";

        /// <summary>
        /// Folder under ConfigRootPath that holds one XML file per user; SaveLoginInfo and
        /// DeleteLoginInfo build the same folder path from a literal string, so a rename must
        /// change all three places.
        /// </summary>
        const string LOGIN_HISTORY_FOLDERNAME = "LoginForms";

        /// <summary>
        /// History entries bound to NameField; each item's Header is a LoginFormInfo, and after
        /// loading the list is ordered newest save first.
        /// </summary>
        ObservableCollection<IListItemModel> _formInfoList;

        /// <summary>
        /// Form data for the user being logged in: a clone of the selected history entry, or a
        /// fresh instance for a typed name; PreLogin and Login fill it and SaveLoginInfo writes it
        /// to disk.
        /// </summary>
        LoginFormInfo _currentFormInfo = new LoginFormInfo();

        /// <summary>
        /// Text put in the password field when a remembered hash is restored, so the field looks
        /// filled while _sha256Pwd keeps the real hash.
        /// </summary>
        const string _pwdPlace = "11111111";

        /// <summary>
        /// SHA-256 hash of the password. When it is non-empty PreLogin uses it as is; when it is
        /// empty PreLogin hashes PasswordField.Text.
        /// </summary>
        string _sha256Pwd = "";

        /// <summary>
        /// Created fresh in StartLogin, filled from the PreLogin and Login replies, and passed to
        /// CoreApp.Current.Login on success.
        /// </summary>
        LotteryClient _lotteryClient;

        /// <summary>
        ///  为零时使用服务IP登录，为一时改用服务地址重试。
        /// </summary>
        int _tryTimes;

        public LoginWindow()
        {
            this.InitializeComponent();
            
            this.Title = CoreApp.Current.AppFullName + " 登录";
            this.HyperlinkButton_MoreLottery.Content = CoreApp.Current.SoftListName;
            this.HyperlinkButton_MoreLottery.NavigateUri = new Uri(CoreApp.Current.SoftListUrl);
            this.HyperlinkButton_Reg2.NavigateUri = new Uri(CoreApp.Current.RegisterUrl);
            this.HyperlinkButton_ResetPwd.NavigateUri = new Uri(CoreApp.Current.ResetPwdUrl);
            this.HyperlinkButton_Buy.NavigateUri = new Uri(CoreApp.Current.BuyUrl);
            this.HyperlinkButton_Reg.NavigateUri = new Uri(CoreApp.Current.RegisterUrl);
            this.QQReferLink.NavigateUri = new Uri(CoreApp.Current.ContactUrl);
            // When trial use is not allowed, the second register link is relabelled as a purchase
            // link.
            if (!CoreApp.Current.AllowTry)
            {
                this.HyperlinkButton_Reg2.Content = "购买软件";
            }

            // In this mode the window is shrunk and the register, lottery list and reset-password
            // links are turned into contact prompts.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.ExtendProperties.HideContactInfo)
            {
                HideContactInfo();
            }

            #region 处理运行，包括登录历史信息，载入配置等

            // Any failure while filling the lottery list or loading history is swallowed; if it
            // happens before the Loaded handler is attached, the start sound and initial focus are
            // skipped.
            try
            {
                //载入彩种数据
                this.LotteryInfoField.ItemsSource = CoreApp.Current.AllLotteryInfos;
                this.LotteryInfoField.SelectedItem = CoreApp.Current.CurrentLotteryInfo;
                // Attached after SelectedItem is set, so the initial selection does not write back
                // to CurrentLotteryInfo.
                this.LotteryInfoField.SelectionChanged += LotteryInfoField_SelectionChanged;

                LoadLoginHistoryInfo();
                this.NameField.ItemsSource = _formInfoList;

                //恢复上次登录内容
                if (_formInfoList.Count != 0)
                {
                    // Index 0 is the most recently saved login because LoadLoginHistoryInfo sorts
                    // by save time descending; NameField_SelectionChanged is not attached yet, so
                    // its restore logic is repeated here.
                    this.NameField.SelectedIndex = 0;
                    _currentFormInfo = GetSelectedLoginFormInfo().Clone();
                    RemeberPwdField.IsChecked = _currentFormInfo.RemeberPassword;
                    AutoLoginField.IsChecked = _currentFormInfo.AutoLogin;
                    if (_currentFormInfo.RemeberPassword)
                    {
                        // The stored Password is already a hash, so it goes straight into
                        // _sha256Pwd. Because TextChanged is not attached yet, writing the
                        // placeholder does not clear it. With a null stored password, both the
                        // hash and the field stay empty.
                        _sha256Pwd = _currentFormInfo.Password == null ? "" : _currentFormInfo.Password;
                        PasswordField.Text = _currentFormInfo.Password == null ? "" : _pwdPlace;
                    }
                    else
                    {
                        _sha256Pwd = "";
                        PasswordField.Text = "";
                    }
                }

                this.Loaded += LoginPage_Loaded;
            }
            catch
            {
            }
            #endregion

            // Both handlers are attached last, so restoring the form above does not trigger them.
            this.NameField.SelectionChanged += NameField_SelectionChanged;
            PasswordField.TextChanged += PasswordField_TextChanged;
        }

        /// <summary>
        /// Switches the window to a compact layout: hides the extra links and the navigation panel,
        /// and shows the contact link only when a contact number is configured.
        /// </summary>
        void HideContactInfo()
        {
            this.Width = 400;
            this.Height = 280;
            this.Button_Tools.Icon = "/ZalvaNex.CP.App.Style;Component/Images/Tool.png";
            this.Button_Tools.Header = "设置";
            this.Button_Tools.ToolTip = "设置";

            this.GridForm.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.ButtonLogin.Content = "登陆软件";
            //超链接设置
            this.HyperlinkButton_MoreLottery.Visibility = Visibility.Collapsed;
            this.HyperlinkButton_Reg2.Visibility = Visibility.Collapsed;
            this.HyperlinkButton_ResetPwd.Visibility = Visibility.Collapsed;

            if (!string.IsNullOrWhiteSpace(CoreApp.Current.ContactQQ))
            {
                this.HyperlinkButton_Contact.Visibility = Visibility.Visible;
                this.HyperlinkButton_Contact.Click += Contact_Click;
            }

            this.NaviPanel.Visibility = Visibility.Collapsed;
            // NavigateUri is cleared so these links open no page and their Click handlers show the
            // contact dialog instead.
            this.HyperlinkButton_Reg2.NavigateUri = null;
            this.HyperlinkButton_MoreLottery.NavigateUri = null;
            this.HyperlinkButton_ResetPwd.NavigateUri = null;

            this.HyperlinkButton_Reg2.Click +=Contact_Click;
            this.HyperlinkButton_MoreLottery.Click += Contact_Click;
            this.HyperlinkButton_ResetPwd.Click += Contact_Click;
        }

        void Contact_Click(object sender, RoutedEventArgs e)
        {
            // Shows the configured ContactQQ; if it is blank, the message has no number.
            RGBMessageBox.Show("请联系QQ：" + CoreApp.Current.ContactQQ, "信息提示");
        }

        void LoginPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued through the dispatcher so the sound and the focus call run after the Loaded
            // event finishes, not inside it.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.ExtendProperties.HideContactInfo)
                    {
                        CoreApp.Current.PlayStartSound();
                    }
                   
                    NameField.Focus();
                }));
        }

        void LotteryInfoField_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A selection that is not a LotteryInfo sets the current lottery to null.
            CoreApp.Current.CurrentLotteryInfo = LotteryInfoField.SelectedItem as LotteryInfo;
        }

        void AutoLoginField_Checked(object sender, RoutedEventArgs e)
        {
            // Auto-login needs a stored hash, so checking it also checks remember-password.
            RemeberPwdField.IsChecked = true;
        }

        #region NameField

        /// <summary>
        /// TextChanged is detached while the form is swapped; otherwise writing the placeholder
        /// would clear the restored hash. A null selection means the user typed a name that is not
        /// in history, so a fresh form holding that text is used.
        /// </summary>
        void NameField_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PasswordField.TextChanged -= PasswordField_TextChanged;
            if (NameField.SelectedItem != null)
            {
                _currentFormInfo = GetSelectedLoginFormInfo().Clone();
                if (_currentFormInfo.RemeberPassword)
                {
                    _sha256Pwd = _currentFormInfo.Password == null ? "" : _currentFormInfo.Password;
                    PasswordField.Text = _currentFormInfo.Password == null ? "" : _pwdPlace;
                }
                else
                {
                    _sha256Pwd = "";
                    PasswordField.Text = "";
                }
            }
            else
            {
                _currentFormInfo = new LoginFormInfo();
                _currentFormInfo.UserName = NameField.Text;
                _sha256Pwd = "";
                PasswordField.Text = "";
            }
            RemeberPwdField.IsChecked = _currentFormInfo.RemeberPassword;
            AutoLoginField.IsChecked = _currentFormInfo.AutoLogin;
            PasswordField.TextChanged += PasswordField_TextChanged;
        }

        #endregion

        #region 登录处理

        void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            // IsEnabled is false while a request is pending (see ChangedBusyState), so this blocks
            // a second login from starting.
            if (ButtonLogin.IsEnabled)
                StartLogin();
        }

        void NameField_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the name field moves to the password field instead of logging in.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                PasswordField.Focus();
            }
        }

        void PasswordField_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return && ButtonLogin.IsEnabled)
            {
                StartLogin();
            }
        }
        /// <summary>
        /// Same Enter-to-login behaviour for a Windows Forms key event.
        /// </summary>
        void PasswordField_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return && ButtonLogin.IsEnabled)
            {
                StartLogin();
            }
        }
        void PasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any edit drops the stored hash so that PreLogin hashes whatever is typed now.
            _sha256Pwd = "";
        }

        void PasswordField_TextChanged(object sender, EventArgs e)
        {
            _sha256Pwd = "";
        }

        void Button_Tools_Click(object sender, RoutedEventArgs e)
        {
            // Only the reset item acts. After confirmation it deletes the whole config root
            // recursively, including every saved login form.
            if (e.OriginalSource == this.Button_ResetSetting)
            {
                if (RGBMessageBox.Show("重置软件配置将会清空所有用户的配置和数据，确定执行吗？", "操作提示", this,
                    RGBMesType.Ask, RGBMesButtons.OKCancel) != RGBMesResult.OK)
                {
                    return;
                }
                if (Directory.Exists(CoreApp.Current.ConfigRootPath))
                {
                    Directory.Delete(CoreApp.Current.ConfigRootPath,true);
                }

                RGBMessageBox.Show("软件配置重置成功。","信息提示");
            }
        }

        /// <summary>
        /// Checks the inputs, resets the retry counter and a new client, then asks the index
        /// service which server IP and address to use. PreLogin runs from the reply handler.
        /// </summary>
        void StartLogin()
        {
            if (string.IsNullOrWhiteSpace(NameField.Text))
            {
                RGBMessageBox.Show("请输入您的通行证", "信息提示", this, RGBMesType.Warning);
                NameField.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(PasswordField.Text))
            {
                RGBMessageBox.Show("请输入您的登录密码", "信息提示", this, RGBMesType.Warning);
                PasswordField.Focus();
                return;
            }
            this._tryTimes = 0;
            // AppTimerTickInterval is converted to an int; a value that does not convert throws
            // before any request is made.
            _lotteryClient = new LotteryClient(Convert.ToInt32(CoreApp.Current.AppTimerTickInterval));

            var client = new WebClient() { Encoding = CoreApp.Current.ServiceEncoding };
            client.DownloadStringCompleted += (s, e) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                     {
                         // If the index service cannot be reached but an IP is already configured,
                         // the login goes on with the stored IP and address; only without one is
                         // the network error shown.
                         if (e.Error != null)
                         {
                             ChangedBusyState(false);

                             //如果无法通过配置的IP地址访问，则尝试链接域名地址
                             if (!string.IsNullOrWhiteSpace(CoreApp.Current.ServiceIP))
                             {
                                 PreLogin();
                                 return;
                             }

                             RGBMessageBox.Show(e.Error.Message, "网络错误", System.Windows.Window.GetWindow(this), RGBMesType.Warning);
                             return;
                         }

                         try
                         {
                             XElement xe = XElement.Parse(e.Result);
                             string ip = xe.Element("IP").Value;
                             string url = xe.Element("Url").Value;
                             // The reply's IP and Url are matched against the stored ServiceIP.
                             // Example: stored "b", reply IP "a" and Url "b" means the address is
                             // in the IP slot, so ServiceUrl becomes "a" and that order is kept.
                             // If neither matches, both are overwritten from the reply.
                             if (CoreApp.Current.ServiceIP == ip)
                             {
                                 CoreApp.Current.ServiceUrl = url;
                             }
                             else if (CoreApp.Current.ServiceIP == url)
                             {
                                 CoreApp.Current.ServiceUrl = ip;
                             }
                             else
                             {
                                 //没有一个正确的
                                 CoreApp.Current.ServiceIP = ip;
                                 CoreApp.Current.ServiceUrl = url;
                             }

                             PreLogin();
                         }
                         catch
                         {
                             // Bad XML or a missing IP or Url element ends up here; the raw reply
                             // is written to note.log and shown, and PreLogin is not called.
                             DevTools.WriteNote("StartLogin返回的内容格式异常：" + e.Result, "note.log", CoreApp.Current.ConfigRootPath);
                             RGBMessageBox.Show("StartLogin返回的内容格式异常：" + e.Result, "网络错误", System.Windows.Window.GetWindow(this), RGBMesType.Warning);
                         }
                     }));
                };
            ChangedBusyState(true);
            // Started on a pool thread so the request setup doesn't block the UI
            // thread. The busy state is set first.
            System.Threading.Tasks.Task.Run(() =>
            {
                // Query is IndexServiceUrl plus the service ID and Type=xml, so IndexServiceUrl
                // must already contain a query string.
                client.DownloadStringAsync(new Uri(CoreApp.Current.IndexServiceUrl
                    + "&Service=" + CoreApp.Current.ServiceID
                    + "&Type=xml", UriKind.Absolute));
            });
        }

        void PreLogin()
        {
            // Validation is repeated because this also runs from network callbacks, where the
            // fields may have been cleared.
            if (string.IsNullOrWhiteSpace(NameField.Text))
            {
                ChangedBusyState(false);
                RGBMessageBox.Show("请输入您的通行证", "信息提示", this, RGBMesType.Warning);
                NameField.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(PasswordField.Text))
            {
                ChangedBusyState(false);
                RGBMessageBox.Show("请输入您的登录密码", "信息提示", this, RGBMesType.Warning);
                PasswordField.Focus();
                return;
            }
            _currentFormInfo.UserName = NameField.Text.Trim();
            _currentFormInfo.RemeberPassword = RemeberPwdField.IsChecked.Value;
            _currentFormInfo.AutoLogin = AutoLoginField.IsChecked.Value;
            // A remembered or earlier hash is reused; only an empty one leads to hashing the typed
            // text.
            if (string.IsNullOrWhiteSpace(_sha256Pwd))
            {
                _sha256Pwd = Cryptography.EncryptSHA256(PasswordField.Text);
            }

            WebClient client = new WebClient() { Encoding = CoreApp.Current.ServiceEncoding };
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_PreLoginCompleted);
            // _tryTimes 0 uses ServiceIP and 1 uses ServiceUrl. The choice is stored in
            // ActualServiceUrl so Login contacts the same host.
            CoreApp.Current.ActualServiceUrl = _tryTimes>0 ? CoreApp.Current.ServiceUrl : CoreApp.Current.ServiceIP;
            // SafeSign is SHA-256 of ServiceID + user name + password hash, so the password and
            // its hash are not sent. Remarks is added only when it is non-blank.
            client.DownloadStringAsync(new Uri(CoreApp.Current.ActualServiceUrl + "?Action=PreLogin6"
                + "&Service=" + CoreApp.Current.ServiceID
                + "&UserName=" + Uri.EscapeDataString(_currentFormInfo.UserName)
                + "&Ver=" + CoreApp.Current.AppVersion.ToString()
                + (string.IsNullOrWhiteSpace(CoreApp.Current.Remarks) ? "" : ("&Remarks=" + Uri.EscapeDataString(CoreApp.Current.Remarks)))
                + "&SafeSign=" + Cryptography.EncryptSHA256(CoreApp.Current.ServiceID + _currentFormInfo.UserName + _sha256Pwd), UriKind.Absolute));
        }



        /// <summary>
        /// Handles the PreLogin reply. On a network error it retries once on ServiceUrl when one is
        /// set. On success it keeps the server state and permissions, then derives the session code
        /// and calls Login.
        /// </summary>
        void client_PreLoginCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            (sender as WebClient).DownloadStringCompleted -= client_PreLoginCompleted;
            if (e.Error != null)
            {
                if (_tryTimes == 0 && !string.IsNullOrWhiteSpace(CoreApp.Current.ServiceUrl))
                {
                    _tryTimes = 1;
                    PreLogin();
                    return;
                }

                ChangedBusyState(false);
                RGBMessageBox.Show(e.Error.Message, "网络错误");
                return;
            }

            try
            {
                //得到处理结果
                var ip = CoreApp.Current.ServiceIP;
                var url = CoreApp.Current.ServiceUrl;
                // After a success on the retry (_tryTimes 1) the IP and address swap places, so
                // the host that answered is tried first next time. Example: IP "x", Url "y",
                // success on "y" gives IP "y" and Url "x".
                CoreApp.Current.ServiceIP = _tryTimes == 0 ? ip : url;
                CoreApp.Current.ServiceUrl = _tryTimes == 0 ? url : ip;

                XElement xe = null;
                try
                {
                    xe = XElement.Parse(e.Result);
                }
                catch 
                {
                    // The raw reply is logged and shown so a malformed server answer can be
                    // inspected.
                    DevTools.WriteNote("PreLogin返回的内容格式异常：" + e.Result, "note.log", CoreApp.Current.ConfigRootPath);
                    RGBMessageBox.Show("PreLogin返回的内容格式异常：" + e.Result, "网络错误", System.Windows.Window.GetWindow(this), RGBMesType.Warning);
                }
                // Result "-2" is handled as a rejected login: the password is cleared and
                // refocused. Any other value except "1" only shows the server's Remark.
                if (xe.Attribute("Result").Value == "-2")
                {
                    ChangedBusyState(false);
                    RGBMessageBox.Show(xe.Attribute("Remark").Value, "登录失败");
                    PasswordField.Text = "";
                    PasswordField.Focus();
                    return;
                }
                else if (xe.Attribute("Result").Value != "1")
                {
                    ChangedBusyState(false);
                    RGBMessageBox.Show(xe.Attribute("Remark").Value, "错误提示");
                    return;
                }

                _lotteryClient.ServiceState = Convert.ToInt32(xe.Attribute("ServiceState").Value);
                XAttribute xa = xe.Attribute("ServiceParent");
                if (xa != null)
                    _lotteryClient.ServiceParent = xa.Value;
                xa = xe.Attribute("ServicePermission");
                // The list is cleared first so permissions from an earlier attempt do not carry
                // over. Example: "a,,b" adds "a" and "b".
                _lotteryClient.ServiceDisablePermissions.Clear();
                if (xa != null)
                {
                    var servicePermission = xa.Value;
                    _lotteryClient.ServiceDisablePermissions.AddRange(servicePermission.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
                // A negative service state blocks login only when trial use is off.
                if (!CoreApp.Current.AllowTry && _lotteryClient.ServiceState < 0)
                {
                    ChangedBusyState(false);
                    RGBMessageBox.Show("您还没有购买软件，无法登录！", "错误提示");
                    return;
                }

                _currentFormInfo.SessionID = xe.Element("Data").Attribute("SessionID").Value;
                // The stored SessionCode is SHA-256 of the server's code + password hash; Login
                // signs with it, not with the password hash.
                _currentFormInfo.SessionCode = Cryptography.EncryptSHA256(xe.Element("Data").Attribute("SessionCode").Value + _sha256Pwd);

                Login();
            }
            catch (Exception ex)
            {
                // Any failure while reading the reply, including missing attributes, retries once
                // on the address like a network error does.
                if (_tryTimes == 0 && !string.IsNullOrWhiteSpace(CoreApp.Current.ServiceUrl))
                {
                    _tryTimes = 1;
                    PreLogin();
                }
                else
                {
                    ChangedBusyState(false);
                    RGBMessageBox.Show(ex.Message, "网络错误");
                }
            }
        }



        /// <summary>
        /// Redeems the session from PreLogin on the same host, signing with SHA-256 of ServiceID +
        /// SessionID + SessionCode.
        /// </summary>
        void Login()
        {
            var client = new WebClient() { Encoding = CoreApp.Current.ServiceEncoding };
            client.DownloadStringCompleted += client_LoginCompleted;
            client.DownloadStringAsync(new Uri(CoreApp.Current.ActualServiceUrl + "?Action=Login"
                        + "&Service=" + CoreApp.Current.ServiceID
                        + "&SessionID=" + _currentFormInfo.SessionID
                        + "&SafeSign=" + Cryptography.EncryptSHA256(CoreApp.Current.ServiceID + _currentFormInfo.SessionID + _currentFormInfo.SessionCode), UriKind.Absolute));
        }

        void client_LoginCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Busy state ends first, so the login button is enabled again whatever the outcome.
            ChangedBusyState(false);
            (sender as WebClient).DownloadStringCompleted -= client_LoginCompleted;

            if (e.Error != null)
            {
                // The session ID is cleared on failure.
                _currentFormInfo.SessionID = null;
                RGBMessageBox.Show(e.Error.Message, "网络错误");
                return;
            }

            try
            {
                //得到处理结果
                XElement xe = null;
                try
                {
                    xe = XElement.Parse(e.Result);
                }
                catch
                {
                    DevTools.WriteNote("Login返回的内容格式异常：" + e.Result, "note.log", CoreApp.Current.ConfigRootPath);
                    RGBMessageBox.Show("Login返回的内容格式异常：" + e.Result, "网络错误", System.Windows.Window.GetWindow(this), RGBMesType.Warning);
                }
                if (xe.Attribute("Result").Value != "1")
                {
                    _currentFormInfo.SessionID = null;
                    RGBMessageBox.Show(xe.Attribute("Remark").Value, "错误提示");
                    return;
                }
             

                //获取用户数据
                var ue = xe.Element("Data").Element("UserInfo");
                // UserName, RegisterTime, QQ, Tel, Email, AppServer and LatestLoginIP must all be
                // present; a missing one throws into the catch below. The two times after these
                // are optional and skipped when blank.
                var userInfo = new UserExtendInfo();
                userInfo.UserName = ue.Attribute("UserName").Value;
                userInfo.RegisterTime = Convert.ToDateTime(ue.Attribute("RegisterTime").Value);
                userInfo.QQ = ue.Attribute("QQ").Value;
                userInfo.Tel = ue.Attribute("Tel").Value;
                userInfo.Email = ue.Attribute("Email").Value;
                userInfo.LatestLoginAppServer = ue.Attribute("AppServer").Value;
                userInfo.LatestLoginIP = ue.Attribute("LatestLoginIP").Value;

                if (!string.IsNullOrWhiteSpace(ue.Attribute("LatestLoginTime").Value))
                {
                    userInfo.LatestLoginTime = Convert.ToDateTime(ue.Attribute("LatestLoginTime").Value);
                }

                if (!string.IsNullOrWhiteSpace(ue.Attribute("ServiceExpiration").Value))
                {
                    userInfo.ServiceExpiration = Convert.ToDateTime(ue.Attribute("ServiceExpiration").Value);
                }

                _lotteryClient.UserInfo = userInfo;

                //获取期信息
                var te = xe.Element("Data").Element("TermInfo");
                // TermInfo is kept as the raw XML element; TermSubUserCount is optional.
                _lotteryClient.TermInfo = te;
                var tsu = xe.Element("Data").Element("TermSubUserCount");
                if (tsu != null)
                {
                    _lotteryClient.TermSubUserCount = Convert.ToInt32(tsu.Value);
                }
                _lotteryClient.SessionID = _currentFormInfo.SessionID;
                _lotteryClient.SessionCode = _currentFormInfo.SessionCode;

                if(xe.Attribute("ShareUrl")!=null)
                {
                    _lotteryClient.SetShareUrlBase(xe.Attribute("ShareUrl").Value);
                }

                // Saved before hiding. The save time written into Remark later decides this user's
                // place in the history list.
                SaveLoginInfo();
                this.Hide();

                #region 显示消息

                var infoElement = xe.Element("Info");
                // Server contact info replaces the local settings unless contact info is hidden.
                // News size attributes are read only when NewsUrl is present, and then both are
                // required.
                if (infoElement != null && !CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.ExtendProperties.HideContactInfo)
                {
                    CoreApp.Current.ContactQQ = infoElement.Attribute("QQ").Value;
                    CoreApp.Current.ContactQQUrl = infoElement.Attribute("QQUrl").Value;

                    if (infoElement.Attribute("NewsUrl") != null)
                    {
                        CoreApp.Current.NewsUrl = infoElement.Attribute("NewsUrl").Value;
                        CoreApp.Current.NewsHeight = Convert.ToDouble(infoElement.Attribute("NewsHeight").Value);
                        CoreApp.Current.NewsWidth = Convert.ToDouble(infoElement.Attribute("NewsWidth").Value);
                    }
                }
                else
                {
                    // Otherwise the contact number comes from the local app config and the chat
                    // link is built from it.
                    CoreApp.Current.ContactQQ = CoreApp.Current.AppConfig.Element("ContactQQ").Value;
                    CoreApp.Current.ContactQQUrl = "http://wpa.qq.com/msgrd?v=3&uin=" + CoreApp.Current.ContactQQ + "&site=qq&menu=yes";
                }

                #region 公告消息显示

                // Server messages are shown only for a non-negative service state and when contact
                // info is not hidden.
                if (_lotteryClient.ServiceState >= 0 && !CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.ExtendProperties.HideContactInfo)
                {
                    //显示消息

                    List<MesData> _mesDatas = new List<MesData>();
                    var mesElement = xe.Element("Mes") ?? new XElement("Mes");
                    foreach (var item in mesElement.Elements("Item"))
                    {
                        MesData mes = new MesData();
                        mes.Load(item);
                        _mesDatas.Add(mes);
                    }

                    if (_mesDatas.Count > 0)
                    {
                        _mesDatas = _mesDatas.OrderByDescending(x => x.MesTime).ToList();
                        //判断本地聊天窗口的状态
                        var mesTimeStr = CoreApp.Current.AppSettings.GetAttributeValue<string>("MesTime", null, "MesWindow");
                        // The dialog opens only if the newest message is later than the MesTime
                        // saved for the message window. If nothing is saved, it always opens.
                        // Example: saved noon, newest message at one o'clock, so it opens.
                        if (!string.IsNullOrWhiteSpace(mesTimeStr))
                        {
                            var sMesTime = Convert.ToDateTime(mesTimeStr);
                            if (_mesDatas[0].MesTime > sMesTime)
                            {
                                MesWindow mesWindow = new MesWindow();
                                mesWindow.Owner = this;
                                mesWindow.LoadMesData(_mesDatas);
                                // ShowDialog blocks, so CoreApp.Current.Login runs only after the
                                // message window is closed.
                                mesWindow.ShowDialog();
                            }
                        }
                        else
                        {
                            MesWindow mesWindow = new MesWindow();
                            mesWindow.Owner = this;
                            mesWindow.LoadMesData(_mesDatas);
                            mesWindow.ShowDialog();
                        }
                    }
                }

                #endregion
                #endregion

                CoreApp.Current.Login(_lotteryClient);
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show(ex.Message, "登陆异常错误", this, RGBMesType.Warning);
                DevTools.WriteNote("正式登录返回的数据错误：" + e.Result, "note.log", CoreApp.Current.ConfigRootPath);
            }
        }
        #endregion

        #region 保存和获取密码信息

        LoginFormInfo GetSelectedLoginFormInfo()
        {
           // Callers check that NameField has a selection first; with no selection this would
           // dereference null.
           return (NameField.SelectedItem as IListItemModel).Header as LoginFormInfo;
        }

        void LoadLoginHistoryInfo()
        {
            // Rebuilt from disk on every call. The folder is created when missing, so the file
            // scan below never hits an absent directory.
            _formInfoList = new ObservableCollection<IListItemModel>();
            string directory = CoreApp.Current.ConfigRootPath + LOGIN_HISTORY_FOLDERNAME;
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            var fileNames = System.IO.Directory.GetFiles(directory, "*.xml");
            if (fileNames.Length > 0)
            {
                foreach (var file in fileNames)
                {
                    try
                    {
                        using (var stream = System.IO.File.Open(file, FileMode.Open))
                        {
                            var xe = XElement.Load(stream);
                            LoginFormInfo formInfo = new LoginFormInfo();
                            formInfo.LoadXml(xe);
                            var item = new ListItemModel() { Header = formInfo };
                            // Each entry carries a delete command that receives the list item as
                            // its parameter.
                            item.Command = new ActionCommand(DeleteUserLoginInfo);
                            item.CanExecuteCommand = true;
                            _formInfoList.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A history file that cannot be read or parsed is deleted and the other
                        // files still load.
                        System.IO.File.Delete(file);
                        DebugHelper.AppendDebugInfo("载入用户历史登录信息失败：" + ex.Message);
                    }
                }
            }

            // Entries with a blank Remark, the save time written by SaveLoginInfo, are dropped;
            // the rest are ordered by that time, newest first.
            _formInfoList = new ObservableCollection<IListItemModel>(_formInfoList.Where(x => !string.IsNullOrWhiteSpace((x.Header as LoginFormInfo).Remark)).OrderByDescending(x => Convert.ToDateTime((x.Header as LoginFormInfo).Remark)));
        }


        void DeleteUserLoginInfo(object p)
        {
            var item = p as IListItemModel;
            if (item == null)
            {
                return;
            }

            if (_formInfoList.Remove(item))
            {
                // The file is removed only if the item was in the list. Its name comes from
                // Header.ToString(), which must match the user name used when saving.
                DeleteLoginInfo(item.Header.ToString());
            }
        }

        bool SaveLoginInfo()
        {
            // The hash is written only when remember-password is checked; otherwise an empty
            // string is stored. Remark records the save time in zh-cn format.
            _currentFormInfo.Password = _currentFormInfo.RemeberPassword ? _sha256Pwd : "";
            _currentFormInfo.Remark = DateTime.Now.ToString(new CultureInfo("zh-cn"));

            // One file per trimmed user name, so logging in again overwrites that user's entry.
            string path = CoreApp.Current.ConfigRootPath + "LoginForms\\" + _currentFormInfo.UserName.Trim() + ".xml";
            ZalvaNex.FileSystem.SaveSafeFileForString(_currentFormInfo.ToXml().ToString(), path);

            return true;
        }

        void DeleteLoginInfo(string userName)
        {
            System.IO.File.Delete(CoreApp.Current.ConfigRootPath + "LoginForms\\" + userName + ".xml");
        }
        #endregion

        /// <summary>
        /// While busy, the button shows the given text, is disabled and runs the login animation.
        /// Because the click and Enter handlers check IsEnabled, this also prevents overlapping
        /// logins.
        /// </summary>
        void ChangedBusyState(bool busy, string remark = "登录中...")
        {
            if (busy)
            {
                this.ButtonLogin.Content = remark;
                this.ButtonLogin.IsEnabled = false;
                (this.Resources["Storyboard_Login"] as System.Windows.Media.Animation.Storyboard).Begin(this, true);
            }
            else
            {
                this.ButtonLogin.Content = "登 录";
                this.ButtonLogin.IsEnabled = true;
                (this.Resources["Storyboard_Login"] as System.Windows.Media.Animation.Storyboard).Stop(this);
            }
        }
    }
}
