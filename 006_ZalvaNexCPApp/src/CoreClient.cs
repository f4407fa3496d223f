/*
 * Keeps the state of one logged-in user of a lottery application and polls a server for new draw
 * data and plan data. The user must be set before InitClient runs, and InitClient may run only
 * once. It builds the user-wide and per-lottery setting managers from folders under the config
 * root. It gets the data and norm managers from the derived class, loads data, and starts a timer.
 * Each tick, and each Update call, goes through CheckAppState, which builds a signed query and
 * downloads the reply asynchronously. client_DownloadStringCompleted imports newer terms, passes
 * plan XML to the plan managers and reports through the optional callback. The settings properties
 * read lazily from the setting managers and write back only when the value changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ZalvaNex.DataEngine;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 代表一个用户客户端对象。此类型为抽象类，不可实例化。
    /// </summary>
    public abstract class CoreClient
    {
        private UserExtendInfo _userInfo;
        /// <summary>
        /// Cached stored app version, read on the first IsFirstLogin access.
        /// </summary>
        private Version _localAppVersion;
        /// <summary>
        /// Nullable so that null means "not yet read from settings", which lets a cached false be
        /// told apart from an unread value.
        /// </summary>
        private bool? _isAlarmMonitored;
        private bool? _autoUpdateData;
        
        /// <summary>
        /// These split caches stay null until their getters first read the lottery settings.
        /// </summary>
        private string _zhSplit;
        private string _zfhSplit;
        private string _fhSplit;
        private string _zhixuanSplit;
        private string _themeColor;

        /// <summary>
        /// Set to null by Release; ClientTimerTick checks this to skip ticks after release.
        /// </summary>
        private System.Threading.Timer _clientTimer;

        /// <summary>
        /// 初始化 ZalvaNex.CP.App.CoreClient 类的新实例。
        /// </summary>
        /// <param name="clientTimerTickInterval">指定客户端定时器的时钟间隔，单位秒。</param>
        public CoreClient(int clientTimerTickInterval)
        {
            // The interval is in seconds and is used as both the first delay and the period of the
            // timer in InitClient.
            this.ClientTimerTickInterval = clientTimerTickInterval;
            // Created here so the list is never null; nothing in this class adds to it.
            this.ServiceDisablePermissions = new List<string>();
        }

        #region Event

        /// <summary>
        /// 当提醒设置（IsAlarmMonitored）更改时发生。
        /// </summary>
        public event EventHandler<RGBEventArgs> AlarmSettingChanged;

        #endregion

        #region Base properties

        /// <summary>
        /// 获取客户端定时器的时钟间隔，单位秒
        /// </summary>
        public int ClientTimerTickInterval { get; private set; }
        
        /// <summary>
        /// 获取或设置此应用程序会话的唯一标识符。
        /// </summary>
        public string SessionID { get; set; }
        /// <summary>
        /// 获取或设置此应用程序会话的安全校验码。
        /// </summary>
        public string SessionCode { get; set; }

        /// <summary>
        /// 获取或设置服务终端状态。小于0表示终端处于未授权状态，大于或等于0表示批准服务终端提供所对应的服务。
        /// </summary>
        public int ServiceState { get; set; }
        /// <summary>
        /// 获取或设置服务终端依赖的终端。
        /// </summary>
        public string ServiceParent { get; set; }
        /// <summary>
        /// 获取禁用权限列表。
        /// </summary>
        public List<String> ServiceDisablePermissions { get; private set; }
        /// <summary>
        /// 获取或设置此客户端对象所代表的用户信息。
        /// </summary>
        public UserExtendInfo UserInfo
        {
            get { return this._userInfo; }
            set
            {
                this._userInfo = value;
            }
        }
        /// <summary>
        /// 获取软件用户设置管理对象。
        /// </summary>
        public SettingManager UserSettings { get; private set; }
        /// <summary>
        /// 获取当前类别的用户设置管理对象。
        /// </summary>
        public SettingManager UserLotterySettings { get; private set; }
        
        /// <summary>
        /// 获取彩经校工具管理器。
        /// </summary>
        public CoreNormManager NormManager { get; private set; }
        /// <summary>
        /// 获取彩票数据管理器。
        /// </summary>
        public LotteryDataSourceManager DataManager { get; private set; }
        /// <summary>
        /// 获取云端计划管理器。
        /// </summary>
        public LotteryCloudPlanManager CloudPlanManager { get; private set; }
        /// <summary>
        /// 获取当期专用计划管理器。
        /// </summary>
        public LotteryTermPlanManager TermPlanManager { get; private set; }
        /// <summary>
        /// 获取或设置当期专用信息。
        /// </summary>
        public XElement TermInfo { get; set; }
        /// <summary>
        /// 获取或设置当期订阅数。
        /// </summary>
        public int TermSubUserCount { get; set; }
        /// <summary>
        /// 获取群发文案格式管理器。
        /// </summary>
        public PlanQunFaFormat PlanQunFaFormatManager { get; private set; }
        
        /// <summary>
        /// 获取当前用户帐户的数据所在的文件夹的绝对路径，结尾带反斜杠。如果尚未登录，则返回空值。
        /// </summary>
        public string UserFolderPath
        {
            get
            {
                // With no user, no folder is created and callers get null.
                if (UserInfo == null)
                    return null;
                // The user name is appended directly to ConfigRootPath, so the result is a
                // subfolder only if ConfigRootPath ends with a separator. Every read creates the
                // folder if it is missing.
                string path = CoreApp.Current.ConfigRootPath + UserInfo.UserName + "\\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// 获取当前彩营销引擎使用的类型的数据所在的文件夹的绝对路径，结尾带反斜杠。如果尚未登录，则返回空值。
        /// </summary>
        public string UserLotteryFolderPath
        {
            get
            {
                if (UserFolderPath == null)
                    return null;
                // The lottery name is appended as a subfolder of the user folder. For example,
                // user "a" and lottery "X" give root + "a\X\", and both levels are created on
                // demand.
                string path = UserFolderPath + CoreApp.Current.CurrentLotteryInfo.Name + "\\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        #endregion

        #region Personal Settings
        
        /// <summary>
        /// 获取一个值，指示此核心对象是否首次登录。
        /// </summary>
        public bool IsFirstLogin
        {
            get
            {
                if (this._localAppVersion == null)
                    this._localAppVersion = this.UserLotterySettings.GetAttributeValue<string>("LocalAppVersion", "0").GetVersion();
                // When the stored version is older, reading this property writes the current app
                // version into the lottery settings as a side effect.
                if (this._localAppVersion < CoreApp.Current.AppVersion)
                {
                    this.UserLotterySettings.SetAttributeValue("LocalAppVersion", CoreApp.Current.AppVersion.ToString());
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 获取或设置一个值，指示是否监视彩票的报警类型。
        /// </summary>
        public bool IsAlarmMonitored
        {
            get
            {
                if (this._isAlarmMonitored == null)
                {
                    // A missing key defaults to true.
                    this._isAlarmMonitored = this.UserLotterySettings.GetAttributeValue<bool>("IsAlarmMonitored", true);
                }
                return this._isAlarmMonitored.Value;
            }
            set
            {
                // While the cache is still null the comparison is false, so the first assignment
                // always persists the value and raises the event.
                if (this._isAlarmMonitored == value)
                    return;
                this._isAlarmMonitored = value;
                this.UserLotterySettings.SetAttributeValue("IsAlarmMonitored", value.ToString());
                // The event is raised only after a real change has been stored.
                this.RaiseAlarmSettingChanged(new RGBEventArgs());
            }
        }
        /// <summary>
        /// 获取或设置一个值，指示是否自动更新彩票数据。
        /// </summary>
        public bool AutoUpdateData
        {
            get
            {
                if (this._autoUpdateData == null)
                {
                    this._autoUpdateData = this.UserLotterySettings.GetAttributeValue<bool>("AutoUpdateData", true);
                }
                return this._autoUpdateData.Value;
            }
            set
            {
                if (this._autoUpdateData == value)
                    return;
                this._autoUpdateData = value;
                // Unlike IsAlarmMonitored, changing this raises no event. CheckAppState reads it
                // on every request to decide whether to ask for data.
                this.UserLotterySettings.SetAttributeValue("AutoUpdateData", value.ToString());
            }
        }

        /// <summary>
        /// 获取或设置组号部分的分隔符。
        /// </summary>
        public string ZHSplit
        {
            get
            {
                if (this._zhSplit == null)
                {
                    // The default depends on the number width: NumberStringLen 2 gives " ", and
                    // NumberStringLen 1 gives "".
                    this._zhSplit = this.UserLotterySettings.GetAttributeValue<string>("ZHSplit", CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
                }
                return this._zhSplit;
            }
            set
            {
                if (this._zhSplit == value)
                    return;
                this._zhSplit = value;
                // The value is saved to the per-lottery settings, so each lottery type keeps its
                // own separator.
                this.UserLotterySettings.SetAttributeValue("ZHSplit", value);
            }
        }
        
        /// <summary>
        /// 获取或设置直选复式部分的分隔符。
        /// </summary>
        public string ZFHSplit
        {
            get
            {
                if (this._zfhSplit == null)
                {
                    // The default is "+" for every lottery type.
                    this._zfhSplit = this.UserLotterySettings.GetAttributeValue<string>("ZFHSplit", "+");
                }
                return this._zfhSplit;
            }
            set
            {
                if (this._zfhSplit == value)
                    return;
                this._zfhSplit = value;
                this.UserLotterySettings.SetAttributeValue("ZFHSplit", value);
            }
        }
        /// <summary>
        /// 获取或设置复选部分的分隔符。
        /// </summary>
        public string FHSplit
        {
            get
            {
                if (this._fhSplit == null)
                {
                    // The default follows the same width rule as ZHSplit.
                    this._fhSplit = this.UserLotterySettings.GetAttributeValue<string>("FHSplit", CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "");
                }
                return this._fhSplit;
            }
            set
            {
                if (this._fhSplit == value)
                    return;
                this._fhSplit = value;
                this.UserLotterySettings.SetAttributeValue("FHSplit", value);
            }
        }
        /// <summary>
        /// 获取或设置定位振选部分的分隔符。
        /// </summary>
        public string ZhiXuanSplit
        {
            get
            {
                if (this._zhixuanSplit == null)
                {
                    // The default " - " includes the surrounding spaces.
                    this._zhixuanSplit = this.UserLotterySettings.GetAttributeValue<string>("ZhiXuanSplit", " - ");
                }
                return this._zhixuanSplit;
            }
            set
            {
                if (this._zhixuanSplit == value)
                    return;
                this._zhixuanSplit = value;
                this.UserLotterySettings.SetAttributeValue("ZhiXuanSplit", value);
            }
        }
        
        /// <summary>
        /// 获取或设置IM工具的软件主题色
        /// </summary>
        public string ThemeColor
        {
            get
            {
                if (this._themeColor == null)
                {
                    // The value is stored in the user-wide settings instead of the lottery
                    // settings, so it is shared across lottery types.
                    this._themeColor = this.UserSettings.GetAttributeValue<string>("ThemeColor", "");
                }
                return this._themeColor;
            }
            set
            {
                if (this._themeColor == value)
                    return;
                this._themeColor = value;
                this.UserSettings.SetAttributeValue("ThemeColor", value);
            }
        }



        #endregion
        
        #region 初始化

        /// <summary>
        /// 初始化客户端对象。
        /// </summary>
        internal void InitClient()
        {
            // UserSettings is the first thing assigned below, so it serves as the "already
            // initialized" flag. Release does not clear it, so a released instance cannot be
            // initialized again.
            if (UserSettings != null)
                throw new Exception("客户对象实例只能初始化一次！");
            //载入设置
            this.UserSettings = new SettingManager(UserFolderPath + (ServiceState >= 0 ? "\\Settings.xml" : "\\Demo_Settings.xml"), true);
            this.UserLotterySettings = new SettingManager(UserLotteryFolderPath + (ServiceState >= 0 ? "\\Settings.xml" : "\\Demo_Settings.xml"), true);
            //初始化数据管理器
            this.DataManager = CreateDataSourceManager();
            this.DataManager.LoadData();
            //初始化计划管理器
            this.CloudPlanManager = new LotteryCloudPlanManager();
            this.TermPlanManager = new LotteryTermPlanManager();
            //初始化群发文案格式管理器
            this.PlanQunFaFormatManager = new PlanQunFaFormat();
            //初始化彩经校工具管理器
            this.NormManager = CreateNormManager();
            //设置其它信息
            SetClientOtherInfo();

            // The first tick comes one interval after initialization, and later ticks repeat at
            // the same interval. An interval of 0 fires once immediately, and a negative interval
            // makes the Timer constructor throw. Ticks run on thread-pool threads.
            this._clientTimer = new System.Threading.Timer(ClientTimerTick, null,
                TimeSpan.FromSeconds(Convert.ToInt32(this.ClientTimerTickInterval)),
                TimeSpan.FromSeconds(Convert.ToInt32(this.ClientTimerTickInterval)));
        }

        /// <summary>
        /// 由派生类重写，用于设置客户对象的其它信息。
        /// </summary>
        protected virtual void SetClientOtherInfo()
        {
        }

        /// <summary>
        /// 释放客户端资源。
        /// </summary>
        internal void Release()
        {
            //释放客户端定时器
            if (this._clientTimer != null)
            {
                // The timer is disposed and the field is nulled, so a tick that is already queued
                // returns at the null check in ClientTimerTick.
                this._clientTimer.Dispose();
                this._clientTimer = null;
            }

            // Only these four managers are dropped. TermPlanManager and both setting managers keep
            // their references.
            this.DataManager = null;
            this.CloudPlanManager = null;
            this.PlanQunFaFormatManager = null;
            this.NormManager = null;
        }

        #endregion

        #region Share

        /// <summary>
        /// 分享计划的页面地址。
        /// </summary>
        public string _shareUrlBase = "";
        /// <summary>
        /// 设置分享链接的基础URL，如果不需要发送网页链接，可跳过此步骤。
        /// </summary>
        public void SetShareUrlBase(string urlBase)
        {
            // The value is stored as given. GetShareUrl appends "?" directly, so the base must not
            // already contain a query string.
            _shareUrlBase = urlBase;
        }
        /// <summary>
        /// 获取当前登录用户的分享链接。如果为空或空字符串，则使用当前用户的安全码。
        /// </summary>
        /// <param name="safeCode">安全码。用于减少安全码的重新查询。</param>
        public string GetShareUrl(string safeCode = null)
        {
            // With base "B", user "u" and lottery ID "1", the result is "B?u=u&t=1&s=" followed by
            // the ten-character code. The values are not URL-encoded, and UserInfo must be set.
            return String.Format(@"{0}?u={1}&t={2}&s={3}",
                _shareUrlBase, UserInfo.UserName, CoreApp.Current.CurrentLotteryInfo.ID, GetShareIniCode(safeCode));
        }
        /// <summary>
        /// 获取当前登录用户的分享标识。
        /// 如果未指定安全码，则使用群发文案格式管理器中的安全码，否则直接使用指定的安全码。
        /// </summary>
        /// <param name="safeCode">安全码。用于减少安全码的重新查询。</param>
        public string GetShareIniCode(string safeCode = null)
        {
            // A null, empty or whitespace-only argument falls back to the safe code held by the
            // format manager.
            if (String.IsNullOrWhiteSpace(safeCode))
                safeCode = PlanQunFaFormatManager.WebSafeCode;
            // The user name, lottery ID and safe code are concatenated and hashed with EncryptMD5.
            // The hash is lowercased and cut to its first 10 characters, so the same inputs always
            // give the same identifier.
            return (UserInfo.UserName + CoreApp.Current.CurrentLotteryInfo.ID + safeCode).EncryptMD5().ToLower().Substring(0, 10);
        }

        #endregion

        #region Update

        /// <summary>
        /// 当客户端服务器接口发生错误时由框架触发。
        /// </summary>
        public static event EventHandler<RGBEventArgs> ServiceError;
        
        /// <summary>
        /// 更新彩票数据。
        /// </summary>
        public void UpdateData(Action<ObjectResult> callback = null)
        {
            // Quest type 1 forces the data parameters into the request even when AutoUpdateData is
            // off or the service state is negative. The callback is called later, from the
            // download completion.
            CheckAppState(callback, 1);
        }
        /// <summary>
        /// 更新云端计划。
        /// </summary>
        public void UpdateCloudPlan(Action<ObjectResult> callback = null)
        {
            // Quest type 2 forces the cloud plan parameters, but only when ServiceState is 0 or
            // above.
            CheckAppState(callback, 2);
        }
        /// <summary>
        /// 更新当期计划。
        /// </summary>
        public void UpdateTermPlan(Action<ObjectResult> callback = null)
        {
            // Quest type 3 forces the term plan parameters, but only when ServiceParent is not
            // blank.
            CheckAppState(callback, 3);
        }
        private void OnServiceError(string id, string remarks)
        {
            // The work goes through CoreApp.Current.Invoke because this method is called from the
            // download completion as well as from timer ticks.
            CoreApp.Current.Invoke(new Action(() =>
            {
                // "-3" is the code CheckAppState uses for an expired license. A server Result of
                // "-3" takes the same path: the user is logged off and shown the message, and then
                // the static event is raised with a null sender.
                if (id == "-3")
                {
                    //强制退出登录
                    CoreApp.Current.Logoff();
                    CoreApp.Current.ShowMessage(remarks);
                }

                if (ServiceError != null)
                {
                    ServiceError(null, new RGBEventArgs(id, remarks));
                }
            }));
        }
        private void ClientTimerTick(object stata)
        {
            if (this._clientTimer == null)
                return;
            // Timer ticks pass no callback and quest type 0.
            CheckAppState();
        }

        /// <summary>
        /// 检查应用程序状态
        /// </summary>
        /// <param name="questType">询问类型：0时钟1彩票数据更新2云端计划更新3当期计划更新</param>
        private void CheckAppState(Action<ObjectResult> callback = null, int questType = 0)
        {
            // The expiration is read from the app's current client, not from this instance, and is
            // compared with local time.
            if (CoreApp.Current.CurrentClient.UserInfo.ServiceExpiration != null)
            {
                if (CoreApp.Current.CurrentClient.UserInfo.ServiceExpiration.Value < DateTime.Now)
                {
                    //提示续费
                    OnServiceError("-3", "程序错误：您的软件授权已到期！如需继续使用，请续费。");
                    return;
                }
            }

            string lotteryType = CoreApp.Current.CurrentLotteryInfo.ID;
            // The latest term and count are sent with a data request, so the reply can carry the
            // terms this client lacks.
            string dataId = DataManager.LatestDataTerm.ToString();
            string dataCount = DataManager.MaxDataCount.ToString();

            StringBuilder param = new StringBuilder();
            // The parameter order matters because the signature below covers this exact text. The
            // values are appended without URL encoding.
            param.Append("Action=clock2&").
            Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&").
            Append("SessionID").Append("=").Append(this.SessionID).Append("&").
            Append("Type").Append("=").Append(lotteryType);
            // Data is requested when the client is authorized and auto-update is on, or when the
            // caller forces it with type 1.
            if ((ServiceState >= 0 && AutoUpdateData) || questType == 1)
            {
                param.Append("&Auto_Data_Update=1&DataID=").Append(dataId).Append("&DataCount=").Append(dataCount);
            }
            if (ServiceState >= 0)
            {
                // Cloud plan parameters are added only for authorized clients whose plan state is
                // Norm or Error, or when type 2 forces them.
                if (CloudPlanManager.State == CloudPlanState.Norm || CloudPlanManager.State == CloudPlanState.Error || questType == 2)
                {
                    param.Append("&PlanName=").Append(CloudPlanManager.PlanName);
                    // PDHCode is sent only when it is not blank.
                    if (!String.IsNullOrWhiteSpace(CloudPlanManager.PDHCode))
                        param.Append("&PDHCode=").Append(CloudPlanManager.PDHCode);
                }
            }
            if (!String.IsNullOrWhiteSpace(ServiceParent))
            {
                // Any term plan state other than the enum's default value asks for the term plan,
                // and so does a forced type 3.
                if (TermPlanManager.State != default(TermPlanState) || questType == 3)
                {
                    param.Append("&NeedTermPlan=1");
                    if (!String.IsNullOrWhiteSpace(TermPlanManager.PDHCode))
                        param.Append("&TermPDHCode=").Append(TermPlanManager.PDHCode);
                }
            }
            // A fresh GUID makes each query text, and so each signature, different even when
            // everything else is the same.
            param.Append("&randmoncode=").Append(Guid.NewGuid().ToString());
            // The signature is EncryptSHA256 of the query text followed by SessionCode.
            // SessionCode itself is never sent; only the Sign value derived from it is.
            string code = (param.ToString() + this.SessionCode).EncryptSHA256();
            string url = String.Format(@"{0}?{1}&Sign={2}", CoreApp.Current.ActualServiceUrl, param.ToString(), code);

            //异步下载新数据
            System.Net.WebClient webclient = new System.Net.WebClient();
            webclient.Encoding = CoreApp.Current.ServiceEncoding;
            webclient.DownloadStringCompleted += client_DownloadStringCompleted;
            // The callback and quest type travel in the user state by position: index 0 is the
            // callback and index 1 is the type.
            List<object> userState = new List<object>() { callback, (int)questType };
            // This call returns at once, and the reply is handled in
            // client_DownloadStringCompleted.
            webclient.DownloadStringAsync(new Uri(url, UriKind.Absolute), userState);
        }
        void client_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var userState = e.UserState as List<object>;
            // The cast yields null when no callback was passed, so every use below is
            // null-checked.
            var callback = userState[0] as Action<ObjectResult>;
            var questType = (int)userState[1];

            // A network failure reports Result 0 to the callback and does not raise ServiceError.
            if (e.Error != null)
            {
                if (callback != null)
                    callback(new ObjectResult() { Result = 0, Remarks = "数据更新失败：网络错误！" });
                return;
            }

            #region
            //只要不出错，任何请求都会处理数据，尤其是dataId 和 pdhCode
            //程序只会检查它需要的信息，所以兼容性是比较好的。
            //同时，登录信号中包括了计划的名称，使用这个计划名称就可以和服务器的计划名称保持一致了，
            //因为登录的时候就是用的服务器的计划名称。
            XElement el = null;
            // A parse failure is swallowed, leaving el null, so it is reported as an invalid
            // response below.
            try
            {
                el = XElement.Parse(e.Result);
            }
            catch (System.Xml.XmlException)
            {
            }
            if (el == null || el.Attribute("Result") == null)
            {
                if (callback != null)
                    callback(new ObjectResult() { Result = 0, Remarks = "数据更新失败：服务器响应无效！" });
                return;
            }
            // Any Result other than "1" is passed to the callback as -1 and also sent to
            // OnServiceError with the server's code. The Remark attribute is read without a null
            // check.
            if (el.Attribute("Result").Value != "1")
            {
                if (callback != null)
                    callback(new ObjectResult() { Result = -1, Remarks = "数据更新失败：" + el.Attribute("Remark").Value });
                OnServiceError(el.Attribute("Result").Value, "程序错误：" + el.Attribute("Remark").Value);
                return;
            }

            XElement elData = el.Element("Data");
            // The manager is read once into a local, so a Release that already happened shows up
            // as null and the import is skipped.
            var dataManager = this.DataManager;
            if (elData != null && dataManager != null)
            {
                //获取所有要更新的期号
                var newTerms = elData.Elements().Where(x => Convert.ToInt32(x.Attribute("ID").Value) > dataManager.LatestDataTerm)
                    .OrderBy(y => Convert.ToInt32(y.Attribute("ID").Value)).ToList();
                if (newTerms.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var term in newTerms)
                    {
                        // Each term becomes one line of the form "ID\tCPData\tDate\r\n". Any '|'
                        // in CPData is turned into ',', so "1|2|3" becomes "1,2,3".
                        sb.Append(term.Attribute("ID").Value);
                        sb.Append("\t");
                        sb.Append(term.Attribute("CPData").Value.Replace('|', ','));
                        sb.Append("\t");
                        sb.Append(term.Attribute("Date").Value);
                        sb.Append("\r\n");
                    }

                    // Fields are split on tab, and numbers on comma, pipe or space. The data is
                    // saved, and the sound plays, only when at least one new term was found.
                    dataManager.ImportData(sb.ToString(), new string[] { "\t" }, new string[] { ",", "|", " " }, true);
                    dataManager.SaveData();
                    CoreApp.Current.PlayNewNumbersSound();
                }
            }
            
            var planDataXml = el.Element("PlanData");
            if (planDataXml != null)
            {
                CoreApp.Current.Invoke(new Action(() =>
                {
                    // The update is skipped if the app has switched to another client since the
                    // request was sent.
                    if (CoreApp.Current.CurrentClient != this)
                        return;
                    CloudPlanManager.UpdateCloudPlan(planDataXml);
                }));
            }

            var termPlanDataXml = el.Element("TermPlanData");
            if (termPlanDataXml != null)
            {
                CoreApp.Current.Invoke(new Action(() =>
                {
                    // The same stale-client check applies to the term plan update.
                    if (CoreApp.Current.CurrentClient != this)
                        return;
                    TermPlanManager.UpdateTermPlan(termPlanDataXml);
                }));
            }

            // Success is reported directly from this handler, not through CoreApp.Current.Invoke
            // like the plan updates above.
            if (callback != null)
                callback(new ObjectResult() { Result = 1, Remarks = "" });
            #endregion
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// 派生类应返回彩工具管理器对象。
        /// </summary>
        /// <returns>彩工具管理器对象。</returns>
        protected abstract CoreNormManager CreateNormManager();
        /// <summary>
        /// 派生类应返回彩票数据管理器对象。
        /// </summary>
        /// <returns>彩票数据管理器对象。</returns>
        protected abstract LotteryDataSourceManager CreateDataSourceManager();

        #endregion

        /// <summary>
        /// 处理提醒设置项更改事件。
        /// </summary>
        /// <param name="e">包含事件数据的对象。</param>
        public void RaiseAlarmSettingChanged(RGBEventArgs e)
        {
            // Subscribers receive this client as the sender, and nothing happens when no handler
            // is attached.
            if (AlarmSettingChanged != null)
                AlarmSettingChanged(this, e);
        }
    }
}
