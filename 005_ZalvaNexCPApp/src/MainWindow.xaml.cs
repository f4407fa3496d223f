/*
 * Hosts the main shell window. The constructor trims a list of tab pages and menu buttons
 * according to the client's ServiceState, ServiceParent, disabled permissions and extended
 * properties. The Loaded handler wires data, norm, plan and busy events and may refresh draw data
 * before LoadFirstPage restores the tabs saved in user settings. A two-second timer then applies
 * the saved selection; from that point each selection change builds the tab's page on demand,
 * freezes the other pages and saves the tab list. Data and plan change events are broadcast to
 * every built page through IPage, closed tabs release their page, and plan and alarm results are
 * forwarded into the PAGE_SSZH page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using Ionic.Zip;
using ZalvaNex.Controls;
using ZalvaNex.CP;
using ZalvaNex.CP.App;
using WinForm = System.Windows.Forms;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 主窗体类
    /// </summary>
    public partial class MainWindow : RGBWindow
    {
        /// <summary>
        /// Settings node and attribute under which the open tab list is stored in
        /// UserLotterySettings. LoadFirstPage reads this pair and SaveOpenedPages writes the same
        /// pair.
        /// </summary>
        const string SETTING_NODE_NAME = "MainWindow";
        const string OPENED_PAGES = "OpenedPages";

        /// <summary>
        /// At most one data view window is kept. Button_LotteryData_Click reuses it while it is
        /// open, and its Closed handler clears this field.
        /// </summary>
        DataViewWindow _dataWindow;
        LotteryAlarmManager _alarmManager;

        /// <summary>
        /// True when ServiceState is negative or above 2. It is passed to GroupConditionTransfer
        /// whenever plan or alarm results are turned into group conditions.
        /// </summary>
        bool _isPro = true;

        /// <summary>
        /// Tab headers the current client may open, in menu order. The constructor removes entries
        /// by service level and flags. LoadFirstPage filters saved tabs against this list and uses
        /// element 0 as the default tab, so the order matters.
        /// </summary>
        List<string> _validPages = new List<string>() { PAGE_JHZH, PAGE_WDTD, PAGE_TDJH, PAGE_YDJH, PAGE_SSZH, PAGE_ZHFX, PAGE_LRFX, PAGE_YLFX, PAGE_ZBZS, PAGE_ZBTJ, PAGE_ZBYL };
        const string PAGE_JHZH = "计划追号";
        const string PAGE_WDTD = "我的团队";
        const string PAGE_TDJH = "团队计划";
        const string PAGE_YDJH = "云端计划";
        const string PAGE_SSZH = "缩水组号";
        const string PAGE_ZHFX = "综合分析";
        const string PAGE_LRFX = "冷热分析";
        const string PAGE_YLFX = "遗漏分析";
        const string PAGE_ZBZS = "指标走势";
        const string PAGE_ZBTJ = "指标统计";
        const string PAGE_ZBYL = "指标遗漏";

        /// <summary>
        /// Stays false until LoadFirstPage_Delay runs. While it is false, selection changes neither
        /// build pages nor save the tab list.
        /// </summary>
        bool _isPageListLoaded = false;

        /// <summary>
        /// 类的构造函数
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The contact button is hidden only when contact info is hidden and no contact number
            // is configured; either condition alone keeps the button.
            if (LotteryApp.CurApp.ExtendProperties.HideContactInfo &&
                string.IsNullOrWhiteSpace(CoreApp.Current.ContactQQ))
            {
                Button_Contact.Visibility = Visibility.Collapsed;
            }
            Title = CoreApp.Current.AppFullName + "   " + LotteryApp.CurApp.CurClient.UserInfo.UserName + "   " + CoreApp.Current.CurrentLotteryInfo.Name;

            // Example: a ServiceState of -1 or 3 gives true, while 0, 1 or 2 gives false.
            _isPro = LotteryApp.CurApp.CurClient.ServiceState < 0 || LotteryApp.CurApp.CurClient.ServiceState > 2;
            // A negative ServiceState turns the authorization button into a purchase prompt. The
            // ServiceParent check below replaces this text when both apply.
            if (LotteryApp.CurApp.CurClient.ServiceState < 0)
            {
                Button_Authorization_Text.Text = "购买软件授权";
                Button_Authorization_Text.ToolTip = "购买软件正式授权。";
                Button_Authorization_Text.Foreground = Brushes.Red;
            }
            //专业版标识
            if (!string.IsNullOrWhiteSpace(LotteryApp.CurApp.CurClient.ServiceParent))
            {
                Button_Authorization_Text.Text = "升级软件正式授权";
                Button_Authorization_Text.ToolTip = "升级软件正式授权，获取更多专业功能";
                Button_Authorization_Text.Foreground = Brushes.Red;
            }
            //如果当前窗体的屏幕高度小于700或宽度小于1100的自动最大化
            if (SystemParameters.WorkArea.Height < 700 ||
                SystemParameters.WorkArea.Width < 1100)
            {
                WindowState = WindowState.Maximized;
            }
            //创建专业版标识菜单项
            if (!string.IsNullOrWhiteSpace(LotteryApp.CurApp.CurClient.ServiceParent))
            {
                Button_F_ZhuiHao.Visibility = Visibility.Collapsed;
                Button_F_LenRe.Visibility = Visibility.Collapsed;
                Button_F_YiLou.Visibility = Visibility.Collapsed;
                Button_F_ZouShi.Visibility = Visibility.Collapsed;
                Button_F_TongJi.Visibility = Visibility.Collapsed;
                Button_F_NormYilou.Visibility = Visibility.Collapsed;
                _validPages.Remove(PAGE_JHZH);
                _validPages.Remove(PAGE_LRFX);
                _validPages.Remove(PAGE_YLFX);
                _validPages.Remove(PAGE_ZBZS);
                _validPages.Remove(PAGE_ZBTJ);
                _validPages.Remove(PAGE_ZBYL);
                //团队标识
                XElement teamInfo = LotteryApp.CurApp.CurClient.TermInfo;
                // The team name is shown only when TermInfo carries a TermName element.
                if (teamInfo != null)
                {
                    XElement element = teamInfo.Element("TermName");
                    if (element != null)
                    {
                        Run_TermName.Text = element.Value;
                    }
                }
                //得到禁用权限列表
                foreach (string item in LotteryApp.CurApp.CurClient.ServiceDisablePermissions)
                {
                    // Each code in ServiceDisablePermissions switches off one more page. Codes
                    // other than "1", "2" and "3" are ignored.
                    switch (item)
                    {
                        case "1"://云端计划
                            Button_F_CloudPlan.Visibility = Visibility.Collapsed;
                            _validPages.Remove(PAGE_YDJH);
                            break;
                        case "2"://缩水组号
                            Button_F_SuoShui.Visibility = Visibility.Collapsed;
                            _validPages.Remove(PAGE_SSZH);
                            break;
                        case "3"://综合分析
                            Button_F_ZHFX.Visibility = Visibility.Collapsed;
                            _validPages.Remove(PAGE_ZHFX);
                            break;
                    }
                }
            }
            else
            {
                Button_F_TermPlan.Visibility = Visibility.Collapsed;
                _validPages.Remove(PAGE_TDJH);
            }

            if (LotteryApp.CurApp.ExtendProperties.AllowAlarm)
            {
                // The alarm manager exists only when alarms are allowed and ServiceState is
                // negative or above 3. Otherwise _alarmManager stays null and no alarm windows
                // appear.
                if (LotteryApp.CurApp.CurClient.ServiceState < 0 || LotteryApp.CurApp.CurClient.ServiceState > 3)
                {
                    _alarmManager = new LotteryAlarmManager();
                    _alarmManager.NewAlarm += new EventHandler<AlarmEventArgs>(_alarmManager_NewAlarm);
                }
            }

            //单机版及极限版控制部分功能显示
            if (LotteryApp.CurApp.CurClient.ServiceState <= 2 && LotteryApp.CurApp.CurClient.ServiceState >= 0)
            {
                //隐藏项如下：
                Button_ExportSetting.Visibility = Visibility.Collapsed;
                Button_ImportSetting.Visibility = Visibility.Collapsed;
                Button_F_NormManager.Visibility = Visibility.Collapsed;
                Button_F_NormYilou.Visibility = Visibility.Collapsed;

                _validPages.Remove(PAGE_ZBYL);
            }

            // These ranges are cumulative: a ServiceState of 1 also falls into the 0–2 and 0–3
            // ranges, and negative states skip all three. Example for state 1 without a
            // ServiceParent and with default flags: removing PAGE_TDJH, PAGE_ZBYL, PAGE_ZHFX,
            // PAGE_YLFX, PAGE_SSZH, PAGE_ZBZS and PAGE_WDTD leaves PAGE_JHZH, PAGE_YDJH, PAGE_LRFX
            // and PAGE_ZBTJ.
            if (LotteryApp.CurApp.CurClient.ServiceState <= 1 && LotteryApp.CurApp.CurClient.ServiceState >= 0)
            {
                //隐藏项如下：
                Button_F_ZHFX.Visibility = Visibility.Collapsed;
                Button_F_YiLou.Visibility = Visibility.Collapsed;
                Button_F_SuoShui.Visibility = Visibility.Collapsed;
                Button_F_ZouShi.Visibility = Visibility.Collapsed;

                _validPages.Remove(PAGE_ZHFX);
                _validPages.Remove(PAGE_YLFX);
                _validPages.Remove(PAGE_SSZH);
                _validPages.Remove(PAGE_ZBZS);
            }

            //单机版及极限版控制部分功能显示
            if (LotteryApp.CurApp.CurClient.ServiceState < 4 && LotteryApp.CurApp.CurClient.ServiceState >= 0)
            {
                //隐藏项如下：
                Button_F_MyTerm.Visibility = Visibility.Collapsed;

                _validPages.Remove(PAGE_WDTD);
            }

            // List.Remove returns false instead of failing when a page is already gone, so these
            // flags may overlap the ranges above without harm.
            if (LotteryApp.CurApp.ExtendProperties.HideSouShui)
            {
                Button_F_SuoShui.Visibility = Visibility.Collapsed;
                _validPages.Remove(PAGE_SSZH);
            }

            if (LotteryApp.CurApp.ExtendProperties.HideContactInfo)
            {
                Button_F_CloudPlan.Visibility = Visibility.Collapsed;
                Button_F_MyTerm.Visibility = Visibility.Collapsed;
                _validPages.Remove(PAGE_YDJH);
                _validPages.Remove(PAGE_WDTD);
            }

            // Closing a tab releases its page; the Loaded handler runs the startup work once the
            // window is shown.
            TabControl_Main.ItemClosed += new EventHandler<RGBEventArgs>(TabControl_Main_ItemClosed);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        /// <summary>
        /// Three-state guard: false before the first Loaded event, null while MainWindow_Loaded
        /// runs, and true afterwards. Any value other than false makes later Loaded events return
        /// at once.
        /// </summary>
        bool? _isLoaded = false;
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded != false)
            {
                return;
            }
            _isLoaded = null;

            // The tray icon is created here, after the constructor has set Title, because the
            // icon's tooltip copies Title.
            ShowIcon();

            //更新升级
            CheckUpdateWindow win = new CheckUpdateWindow();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.CheckUpdate();

            //登录姓名
            GroupTitle_User.Title = LotteryApp.CurApp.CurClient.UserInfo.UserName;
            //彩种信息列表
            RGBMenu_LotteryType.Visibility = CoreApp.Current.AllLotteryInfos.Count <= 1 ? Visibility.Collapsed : Visibility.Visible; ;
            SplitMenuItem_LotteryType.ItemsSource = CoreApp.Current.AllLotteryInfos;
            SplitMenuItem_LotteryType.DataContext = CoreApp.Current.CurrentLotteryInfo;
            //消息绑定
            LotteryApp.CurApp.CurClient.DataManager.DataSourceChanged += new EventHandler<RGBEventArgs>(DataManager_DataSourceChanged);
            LotteryApp.CurApp.CurClient.NormManager.NormsCollectionChanged += NormManager_NormsCollectionChanged;
            LotteryApp.CurApp.CurClient.NormManager.PlansCollectionChanged += NormManager_PlansCollectionChanged;
            LotteryApp.CurApp.CurClient.NormManager.ReportsCollectionChanged += NormManager_ReportsCollectionChanged;
            LotteryApp.CurApp.CurClient.CloudPlanManager.CloudPlanChanged += new EventHandler(CloudPlanManager_CloudPlanChanged);
            LotteryApp.CurApp.CurClient.TermPlanManager.TermPlanChanged += new EventHandler(TermPlanManager_TermPlanChanged);
            CoreApp.Current.BeginBusy += new EventHandler<RGBEventArgs>(Current_BeginBusy);
            CoreApp.Current.EndBusy += new EventHandler<RGBEventArgs>(Current_EndBusy);
            CoreApp.Current.CurrentLotteryInfoChanged += new EventHandler<RGBValueChangedEventArgs>(LotteryManager_CurrentLotteryInfoChanged);
            LotteryApp.CurApp.CurClient.DataManager.DataUpdateError += DataManager_DataUpdateError;
            LotteryApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("AutoUpdateData");
            //启动更新数据
            if (LotteryApp.CurApp.CurClient.ServiceState < 0)
            {
                if (LotteryApp.CurApp.CurClient.DataManager.DataSource.Count == 0)
                {
                    LotteryApp.CurApp.CurClient.UpdateData(this.FirstUpdateDataCallback);
                    CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...");
                }
                else
                {
                    LoadFirstPage();
                }
            }
            else if (LotteryApp.CurApp.CurClient.AutoUpdateData)
            {
                LotteryApp.CurApp.CurClient.UpdateData(this.FirstUpdateDataCallback);
                CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...");
            }
            else
            {
                LoadFirstPage();
            }

            // This becomes true even though restoring the pages may still be pending on the update
            // callback or on the timer.
            _isLoaded = true;
        }

        /// <summary>
        /// Ends the busy state first so the tab control is enabled again, shows the error text when
        /// Result is not 1, and then restores the pages even after a failed or null result.
        /// </summary>
        void FirstUpdateDataCallback(ObjectResult ret)
        {
            CoreApp.Current.RaiseEndBusy(this, 0);
            if (ret != null)
            {
                if (ret.Result != 1)
                {
                    RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error, RGBMesButtons.Close);
                }
            }
            LoadFirstPage();
        }

        /// <summary>
        /// Restores the saved tabs. The stored value has the form list:selected, with
        /// comma-separated headers before the colon and the selected header after it. Example: the
        /// headers of PAGE_JHZH and PAGE_LRFX joined by a comma, then a colon and PAGE_LRFX's
        /// header. An empty value becomes the first valid page, used as both the list and the
        /// selection. Headers no longer in _validPages are skipped, so a lower service level drops
        /// those tabs.
        /// </summary>
        void LoadFirstPage()
        {
            string str = LotteryApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<string>(OPENED_PAGES, "", SETTING_NODE_NAME);
            if (string.IsNullOrWhiteSpace(str))
            {
                str = _validPages[0] + ":" + _validPages[0];
            }
            string[] strs = str.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in strs[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (_validPages.Contains(item))
                {
                    // Tabs are added without a page; the page is created later, when the tab is
                    // selected.
                    RGBMainTabItem tpItem = new RGBMainTabItem() { Header = item, CloseButtonVisibility = Visibility.Visible };
                    TabControl_Main.Items.Add((RGBTabItem)tpItem);
                }
            }
            // _isPageListLoaded is set only on the timer, after the selection the tab control makes
            // by itself is cleared, so adding the tabs neither builds pages nor overwrites the saved
            // list. The actual selection is made on the timer.
            TabControl_Main.SelectedItem = null;

            // The saved selected header reaches time_Tick through the timer's Tag.
            DispatcherTimer timer = new DispatcherTimer() { Tag = strs[1] };
            timer.Tick += time_Tick;
            timer.Interval = TimeSpan.FromSeconds(LotteryApp.CurApp.CurClient.ServiceState < 0 ? 2 : 2);
            timer.Start();
        }

        void time_Tick(object sender, EventArgs e)
        {
             // The timer is one-shot: it is stopped before the delayed load so it does not tick
             // again.
             DispatcherTimer timer = sender as DispatcherTimer;
             timer.Stop();
             LoadFirstPage_Delay(timer.Tag.ToString());
        }

        /// <summary>
        /// Runs once after the delay. It hides the waiting bar, enables page loading and builds the
        /// pages that must exist at start. It then applies the saved selection unless something
        /// else is already selected, and picks at most one startup dialog.
        /// </summary>
        void LoadFirstPage_Delay(string selectPageName)
        {
            ProgressBar_WaittingPanel.Visibility = Visibility.Collapsed;
            ProgressBar_Waitting.IsIndeterminate = false;
            // The client may have logged off during the delay; in that case nothing is restored.
            if (LotteryApp.CurApp.CurClient == null) return;
            // Clearing the selection again before setting _isPageListLoaded makes the selection
            // below the first one that builds a page and saves the list.
            TabControl_Main.SelectedItem = null;
            _isPageListLoaded = true;

            bool isNeedShowWindow = true;
            //自动创建终身的计划导出界面
            RGBMainTabItem tpItem = TabControl_Main.Items.FirstOrDefault(x => x.Header.ToString() == PAGE_TDJH) as RGBMainTabItem;
            if (tpItem != null)
            {
                if (tpItem.Child == null)
                {
                    TermPlanPage page = new TermPlanPage();
                    tpItem.Child = page;
                }
                //选中第一个只有当之前没有项被选中时
                if (TabControl_Main.SelectedItem == null)
                {
                    RGBMainTabItem tabItem = TabControl_Main.Items.FirstOrDefault(x => x.Header.ToString() == selectPageName) as RGBMainTabItem;
                    if (tabItem != null)
                    {
                        tabItem.IsSelected = true;
                    }
                    // The start menu is closed after the selection because UpdatePagesFrozenState
                    // freezes every page while the menu is open.
                    TabControl_Main.IsStartMenuContentOpened = false;
                }
            }
            else
            {
                // Without a PAGE_TDJH tab, an open PAGE_JHZH tab gets its page built at once. That
                // page is wired so its group expressions reach the PAGE_SSZH page.
                tpItem = TabControl_Main.Items.FirstOrDefault(x => x.Header.ToString() == PAGE_JHZH) as RGBMainTabItem;
                if (tpItem != null && tpItem.Child == null)
                {
                    DataPlanPage page = new DataPlanPage();
                    page.SendGroupExpression += new EventHandler<RGBEventArgs>(_dataPlanPage_SendGroupExpression);
                    tpItem.Child = page;
                }
                // A client at level 4 or above with no team info is sent to the PAGE_WDTD page.
                // ShowPage selects that tab, which builds the page and saves the list because
                // loading is now enabled. The saved selection below is then skipped, and the news
                // window is suppressed.
                if (LotteryApp.CurApp.CurClient.ServiceState >= 4 && _validPages.Contains(PAGE_WDTD))
                {
                    if (LotteryApp.CurApp.CurClient.TermInfo == null)
                    {
                        isNeedShowWindow = false;
                        Button_F_MyTerm_Click(null, null);
                    }
                }

                //选中第一个只有当之前没有项被选中时
                if (TabControl_Main.SelectedItem == null)
                {
                    RGBMainTabItem tabItem = TabControl_Main.Items.FirstOrDefault(x => x.Header.ToString() == selectPageName) as RGBMainTabItem;
                    if (tabItem != null)
                    {
                        tabItem.IsSelected = true;
                    }
                    TabControl_Main.IsStartMenuContentOpened = false;
                }
            }

            // Only one branch applies. A negative state queues the notice dialog through
            // BeginInvoke so it opens after this method returns, and it leaves the news window
            // allowed. A first login suppresses the news window. Otherwise a level below the
            // highest may get the upgrade reminder.
            if (LotteryApp.CurApp.CurClient.ServiceState < 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Window win = new TrySoftNoticeWindow();
                    win.Owner = this;
                    win.ShowDialog();
                }));
            }
            else if (LotteryApp.CurApp.CurClient.IsFirstLogin)
            {
                isNeedShowWindow = false;
            }
            else if (LotteryApp.CurApp.ExtendProperties.PushAdvancedSoft &&
                     LotteryApp.CurApp.CurClient.ServiceState < CoreApp.Current.AllSoftLevels.Keys.Max() &&
                     LotteryApp.CurApp.CurClient.ServiceState >= CoreApp.Current.AllSoftLevels.Keys.Min())
            {
                // The reminder is rate-limited by LatestNoticeDate. On the first pass only the
                // current time is stored. Later the reminder shows once at least seven days have
                // passed (stored on day 0, shown on day 7 or after), and the stored time is reset.
                // The time is written and parsed with the current culture.
                DateTime curDt = DateTime.Now;
                string dtStr = LotteryApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue<string>("LatestNoticeDate", "");
                if (string.IsNullOrEmpty(dtStr))
                {
                    LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("LatestNoticeDate",
                        curDt.ToString());
                }
                else if (Convert.ToDateTime(dtStr).AddDays(7.00d) <= curDt)
                {
                    isNeedShowWindow = false;
                    LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("LatestNoticeDate",
                        curDt.ToString());
                    RGBWindow win = new RGBWindow();
                    win.Title = "温馨提示";
                    win.Owner = this;
                    win.ResizeMode = ResizeMode.NoResize;
                    win.SizeToContent = SizeToContent.WidthAndHeight;
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    Grid grid = new Grid();
                    // The name of the highest level is the value stored under the largest key in
                    // AllSoftLevels.
                    string serviceName = CoreApp.Current.AllSoftLevels[CoreApp.Current.AllSoftLevels.Keys.Max()];
                    HyperlinkButton pBtn = new HyperlinkButton()
                    {
                        Margin = new Thickness(20.0d),
                        Content = "《" + CoreApp.Current.AppName + " " + serviceName + "》已更新升级，如需升级到 " + serviceName + " 请联系QQ：" + CoreApp.Current.ContactQQ,
                        NavigateUri = new Uri(CoreApp.Current.ContactQQUrl),
                    };
                    grid.Children.Add(pBtn);
                    win.Content = grid;
                    win.ShowDialog();
                }
            }

            // isNeedShowWindow is still true here unless the team page, a first login or the
            // upgrade reminder cleared it.
            if (isNeedShowWindow)
            {
                OpenNewsNavWindow();
            }
        }

        /// <summary>
        /// Opens the news window at most about once every three days. It returns when contact info
        /// is hidden, no news URL is set, no client exists, or the ShowNewsNav time in user
        /// settings is less than three days old. This method only reads that value; it does not
        /// write it.
        /// </summary>
        void OpenNewsNavWindow()
        {
            if(LotteryApp.CurApp.ExtendProperties.HideContactInfo ||
                string.IsNullOrWhiteSpace(CoreApp.Current.NewsUrl))
            {
                return;
            }

            if (LotteryApp.CurApp.CurClient == null)
            {
                return;
            }
            string prevDtStr = LotteryApp.CurApp.CurClient.UserSettings.GetAttributeValue<string>("ShowNewsNav", null, "NewsNavWindow");
            if (!string.IsNullOrWhiteSpace(prevDtStr))
            {
                DateTime prevDt = Convert.ToDateTime(prevDtStr);
                if (prevDt.AddDays(3) > DateTime.Now)
                {
                    return;
                }
            }
            // A one-second one-shot timer lets the main window finish showing first. The client is
            // checked again because it may have logged off in the meantime, and the window is
            // shown modeless.
            DispatcherTimer _timer = new DispatcherTimer();
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                if (LotteryApp.CurApp.CurClient == null)
                {
                    return;
                }
                Window win = new NewsNavWindow();
                win.ShowActivated = true;
                win.Show();
            };
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Start();
        }

        #region 主菜单事件
        /// <summary>
        /// Finds the tab by header or appends a new one, then selects it. The selection raises
        /// SelectedItemChanged, which builds the page and saves the tab list once loading is
        /// enabled. Pages are matched by header text; the constructor collapses the buttons of
        /// pages removed from _validPages.
        /// </summary>
        private void ShowPage(string pageName) 
        {
            if (LotteryApp.CurApp.CurClient == null)
            {
                return;
            }
            RGBMainTabItem item = TabControl_Main.Items.FirstOrDefault(x => x.Header.ToString() == pageName) as RGBMainTabItem;
            if (item == null)
            {
                item = new RGBMainTabItem() { Header = pageName, CloseButtonVisibility = Visibility.Visible };
                TabControl_Main.Items.Add((RGBTabItem)item);
            }
            //选择当前打开的页面
            item.IsSelected = true;
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        private void TabControl_Main_ItemClosed(object sender, RGBEventArgs e)
        {
            // The closed tab arrives as the first element of an object array in Param; a missing
            // or empty array is ignored.
            if (e.Param == null || (e.Param as object[]).Length < 1)
            {
                return;
            }
            // Release is called only on pages that were built; a tab that was never selected has
            // no child.
            IPage p = ((e.Param as object[])[0] as RGBTabItem).Child as IPage;
            if (p != null)
            {
                p.Release();
            }
        }

        /// <summary>
        /// 加载当前选中页面
        /// </summary>
        private void TabControl_Main_SelectedItemChanged(object sender, ValueChangedEventArgs e)
        {
            // Selection changes made while the tabs are restored at start are ignored until
            // LoadFirstPage_Delay enables loading.
            if (!_isPageListLoaded)
            {
                return;
            }
            LoadCurSelectedPage();
            SaveOpenedPages();
        }

        /// <summary>
        /// Builds the selected tab's page the first time the tab is selected and keeps it until the
        /// tab closes. The header decides the page type, and a header matching none leaves the tab
        /// empty. Only the PAGE_JHZH page is wired to SendGroupExpression.
        /// </summary>
        void LoadCurSelectedPage()
        {
            RGBMainTabItem tp = TabControl_Main.SelectedItem as RGBMainTabItem;
            if (tp != null && tp.Child == null)
            {
                string pageName = tp.Header.ToString();
                if (pageName == PAGE_JHZH)
                {
                    DataPlanPage page = new DataPlanPage();
                    page.SendGroupExpression += new EventHandler<RGBEventArgs>(_dataPlanPage_SendGroupExpression);
                    tp.Child = page;
                }
                else if (pageName == PAGE_WDTD)
                {
                    MyTermPage page = new MyTermPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_TDJH)
                {
                    TermPlanPage page = new TermPlanPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_YDJH)
                {
                    CloudPlanPage page = new CloudPlanPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_SSZH)
                {
                    DataGroupPage page = new DataGroupPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_ZHFX)
                {
                    DataZHFXPage page = new DataZHFXPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_LRFX)
                {
                    DataLenRePage page = new DataLenRePage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_YLFX)
                {
                    DataYiLouPage page = new DataYiLouPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_ZBZS)
                {
                    DataTendencyPage page = new DataTendencyPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_ZBTJ)
                {
                    DataStatisticsPage page = new DataStatisticsPage();
                    tp.Child = page;
                }
                else if (pageName == PAGE_ZBYL)
                {
                    DataNormYiLouPage page = new DataNormYiLouPage();
                    tp.Child = page;
                }
            }

            // This runs even when the page already existed, so every tab switch refreezes the
            // other pages.
            UpdatePagesFrozenState();
        }

        /// <summary>
        /// Opening the start menu freezes every page; closing it unfreezes the selected page.
        /// </summary>
        void TabControl_Main_StartMenuContentOpeneChanged(object sender, EventArgs e)
        {
            UpdatePagesFrozenState();
        }

        /// <summary>
        /// Writes the format LoadFirstPage parses: all tab headers joined by commas, a colon, then
        /// the selected header. With no selection an empty value is stored, so the next start falls
        /// back to the first valid page.
        /// </summary>
        void SaveOpenedPages()
        {
            if (TabControl_Main.SelectedItem != null)
            {
                string pageStr = TabControl_Main.Items.Select(x => x.Header.ToString()).ToSplitString(",") + ":" + TabControl_Main.SelectedItem.Header.ToString();
                LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue(OPENED_PAGES, pageStr, SETTING_NODE_NAME);
            }
            else
            {
                LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue(OPENED_PAGES, "", SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// While the start menu is open, every built page is frozen. Otherwise only the selected
        /// tab's page is unfrozen, and that page is asked to apply global changes each time this
        /// runs.
        /// </summary>
        void UpdatePagesFrozenState()
        {
            if (TabControl_Main.IsStartMenuContentOpened)
            {
                foreach (RGBTabItem item in TabControl_Main.Items)
                {
                    IPage page = item.Child as IPage;
                    if (page != null)
                    {
                        page.IsFrozen = true;
                    }
                }
            }
            else
            {
                foreach (RGBTabItem item in TabControl_Main.Items)
                {
                    IPage page = item.Child as IPage;
                    if (page != null)
                    {
                        page.IsFrozen = !item.IsSelected;
                        if (!page.IsFrozen)
                        {
                            page.ApplyChangedGlobalInfo();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The tray icon is disposed first. Handlers on the shared app and client objects are then
        /// removed so those objects stop calling into the closed window. Finally every other open
        /// window except the login window is closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CloseIcon();

            base.OnClosed(e);

            _alarmManager = null;

            if (CoreApp.Current != null)
            {
                CoreApp.Current.BeginBusy -= Current_BeginBusy;
                CoreApp.Current.EndBusy -= Current_EndBusy;
                CoreApp.Current.CurrentLotteryInfoChanged -= new EventHandler<RGBValueChangedEventArgs>(LotteryManager_CurrentLotteryInfoChanged);
            }
            if (LotteryApp.CurApp.CurClient != null)
            {
                if (LotteryApp.CurApp.CurClient.DataManager != null)
                {
                    LotteryApp.CurApp.CurClient.DataManager.DataSourceChanged -= DataManager_DataSourceChanged;
                    LotteryApp.CurApp.CurClient.DataManager.DataUpdateError -= DataManager_DataUpdateError;
                }
                if (LotteryApp.CurApp.CurClient.NormManager != null)
                {
                    LotteryApp.CurApp.CurClient.NormManager.NormsCollectionChanged -= NormManager_NormsCollectionChanged;
                    LotteryApp.CurApp.CurClient.NormManager.PlansCollectionChanged -= NormManager_PlansCollectionChanged;
                    LotteryApp.CurApp.CurClient.NormManager.ReportsCollectionChanged -= NormManager_ReportsCollectionChanged;
                }
                if (LotteryApp.CurApp.CurClient.CloudPlanManager != null)
                {
                    LotteryApp.CurApp.CurClient.CloudPlanManager.CloudPlanChanged -= new EventHandler(CloudPlanManager_CloudPlanChanged);
                }
            }

            foreach (Window win in System.Windows.Application.Current.Windows)
            {
                if (!(win is LoginWindow))
                {
                    win.Close();
                }
            }
        }
        #region “任务栏菜单”需要引用TaskbarNotification库
        /// <summary>
        /// Tray icon created in ShowIcon and disposed in CloseIcon. It is null before Loaded and
        /// after closing.
        /// </summary>
        TaskbarIcon notifyIcon;

        /// <summary>
        /// 自定义TaskbarIcon图标
        /// </summary>
        private void ShowIcon()
        {
            // Logo.ico is loaded from the application base directory, and the tooltip is the
            // window title. The context menu offers show/hide and exit.
            notifyIcon = new TaskbarIcon();
            //加载图标
            notifyIcon.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Logo.ico");
            //加载提示文字
            notifyIcon.ToolTipText = Title;
            notifyIcon.ContextMenu = new ContextMenu();
            SplitMenuItem item1 = new SplitMenuItem();
            item1.Header = "显示/隐藏";
            item1.Click += item1_Click;
            SplitMenuItem item2 = new SplitMenuItem();
            item2.Header = "退出";
            item2.Click += item2_Click;

            notifyIcon.ContextMenu.Items.Add(item1);
            notifyIcon.ContextMenu.Items.Add(item2);
            notifyIcon.TrayMouseDoubleClick += new RoutedEventHandler(notifyIcon_TrayMouseDoubleClick);
        }

        void item2_Click(object sender, RoutedEventArgs e)
        {
            // Exit closes the main window, and OnClosed then closes the other windows as well.
            Close();
        }

        /// <summary>
        /// Toggles visibility. Hiding the window shows a balloon tip; showing it restores the last
        /// non-minimized state if the window was minimized.
        /// </summary>
        void item1_Click(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                Hide();
                notifyIcon.ShowBalloonTip(CoreApp.Current.AppFullName, "程序正在后台运行", BalloonIcon.Info);
            }
            else
            {
                Show();
                Activate();
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = prevState;
                }
            }
        }

        /// <summary>
        /// A double-click always brings the window forward, showing it if hidden and restoring it
        /// if minimized.
        /// </summary>
        void notifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            if (!IsVisible)
            {
                Show();
            }
            Activate();

            if (WindowState == WindowState.Minimized)
            {
                WindowState = prevState;
            }
        }

        /// <summary>
        /// Last non-minimized window state, so restoring from the tray returns to Normal or
        /// Maximized as before. The enum default makes it Normal until a state change occurs.
        /// </summary>
        WindowState prevState;

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Minimized is never recorded, so prevState always holds a state that can be restored.
            if (WindowState != WindowState.Minimized)
            {
                prevState = WindowState;
            }
        }

        /// <summary>
        /// 关闭图标
        /// </summary>
        private void CloseIcon()
        {
            // The context menu is detached before disposal, and the field is cleared so a second
            // call does nothing.
            if (notifyIcon != null)
            {
                notifyIcon.ContextMenu = null;
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }

        #endregion

        /// <summary>
        /// After a lottery switch the client is logged off and the user must log in again. The
        /// menu's DataContext is updated first so it shows the new lottery.
        /// </summary>
        void LotteryManager_CurrentLotteryInfoChanged(object sender, RGBValueChangedEventArgs e)
        {
            SplitMenuItem_LotteryType.DataContext = CoreApp.Current.CurrentLotteryInfo;

            CoreApp.Current.Logoff();
            RGBMessageBox.Show("已经切换彩种，请重新登陆软件。", "信息提示");
        }

        void Current_BeginBusy(object sender, RGBEventArgs e)
        {
            // The busy text is read from the second element of the Param array.
            ChangedBusyState(sender as FrameworkElement, true, (e.Param as object[])[1].ToString());
        }

        void Current_EndBusy(object sender, RGBEventArgs e)
        {
            ChangedBusyState(sender as FrameworkElement, false);
        }

        /// <summary>
        /// The indicator text is set only when busy starts. While busy, the whole tab control is
        /// disabled, so pages cannot be used until EndBusy.
        /// </summary>
        void ChangedBusyState(FrameworkElement sender, bool busy, string remark = "请稍候...")
        {
            if (busy)
            {
                ProgressIndicatorMain.Title = remark;
            }
            ProgressIndicatorMain.IsIndicating = busy;
            TabControl_Main.IsEnabled = !busy;
        }

        void DataManager_DataUpdateError(object sender, RGBEventArgs e)
        {
            // The error text is taken from the last element of the Param array.
            RGBMessageBox.Show((e.Param as object[])[(e.Param as object[]).Length - 1].ToString(), "错误提示", this, RGBMesType.Error, RGBMesButtons.Close);
        }

        void DataManager_DataSourceChanged(object sender, RGBEventArgs e)
        {
            NotifyChangedGlobalInfo(GlobalInfoType.DataSourceChange);
        }

        void NormManager_PlansCollectionChanged(object sender, EventArgs e)
        {
            NotifyChangedGlobalInfo(GlobalInfoType.PlansCollectionChange);
        }

        void NormManager_NormsCollectionChanged(object sender, EventArgs e)
        {
            NotifyChangedGlobalInfo(GlobalInfoType.NormsCollectionChange);
        }

        void NormManager_ReportsCollectionChanged(object sender, EventArgs e)
        {
            NotifyChangedGlobalInfo(GlobalInfoType.ReportsCollectionChange);
        }

        void CloudPlanManager_CloudPlanChanged(object sender, EventArgs e)
        {
            NotifyChangedGlobalInfo(GlobalInfoType.CloudPlanChange);
        }

        void TermPlanManager_TermPlanChanged(object sender, EventArgs e)
        {
            NotifyChangedGlobalInfo(GlobalInfoType.TermPlanChange);
        }

        /// <summary>
        /// Sends the change to every built page, whether frozen or not; tabs without a page are
        /// skipped.
        /// </summary>
        void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            foreach (RGBTabItem item in TabControl_Main.Items)
            {
                IPage page = item.Child as IPage;
                if (page != null)
                {
                    page.NotifyChangedGlobalInfo(changeType, p);
                }
            }
        }

        #region user menu item click event region
        /// <summary>
        /// 修改密码
        /// </summary>
        private void Button_ChangePwd_Click(object sender, RoutedEventArgs e)
        {
            // With contact info visible, this opens ChangePwdUrl through AppServices. Otherwise it
            // only shows the contact text, or a generic message when no number is set.
            if (!LotteryApp.CurApp.ExtendProperties.HideContactInfo)
            {
                AppServices.OpenUri(new Uri(CoreApp.Current.ChangePwdUrl));
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(CoreApp.Current.ContactQQ))
                {
                    RGBMessageBox.Show("请联系QQ：" + CoreApp.Current.ContactQQ, "信息提示");
                }
                else
                {
                    RGBMessageBox.Show("请联系销售人员。", "信息提示");
                }
            }
        }

        /// <summary>
        /// 进行软件授权
        /// </summary>
        private void Button_Authorization_Click(object sender, RoutedEventArgs e)
        {
            // Clients with a non-negative state and no ServiceParent see their expiry, formatted
            // with zh-cn culture, or a lifetime message when ServiceExpiration is null. Negative
            // states and clients with a ServiceParent get the purchase URL or the contact text
            // instead.
            if (LotteryApp.CurApp.CurClient.ServiceState >= 0 && string.IsNullOrWhiteSpace(LotteryApp.CurApp.CurClient.ServiceParent))
            {
                RGBMessageBox.Show(LotteryApp.CurApp.CurClient.UserInfo.ServiceExpiration==null?"终生授权，永不过期。":"授权到期时间是： " + LotteryApp.CurApp.CurClient.UserInfo.ServiceExpiration.Value.ToString(new CultureInfo("zh-cn")), "软件授权信息", this);
            }
            else
            {
                if (!LotteryApp.CurApp.ExtendProperties.HideContactInfo)
                {
                    AppServices.OpenUri(new Uri(CoreApp.Current.BuyUrl, UriKind.Absolute));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(CoreApp.Current.ContactQQ))
                    {
                        RGBMessageBox.Show("请联系QQ：" + CoreApp.Current.ContactQQ, "信息提示");
                    }
                    else
                    {
                        RGBMessageBox.Show("请联系销售人员。", "信息提示");
                    }
                }
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        private void Button_Logoff_Click(object sender, RoutedEventArgs e)
        {
            CoreApp.Current.Logoff();
        }
        #endregion

        #region setting menu item click event region
        /// <summary>
        /// 导出配置
        /// </summary>
        private void Button_ExportSetting_Click(object sender, RoutedEventArgs e)
        {
            // A negative state gets the purchase window instead of the export.
            if (LotteryApp.CurApp.CurClient.ServiceState < 0)
            {
                Window win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }else
            {
                WinForm.SaveFileDialog sfg = new WinForm.SaveFileDialog();
                sfg.Filter = CoreApp.Current.AppName + "配置文件(*." + CoreApp.Current.AppInnerName + ")|*." + CoreApp.Current.AppInnerName;
                sfg.FileName = LotteryApp.CurApp.CurClient.UserInfo.UserName + "_" + CoreApp.Current.AppName + "配置文件";
                if (sfg.ShowDialog() == WinForm.DialogResult.OK)
                {
                    string msg = sfg.FileName;
                    // The whole UserFolderPath is zipped with UTF-8 entry names. Import extracts
                    // the entries relative to that same folder.
                    using (ZipFile zp = new ZipFile(System.Text.Encoding.UTF8))
                    {
                        zp.AddDirectory(LotteryApp.CurApp.CurClient.UserFolderPath);
                        zp.Save(msg);
                    }
                    RGBMessageBox.Show("用户配置文件导出成功。", "信息提示");
                }
            }
        }

        /// <summary>
        /// 导入配置
        /// </summary>
        private void Button_ImportSetting_Click(object sender, RoutedEventArgs e)
        {
            // Import is likewise replaced by the purchase window for negative states.
            if (LotteryApp.CurApp.CurClient.ServiceState < 0)
            {
                Window win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
            else
            {
                WinForm.OpenFileDialog sfg = new WinForm.OpenFileDialog();
                sfg.Filter = CoreApp.Current.AppName + "配置文件(*." + CoreApp.Current.AppInnerName + ")|*." + CoreApp.Current.AppInnerName;
                if (sfg.ShowDialog() == WinForm.DialogResult.OK)
                {
                    if (RGBMessageBox.Show("导入配置将会清空当前用户目前已有的的配置和数据，确定执行吗？", "操作提示", this, RGBMesType.Question, RGBMesButtons.OKAndCancel) != RGBMesResult.OK)
                    {
                        return;
                    }
                    string msg = sfg.FileName;
                    try
                    {
                        using (ZipFile zp = ZipFile.Read(msg))
                        {
                            foreach (ZipEntry ze in zp)
                            {
                                // Every entry is checked before anything is written. One entry
                                // that resolves outside the user folder aborts the whole import
                                // with InvalidDataException, which is reported as a bad settings
                                // file.
                                if (!IsEntryInsideFolder(LotteryApp.CurApp.CurClient.UserFolderPath, ze.FileName))
                                {
                                    throw new InvalidDataException();
                                }
                            }
                            // Replacement happens only after the whole archive has passed the path
                            // check; the user folder is then rebuilt purely from the zip contents,
                            // so settings not in the archive are lost. The archive is extracted
                            // beside the user folder, which it then replaces, so a failed extraction
                            // (a full disk) or a locked file leaves the current settings in place.
                            string folder = LotteryApp.CurApp.CurClient.UserFolderPath.TrimEnd('\\', '/');
                            // Leftovers from an earlier interrupted import are removed first,
                            // because Directory.Move fails when its target already exists.
                            if (Directory.Exists(folder + ".import")) Directory.Delete(folder + ".import", true);
                            if (Directory.Exists(folder + ".old")) Directory.Delete(folder + ".old", true);
                            foreach (ZipEntry ze in zp)
                            {
                                ze.Extract(folder + ".import");
                            }
                            // If the user folder is locked, this Move fails before anything
                            // changes, and the extracted copy stays in the .import folder until
                            // the next import deletes it.
                            Directory.Move(folder, folder + ".old");
                            Directory.Move(folder + ".import", folder);
                            Directory.Delete(folder + ".old", true);
                        }
                        RGBMessageBox.Show("用户配置文件导入成功，需要重新登陆软件。", "信息提示");
                        CoreApp.Current.Logoff();
                    }
                    catch (Exception ex)
                    {
                        // Validation and zip errors show a fixed message; any other failure, such
                        // as an IO error, shows its own message.
                        RGBMessageBox.Show(ex is InvalidDataException || ex is ZipException ? "错误的配置文件！" : ex.Message, "信息提示");
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the entry against the folder and requires the result to start with the folder
        /// path. A separator is appended first so that a sibling such as User2 cannot pass as
        /// inside User. Example: folder C:\Data\User with entry ..\x.txt gives C:\Data\x.txt, which
        /// fails; a/b.xml gives C:\Data\User\a\b.xml, which passes. The comparison ignores case.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 重置配置
        /// </summary>
        private void Button_ResetSetting_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the click started on the reset button itself, not when a routed Click
            // from a nested element reaches this handler.
            if (e.OriginalSource == Button_ResetSetting)
            {
                if (RGBMessageBox.Show("重置用户配置将会清空当前用户所有的数据，确定执行吗？", "操作提示", this, RGBMesType.Question, RGBMesButtons.OKAndCancel) == RGBMesResult.OK)
                {
                    // Deletes UserLotteryFolderPath recursively and then logs off, so nothing
                    // keeps using the removed settings.
                    Directory.Delete(LotteryApp.CurApp.CurClient.UserLotteryFolderPath, true);
                    RGBMessageBox.Show("用户配置重置成功，需要重新登陆软件。", "信息提示");
                    CoreApp.Current.Logoff();
                }
            }
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        private void Button_Setting_Click(object sender, RoutedEventArgs e)
        {
            Window win = new SysSettingWindow();
            win.Owner = this;
            win.ShowDialog();
        }
        #endregion

        #region help menu item click event region
        #region help menu item click event region
        /// <summary>
        /// 联系作者
        /// </summary>
        private void Button_Contact_Click(object sender, RoutedEventArgs e)
        {
            // With HideContactInfo set, the constructor shows this button only when a contact
            // number exists, so the message always carries a number.
            if (!LotteryApp.CurApp.ExtendProperties.HideContactInfo)
            {
                AppServices.OpenUri(new Uri(CoreApp.Current.ContactUrl));
            }
            else
            {
                RGBMessageBox.Show("请联系QQ：" + CoreApp.Current.ContactQQ, "信息提示");
            }
        }

        /// <summary>
        /// 关于
        /// </summary>
        private void Button_About_Click(object sender, RoutedEventArgs e)
        {
            Window win = new AboutWindow();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }
        #endregion
        #endregion

        #region start menu item click event region
        private void SplitMenuItem_LotteryType_Click(object sender, RoutedEventArgs e)
        {
            // The menu items come from AllLotteryInfos, so a clicked item's DataContext is a
            // LotteryInfo. Clicks that do not come from a SplitMenuItem are ignored.
            SplitMenuItem item = e.OriginalSource as SplitMenuItem;
            if (item == null)
            {
                return;
            }
            CoreApp.Current.CurrentLotteryInfo = (LotteryInfo)item.DataContext;
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        /// <summary>
        /// 彩种数据
        /// </summary>
        private void Button_LotteryData_Click(object sender, RoutedEventArgs e)
        {
            // Single instance: a second click activates the window that is already open.
            if (_dataWindow != null)
            {
                _dataWindow.Activate();
                return;
            }
            _dataWindow = new DataViewWindow();
            _dataWindow.Owner = this;
            _dataWindow.Closed += (ss, ee) =>
                {
                    _dataWindow = null;
                };
            _dataWindow.Show();
        }

        /// <summary>
        /// 计划追号
        /// </summary>
        private void Button_F_ZhuiHao_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_JHZH);
        }

        /// <summary>
        /// 我的团队
        /// </summary>
        private void Button_F_MyTerm_Click(object sender, RoutedEventArgs e)
        {
            // Also called with null arguments by LoadFirstPage_Delay to open the team page.
            ShowPage(PAGE_WDTD);
        }

        /// <summary>
        /// 团队计划
        /// </summary>
        private void Button_F_TermPlan_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_TDJH);
        }

        /// <summary>
        /// 云端计划
        /// </summary>
        private void Button_F_CloudPlan_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_YDJH);
        }

        /// <summary>
        /// 缩水组号
        /// </summary>
        private void Button_F_SuoShui_Click(object sender, RoutedEventArgs e)
        {
            // Also called with null arguments by the plan and alarm forwarding handlers, which
            // need the PAGE_SSZH tab to exist and be selected.
            ShowPage(PAGE_SSZH);
        }

        /// <summary>
        /// 综合分析
        /// </summary>
        private void Button_F_ZHFX_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_ZHFX);
        }

        /// <summary>
        /// 冷热分析
        /// </summary>
        private void Button_F_LenRe_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_LRFX);
        }

        /// <summary>
        /// 遗漏分析
        /// </summary>
        private void Button_F_YiLou_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_YLFX);
        }

        /// <summary>
        /// 指标走势
        /// </summary>
        private void Button_F_ZouShi_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_ZBZS);
        }

        /// <summary>
        /// 指标统计
        /// </summary>
        private void Button_F_TongJi_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_ZBTJ);
        }

        /// <summary>
        /// 指标遗漏
        /// </summary>
        private void Button_F_NormYilou_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(PAGE_ZBYL);
        }

        /// <summary>
        /// 指标管理
        /// </summary>
        private void Button_F_NormManager_Click(object sender, RoutedEventArgs e)
        {
            Window win = new DataNormEditWindow();
            win.Owner = this;
            win.ShowDialog();
        }

        /// <summary>
        /// Param holds the plan, a DMSMObject and a clear flag; nothing happens when the second
        /// element is null. The PAGE_SSZH tab is opened first, and First then finds its
        /// DataGroupPage, which relies on that selection having built the page. A null condition
        /// still clears the existing conditions when the flag asks for it.
        /// </summary>
        void _dataPlanPage_SendGroupExpression(object sender, RGBEventArgs e)
        {
            if ((e.Param as object[])[1] != null)
            {
                Button_F_SuoShui_Click(null, null);
                DataGroupPage page = TabControl_Main.Items.First(x => x.Child is DataGroupPage).Child as DataGroupPage;
                IGroupCondition condition = GroupConditionTransfer.GetGroupConditionFromDataPlan((e.Param as object[])[0] as IDataPlan, (e.Param as object[])[1] as DMSMObject, page.CurrentPlayType, _isPro);
                bool needClear = (bool)(e.Param as object[])[2];
                if (condition != null)
                {
                    page.AddCondition(condition, needClear);
                }
                else if (needClear)
                {
                    page.ClearCondition();
                }
            }
        }
        #endregion

        /// <summary>
        /// Each alarm opens a notice window whose send and append actions feed the PAGE_SSZH page.
        /// </summary>
        void _alarmManager_NewAlarm(object sender, AlarmEventArgs e)
        {
            AlarmNoticeWindow win = AlarmNoticeWindow.ShowAlarm(e.AlarmInfos);
            win.SendGroup += new EventHandler<AlarmEventArgs>(win_SendGroup);
            win.AppendGroup += new EventHandler<AlarmEventArgs>(win_AppendGroup);
        }

        /// <summary>
        /// Appends every converted condition and keeps the ones already on the page.
        /// </summary>
        void win_AppendGroup(object sender, AlarmEventArgs e)
        {
            Button_F_SuoShui_Click(null, null);
            DataGroupPage page = TabControl_Main.Items.First(x => x.Child is DataGroupPage).Child as DataGroupPage;
            List<IGroupCondition> conditions = GroupConditionTransfer.GetGroupConditionFromAlarmInfo(e.AlarmInfos, page.CurrentPlayType, _isPro);
            foreach (IGroupCondition c in conditions)
            {
                page.AddCondition(c, false);
            }
        }

        /// <summary>
        /// Replaces the page's conditions: the first condition is added with clearing and the rest
        /// are appended. For example, three conditions get clear flags true, false, false. With no
        /// conditions the page is left unchanged.
        /// </summary>
        void win_SendGroup(object sender, AlarmEventArgs e)
        {
            Button_F_SuoShui_Click(null, null);
            DataGroupPage page = TabControl_Main.Items.First(x => x.Child is DataGroupPage).Child as DataGroupPage;
            List<IGroupCondition> conditions = GroupConditionTransfer.GetGroupConditionFromAlarmInfo(e.AlarmInfos, page.CurrentPlayType, _isPro);
            bool needClear = true;
            foreach (IGroupCondition c in conditions)
            {
                page.AddCondition(c, needClear);
                needClear = false;
            }
        }
    }
}
