/*
 * Runs the login window. It loads saved logins (one XML file per user name) into the name list,
 * keeping the password hash of entries that remembered it, and may log in on its own at first
 * load. A login first fetches the service URL if none is cached. It then sends a PreLogin4
 * request, signed with a SHA-256 of the service ID, user name, a fresh GUID and the password hash.
 * Next it AES-decrypts the returned session code with the GUID plus hash as key and sends a Login
 * request signed with the session. On success it saves the login to history and passes the filled
 * LotteryClient to CoreApp.Current.Login.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using ZalvaNex.CP;
using ZalvaNex.CP.App.Common;
using CoreApp = ZalvaNex.CP.App.Common.CoreApp;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    public partial class LoginWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Order matters: the login history must be loaded before it is bound, and the placeholder
        /// text is written before the TextChanged handler is attached, so filling the box does not
        /// wipe the stored hash.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            this.Title = CoreApp.Current.AppFullName + " 登录";
            HyperlinkButton_Reg2.NavigateUri = new Uri(Properties.Resources.RegisterUrl);
            HyperlinkButton_ResetPwd.NavigateUri = new Uri(Properties.Resources.ResetPwdUrl);
            HyperlinkButton_CompanyUrl.NavigateUri = new Uri(Properties.Resources.CompanyUrl);
            HyperlinkButton_Buy.NavigateUri = new Uri(Properties.Resources.BuyUrl);
            HyperlinkButton_SoftUrl.NavigateUri = new Uri(Properties.Resources.ProductUrl);
            HyperlinkButton_Reg.NavigateUri = new Uri(Properties.Resources.RegisterUrl);
            QQReferLink.NavigateUri = new Uri(Properties.Resources.ContactUrl);
            // Sets the app-model button label from AppSettings before any history work, so a
            // failure in the try block below does not affect it.
            LoadAppModel();
            try
            {
                LoadLoginHistoryInfo();
                NameField.ItemsSource = _formInfoList;
                // The list is sorted newest first, so index 0 is the most recent login.
                if (_formInfoList.Count > 0)
                {
                    NameField.SelectedIndex = 0;
                    // A clone is edited so that changes made during a login attempt do not touch
                    // the list item until SaveLoginInfo writes a new file.
                    _currentFormInfo = GetSelectedLoginFormInfo().Clone();
                    RemeberPwdField.IsChecked = _currentFormInfo.RemeberPassword;
                    AutoLoginField.IsChecked = _currentFormInfo.AutoLogin;
                    if (_currentFormInfo.RemeberPassword)
                    {
                        // When the password is remembered, the stored value is already the SHA-256
                        // hash, so it goes straight into _sha256Pwd and the box only shows the
                        // placeholder. An entry with a null password gets empty fields and will be
                        // hashed from whatever is typed.
                        _sha256Pwd = _currentFormInfo.Password == null ? "" : _currentFormInfo.Password;
                        PasswordField.Text = _currentFormInfo.Password == null ? "" : _pwdPlace;
                    }
                    else
                    {
                        _sha256Pwd = "";
                        PasswordField.Text = "";
                    }
                }
                this.Loaded += new RoutedEventHandler(LoginPage_Loaded);
            }
            catch { }
            this.NameField.SelectionChanged += new SelectionChangedEventHandler(NameField_SelectionChanged);
            this.PasswordField.TextChanged += new EventHandler(PasswordField_TextChanged);
        }

        const string LOGIN_HISTORY_FOLDERNAME = "LoginForms";
        public const string APP_MODEL = "AppModel";
        /// <summary>
        /// Fixed text shown in the password box for a remembered password; its value is never
        /// hashed, because _sha256Pwd is non-empty whenever it is shown.
        /// </summary>
        private const string _pwdPlace = "11111111";
        private LoginFormInfo _currentFormInfo = new LoginFormInfo();
        private ObservableCollection<IListItemModel> _formInfoList;
        /// <summary>
        /// Static, so auto-login fires at most once per process; later instances of this window in
        /// the same process never auto-login.
        /// </summary>
        private static bool _isFirstLoad = true;
        private LotteryClient _lotteryClient;
        private string _initCode = "";
        /// <summary>
        /// Holds the SHA-256 of the password. An empty value means the box text must be hashed at
        /// login time; any edit of the box resets it to empty.
        /// </summary>
        private string _sha256Pwd = "";

        private void LoginPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred through the dispatcher so focus and the auto-login run after the window has
            // finished loading.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CoreApp.Current.EnableSoundTip)
                {
                    var music = new SoundPlayer(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Common\\Resources\\Sounds\\Startup.wav");
                    music.Play();
                }
                NameField.Focus();
                // Auto-login uses the newest history entry picked in the constructor; it only
                // succeeds if that entry also remembered a password, since PreLogin rejects an
                // empty box.
                if (_isFirstLoad && _currentFormInfo != null && _currentFormInfo.AutoLogin)
                {
                    _isFirstLoad = false;
                    StartLogin();
                }
            }));
        }

        #region 事件
        private void AutoLoginField_Checked(object sender, RoutedEventArgs e)
        {
            // Auto-login replays the saved hash, which SaveLoginInfo only stores when
            // remember-password is on, so that option is forced on too.
            RemeberPwdField.IsChecked = true;
        }

        private void NameField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Detached while the box is refilled so that setting the placeholder does not clear
            // the hash just loaded; it is attached again at the end.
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
                // No list item is selected, for example when a new name is typed, so a blank form
                // info is started with that name and nothing remembered.
                _currentFormInfo = new LoginFormInfo();
                _currentFormInfo.UserName = NameField.Text;
                _sha256Pwd = "";
                PasswordField.Text = "";
            }
            RemeberPwdField.IsChecked = _currentFormInfo.RemeberPassword;
            AutoLoginField.IsChecked = _currentFormInfo.AutoLogin;
            PasswordField.TextChanged += new EventHandler(PasswordField_TextChanged);
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            StartLogin();
        }

        private void NameField_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PasswordField.Focus();
            }
        }

        /// <summary>
        /// Two overloads handle Return from WPF and Windows Forms key events; both start the login.
        /// </summary>
        private void PasswordField_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                StartLogin();
            }
        }
        private void PasswordField_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                StartLogin();
            }
        }

        /// <summary>
        /// Any change to the box text drops the cached hash, so a newly typed password gets hashed
        /// in PreLogin.
        /// </summary>
        private void PasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _sha256Pwd = "";
        }
        private void PasswordField_TextChanged(object sender, EventArgs e)
        {
            _sha256Pwd = "";
        }

        private void Button_Tools_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == Button_ResetSetting)
            {
                // After confirmation, the whole config root is deleted recursively, including the
                // LoginForms history folder.
                if (RGBMessageBox.Show("重置软件配置将会清空所有用户的配置和数据，确定执行吗？", "操作提示", this, RGBMesType.Warn, RGBMesButtons.OKCancel) == RGBMesResult.OK)
                {
                    if (Directory.Exists(CoreApp.Current.ConfigRootPath))
                    {
                        Directory.Delete(CoreApp.Current.ConfigRootPath, true);
                    }
                    RGBMessageBox.Show("软件配置重置成功。", "信息提示");
                }
            }
        }

        /// <summary>
        /// Stores the chosen mode as "1" (window), "2" (old) or "0" (standard) for any other
        /// source; LoadAppModel maps the same values back to the label.
        /// </summary>
        private void Button_AppModel_Click_1(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == Button_WindowAppModel)
            {
                Button_AppModel.DataContext = Button_WindowAppModel.Header;
                CoreApp.Current.AppSettings.SetAttributeValue(APP_MODEL, "1");
            }
            else if (e.OriginalSource == Button_OldAppModel)
            {
                Button_AppModel.DataContext = Button_OldAppModel.Header;
                CoreApp.Current.AppSettings.SetAttributeValue(APP_MODEL, "2");
            }
            else
            {
                Button_AppModel.DataContext = Button_StanrdAppModel.Header;
                CoreApp.Current.AppSettings.SetAttributeValue(APP_MODEL, "0");
            }
        }
        #endregion

        #region 登录
        private void LoadAppModel()
        {
            // Any value other than 1 or 2, including a missing setting read as 0, shows the
            // standard mode.
            switch (CoreApp.Current.AppSettings.GetAttributeValue<int>(APP_MODEL))
            {
                case 1:
                    Button_AppModel.DataContext = Button_WindowAppModel.Header;
                    break;
                case 2:
                    Button_AppModel.DataContext = Button_OldAppModel.Header;
                    break;
                default:
                    Button_AppModel.DataContext = Button_StanrdAppModel.Header;
                    break;
            }
        }

        private void StartLogin()
        {
            // A new client is built on each attempt, so session data from an earlier failed
            // attempt is not carried over.
            _lotteryClient = new LotteryClient(Convert.ToInt32(Properties.Resources.AppTimerTickInterval));
            // The service URL is looked up from the index service only once; after it is stored on
            // CoreApp.Current, later attempts go straight to PreLogin.
            if (string.IsNullOrWhiteSpace(CoreApp.Current.ServiceUrl))
            {
                var client = new WebClient();
                client.Encoding = CoreApp.Current.ServiceEncoding;
                client.DownloadStringCompleted += (s, e) =>
                {
                    // The completion is handed back to the UI thread before it touches controls or
                    // calls PreLogin.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ChangedBusyState(false);
                        if (e.Error != null)
                        {
                            RGBMessageBox.Show(e.Error.Message, "网络错误", Window.GetWindow(this), RGBMesType.Error);
                            return;
                        }
                        CoreApp.Current.ServiceUrl = e.Result;
                        PreLogin();
                    }));
                };
                ChangedBusyState(true);
                // The download is started from a thread-pool delegate rather than the UI thread,
                // which is why its completion is marshalled back explicitly above.
                new Action(() =>
                {
                    client.DownloadStringAsync(new Uri(CoreApp.Current.IndexServiceUrl + "?Service=" + CoreApp.Current.ServiceID, UriKind.Absolute));
                }).BeginInvoke(null, null);
            }
            else
            {
                PreLogin();
            }
        }

        private void PreLogin()
        {
            // Field checks happen here rather than in StartLogin, so they also apply after the
            // service URL has been fetched.
            if (string.IsNullOrWhiteSpace(NameField.Text))
            {
                RGBMessageBox.Show("请输入您的通行证", "信息提示", this, RGBMesType.Error);
                NameField.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(PasswordField.Text))
            {
                RGBMessageBox.Show("请输入您的登录密码", "信息提示", this, RGBMesType.Error);
                PasswordField.Focus();
                return;
            }
            //获取需要保存的信息
            _currentFormInfo.UserName = NameField.Text.Trim();
            _currentFormInfo.RemeberPassword = (bool)RemeberPwdField.IsChecked;
            _currentFormInfo.AutoLogin = (bool)AutoLoginField.IsChecked;
            // A remembered hash is reused as is; only freshly typed text is hashed here, so a hash
            // is never hashed a second time.
            if (string.IsNullOrWhiteSpace(_sha256Pwd))
            {
                _sha256Pwd = Cryptography.EncryptSHA256(PasswordField.Text);
            }
            //做执行登录的操作
            WebClient client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_PreLoginCompleted);
            ChangedBusyState(true);
            // A new GUID for each attempt both salts the SafeSign and becomes part of the AES key
            // used to read the session code in the reply.
            _initCode = Guid.NewGuid().ToString();
            // For example, service ID S, user U, GUID G and hash H give SafeSign =
            // SHA256(S+U+G+H). The plain password never appears in the URL, only the user name and
            // the GUID.
            client.DownloadStringAsync(new Uri(CoreApp.Current.ServiceUrl + "?Action=PreLogin4&Service=" + CoreApp.Current.ServiceID + "&UserName=" + _currentFormInfo.UserName + "&InitCode=" + _initCode + "&SafeSign=" + Cryptography.EncryptSHA256(CoreApp.Current.ServiceID + _currentFormInfo.UserName + _initCode + _sha256Pwd), UriKind.Absolute));
        }

        /// <summary>
        /// Because the download was started on the UI thread, WebClient raises this completion
        /// there, so controls can be used directly.
        /// </summary>
        private void client_PreLoginCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            ChangedBusyState(false);
            WebClient client = sender as WebClient;
            client.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_PreLoginCompleted);
            if (e.Error != null)
            {
                RGBMessageBox.Show(e.Error.Message, "网络错误");
                return;
            }
            XElement response = XElement.Parse(e.Result);
            // Result "-3" clears the password box; that also clears _sha256Pwd through
            // TextChanged, forcing a fresh hash on the next try.
            if (response.Attribute("Result").Value == "-3")//执行登录用户密码限制
            {
                RGBMessageBox.Show(response.Attribute("Remark").Value, "登录失败");
                PasswordField.Text = "";
                PasswordField.Focus();
                return;
            }
            else if (response.Attribute("Result").Value != "1")
            {
                RGBMessageBox.Show(response.Attribute("Remark").Value, "错误提示");
                return;
            }
            _lotteryClient.ServiceState = Convert.ToInt32(response.Attribute("ServiceState").Value);
            // A negative service state means no purchase; login is refused unless the app allows
            // trial use.
            if (!CoreApp.Current.AllowTry && _lotteryClient.ServiceState < 0)
            {
                RGBMessageBox.Show("您还没有购买软件，无法登录！", "错误提示");
                return;
            }
            _currentFormInfo.SessionID = response.Element("Data").Attribute("SessionID").Value;
            var aesSessionCode = Convert.FromBase64String(response.Element("Data").Attribute("SessionCode").Value);
            // The key is the same GUID plus password hash used in the PreLogin sign, so the
            // session code can only be decrypted with the matching password hash.
            string aseKey = _initCode + _sha256Pwd;
            var sessionCode = Cryptography.AesDecrypt(aesSessionCode, aseKey);
            _currentFormInfo.SessionCode = Encoding.UTF8.GetString(sessionCode, 0, sessionCode.Length);
            Login();
        }

        private void Login()
        {
            ChangedBusyState(true);
            WebClient client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_LoginCompleted);
            // The second request proves possession of the decrypted session code by sending
            // SHA256(ServiceID+SessionID+SessionCode) instead of the code itself.
            client.DownloadStringAsync(new Uri(CoreApp.Current.ServiceUrl
                + "?Action=Login&Service=" + CoreApp.Current.ServiceID
                + "&SessionID=" + _currentFormInfo.SessionID
                + "&SafeSign=" + Cryptography.EncryptSHA256(CoreApp.Current.ServiceID + _currentFormInfo.SessionID + _currentFormInfo.SessionCode), UriKind.Absolute));
        }

        private void client_LoginCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            ChangedBusyState(false);
            WebClient client = sender as WebClient;
            client.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_LoginCompleted);
            if (e.Error != null)
            {
                // On any failure the session ID is dropped so a rejected session is not handed on;
                // the user has to start again from PreLogin.
                _currentFormInfo.SessionID = null;
                RGBMessageBox.Show(e.Error.Message, "网络错误");
                return;
            }
            XElement response = XElement.Parse(e.Result);
            if (response.Attribute("Result").Value != "1")
            {
                _currentFormInfo.SessionID = null;
                RGBMessageBox.Show(response.Attribute("Remark").Value, "错误提示");
            }
            else
            {
                XElement userInfoXml = response.Element("Data").Element("UserInfo");
                UserExtendInfo clientSession = new UserExtendInfo();
                clientSession.UserName = userInfoXml.Attribute("UserName").Value;
                clientSession.RegisterTime = Convert.ToDateTime(userInfoXml.Attribute("RegisterTime").Value);
                clientSession.QQ = userInfoXml.Attribute("QQ").Value;
                clientSession.Tel = userInfoXml.Attribute("Tel").Value;
                clientSession.Email = userInfoXml.Attribute("Email").Value;
                clientSession.LatestLoginAppServer = userInfoXml.Attribute("AppServer").Value;
                clientSession.LatestLoginIP = userInfoXml.Attribute("LatestLoginIP").Value;
                // Last login time and service expiration may be blank; they are only parsed when
                // present and are otherwise left at their defaults.
                if (!string.IsNullOrWhiteSpace(userInfoXml.Attribute("LatestLoginTime").Value))
                {
                    clientSession.LatestLoginTime = Convert.ToDateTime(userInfoXml.Attribute("LatestLoginTime").Value);
                }
                if (!string.IsNullOrWhiteSpace(userInfoXml.Attribute("ServiceExpiration").Value))
                {
                    clientSession.ServiceExpiration = Convert.ToDateTime(userInfoXml.Attribute("ServiceExpiration").Value);
                }
                // Both the session ID and the decrypted session code move to the client, which
                // CoreApp.Current.Login receives next.
                _lotteryClient.UserInfo = clientSession;
                _lotteryClient.SessionID = _currentFormInfo.SessionID;
                _lotteryClient.SessionCode = _currentFormInfo.SessionCode;
                //保存登录信息
                SaveLoginInfo();
                //转到主面板
                CoreApp.Current.Login(_lotteryClient);
            }
        }
        #endregion

        #region 保存登录历史信息
        private LoginFormInfo GetSelectedLoginFormInfo()
        {
            // Each list item's Header holds its LoginFormInfo, as built in LoadLoginHistoryInfo.
            return (NameField.SelectedItem as IListItemModel).Header as LoginFormInfo;
        }

        private void LoadLoginHistoryInfo()
        {
            _formInfoList = new ObservableCollection<IListItemModel>();
            string strPath = CoreApp.Current.ConfigRootPath + LOGIN_HISTORY_FOLDERNAME;
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }
            foreach (string fileName in Directory.GetFiles(strPath, "*.xml"))
            {
                try
                {
                    // Each file is read in its own try block, so one bad file does not stop the
                    // rest.
                    using (Stream stream = System.IO.File.Open(fileName, FileMode.Open))
                    {
                        XElement xElement = XElement.Load(stream);
                        LoginFormInfo info = new LoginFormInfo();
                        info.LoadXml(xElement);
                        ListItemModel item = new ListItemModel()
                        {
                            Header = info,
                            Command = new ActionCommand(DeleteUserLoginInfo),
                            CanExecuteCommand = true
                        };
                        _formInfoList.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    // A file that cannot be read or parsed is deleted, so it is not retried on the
                    // next start.
                    System.IO.File.Delete(fileName);
                    DebugHelper.AppendDebugInfo("载入用户历史登录信息失败：" + ex.Message);
                }
            }
            // Entries with a blank Remark are dropped, and the rest are ordered by Remark read as
            // a date, newest first. SaveLoginInfo writes the login time there, so the last user
            // comes first. A Remark that does not parse throws out of this method.
            _formInfoList = new ObservableCollection<IListItemModel>(from x in _formInfoList
                                                                     where !string.IsNullOrWhiteSpace((x.Header as LoginFormInfo).Remark)
                                                                     orderby Convert.ToDateTime((x.Header as LoginFormInfo).Remark) descending
                                                                     select x);
        }

        private void DeleteUserLoginInfo(object p)
        {
            IListItemModel itemModel = p as IListItemModel;
            if (itemModel == null) return;
            // The file is only deleted if the item was really in the list; the file name is taken
            // from the header's string form and must match the user name used in SaveLoginInfo.
            if (_formInfoList.Remove(itemModel))
            {
                DeleteLoginInfo(itemModel.Header.ToString());
            }
        }

        private bool SaveLoginInfo()
        {
            // The hash is written only when remember-password is on; otherwise an empty password
            // is stored, so that entry cannot auto-login.
            _currentFormInfo.Password = _currentFormInfo.RemeberPassword ? _sha256Pwd : "";
            // The login time goes into Remark, which LoadLoginHistoryInfo sorts on.
            _currentFormInfo.Remark = DateTime.Now.ToString(new CultureInfo("zh-cn"));
            // One file per trimmed user name, so logging in again as the same user replaces that
            // user's entry.
            string strPath = CoreApp.Current.ConfigRootPath + LOGIN_HISTORY_FOLDERNAME + "\\" + _currentFormInfo.UserName.Trim() + ".xml";
            FileSystem.SaveSafeFileForString(_currentFormInfo.ToXml().ToString(), strPath);
            return true;
        }

        private void DeleteLoginInfo(string userName)
        {
            string strPath = CoreApp.Current.ConfigRootPath + LOGIN_HISTORY_FOLDERNAME + "\\" + userName + ".xml";
            System.IO.File.Delete(strPath);
        }
        #endregion

        #region 公共
        /// <summary>
        /// While busy, the password area is hidden and the whole content panel is disabled, so no
        /// second login can start. The title text is only changed when entering the busy state.
        /// </summary>
        private void ChangedBusyState(bool busy, string remark = "请稍候...")
        {
            if (busy) ProgressIndicatorMain.Title = remark;
            PasswordStateContainer.Visibility = busy ? Visibility.Hidden : Visibility.Visible;
            ProgressIndicatorMain.IsIndicating = busy;
            ContentPanel.IsEnabled = !busy;
        }
        #endregion
    }
}
