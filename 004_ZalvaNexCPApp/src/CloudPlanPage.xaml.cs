/*
 * Shows the latest lottery draw, a paged list of cloud plans fetched from the service, and the
 * selected plan's text rendered as HTML in a hosted browser. On first load the page reads an HTML
 * template and requests the list. Each page change repeats the signed request, and the reply both
 * fills the list and may update CloudPlanManager. Picking a plan, or entering a name, calls
 * SetNewCloudPlan and then CoreClient.UpdateCloudPlan. The HTML is rebuilt only when
 * NotifyChangedGlobalInfo reports a CloudPlanChange; while IsFrozen is set, that rebuild waits for
 * ApplyChangedGlobalInfo.
 */
namespace ZalvaNex.CP.App
{
	using System;
	using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.ComponentModel;
    using ZalvaNex.CP.App.Properties;
    using ZalvaNex.Security;
    using ZalvaNex.CP;
    using ZalvaNex.Controls;
    using System.Net.NetworkInformation;

    public partial class CloudPlanPage : UserControl, INotifyPropertyChanged, IPage
	{
        private const string SETTING_NODE_NAME = "CloudPlanPage";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set when a CloudPlanChange arrives while IsFrozen, so that ApplyChangedGlobalInfo can
        /// render the plan later and then clear the flag.
        /// </summary>
        private bool _needUpdateCloudPlanData;
        /// <summary>
        /// Makes Page_Loaded do its work only once, and makes NotifyChangedGlobalInfo ignore every
        /// change until that has happened.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// HTML read in Page_Loaded. UpdateCloudPlanData fills it with String.Format, so {0} takes
        /// the plan text and {1} a CSS color declaration, and any literal braces in the file must
        /// be doubled.
        /// </summary>
        private string _planDataTemplate;
        /// <summary>
        /// Items per page, sent as PageSize and used to turn the reply's ItemCount into a page
        /// count.
        /// </summary>
        private int _pageSize = 50;
        /// <summary>
        /// Stays null until the first list reply is parsed; while it is null, the request also
        /// carries PlanName.
        /// </summary>
        private List<UserDiggInfo> _cloudPlans;


        public CloudPlanPage()
		{
            this.InitializeComponent();

            //客服
            this.TextBlock_Contact.Text = "联系客服QQ：" + CoreApp.Current.ContactQQ;

            ShowLatestLotteryNumber();
            LoadConfig();

            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;

            
        }


        // 显示最新开奖号码
        private void ShowLatestLotteryNumber()
        {
            List<LotteryData> dataSource = CoreClient.Current.DataManager.DataSource;

            // With no draws the box is emptied; otherwise the last entry of DataSource is shown as
            // the newest draw.
            if (dataSource.Count == 0)
            {
                this.TextBox_LotteryNumber.Text = "";
            }
            else
            {
                LotteryData lastestData = dataSource[dataSource.Count - 1];
                this.TextBox_LotteryNumber.Text = "期号：" + lastestData.Term.ToString() + "    开奖号码：" + lastestData.DataString + "    开奖时间：" + lastestData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        private void LoadConfig()
        {

        }

        // 请求云端的计划列表
        private void LoadCloudPlanList()
        {
            //清空之前请求的数据
            this.WindowsFormsHost_PlanData.Visibility = Visibility.Collapsed;

            // 通知外部忙了
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);

            // 向云端请求计划列表
            StringBuilder args = new StringBuilder();
            args.Append("Action=getud").Append("&");
            args.Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&");
            args.Append("SessionID").Append("=").Append(CoreClient.Current.SessionID).Append("&");
            args.Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID).Append("&");
            // The page index falls back to 1 when the controller reports 0 or less, for example
            // before any page count has been set.
            args.Append("PageIndex").Append("=").Append(this.PageController_CloudPlans.CurrentPage > 0 ? this.PageController_CloudPlans.CurrentPage : 1).Append("&");
            args.Append("PageSize").Append("=").Append(_pageSize);
            if (_cloudPlans == null)
            {
                args.Append("&");
                args.Append("PlanName").Append("=").Append(CoreClient.Current.CloudPlanManager.PlanName);
            }
            // A fresh GUID makes every request URL different, even for the same page, and it is
            // part of the signed text.
            args.Append("&randmoncode=").Append(Guid.NewGuid().ToString());
            // Sign is the SHA-256 of the query string with SessionCode appended at the end; only
            // the digest goes into the URL, never SessionCode itself.
            string reqSign = Cryptography.EncryptSHA256(args.ToString() + CoreClient.Current.SessionCode);
            string actualUrl = CoreApp.Current.ActualServiceUrl + "?" + args.ToString() + "&" + "Sign" + "=" + reqSign;

            WebClient client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            // WebClient raises this event through the synchronization context captured at the
            // start, so the handler can update controls directly.
            client.DownloadStringCompleted += client_DownloadStringCompleted;
            client.DownloadStringAsync(new Uri(actualUrl, UriKind.Absolute));
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            this.WindowsFormsHost_PlanData.Visibility = Visibility.Visible;

            // 通知外部不忙了
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);

            if (e.Error != null)
            {
                RGBMessageBox.Show("云端计划列表请求错误！", "网络错误", Window.GetWindow(this), RGBMesType.错误, RGBMesButtons.确认);
                return;
            }

            // The reply root must carry a Result attribute; any value other than "1" shows the
            // Remark attribute and leaves the list unchanged.
            XElement result = XElement.Parse(e.Result);

            if (result.Attribute("Result").Value != "1")// 错误
            {
                RGBMessageBox.Show("云端计划列表请求失败：" + result.Attribute("Remark").Value, "系统错误", Window.GetWindow(this), RGBMesType.错误, RGBMesButtons.确认);
                return;
            }

            // 将结果显示在列表
            XElement userdigginfos = result.Element("UserDiggInfos");

            _cloudPlans = new List<UserDiggInfo>();
            foreach (var xele in userdigginfos.Elements())
            {
                UserDiggInfo diggInfo = new UserDiggInfo();
                diggInfo.LoadXml(xele);
                // An empty summary is stored as null.
                if (diggInfo.Summary == "")
                    diggInfo.Summary = null;

                // A title keeps only the text after its first '-', so "abc-Daily" becomes "Daily".
                // A blank title is replaced by the current lottery's name.
                if (!string.IsNullOrWhiteSpace(diggInfo.Title))
                {
                    int pos = diggInfo.Title.IndexOf("-");
                    if (pos != -1)
                        diggInfo.Title = diggInfo.Title.Substring(pos + 1);
                }
                else
                    diggInfo.Title = CoreApp.Current.CurrentLotteryInfo.Name;

                _cloudPlans.Add(diggInfo);
            }
            this.NormListPresenter.ItemsSource = _cloudPlans;
            // The handler is detached while PageCount is assigned, so a PageChanged raised by that
            // assignment cannot start another request. It is attached again below.
            this.PageController_CloudPlans.PageChanged -= PageController_CloudPlans_PageChanged;
            if (userdigginfos.Attribute("ItemCount") != null)
            {
                int itemCount = Convert.ToInt32(userdigginfos.Attribute("ItemCount").Value);
                if (itemCount == 0)
                {
                    this.PageController_CloudPlans.PageCount = 0;
                    this.TextEditor_PlanData.Visibility = System.Windows.Visibility.Visible;
                    this.Grid_PlanData.Visibility = System.Windows.Visibility.Collapsed;
                    this.TextEditor_PlanData.Text = "当前彩种目前还没有任何云端计划。不过马上就要来了哦，敬请期待。";
                }
                else
                {
                    // Ceiling division: an ItemCount of 120 with 50 per page gives 119/50+1 = 3
                    // pages; 50 gives 1 page and 51 gives 2.
                    this.PageController_CloudPlans.PageCount = (Convert.ToInt32(userdigginfos.Attribute("ItemCount").Value) - 1) / _pageSize + 1;
                }
            }
            else
            {
                // A reply without ItemCount is handled the same way as zero items.
                this.PageController_CloudPlans.PageCount = 0;
                this.TextEditor_PlanData.Visibility = System.Windows.Visibility.Visible;
                this.Grid_PlanData.Visibility = System.Windows.Visibility.Collapsed;
                this.TextEditor_PlanData.Text = "当前彩种目前还没有任何云端计划。不过马上就要来了哦，敬请期待。";
            }
            this.PageController_CloudPlans.PageChanged += PageController_CloudPlans_PageChanged;

            //顺便更新计划数据
            XElement xeleData = result.Element("PlanData");
            // The same reply may carry PlanData, which is passed on to CloudPlanManager.
            if (xeleData != null)
                CoreClient.Current.CloudPlanManager.UpdateCloudPlan(xeleData);
        }

        // 改变属性状态
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;
            _isLoaded = true;

            // A non-negative ServiceState swaps the placeholder text for the plan grid; otherwise
            // the layout is left as it is.
            if (CoreClient.Current.ServiceState >= 0)
            {
                this.TextEditor_PlanData.Visibility = System.Windows.Visibility.Collapsed;
                this.Grid_PlanData.Visibility = System.Windows.Visibility.Visible;
            }


            // The path is relative to the application base directory. The template is read before
            // the first request, so a missing file throws here and no list is requested.
            using (StreamReader sr = new StreamReader(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Common\Resources\HtmlTemplate\CloudPlanData.html"))
            {
                _planDataTemplate = sr.ReadToEnd();
            }

            // 请求云端计划列表
            LoadCloudPlanList();
        }

        private void OnDataManager_DataSourceChanged()
        {
            ShowLatestLotteryNumber();
        }


        private void OnCloudPlanManager_CloudPlanChanged()
        {
            // While the page is frozen, only the flag is set; the render happens in
            // ApplyChangedGlobalInfo.
            if (this.IsFrozen)
            {
                _needUpdateCloudPlanData = true;
                return;
            }

            UpdateCloudPlanData();
        }


        private void UpdateCloudPlanData()
        {
            try
            {
                this.tbk_CurPlanName.Text = CoreClient.Current.CloudPlanManager.PlanTitle;

                string planData = CoreClient.Current.CloudPlanManager.PlanData;
                // The text is HTML-encoded first, so any '<' or '&' in the plan is shown as text,
                // while the <br/> and &nbsp; added afterwards stay as markup.
                planData = WebUtility.HtmlEncode(planData);
                // Each pair of spaces becomes two &nbsp; so runs of spaces survive HTML whitespace
                // collapsing. With three spaces, one plain space is left.
                planData = planData.Replace("  ", "&nbsp;&nbsp;");
                // "\r\n" is replaced before a lone "\r" or "\n", so a Windows line break gives one
                // <br/>, not two.
                planData = planData.Replace("\r\n", "<br/>");
                planData = planData.Replace("\r", "<br/>");
                planData = planData.Replace("\n", "<br/>");
                planData = StringFormat.ReplaceLinkForHtml(planData, "_blank", CoreApp.Current.AppConfig.Element("TransferUrl").Value, CoreApp.Current.AppInnerName + "_" + CoreApp.Current.CurrentLotteryInfo.ID, "k", "u");

                string color = "";
                var br = Application.Current.Resources[RGBGlobalResource.MainBrushKey] as SolidColorBrush;
                if (br != null)
                {
                    // For R=255, G=0, B=16 this gives "color:#ff0010;". If the main brush is not a
                    // SolidColorBrush, {1} is filled with an empty string.
                    color = "color:#" + br.Color.R.ToString("x2") + br.Color.G.ToString("x2") + br.Color.B.ToString("x2") + ";";
                }
                string htmlData = String.Format(_planDataTemplate, planData, color);

                // Stop cancels any load still in progress before the new document text is
                // assigned.
                this.WebBrowser_PlanData.Stop();
                this.WebBrowser_PlanData.DocumentText = htmlData;
            }
            catch (Exception ex)
            {
                // Any failure while building the HTML is shown in a message box, and the previous
                // content stays in place.
                MessageBox.Show(ex.Message);
            }
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void PageController_CloudPlans_PageChanged(object sender, PageChangedEventArgs e)
        {
            LoadCloudPlanList();
        }

        private void NormListPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected, a click does nothing.
            UserDiggInfo ud = this.NormListPresenter.SelectedItem as UserDiggInfo;
            if (ud == null)
                return;

            // The selected plan is keyed by its UserName; then the plan data is requested.
            CoreClient.Current.CloudPlanManager.SetNewCloudPlan(ud.UserName);
            UpdatePlanData();
        }

        private void Button_RefreahPlanData_Click(object sender, RoutedEventArgs e)
        {
            // A negative ServiceState opens the modal purchase window instead of loading the typed
            // plan name.
            if (CoreClient.Current.ServiceState < 0)//购买云端服务
            {
                ServiceBuyWindow win = new ServiceBuyWindow { Owner = Window.GetWindow(this) };
                win.ShowDialog();

                return;
            }

            CoreClient.Current.CloudPlanManager.SetNewCloudPlan(this.TextEditor_PlanName.Text.Trim());
            UpdatePlanData();
        }

        private void Button_Contact_Click(object sender, RoutedEventArgs e)
        {
            AppServices.OpenUri(new Uri(CoreApp.Current.ContactQQUrl));
        }

        #region 计划数据
        /// <summary>
        /// Hides the browser host and raises the busy state before asking CoreClient to update;
        /// UpdatePlanData_CallBack restores both. The rendered text itself changes only through
        /// UpdateCloudPlanData.
        /// </summary>
        private void UpdatePlanData()
        {
            // 通知外部忙了
            this.WindowsFormsHost_PlanData.Visibility = Visibility.Collapsed;
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);
            CoreClient.Current.UpdateCloudPlan(UpdatePlanData_CallBack);
        }

        private void UpdatePlanData_CallBack(ObjectResult ret)
        {
            // The callback does not read ret; it only restores the view and ends the busy state.
            this.WindowsFormsHost_PlanData.Visibility = Visibility.Visible;
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);

            this.WebBrowser_PlanData.Visible = true;

            // 通知外部不忙了
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);
        }
        #endregion

        #region IPage
        /// <summary>
        /// 应用全局改变的信息
        /// </summary>
        public void ApplyChangedGlobalInfo()
        {
            // Renders once, however many changes were deferred, and then clears the flag.
            if (_needUpdateCloudPlanData)
            {
                UpdateCloudPlanData();

                _needUpdateCloudPlanData = false;
            }
        }

        /// <summary>
        /// 是否冰封界面（服务器通讯时被设置为true）
        /// </summary>
        public bool IsFrozen
        {
            get;
            set;
        }

        /// <summary>
        /// 释放当前页面绑定数据以及对资源引用，以提高程序性能
        /// </summary>
        public void Release()
        {
            // Resets the manager's plan only when a CoreClient instance exists.
            if (CoreClient.Current != null)
            {
                CoreClient.Current.CloudPlanManager.ResetCloudPlan();
            }
        }

        /// <summary>
        /// 通知界面全局信息已改变，界面不一定当时就会做出相应，视IsFrozen的状态而定
        /// </summary>
        /// <param name="p"></param>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            //如果没加载完毕时，不做任何改变（如果是当前页面，该页面会在加载时自动初始化）
            if (_isLoaded == false)
                return;

            // Change types other than these two are ignored.
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.CloudPlanChange:
                    OnCloudPlanManager_CloudPlanChanged();
                    break;
            }
        }
        #endregion
    }
}
