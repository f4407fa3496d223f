/*
 * Holds the application-wide state. The constructor reads names, version, URLs, sales levels and
 * lottery definitions from the XML that the abstract AppConfig supplies. User-changeable values,
 * such as the service address, sound tips and the chosen lottery, load lazily from Settings.xml
 * under the user's documents folder and are written back when changed. One instance is registered
 * with SetCurrentApplication and reached statically through Current. Login and Logoff swap
 * CurrentClient, rebuild AppFullName from the client's service level, then call the derived
 * OnLogin or OnLogoff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using ZalvaNex.Security;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// The base constructor calls AppConfig and SetAppOtherInfo virtually. Those overrides
    /// therefore run before any derived constructor body and must not depend on fields that body
    /// sets.
    /// </summary>
    public abstract class CoreApp {
        private string _serviceUrl;
        private string _serviceIP;
        private SettingManager _appSettings;
        private bool? _enableSoundTip;
        private LotteryInfo _currentLotteryInfo;

        /// <summary>
        /// Both busy events carry an object[] of {id, message, tag} inside RGBEventArgs, built by
        /// RaiseBeginBusy and RaiseEndBusy.
        /// </summary>
        public event EventHandler<RGBEventArgs> BeginBusy;
        public event EventHandler<RGBEventArgs> EndBusy;
        /// <summary>
        /// Raised by the CurrentLotteryInfo setter, with the new value first and the previous
        /// cached value second.
        /// </summary>
        public event EventHandler<RGBValueChangedEventArgs> CurrentLotteryInfoChanged;

        /// <summary>
        /// Every element the constructor reads with .Value must exist, or construction fails with
        /// NullReferenceException; Remarks is the only optional element.
        /// </summary>
        public abstract XElement AppConfig { get; }

        protected abstract void OnLogin(CoreClient newClient);
        protected abstract void OnLogoff();
        public abstract void Quit();
        public abstract void Invoke(Delegate action);
        public abstract void ShowMessage(string message);
        public abstract void PlayStartSound();
        public abstract void PlayNewNumbersSound();
        public abstract void PlayAlarmSound();
        public abstract void PlayDingdongSound();
        public abstract void ShowUpdateNote();

        public string AppName { get; private set; }
        public string AppFullName { get; protected set; }
        public string AppInnerName { get; private set; }
        public string AppBrand { get; private set; }
        public string CompanyName { get; private set; }
        public Version AppVersion { get; private set; }
        public DateTime AppUpdateDate { get; private set; }

        public string UpdateUrl { get; private set; }
        public string CompanyUrl { get; private set; }
        public string ProductUrl { get; private set; }
        public string RegisterUrl { get; private set; }
        public string ResetPwdUrl { get; private set; }
        public string ChangePwdUrl { get; private set; }
        public string BuyUrl { get; private set; }
        public string ContactUrl { get; private set; }
        public string ContactQQ { get; set; }
        public string ContactQQUrl { get; set; }
        public string SoftListUrl { get; private set; }
        public string SoftListName { get; private set; }
        public string NewsUrl { get; set; }
        public double NewsHeight { get; set; }
        public double NewsWidth { get; set; }
        public string Remarks { get; private set; }
        public CoreClient CurrentClient { get; private set; }
        public string ServiceID { get; private set; }
        public string IndexServiceUrl { get; private set; }
        public virtual Encoding ServiceEncoding {
            get {
                return Encoding.UTF8;
            }
        }
        public virtual string ConfigRootPath { get; protected set; }
        public virtual int AppTimerTickInterval {
            get {
                return 10;
            }
        }

        public Dictionary<int, string> AllSoftLevels { get; private set; }
        public bool AllowTry { get; private set; }

        public static CoreApp Current { get; private set; }
        public static LotteryApp CurApp { get { return Current as LotteryApp; } }

        /// <summary>
        /// Allows exactly one assignment: any later call throws, even with the same instance. A
        /// first call with null leaves Current null and still open to assignment.
        /// </summary>
        public static void SetCurrentApplication(CoreApp app) {
            if (CoreApp.Current != null) {
                throw new Exception("当前应用对象只能赋值一次！");
            }
            CoreApp.Current = app;
        }

        /// <summary>
        /// AppName and AppVersion are read before AppFullName is built from them. ConfigRootPath is
        /// set near the end, so AppSettings, which needs it, is unavailable during the earlier
        /// steps.
        /// </summary>
        public CoreApp() {
            //获取各属性
            this.AppName = this.AppConfig.Element("AppName").Value;
            this.AppVersion = Version.Parse(this.AppConfig.Element("AppVersion").Value);
            this.AppFullName = this.AppName + " " + this.AppVersion.ToString();
            this.AppInnerName = this.AppConfig.Element("AppInnerName").Value;
            this.AppUpdateDate = Convert.ToDateTime(this.AppConfig.Element("AppUpdateDate").Value);
            this.AppBrand = this.AppConfig.Element("AppBrand").Value;
            this.CompanyName = this.AppConfig.Element("CompanyName").Value;

            this.CompanyUrl = this.AppConfig.Element("CompanyUrl").Value;
            this.ProductUrl = this.AppConfig.Element("ProductUrl").Value;
            this.BuyUrl = this.AppConfig.Element("BuyUrl").Value;
            this.RegisterUrl = this.AppConfig.Element("RegisterUrl").Value;
            this.ResetPwdUrl = this.AppConfig.Element("ResetPwdUrl").Value;
            this.ChangePwdUrl = this.AppConfig.Element("ChangePwdUrl").Value;
            this.ContactUrl = this.AppConfig.Element("ContactUrl").Value;
            this.SoftListUrl = this.AppConfig.Element("SoftListUrl").Value;
            this.SoftListName = this.AppConfig.Element("SoftListName").Value;
            this.UpdateUrl = this.AppConfig.Element("UpdateUrl").Value;
            this.ServiceID = this.AppConfig.Element("ServiceID").Value;
            this.IndexServiceUrl = this.AppConfig.Element("IndexServiceUrl").Value;
            this.ContactQQ = this.AppConfig.Element("ContactQQ").Value;
            // Built once from the configured number; assigning ContactQQ later does not rebuild
            // this URL.
            this.ContactQQUrl = "http://wpa.qq.com/msgrd?v=3&uin=" + this.ContactQQ + "&site=qq&menu=yes";

            // Convert.ToBoolean accepts True or False in any letter case and throws
            // FormatException on other text.
            this.AllowTry = Convert.ToBoolean(this.AppConfig.Element("AllowTry").Value);
            XElement el = this.AppConfig.Element("Remarks");
            if (el != null) {
                this.Remarks = el.Value;
            }

            this.AllSoftLevels = this.InitAllSoftLevels();
            this.AllLotteryInfos = this.InitLotteryInfos();

            // Joins the personal folder, CompanyInnerName and AppInnerName, ending with a
            // backslash that AppSettings relies on when it appends Settings.xml.
            this.ConfigRootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + this.AppConfig.Element("CompanyInnerName").Value + "\\" + this.AppInnerName + "\\";

            this.SetAppOtherInfo();
        }

        protected virtual void SetAppOtherInfo() {
        }

        /// <summary>
        /// Maps each Level's ID attribute to its Name. A repeated ID throws ArgumentException, and
        /// an empty SoftLevels element yields an empty map, which makes Login's Min() throw
        /// InvalidOperationException.
        /// </summary>
        protected Dictionary<int, string> InitAllSoftLevels() {
            Dictionary<int, string> temp = new Dictionary<int, string>();
            foreach (var item in this.AppConfig.Element("SoftLevels").Elements("Level")) {
                temp.Add(Convert.ToInt32(item.Attribute("ID").Value), item.Attribute("Name").Value);
            }
            return temp;
        }

        /// <summary>
        /// Ignored while a client is already logged in, so switching clients needs Logoff first.
        /// InitClient runs before ServiceState is read.
        /// </summary>
        public void Login(CoreClient newClient) {
            if (this.CurrentClient == null) {
                this.CurrentClient = newClient;
                this.CurrentClient.InitClient();

                int min = this.AllSoftLevels.Keys.Min();
                int max = this.AllSoftLevels.Keys.Max();
                // ServiceState is clamped into the configured key range: with levels {0, 1, 2}, a
                // state of 5 becomes 2 and -1 becomes 0. A state inside the range that is not a
                // key, such as 1 with levels {0, 2}, falls to the else branch and gives the name
                // without a level.
                int ss = this.CurrentClient.ServiceState < min ? min : this.CurrentClient.ServiceState;
                ss = ss > max ? max : ss;
                if (this.AllSoftLevels.ContainsKey(ss)) {
                    if (!string.IsNullOrWhiteSpace(this.AllSoftLevels[ss])) {
                        this.AppFullName = this.AppName + " " + this.AllSoftLevels[ss] + " " + this.AppVersion.ToString();
                    } else {
                        this.AppFullName = this.AppName + " " + this.AppVersion.ToString();
                    }
                } else {
                    this.AppFullName = this.AppName + " " + this.AppVersion.ToString();
                }
                // OnLogin runs last, so derived code sees the new CurrentClient and the updated
                // AppFullName.
                this.OnLogin(newClient);
            }
        }

        /// <summary>
        /// A no-op when nobody is logged in. The client is released before the reference is
        /// dropped, and OnLogoff sees CurrentClient already null.
        /// </summary>
        public void Logoff() {
            if (this.CurrentClient != null) {
                this.CurrentClient.Release();
                this.CurrentClient = null;
                this.AppFullName = this.AppName + " " + this.AppVersion.ToString();
                this.OnLogoff();
            }
        }

        /// <summary>
        /// Read once from the ServiceUrl attribute with an empty-string default, so the cache is
        /// non-null after the first get; the setter writes through only on change. Both accessors
        /// need AppSettings, which exists only once ConfigRootPath is non-empty. ServiceIP follows
        /// the same pattern.
        /// </summary>
        public string ServiceUrl {
            get {
                if (this._serviceUrl == null) {
                    this._serviceUrl = this.AppSettings.GetAttributeValue<string>("ServiceUrl", "");
                }
                return this._serviceUrl;
            }
            set {
                if (this._serviceUrl == value) {
                    return;
                }
                this._serviceUrl = value;
                this.AppSettings.SetAttributeValue("ServiceUrl", value);
            }
        }
        public string ServiceIP {
            get {
                if (this._serviceIP == null) {
                    this._serviceIP = this.AppSettings.GetAttributeValue<string>("ServiceIP", "");
                }
                return this._serviceIP;
            }
            set {
                if (this._serviceIP == value) {
                    return;
                }
                this._serviceIP = value;
                this.AppSettings.SetAttributeValue("ServiceIP", value);
            }
        }

        public string ActualServiceUrl { get; set; }

        /// <summary>
        /// Created on first access and then reused. Returns null while ConfigRootPath is null or
        /// empty, as during the early part of the constructor.
        /// </summary>
        public SettingManager AppSettings {
            get {
                if (this._appSettings == null && !string.IsNullOrEmpty(this.ConfigRootPath)) {
                    this._appSettings = new SettingManager(this.ConfigRootPath + "Settings.xml", true);
                }
                return this._appSettings;
            }
        }
        /// <summary>
        /// Defaults to true when the attribute is absent and is saved as the text of bool.ToString,
        /// True or False.
        /// </summary>
        public bool EnableSoundTip {
            get {
                if (!this._enableSoundTip.HasValue) {
                    this._enableSoundTip = this.AppSettings.GetAttributeValue<bool>("EnableSoundTip", true);
                }
                return this._enableSoundTip.Value;
            }
            set {
                // This compares a bool? with a bool. If the setter runs before any get, the null
                // cache differs from the value, so the value is saved in that case.
                if (this._enableSoundTip == value) {
                    return;
                }
                this._enableSoundTip = value;
                this.AppSettings.SetAttributeValue("EnableSoundTip", value.ToString());
            }
        }

        /// <summary>
        /// A single flag rather than a counter: two RaiseBeginBusy calls followed by one
        /// RaiseEndBusy leave it false.
        /// </summary>
        public bool IsBusy { get; private set; }

        public List<LotteryInfo> AllLotteryInfos { get; private set; }
        /// <summary>
        /// Returns null if the lottery list was not built. A blank saved name selects the first
        /// entry, which throws ArgumentOutOfRangeException on an empty list. A saved name that
        /// matches nothing leaves the cache null, so the lookup repeats on every get and returns
        /// null.
        /// </summary>
        public LotteryInfo CurrentLotteryInfo {
            get {
                if (this.AllLotteryInfos == null) {
                    return null;
                }
                if (this._currentLotteryInfo == null) {
                    string name = this.AppSettings.GetAttributeValue<string>("CurrentLotteryInfo", "");
                    if (!string.IsNullOrWhiteSpace(name)) {
                        this._currentLotteryInfo = this.AllLotteryInfos.FirstOrDefault(x => x.Name == name);
                    } else {
                        this._currentLotteryInfo = this.AllLotteryInfos[0];
                    }
                }
                return this._currentLotteryInfo;
            }
            set {
                if (this._currentLotteryInfo == value) {
                    return;
                }
                // oldValue is the cache, not the saved setting, so if the getter was never called
                // the event reports null as the old value.
                var oldValue = this._currentLotteryInfo;
                this._currentLotteryInfo = value;
                // Stored by Name, with an empty string for null, which the getter later treats as
                // a request for the first entry.
                this.AppSettings.SetAttributeValue("CurrentLotteryInfo", value == null ? "" : value.Name);
                if (this.CurrentLotteryInfoChanged != null) {
                    this.CurrentLotteryInfoChanged(this, new RGBValueChangedEventArgs(value, oldValue));
                }
            }
        }

        /// <summary>
        /// Flattens every Group's NumberInfo elements into one list and maps each group name to its
        /// positions in that list: a group A with two numbers and a group B with three give A to
        /// [0, 1] and B to [2, 3, 4]. The same list, map and arrangement are passed to every
        /// LotteryInfo.
        /// </summary>
        private List<LotteryInfo> InitLotteryInfos() {
            Dictionary<string, List<int>> allNumberGroup = new Dictionary<string, List<int>>();
            List<LotteryNumberInfo> allNumbers = new List<LotteryNumberInfo>();
            foreach (var xml in this.AppConfig.Element("LotteryInfos").Element("NumberInfos").Elements("Group")) {
                List<int> indexs = new List<int>();
                foreach (XElement el in xml.Elements("NumberInfo")) {
                    indexs.Add(allNumbers.Count);
                    allNumbers.Add(new LotteryNumberInfo(el.Attribute("Name").Value, Convert.ToInt32(el.Attribute("MaxValue").Value), Convert.ToInt32(el.Attribute("MinValue").Value)));
                }
                allNumberGroup.Add(xml.Attribute("Name").Value, indexs);
            }

            //默认为可重复排列
            LotteryArrangement la = LotteryArrangement.RepeatPermutation;
            XAttribute xa = this.AppConfig.Element("LotteryInfos").Element("NumberInfos").Attribute("Arrangement");
            if (xa != null) {
                la = (LotteryArrangement)Convert.ToInt32(xa.Value);
            }
            List<LotteryInfo> allLotteries = new List<LotteryInfo>(); ;
            foreach (var xml in this.AppConfig.Element("LotteryInfos").Elements("LotteryInfo")) {
                LotteryInfo lotteryInfo = null;
                // A missing TermClycle becomes int.MaxValue and a missing TermFormat becomes 0.
                // ID, Name, MinTermStringLen and NumberStringLen are required.
                int clycle = int.MaxValue;
                xa = xml.Attribute("TermClycle");
                if (xa != null) {
                    clycle = Convert.ToInt32(xa.Value);
                }
                int tf = 0;
                xa = xml.Attribute("TermFormat");
                if (xa != null) {
                    tf = Convert.ToInt32(xa.Value);
                }
                lotteryInfo = new LotteryInfo(xml.Attribute("ID").Value, xml.Attribute("Name").Value, allNumbers, allNumberGroup, la, Convert.ToInt32(xml.Attribute("MinTermStringLen").Value), Convert.ToInt32(xml.Attribute("NumberStringLen").Value), clycle, tf, new object[0]);

                allLotteries.Add(lotteryInfo);
            }

            return allLotteries;
        }

        /// <summary>
        /// Handlers run while the lock on this instance is held, so a begin and an end raised on
        /// different threads are delivered one at a time.
        /// </summary>
        public void RaiseBeginBusy(object sender, int id = 0, string message = "请稍候...", object tag = null) {
            lock (this) {
                this.IsBusy = true;
                if (this.BeginBusy != null) {
                    this.BeginBusy(sender, new RGBEventArgs(new object[] { id, message, tag }));
                }
            }
        }

        public void RaiseEndBusy(object sender, int id = 0, string message = null, object tag = null) {
            lock (this) {
                this.IsBusy = false;
                if (this.EndBusy != null) {
                    this.EndBusy(sender, new RGBEventArgs(new object[] { id, message, tag }));
                }
            }
        }
    }

    /// <summary>
    /// T is the concrete application type and K the client type used by the typed accessors; V is
    /// whatever InitExtendProperties builds from the config.
    /// </summary>
    public abstract class CoreApp<T, K, V> : CoreApp
        where T : CoreApp
        where K : CoreClient {
        public static T CurApp {
            get {
                return CoreApp.Current as T;
            }
        }

        public K CurClient {
            get {
                return this.CurrentClient as K;
            }
        }

        public V ExtendProperties { get; private set; }

        /// <summary>
        /// Runs after the whole base constructor, so ExtendProperties is still unset while
        /// SetAppOtherInfo executes.
        /// </summary>
        public CoreApp() {
            this.ExtendProperties = this.InitExtendProperties(this.AppConfig);
        }

        protected abstract V InitExtendProperties(XElement config);
    }
}
