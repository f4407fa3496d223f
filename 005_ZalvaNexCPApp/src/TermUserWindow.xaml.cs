/*
 * One dialog creates a sub-user, edits one, or changes permissions in bulk. The mode is fixed by
 * which constructor ran: _sinfo set, _sinfoList set, or neither. Each mode reads its form values
 * on the UI thread, then a thread-pool worker wraps them in a Data XML element. The worker signs
 * the query string plus that XML plus the session code with SHA-256 and posts the XML over HTTP
 * 1.0. The reply's Result attribute decides the outcome, marshalled back through the Dispatcher to
 * stop the progress indicator, show the Remark and, on success, close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZalvaNex;
using ZalvaNex.Controls;
using System.Xml.Linq;
using Ionic.Zip;
using System.Net;
using System.IO;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    public partial class TermUserWindow : RGBWindow
    {
        /// <summary>
        /// Set only by the single-user constructor; when non-null, Button_OK_Click chooses edit
        /// mode.
        /// </summary>
        SubServiceSaleInfo _sinfo = null;
        /// <summary>
        /// Set only by the list constructor; when non-null it selects bulk permission mode, and an
        /// empty list means the request carries no IDs.
        /// </summary>
        List<SubServiceSaleInfo> _sinfoList = null;
        public TermUserWindow()
        {
            InitializeComponent();

            //功能权限
            foreach (var item in TermUserView.PermissionMap)
            {
                var checkBox = new CheckBox()
                {
                    Content = item.Value,
                    Margin = new Thickness(2, 0, 2, 0),
                    Tag = item.Key,
                    IsChecked = true
                };
                WrapPanel_Functions.Children.Add(checkBox);
            }
            this.Hyperlink_Reg.Content = "北辰通行证（用户名）注册地址：" + CoreApp.Current.RegisterUrl;
            // new Uri throws UriFormatException if RegisterUrl is not a valid absolute address.
            Hyperlink_Reg.NavigateUri = new Uri(CoreApp.Current.RegisterUrl);
        }
        /// <summary>
        /// Chains to the default constructor first so the checkboxes exist before saved permissions
        /// are applied to them; a null sinfo leaves the window in create mode.
        /// </summary>
        public TermUserWindow(SubServiceSaleInfo sinfo) : this()
        {
            this._sinfo = sinfo;
            if (_sinfo != null)
            {
                this.Title = "编辑用户授权信息";

                TipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                // The name is locked because an edit request identifies the user by ID, not by
                // name.
                TextEditor_UserName.IsReadOnly = true;

                this.TextEditor_UserName.Text = _sinfo.UserName;
                this.DateTimeEditor_Expiration.SelectedDataTime = _sinfo.Expiration;
                if (_sinfo.Remarks != null)
                {
                    this.TextEditor_Remarks.Text = _sinfo.Remarks;
                }
                // Reverses the encoding: each comma-separated key clears the box whose Tag text
                // matches it. For example, "2,5" clears the boxes tagged 2 and 5 and leaves the
                // rest checked, and keys with no box are ignored.
                if (!string.IsNullOrWhiteSpace(_sinfo.ServicePermission))
                {
                    var perms = _sinfo.ServicePermission.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var perm in perms)
                    {
                        foreach (CheckBox checkBox in WrapPanel_Functions.Children)
                        {
                            if (checkBox.Tag.ToString() == perm)
                            {
                                checkBox.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null list leaves both fields null, so OK then creates a new user. Otherwise the name,
        /// expiration and remarks rows are hidden, because only permissions are sent.
        /// </summary>
        public TermUserWindow(List<SubServiceSaleInfo> sinfoList):this()
        {
            this._sinfoList = sinfoList;
            if (_sinfoList != null)
            {
                TipStackPanel2.Visibility = System.Windows.Visibility.Visible;
                // An empty list is the case titled as all users: no names are listed, and
                // EditTermUserPermissionAsync sends no ID elements.
                if (_sinfoList.Count == 0)
                {
                    //修改所有用户权限
                    this.Title = "批量修改所有用户权限";
                }
                else
                {
                    this.Title = "批量修改用户权限";
                    TextBlock_UserNames.Text = "此操做将会批量修改以下用户的权限：" + (from x in _sinfoList select x.UserName).ToSplitString("、");
                }

                TipStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                StackPanel_UserName.Visibility = System.Windows.Visibility.Collapsed;
                StackPanel_Expiration.Visibility = System.Windows.Visibility.Collapsed;
                StackPanel_Remarks.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #region Button Click方法区
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Any ServiceState below 4 opens ServiceBuyWindow modally, owned by this window, and
            // nothing is sent to the server.
            if (CoreApp.CurApp.CurClient.ServiceState < 4)
            {
                var win=new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            // With neither field set a new user is created; the checks run in this order, so
            // _sinfo takes precedence over _sinfoList.
            if (_sinfo == null && _sinfoList == null)
            {
                NewTermUserAsync();
                return;
            }
            else if (_sinfo != null)
            {
                EditTermUserAsync();
                return;
            }
            else if (_sinfoList != null)
            {
                EditTermUserPermissionAsync();
                return;
            }
        }
        #endregion

        #region 执行服务器端操作方法区
        /// <summary>
        /// 新增用户
        /// </summary>
        private void NewTermUserAsync()
        {
            // Trim plus the whitespace check rejects blank names and returns focus to the field
            // without starting a request.
            var userName = TextEditor_UserName.Text.Trim();
            if (string.IsNullOrWhiteSpace(userName))
            {
                RGBMessageBox.Show("用户名不能为空！", "信息提示");
                this.TextEditor_UserName.Focus();
                return;
            }

            var expiration = DateTimeEditor_Expiration.SelectedDataTime;
            // Joins the keys of cleared boxes with commas and drops the trailing one: if keys 3
            // and 7 are cleared, the text is "3,7," and then "3,7". With every box checked the
            // result is empty and no ServicePermission attribute is sent.
            var perms = new StringBuilder();
            foreach (CheckBox checkBox in WrapPanel_Functions.Children)
            {
                if (checkBox.IsChecked == false)
                {
                    perms.Append(checkBox.Tag.ToString()).Append(",");
                }
            }
            if (perms.Length > 0)
            {
                perms.Remove(perms.Length - 1, 1);
            }
            var servicePermission = perms.ToString();
            // Control values are copied into locals here because the worker thread must not touch
            // WPF controls.
            var remarks = this.TextEditor_Remarks.Text;

            Action<string, DateTime?, string, string> action = NewTermUser;
            ProgressIndicatorMain.IsIndicating = true;
            // The request runs on a thread-pool thread so the window stays responsive. An
            // exception there, such as a network or parse failure, stops the indicator and is
            // shown by ShowAsyncError.
            System.Threading.Tasks.Task.Run(() => action(userName, expiration, servicePermission, remarks)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Runs on the worker thread; every UI change it makes goes through Dispatcher.BeginInvoke.
        /// </summary>
        private void NewTermUser(string userName, DateTime? expiration, string servicePermission, string remarks)
        {
            //包文本
            var dataXml = new XElement("Data");
            dataXml.Add(new XAttribute("UserName", userName));

            if (expiration != null && expiration.HasValue)
            {
                // LINQ to XML writes the DateTime in XML schema form. An unset expiration is left
                // out, as are blank permissions and remarks.
                dataXml.Add(new XAttribute("Expiration", expiration));
            }
            if (!string.IsNullOrWhiteSpace(servicePermission))
            {
                dataXml.Add(new XAttribute("ServicePermission", servicePermission));
            }
            if (!string.IsNullOrWhiteSpace(remarks))
            {
                dataXml.Add(new XAttribute("Remarks", remarks));
            }

            var dataText = dataXml.ToString();

            //待签名文本
            var sendText = new StringBuilder();
            // The unsigned query holds action, Service and SessionID. Sign is appended only after
            // hashing, because the hashed text is this query without Sign, followed by the XML
            // body and then SessionCode.
            sendText.Append("action").Append("=").Append("NewTermUser")
                .Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID)
                .Append("&").Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID);

            var uploadSign = Cryptography.EncryptSHA256(sendText.ToString() + dataText + CoreApp.CurApp.CurClient.SessionCode);
            sendText.Append("&").Append("Sign").Append("=").Append(uploadSign);
            var retStr = "";

            string url = CoreApp.Current.ActualServiceUrl + "?" + sendText.ToString();
            var req = HttpWebRequest.Create(url) as HttpWebRequest;
            req.Method = "post";
            req.ProtocolVersion = System.Net.HttpVersion.Version10;
            using (Stream reqStream = req.GetRequestStream())
            {
                // The body is the same XML text that was hashed, encoded with ServiceEncoding,
                // which is also used to decode the reply.
                byte[] data = CoreApp.Current.ServiceEncoding.GetBytes(dataText);
                reqStream.Write(data, 0, data.Length);
            }
            using (WebResponse response = req.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    retStr = sr.ReadToEnd();
                }
            }

            var uploadRetXml = XElement.Parse(retStr);
            // Result "-4" shows the Remark as a warning and then opens the registration address.
            // Any other value except "1" only warns. "1" shows the Remark as information and
            // closes the dialog.
            if (uploadRetXml.Attribute("Result").Value == "-4")
            {
                //安全性警告 
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Waring);
                    AppServices.OpenUri(new Uri(CoreApp.Current.RegisterUrl));
                }));
            }
            else if (uploadRetXml.Attribute("Result").Value != "1")
            {
                //失败
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Waring);
                }));
            }
            else
            {
                //成功

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Information, RGBMesButtons.OK);
                    // Setting DialogResult closes the dialog, and its ShowDialog call returns
                    // true.
                    this.DialogResult = true;
                }));
            }
        }

        /// <summary>
        /// 编辑
        /// </summary>
        private void EditTermUserAsync()
        {
            // Same permission encoding as NewTermUserAsync; the name is not read because the
            // request uses the record's ID.
            var expiration = DateTimeEditor_Expiration.SelectedDataTime;
            var perms = new StringBuilder();
            foreach (CheckBox checkBox in WrapPanel_Functions.Children)
            {
                if (checkBox.IsChecked == false)
                {
                    perms.Append(checkBox.Tag.ToString()).Append(",");
                }
            }
            if (perms.Length > 0)
            {
                perms.Remove(perms.Length - 1, 1);
            }
            var servicePermission = perms.ToString();
            var remarks = this.TextEditor_Remarks.Text;

            Action<string, DateTime?, string, string> action = EditTermUser;
            ProgressIndicatorMain.IsIndicating = true;
            // The ID is copied before Task.Run so the worker reads a local rather than the field.
            string id = _sinfo.ID;
            System.Threading.Tasks.Task.Run(() => action(id, expiration, servicePermission, remarks)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Same request flow as NewTermUser, with action UpdateTermUser and an ID attribute in
        /// place of UserName. Its reply has no "-4" case, and success closes the dialog without a
        /// message.
        /// </summary>
        private void EditTermUser(string id, DateTime? expiration, string servicePermission, string remarks)
        {
            //包文本
            var dataXml = new XElement("Data");
            dataXml.Add(new XAttribute("ID", id));

            if (expiration != null && expiration.HasValue)
            {
                dataXml.Add(new XAttribute("Expiration", expiration));
            }
            if (!string.IsNullOrWhiteSpace(servicePermission))
            {
                dataXml.Add(new XAttribute("ServicePermission", servicePermission));
            }
            if (!string.IsNullOrWhiteSpace(remarks))
            {
                dataXml.Add(new XAttribute("Remarks", remarks));
            }
            var dataText = dataXml.ToString();

            //待签名文本
            var sendText = new StringBuilder();
            sendText.Append("action").Append("=").Append("UpdateTermUser")
                .Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID)
                .Append("&").Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID);

            var uploadSign = Cryptography.EncryptSHA256(sendText.ToString() + dataText + CoreApp.CurApp.CurClient.SessionCode);
            sendText.Append("&").Append("Sign").Append("=").Append(uploadSign);
            var retStr = "";

            string url = CoreApp.Current.ActualServiceUrl + "?" + sendText.ToString();
            var req = HttpWebRequest.Create(url) as HttpWebRequest;
            req.Method = "post";
            req.ProtocolVersion = System.Net.HttpVersion.Version10;
            using (Stream reqStream = req.GetRequestStream())
            {
                byte[] data = CoreApp.Current.ServiceEncoding.GetBytes(dataText);
                reqStream.Write(data, 0, data.Length);
            }
            using (WebResponse response = req.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    retStr = sr.ReadToEnd();
                }
            }

            var uploadRetXml = XElement.Parse(retStr);
            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                //失败
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Waring);
                }));
            }
            else
            {
                //成功
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    this.DialogResult = true;
                }));
            }
        }


        /// <summary>
        /// 编辑权限
        /// </summary>
        private void EditTermUserPermissionAsync()
        {
            // Only the encoded permissions and the IDs are sent in this mode; expiration and
            // remarks are not read.
            var perms = new StringBuilder();
            foreach (CheckBox checkBox in WrapPanel_Functions.Children)
            {
                if (checkBox.IsChecked == false)
                {
                    perms.Append(checkBox.Tag.ToString()).Append(",");
                }
            }
            if (perms.Length > 0)
            {
                perms.Remove(perms.Length - 1, 1);
            }
            var servicePermission = perms.ToString();

            List<string> ids = null;
            // An empty list leaves ids null, so EditTermUserPermission adds no ID elements.
            if (_sinfoList.Count != 0)
            {
                ids = (from x in _sinfoList
                       select x.ID).ToList();
            }
            Action<List<string>, string> action = EditTermUserPermission;
            ProgressIndicatorMain.IsIndicating = true;
            System.Threading.Tasks.Task.Run(() => action(ids, servicePermission)).ContinueWith(ShowAsyncError, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Runs only when the task faulted. Task.Exception is an AggregateException, so its
        /// InnerException is the exception the worker threw, and its message is shown as an error
        /// after the indicator stops.
        /// </summary>
        private void ShowAsyncError(System.Threading.Tasks.Task task)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ProgressIndicatorMain.IsIndicating = false;
                RGBMessageBox.Show(task.Exception.InnerException.Message, "信息提示", Window.GetWindow(this), RGBMesType.Error);
            }));
        }

        /// <summary>
        /// Action UpdateTermUserPermission, with the same signing, transport and reply handling as
        /// EditTermUser.
        /// </summary>
        private void EditTermUserPermission(List<string> ids, string servicePermission)
        {
            //包文本
            var dataXml = new XElement("Data");
            // Each ID becomes a child element: ids "7" and "9" give a Data element with two ID
            // children, plus a ServicePermission attribute when any box is cleared.
            if (ids != null && ids.Count != 0)
            {
                foreach (var id in ids)
                {
                    dataXml.Add(new XElement("ID", id));
                }
            }

            if (!string.IsNullOrWhiteSpace(servicePermission))
            {
                dataXml.Add(new XAttribute("ServicePermission", servicePermission));
            }

            var dataText = dataXml.ToString();

            //待签名文本
            var sendText = new StringBuilder();
            sendText.Append("action").Append("=").Append("UpdateTermUserPermission")
                .Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID)
                .Append("&").Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID);

            var uploadSign = Cryptography.EncryptSHA256(sendText.ToString() + dataText + CoreApp.CurApp.CurClient.SessionCode);
            sendText.Append("&").Append("Sign").Append("=").Append(uploadSign);
            var retStr = "";

            string url = CoreApp.Current.ActualServiceUrl + "?" + sendText.ToString();
            var req = HttpWebRequest.Create(url) as HttpWebRequest;
            req.Method = "post";
            req.ProtocolVersion = System.Net.HttpVersion.Version10;
            using (Stream reqStream = req.GetRequestStream())
            {
                byte[] data = CoreApp.Current.ServiceEncoding.GetBytes(dataText);
                reqStream.Write(data, 0, data.Length);
            }
            using (WebResponse response = req.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    retStr = sr.ReadToEnd();
                }
            }

            var uploadRetXml = XElement.Parse(retStr);
            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                //失败
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Waring);
                }));
            }
            else
            {
                //成功
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    this.DialogResult = true;
                }));
            }
        }
        #endregion

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false; no request is made.
            this.DialogResult = false;
        }

    }
}
