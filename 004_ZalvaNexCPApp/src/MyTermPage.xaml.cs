/*
 * Hosts a page that shows the latest draw from the client data source, loads the team's name,
 * notice and introduction from CoreClient.Current.TermInfo into fields that can be switched into
 * edit mode, and lists the team's sub-users in a paged grid. Saving a field, loading a page of
 * users and deleting users each run on a worker through delegate BeginInvoke. Each worker builds
 * an XML body and an action/Service/SessionID query string, signs the query, body and SessionCode
 * with SHA-256, posts the request, and parses an XML reply whose Result attribute must be "1". UI
 * changes are marshalled back through the Dispatcher. Every RaiseBeginBusy is meant to be matched
 * by a RaiseEndBusy on the success, server-error and exception paths. The grid's collection, the
 * one-time load flag and the shared TermInfo form the state these methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ZalvaNex.Security;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class MyTermPage : UserControl, INotifyPropertyChanged, IPage
    {
        public event PropertyChangedEventHandler PropertyChanged;
        const string SETTING_NODE_NAME = "CloudPlanPage";

        /// <summary>
        /// Sent to the server as PageSize and also used to work out PageCount from the returned
        /// total, so one change here affects both.
        /// </summary>
        private int _pageSize = 50;
       
        /// <summary>
        /// Bound to DataGrid_Main once in Page_Loaded; it is cleared and refilled only inside
        /// Dispatcher callbacks, so the grid is only touched from the UI thread.
        /// </summary>
        private ObservableCollection<TermUserView> _termUsers = new ObservableCollection<TermUserView>();

        //构造
        public MyTermPage()
        {
            // InitializeComponent must run first because it creates the text boxes that
            // ShowLatestLotteryNumber writes to; the draw is therefore shown before the page is
            // loaded.
            this.InitializeComponent();
            ShowLatestLotteryNumber();
            this.Loaded += new RoutedEventHandler(Page_Loaded);
            this.Unloaded += new RoutedEventHandler(Page_Unloaded);
        }

        private void ShowLatestLotteryNumber()
        {
            // The last element of the list is treated as the newest entry; an empty list clears
            // both text boxes instead of indexing into it.
            List<LotteryData> llst = CoreClient.Current.DataManager.DataSource;
            if (llst.Count == 0)
            {
                this.TextBox_LotteryNumber.Text = "";
                this.TextBox_LotteryNumber2.Text = "";
                return;
            }
            LotteryData item = llst[llst.Count - 1];
            // For an entry with Term 15, the first box reads "第 15 期开奖号码：" followed by DataString,
            // and the second shows TermDate formatted to the second.
            this.TextBox_LotteryNumber.Text = "第 " + item.Term.ToString() + " 期开奖号码：" + item.DataString;
            this.TextBox_LotteryNumber2.Text = "开奖时间：" + item.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void LoadConfig()
        {
            // Counts below 10000 are shown as digits, so 9999 shows "9999". Counts of 10000 or
            // more show the fixed text 无限 instead.
            if (CoreClient.Current.TermSubUserCount < 10000)
            {
                this.Run_SubServiceCount.Text = CoreClient.Current.TermSubUserCount.ToString();
            }
            else
            {
                this.Run_SubServiceCount.Text = "无限";
            }

            // With ServiceState below 4 the tip is cleared and the method stops, so the team
            // fields are not filled and no setup dialog appears.
            if (CoreClient.Current.ServiceState < 4)
            {
                TextBlock_TermTip.Text = "";
                return;
            }

            XElement xeTermInfo = CoreClient.Current.TermInfo;
            // When no team info is cached, a modal InitSettingWindow owned by the host window is
            // shown. TermInfo is read again afterwards because the dialog may have set it. If it
            // is still null, the fields keep their current text.
            if (xeTermInfo == null)
            {
                InitSettingWindow wnd = new InitSettingWindow()
                {
                    Owner = Window.GetWindow(this)
                };

                wnd.ShowDialog();
            }

            xeTermInfo = CoreClient.Current.TermInfo;
            if (xeTermInfo != null)
            {
                // Each child element is optional; a missing TermName, TermNotice or TermIntroduce
                // leaves the matching field unchanged.
                XElement xeVal = xeTermInfo.Element("TermName");
                if (xeVal != null)
                {
                    this.TextBox_TermName.Text = xeVal.Value;
                }

                xeVal = xeTermInfo.Element("TermNotice");
                if (xeVal != null)
                {
                    this.TextEditor_TermNotice.Text = xeVal.Value;
                }

                xeVal = xeTermInfo.Element("TermIntroduce");
                if (xeVal != null)
                {
                    this.TextEditor_TermIntroduce.Text = xeVal.Value;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; this flag makes
        /// binding, config loading and the first query happen once. It also makes
        /// NotifyChangedGlobalInfo ignore changes until the first load.
        /// </summary>
        private bool _isLoaded = false;

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded) return;
            _isLoaded = true;

            // The collection is bound before LoadTermUsersAsync starts, so rows added later by the
            // Dispatcher callback appear without rebinding.
            DataGrid_Main.ItemsSource = _termUsers;

            LoadConfig();
            LoadTermUsersAsync();
        }

        private void OnDataManager_DataSourceChanged()
        {
            ShowLatestLotteryNumber();
        }
        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void ApplyChangedGlobalInfo()
        {

        }

        #region IPage 成员

        /// <summary>
        /// Plain auto-property required by IPage; nothing in this class reads it.
        /// </summary>
        public bool IsFrozen
        {
            get;
            set;
        }

        /// <summary>
        /// Resets the shared cloud plan manager when the page is released, skipped when no client
        /// is current.
        /// </summary>
        public void Release()
        {
            if (CoreClient.Current != null)
            {
                CoreClient.Current.CloudPlanManager.ResetCloudPlan();
            }
        }

        /// <summary>
        /// Only DataSourceChange is handled, by refreshing the draw text; every other change type
        /// falls through the switch and does nothing.
        /// </summary>
        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            if (!_isLoaded) return;

            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    OnDataManager_DataSourceChanged();
                    break;
            }
        }

        #endregion

        private void HyperlinkButton_EditTermName_Click(object sender, RoutedEventArgs e)
        {
            // Below service state 4 the purchase dialog is shown modally and the field stays
            // read-only.
            if (CoreClient.Current.ServiceState < 4)
            {
                var wnd = new ServiceBuyWindow()
                {
                    Owner = Window.GetWindow(this)
                };
                wnd.ShowDialog();
                return;
            }

            // Puts the name box into edit mode; UpdateTermInfo restores read-only, white text and
            // a transparent background only after the server accepts a TermName save.
            this.TextBox_TermName.IsReadOnly = false;
            this.TextBox_TermName.Foreground = Brushes.Black;
            this.Grid_TextBox_TermName.Background = Brushes.White;

            this.TextBox_TermName.SelectAll();
            this.TextBox_TermName.Focus();
        }

        private void HyperlinkButton_SaveTermName_Click(object sender, RoutedEventArgs e)
        {
            // Sends the box's current text whether or not edit mode was entered first.
            UpdateTermInfoAsync("TermName", this.TextBox_TermName.Text);
        }


        private void HyperlinkButton_EditTermNotice_Click(object sender, RoutedEventArgs e)
        {
            if (CoreClient.Current.ServiceState < 4)
            {
                var wnd = new ServiceBuyWindow()
                {
                    Owner = Window.GetWindow(this)
                };
                wnd.ShowDialog();
                return;
            }

            // Same edit-mode switch as the name field, but the grid's border is also made visible;
            // a successful save hides it again.
            this.TextEditor_TermNotice.IsReadOnly = false;
            this.Grid_TextEditor_TermNotice.Background = Brushes.White;
            this.Grid_TextEditor_TermNotice.BorderBrush = Brushes.Gray;
            this.TextEditor_TermNotice.SelectAll();
            this.TextEditor_TermNotice.Focus();
        }
        private void HyperlinkButton_SaveTermNotice_Click(object sender, RoutedEventArgs e)
        {
            // The key must match the element name that LoadConfig reads and that UpdateTermInfo
            // checks when re-locking the field.
            UpdateTermInfoAsync("TermNotice", this.TextEditor_TermNotice.Text);
        }

        private void HyperlinkButton_EditTermIntroduce_Click(object sender, RoutedEventArgs e)
        {
            if (CoreClient.Current.ServiceState < 4)
            {
                var wnd = new ServiceBuyWindow()
                {
                    Owner = Window.GetWindow(this)
                };
                wnd.ShowDialog();
                return;
            }

            this.TextEditor_TermIntroduce.IsReadOnly = false;
            this.Grid_TextEditor_TermIntroduce.Background = Brushes.White;
            this.Grid_TextEditor_TermIntroduce.BorderBrush = Brushes.Gray;
            this.TextEditor_TermIntroduce.SelectAll();
            this.TextEditor_TermIntroduce.Focus();
        }
        private void HyperlinkButton_SaveTermIntroduce_Click(object sender, RoutedEventArgs e)
        {
            // Saves the introduction under the TermIntroduce key, matching the element LoadConfig
            // reads.
            UpdateTermInfoAsync("TermIntroduce", this.TextEditor_TermIntroduce.Text);
        }

        /// <summary>
        /// Runs UpdateTermInfo on a thread-pool thread. The completion callback calls EndInvoke so
        /// that any exception thrown on the worker is rethrown there and passed to ShowAsyncError,
        /// which ends the busy state.
        /// </summary>
        private void UpdateTermInfoAsync(string key, string value)
        {
            Action<string, string> asyncMethod = new Action<string, string>(UpdateTermInfo);
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);
            asyncMethod.BeginInvoke(key, value, ar => { try { asyncMethod.EndInvoke(ar); } catch (Exception ex) { ShowAsyncError(ex); } }, null);
        }

        /// <summary>
        /// Called from worker threads, so the busy reset and message box are queued onto the UI
        /// Dispatcher rather than run directly.
        /// </summary>
        private void ShowAsyncError(Exception ex)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                CoreApp.Current.RaiseEndBusy(this, 0, null, null);
                RGBMessageBox.Show(ex.Message, "信息提示", Window.GetWindow(this), RGBMesType.Error);
            }));
        }

        /// <summary>
        /// 更新团队信息
        /// </summary>
        private void UpdateTermInfo(string key, string value)
        {
            XElement xeTermInfo = null;
            if (CoreClient.Current.TermInfo != null)
            {
                // The XElement copy constructor makes a deep copy, so the cached TermInfo stays
                // unchanged unless the server accepts the edit; the copy replaces it only on
                // success.
                xeTermInfo = new XElement(CoreClient.Current.TermInfo);
            }
            else
            {
                xeTermInfo = new XElement("TermInfo");
            }

            // SetElementValue adds the child if missing or replaces its text; for key "TermName"
            // and value "A" the copy gains or updates <TermName>A</TermName>.
            xeTermInfo.SetElementValue(key, value);

            // 准备发送到服务器的数据
            string data = xeTermInfo.ToString();
            // 准备签名
            StringBuilder bdSendData = new StringBuilder();
            // The signed text is this query string without Sign, then the XML body, then
            // SessionCode, for example "action=UpdateTermInfo&Service=…&SessionID=…" +
            // "<TermInfo>…</TermInfo>" + code. Sign is appended only after hashing, so it is not
            // part of its own input.
            bdSendData.Append("action").Append("=").Append("UpdateTermInfo").Append("&")
                    .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
                    .Append("SessionID").Append("=").Append(CoreClient.Current.SessionID);

            string sign = Cryptography.EncryptSHA256(bdSendData.ToString() + data + CoreClient.Current.SessionCode);

            bdSendData.Append("&").Append("Sign").Append("=").Append(sign);

            // 结果数据
            string ret = "";
            // 发送数据到服务进行查询
            HttpWebRequest httpRequest = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + bdSendData.ToString()) as HttpWebRequest;
            // Sent as a POST over HTTP 1.0; the body is encoded with ServiceEncoding and the reply
            // is decoded with the same encoding.
            httpRequest.Method = "post";
            httpRequest.ProtocolVersion = System.Net.HttpVersion.Version10;

            // The request stream must be written and closed before GetResponse sends the request.
            using (Stream sm = httpRequest.GetRequestStream())
            {
                byte[] bData = CoreApp.Current.ServiceEncoding.GetBytes(data);
                sm.Write(bData, 0, bData.Length);
            };

            using (WebResponse myResponse = httpRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(myResponse.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    ret = sr.ReadToEnd();
                };
            };

            // The reply is expected to be an XML element carrying a Result attribute; any value
            // other than "1" counts as a failure, and its Remark attribute is shown to the user.
            XElement theRespond = XElement.Parse(ret);
            if (theRespond.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    CoreApp.Current.RaiseEndBusy(this, 0, null, null);
                    RGBMessageBox.Show(theRespond.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));
                return;
            }

            // On success the edited copy becomes the cached TermInfo and only the field named by
            // key is locked again; the other fields keep their current edit state.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                CoreClient.Current.TermInfo = xeTermInfo;
                if (key == "TermName")
                {
                    this.TextBox_TermName.IsReadOnly = true;
                    this.TextBox_TermName.Foreground = Brushes.White;
                    this.Grid_TextBox_TermName.Background = Brushes.Transparent;
                }
                else if (key == "TermNotice")
                {
                    this.TextEditor_TermNotice.IsReadOnly = true;
                    this.Grid_TextEditor_TermNotice.Background = Brushes.Transparent;
                    this.Grid_TextEditor_TermNotice.BorderBrush = Brushes.Transparent;
                }
                else if (key == "TermIntroduce")
                {
                    this.TextEditor_TermIntroduce.IsReadOnly = true;
                    this.Grid_TextEditor_TermIntroduce.Background = Brushes.Transparent;
                    this.Grid_TextEditor_TermIntroduce.BorderBrush = Brushes.Transparent;
                }
                CoreApp.Current.RaiseEndBusy(this, 0, null, null);
            }));
        }

        /// <summary>
        /// 搜索事件处理
        /// </summary>
        private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Reloads using the page controller's CurrentPage, with the same filter rules the
            // search button uses.
            LoadTermUsersAsync();
        }
        private void Button_Search_Click(object sender, RoutedEventArgs e)
        {
            LoadTermUsersAsync();
        }

        private void ToggleButton_Search_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the toggle only moves focus to the user name box; the filters take effect
            // on the next search or page change while the toggle stays checked.
            this.TextEditor_UserName.Focus();
        }

        /// <summary>
        /// 启动异步枚举自己的订阅用户信息
        /// </summary>
        private void LoadTermUsersAsync()
        {
            // Returns before RaiseBeginBusy, so no matching end call is needed for this early
            // exit.
            if (CoreClient.Current.ServiceState < 4)
            {
                return;
            }

            Action<int, string, DateTime?, DateTime?> asyncMethod = new Action<int, string, DateTime?, DateTime?>(LoadTermUsers);
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);

            // With the search toggle unchecked, only the page index is sent and the name and date
            // filters are ignored.
            if ((ToggleButton_Search.IsChecked).GetValueOrDefault() == false)
            {
                asyncMethod.BeginInvoke(this.PageController_Result.CurrentPage, null, null, null, ar => { try { asyncMethod.EndInvoke(ar); } catch (Exception ex) { ShowAsyncError(ex); } }, null);
            }
            else
            {
                DateTime? dtStart = DateTimeEditor_StartDate.SelectedDataTime;
                if (dtStart.HasValue)
                {
                    // The start date is cut to midnight so the whole first day is included.
                    dtStart = dtStart.Value.Date;
                }

                DateTime? dtEnd = DateTimeEditor_EndDate.SelectedDataTime;
                if (dtEnd.HasValue)
                {
                    // The end date is moved to the last millisecond of its day, so a date picked
                    // at 15:30 becomes 23:59:59.999 of that same day.
                    dtEnd = dtEnd.Value.Date.AddDays(1).AddMilliseconds(-1);
                }

                // The user name is trimmed; a name that is empty after trimming is dropped from
                // the query in LoadTermUsers.
                asyncMethod.BeginInvoke(this.PageController_Result.CurrentPage, this.TextEditor_UserName.Text.Trim(), dtStart, dtEnd, ar => { try { asyncMethod.EndInvoke(ar); } catch (Exception ex) { ShowAsyncError(ex); } }, null);
            }
        }

        /// <summary>
        /// 搜索自己的订阅用户
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="userName"></param>
        private void LoadTermUsers(int pageIndex, string userName, DateTime? startDate, DateTime? endDate)
        {
            XElement xeCondition = new XElement("Data");
            // A page index below 1 is sent as 1, so page 0 requests the first page.
            xeCondition.Add(new XAttribute("PageIndex", (pageIndex < 1) ? 1 : pageIndex));
            xeCondition.Add(new XAttribute("PageSize", _pageSize));
            if (!string.IsNullOrWhiteSpace(userName))
            {
                xeCondition.Add(new XAttribute("UserName", userName));
            }
            if (startDate.HasValue)
            {
                // Dates are added only when present, and each is written through XAttribute's own
                // value conversion.
                xeCondition.Add(new XAttribute("StartDate", startDate));
            }
            if (endDate.HasValue)
            {
                xeCondition.Add(new XAttribute("EndDate", endDate));
            }

            // 准备发送到服务器的数据
            string data = xeCondition.ToString();
            // 准备签名
            StringBuilder bdSendData = new StringBuilder();
            // Signed and posted the same way as UpdateTermInfo, with action GetTermUsers and the
            // filter element as the body.
            bdSendData.Append("action").Append("=").Append("GetTermUsers").Append("&")
                    .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
                    .Append("SessionID").Append("=").Append(CoreClient.Current.SessionID);

            string sign = Cryptography.EncryptSHA256(bdSendData.ToString() + data + CoreClient.Current.SessionCode);

            bdSendData.Append("&").Append("Sign").Append("=").Append(sign);

            // 结果数据
            string ret = "";
            // 发送数据到服务进行查询
            HttpWebRequest httpRequest = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + bdSendData.ToString()) as HttpWebRequest;
            httpRequest.Method = "post";
            httpRequest.ProtocolVersion = System.Net.HttpVersion.Version10;

            using (Stream sm = httpRequest.GetRequestStream())
            {
                byte[] bData = CoreApp.Current.ServiceEncoding.GetBytes(data);
                sm.Write(bData, 0, bData.Length);
            };

            using (WebResponse myResponse = httpRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(myResponse.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    ret = sr.ReadToEnd();
                };
            };

            XElement theRespond = XElement.Parse(ret);
            if (theRespond.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    CoreApp.Current.RaiseEndBusy(this, 0, null, null);
                    RGBMessageBox.Show(theRespond.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));

                return;
            }

            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                // The old rows are removed before the new page is added, so the grid never mixes
                // two pages.
                _termUsers.Clear();

                XElement xeData = theRespond.Element("Data");
                // ItemCount is the total across all pages, not the number of rows returned here.
                int itemCount = Convert.ToInt32(xeData.Attribute("ItemCount").Value);

                this.Run_ItemCount.Text = itemCount.ToString();
                // Rounds up to whole pages: 101 users with a page size of 50 gives (101 + 49) / 50
                // = 3 pages, and 0 users gives 0 pages.
                this.PageController_Result.PageCount = (itemCount + _pageSize - 1) / _pageSize;

                // Each child element of Data becomes one row. Each view receives this page's
                // delete and edit callbacks, so row-level commands go back through
                // DeleteTermUsersAsync and CallEditCommand.
                foreach (var xeItem in xeData.Elements())
                {
                    SubServiceSaleInfo subService = new SubServiceSaleInfo();
                    subService.LoadXml(xeItem);

                    TermUserView view = new TermUserView(subService, CallDeleteCommand, CallEditCommand);
                    _termUsers.Add(view);
                }

                // The tip is visible only when the server reports no users at all.
                this.TextBlock_TermTip.Visibility = (itemCount == 0) ? Visibility.Visible : Visibility.Collapsed;
                CoreApp.Current.RaiseEndBusy(this, 0, null, null);
            }));
        }

        /// <summary>
        /// 当选中行变化时，同步按钮状态
        /// </summary>
        private void DataGrid_Main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The buttons follow SelectedItem, while the click handlers read all of SelectedItems.
            bool haveSelected = (DataGrid_Main.SelectedItem != null);
            this.Button_EditPermission.IsEnabled = haveSelected;
            this.Button_Delete.IsEnabled = haveSelected;
        }

        /// <summary>
        /// 新建用户
        /// </summary>
        private void Button_NewUser_Click(object sender, RoutedEventArgs e)
        {
            // With service state 4 or above but no team info, the user is asked to name the team
            // first. The edit handler is called directly with null arguments, which it does not
            // use, to unlock the name box.
            if (CoreClient.Current.ServiceState >= 4 && CoreClient.Current.TermInfo == null)
            {
                RGBMessageBox.Show("请先填写您的团队名称！");
                this.HyperlinkButton_EditTermName_Click(null, null);
                return;
            }

            TermUserWindow wnd = new TermUserWindow()
            {
                Owner = Window.GetWindow(this)
            };

            // The list is reloaded only when the dialog returns true.
            if ((wnd.ShowDialog()).GetValueOrDefault())
            {
                LoadTermUsersAsync();
            }
        }

        /// <summary>
        /// 删除选定的用户
        /// </summary>
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Collects the IDs of every selected row; with none selected a message is shown and
            // nothing is sent.
            List<string> ids = new List<string>(DataGrid_Main.SelectedItems.Count);
            foreach (TermUserView item in DataGrid_Main.SelectedItems)
            {
                ids.Add(item.Source.ID);
            }

            if (ids.Count == 0)
            {
                RGBMessageBox.Show("请先选择要删除的用户!");
                return;
            }

            DeleteTermUsersAsync(ids);
        }

        /// <summary>
        /// 修改选定用户权限
        /// </summary>
        private void Button_EditPermission_Click(object sender, RoutedEventArgs e)
        {
            // Passes all selected rows' source records to the dialog for a batch edit, and reloads
            // only if it returns true.
            List<SubServiceSaleInfo> source = new List<SubServiceSaleInfo>(DataGrid_Main.SelectedItems.Count);
            foreach (TermUserView item in DataGrid_Main.SelectedItems)
            {
                source.Add(item.Source);
            }

            if (source.Count == 0)
            {
                RGBMessageBox.Show("请先选择要修改权限的用户!");
                return;
            }

            TermUserWindow wnd = new TermUserWindow(source)
            {
                Owner = Window.GetWindow(this)
            };

            if ((wnd.ShowDialog()).GetValueOrDefault())
            {
                LoadTermUsersAsync();
            }
        }

        private void Button_EditAllPermission_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dialog with an empty list rather than the current selection, and reloads
            // only on a true result.
            TermUserWindow wnd = new TermUserWindow(new List<SubServiceSaleInfo>() { })
            {
                Owner = Window.GetWindow(this)
            };

            if ((wnd.ShowDialog()).GetValueOrDefault())
            {
                LoadTermUsersAsync();
            }
        }

        /// <summary>
        /// Passed into each TermUserView; a parameter that is not a TermUserView is ignored.
        /// </summary>
        private void CallDeleteCommand(object p)
        {
            TermUserView view = p as TermUserView;
            if (view == null) return;

            DeleteTermUsersAsync(new List<string>() { view.Source.ID });
        }

        private void CallEditCommand(object p)
        {
            TermUserView view = p as TermUserView;
            if (view == null) return;

            // Opens the dialog for this single record, and reloads only when it returns true.
            TermUserWindow wnd = new TermUserWindow(view.Source)
            {
                Owner = Window.GetWindow(this)
            };

            if ((wnd.ShowDialog()).GetValueOrDefault())
            {
                LoadTermUsersAsync();
            }
        }

        private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no row selected, SelectedItem is null and CallEditCommand returns without
            // opening anything.
            CallEditCommand(DataGrid_Main.SelectedItem);
        }

        /// <summary>
        /// 删除指定用户
        /// </summary>
        private void DeleteTermUsersAsync(List<string> ids)
        {
            // The prompt wording depends on how many IDs are given. Any answer other than Yes
            // cancels before the busy state starts.
            if (RGBMessageBox.Show("确定要删除" + (ids.Count > 1 ? "这些用户吗？" : "此用户吗？"),
                "确认操作", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.YesNo) != RGBMesResult.Yes)
            {
                return;
            }

            Action<List<string>> asyncMethod = new Action<List<string>>(DeleteTermUsers);
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);
            asyncMethod.BeginInvoke(ids, ar => { try { asyncMethod.EndInvoke(ar); } catch (Exception ex) { ShowAsyncError(ex); } }, null);
        }

        /// <summary>
        /// 删除标识列表中的用户
        /// </summary>
        /// <param name="ids"></param>
        private void DeleteTermUsers(List<string> ids)
        {
            // Each ID becomes an <ID> child, so two IDs give <Data><ID>a</ID><ID>b</ID></Data>.
            XElement xeCondition = new XElement("Data");
            foreach (string id in ids)
            {
                xeCondition.Add(new XElement("ID", id));
            }

            // 准备发送到服务器的数据
            string data = xeCondition.ToString();
            // 准备签名
            StringBuilder bdSendData = new StringBuilder();
            // Signed and posted like the other requests, with action DeleteTermUser and the ID
            // list as the body.
            bdSendData.Append("action").Append("=").Append("DeleteTermUser").Append("&")
                    .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
                    .Append("SessionID").Append("=").Append(CoreClient.Current.SessionID);

            string sign = Cryptography.EncryptSHA256(bdSendData.ToString() + data + CoreClient.Current.SessionCode);

            bdSendData.Append("&").Append("Sign").Append("=").Append(sign);

            // 结果数据
            string ret = "";
            // 发送数据到服务进行查询
            HttpWebRequest httpRequest = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + bdSendData.ToString()) as HttpWebRequest;
            httpRequest.Method = "post";
            httpRequest.ProtocolVersion = System.Net.HttpVersion.Version10;

            using (Stream sm = httpRequest.GetRequestStream())
            {
                byte[] bData = CoreApp.Current.ServiceEncoding.GetBytes(data);
                sm.Write(bData, 0, bData.Length);
            };

            using (WebResponse myResponse = httpRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(myResponse.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    ret = sr.ReadToEnd();
                };
            };

            XElement theRespond = XElement.Parse(ret);
            if (theRespond.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    CoreApp.Current.RaiseEndBusy(this, 0, null, null);
                    RGBMessageBox.Show(theRespond.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));
                return;
            }

            // The busy state ends before the reload, which starts its own busy cycle and refreshes
            // the rows, total and page count.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                CoreApp.Current.RaiseEndBusy(this, 0, null, null);
                LoadTermUsersAsync();
            }));
        }
    }
}
