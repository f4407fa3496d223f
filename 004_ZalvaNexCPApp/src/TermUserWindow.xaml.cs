/*
 * Shows a dialog that creates one term user, edits one user's expiration, remarks and permissions,
 * or changes permissions for a batch of users, depending on which constructor ran. Every
 * constructor first builds one check box per PermissionMap entry, all checked, with the entry key
 * in Tag. The permission string sent to the service is the comma-joined keys of the boxes left
 * unchecked. Button_OK_Click picks a mode from _sinfo and _sinfoList, each ...Async method reads
 * the controls on the UI thread, and the matching worker posts signed XML from a thread-pool
 * thread, returning results through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex;
using ZalvaNex.Security;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
	public partial class TermUserWindow : RGBRibbonWindow
	{
        /// <summary>
        /// Set only by the single-user constructor; when it is non-null, Button_OK_Click runs the
        /// edit path.
        /// </summary>
        private SubServiceSaleInfo _sinfo;
        /// <summary>
        /// Set only by the batch constructor; an empty list still selects batch mode and leads to a
        /// request with no ID elements.
        /// </summary>
        private List<SubServiceSaleInfo> _sinfoList;

		public TermUserWindow() 
        {
			this.InitializeComponent();

            // Boxes start checked, so a new user sends an empty permission string unless some
            // boxes are cleared.
            foreach (KeyValuePair<string, string> kvp in TermUserView.PermissionMap)
            {
                CheckBox checkBox = new CheckBox()
                {
                    Content = kvp.Value,
                    Margin = new Thickness(2, 0, 2, 0),
                    Tag = kvp.Key,
                    IsChecked = true
                };

                // This panel holds only CheckBox children, and the later loops cast each child to
                // CheckBox, so adding any other element there would make them throw.
                WrapPanel_Functions.Children.Add(checkBox);
            }

            Hyperlink_Reg.Content = "示例通行证（用户名）注册地址：" + CoreApp.Current.RegisterUrl;
            // The Uri constructor throws on a relative or malformed string, so RegisterUrl must be
            // an absolute URI for the window to open.
            Hyperlink_Reg.NavigateUri = new Uri(CoreApp.Current.RegisterUrl);
        }

        /// <summary>
        /// The chained constructor runs first, so the check boxes exist before the stored
        /// permissions are applied; a null sinfo leaves the window in new-user mode.
        /// </summary>
        public TermUserWindow(SubServiceSaleInfo sinfo)
            : this()
        {
            this._sinfo = sinfo;

            if (this._sinfo != null)
            {
                this.Title = "编辑用户授权信息";
                this.TipStackPanel.Visibility = Visibility.Collapsed;

                // The user name cannot change in edit mode; EditTermUser identifies the user by ID
                // only.
                this.TextEditor_UserName.IsReadOnly = true;
                this.TextEditor_UserName.Text = this._sinfo.UserName;

                this.DateTimeEditor_Expiration.SelectedDataTime = this._sinfo.Expiration;

                if (this._sinfo.Remarks != null)
                {
                    this.TextEditor_Remarks.Text = this._sinfo.Remarks;
                }

                // Stored keys are the ones to clear: for "A,,B", RemoveEmptyEntries yields A and
                // B, and each unchecks the box whose Tag matches; a key with no matching box is
                // ignored.
                if (!string.IsNullOrWhiteSpace(this._sinfo.ServicePermission))
                {
                    string[] spArr = this._sinfo.ServicePermission.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string sp in spArr)
                    {
                        foreach (CheckBox tempCheckBox in this.WrapPanel_Functions.Children)
                        {
                            if (tempCheckBox.Tag.ToString() == sp)
                            {
                                tempCheckBox.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null list leaves the window in new-user mode; an empty list gets the all-users title
        /// with no name list, and a non-empty list shows its user names joined by the separator.
        /// </summary>
        public TermUserWindow(List<SubServiceSaleInfo> sinfoList)
            : this()
        {
            this._sinfoList = sinfoList;

            if (this._sinfoList != null)
            {
                this.TipStackPanel2.Visibility = Visibility.Visible;

                if (this._sinfoList.Count == 0)
                {
                    this.Title = "批量修改所有用户权限";
                }
                else
                {
                    this.Title = "批量修改用户权限";
                    this.TextBlock_UserNames.Text = "此操做将会批量修改以下用户的权限：" + this._sinfoList.Select(x => x.UserName).ToSplitString("、");
                }

                // Only the permission boxes stay editable in batch mode.
                this.TipStackPanel.Visibility = Visibility.Collapsed;
                this.StackPanel_UserName.Visibility = Visibility.Collapsed;
                this.StackPanel_Expiration.Visibility = Visibility.Collapsed;
                this.StackPanel_Remarks.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // A service state below 4 opens the purchase dialog instead of sending anything.
            if (CoreClient.Current.ServiceState < 4)
            {
                ServiceBuyWindow serviceBuyWindow = new ServiceBuyWindow();
                serviceBuyWindow.Owner = Window.GetWindow(this);
                serviceBuyWindow.ShowDialog();

                return;
            }

            // Each constructor sets at most one of the two fields, so exactly one branch runs.
            if (this._sinfo == null && this._sinfoList == null)
            {
                this.NewTermUserAsync();
            }
            else if (this._sinfo != null)
            {
                this.EditTermUserAsync();
            }
            else if (this._sinfoList != null)
            {
                this.EditTermUserPermissionAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread to read the controls, then sends on a thread-pool thread through
        /// BeginInvoke. Exceptions there are observed when EndInvoke is called, so a network or
        /// parse failure stops the progress indicator and is shown as an error.
        /// </summary>
        private void NewTermUserAsync()
        {
            // Trimmed so that a name made only of spaces is rejected here before any request; the
            // trimmed value is what gets sent.
            string userName = this.TextEditor_UserName.Text.Trim();
            if (string.IsNullOrWhiteSpace(userName))
            {
                RGBMessageBox.Show("用户名不能为空！", "信息提示");
                this.TextEditor_UserName.Focus();
                return;
            }

            DateTime? expiration = this.DateTimeEditor_Expiration.SelectedDataTime;

            // Example: if the boxes tagged A and C are unchecked, the builder holds "A,C,", and
            // dropping the last character gives "A,C"; with none unchecked it stays empty and the
            // worker omits the attribute.
            StringBuilder servicePermissionSB = new StringBuilder();
            foreach (CheckBox tempCheckBox in this.WrapPanel_Functions.Children)
            {
                if (tempCheckBox.IsChecked == false)
                {
                    servicePermissionSB.Append(tempCheckBox.Tag.ToString()).Append(",");
                }
            }
            if (servicePermissionSB.Length > 0)
            {
                servicePermissionSB.Remove(servicePermissionSB.Length - 1, 1);
            }
            string servicePermission = servicePermissionSB.ToString();

            string remarks = this.TextEditor_Remarks.Text;

            // The controls are read above on the UI thread because the worker runs off it and
            // receives only plain values.
            Action<string, DateTime?, string, string> action = this.NewTermUser;
            this.ProgressIndicatorMain.IsIndicating = true;
            action.BeginInvoke(userName, expiration, servicePermission, remarks, ar => this.EndActionInvoke(() => action.EndInvoke(ar)), null);
        }

        private void NewTermUser(string userName, DateTime? expiration, string servicePermission, string remarks)
        {
            // Optional fields become attributes only when present, so the service sees a missing
            // attribute rather than an empty one; XAttribute writes the DateTime in XML date-time
            // form.
            XElement xml = new XElement("Data");
            xml.Add(new XAttribute("UserName", userName));
            if (expiration.HasValue)
            {
                xml.Add(new XAttribute("Expiration", expiration));
            }
            if (!string.IsNullOrWhiteSpace(servicePermission))
            {
                xml.Add(new XAttribute("ServicePermission", servicePermission));
            }
            if (!string.IsNullOrWhiteSpace(remarks))
            {
                xml.Add(new XAttribute("Remarks", remarks));
            }
            string context = xml.ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append("action").Append("=").Append("NewTermUser").
                Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID).
                Append("&").Append("SessionID").Append("=").Append(CoreClient.Current.SessionID);

            // The signature covers the query string built so far, then the XML body, then the
            // session code; Sign is appended afterwards, so it is not part of its own input.
            string sign = Cryptography.EncryptSHA256(sb.ToString() + context + CoreClient.Current.SessionCode);

            sb.Append("&").Append("Sign").Append("=").Append(sign);

            string uploadRet = "";

            HttpWebRequest webRequest = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + sb.ToString()) as HttpWebRequest;
            webRequest.Method = "post";
            // The request goes out as an HTTP/1.0 POST with the XML as the body, encoded with
            // ServiceEncoding, and the response is read back with the same encoding.
            webRequest.ProtocolVersion = HttpVersion.Version10;
            using (Stream stream = webRequest.GetRequestStream())
            {
                byte[] bs = CoreApp.Current.ServiceEncoding.GetBytes(context);
                stream.Write(bs, 0, bs.Length);
            }
            using (WebResponse webResponse = webRequest.GetResponse())
            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), CoreApp.Current.ServiceEncoding))
            {
                uploadRet = streamReader.ReadToEnd();
            }
            // Malformed XML, or a missing Result or Remark attribute, throws here or below, and
            // the exception reaches the UI through EndActionInvoke.
            XElement uploadRetXml = XElement.Parse(uploadRet);

            // Result -4 shows the service remark as an error and opens the registration page; any
            // other value except 1 only shows the error.
            if (uploadRetXml.Attribute("Result").Value == "-4")
            {
                // UI updates go through the Dispatcher because this method runs on a thread-pool
                // thread, not the thread that owns the controls.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                    AppServices.OpenUri(new Uri(CoreApp.Current.RegisterUrl));
                }));

                return;
            }

            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));

                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressIndicatorMain.IsIndicating = false;
                RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Success);
                // Setting DialogResult closes the dialog and reports success to the caller.
                this.DialogResult = true;
            }));
        }

        /// <summary>
        /// Follows the same flow as NewTermUserAsync but skips the user-name check; the user is
        /// identified by _sinfo.ID.
        /// </summary>
        private void EditTermUserAsync()
        {
            DateTime? expiration = this.DateTimeEditor_Expiration.SelectedDataTime;

            StringBuilder servicePermissionSB = new StringBuilder();
            foreach (CheckBox tempCheckBox in this.WrapPanel_Functions.Children)
            {
                if (tempCheckBox.IsChecked == false)
                {
                    servicePermissionSB.Append(tempCheckBox.Tag.ToString()).Append(",");
                }
            }
            if (servicePermissionSB.Length > 0)
            {
                servicePermissionSB.Remove(servicePermissionSB.Length - 1, 1);
            }
            string servicePermission = servicePermissionSB.ToString();

            string remarks = this.TextEditor_Remarks.Text;

            Action<string, DateTime?, string, string> action = this.EditTermUser;
            this.ProgressIndicatorMain.IsIndicating = true;
            action.BeginInvoke(this._sinfo.ID, expiration, servicePermission, remarks, ar => this.EndActionInvoke(() => action.EndInvoke(ar)), null);
        }

        private void EditTermUser(string id, DateTime? expiration, string servicePermission, string remarks)
        {
            XElement xml = new XElement("Data");
            // Keyed by ID rather than user name; an empty expiration, an empty permission string
            // and blank remarks are all left out of the body.
            xml.Add(new XAttribute("ID", id));
            if (expiration.HasValue)
            {
                xml.Add(new XAttribute("Expiration", expiration));
            }
            if (!string.IsNullOrWhiteSpace(servicePermission))
            {
                xml.Add(new XAttribute("ServicePermission", servicePermission));
            }
            if (!string.IsNullOrWhiteSpace(remarks))
            {
                xml.Add(new XAttribute("Remarks", remarks));
            }
            string context = xml.ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append("action").Append("=").Append("UpdateTermUser").
                Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID).
                Append("&").Append("SessionID").Append("=").Append(CoreClient.Current.SessionID);

            string sign = Cryptography.EncryptSHA256(sb.ToString() + context + CoreClient.Current.SessionCode);

            sb.Append("&").Append("Sign").Append("=").Append(sign);

            string uploadRet = "";

            HttpWebRequest webRequest = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + sb.ToString()) as HttpWebRequest;
            webRequest.Method = "post";
            webRequest.ProtocolVersion = HttpVersion.Version10;
            using (Stream stream = webRequest.GetRequestStream())
            {
                byte[] bs = CoreApp.Current.ServiceEncoding.GetBytes(context);
                stream.Write(bs, 0, bs.Length);
            }
            using (WebResponse webResponse = webRequest.GetResponse())
            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), CoreApp.Current.ServiceEncoding))
            {
                uploadRet = streamReader.ReadToEnd();
            }
            XElement uploadRetXml = XElement.Parse(uploadRet);

            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));

                return;
            }

            // Unlike creation, success closes the window without showing the service remark.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressIndicatorMain.IsIndicating = false;
                this.DialogResult = true;
            }));
        }

        /// <summary>
        /// Reads only the permission boxes; expiration and remarks are hidden in this mode and are
        /// not sent.
        /// </summary>
        private void EditTermUserPermissionAsync()
        {
            StringBuilder servicePermissionSB = new StringBuilder();
            foreach (CheckBox tempCheckBox in this.WrapPanel_Functions.Children)
            {
                if (tempCheckBox.IsChecked == false)
                {
                    servicePermissionSB.Append(tempCheckBox.Tag.ToString()).Append(",");
                }
            }
            if (servicePermissionSB.Length > 0)
            {
                servicePermissionSB.Remove(servicePermissionSB.Length - 1, 1);
            }
            string servicePermission = servicePermissionSB.ToString();

            // ids stays null for an empty list, so the request body carries no ID elements.
            List<string> ids = null;
            if (this._sinfoList.Count != 0)
            {
                ids = this._sinfoList.Select(x => x.ID).ToList();
            }

            Action<List<string>, string> action = this.EditTermUserPermission;
            this.ProgressIndicatorMain.IsIndicating = true;
            action.BeginInvoke(ids, servicePermission, ar => this.EndActionInvoke(() => action.EndInvoke(ar)), null);
        }

        private void EditTermUserPermission(List<string> ids, string servicePermission)
        {
            // Each selected ID becomes a child ID element, while the permission string is an
            // attribute of the root.
            XElement xml = new XElement("Data");
            if (ids != null && ids.Count != 0)
            {
                foreach (string id in ids)
                {
                    xml.Add(new XElement("ID", id));
                }
            }
            if (!string.IsNullOrWhiteSpace(servicePermission))
            {
                xml.Add(new XAttribute("ServicePermission", servicePermission));
            }            
            string context = xml.ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append("action").Append("=").Append("UpdateTermUserPermission").
                Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID).
                Append("&").Append("SessionID").Append("=").Append(CoreClient.Current.SessionID);

            // Signed the same way as the other requests, over the UpdateTermUserPermission query,
            // the body with its ID elements, and the session code.
            string sign = Cryptography.EncryptSHA256(sb.ToString() + context + CoreClient.Current.SessionCode);

            sb.Append("&").Append("Sign").Append("=").Append(sign);

            string uploadRet = "";

            HttpWebRequest webRequest = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + sb.ToString()) as HttpWebRequest;
            webRequest.Method = "post";
            webRequest.ProtocolVersion = HttpVersion.Version10;
            using (Stream stream = webRequest.GetRequestStream())
            {
                byte[] bs = CoreApp.Current.ServiceEncoding.GetBytes(context);
                stream.Write(bs, 0, bs.Length);
            }
            using (WebResponse webResponse = webRequest.GetResponse())
            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), CoreApp.Current.ServiceEncoding))
            {
                uploadRet = streamReader.ReadToEnd();
            }
            XElement uploadRetXml = XElement.Parse(uploadRet);

            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));

                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressIndicatorMain.IsIndicating = false;
                this.DialogResult = true;
            }));
        }

        /// <summary>
        /// Closing with false lets the caller tell a cancellation from a completed save.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// This is the completion callback shared by all three workers; it runs on the thread-pool
        /// thread, where EndInvoke rethrows any exception raised in the worker.
        /// </summary>
        private void EndActionInvoke(Action endInvoke)
        {
            try
            {
                endInvoke();
            }
            catch (Exception ex)
            {
                // Stops the progress indicator and shows the exception message on the UI thread;
                // on success the worker has already posted its own UI update.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(ex.Message, "信息提示", Window.GetWindow(this), RGBMesType.Error);
                }));
            }
        }
    }
}
