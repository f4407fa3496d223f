/*
 * Hosts the main ribbon window that appears after login and starts each analysis module in its own
 * modeless window. The constructor adjusts buttons by CoreClient.Current.ServiceState: a negative
 * value means expired, and 0 through 2 is a restricted range. The first Loaded event checks for
 * updates, binds the lottery and play-type menus, and subscribes to CoreApp and CoreClient events.
 * It then either updates draw data, with FirstUpdateDataCallback continuing into LoadFirstPage, or
 * calls LoadFirstPage directly. Each module window stores its ProgressIndicator in Tag, which
 * ChangedBusyState finds from a busy event's sender. Settings export and import move the user
 * lottery folder through a DotNetZip archive.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex;
using ZalvaNex.Controls;
using ZalvaNex.CP;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

using Ionic.Zip;
using System.Windows.Threading;
using System.Windows.Media;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// MainWindow3.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow3 : RGBRibbonWindow
    {
        #region PrivateMember
        // 组件中内嵌的模块子窗体
        private DataTendencyPage _dataTendencyPage = null;  // 走势图
        /// <summary>
        /// Each page field, like the one above, stays null until its button builds a host window,
        /// and that window's Closed handler sets it back to null. While the field is non-null, the
        /// button only restores and activates the existing window, so there is at most one window
        /// per module.
        /// </summary>
        private DataStatisticsPage _dataStatisticsPage = null;  // 统计
        private DataGroupPage _dataGroupPage = null;  // 生成方案
        private DataPlanPage _dataPlanPage = null;  // 追号计划
        private DataLenRePage _dataLenRePage = null;  // 冷热度线图分析
        private DataYiLouPage _dataYiLouPage = null; //遗漏值线图

        /// <summary>
        /// This is a three-state flag: false means not loaded yet, null means setup is running, and
        /// true means setup is done. MainWindow_Loaded returns early for null and true, so its
        /// one-time setup never runs twice, even though WPF can raise Loaded more than once.
        /// </summary>
        private Nullable<bool> _isLoaded = false;
        /// <summary>
        /// Holds the single history data window while it is open. It is shown modeless with no
        /// Owner, and its Closed lambda clears this field.
        /// </summary>
        private DataViewWindow _dataWindow = null;  // 历史数据
        #endregion PrivateMember

        #region Constructor

        /// <summary>
        /// Only sets the title and hides or relabels buttons here. Work that needs this window
        /// loaded, such as dialogs owned by it, waits for the Loaded handler registered at the end.
        /// </summary>
        public MainWindow3()
        {
            // 初始化窗体
            InitializeComponent();

            // 设置窗体标题
            this.Title = CoreApp.Current.AppFullName;

            // 处理使用期限越界 ，StateCode < 0 为已经过期的
            if (CoreClient.Current.ServiceState < 0)
            {
                // Button_Authorization_Click tests the same sign. Once the caption reads as a
                // purchase prompt, a click opens the purchase link instead of showing the
                // expiration.
                Button_Authorization_Text.Text = "购买软件授权";
                Button_Authorization_Text.Foreground = Brushes.Red;
            }

            //处理已过期，不能进行导入导出配置功能
            if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                // Only states 0, 1 and 2 hide export and import. Negative states and states above
                // 2 leave both buttons visible.
                Button_ExportSetting.Visibility = Visibility.Collapsed;
                Button_ImportSetting.Visibility = Visibility.Collapsed;
            }
            //处理私人定制 选项
            if (CoreApp.Current.HideSouShui)
            {
                Button_F_SuoShui.Visibility = Visibility.Collapsed;    //缩水
            }

            // CheckUpdateWindow and the first-page dialogs use this window as Owner, so they are
            // created only after Loaded.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded == true || _isLoaded == null)
                return;
            // Set before any lengthy step so that a Loaded event raised again while setup is still
            // running also returns at the guard.
            _isLoaded = null;

            //  检测批量更新
            CheckUpdateWindow checkwin = new CheckUpdateWindow();
            checkwin.Owner = this;
            checkwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The update check runs before any event subscriptions or data loading in this
            // handler.
            checkwin.CheckUpdate();

            //  设置用户信息提示
            GroupTitle_User.Title = (CoreClient.Current.UserInfo as UserInfo).UserName;


            //控制玩法与彩种选择功能是否开放
            RGBMenu_LotteryType.Visibility = CoreClient.Current.LotteryManager.AllLotteryInfos.Count <= 1 ? Visibility.Collapsed:Visibility.Visible;
            // A count of one or zero collapses the menu above, but ItemsSource is still bound so
            // the control keeps the list.
            SplitMenuItem_LotteryType.ItemsSource = CoreClient.Current.LotteryManager.AllLotteryInfos;
            // The split item's own DataContext is the current selection, while ItemsSource
            // supplies the choices. The two Changed handlers below reassign DataContext so the
            // displayed choice follows the manager.
            SplitMenuItem_LotteryType.DataContext = CoreClient.Current.LotteryManager.CurrentLotteryInfo;  // 设置默认显示的彩种信息 

            // The play-type menu follows the same rule: it is collapsed when there is at most one
            // play type.
            RGBMenu_PlayType.Visibility = CoreClient.Current.LotteryManager.PlayTypes.Count <= 1 ? Visibility.Collapsed:Visibility.Visible;
            SplitMenuItem_PlayType.ItemsSource = CoreClient.Current.LotteryManager.PlayTypes;
            SplitMenuItem_PlayType.DataContext = CoreClient.Current.LotteryManager.CurrentPlayType;  // 设置默认显示的模式信息


            // 注册当前玩法改变事件
            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += new EventHandler<RGBValueChangedEventArgs>(GlobalInfo_CurrentPlayTypeChanged);

            // 注册  忙碌开始完毕事件
            CoreApp.Current.BeginBusy += new EventHandler<RGBEventArgs>(Current_BeginBusy);
            // BeginBusy and EndBusy are application-wide. The sender decides which window's
            // indicator changes, and BeginBusy's Param must carry the message at index 1.
            CoreApp.Current.EndBusy += new EventHandler<RGBEventArgs>(Current_EndBusy);

            // 注册 更新开奖数据事件
            CoreClient.Current.LotteryManager.CurrentLotteryInfoChanged += new EventHandler<RGBValueChangedEventArgs>(LotteryManager_CurrentLotteryInfoChanged);
            // DataUpdateError handlers read the message from the last element of the Param array.
            CoreClient.Current.DataManager.DataUpdateError += new EventHandler<RGBEventArgs>(DataManager_DataUpdateError);

            // 检测并更新开奖数据
            CoreClient.Current.UserLotterySettings.GetAttributeValue("AutoUpdateData");
            //处理试用彩种，更新开奖数据
            if (CoreClient.Current.ServiceState < 0 && CoreClient.Current.DataManager.DataSource.Count == 0)
            {
                // The branches run in this order: an expired state with no draw data updates
                // first, and an expired state with data skips the update whatever AutoUpdateData
                // says. An active state updates only when AutoUpdateData is set, and every other
                // case opens the first page at once. For example, ServiceState -1 with existing
                // rows goes straight to LoadFirstPage.
                CoreClient.Current.UpdateData(FirstUpdateDataCallback);
                // Busy is raised after UpdateData starts, with this window as sender.
                // FirstUpdateDataCallback raises the matching EndBusy.
                CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...", null);
            }
            else if (CoreClient.Current.ServiceState < 0)
            {
                // An expired user with existing data gets no automatic update.
                LoadFirstPage();
            }
            else if (CoreClient.Current.AutoUpdateData)
            {
                CoreClient.Current.UpdateData(FirstUpdateDataCallback);
                CoreApp.Current.RaiseBeginBusy(this, 0, "更新开奖数据...", null);
            }
            else
            {
                LoadFirstPage();
            }

            // Set as soon as setup finishes. A data update started above may still be running, so
            // a true flag does not mean the first page is open.
            _isLoaded = true;
        }

        /// <summary>
        /// Changing the lottery rebinds the menu and then logs off at once. The message box only
        /// tells the user to log in again.
        /// </summary>
        private void LotteryManager_CurrentLotteryInfoChanged(object sender, RGBValueChangedEventArgs e)
        {
            SplitMenuItem_LotteryType.DataContext = CoreClient.Current.LotteryManager.CurrentLotteryInfo;
            //  重新登陆
            CoreApp.Current.Logoff();
            RGBMessageBox.Show("已经切换彩种，请重新登陆软件。", "信息提示");
        }

        /// <summary>
        /// Unlike a lottery change, a play-type change only rebinds the menu face and keeps the
        /// session.
        /// </summary>
        private void GlobalInfo_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            SplitMenuItem_PlayType.DataContext = CoreClient.Current.LotteryManager.CurrentPlayType;
        }

        private void Current_EndBusy(object sender, RGBEventArgs e)
        {
            // Senders that are not FrameworkElements arrive as null, and ChangedBusyState then
            // does nothing.
            ChangedBusyState(sender as FrameworkElement, false);
        }

        private void Current_BeginBusy(object sender, RGBEventArgs e)
        {
            object[] param = e.Param as object[];
            // Param must be an object array with at least two elements. Index 1 becomes the
            // indicator title.
            ChangedBusyState(sender as FrameworkElement, true, param[1].ToString());
        }

        private void DataManager_DataUpdateError(object sender, RGBEventArgs e)
        {
            object[] param = e.Param as object[];
            // Taking the last element works for any non-empty Param array, whatever its length.
            string msg = param[param.Length - 1].ToString();
            RGBMessageBox.Show(msg, "错误提示", this, RGBMesType.Error);
        }

        private void Button_ChangePwd_Click(object sender, RoutedEventArgs e)
        {
            // The address comes from the resources and opens outside the application through
            // AppServices.
            Uri uri = new Uri(Properties.Resources.ChangedPwdUrl);
            AppServices.OpenUri(uri);
        }

        private void Button_Authorization_Click(object sender, RoutedEventArgs e)
        {
            //处理授权使用期限过期不能进行任何软件操作
            if (CoreClient.Current.ServiceState >= 0)
            {
                // This branch covers states of 0 and above: it shows the expiration or the
                // lifetime message in a box and opens no link.
                string msg;
                if (CoreClient.Current.UserInfo.ServiceExpiration == null)
                {
                    msg = "终生授权，永不过期。";
                }
                else
                {

                    // Uses the zh-cn culture, so the date format does not depend on the machine's
                    // regional settings.
                    msg = "授权到期时间是： " + CoreClient.Current.UserInfo.ServiceExpiration.Value.ToString(new CultureInfo("zh-cn"));

                }

                RGBMessageBox.Show(msg, "软件授权信息", this);
            }
            else
            {
                // UriKind.Absolute makes the Uri constructor throw UriFormatException if the
                // resource string is not an absolute address.
                Uri uri = new Uri(Properties.Resources.BuyUrl, UriKind.Absolute);
                AppServices.OpenUri(uri);
            }

        }

        private void Button_Logoff_Click(object sender, RoutedEventArgs e)
        {
            CoreApp.Current.Logoff();
        }

        private void Button_ExportSetting_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // The WinForms filter has the form "description|pattern", here
            // "AppName配置文件(*.ext)|*.ext", where ext is AppInnerName. Export and import use the
            // same filter.
            dialog.Filter = Properties.Resources.AppName + "配置文件(*." + Properties.Resources.AppInnerName + ")|*." + Properties.Resources.AppInnerName;
            // The suggested name is the user name, an underscore and the app name. The dialog
            // supplies the extension from the filter.
            dialog.FileName = (CoreClient.Current.UserInfo as UserInfo).UserName + "_" + Properties.Resources.AppName + "配置文件";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string savefile = dialog.FileName;
                //  导出
                using (ZipFile zip = new ZipFile(System.Text.Encoding.UTF8))
                {
                    // AddDirectory with no archive path puts the folder's contents at the archive
                    // root. Entry names are therefore relative to the user folder, which is what
                    // the import check resolves them against. The archive is opened with UTF-8 so
                    // that non-ASCII file names keep their form.
                    zip.AddDirectory(CoreClient.Current.UserLotteryFolderPath);
                    zip.Save(savefile);
                }

                RGBMessageBox.Show("用户配置文件导出成功。", "信息提示");
            }
        }

        private void Button_ImportSetting_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Properties.Resources.AppName + "配置文件(*." + Properties.Resources.AppInnerName + ")|*." + Properties.Resources.AppInnerName;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The user confirms after choosing the file and before it is read. Answering No
                // returns with nothing touched.
                if (RGBMessageBox.Show("导入配置将会清空当前用户目前已有的的配置和数据，确定执行吗？", "操作提示", this, RGBMesType.Question, RGBMesButtons.YesNo) != RGBMesResult.Yes)
                    return;

                string file = dialog.FileName;
                //  导入
                try
                {
                    // ZipFile.Read throws ZipException for a file that is not a valid archive. The
                    // catch below reports that as a wrong configuration file.
                    using (ZipFile zip = ZipFile.Read(file))
                    {
                        foreach (var entry in zip)
                        {
                            // Every entry is checked before anything is written. A single entry
                            // that resolves outside the user folder aborts the whole import with
                            // InvalidDataException.
                            if (!IsEntryInsideFolder(CoreClient.Current.UserLotteryFolderPath, entry.FileName))
                                throw new InvalidDataException();
                        }
                        // Extraction runs over the same entries that were validated above, into a
                        // folder beside the user folder, so a failure (a full disk) leaves the
                        // existing settings as they are.
                        string folder = CoreClient.Current.UserLotteryFolderPath.TrimEnd('\\', '/');
                        // Leftovers from an earlier attempt are removed first, because Extract and
                        // Directory.Move would collide with existing .import or .old folders.
                        if (Directory.Exists(folder + ".import")) Directory.Delete(folder + ".import", true);
                        if (Directory.Exists(folder + ".old")) Directory.Delete(folder + ".old", true);
                        foreach (var entry in zip)
                        {
                            entry.Extract(folder + ".import");
                        }
                        //  删除现有配置: a locked file stops the first move before anything changes.
                        Directory.Move(folder, folder + ".old");
                        // The new folder takes the original name only after the old one has been
                        // moved aside. If this move throws, the previous settings remain under the
                        // .old name and the catch reports the exception text.
                        Directory.Move(folder + ".import", folder);
                        // The replaced settings are discarded only after the new folder is in
                        // place.
                        Directory.Delete(folder + ".old", true);
                    }
                    RGBMessageBox.Show("用户配置文件导入成功，需要重新登陆软件。", "信息提示");
                    // Logs off after a successful swap, so the user continues from a fresh login.
                    CoreApp.Current.Logoff();
                }
                catch (Exception ex)
                {
                    // The validation error and DotNetZip errors get the generic bad-file message.
                    // Any other exception, such as a locked or denied path, shows its own message.
                    RGBMessageBox.Show(ex is InvalidDataException || ex is ZipException ? "错误的配置文件！" : ex.Message, "信息提示");
                }
            }
        }

        /// <summary>
        /// Resolves the entry against the folder with a trailing separator added and tests the
        /// result with a case-insensitive prefix match. For folder C:\D\U, the base becomes
        /// C:\D\U\. Entry a/b.xml becomes C:\D\U\a\b.xml, which gives true, and ../x.xml becomes
        /// C:\D\x.xml, which gives false. The trailing separator keeps a sibling such as C:\D\U2
        /// from matching. A rooted entry name replaces the base in Path.Combine and is compared as
        /// it stands. An empty folder means the current directory.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void Button_ResetSetting_Click(object sender, RoutedEventArgs e)
        {
            // Only a Click raised by the reset button itself goes on. A Click that bubbles up from
            // another element inside it is ignored.
            if (e.OriginalSource != Button_ResetSetting) return;
            if (RGBMessageBox.Show("重置用户配置将会清空当前用户所有的数据，确定执行吗？", "操作提示", this, RGBMesType.Question, RGBMesButtons.YesNo) == RGBMesResult.Yes)
            {
                // Removes the entire user lottery folder recursively, then logs off so the user
                // starts again from login.
                Directory.Delete(CoreClient.Current.UserLotteryFolderPath, true);
                RGBMessageBox.Show("用户配置重置成功，需要重新登陆软件。", "信息提示");
                CoreApp.Current.Logoff();
            }
        }

        private void Button_Setting_Click(object sender, RoutedEventArgs e)
        {
            //处理使用期限过期，都弹出软件信息界面
            if (CoreClient.Current.ServiceState < 0)
            {
                ServiceBuyWindow winaddr = new ServiceBuyWindow();
                winaddr.Owner = this;
                winaddr.ShowDialog();
            }
            else
            {
                SysSettingWindow win = new SysSettingWindow();
                win.Owner = this;
                win.ShowDialog();
            }
        }

        private void Button_Contact_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri(Properties.Resources.ContactUrl);
            AppServices.OpenUri(uri);
        }

        private void Button_UpdateNote_Click(object sender, RoutedEventArgs e)
        {
            // Both this update note and the About window are modal and owned by the main window.
            UpdateNoteWindow win = new UpdateNoteWindow();
            win.Owner = this;
            win.ShowDialog();
        }

        private void Button_About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow win = new AboutWindow();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }

        private void SplitMenuItem_LotteryType_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the clicked item, whose DataContext is one element of the bound
            // ItemsSource. Clicks from any other element are ignored.
            SplitMenuItem smi = e.OriginalSource as SplitMenuItem;
            if (smi == null)
                return;
            // Assigning the property raises CurrentLotteryInfoChanged, and its handler here logs
            // the user off.
            CoreClient.Current.LotteryManager.CurrentLotteryInfo = (LotteryInfo)smi.DataContext;
        }

        private void SplitMenuItem_PlayType_Click(object sender, RoutedEventArgs e)
        {
            SplitMenuItem smi = e.OriginalSource as SplitMenuItem;
            if (smi == null)
                return;
            // Assigning the property raises CurrentPlayTypeChanged, which rebinds the menu face.
            CoreClient.Current.LotteryManager.CurrentPlayType = (LotteryPlayType)smi.DataContext;
        }

        private void Button_LotteryData_Click(object sender, RoutedEventArgs e)
        {
            if (CoreClient.Current.ServiceState < 0)
            {
                ServiceBuyWindow winaddr = new ServiceBuyWindow();
                winaddr.Owner = this;
                winaddr.ShowDialog();
            }
            else
            {
                // Only one history window can exist. A repeated click just brings the open window
                // forward.
                if (_dataWindow != null)
                {
                    _dataWindow.Activate();
                    return;
                }

                _dataWindow = new DataViewWindow();
                _dataWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Clearing the field on close lets the next click create a new window.
                _dataWindow.Closed += (ss, ee) =>
                {
                    _dataWindow = null;
                };

                _dataWindow.Show();
            }

        }

        private void Button_F_LotteryOnline_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri(Properties.Resources.LotteryOnline);
            AppServices.OpenUri(uri);
        }

        private void Button_F_ZhuiHao_Click(object sender, RoutedEventArgs e)
        {
            // This builds the same host window as the other module buttons: the page and a
            // ProgressIndicator share one Grid cell, with the indicator added last so it draws on
            // top. Only this module subscribes to a page event.
            if (_dataPlanPage == null)
            {
                _dataPlanPage = new DataPlanPage();
                _dataPlanPage.SendGroupExpression += _dataPlanPage_SendGroupExpression;

                Window win = CreateComponentWindow();
                win.Title = "计划追号";

                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 28, 0, 0);
                grid.Children.Add(_dataPlanPage);
                ProgressIndicator indicator = new ProgressIndicator();
                grid.Children.Add(indicator);

                win.Content = grid;
                // ChangedBusyState looks the indicator up through the window's Tag, so busy events
                // raised from this page affect only this window.
                win.Tag = indicator;
                win.Closed += dataPlanPage_win_Closed;
                win.Show();
            }
            else
            {
                // The host window is found from the page itself, so no separate window field is
                // needed.
                Window win = Window.GetWindow(_dataPlanPage);
                ActiveWindow(win);
            }
        }

        void _dataPlanPage_SendGroupExpression(object sender, RGBEventArgs e)
        {
            // Param is read as [IDataPlan, DMSMObject, bool]. A null expression at index 1 is
            // ignored.
            if (((object[])e.Param)[1] == null)
                return;

            // Opens or activates the group window, which assigns _dataGroupPage synchronously.
            Button_F_SuoShui_Click(null, null);
            // The add is queued on the dispatcher, so it runs after this handler and the window
            // creation above have returned. The lambda reads _dataGroupPage only when it runs.
            base.Dispatcher.BeginInvoke((Action)(() =>
            {
                _dataGroupPage.AddDataPlanGroupExpression(((object[])e.Param)[0] as IDataPlan, ((object[])e.Param)[1] as DMSMObject, (bool)((object[])e.Param)[2]);
            }));
        }

        private void dataPlanPage_win_Closed(object sender, EventArgs e)
        {
            _dataPlanPage = null;
        }

        private void Button_F_SuoShui_Click(object sender, RoutedEventArgs e)
        {
            // Same host-window pattern as the plan module, without any page event subscription.
            // Its field is reset by its own Closed handler.
            if (_dataGroupPage == null)
            {
                _dataGroupPage = new DataGroupPage();

                Window win = CreateComponentWindow();
                win.Title = "缩水组号";

                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 28, 0, 0);
                grid.Children.Add(_dataGroupPage);
                ProgressIndicator indicator = new ProgressIndicator();
                grid.Children.Add(indicator);

                win.Content = grid;
                win.Tag = indicator;
                win.Closed += dataGroupPage_win_Closed;
                win.Show();
            }
            else
            {
                Window win = Window.GetWindow(_dataGroupPage);
                ActiveWindow(win);
            }
        }

        private void dataGroupPage_win_Closed(object sender, EventArgs e)
        {
            _dataGroupPage = null;
        }

        private void Button_F_LenRe_Click(object sender, RoutedEventArgs e)
        {
            // The cold/hot analysis page follows the same open-once, reactivate-afterwards
            // pattern.
            if (_dataLenRePage == null)
            {
                _dataLenRePage = new DataLenRePage();

                Window win = CreateComponentWindow();
                win.Title = "冷热分析";

                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 28, 0, 0);
                grid.Children.Add(_dataLenRePage);
                ProgressIndicator indicator = new ProgressIndicator();
                grid.Children.Add(indicator);

                win.Content = grid;
                win.Tag = indicator;
                win.Closed += dataLenRePage_win_Closed;
                win.Show();
            }
            else
            {
                Window win = Window.GetWindow(_dataLenRePage);
                ActiveWindow(win);
            }
        }

        private void dataLenRePage_win_Closed(object sender, EventArgs e)
        {
            _dataLenRePage = null;
        }

        private void Button_F_YiLou_Click(object sender, RoutedEventArgs e)
        {
            // The omission analysis page follows the same open-once, reactivate-afterwards
            // pattern.
            if (_dataYiLouPage == null)          
            {
                _dataYiLouPage = new DataYiLouPage();

                Window win = CreateComponentWindow();
                win.Title = "遗漏分析";

                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 28, 0, 0);
                grid.Children.Add(_dataYiLouPage);
                ProgressIndicator indicator = new ProgressIndicator();
                grid.Children.Add(indicator);

                win.Content = grid;
                win.Tag = indicator;
                win.Closed += dataYiLouPage_win_Closed;
                win.Show();
            }
            else
            {
                Window win = Window.GetWindow(_dataYiLouPage);
                ActiveWindow(win);
            }
        }

        private void dataYiLouPage_win_Closed(object sender, EventArgs e)
        {
            _dataYiLouPage = null;
        }

        private void Button_F_ZouShi_Click(object sender, RoutedEventArgs e)
        {
            // The trend page follows the same open-once, reactivate-afterwards pattern.
            if (_dataTendencyPage == null)
            {
                _dataTendencyPage = new DataTendencyPage();

                Window win = CreateComponentWindow();
                win.Title = "指标走势";

                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 28, 0, 0);
                grid.Children.Add(_dataTendencyPage);
                ProgressIndicator indicator = new ProgressIndicator();
                grid.Children.Add(indicator);

                win.Content = grid;
                win.Tag = indicator;
                win.Closed += dataTendencyPage_win_Closed;
                win.Show();
            }
            else
            {
                Window win = Window.GetWindow(_dataTendencyPage);
                ActiveWindow(win);
            }
        }

        private void dataTendencyPage_win_Closed(object sender, EventArgs e)
        {
            _dataTendencyPage = null;
        }

        private void Button_F_TongJi_Click(object sender, RoutedEventArgs e)
        {
            // The statistics page follows the same open-once, reactivate-afterwards pattern.
            if (_dataStatisticsPage == null)
            {
                _dataStatisticsPage = new DataStatisticsPage();

                Window win = CreateComponentWindow();
                win.Title = "指标统计";

                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 28, 0, 0);
                grid.Children.Add(_dataStatisticsPage);
                ProgressIndicator indicator = new ProgressIndicator();
                grid.Children.Add(indicator);

                win.Content = grid;
                win.Tag = indicator;
                win.Closed += dataStatisticsPage_win_Closed;
                win.Show();
            }
            else
            {
                Window win = Window.GetWindow(_dataStatisticsPage);
                ActiveWindow(win);
            }
        }

        private void dataStatisticsPage_win_Closed(object sender, EventArgs e)
        {
            _dataStatisticsPage = null;
        }

        //  第一次更新开奖数据结果
        private void FirstUpdateDataCallback(ObjectResult ret)
        {
            // Ends busy before any message box. A null result counts as success, and the first
            // page loads whether the update failed or not.
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);

            // 错误时提示
            if (ret != null && ret.Result != 1)
            {
                RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error);
            }

            LoadFirstPage();
        }
        //  加载首页
        private void LoadFirstPage()
        {
            // The first page is always the plan window. After it, at most one notice shows, chosen
            // in order: trial notice for expired states, update note on first login, then the
            // weekly reminder for states 0 through 2.
            Button_F_ZhuiHao_Click(null, null);
            if (CoreClient.Current.ServiceState < 0)
            {
                // The trial notice is modal. Queuing it lets LoadFirstPage and the caller finish
                // before the dialog blocks.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    TrySoftNoticeWindow win = new TrySoftNoticeWindow();
                    win.Owner = this;
                    win.ShowDialog();
                }));
            }
            else if (CoreClient.Current.IsFirstLogin)
            {
                CoreApp.Current.ShowUpdateNote();   //  首次登陆软件打开更新日志
            }
            else if (CoreClient.Current.ServiceState <= 2 && CoreClient.Current.ServiceState >= 0)
            {
                DateTime nowdate = DateTime.Now;
                string latestnoticedate_str = CoreClient.Current.UserLotterySettings.GetAttributeValue<string>("LatestNoticeDate", "");
                if (string.IsNullOrEmpty(latestnoticedate_str))  //首次登陆打开
                {
                    // The first visit only records the time and shows no reminder.
                    CoreClient.Current.UserLotterySettings.SetAttributeValue("LatestNoticeDate", nowdate.ToString());
                }
                else
                {
                    // Written with nowdate.ToString() and read back with Convert.ToDateTime, so
                    // both use the current culture. A time T reminds again once now reaches T plus
                    // 7 days, exactly 7 days included, and then stores the new time.
                    DateTime latestnoticedate = Convert.ToDateTime(latestnoticedate_str);
                    if (latestnoticedate.AddDays(7) <= nowdate)
                    {
                        CoreClient.Current.UserLotterySettings.SetAttributeValue("LatestNoticeDate", nowdate.ToString());
                        RGBWindow win = new RGBWindow();
                        win.Title = "温馨提示";
                        win.Owner = this;
                        win.ResizeMode = ResizeMode.NoResize;
                        win.SizeToContent = SizeToContent.WidthAndHeight;
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        Grid grid = new Grid();
                        grid.Margin = new Thickness(0, 28, 0, 0);
                        // Both the link text and its NavigateUri are built from the contact
                        // resource value.
                        HyperlinkButton hyperlinkbutton = new HyperlinkButton() { Margin = new Thickness(20), Content = "《" + CoreApp.Current.AppName + "》专业版已更新升级，如需升级到专业版请联系QQ：" + Properties.Resources.ContactQQ, NavigateUri = new Uri("http://wpa.qq.com/msgrd?v=3&uin=" + Properties.Resources.ContactQQ + "&site=qq&menu=yes") };
                        grid.Children.Add(hyperlinkbutton);
                        win.Content = grid;
                        win.ShowDialog();
                    }
                }
            }
            // Brings the main window back in front after the module window and any notice have
            // opened.
            this.Activate();
        }

        #region CommonFunction
        /// <summary>
        /// Follows sender, then its window, then the ProgressIndicator in Tag. If any link is
        /// missing, it returns silently. The title changes only when busy is true, so EndBusy keeps
        /// the last text. The window's Content grid, page and indicator included, is disabled while
        /// busy.
        /// </summary>
        private void ChangedBusyState(FrameworkElement sender, bool busy, string remark = "请稍候...")
        {
            if (sender == null)
                return;

            Window win = Window.GetWindow(sender);
            if (win == null)
                return;

            ProgressIndicator indicator = win.Tag as ProgressIndicator;
            if (indicator == null)
                return;

            if (busy)
            {
                indicator.Title = remark;
            }
            indicator.IsIndicating = busy;
            FrameworkElement content = win.Content as FrameworkElement;
            if (content != null)
            {
                content.IsEnabled = !busy;
            }
        }

        //  提示更新开奖数据结果
        private void UpdateDataCallback(ObjectResult ret)
        {
            // Ends busy, then reports Result 1 as information and any other value as an error. A
            // null result shows nothing.
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);

            if (ret == null)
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

        //  改变彩种的更新开奖数据
        private void UpdateDataCallbackForChangeLottery(ObjectResult ret)
        {
            // Ends busy and names the now-current lottery whatever the result.
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);
            RGBMessageBox.Show("当前彩种切换到：" + CoreClient.Current.LotteryManager.CurrentLotteryInfo.Name, "信息提示", this, RGBMesType.Information);
        }
        #endregion CommonFunction

        private Window CreateComponentWindow()
        {

            RGBRibbonWindow win = new RGBRibbonWindow();
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Opens at 1000 by 700, centred. A work area under 700 high or under 1024 wide
            // maximizes instead: 1280 by 680 maximizes, while 1366 by 728 stays normal.
            win.Height = 700;
            win.Width = 1000;
            Rect rct = SystemParameters.WorkArea;
            if (rct.Height < 700 || SystemParameters.WorkArea.Width < 1024)
            {
                win.WindowState = WindowState.Maximized;
            }

            return win;
        }

        private void ActiveWindow(Window win)
        {
            // A minimized window is restored to Normal before activation. A maximized window stays
            // maximized.
            if (win.WindowState == WindowState.Minimized)
            {
                win.WindowState = WindowState.Normal;
            }
            win.Activate();
        }
        #endregion Constructor

        /// <summary>
        /// The module and history windows have no Owner, so they would stay open after this one.
        /// Every application window except LoginWindow instances is closed once the base close has
        /// run.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            //语句结束进程关闭时，都关闭
            foreach (Window win in App.Current.Windows)
            {
                if (win is LoginWindow)
                    continue;
                win.Close();
            }
        }

    }
}
