/*
 * Holds application-wide state as a static hub: folder paths, the settings stores, the lottery and
 * data managers, and the session values used to talk to the data service. The static constructor
 * runs Init, which builds paths, app settings and the lottery managers. Assigning UserInfo then
 * opens the per-user settings, and LoadUserSettings starts a timer. Each timer tick, or a call to
 * UpdateData, sends a signed request to ServiceUrl; the response handler imports newer draws into
 * DataManager, saves them and reports through the optional callback. Service errors are raised on
 * the UI thread, and Logoff stops the timer, switches to the login window and reruns Init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using ZalvaNex.Controls;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 应用程序管理器
    /// </summary>
    public static class GlobalManager
    {
        /// <summary>
        /// Runs once, before the first use of any member, so the managers and paths exist before
        /// callers read them.
        /// </summary>
        static GlobalManager()
        {
            Init();
        }

        /// <summary>
        /// 服务出错时触发
        /// </summary>
        public static event EventHandler<RGBEventArgs> ServiceError;
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="callback">执行完成后的回调</param>
        public static void UpdateData(Action<ObjectResult> callback = null)
        {
            // Passing a callback makes CheckAppState request draw data even when auto-update is
            // off or the service is invalid; without one it behaves like a timer tick.
            CheckAppState(callback);
        }

        #region Service Method
        /// <summary>
        /// 服务出错时调用
        /// </summary>
        private static void OnServiceError(string id, string remarks)
        {
            // Called from the download handler, which may run off the UI thread (the timer that
            // starts requests fires on a thread-pool thread), so the UI work is queued to the
            // dispatcher with BeginInvoke.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only the "-3" result ends the session here: the user is logged off and the
                // server's remark is shown. Every id, including this one, is then forwarded
                // through ServiceError.
                if (id == "-3")
                {
                    Logoff();
                    RGBMessageBox.Show(remarks);
                }

                if (ServiceError != null)
                {
                    // The sender is null because the class is static; handlers get the server's id
                    // and the prefixed remark.
                    ServiceError(null, new RGBEventArgs(id, remarks));
                }
            }));
        }

        /// <summary>
        /// Created by LoadUserSettings and disposed and cleared by Logoff; a null value tells a
        /// pending tick to do nothing.
        /// </summary>
        private static System.Threading.Timer _appTimer = null;
        private static void AppTimerTick(object stata)
        {
            // A tick already queued when Logoff disposed the timer can still arrive; this check
            // stops it from sending a request for the logged-off session.
            if (_appTimer == null)
            {
                return;
            }

            CheckAppState();
        }

        /// <summary>
        /// Builds the request query, signs it and starts an asynchronous download; the result is
        /// handled by client_DownloadStringCompleted, which receives the callback as the user
        /// state.
        /// </summary>
        private static void CheckAppState(Action<ObjectResult> callback = null)
        {
            string lName = GlobalManager.LotteryManager.CurrentLotteryInfo.ID;
            string latestTerm = GlobalManager.DataManager.LatestDataTerm.ToString();
            string maxDataCount = GlobalManager.DataManager.MaxDataCount.ToString();
            string dataToSign = string.Empty;

            // && binds tighter than ||, so this reads (IsServiceValid && AutoUpdateData) ||
            // callback != null. Example: in demo mode a call from UpdateData with a callback still
            // sends the data form, while a timer tick with auto-update off sends the short form.
            if (IsServiceValid && AutoUpdateData || callback != null)
            { 
                // Sends the current lottery ID, the latest term already held and the data limit,
                // so the reply can carry newer draws; the random GUID makes each query string
                // differ.
                dataToSign = "Action=clock&Service=" + ServiceID + "&Auto_Data_Update=1&Type=" + lName + "&DataID=" + latestTerm + "&DataCount=" + maxDataCount + "&SessionID=" + SessionID + "&randmoncode=" + Guid.NewGuid().ToString();
            }
            else
            {
                // Short form: only service and session, with Auto_Data_Update=0, so no draw data
                // is asked for.
                dataToSign = "Action=clock&Service=" + ServiceID + "&Auto_Data_Update=0&SessionID=" + SessionID + "&randmoncode=" + Guid.NewGuid().ToString();
            }

            // The signature is the SHA-256 of the query text followed by SessionCode; SessionCode
            // itself is not placed in the URL.
            string sign = Cryptography.EncryptSHA256(dataToSign + SessionCode);
            string url = ServiceUrl + "?" + dataToSign + "&Sign=" + sign;

            // A new WebClient is created per request, each with its own completion handler
            // attached before the download starts.
            WebClient client = new WebClient();
            client.Encoding = ServiceEncoding;
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            // The callback, possibly null, travels as the user state and is read back in the
            // completion handler.
            client.DownloadStringAsync(new Uri(url, UriKind.Absolute), callback);
        }

        private static void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            Action<ObjectResult> callback = e.UserState as Action<ObjectResult>;
            // Network failures report Result 0 to the callback and stop; no service error is
            // raised for them.
            if (e.Error != null)
            {
                if (callback != null)
                {
                    callback(new ObjectResult() { Result = 0, Remarks = "数据更新失败：网络错误！" });
                }

                return;
            }

            // The response must be XML with a Result attribute on the root; otherwise the update
            // is reported as failed. A missing Remark on a non-1 result makes this handler throw.
            XElement response = null;
            try
            {
                // Malformed XML leaves response null and falls into the same Result 0 report as a
                // network error.
                response = XElement.Parse(e.Result);
            }
            catch (System.Xml.XmlException)
            {
            }

            if (response == null || response.Attribute("Result") == null)
            {
                if (callback != null)
                {
                    callback(new ObjectResult() { Result = 0, Remarks = "数据更新失败：网络错误！" });
                }

                return;
            }
            // Any Result other than "1" reports -1 to the callback and also raises a service error
            // with the server's id and remark.
            if (response.Attribute("Result").Value != "1")
            {
                if (callback != null)
                {
                    callback(new ObjectResult() { Result = -1, Remarks = "数据更新失败：" + response.Attribute("Remark").Value });
                }

                OnServiceError(response.Attribute("Result").Value, "程序错误：" + response.Attribute("Remark").Value);

                return;
            }

            XElement xeData = response.Element("Data");
            if (xeData == null)
            {
                return;
            }

            // Counts entries whose numeric ID is above the latest term held. Example:
            // LatestDataTerm 100 and IDs 99, 100, 101, 102 give 2. Convert.ToInt32 throws on a
            // non-numeric ID.
            int newDataCount = xeData.Elements().Count(x => Convert.ToInt32(x.Attribute("ID").Value) > DataManager.LatestDataTerm);
            if (newDataCount == 0)
            {
                if (callback != null)
                {
                    callback(new ObjectResult() { Result = 1, Remarks = "没有检测到新的开奖数据。" });
                }

                return;
            }

            List<XElement> newData = xeData.Elements().Where(x => Convert.ToInt32(x.Attribute("ID").Value) > DataManager.LatestDataTerm).OrderBy(y => y.Attribute("ID").Value).ToList();
            // Sessions with a valid service import every new entry; otherwise the newest entries
            // are held back.
            if (IsServiceValid)
            {
                // Each entry becomes one line "ID<tab>numbers<tab>Date" ending in CRLF, with the
                // '|' separators in CPData turned into commas.
                StringBuilder sb = new StringBuilder();
                foreach (var xe in newData)
                {
                    sb.Append(xe.Attribute("ID").Value);
                    sb.Append("\t");
                    sb.Append(xe.Attribute("CPData").Value.Replace('|', ','));
                    sb.Append("\t");
                    sb.Append(xe.Attribute("Date").Value);
                    sb.Append("\r\n");
                }

                // Columns are split on tab and numbers on comma, '|' or space; the last argument
                // differs from the one in the demo branch below.
                DataManager.ImportData(sb.ToString(), new string[] { "\t" }, new string[] { ",", "|", " " }, true);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                // The loop stops 11 short of the end, so the 11 newest entries are left out.
                // Example: 15 new entries import indices 0 to 3, four lines; with 11 or fewer new
                // entries nothing is imported.
                for (int i = 0; i < newData.Count - 11; i++)
                {
                    var xe = newData[i];
                    sb.Append(xe.Attribute("ID").Value);
                    sb.Append("\t");
                    sb.Append(xe.Attribute("CPData").Value.Replace('|', ','));
                    sb.Append("\t");
                    sb.Append(xe.Attribute("Date").Value);
                    sb.Append("\r\n");
                }

                DataManager.ImportData(sb.ToString(), new string[] { "\t" }, new string[] { ",", "|", " " }, false);
            }

            // Saving and the sound run whenever newDataCount was above zero, even when the demo
            // branch built an empty text.
            DataManager.SaveData();
            App.PlayNewNumbersSound();

            if (callback != null)
            {
                // Reports the last item of DataSource as the newest draw; an empty source gets its
                // own message.
                if (DataManager.DataSource.Count > 0)
                {
                    callback(new ObjectResult() { Result = 1, Remarks = "数据更新成功，最新一期的开奖数据是：\n" + DataManager.DataSource[DataManager.DataSource.Count - 1].ToString() });
                }
                else
                {
                    callback(new ObjectResult() { Result = 1, Remarks = "数据为空。" });
                }
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 获取客户端慢速服务编号
        /// </summary>
        public static string ServiceID { get; private set; }
        /// <summary>
        /// 获取或设置服务 SessionID
        /// </summary>
        public static string SessionID { get; set; }
        /// <summary>
        /// 获取或设置客户端服务加密密钥
        /// </summary>
        public static string SessionCode { get; set; }
        /// <summary>
        /// 获取或设置客户端慢速服务是否有效
        /// </summary>
        public static bool IsServiceValid { get; set; }

        private static UserExtendInfo _userInfo = null;
        /// <summary>
        /// 获取或设置当前登录用户拓展信息
        /// </summary>
        public static UserExtendInfo UserInfo
        {
            get
            {
                return _userInfo;
            }

            set
            {
                // Clearing the user also drops UserSettings. A non-null user opens a settings file
                // in the user's folder, picked by IsServiceValid, so demo and full sessions keep
                // separate settings.
                _userInfo = value;
                if (value == null)
                {
                    UserSettings = null;
                    return;
                }
                else
                {
                    // IsServiceValid must be set before UserInfo, since it picks the file name
                    // here; UserFolderPath also creates the folder if needed.
                    UserSettings = new SettingManager(UserFolderPath + (IsServiceValid ? @"\Settings.xml" : @"\Demo_Settings.xml"), true);
                }

                // This runs only when UserInfo is not null.
                LoadUserSettings();
            }
        }

        /// <summary>
        /// 获取同期号彩种刷新频率管理器
        /// </summary>
        public static LotteryNormManager NormManager { get; private set; }
        /// <summary>
        /// 获取彩种信息管理器
        /// </summary>
        public static LotteryInfoManager LotteryManager { get; private set; }
        /// <summary>
        /// 获取彩种开奖数据源管理器
        /// </summary>
        public static LotteryDataSourceManager DataManager { get; private set; }
        /// <summary>
        /// 获取用户配置管理器
        /// </summary>
        public static SettingManager UserSettings { get; private set; }
        /// <summary>
        /// 获取应用程序配置管理器
        /// </summary>
        public static SettingManager AppSettings { get; private set; }

        /// <summary>
        /// 获取改版检索服务 URI
        /// </summary>
        public static string IndexServiceUrl { get; private set; }
        /// <summary>
        /// 获取数据服务 URI
        /// </summary>
        public static string ServiceUrl { get; set; }
        /// <summary>
        /// 获取服务字符编码
        /// </summary>
        public static Encoding ServiceEncoding { get; private set; }

        /// <summary>
        /// 获取应用程序文件夹地址
        /// </summary>
        public static string AppFolderPath { get; private set; }
        /// <summary>
        /// 获取用户文件夹地址
        /// </summary>
        public static string UserFolderPath
        {
            get
            {
                // Without a user there is no folder, and callers get null.
                if (UserInfo == null)
                {
                    return null;
                }

                // AppFolderPath ends with a backslash, so the result is the app folder plus the
                // user name plus a backslash; the folder is created on first read.
                string path = AppFolderPath + UserInfo.UserName + @"\";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }
        /// <summary>
        /// 获取该应用是专业版还是标准版
        /// </summary>
        public static bool IsPro { get; private set; }

        /// <summary>
        /// -1 marks "not loaded yet"; the stored value is read from UserSettings on first use.
        /// </summary>
        private static double _localAppVersion = -1;
        /// <summary>
        /// 获取新版本号与本地记录中的版本号，视新版本号如果大于本地记录中的版本号，则将新版本号记录为本地记录版本号，并返回TRUE，否则返回FALSE。
        /// </summary>
        public static bool IsNewAppVersion
        {
            get
            {
                // Needs UserSettings, so this property works only after UserInfo has been set.
                if (_localAppVersion == -1)
                {
                    _localAppVersion = UserSettings.GetAttributeValue<double>("LocalAppVersion", 0);
                }

                // Reading this property can write: when the stored version is lower, AppVersion is
                // saved to UserSettings. Example: stored 1.2 and AppVersion 1.3 write "1.3" and
                // return true.
                if (_localAppVersion < AppVersion)
                {
                    UserSettings.SetAttributeValue("LocalAppVersion", AppVersion.ToString());
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Null means the resource text has not been parsed yet; afterwards the parsed bool is
        /// reused.
        /// </summary>
        private static bool? _hasLargeGroupData;
        /// <summary>
        /// 获取当前应用程序发布时服务端是否已包含完整数据
        /// </summary>
        public static bool HasLargeGroupData
        {
            get
            {
                if (_hasLargeGroupData == null)
                {
                    _hasLargeGroupData = Convert.ToBoolean(Properties.Resources.HasLargeGroupData);
                }

                return _hasLargeGroupData.Value;
            }
        }
        /// <summary>
        /// -1 is the not-yet-parsed marker; the resource text is converted once and cached.
        /// </summary>
        private static double _appVersion = -1;
        /// <summary>
        /// 获取当前应用程序版本号
        /// </summary>
        public static double AppVersion
        {
            get
            {
                if (_appVersion == -1)
                {
                    _appVersion = Convert.ToDouble(Properties.Resources.AppVersion);
                }

                return _appVersion;
            }
        }
        /// <summary>
        /// 获取应用程序版本更新日期
        /// </summary>
        public static DateTime AppUpdateDate
        {
            get
            {
                return Convert.ToDateTime(Properties.Resources.AppUpdateDate);
            }
        }
        /// <summary>
        /// 获取是否正在繁忙
        /// </summary>
        public static bool IsBusy { get; private set; }
        /// <summary>
        /// 获取应用程序定时器频率
        /// </summary>
        public static int AppTimerTickInterval { get; private set; }

        /// <summary>
        /// Starts true; LoadUserSettings replaces it with the user's stored value.
        /// </summary>
        private static bool _autoUpdateData = true;
        /// <summary>
        /// 获取或设置是否自动更新数据
        /// </summary>
        public static bool AutoUpdateData
        {
            get
            {
                return _autoUpdateData;
            }

            set
            {
                // Writes to UserSettings only on a real change, so assigning the same value never
                // touches the settings file; UserSettings must exist whenever the value changes.
                if (_autoUpdateData == value)
                {
                    return;
                }

                _autoUpdateData = value;
                UserSettings.SetAttributeValue("AutoUpdateData", value.ToString());
            }
        }

        /// <summary>
        /// Stored in AppSettings, so it applies to every user of this installation, unlike
        /// AutoUpdateData.
        /// </summary>
        private static bool? _enableSoundTip;
        /// <summary>
        /// 获取或设置是否开启声音提示
        /// </summary>
        public static bool EnableSoundTip
        {
            get
            {
                if (_enableSoundTip == null)
                {
                    _enableSoundTip = AppSettings.GetAttributeValue<bool>("EnableSoundTip", true);
                }

                return _enableSoundTip.Value;
            }

            set
            {
                // The nullable field is null before the first read, so it never equals value then
                // and the first assignment always writes.
                if (_enableSoundTip == value)
                {
                    return;
                }

                _enableSoundTip = value;
                AppSettings.SetAttributeValue("EnableSoundTip", value.ToString());
            }
        }
        #endregion

        #region 私有辅助方法
        /// <summary>
        /// 开始繁忙
        /// </summary>
        public static void RaiseBeginBusy(int id = 0, string message = "请稍候...", object tag = null)
        {
            IsBusy = true;
            if (BeginBusy != null)
            {
                BeginBusy(null, new RGBEventArgs(id, message, tag));
            }
        }
        /// <summary>
        /// 结束繁忙
        /// </summary>
        public static void RaiseEndBusy(int id = 0, string message = null, object tag = null)
        {
            // Same order as RaiseBeginBusy: the flag changes first, so EndBusy handlers already
            // see IsBusy false.
            IsBusy = false;
            if (EndBusy != null)
            {
                EndBusy(null, new RGBEventArgs(id, message, tag));
            }
        }

        /// <summary>
        /// 开始繁忙时触发
        /// </summary>
        public static event EventHandler<RGBEventArgs> BeginBusy;
        /// <summary>
        /// 结束繁忙时触发
        /// </summary>
        public static event EventHandler<RGBEventArgs> EndBusy;

        /// <summary>
        /// 注销
        /// </summary>
        public static void Logoff()
        {
            // The login window becomes MainWindow before the previous main window is closed, and
            // is then shown.
            LoginWindow win = new LoginWindow();
            Window preWin = Application.Current.MainWindow;
            Application.Current.MainWindow = win;
            if (preWin != null)
            {
                preWin.Close();
            }

            win.Show();

            // The timer is stopped before Init so no tick runs against the rebuilt managers.
            if (_appTimer != null)
            {
                _appTimer.Dispose();
                _appTimer = null;
            }

            // Init replaces LotteryManager and DataManager with new instances and resets the
            // current lottery and play type to the defaults; UserInfo is left as it is.
            Init();
        }

        private static void LoadUserSettings()
        {
            #region 根据用户配置初始化
            // Needs UserInfo set, since UserFolderPath returns null without it.
            NormManager = new LotteryNormManager(UserFolderPath + @"\ExtendNormConfig.xml");
            // The stored flag goes through the property setter, which writes back only on a
            // change.
            AutoUpdateData = UserSettings.GetAttributeValue<bool>("AutoUpdateData", true);

            // The saved play type and lottery are matched by name; a missing or unknown name keeps
            // the defaults set by InitGlobalLotteryInfo.
            var playTypeName = UserSettings.GetAttributeValue("CurrentPlayType");
            if (!string.IsNullOrEmpty(playTypeName))
            {
                var item = LotteryManager.PlayTypes.FirstOrDefault(x => x.TypeName == playTypeName);
                if (item != null)
                {
                    // Assigning raises CurrentPlayTypeChanged, whose handler writes the same name
                    // back to UserSettings.
                    LotteryManager.CurrentPlayType = item;
                }
            }

            playTypeName = UserSettings.GetAttributeValue("CurrentLotteryType");
            if (!string.IsNullOrEmpty(playTypeName))
            {
                var item = LotteryManager.AllLotteryInfos.FirstOrDefault(x => x.Name == playTypeName);
                if (item != null)
                {
                    LotteryManager.CurrentLotteryInfo = item;
                }
            }
            #endregion

            // Due time and period are both AppTimerTickInterval seconds. Example: an interval of
            // 30 sends the first request after 30 s and then one every 30 s.
            _appTimer = new System.Threading.Timer(new System.Threading.TimerCallback(AppTimerTick), null, TimeSpan.FromSeconds(Convert.ToInt32(GlobalManager.AppTimerTickInterval)), TimeSpan.FromSeconds(Convert.ToInt32(GlobalManager.AppTimerTickInterval)));
        }

        /// <summary>
        /// 初始化环境数据
        /// </summary>
        private static void Init()
        {
            // Detaching from the previous LotteryManager first keeps a rerun of Init from leaving
            // handlers on the manager it is about to replace.
            if (LotteryManager != null)
            {
                LotteryManager.CurrentLotteryInfoChanged -= LotteryManager_CurrentLotteryInfoChanged;
                LotteryManager.CurrentPlayTypeChanged -= LotteryManager_CurrentPlayTypeChanged;
            }

            string myDocument = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Builds Documents\<company resource>\<app resource>\ with a trailing backslash, which
            // UserFolderPath and the settings paths rely on.
            var appPath = myDocument + @"\" + Properties.Resources.CompanyInnerName + @"\" + Properties.Resources.AppInnerName + @"\";
            if (!Directory.Exists(appPath))
            {
                Directory.CreateDirectory(appPath);
            }

            AppFolderPath = appPath;
            // App-wide settings, separate from the per-user file opened when UserInfo is set.
            AppSettings = new SettingManager(AppFolderPath + "Settings.xml", true);

            IsPro = Convert.ToBoolean(Properties.Resources.IsProApp);

            ServiceEncoding = Encoding.UTF8;
            ServiceID = Properties.Resources.ServiceID;
            IndexServiceUrl = Properties.Resources.IndexServiceUrl;
            // Resource texts are parsed here; a non-numeric or non-boolean value throws during
            // static initialization.
            AppTimerTickInterval = Convert.ToInt32(Properties.Resources.AppTimerTickInterval);

            InitGlobalLotteryInfo();

            // Handlers are attached only after InitGlobalLotteryInfo has set the default lottery
            // and play type, so those first assignments do not write to UserSettings, which may
            // still be null.
            if (LotteryManager != null)
            {
                LotteryManager.CurrentLotteryInfoChanged += LotteryManager_CurrentLotteryInfoChanged;
                LotteryManager.CurrentPlayTypeChanged += LotteryManager_CurrentPlayTypeChanged;
            }
        }

        private static void LotteryManager_CurrentPlayTypeChanged(object sender, ValueChangedEventArgs e)
        {
            // Saves the play type by TypeName under the key that LoadUserSettings reads back.
            UserSettings.SetAttributeValue("CurrentPlayType", LotteryManager.CurrentPlayType.TypeName);
        }

        private static void LotteryManager_CurrentLotteryInfoChanged(object sender, ValueChangedEventArgs e)
        {
            // The lottery is saved by Name, not ID, matching the Name lookup in LoadUserSettings.
            UserSettings.SetAttributeValue("CurrentLotteryType", LotteryManager.CurrentLotteryInfo.Name);
        }

        private static void InitGlobalLotteryInfo()
        {
            // Eight positions; the same list instance is shared by both lotteries below.
            List<LotteryNumberInfo> lotteryNumberInfos = new List<LotteryNumberInfo>(8);
            lotteryNumberInfos.Add(new LotteryNumberInfo("第1位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第2位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第3位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第4位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第5位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第6位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第7位", 20, 1));
            lotteryNumberInfos.Add(new LotteryNumberInfo("第8位", 20, 1));

            List<LotteryInfo> lotteryInfos = new List<LotteryInfo>(1);
            // Per the LotteryInfo constructor: a minimum of 2 term digits, a joined number string
            // length of 2, and term renumbering every 84 terms.
            lotteryInfos.Add(new LotteryInfo("gdklsf", "广东快乐十分", lotteryNumberInfos, 2, 2, 84));
            lotteryInfos.Add(new LotteryInfo("tjklsf", "天津快乐十分", lotteryNumberInfos, 2, 2, 84));

            List<LotteryPlayType> playTypes = new List<LotteryPlayType>();
            // The index array 0 to 7 covers all eight positions of lotteryNumberInfos.
            playTypes.Add(new LotteryPlayType("常规玩法", new int[] { 0, 1, 2, 3, 4, 5, 6, 7 }));

            LotteryManager = new LotteryInfoManager(lotteryInfos, playTypes);
            // The data limit comes from the resources; CheckAppState sends it to the server as
            // DataCount.
            DataManager = new LotteryDataSourceManager(Convert.ToInt32(Properties.Resources.MaxDataCount));
            // The first lottery and the only play type become the defaults, before Init attaches
            // the change handlers.
            LotteryManager.CurrentLotteryInfo = lotteryInfos[0];
            LotteryManager.CurrentPlayType = playTypes[0];
        }

        /// <summary>
        /// 显示更新说明
        /// </summary>
        public static void ShowUpdateNote()
        {
            // Modal and owned by the current main window, so that window is blocked until this one
            // closes.
            UpdateNoteWindow win = new UpdateNoteWindow();
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }
        #endregion
    }
}
