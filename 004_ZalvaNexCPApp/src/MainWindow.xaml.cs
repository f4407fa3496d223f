/*
 * Builds the main ribbon window. The constructor adds analysis tabs according to
 * CoreClient.Current.ServiceState and CoreApp.Current.HideSouShui. The Loaded handler wires the
 * selectors and global events, then either refreshes draw data or goes straight to LoadFirstPage.
 * Each tab's page is created the first time its tab is selected and refreshed with
 * ApplyChangedGlobalInfo on later selections, and the plan page can forward a group expression to
 * the DataGroup page. Ribbon handlers open owned dialogs, export the user settings folder as a zip
 * and import one back. CoreApp busy events show a progress indicator and disable the content panel
 * until the matching end event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using System.ComponentModel;
using ZalvaNex.CP.App.Properties;
using System.Windows.Threading;
using System.IO;

namespace ZalvaNex.CP.App
{
    public partial class MainWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Tab pages are created lazily in RGBMainTabControl_SelectedItemChanged, so each field
        /// stays null until its tab is first selected. _dataPlanPage is the exception:
        /// LoadFirstPage creates it.
        /// </summary>
        private DataTendencyPage _dataTendencyPage = null;
        private DataStatisticsPage _dataStatisticsPage = null;
        private DataGroupPage _dataGroupPage = null;
        private DataPlanPage _dataPlanPage = null;
        private DataLenRePage _dataLenRePage = null;
        private DataYiLouPage _dataYiLouPage = null;
        private CaiPiaoOnlinePage _caiPiaoOnlinePage = null;
        /// <summary>
        /// Holds the single open data window; its Closed handler resets this to null so the next
        /// click creates a fresh one.
        /// </summary>
        private DataViewWindow _dataWindow = null;

        /// <summary>
        /// These tab items are created only in the constructor, and only when their ServiceState
        /// conditions hold; otherwise they remain null.
        /// </summary>
        private RGBMainTabItem _tabItem_DataGroup;
        private RGBMainTabItem _tabItem_LenRe;
        private RGBMainTabItem _tabItem_YiLou;
        private RGBMainTabItem _tabItem_Tendency;
        private RGBMainTabItem _tabItem_Statistics;
        private RGBMainTabItem _tabItem_CaiPiaoOnline;

        /// <summary>
        /// Three states: false means Loaded has not run, null means it is running, and true means
        /// it has finished.
        /// </summary>
        private bool? _isLoaded = false;

        public MainWindow()
        {
            InitializeComponent();

            Title = CoreApp.Current.AppFullName;
            TabControl_Main.StartMenuTitle = CoreApp.Current.AppFullName;

            // A negative ServiceState replaces the expiration item's header with a purchase label,
            // and ExpirationItem_Click then opens the buy page instead of showing the expiry.
            if (CoreClient.Current.ServiceState < 0)
            {
                ExpirationItem.Header = "购买软件授权";
            }

            // Small screens start maximized. For example, a 1366 x 668 work area fails the 700
            // height test, so the window is maximized.
            if (System.Windows.SystemParameters.WorkArea.Height < 700 ||
                System.Windows.SystemParameters.WorkArea.Width < 1024)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }

            // States 0, 1 and 2 hide settings export and import; negative states and states above
            // 2 keep them.
            if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                Button_ExportSetting.Visibility = Visibility.Collapsed;
                Button_ImportSetting.Visibility = Visibility.Collapsed;
            }

            // The DataGroup tab needs both conditions. HideSouShui must be false, and ServiceState
            // must be above 1 or negative. With state 1 the tab is never created and
            // _tabItem_DataGroup stays null.
            if (CoreApp.Current.HideSouShui == false)
            {
                if (CoreClient.Current.ServiceState > 1 || CoreClient.Current.ServiceState < 0)
                {
                    _tabItem_DataGroup = new RGBMainTabItem() { Header = "缩水组号" };
                    _tabItem_DataGroup.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
                    this.TabControl_Main.Items.Add(_tabItem_DataGroup);
                }
            }

            // Tabs are appended in creation order, so with every condition met the order is
            // DataGroup, LenRe, YiLou, Tendency, Statistics, CaiPiaoOnline. With state 1 only
            // LenRe, Statistics and CaiPiaoOnline are added.
            _tabItem_LenRe = new RGBMainTabItem() { Header = "冷热分析" };
            _tabItem_LenRe.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
            this.TabControl_Main.Items.Add(_tabItem_LenRe);


            if (CoreClient.Current.ServiceState > 1 || CoreClient.Current.ServiceState < 0)
            {
                _tabItem_YiLou = new RGBMainTabItem() { Header = "遗漏分析" };
                _tabItem_YiLou.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
                this.TabControl_Main.Items.Add(_tabItem_YiLou);

                _tabItem_Tendency = new RGBMainTabItem() { Header = "指标走势" };
                _tabItem_Tendency.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
                this.TabControl_Main.Items.Add(_tabItem_Tendency);
            }

            _tabItem_Statistics = new RGBMainTabItem() { Header = "指标统计" };
            _tabItem_Statistics.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
            this.TabControl_Main.Items.Add(_tabItem_Statistics);


            _tabItem_CaiPiaoOnline = new RGBMainTabItem() { Header = "在线购彩" };
            _tabItem_CaiPiaoOnline.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
            this.TabControl_Main.Items.Add(_tabItem_CaiPiaoOnline);

            // Data loading is deferred to Loaded so the window and its named controls exist before
            // busy indicators or pages are shown.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns on true (already done) and on null (still running), so a Loaded raised
            // again, even during this handler, does no second setup.
            if (_isLoaded == true || !_isLoaded.HasValue)
            {
                return;
            }
            _isLoaded = null;

            // The update check runs before any data work, with its window centered on this one.
            new CheckUpdateWindow() { Owner = this, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner }.CheckUpdate();

            //用户名显示
            barItem_User.Header = CoreClient.Current.UserInfo.UserName;

            //彩种切换初始化
            Lottery_LotteryType.Visibility = CoreClient.Current.LotteryManager.AllLotteryInfos.Count > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The lottery selector shows only when more than one lottery is available. Its
            // DataContext is the current lottery, and LotteryManager_CurrentLotteryInfoChanged
            // resets it.
            Lottery_LotteryType.ItemsSource = CoreClient.Current.LotteryManager.AllLotteryInfos;
            Lottery_LotteryType.DataContext = CoreClient.Current.LotteryManager.CurrentLotteryInfo;

            // 玩法切换初始化
            Lottery_PlayType.Visibility = CoreClient.Current.LotteryManager.PlayTypes.Count > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The play type selector follows the same rule, and GlobalInfo_CurrentPlayTypeChanged
            // keeps its DataContext in step with the manager.
            Lottery_PlayType.ItemsSource = CoreClient.Current.LotteryManager.PlayTypes;
            Lottery_PlayType.DataContext = CoreClient.Current.LotteryManager.CurrentPlayType;
            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += new EventHandler<RGBValueChangedEventArgs>(GlobalInfo_CurrentPlayTypeChanged);


            // These subscriptions are removed in OnClosing, so a closed window no longer toggles
            // the busy indicator.
            CoreApp.Current.BeginBusy += new EventHandler<RGBEventArgs>(Current_BeginBusy);
            CoreApp.Current.EndBusy += new EventHandler<RGBEventArgs>(Current_EndBusy);

            // 中奖数据错误提示
            CoreClient.Current.LotteryManager.CurrentLotteryInfoChanged += new EventHandler<RGBValueChangedEventArgs>(LotteryManager_CurrentLotteryInfoChanged);
            CoreClient.Current.DataManager.DataUpdateError += new EventHandler<RGBEventArgs>(DataManager_DataUpdateError);

            CoreClient.Current.UserLotterySettings.GetAttributeValue("AutoUpdateData");

            // Every path reaches LoadFirstPage, either directly or through
            // FirstUpdateDataCallback. With a negative state, data is fetched only when the data
            // source is empty; otherwise the AutoUpdateData flag decides.
            if (CoreClient.Current.ServiceState < 0)
            {
                if (CoreClient.Current.DataManager.DataSource.Count == 0)
                {
                    CoreClient.Current.UpdateData((ret) =>
                    {
                        FirstUpdateDataCallback(ret);

                    });

                    // The busy indicator is raised right after the update request, and
                    // FirstUpdateDataCallback lowers it with RaiseEndBusy.
                    CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...", null);
                }
                else
                {
                    LoadFirstPage();
                }
            }
            else if (CoreClient.Current.AutoUpdateData)
            {
                CoreClient.Current.UpdateData((ret) =>
                {
                    FirstUpdateDataCallback(ret);

                }); CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...", null);
            }
            else
            {
                LoadFirstPage();
            }

            // Marks setup complete, so later Loaded events return at the guard above.
            _isLoaded = true;
        }

        /// <summary>
        /// After a lottery change the user is logged off before the message appears, so the new
        /// lottery is used only after signing in again.
        /// </summary>
        void LotteryManager_CurrentLotteryInfoChanged(object sender, RGBValueChangedEventArgs e)
        {
            Lottery_LotteryType.DataContext = CoreClient.Current.LotteryManager.CurrentLotteryInfo;

            CoreApp.Current.Logoff();
            RGBMessageBox.Show("已经切换彩种，请重新登陆软件。", "信息提示");
        }

        void GlobalInfo_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            Lottery_PlayType.DataContext = CoreClient.Current.LotteryManager.CurrentPlayType;
        }

        void Current_EndBusy(object sender, RGBEventArgs e)
        {
            ChangedBusyState(false);
        }

        void Current_BeginBusy(object sender, RGBEventArgs e)
        {
            // Expects Param to be an object array with the busy text at index 1; ChangedBusyState
            // shows it as the indicator title.
            ChangedBusyState(true, ((object[])e.Param)[1].ToString());
        }

        void DataManager_DataUpdateError(object sender, RGBEventArgs e)
        {
            // Shows the last element of the Param object array as the error text, whatever the
            // array length.
            RGBMessageBox.Show(((object[])e.Param)[((object[])e.Param).Length - 1].ToString(), "错误提示", this, RGBMesType.Error);
        }

        //内部方法---------------------
        private void ExpirationItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A non-negative state shows the expiry in zh-cn format; when ServiceExpiration has no
            // value, a lifetime-license message is shown instead.
            if (CoreClient.Current.ServiceState >= 0)
            {
                string _msg = CoreClient.Current.UserInfo.ServiceExpiration.HasValue ? "授权到期时间是： " + CoreClient.Current.UserInfo.ServiceExpiration.Value.ToString(new System.Globalization.CultureInfo("zh-cn")) : "终生授权，永不过期。";

                RGBMessageBox.Show(_msg, "软件到期时间", this);
            }
            else
            {
                AppServices.OpenUri(new Uri(Properties.Resources.BuyUrl, UriKind.Absolute));
            }
        }

        private void Button_Help_Click(object sender, RoutedEventArgs e)
        {
            // The About button is matched on Source and the update note on OriginalSource; any
            // other source opens the contact page.
            if (e.Source == Button_About)
            {
                var _aboutWin = new AboutWindow() { Owner = this, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                _aboutWin.ShowDialog();
            }
            else if (e.OriginalSource == Button_UpdateNote)
            {
                var _updateNoteWin = new UpdateNoteWindow() { Owner = this };
                _updateNoteWin.ShowDialog();
            }
            else
            {
                AppServices.OpenUri(new Uri(Properties.Resources.ContactUrl));
            }
        }

        private void Button_LotteryData_Click(object sender, RoutedEventArgs e)
        {
            // A negative state only offers the purchase dialog and never opens the data window.
            if (CoreClient.Current.ServiceState < 0)
            {
                var _buyWin = new ServiceBuyWindow() { Owner = Window.GetWindow(this) };
                _buyWin.ShowDialog();

                return;
            }

            // Only one data window exists at a time; a second click brings the open one to the
            // front.
            if (_dataWindow != null)
            {
                _dataWindow.Activate();

                return;
            }

            _dataWindow = new DataViewWindow() { Owner = this };
            // Clearing the field on Closed is what lets a later click create a new window.
            _dataWindow.Closed += new System.EventHandler((ss, ee) =>
            {
                _dataWindow = null;
            });
            _dataWindow.Show();
        }

        private void Button_Tools_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all tool buttons and branches on OriginalSource.
            if (e.OriginalSource == Button_Setting)
            {
                if (CoreClient.Current.ServiceState < 0)
                {
                    var _buyWin = new ServiceBuyWindow() { Owner = Window.GetWindow(this) };
                    _buyWin.ShowDialog();

                    return;
                }

                var _setWin = new SysSettingWindow() { Owner = this };
                _setWin.ShowDialog();
            }
            else if (e.OriginalSource == Button_ResetSetting)
            {
                if (e.OriginalSource == Button_ResetSetting)
                {
                    // Nothing is deleted unless the user confirms. Confirming removes the whole
                    // user lottery folder recursively, then logs off so the next login starts from
                    // empty settings.
                    if (RGBMessageBox.Show("重置用户配置将会清空当前用户所有的数据，确定执行吗？", "操作提示", this, RGBMesType.Warning, RGBMesButtons.OKCanel) == RGBMesResult.OK)
                    {
                        Directory.Delete(CoreClient.Current.UserLotteryFolderPath, true);
                        RGBMessageBox.Show("用户配置重置成功，需要重新登陆软件。", "信息提示");

                        CoreApp.Current.Logoff();
                    }
                }
            }
            else if (e.OriginalSource == Button_ExportSetting)
            {
                System.Windows.Forms.SaveFileDialog _saveDialog = new System.Windows.Forms.SaveFileDialog();
                // The configuration file extension is AppInnerName, so export and import share the
                // same filter.
                _saveDialog.Filter = Properties.Resources.AppName + "配置文件(*." + Properties.Resources.AppInnerName + ")|*." + Properties.Resources.AppInnerName;
                _saveDialog.FileName = CoreClient.Current.UserInfo.UserName + "_" + Properties.Resources.AppName + "配置文件";
                if (_saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string file = _saveDialog.FileName;

                    // UTF-8 keeps non-ASCII file names in the user folder intact inside the
                    // archive.
                    using (Ionic.Zip.ZipFile _zipFile = new Ionic.Zip.ZipFile(System.Text.Encoding.UTF8))
                    {
                        // The folder's contents are zipped with paths relative to that folder,
                        // which is the layout the import check and extraction expect.
                        _zipFile.AddDirectory(CoreClient.Current.UserLotteryFolderPath);
                        _zipFile.Save(file);
                    }

                    RGBMessageBox.Show("用户配置文件导出成功。", "信息提示");
                }
            }
            else if (e.OriginalSource == Button_ImportSetting)
            {
                System.Windows.Forms.OpenFileDialog _openDialog = new System.Windows.Forms.OpenFileDialog();
                _openDialog.Filter = Properties.Resources.AppName + "配置文件(*." + Properties.Resources.AppInnerName + ")|*." + Properties.Resources.AppInnerName;
                if (_openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The confirmation comes after the file is chosen but before it is read, so
                    // cancelling leaves everything unchanged.
                    if (RGBMessageBox.Show("导入配置将会清空当前用户目前已有的的配置和数据，确定执行吗？", "操作提示", this, RGBMesType.Warning, RGBMesButtons.OKCanel) != RGBMesResult.OK)
                    {
                        return;
                    }

                    string file = _openDialog.FileName;

                    try
                    {
                        using (Ionic.Zip.ZipFile _zipFile = Ionic.Zip.ZipFile.Read(file))
                        {
                            foreach (var item in _zipFile)
                            {
                                // Each entry is checked against the live user folder. The
                                // extraction target folder + ".import" has the same relative
                                // layout, so an entry accepted here stays inside that folder.
                                if (!IsInsideFolder(CoreClient.Current.UserLotteryFolderPath, item.FileName))
                                {
                                    throw new InvalidDataException(item.FileName);
                                }
                            }

                            // Runs only after every entry passed the check above, so an archive
                            // with an entry that resolves outside the user folder throws before
                            // anything is touched. The archive is extracted beside the user folder,
                            // which it then replaces, so a failed extraction (a full disk) or a
                            // locked file leaves the current settings intact.
                            string folder = CoreClient.Current.UserLotteryFolderPath.TrimEnd('\\', '/');
                            // Leftovers from an earlier import are removed first, because
                            // Directory.Move throws when its destination already exists.
                            if (Directory.Exists(folder + ".import")) Directory.Delete(folder + ".import", true);
                            if (Directory.Exists(folder + ".old")) Directory.Delete(folder + ".old", true);

                            foreach (var item in _zipFile)
                            {
                                item.Extract(folder + ".import");
                            }
                            // The old folder is renamed aside before the imported one takes its
                            // name. If the second move fails, the settings remain under folder +
                            // ".old".
                            Directory.Move(folder, folder + ".old");
                            Directory.Move(folder + ".import", folder);
                            Directory.Delete(folder + ".old", true);
                        }
                        RGBMessageBox.Show("用户配置文件导入成功，需要重新登陆软件。", "信息提示");

                        CoreApp.Current.Logoff();
                    }
                    catch (Exception ex)
                    {
                        // Entry check failures and unreadable archives both show a generic
                        // bad-file message; any other exception shows its own message.
                        RGBMessageBox.Show(ex is InvalidDataException || ex is Ionic.Zip.ZipException ? "错误的配置文件！" : ex.Message, "信息提示");
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether a zip entry name stays inside baseFolder after it is resolved to a full
        /// path.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            string _root = Path.GetFullPath(baseFolder);
            if (!_root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                _root += Path.DirectorySeparatorChar;
            }
            string _target = Path.GetFullPath(Path.Combine(_root, entryName));
            // The comparison ignores case because Windows paths are case-insensitive.
            return _target.StartsWith(_root, StringComparison.OrdinalIgnoreCase);
        }

        private void EditPwd_Click(object sender, RoutedEventArgs e)
        {
            AppServices.OpenUri(new Uri(Properties.Resources.ChangedPwdUrl));
        }

        private void ResetPwd_Click(object sender, RoutedEventArgs e)
        {
            AppServices.OpenUri(new Uri(Properties.Resources.ResetPwdUrl));
        }

        private void ChangeUser_Click(object sender, RoutedEventArgs e)
        {
            CoreApp.Current.Logoff();
        }

        private void Lottery_LotteryType_Click(object sender, RoutedEventArgs e)
        {
            // Clicks bubbling from anything but a SplitMenuItem, such as the split button itself,
            // are ignored.
            if ((e.OriginalSource as SplitMenuItem) == null)
            {
                return;
            }

            // The item's DataContext is a LotteryInfo from the selector's ItemsSource.
            // LotteryManager_CurrentLotteryInfoChanged reacts when the manager raises its change
            // event.
            CoreClient.Current.LotteryManager.CurrentLotteryInfo = (LotteryInfo)(e.OriginalSource as SplitMenuItem).DataContext;
        }

        private void Lottery_PlayType_Click(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as SplitMenuItem) == null)
            {
                return;
            }
            // Same as the lottery selector, but the DataContext is a LotteryPlayType.
            CoreClient.Current.LotteryManager.CurrentPlayType = (LotteryPlayType)(e.OriginalSource as SplitMenuItem).DataContext;
        }

        private void RGBMainTabControl_SelectedItemChanged(object sender, ValueChangedEventArgs e)
        {
            // Tabs that were never created are null, so a non-null selected item can never match
            // them and those branches are skipped.
            var _tabItem = e.NewValue as RGBMainTabItem;

            if (_tabItem == null)
            {
                return;
            }

            // Each branch builds its page on first selection and sets it as the tab's child. Later
            // selections call ApplyChangedGlobalInfo so the page picks up lottery or play type
            // changes made while another tab was shown.
            if (_tabItem == _tabItem_Tendency)
            {
                if (_dataTendencyPage == null)
                {
                    _dataTendencyPage = new DataTendencyPage();
                    _tabItem.Child = _dataTendencyPage;
                }
                else
                {
                    _dataTendencyPage.ApplyChangedGlobalInfo();
                }
            }
            else if (_tabItem == _tabItem_Statistics)
            {
                if (_dataStatisticsPage == null)
                {
                    _dataStatisticsPage = new DataStatisticsPage();
                    _tabItem.Child = _dataStatisticsPage;
                }
                else
                {
                    _dataStatisticsPage.ApplyChangedGlobalInfo();
                }
            }
            else if (_tabItem == _tabItem_LenRe)
            {
                if (_dataLenRePage == null)
                {
                    _dataLenRePage = new DataLenRePage();
                    _tabItem.Child = _dataLenRePage;
                }
                else
                {
                    _dataLenRePage.ApplyChangedGlobalInfo();
                }
            }
            else if (_tabItem == _tabItem_YiLou)
            {
                if (_dataYiLouPage == null)
                {
                    _dataYiLouPage = new DataYiLouPage();
                    _tabItem.Child = _dataYiLouPage;
                }
                else
                {
                    _dataYiLouPage.ApplyChangedGlobalInfo();
                }
            }
            else if (_tabItem == _tabItem_CaiPiaoOnline)
            {
                if (_caiPiaoOnlinePage == null)
                {
                    _caiPiaoOnlinePage = new CaiPiaoOnlinePage();
                    _tabItem.Child = _caiPiaoOnlinePage;
                }
                else
                {
                    _caiPiaoOnlinePage.ApplyChangedGlobalInfo();
                }
            }
            else if (_tabItem == _tabItem_DataGroup)
            {
                if (_dataGroupPage == null)
                {
                    _dataGroupPage = new DataGroupPage();
                    _tabItem.Child = _dataGroupPage;
                }
                else
                {
                    _dataGroupPage.ApplyChangedGlobalInfo();
                }
            }
            else if (_tabItem == TabItem_DataPlan)
            {
                // LoadFirstPage normally creates this page already, so this branch usually only
                // refreshes it. Both creation paths attach the SendGroupExpression handler.
                if (_dataPlanPage == null)
                {
                    _dataPlanPage = new DataPlanPage();
                    _dataPlanPage.SendGroupExpression += new EventHandler<RGBEventArgs>(_dataPlanPage_SendGroupExpression);
                    _tabItem.Child = _dataPlanPage;
                }
                else
                {
                    _dataPlanPage.ApplyChangedGlobalInfo();
                }
            }
        }

        void _dataPlanPage_SendGroupExpression(object sender, RGBEventArgs e)
        {
            // Param is an object array: index 0 is the plan, index 1 the DMSMObject and index 2 a
            // flag. A null expression is ignored.
            if (((object[])e.Param)[1] == null)
            {
                return;
            }
            // The shrink-group tab exists only when it was created in the constructor. When it was
            // hidden or the level was too low, there is no page to receive the expression.
            if (_tabItem_DataGroup == null)
            {
                return;
            }
            // Selecting the tab goes through RGBMainTabControl_SelectedItemChanged, which creates
            // _dataGroupPage on first use. The handoff is queued on the dispatcher so it runs
            // after that selection has been handled.
            _tabItem_DataGroup.IsSelected = true;
            this.Dispatcher.BeginInvoke(new Action(() => { _dataGroupPage.AddDataPlanGroupExpression(((object[])e.Param)[0] as IDataPlan, ((object[])e.Param)[1] as DMSMObject, (bool)((object[])e.Param)[2]); }));

        }

        private void RGBMainTabControl_StartMenuContentOpeneChanged(object sender, EventArgs e)
        {
            // The contact page loads only the first time the start menu content changes, so later
            // openings keep whatever page the browser is showing.
            if (webBrowser.Source == null)
            {
                webBrowser.Source = new Uri(Properties.Resources.ContactUrl);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call runs first so any cancellation is known; handlers are removed only
            // when the window is really closing.
            base.OnClosing(e);

            if (!e.Cancel)
            {
                // A new delegate built from the same instance method compares equal to the one
                // added in MainWindow_Loaded, so this removes that subscription.
                CoreApp.Current.BeginBusy -= new EventHandler<RGBEventArgs>(Current_BeginBusy);
                CoreApp.Current.EndBusy -= new EventHandler<RGBEventArgs>(Current_EndBusy);
            }
        }

        private void FirstUpdateDataCallback(ObjectResult ret)
        {
            // The busy indicator is lowered before any message. A null result shows nothing, and a
            // Result other than 1 shows its Remarks as an error; either way the first page loads.
            CoreApp.Current.RaiseEndBusy(this, 0);

            if (ret != null && ret.Result != 1)
            {
                RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error);
            }
            LoadFirstPage();
        }

        private void LoadFirstPage()
        {
            // The plan tab is filled and selected here, so it is the page shown after startup.
            _dataPlanPage = new DataPlanPage();
            _dataPlanPage.SendGroupExpression += new EventHandler<RGBEventArgs>(_dataPlanPage_SendGroupExpression);
            TabItem_DataPlan.Child = _dataPlanPage;
            TabItem_DataPlan.IsSelected = true;

            if (CoreClient.Current.ServiceState < 0)
            {
                // The trial notice is queued on the dispatcher so it opens after the current work
                // finishes; the return skips the first-login and weekly notices.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var _win = new TrySoftNoticeWindow() { Owner = this };
                    _win.ShowDialog();
                }));
                return;
            }

            // On first login the update note is shown and the weekly notice is skipped.
            if (CoreClient.Current.IsFirstLogin)
            {
                CoreApp.Current.ShowUpdateNote();

                return;
            }

            if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                DateTime _now = DateTime.Now;
                // LatestNoticeDate is written with DateTime.ToString and read back with
                // Convert.ToDateTime, both in the current culture.
                string _dt = CoreClient.Current.UserLotterySettings.GetAttributeValue<string>("LatestNoticeDate", "");
                // The first time, only today's date is stored, so the notice first appears a week
                // later.
                if (string.IsNullOrEmpty(_dt))
                {
                    CoreClient.Current.UserLotterySettings.SetAttributeValue("LatestNoticeDate", _now.ToString());
                    return;
                }

                var _ldt = Convert.ToDateTime(_dt);
                // The notice shows once seven full days have passed. A date stored 6 days and 23
                // hours ago gives AddDays(7) an hour in the future, so nothing is shown.
                if (_ldt.AddDays(7) <= _now)
                {

                    // The date is refreshed before the window opens, so the next notice comes
                    // seven days after this one.
                    CoreClient.Current.UserLotterySettings.SetAttributeValue("LatestNoticeDate", _now.ToString());
                    var _win = new RGBWindow()
                    {
                        Title = "温馨提示",
                        Owner = this,
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                        ResizeMode = System.Windows.ResizeMode.NoResize
                    };

                    // The top margin leaves room for the window's title area above the link.
                    var _grid = new Grid() { Margin = new Thickness(0, 28, 0, 0) };

                    HyperlinkButton _hyper = new HyperlinkButton() { Margin = new Thickness(20), Content = "《" + CoreApp.Current.AppName + "》专业版已更新升级，如需升级到专业版请联系QQ：" + Properties.Resources.ContactQQ, NavigateUri = new Uri("http://wpa.qq.com/msgrd?v=3&uin=" + Properties.Resources.ContactQQ + "&site=qq&menu=yes") };

                    _grid.Children.Add(_hyper);
                    _win.Content = _grid;
                    _win.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The title changes only when turning busy on, and the content panel is disabled for as
        /// long as the indicator runs.
        /// </summary>
        private void ChangedBusyState(bool busy, string remark = "请稍候...")
        {
            if (busy)
            {
                ProgressIndicatorMain.Title = remark;
            }
            ProgressIndicatorMain.IsIndicating = busy;
            ContentPanel.IsEnabled = !busy;
        }

        private void UpdateDataCallback(ObjectResult ret)
        {
            // The indicator is lowered first. A null result shows nothing, Result 1 shows Remarks
            // as information, and any other value shows them as an error.
            CoreApp.Current.RaiseEndBusy(this, 0);

            if (ret == null)
            {
                return;
            }

            if (ret.Result == 1)
            {
                RGBMessageBox.Show(ret.Remarks, "信息提示", this, RGBMesType.Information);
            }
            else
            {
                RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error);
            }
        }

        private void UpdateDataCallbackForChangeLottery(ObjectResult ret)
        {
            // Shows the name of the current lottery without looking at ret.
            CoreApp.Current.RaiseEndBusy(this, 0);
            RGBMessageBox.Show("当前彩种切换到：" + CoreClient.Current.LotteryManager.CurrentLotteryInfo.Name, "信息提示", this, RGBMesType.Information);
        }
    }
}
