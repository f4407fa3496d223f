/*
 * Main window shown after login. The constructor sets the title and hides buttons according to
 * ServiceState. The first Loaded event checks for updates, binds the lottery and play-type menus,
 * subscribes to global events, and then either starts a data update or goes straight to
 * LoadFirstPage; the update callback also ends in LoadFirstPage. LoadFirstPage uses a one-shot
 * timer to open the plan tab and show notices. Each feature button lazily creates one page, wraps
 * it in a tab and keeps the tab in the page's Tag so later clicks reselect it. BeginBusy and
 * EndBusy events from CoreApp drive a progress indicator that disables the tab control, and the
 * settings buttons zip up or replace the user folder.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ZalvaNex.Controls;
using System.IO;
using Ionic.Zip;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 主窗口 - 用户登陆后的主页面
    /// </summary>
    public partial class MainWindow2 : RGBRibbonWindow
    {
        /// <summary>
        /// Each page field stays null until its button first runs; after that the page is kept and
        /// its tab is reselected, so each feature gets at most one tab.
        /// </summary>
        private DataTendencyPage _dataTendencyPage;
        private DataStatisticsPage _dataStatisticsPage;
        private DataGroupPage _dataGroupPage;
        private DataPlanPage _dataPlanPage;
        private DataLenRePage _dataLenRePage;
        private DataYiLouPage _dataYiLouPage;
        /// <summary>
        /// Separate top-level window, reset to null by its Closed handler so the next click creates
        /// a fresh one instead of activating a closed window.
        /// </summary>
        private DataViewWindow _dataWindow;
        /// <summary>
        /// Three states: false before the first Loaded run, null while it runs and true once it has
        /// finished; any value other than false makes later Loaded events return at once, so the
        /// subscriptions and the first data update happen only once.
        /// </summary>
        private bool? _isLoaded = false;

        public MainWindow2()
        {
            InitializeComponent();

            this.Title = CoreApp.Current.AppFullName;

            //测试版本
            if (CoreClient.Current.ServiceState < 0)
            {
                // While ServiceState is negative the authorization button becomes a red purchase
                // prompt; Button_Authorization_Click uses the same sign test and opens the
                // purchase page instead of showing the expiry.
                Button_Authorization_Text.Text = "购买软件授权";
                Button_Authorization_Text.Foreground = Brushes.Red;
            }

            if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                // States 0, 1 and 2 hide export and import; a negative state or one above 2 leaves
                // both buttons visible.
                Button_ExportSetting.Visibility = Visibility.Collapsed;
                Button_ImportSetting.Visibility = Visibility.Collapsed;
            }

            if (CoreApp.Current.HideSouShui)//和县快三，不显示缩水功能
            {
                // Only the ribbon entry is hidden; _dataPlanPage_SendGroupExpression still calls
                // Button_F_SuoShui_Click directly, so the group tab can still be opened from the
                // plan page.
                Button_F_SuoShui.Visibility = Visibility.Collapsed;
            }

            // The update check dialog needs this window as owner and the menus are bound to named
            // elements, so that work waits for Loaded.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        #region - 一般事件 -

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded != false)
                return;
            _isLoaded = null;

            // The update check runs before the menus are bound and before any data update starts.
            CheckUpdateWindow win = new CheckUpdateWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            win.CheckUpdate();

            GroupTitle_User.Title = CoreClient.Current.UserInfo.UserName;

            //彩种类型
            this.RGBMenu_LotteryType.Visibility =
                CoreClient.Current.LotteryManager.AllLotteryInfos.Count <= 1 ? Visibility.Collapsed : Visibility.Visible;
            // The lottery menu is hidden when AllLotteryInfos holds zero or one entry (Count <=
            // 1), since there is nothing to switch to; ItemsSource lists every lottery and
            // DataContext holds the current one for display.
            this.SplitMenuItem_LotteryType.ItemsSource = CoreClient.Current.LotteryManager.AllLotteryInfos;
            this.SplitMenuItem_LotteryType.DataContext = CoreClient.Current.LotteryManager.CurrentLotteryInfo;

            //玩法类型
            this.RGBMenu_PlayType.Visibility =
                CoreClient.Current.LotteryManager.PlayTypes.Count <= 1 ? Visibility.Collapsed : Visibility.Visible;
            // Same rule for play types: with a single play type the menu is collapsed.
            this.SplitMenuItem_PlayType.ItemsSource = CoreClient.Current.LotteryManager.PlayTypes;
            this.SplitMenuItem_PlayType.DataContext = CoreClient.Current.LotteryManager.CurrentPlayType;
            // These handlers rebind the play-type menu, show and hide the busy indicator, log off
            // on a lottery switch and report update errors; they are attached after the guard, so
            // only once.
            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += GlobalInfo_CurrentPlayTypeChanged;
            CoreApp.Current.BeginBusy += Current_BeginBusy;
            CoreApp.Current.EndBusy += Current_EndBusy;
            CoreClient.Current.LotteryManager.CurrentLotteryInfoChanged += LotteryManager_CurrentLotteryInfoChanged;
            CoreClient.Current.DataManager.DataUpdateError += DataManager_DataUpdateError;

            //测试客户端需要判断自动更新，否则测试的时候，服务器会白白的多很多访问日志
            CoreClient.Current.UserLotterySettings.GetAttributeValue("AutoUpdateData");
            // A negative state updates only when no data is cached yet (DataSource.Count == 0);
            // other states follow AutoUpdateData. Every branch reaches LoadFirstPage, either
            // directly or through FirstUpdateDataCallback.
            if (CoreClient.Current.ServiceState < 0)
            {
                if (CoreClient.Current.DataManager.DataSource.Count == 0)
                {
                    // Current_BeginBusy takes the second element of the busy event's parameter
                    // array as the indicator title, and FirstUpdateDataCallback raises EndBusy
                    // when the update returns.
                    CoreClient.Current.UpdateData(FirstUpdateDataCallback);

                    CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...");
                }
                else
                {
                    this.LoadFirstPage();
                }
            }
            else
            {
                if (CoreClient.Current.AutoUpdateData)
                {
                    CoreClient.Current.UpdateData(FirstUpdateDataCallback);
                    CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...");
                }
                else
                {
                    this.LoadFirstPage();
                }
            }

            // Set only after every branch has run; because null also fails the guard, a Loaded
            // event raised during this run is ignored as well.
            _isLoaded = true;
        }
        /// <summary>
        /// The menu is rebound first, then the user is logged off and asked to log in again, so a
        /// lottery switch only takes effect through a new login.
        /// </summary>
        void LotteryManager_CurrentLotteryInfoChanged(object sender, RGBValueChangedEventArgs e)
        {
            this.SplitMenuItem_LotteryType.DataContext = CoreClient.Current.LotteryManager.CurrentLotteryInfo;
            CoreApp.Current.Logoff();
            RGBMessageBox.Show("已经切换彩种，请重新登陆软件。");
        }
        /// <summary>
        /// Only the menu is rebound here; open pages take up global changes when their tab is
        /// selected, through ApplyChangedGlobalInfo in TabControl_Main_SelectedItemChanged.
        /// </summary>
        void GlobalInfo_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            this.SplitMenuItem_PlayType.DataContext = CoreClient.Current.LotteryManager.CurrentPlayType;
        }

        /// <summary>
        /// No remark is passed, so the title from the last BeginBusy stays and only the indicator
        /// and the disabled tab control are reset.
        /// </summary>
        void Current_EndBusy(object sender, RGBEventArgs e)
        {
            ChangedBusyState(sender as FrameworkElement, false);
        }
        void Current_BeginBusy(object sender, RGBEventArgs e)
        {
            // e.Param must be an object array with at least two elements; element 1 becomes the
            // indicator title, and any other shape throws here.
            ChangedBusyState(sender as FrameworkElement, true, ((object[])e.Param)[1].ToString());
        }
        void DataManager_DataUpdateError(object sender, RGBEventArgs e)
        {
            // The last element of the parameter array is shown as the message, so for a
            // three-element array the text comes from index 2.
            RGBMessageBox.Show(((object[])e.Param)[((object[])e.Param).Length - 1].ToString(), "错误提示", this, RGBMesType.Error);
        }

        private void Button_ChangePwd_Click(object sender, RoutedEventArgs e)
        {
            // The address comes from the resource string ChangedPwdUrl and is handed to
            // AppServices.OpenUri.
            AppServices.OpenUri(new Uri(Properties.Resources.ChangedPwdUrl));
        }

        private void Button_Authorization_Click(object sender, RoutedEventArgs e)
        {
            if (CoreClient.Current.ServiceState >= 0)
            {
                string dateString;
                // A null ServiceExpiration means a lifetime license; otherwise the expiry is
                // formatted with the zh-cn culture so the date reads the same on any system
                // locale.
                if (CoreClient.Current.UserInfo.ServiceExpiration == null)
                    dateString = "终生授权，永不过期。";
                else
                    dateString = "授权到期时间是： " + CoreClient.Current.UserInfo.ServiceExpiration.Value.ToString(new System.Globalization.CultureInfo("zh-cn"));
                RGBMessageBox.Show(dateString, "软件授权信息", this);
            }
            else
            {
                // UriKind.Absolute makes the Uri constructor throw if BuyUrl is not an absolute
                // address.
                AppServices.OpenUri(new Uri(Properties.Resources.BuyUrl, UriKind.Absolute));
            }
        }

        private void Button_Logoff_Click(object sender, RoutedEventArgs e)
        {
            // Logoff is also the end step of import, reset and a lottery switch.
            CoreApp.Current.Logoff();
        }

        /// <summary>
        /// 导出配置文件
        /// 1、用户选择保存路径
        /// 2、将用户文件夹压缩打包保存到指定位置
        /// </summary>
        private void Button_ExportSetting_Click(object sender, RoutedEventArgs e)
        {
            // The filter uses AppInnerName as the file extension, so export and import look for
            // the same "*.<AppInnerName>" files; the default name is the user name, "_" and the
            // app name followed by the suffix.
            System.Windows.Forms.SaveFileDialog sdg = new System.Windows.Forms.SaveFileDialog();
            sdg.Filter = Properties.Resources.AppName + "配置文件(*." + Properties.Resources.AppInnerName + ")|*." + Properties.Resources.AppInnerName;
            sdg.FileName = CoreClient.Current.UserInfo.UserName + "_" + Properties.Resources.AppName + "配置文件";
            if (sdg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = sdg.FileName;
                // UTF-8 entry names keep non-ASCII file names intact; AddDirectory with no archive
                // path stores the folder's contents relative to its root, which is the layout
                // import extracts into the replacement folder.
                using (ZipFile zip = new ZipFile(Encoding.UTF8))
                {
                    zip.AddDirectory(CoreClient.Current.UserLotteryFolderPath);
                    // Save overwrites the chosen file, and the success message is shown only if
                    // Save returns without throwing.
                    zip.Save(filePath);
                }

                RGBMessageBox.Show("用户配置文件导出成功。");
            }
        }

        private void Button_ImportSetting_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog odg = new System.Windows.Forms.OpenFileDialog();
            // Same filter as export, so only files with the app's own extension are listed.
            odg.Filter = Properties.Resources.AppName + "配置文件(*." + Properties.Resources.AppInnerName + ")|*." + Properties.Resources.AppInnerName;
            if (odg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //询问是否需要重写？
                if (RGBMessageBox.Show("导入配置将会清空当前用户目前已有的的配置和数据，确定执行吗？", "操作提示",
                        this, RGBMesType.Question, RGBMesButtons.YesNo) != RGBMesResult.Yes)
                    return;

                // The user confirms before any file is touched; any answer other than Yes leaves
                // everything as it is.
                string filePath = odg.FileName;
                try
                {
                    // ZipFile.Read throws ZipException for a file that is not a zip archive; the
                    // catch below turns that into the generic wrong-file message.
                    using (ZipFile zip = ZipFile.Read(filePath))
                    {
                        // Every entry is checked before anything is written: an entry that would
                        // resolve outside the user folder (for example "../x.xml") throws
                        // InvalidDataException, so nothing is extracted at all.
                        foreach (ZipEntry ze in zip)
                        {
                            if (!IsInsideFolder(CoreClient.Current.UserLotteryFolderPath, ze.FileName))
                                throw new InvalidDataException(ze.FileName);
                        }
                        // The archive is extracted into a folder beside the user folder, which then
                        // replaces the old one, so the imported archive replaces the settings rather
                        // than merging into them. Files the archive lacks will not survive. A failed
                        // extraction (a full disk) or a locked file leaves the settings as they are.
                        string folder = CoreClient.Current.UserLotteryFolderPath.TrimEnd('\\', '/');
                        // Leftover .import and .old folders from an earlier run are removed first,
                        // because Directory.Move fails when the target already exists and
                        // extraction must start from an empty folder.
                        if (Directory.Exists(folder + ".import")) Directory.Delete(folder + ".import", true);
                        if (Directory.Exists(folder + ".old")) Directory.Delete(folder + ".old", true);
                        foreach (ZipEntry ze in zip)
                        {
                            // Each entry keeps its relative path under the .import folder; since
                            // that folder was just deleted, no existing file can conflict with an
                            // entry.
                            ze.Extract(folder + ".import");
                        }
                        // Order matters: the current folder is moved aside before the imported one
                        // takes its name, and the old copy is deleted only once the new folder is
                        // in place.
                        Directory.Move(folder, folder + ".old");
                        Directory.Move(folder + ".import", folder);
                        Directory.Delete(folder + ".old", true);
                    }
                    // Logging off makes the next login read the replaced settings.
                    RGBMessageBox.Show("用户配置文件导入成功，需要重新登陆软件。");
                    CoreApp.Current.Logoff();
                }
                catch (Exception ex)
                {
                    // InvalidDataException from the entry check and ZipException from reading both
                    // give the generic wrong-file message; any other exception shows its own text.
                    RGBMessageBox.Show(ex is InvalidDataException || ex is ZipException ? "错误的配置文件！" : ex.Message);
                }
            }
        }

        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            // The prefix test ignores case, matching how Windows paths compare.
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void Button_ResetSetting_Click(object sender, RoutedEventArgs e)
        {
            // Only a click whose OriginalSource is the reset button itself is handled; clicks
            // routed here from other elements are ignored.
            if (e.OriginalSource == Button_ResetSetting)
            {
                if (RGBMessageBox.Show("重置用户配置将会清空当前用户所有的数据，确定执行吗？", "操作提示",
                        this, RGBMesType.Question, RGBMesButtons.YesNo) == RGBMesResult.Yes)
                {
                    // The whole user folder is deleted recursively, and the user then has to log
                    // in again.
                    Directory.Delete(CoreClient.Current.UserLotteryFolderPath, true);
                    RGBMessageBox.Show("用户配置重置成功，需要重新登陆软件。");
                    CoreApp.Current.Logoff();
                }
            }
        }

        private void Button_Setting_Click(object sender, RoutedEventArgs e)
        {
            // A negative state opens the purchase window instead of the settings window.
            if (CoreClient.Current.ServiceState < 0)
            {
                ServiceBuyWindow win = new ServiceBuyWindow { Owner = this };
                win.ShowDialog();
                return;
            }
            SysSettingWindow winSet = new SysSettingWindow() { Owner = this };
            winSet.ShowDialog();
        }

        private void Button_Contact_Click(object sender, RoutedEventArgs e)
        {
            AppServices.OpenUri(new Uri(Properties.Resources.ContactUrl));
        }

        private void Button_UpdateNote_Click(object sender, RoutedEventArgs e)
        {
            UpdateNoteWindow win = new UpdateNoteWindow() { Owner = this };
            win.ShowDialog();
        }

        private void Button_About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow win = new AboutWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            win.ShowDialog();
        }

        private void SplitMenuItem_LotteryType_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the clicked sub-item; its DataContext is one of the LotteryInfo
            // objects from ItemsSource. A change of the current lottery is handled by
            // LotteryManager_CurrentLotteryInfoChanged, which logs the user off.
            SplitMenuItem itm = e.OriginalSource as SplitMenuItem;
            if (itm == null)
                return;

            CoreClient.Current.LotteryManager.CurrentLotteryInfo = (LotteryInfo)itm.DataContext;
            // Closes the start menu after a choice.
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        private void SplitMenuItem_PlayType_Click(object sender, RoutedEventArgs e)
        {
            SplitMenuItem itm = e.OriginalSource as SplitMenuItem;
            if (itm == null)
                return;

            // The play type changes in place, with no logoff; GlobalInfo_CurrentPlayTypeChanged
            // rebinds the menu.
            CoreClient.Current.LotteryManager.CurrentPlayType = (LotteryPlayType)itm.DataContext;
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        private void Button_LotteryData_Click(object sender, RoutedEventArgs e)
        {
            // A negative state gets the purchase window instead of the data window.
            if (CoreClient.Current.ServiceState < 0)
            {
                ServiceBuyWindow win = new ServiceBuyWindow { Owner = this };
                win.ShowDialog();
                return;
            }

            // At most one data window exists; a second click brings the open one to the front.
            if (_dataWindow != null)
            {
                _dataWindow.Activate();
                return;
            }
            _dataWindow = new DataViewWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            _dataWindow.Closed += (ss, ee) => { _dataWindow = null; };
            _dataWindow.Show();
        }
        #endregion

        #region - 功能按钮 -

        private void Button_F_LotteryOnline_Click(object sender, RoutedEventArgs e)
        {
            AppServices.OpenUri(new Uri(Properties.Resources.LotteryOnline));
        }

        /// <summary>
        /// Lazy create-or-select for the plan tab. SelectedItemChanged is detached while the tab is
        /// added and selected, so the new page does not get ApplyChangedGlobalInfo during creation;
        /// it is reattached through BeginInvoke so that happens after the queued selection work.
        /// </summary>
        private void Button_F_ZhuiHao_Click(object sender, RoutedEventArgs e)
        {
            if (_dataPlanPage == null)
            {
                TabControl_Main.SelectedItemChanged -= TabControl_Main_SelectedItemChanged;

                _dataPlanPage = new DataPlanPage();
                // The plan page's SendGroupExpression is forwarded to the group page by
                // _dataPlanPage_SendGroupExpression.
                _dataPlanPage.SendGroupExpression += _dataPlanPage_SendGroupExpression;
                RGBMainTabItem tabItem = CreateComponentWindow();
                tabItem.Header = "计划追号";
                tabItem.Child = _dataPlanPage;
                // The tab is kept in the page's Tag so later clicks can reselect it through
                // ActiveWindow.
                _dataPlanPage.Tag = tabItem;
                TabControl_Main.Items.Add(tabItem);
                tabItem.IsSelected = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabControl_Main.SelectedItemChanged += TabControl_Main_SelectedItemChanged;
                }));
            }
            else
            {
                RGBMainTabItem tabItem = _dataPlanPage.Tag as RGBMainTabItem;
                this.ActiveWindow(tabItem);
            }
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        void _dataPlanPage_SendGroupExpression(object sender, RGBEventArgs e)
        {
            // Param holds three elements: the plan at index 0, the expression at index 1 and a
            // bool at index 2; a null expression is ignored.
            if (((object[])e.Param)[1] == null)
                return;

            //切换到缩水组号窗口
            Button_F_SuoShui_Click(null, null);
            
            //填充数据到缩水组号窗口
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The expression is delivered on a later dispatcher pass, after the handler
                // reattachment queued by a just-created group tab has run.
                _dataGroupPage.AddDataPlanGroupExpression(((object[])e.Param)[0] as IDataPlan, ((object[])e.Param)[1] as DMSMObject, (bool)((object[])e.Param)[2]);
            }));
        }

        /// <summary>
        /// Same create-or-select pattern as Button_F_ZhuiHao_Click, for the "缩水组号" tab that
        /// receives expressions from the plan page.
        /// </summary>
        private void Button_F_SuoShui_Click(object sender, RoutedEventArgs e)
        {
            if (_dataGroupPage == null)
            {
                TabControl_Main.SelectedItemChanged -= TabControl_Main_SelectedItemChanged;

                _dataGroupPage = new DataGroupPage();
                RGBMainTabItem tabItem = CreateComponentWindow();
                tabItem.Header = "缩水组号";
                tabItem.Child = _dataGroupPage;
                _dataGroupPage.Tag = tabItem;
                TabControl_Main.Items.Add(tabItem);
                tabItem.IsSelected = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabControl_Main.SelectedItemChanged += TabControl_Main_SelectedItemChanged;
                }));
            }
            else
            {
                RGBMainTabItem tabItem = _dataGroupPage.Tag as RGBMainTabItem;
                this.ActiveWindow(tabItem);
            }
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        /// <summary>
        /// Same create-or-select pattern, for the "冷热分析" tab.
        /// </summary>
        private void Button_F_LenRe_Click(object sender, RoutedEventArgs e)
        {
            if (_dataLenRePage == null)
            {
                TabControl_Main.SelectedItemChanged -= TabControl_Main_SelectedItemChanged;

                _dataLenRePage = new DataLenRePage();
                RGBMainTabItem tabItem = CreateComponentWindow();
                tabItem.Header = "冷热分析";
                tabItem.Child = _dataLenRePage;
                _dataLenRePage.Tag = tabItem;
                TabControl_Main.Items.Add(tabItem);
                tabItem.IsSelected = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabControl_Main.SelectedItemChanged += TabControl_Main_SelectedItemChanged;
                }));
            }
            else
            {
                RGBMainTabItem tabItem = _dataLenRePage.Tag as RGBMainTabItem;
                this.ActiveWindow(tabItem);
            }
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        /// <summary>
        /// Same create-or-select pattern, for the "遗漏分析" tab.
        /// </summary>
        private void Button_F_YiLou_Click(object sender, RoutedEventArgs e)
        {
            if (_dataYiLouPage == null)
            {
                TabControl_Main.SelectedItemChanged -= TabControl_Main_SelectedItemChanged;

                _dataYiLouPage = new DataYiLouPage();
                RGBMainTabItem tabItem = CreateComponentWindow();
                tabItem.Header = "遗漏分析";
                tabItem.Child = _dataYiLouPage;
                _dataYiLouPage.Tag = tabItem;
                TabControl_Main.Items.Add(tabItem);
                tabItem.IsSelected = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabControl_Main.SelectedItemChanged += TabControl_Main_SelectedItemChanged;
                }));
            }
            else
            {
                RGBMainTabItem tabItem = _dataYiLouPage.Tag as RGBMainTabItem;
                this.ActiveWindow(tabItem);
            }
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        /// <summary>
        /// Same create-or-select pattern, for the "指标走势" tab.
        /// </summary>
        private void Button_F_ZouShi_Click(object sender, RoutedEventArgs e)
        {
            if (_dataTendencyPage == null)
            {
                TabControl_Main.SelectedItemChanged -= TabControl_Main_SelectedItemChanged;

                _dataTendencyPage = new DataTendencyPage();
                RGBMainTabItem tabItem = CreateComponentWindow();
                tabItem.Header = "指标走势";
                tabItem.Child = _dataTendencyPage;
                _dataTendencyPage.Tag = tabItem;
                TabControl_Main.Items.Add(tabItem);
                tabItem.IsSelected = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabControl_Main.SelectedItemChanged += TabControl_Main_SelectedItemChanged;
                }));
            }
            else
            {
                RGBMainTabItem tabItem = _dataTendencyPage.Tag as RGBMainTabItem;
                this.ActiveWindow(tabItem);
            }
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        /// <summary>
        /// Same create-or-select pattern, for the "指标统计" tab.
        /// </summary>
        private void Button_F_TongJi_Click(object sender, RoutedEventArgs e)
        {
            if (_dataStatisticsPage == null)
            {
                TabControl_Main.SelectedItemChanged -= TabControl_Main_SelectedItemChanged;

                _dataStatisticsPage = new DataStatisticsPage();
                RGBMainTabItem tabItem = CreateComponentWindow();
                tabItem.Header = "指标统计";
                tabItem.Child = _dataStatisticsPage;
                _dataStatisticsPage.Tag = tabItem;
                TabControl_Main.Items.Add(tabItem);
                tabItem.IsSelected = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabControl_Main.SelectedItemChanged += TabControl_Main_SelectedItemChanged;
                }));
            }
            else
            {
                RGBMainTabItem tabItem = _dataStatisticsPage.Tag as RGBMainTabItem;
                this.ActiveWindow(tabItem);
            }
            TabControl_Main.IsStartMenuContentOpened = false;
        }

        /// <summary>
        /// When a tab becomes selected, its page, if it implements IPage, applies any global change
        /// made meanwhile, such as a new play type; a null selection is ignored.
        /// </summary>
        void TabControl_Main_SelectedItemChanged(object sender, ValueChangedEventArgs e)
        {
            if (TabControl_Main.SelectedItem == null)
                return;

            IPage page = TabControl_Main.SelectedItem.Child as IPage;
            if (page != null)
            {
                page.ApplyChangedGlobalInfo();
            }
        }

        void TabControl_Main_StartMenuContentOpeneChanged(object sender, EventArgs e)
        {
        }

        #endregion

        #region - 业务逻辑函数 -

        /// <summary>
        /// Busy is ended first; an error is shown only when a result exists and Result is not 1,
        /// and the first page loads whether or not the update succeeded.
        /// </summary>
        private void FirstUpdateDataCallback(ObjectResult ret)
        {
            CoreApp.Current.RaiseEndBusy(this);

            if (ret != null && ret.Result != 1)
            {
                RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error);
            }

            this.LoadFirstPage();
        }

        private void LoadFirstPage()
        {
            // A new timer is made on each call, with a 2 second delay in the negative state and 1
            // second otherwise; time_Tick stops it, so it fires once.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(time_Tick);
            timer.Interval = TimeSpan.FromSeconds(CoreClient.Current.ServiceState < 0 ? 2 : 1);
            timer.Start();
        }

        void time_Tick(object sender, EventArgs e)
        {
            // Stopping the timer before anything else keeps it from firing again while the dialogs
            // below are open.
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();

            LoadFirstPage_Delay();
        }

        private void LoadFirstPage_Delay()
        {
            //没有任何tab就切换
            if (TabControl_Main.Items.Count == 0)
            {
                // The plan tab is opened through its click handler, which reads neither argument;
                // if the user has already opened a tab during the delay, no tab is added.
                this.Button_F_ZhuiHao_Click(null, null);
            }

            // Only one notice is shown: the trial notice for a negative state, the update notes on
            // first login, or otherwise the weekly prompt for states 0 to 2.
            if (CoreClient.Current.ServiceState < 0)
            {
                // The trial notice is queued so it opens after this method has finished and
                // activated the window.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    TrySoftNoticeWindow win = new TrySoftNoticeWindow { Owner = this };
                    win.ShowDialog();
                }));
            }
            else if (CoreClient.Current.IsFirstLogin)
            {
                CoreApp.Current.ShowUpdateNote();
            }
            else if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                DateTime currDate = DateTime.Now;
                // With no stored date, today's date is saved and no prompt is shown the first
                // time.
                string dateStr = CoreClient.Current.UserLotterySettings.GetAttributeValue<string>("LatestNoticeDate", "");
                if (string.IsNullOrEmpty(dateStr))
                {
                    CoreClient.Current.UserLotterySettings.SetAttributeValue("LatestNoticeDate", currDate.ToString());
                }
                else
                {
                    // The date round-trips through ToString and Convert.ToDateTime in the current
                    // culture; a date stored on day 1 brings the prompt back on day 8 or later,
                    // and the stored date is reset each time it shows.
                    DateTime dt = Convert.ToDateTime(dateStr);
                    if (dt.AddDays(7) <= currDate)
                    {
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("LatestNoticeDate", currDate.ToString());

                        // The prompt window is built in code: a grid holding one hyperlink with
                        // the contact text.
                        RGBWindow win = new RGBWindow()
                        {
                            Title = "温馨提示",
                            Owner = this,
                            ResizeMode = ResizeMode.NoResize,
                            SizeToContent = SizeToContent.WidthAndHeight,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        };
                        Grid grd = new Grid()
                        {
                            Margin = new Thickness(0, 28, 0, 0)
                        };

                        HyperlinkButton btn = new HyperlinkButton()
                        {
                            Margin = new Thickness(20),
                            Content = "《" + CoreApp.Current.AppName + "》专业版已更新升级，如需升级到专业版请联系QQ：" + Properties.Resources.ContactQQ,
                            NavigateUri = new Uri("http://wpa.qq.com/msgrd?v=3&uin=" + Properties.Resources.ContactQQ + "&site=qq&menu=yes"),
                        };

                        grd.Children.Add(btn);
                        win.Content = grd;

                        win.ShowDialog();
                    }
                }
            }

            // Brings the main window back to the front after the delayed tab creation and any
            // dialog.
            this.Activate();
        }

        /// <summary>
        /// The title changes only when busy turns on, and the whole tab control is disabled while
        /// busy.
        /// </summary>
        private void ChangedBusyState(FrameworkElement sender, bool busy, string remark = "请稍候...")
        {
            if (busy)
            {
                ProgressIndicatorMain.Title = remark;
            }
            ProgressIndicatorMain.IsIndicating = busy;

            //整个界面禁用
            TabControl_Main.IsEnabled = !busy;
        }

        private void UpdateDataCallback(ObjectResult ret)
        {
            CoreApp.Current.RaiseEndBusy(this);
            // A null result ends busy with no message; Result 1 is shown as information and any
            // other value as an error.
            if (ret == null)//表示陡步不知道更新开奖数据的情况
                return;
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
            // The result is not inspected; the message names the lottery that is current now.
            CoreApp.Current.RaiseEndBusy(this);
            RGBMessageBox.Show("当前彩种切换到：" + CoreClient.Current.LotteryManager.CurrentLotteryInfo.Name,
                "信息提示", this, RGBMesType.Information);
        }

        /// <summary>
        /// Creating the first tab hides the waiting panel; tabs are made without a close button, so
        /// once created they and their page fields stay.
        /// </summary>
        private RGBMainTabItem CreateComponentWindow()
        {
            ProgressBar_WaittingPanel.Visibility = Visibility.Collapsed;

            RGBMainTabItem win = new RGBMainTabItem()
            {
                CloseButtonVisibility= Visibility.Collapsed
            };

            return win;
        }

        private void ActiveWindow(RGBMainTabItem win)
        {
            // Selecting the tab raises SelectedItemChanged, which lets the page apply global
            // changes.
            win.IsSelected = true;
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Closing the main window closes every other open application window except
            // LoginWindow instances, so the data window and dialogs close with it while the login
            // window stays.
            foreach (Window win in Application.Current.Windows)
            {
                if (!(win is LoginWindow))
                {
                    win.Close();
                }
            }
        }
    }
}
