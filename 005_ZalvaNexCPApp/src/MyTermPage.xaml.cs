/*
 * Implements a WPF page where a client views and edits three team text fields and manages a paged
 * list of team sub-users against a remote service. The latest entry of the client's lottery data
 * source is shown from construction onward and again whenever a data-source change is notified
 * after loading. Every server call follows one pattern: a UI handler raises the busy indicator and
 * starts a thread-pool task, and the worker builds an XML body and a signed query string, posts
 * them and parses an XML reply. The worker then hands the result back through the Dispatcher, and
 * every exit path ends the busy indicator. Many actions check ServiceState against 4 and either
 * open ServiceBuyWindow or do nothing when it is lower.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using ZalvaNex.Security;
using CP = ZalvaNex.CP;

namespace ZalvaNex.CP.App
{
	public partial class MyTermPage : UserControl, INotifyPropertyChanged, IPage
	{
		#region events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region consts

		private const string SETTING_NODE_NAME = "CloudPlanPage";

		#endregion

		#region fields

		/// <summary>
		/// Rows requested per page; it is sent as PageSize and is also the divisor when the page
		/// count is worked out from the returned item total.
		/// </summary>
		private int _pageSize = 50;

		/// <summary>
		/// Set on the first Loaded event so that later Loaded events, which WPF raises again each
		/// time the control re-enters the visual tree, do not reload or rebind. Global-info
		/// notifications are also ignored until it is set.
		/// </summary>
		private bool _isLoaded;

		/// <summary>
		/// Bound once to DataGrid_Main in Page_Loaded; LoadTermUsers clears and refills this same
		/// instance on the UI thread, so the grid follows without being rebound.
		/// </summary>
		private ObservableCollection<TermUserView> _termUsers = new ObservableCollection<TermUserView>();

		#endregion

		#region ctor

		public MyTermPage()
		{
			InitializeComponent();

			// Called before the page is loaded so the lottery text is filled in at once; it is
			// refreshed later only through NotifyChangedGlobalInfo.
			this.ShowLatestLotteryNumber();

			this.Loaded += new RoutedEventHandler(this.Page_Loaded);
			this.Unloaded += new RoutedEventHandler(this.Page_Unloaded);
		}

		private void ShowLatestLotteryNumber()
		{
			// The last element of the list is taken as the latest draw. An empty list blanks both
			// text boxes instead of indexing at -1.
			List<LotteryData> lotteries = CoreApp.CurApp.CurClient.DataManager.DataSource;
			if (lotteries.Count == 0)
			{
				this.TextBox_LotteryNumber.Text = "";
				this.TextBox_LotteryNumber2.Text = "";
				return;
			}
			LotteryData lottery = lotteries[lotteries.Count - 1];
			this.TextBox_LotteryNumber.Text = "第 " + lottery.Term.ToString() + " 期开奖号码：" + lottery.DataString;
			this.TextBox_LotteryNumber2.Text = "开奖时间：" + lottery.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
		}

		#endregion

		#region private

		private void LoadConfig()
		{
			// Counts from 10000 upward are replaced by a fixed text rather than shown as a number.
			if (CoreApp.CurApp.CurClient.TermSubUserCount < 10000)
			{
				this.Run_SubServiceCount.Text = CoreApp.CurApp.CurClient.TermSubUserCount.ToString();
			}
			else
			{
				this.Run_SubServiceCount.Text = "无限";
			}

            // With a service state below 4 the team fields are not loaded at all and the tip text
            // is cleared.
            if (CoreApp.CurApp.CurClient.ServiceState < 4)
            {
                this.TextBlock_TermTip.Text = "";
                return;
            }

			XElement termInfo = CoreApp.CurApp.CurClient.TermInfo;
			// When the client has no team info yet, a modal setup window is opened first; because
			// it blocks, the value is read again afterwards so that any info present once it
			// closes gets displayed.
			if (termInfo == null)
			{
				InitSettingWindow window = new InitSettingWindow();
				window.Owner = Window.GetWindow(this);
				window.ShowDialog();
			}

			termInfo = CoreApp.CurApp.CurClient.TermInfo;
			if (termInfo != null)
			{
				// Each child element is optional; a missing one leaves the control's existing text
				// unchanged.
				XElement element = termInfo.Element("TermName");
				if (element != null)
				{
					this.TextBox_TermName.Text = element.Value;
				}

				element = termInfo.Element("TermNotice");
				if (element != null)
				{
					this.TextEditor_TermNotice.Text = element.Value;
				}

				element = termInfo.Element("TermIntroduce");
				if (element != null)
				{
					this.TextEditor_TermIntroduce.Text = element.Value;
				}
			}
		}

        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is bound before the first load so that the rows added by the background
            // load appear in the grid.
            if (this._isLoaded)
            {
                return;
            }

			this._isLoaded = true;
			this.DataGrid_Main.ItemsSource = this._termUsers;
			this.LoadConfig();
            this.LoadTermUsersAsync();
        }


		private void OnDataManager_DataSourceChanged()
		{
			this.ShowLatestLotteryNumber();
		}

		#endregion

		#region IPage

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{

		}

		public void ApplyChangedGlobalInfo()
		{

		}

		public bool IsFrozen { get; set; }

		public void Release()
		{
			if (CoreApp.CurApp.CurClient != null)
			{
				CoreApp.CurApp.CurClient.CloudPlanManager.ResetCloudPlan();
			}
		}

		public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
		{
			// Notifications that arrive before the first load are dropped; the constructor has
			// already shown the lottery number by then.
			if (!this._isLoaded)
			{
				return;
			}

			if (changeType == GlobalInfoType.DataSourceChange)
			{
				OnDataManager_DataSourceChanged();
			}
		}

		#endregion


		#region Command

		private void HyperlinkButton_EditTermName_Click(object sender, RoutedEventArgs e)
		{
            // The name stays read-only below state 4; the purchase window is shown modally in its
            // place.
            if (CoreApp.CurApp.CurClient.ServiceState < 4)
            {
                ServiceBuyWindow window = new ServiceBuyWindow();
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
                return;
            }

			// Editing mode lasts until a successful save, when UpdateTermInfo restores read-only
			// styling for this field; after a failed save the field stays editable.
			this.TextBox_TermName.IsReadOnly = false;
			this.TextBox_TermName.Foreground = Brushes.Black;
			this.Grid_TextBox_TermName.Background = Brushes.White;
			this.TextBox_TermName.SelectAll();
			this.TextBox_TermName.Focus();
		}

		private void HyperlinkButton_SaveTermName_Click(object sender, RoutedEventArgs e)
		{
			// Sends the whole team info with only this child replaced, so the key string must
			// match the element names read in LoadConfig and tested in UpdateTermInfo.
			this.UpdateTermInfoAsync("TermName", this.TextBox_TermName.Text);
		}

		private void HyperlinkButton_EditTermNotice_Click(object sender, RoutedEventArgs e)
		{
            if (CoreApp.CurApp.CurClient.ServiceState < 4)
            {
                ServiceBuyWindow window = new ServiceBuyWindow();
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
                return;
            }

			this.TextEditor_TermNotice.IsReadOnly = false;
			this.Grid_TextEditor_TermNotice.Background = Brushes.White;
			this.Grid_TextEditor_TermNotice.BorderBrush = Brushes.Gray;
			this.TextEditor_TermNotice.SelectAll();
			this.TextEditor_TermNotice.Focus();
		}

		private void HyperlinkButton_SaveTermNotice_Click(object sender, RoutedEventArgs e)
		{
			this.UpdateTermInfoAsync("TermNotice", this.TextEditor_TermNotice.Text);
		}

		private void HyperlinkButton_EditTermIntroduce_Click(object sender, RoutedEventArgs e)
		{
            if (CoreApp.CurApp.CurClient.ServiceState < 4)
            {
                ServiceBuyWindow window = new ServiceBuyWindow();
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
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
			this.UpdateTermInfoAsync("TermIntroduce", this.TextEditor_TermIntroduce.Text);
		}

		private void UpdateTermInfoAsync(string key, string value)
		{
			// The key and value are captured here on the UI thread, because the worker must not
			// read WPF controls itself.
			Action<string, string> action = new Action<string, string>(this.UpdateTermInfo);
			CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);

			// The request runs on a thread-pool thread. The busy indicator raised above is ended
			// from the dispatcher callbacks inside UpdateTermInfo, or by ShowAsyncError when the
			// request fails.
			System.Threading.Tasks.Task.Run(() => action(key, value)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// Runs only for a faulted task, on a pool thread, so it moves to the Dispatcher to end the
		/// busy indicator and show the first inner exception of the task's AggregateException.
		/// Network, parse and missing-attribute errors in any worker all arrive here.
		/// </summary>
		private void ShowAsyncError(System.Threading.Tasks.Task task)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				CoreApp.Current.RaiseEndBusy(this, 0, null, null);
				RGBMessageBox.Show(task.Exception.InnerException.Message, "信息提示", Window.GetWindow(this), RGBMesType.Error);
			}));
		}

		private void UpdateTermInfo(string key, string value)
		{
			// The current info is copied with the XElement copy constructor, so the client's
			// TermInfo stays unchanged unless the server accepts the update. Without existing
			// info, a new TermInfo root is created.
			XElement termInfo = null;
			if (CoreApp.CurApp.CurClient.TermInfo != null)
			{
				termInfo = new XElement(CoreApp.CurApp.CurClient.TermInfo);
			}
			else
			{
				termInfo = new XElement("TermInfo");
			}
			// SetElementValue replaces the first child with this name, or adds one if there is
			// none, so other fields go back to the server unchanged.
			termInfo.SetElementValue(key, value);

			string data = termInfo.ToString();

			// The query carries the action, service ID and session ID; the same prefix is reused
			// by the other two workers with a different action name.
			StringBuilder date_action_sessionid_jsonCallBack = new StringBuilder();
			date_action_sessionid_jsonCallBack.Append("action").Append("=").Append("UpdateTermInfo").Append("&");
			date_action_sessionid_jsonCallBack.Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&");
			date_action_sessionid_jsonCallBack.Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID);
			// Sign is computed over the query built so far, without the Sign pair, followed by the
			// XML body and the session code. Appending Sign before this call or changing the body
			// afterwards would alter the input used to compute it.
			string sign = Cryptography.EncryptSHA256(date_action_sessionid_jsonCallBack.ToString() + data + CoreApp.CurApp.CurClient.SessionCode);
			date_action_sessionid_jsonCallBack.Append("&").Append("Sign").Append("=").Append(sign);

			#region t

			string uploadRetXmlStr = "";

			// Parameters go in the URL and the XML goes in the body, encoded with the service
			// encoding; the reply is decoded with that same encoding.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + date_action_sessionid_jsonCallBack.ToString());
			request.Method = "post";
			request.ProtocolVersion = HttpVersion.Version10;
			using (Stream writer = request.GetRequestStream())
			{
				byte[] buffer = CoreApp.Current.ServiceEncoding.GetBytes(data);
				writer.Write(buffer, 0, buffer.Length);
			}

			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
			{
				uploadRetXmlStr = reader.ReadToEnd();
			}

			#endregion

			// The reply must be XML whose root has a Result attribute; "1" counts as success and
			// any other value shows the root's Remark attribute. A missing attribute throws here
			// and faults the task.
			XElement uploadRetXml = XElement.Parse(uploadRetXmlStr);

			if (uploadRetXml.Attribute("Result").Value != "1")
			{
				this.Dispatcher.BeginInvoke(new Action(() => { CoreApp.Current.RaiseEndBusy(this, 0, null, null); RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error); }));
				return;
			}

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				// The copy is stored only after success and on the UI thread, so later saves start
				// from the accepted info.
				CoreApp.CurApp.CurClient.TermInfo = termInfo;
				// The key decides which control returns to read-only styling; any other key just
				// stores the info and ends busy.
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

		#region visitlog

		private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e)
		{
			// Paging, searching, adding, editing and deleting users all reload the current page
			// through this one method.
			this.LoadTermUsersAsync();
		}

		private void Button_Search_Click(object sender, RoutedEventArgs e)
		{
			this.LoadTermUsersAsync();
		}

		private void ToggleButton_Search_Checked(object sender, RoutedEventArgs e)
		{
			this.TextEditor_UserName.Focus();
		}

		private void LoadTermUsersAsync()
		{
            // Below state 4 it returns before raising busy, so no EndBusy is needed on that path.
            if (CoreApp.CurApp.CurClient.ServiceState < 4)
            {
                return;
            }

			Action<int, string, DateTime?, DateTime?> action = new Action<int, string, DateTime?, DateTime?>(this.LoadTermUsers);
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);

			// When the search toggle is not checked, filters are ignored and only the page index
			// is sent.
			if (!(this.ToggleButton_Search.IsChecked == true))
			{
				// The page index is read here, on the UI thread, before the task starts, since the
				// pool thread cannot read the control.
				int pageIndex = this.PageController_Result.CurrentPage;
				System.Threading.Tasks.Task.Run(() => action(pageIndex, null, null, null)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
				return;
			}
			DateTime? startDate = this.DateTimeEditor_StartDate.SelectedDataTime;
			if (startDate != null)
			{
				// The start filter becomes midnight at the start of its chosen day.
				startDate = startDate.Value.Date;
			}
			DateTime? endDate = this.DateTimeEditor_EndDate.SelectedDataTime;
			if (endDate != null)
			{
				// The end filter is moved to the last millisecond of its chosen day: a pick at
				// 15:30 becomes that day's midnight, then plus one day, then minus 1 ms, i.e.
				// 23:59:59.999, so the whole day is included.
				DateTime dt = endDate.Value;
				dt = dt.Date;
				dt = dt.AddDays(1);
				dt = dt.AddMilliseconds(-1);
				endDate = dt;
			}

			int page = this.PageController_Result.CurrentPage;
			// The user name is trimmed here, and LoadTermUsers leaves out a blank result entirely
			// rather than sending an empty attribute.
			string userName = this.TextEditor_UserName.Text.Trim();
			System.Threading.Tasks.Task.Run(() => action(page, userName, startDate, endDate)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
		}

		private void LoadTermUsers(int pageIndex, string userName, DateTime? startDate, DateTime? endDate)
		{

			XElement data = new XElement("Data");
			// Page indexes below 1 are sent as 1, so a controller reporting 0 still requests the
			// first page.
			data.Add(new XAttribute("PageIndex", pageIndex < 1 ? 1 : pageIndex));
			data.Add(new XAttribute("PageSize", this._pageSize));
			if (!String.IsNullOrWhiteSpace(userName))
			{
				data.Add(new XAttribute("UserName", userName));
			}
			// Unset dates are left out, so each bound of the range can be filtered on its own.
			if (startDate.HasValue)
			{
				data.Add(new XAttribute("StartDate", startDate));
			}
			if (endDate.HasValue)
			{
				data.Add(new XAttribute("EndDate", endDate));
			}
			string actionParams = data.ToString();

			StringBuilder date_action_sessionid_jsonCallBack = new StringBuilder();
			date_action_sessionid_jsonCallBack.Append("action").Append("=").Append("GetTermUsers").Append("&");
			date_action_sessionid_jsonCallBack.Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&");
			date_action_sessionid_jsonCallBack.Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID);
			// The signature covers this request's XML body, built the same way as in
			// UpdateTermInfo.
			string sign = Cryptography.EncryptSHA256(date_action_sessionid_jsonCallBack.ToString() + actionParams + CoreApp.CurApp.CurClient.SessionCode);
			date_action_sessionid_jsonCallBack.Append("&").Append("Sign").Append("=").Append(sign);

			#region

			string uploadRetXmlStr = "";

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + date_action_sessionid_jsonCallBack.ToString());
			request.Method = "post";
			request.ProtocolVersion = HttpVersion.Version10;
			using (Stream writer = request.GetRequestStream())
			{
				byte[] buffer = CoreApp.Current.ServiceEncoding.GetBytes(actionParams);
				writer.Write(buffer, 0, buffer.Length);
			}

			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
			{
				uploadRetXmlStr = reader.ReadToEnd();
			}

			#endregion

			XElement uploadRetXml = XElement.Parse(uploadRetXmlStr);

			if (uploadRetXml.Attribute("Result").Value != "1")
			{
				this.Dispatcher.BeginInvoke(new Action(() => { CoreApp.Current.RaiseEndBusy(this, 0, null, null); RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error); }));
				return;
			}

			// The collection is changed only inside this dispatcher callback, since it is bound to
			// the grid.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				this._termUsers.Clear();

				XElement items = uploadRetXml.Element("Data");
				// ItemCount is the total number of matching rows, not the number of elements on
				// this page.
				int itemCount = Convert.ToInt32(items.Attribute("ItemCount").Value);
				Run_ItemCount.Text = itemCount.ToString();
				// Ceiling division: 101 items at 50 per page gives (101 + 49) / 50 = 3 pages, 100
				// gives 2, and 0 gives 0.
				this.PageController_Result.PageCount = (itemCount + this._pageSize - 1) / this._pageSize;
				foreach (XElement item in items.Elements())
				{
					SubServiceSaleInfo user = new SubServiceSaleInfo();
					user.LoadXml(item);
					// Each row gets the page's delete and edit handlers, so commands raised inside
					// a row come back to CallDeleteCommand and CallEditCommand with that row as
					// the parameter.
					TermUserView newUser = new TermUserView(user, this.CallDeleteCommand, this.CallEditCommand);
					this._termUsers.Add(newUser);
				}

				// The tip text is shown only when the server reports no matching users.
				this.TextBlock_TermTip.Visibility = (itemCount == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);

                CoreApp.Current.RaiseEndBusy(this, 0, null, null);
			}));
		}

		private void DataGrid_Main_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Both buttons depend only on whether some row is selected; each handler still checks
			// the selection count itself.
			bool isYes = (this.DataGrid_Main.SelectedItem != null);
			this.Button_EditPermission.IsEnabled = isYes;
			this.Button_Delete.IsEnabled = isYes;
		}

		private void Button_NewUser_Click(object sender, RoutedEventArgs e)
		{
            // At state 4 or above a team name is required before users are added; calling the edit
            // handler with null arguments is enough because it does not use them, and it puts the
            // name box into edit mode.
            if (CoreApp.CurApp.CurClient.ServiceState >= 4 && CoreApp.CurApp.CurClient.TermInfo == null)
            {
                RGBMessageBox.Show("请先填写您的团队名称！", "信息提示");
                this.HyperlinkButton_EditTermName_Click(null, null);
                return;
            }

			TermUserWindow window = new TermUserWindow();
			window.Owner = Window.GetWindow(this);
			// The list is reloaded only when the dialog reports success.
			if (window.ShowDialog() == true)
			{
				this.LoadTermUsersAsync();
			}
		}

		private void Button_Delete_Click(object sender, RoutedEventArgs e)
		{
			// Every selected row is collected, so several users can be deleted in one request.
			List<string> ids = new List<string>(this.DataGrid_Main.SelectedItems.Count);
			foreach (TermUserView user in this.DataGrid_Main.SelectedItems)
			{
				ids.Add(user.Source.ID);
			}
			if (ids.Count == 0)
			{
				RGBMessageBox.Show("请先选择要删除的用户!", "信息提示");
				return;
			}

			this.DeleteTermUsersAsync(ids);
		}

		private void Button_EditPermission_Click(object sender, RoutedEventArgs e)
		{
			List<CP.SubServiceSaleInfo> users = new List<CP.SubServiceSaleInfo>(this.DataGrid_Main.SelectedItems.Count);
			foreach (TermUserView view in this.DataGrid_Main.SelectedItems)
			{
				users.Add(view.Source);
			}
			if (users.Count == 0)
			{
				RGBMessageBox.Show("请先选择要修改权限的用户!", "信息提示");
				return;
			}

			TermUserWindow window = new TermUserWindow(users);
			window.Owner = Window.GetWindow(this);
			if (window.ShowDialog() == true)
			{
				this.LoadTermUsersAsync();
			}
		}

		private void Button_EditAllPermission_Click(object sender, RoutedEventArgs e)
		{
			// Opens the permission window with an empty user list instead of the selected users,
			// leaving it to the window to decide what it applies to.
			TermUserWindow window = new TermUserWindow(new List<CP.SubServiceSaleInfo>());
			window.Owner = Window.GetWindow(this);
			if (window.ShowDialog() == true)
			{
				this.LoadTermUsersAsync();
			}
		}

		private void CallDeleteCommand(object p)
		{
			// A null or non-row parameter is ignored; this also covers a double-click while no row
			// is selected.
			TermUserView view = p as TermUserView;
			if (view == null)
			{
				return;
			}

            this.DeleteTermUsersAsync(new List<string>() { view.Source.ID });
		}

		private void CallEditCommand(object p)
		{
			TermUserView view = p as TermUserView;
			if (view == null)
			{
				return;
			}

			TermUserWindow window = new TermUserWindow(view.Source);
			window.Owner = Window.GetWindow(this);
			if (window.ShowDialog() == true)
			{
				this.LoadTermUsersAsync();
			}
		}

		private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.CallEditCommand(this.DataGrid_Main.SelectedItem);
		}

		private void DeleteTermUsersAsync(List<string> ids)
		{
			// Confirmation happens here on the UI thread before any busy state; the wording
			// switches between one and several users, and cancelling returns with nothing sent.
			string tip = "确定要删除" + (ids.Count > 1 ? "这些用户吗？" : "此用户吗？");
			RGBMesResult result = RGBMessageBox.Show(tip, "确认操作", Window.GetWindow(this), RGBMesType.Ask, RGBMesButtons.OKCancel);
			if (result != RGBMesResult.OK)
			{
				return;
			}

			Action<List<string>> action = new Action<List<string>>(this.DeleteTermUsers);
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);
			System.Threading.Tasks.Task.Run(() => action(ids)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
		}

		private void DeleteTermUsers(List<string> ids)
		{
			// Each ID becomes its own child element in the request body.
			XElement data = new XElement("Data");
			foreach (string id in ids)
			{
				data.Add(new XElement("ID", id));
			}
			string actionParams = data.ToString();

			StringBuilder date_action_sessionid_jsonCallBack = new StringBuilder();
			date_action_sessionid_jsonCallBack.Append("action").Append("=").Append("DeleteTermUser").Append("&");
			date_action_sessionid_jsonCallBack.Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&");
			date_action_sessionid_jsonCallBack.Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID);
			string sign = Cryptography.EncryptSHA256(date_action_sessionid_jsonCallBack.ToString() + actionParams + CoreApp.CurApp.CurClient.SessionCode);
			date_action_sessionid_jsonCallBack.Append("&").Append("Sign").Append("=").Append(sign);

			#region

			string uploadRetXmlStr = "";

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + date_action_sessionid_jsonCallBack.ToString());
			request.Method = "post";
			request.ProtocolVersion = HttpVersion.Version10;
			using (Stream writer = request.GetRequestStream())
			{
				byte[] buffer = CoreApp.Current.ServiceEncoding.GetBytes(actionParams);
				writer.Write(buffer, 0, buffer.Length);
			}

			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
			{
				uploadRetXmlStr = reader.ReadToEnd();
			}

			#endregion

			XElement uploadRetXml = XElement.Parse(uploadRetXmlStr);

			if (uploadRetXml.Attribute("Result").Value != "1")
			{
				this.Dispatcher.BeginInvoke(new Action(() => { CoreApp.Current.RaiseEndBusy(this, 0, null, null); RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error); }));
				return;
			}

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Busy is ended before the reload, because LoadTermUsersAsync raises busy again
				// for its own request.
				CoreApp.Current.RaiseEndBusy(this, 0, null, null);
				this.LoadTermUsersAsync();
			}));
		}
		#endregion


		#endregion
	}
}
