/*
 * Shows the newest draw result, a paged list of cloud plans fetched from the service, and the
 * selected plan's text rendered into an HTML template in a hosted browser. The first Loaded event
 * reads the template and requests page one. The response handler fills the list, recomputes the
 * page count and passes any returned plan data to the plan manager. Clicking a list entry or the
 * refresh button names a new plan and asks the client to update it. Plan-change notifications then
 * re-render the browser, or are deferred while the page is frozen until ApplyChangedGlobalInfo
 * runs.
 */
namespace ZalvaNex.CP.App
{
    using ZalvaNex;
    using ZalvaNex.Controls;
    using ZalvaNex.Security;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;
    using System.Collections.Generic;
    

    public partial class CloudPlanPage : UserControl, INotifyPropertyChanged, IPage
    {
        //配置节点名称
        private const string SETTING_NODE_NAME = "CloudPlanPage";

        //数据成员
        private bool _needUpdateCloudPlanData = false;
        /// <summary>
        /// Set by the first Page_Loaded so later Loaded events do nothing; NotifyChangedGlobalInfo
        /// also drops every notification until it is true.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Used both as the PageSize request value and as the divisor when the page count is
        /// computed from ItemCount.
        /// </summary>
        private int _pageSize = 50;//云端计划列表每页条数
        /// <summary>
        /// Read from disk in Page_Loaded and used by UpdateCloudPlanData as a string.Format
        /// pattern: {0} takes the plan HTML and {1} the CSS colour.
        /// </summary>
        private string _planDataTemplate;//云端计划html模板
        /// <summary>
        /// Stays null until the first successful list response, so only requests made before then
        /// carry the PlanName parameter.
        /// </summary>
        private List<CP.UserDiggInfo> _cloudPlans;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        public CloudPlanPage()
        {
            InitializeComponent();

            this.TextBlock_Contact.Text = "联系客服QQ：" + CoreApp.Current.ContactQQ;
            ShowLatestLotteryNumber();//显示开奖号码
            LoadConfig();

            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);
        }

        /// <summary>
        /// Takes the last entry of the client's data source as the newest draw; an empty source
        /// clears the box.
        /// </summary>
        private void ShowLatestLotteryNumber()
        {
            var datalist = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.DataSource;
            if (datalist.Count == 0)
            {
                this.TextBox_LotteryNumber.Text = "";
                return;
            }
            LotteryData curData = datalist[datalist.Count - 1];

            this.TextBox_LotteryNumber.Text = "期号：" + curData.Term.ToString() + "    开奖号码：" + curData.DataString + "    开奖时间：" + curData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        #region 配置数据加载和保存

        private void LoadConfig()
        {
        }

        #endregion

        #region 加载数据

        private void LoadCloudPlanList()
        {
            WindowsFormsHost_PlanData.Visibility = Visibility.Hidden;
            // The browser host stays hidden and the busy indicator stays up until
            // client_DownloadStringCompleted restores both.
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null); 

            StringBuilder sb = new StringBuilder();
            // PageIndex falls back to 1 when the pager reports 0 or less, so the very first
            // request asks for page one.
            sb.Append("Action=getud&")
             .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
             .Append("SessionID").Append("=").Append(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.SessionID).Append("&")
             .Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID).Append("&")
             .Append("PageIndex").Append("=").Append(this.PageController_CloudPlans.CurrentPage > 0 ? this.PageController_CloudPlans.CurrentPage : 1 ).Append("&")
             .Append("PageSize").Append("=").Append(_pageSize);
            if (_cloudPlans == null)
            {
                sb.Append("&").Append("PlanName").Append("=").Append(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.PlanName);
            }
            // A fresh GUID makes every request URL different, even for the same page.
            sb.Append("&randmoncode=").Append(Guid.NewGuid().ToString());

            // The signature is SHA-256 over the query string followed by SessionCode. SessionCode
            // itself is never sent, and Sign is appended after hashing, so it is not part of the
            // signed text.
            string sign = Cryptography.EncryptSHA256(sb.ToString() + CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.SessionCode);

            string requestUrl = CoreApp.Current.ActualServiceUrl + "?" + sb.ToString() + "&Sign=" + sign;

            WebClient webClient = new WebClient();
            webClient.Encoding = CoreApp.Current.ServiceEncoding;
            webClient.DownloadStringCompleted += client_DownloadStringCompleted;
            // Only the completion handler below processes the result; this method returns straight
            // away.
            webClient.DownloadStringAsync(new Uri(requestUrl, UriKind.Absolute));
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Visibility and busy state are restored before any check, so the error paths below
            // also leave the page usable.
            WindowsFormsHost_PlanData.Visibility = Visibility.Visible;
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);

            if (e.Error != null)
            {
                RGBMessageBox.Show("云端计划列表请求错误！", "网络错误", Window.GetWindow(this), RGBMesType.Error, RGBMesButtons.OK);
                return;
            }
            XElement retXml = XElement.Parse(e.Result);
            // Only a Result attribute of "1" counts as success; otherwise the Remark attribute is
            // shown.
            if (retXml.Attribute("Result").Value != "1")
            {
                RGBMessageBox.Show("云端计划列表请求失败：" + retXml.Attribute("Remark").Value, "系统错误", Window.GetWindow(this), RGBMesType.Error, RGBMesButtons.OK);
                return;
            }

            //显示云端计划列表
            XElement udEles = retXml.Element("UserDiggInfos");
            _cloudPlans = new List<CP.UserDiggInfo>();
            foreach (XElement udEle in udEles.Elements())
            {
                CP.UserDiggInfo udInfo = new CP.UserDiggInfo();
                udInfo.LoadXml(udEle);
                // An empty summary is turned into null.
                if (udInfo.Summary == "") udInfo.Summary = null;
                if (!string.IsNullOrWhiteSpace(udInfo.Title))
                {
                    // Keeps the text after the first dash: "abc-Plan-1" becomes "Plan-1", a title
                    // without a dash is kept, and a blank title becomes the current lottery's
                    // name.
                    int pos = udInfo.Title.IndexOf("-");
                    if (pos != -1) udInfo.Title = udInfo.Title.Substring(pos + 1);
                }
                else
                {
                    udInfo.Title = CoreApp.Current.CurrentLotteryInfo.Name;
                }
                _cloudPlans.Add(udInfo);
            }

            this.NormListPresenter.ItemsSource = _cloudPlans;

            // The handler is detached while PageCount is set, so any PageChanged raised by that
            // assignment cannot start another list request; it is attached again after the branch.
            this.PageController_CloudPlans.PageChanged -= this.PageController_CloudPlans_PageChanged;
            if (udEles.Attribute("ItemCount") != null)
            {
                // A zero ItemCount and a missing ItemCount both show the placeholder text and hide
                // the plan grid.
                if (Convert.ToInt32(udEles.Attribute("ItemCount").Value) == 0)
                {
                    this.PageController_CloudPlans.PageCount = 0;
                    this.TextEditor_PlanData.Visibility = System.Windows.Visibility.Visible;
                    this.Grid_PlanData.Visibility = System.Windows.Visibility.Hidden;
                    this.TextEditor_PlanData.Text = "当前彩种目前还没有任何云端计划。不过马上就要来了哦，敬请期待。";
                }
                else
                {
                    // Ceiling division: 120 items at 50 per page gives 119/50+1 = 3 pages, 100
                    // items gives 99/50+1 = 2, and 1 item gives 1.
                    this.PageController_CloudPlans.PageCount = (Convert.ToInt32(udEles.Attribute("ItemCount").Value) - 1) / _pageSize + 1;
                }
            }
            else
            {
                this.PageController_CloudPlans.PageCount = 0;
                this.TextEditor_PlanData.Visibility = System.Windows.Visibility.Visible;
                this.Grid_PlanData.Visibility = System.Windows.Visibility.Hidden;
                this.TextEditor_PlanData.Text = "当前彩种目前还没有任何云端计划。不过马上就要来了哦，敬请期待。";
            }
            this.PageController_CloudPlans.PageChanged += this.PageController_CloudPlans_PageChanged;

            XElement planEle = retXml.Element("PlanData");
            // The PlanData element is optional; when present it goes to the plan manager.
            if (planEle != null) CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.UpdateCloudPlan(planEle);
        }

        #endregion

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #region 页面事件响应

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded) return;
            _isLoaded = true;

            // The placeholder text is swapped for the plan grid only when ServiceState is zero or
            // more.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState >= 0)
            {
                this.TextEditor_PlanData.Visibility = System.Windows.Visibility.Hidden;
                this.Grid_PlanData.Visibility = System.Windows.Visibility.Visible;
            }

            // The template path is resolved against the application base directory.
            using (StreamReader sr = new StreamReader(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Resources\HtmlTemplate\CloudPlanData.html"))
            {
                _planDataTemplate = sr.ReadToEnd();
            }

            // The list request is sent only after the template has been read.
            LoadCloudPlanList();
        }

        #endregion

        #region 响应全局信息变更事件

        private void OnDataManager_DataSourceChanged()
        {
            ShowLatestLotteryNumber();
        }

        private void OnCloudPlanManager_CloudPlanChanged()
        {
            // While frozen, the change is only recorded; ApplyChangedGlobalInfo renders it later.
            if (this.IsFrozen)
            {
                _needUpdateCloudPlanData = true;
                return;
            }
            UpdateCloudPlanData();
        }

        #endregion

        //更新云端计划
        private void UpdateCloudPlanData()
        {
            try
            {
                this.tbk_CurPlanName.Text = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.PlanTitle;
                string planData = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.PlanData;
                // Encoding runs first so the markup added below is not escaped. Two spaces become
                // two &nbsp; because HTML collapses whitespace.
                planData = WebUtility.HtmlEncode(planData);
                planData = planData.Replace("  ", "&nbsp;&nbsp;");
                // "\r\n" is replaced before the lone "\r" and "\n", so a Windows line break
                // becomes one <br/> instead of two.
                planData = planData.Replace("\r\n", "<br/>");
                planData = planData.Replace("\r", "<br/>");
                planData = planData.Replace("\n", "<br/>");
                // Link replacement runs on the already encoded text, after line breaks have become
                // <br/>.
                planData = StringFormat.ReplaceLinkForHtml(planData, "_blank",
                    CoreApp.Current.AppConfig.Element("TransferUrl").Value,
                    CoreApp.Current.AppInnerName + "_" + CoreApp.Current.CurrentLotteryInfo.ID,
                    "k", "u");
                string cssColor = "";
                SolidColorBrush borderBrush = Application.Current.Resources[RGBGlobalResource.MainBrushKey] as SolidColorBrush;
                if (borderBrush != null)
                {
                    // Builds a CSS colour from the main brush, for example R=255, G=128, B=0 gives
                    // "color:#ff8000;". Without a SolidColorBrush the colour stays empty.
                    cssColor = "color:#" + borderBrush.Color.R.ToString("x2") + borderBrush.Color.G.ToString("x2") + borderBrush.Color.B.ToString("x2") + ";";
                }
                string html = string.Format(this._planDataTemplate, planData, cssColor);
                // Any navigation in progress is stopped before the new document is assigned.
                WebBrowser_PlanData.Stop();
                WebBrowser_PlanData.DocumentText = html;
            }
            catch (Exception err)
            {
                // Any failure while building or showing the HTML is reported in a message box, and
                // the browser keeps its previous content.
                MessageBox.Show(err.Message);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void PageController_CloudPlans_PageChanged(object sender, PageChangedEventArgs e)
        {
            LoadCloudPlanList();
        }

        private void NormListPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CP.UserDiggInfo selectedInfo = this.NormListPresenter.SelectedItem as CP.UserDiggInfo;
            if (selectedInfo == null) return;

            // The selected entry's UserName becomes the new plan name before the update is
            // requested.
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.SetNewCloudPlan(selectedInfo.UserName);
            UpdatePlanData();
        }

        #region 更新云端计划数据

        private void Button_RefreahPlanData_Click(object sender, RoutedEventArgs e)
        {
            // A negative ServiceState opens the purchase dialog modally and sends no update.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 0)
            {
                Window addservicewindow = new ServiceBuyWindow();
                addservicewindow.Owner = Window.GetWindow(this);
                addservicewindow.ShowDialog();
                return;
            }

            // The typed plan name is trimmed before it becomes the new plan.
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.SetNewCloudPlan(this.TextEditor_PlanName.Text.Trim());
            UpdatePlanData();
        }

        private void Button_Contact_Click(object sender, RoutedEventArgs e)
        {
            AppServices.OpenUri(new Uri(CoreApp.Current.ContactQQUrl, UriKind.Absolute));
        }

        private void UpdatePlanData()
        {
            WindowsFormsHost_PlanData.Visibility = Visibility.Hidden;
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);
            // The host and the busy indicator are restored only in UpdatePlanData_CallBack.
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UpdateCloudPlan(UpdatePlanData_CallBack);
        }

        /// <summary>
        /// The ObjectResult is not examined; this callback only restores the browser and busy
        /// state.
        /// </summary>
        private void UpdatePlanData_CallBack(ObjectResult ret)
        {
            WindowsFormsHost_PlanData.Visibility = Visibility.Visible;
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);

            this.WebBrowser_PlanData.Visible = true;

            CoreApp.Current.RaiseEndBusy(this, 0, null, null);
        }

        #endregion

        #region IPage 成员

        public void ApplyChangedGlobalInfo()
        {
            // Renders a change deferred while frozen, then clears the flag.
            if (_needUpdateCloudPlanData)
            {
                UpdateCloudPlanData();
                _needUpdateCloudPlanData = false;
            }
        }

        public bool IsFrozen { get; set; }

        //页面退出，释放资源
        public void Release()
        {
            // The manager is reset only when a client exists.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient != null)
            {
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.CloudPlanManager.ResetCloudPlan();
            }
        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Notifications arriving before the first Loaded are dropped, not queued.
            if (!_isLoaded) return;
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.CloudPlanChange:
                    OnCloudPlanManager_CloudPlanChanged();
                    break;
                default:
                    //do nothing
                    break;
            }
        }

        #endregion
    }
}
