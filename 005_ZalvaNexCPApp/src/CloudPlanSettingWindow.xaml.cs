/*
 * Dialog that loads the current lottery type's cloud plan price settings when it opens and submits
 * edited settings on OK. Loading uses a signed GET, and any load failure closes the window. OK
 * validates the title, builds a signed URL and a form body on the UI thread and stores them in two
 * fields. A thread-pool worker then posts that body and reads those fields. Results return to the
 * UI through Dispatcher.BeginInvoke, and only a successful save sets DialogResult to true.
 */
namespace ZalvaNex.CP.App
{
    using ZalvaNex.Controls;
    using ZalvaNex.Security;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;

    public partial class CloudPlanSettingWindow : RGBWindow
    {
        /// <summary>
        /// Written by UpdateCloudPlanInfoAsync before the work item is queued and read by
        /// UpdateCloudPlanInfo on the worker thread.
        /// </summary>
        private string _updateUrl = "";
        private string _updatePostData = "";
        
        public CloudPlanSettingWindow()
        {
            InitializeComponent();
            // The app config must contain a TGUrl element, because Element returns null when it is
            // missing.
            this.Hyperlink_TG.NavigateUri = new Uri(CoreApp.Current.AppConfig.Element("TGUrl").Value);
            this.Hyperlink_TG.Content = CoreApp.Current.AppConfig.Element("TGUrl").Value;

            this.Loaded += new RoutedEventHandler(CloudPlanSettingWindow_Loaded);
        }

        private void CloudPlanSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCloudPlanInfoAsync();
        }

        //确定
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            UpdateCloudPlanInfoAsync();
        }

        //取消
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was shown as a dialog.
            this.DialogResult = false;
        }

        private void LoadCloudPlanInfoAsync()
        {
            //使用系统等待动画
            this.ProgressIndicatorMain.IsIndicating = true;

            StringBuilder sb = new StringBuilder();
            sb.Append("action").Append("=").Append("getcloudplanprice").Append("&")
             .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
             .Append("SessionID").Append("=").Append(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.SessionID).Append("&")
             .Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID);

            // The signature covers the query string plus SessionCode, and Sign is appended last.
            string sign = Cryptography.EncryptSHA256(sb.ToString() + CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.SessionCode);
            sb.Append("&").Append("Sign").Append("=").Append(sign);

            string requestUrl = CoreApp.Current.ActualServiceUrl + "?" + sb.ToString();

            WebClient webClient = new WebClient();
            webClient.Encoding = CoreApp.Current.ServiceEncoding;
            webClient.DownloadStringCompleted += loadClient_DownloadStringCompleted;
            webClient.DownloadStringAsync(new Uri(requestUrl, UriKind.Absolute));
        }

        void loadClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            this.ProgressIndicatorMain.IsIndicating = false;

            if (e.Error != null)
            {
                RGBMessageBox.Show("请求云端计划设置信息发生网络错误：" + e.Error.Message, "网络错误", this, RGBMesType.Error, RGBMesButtons.OK);
                // Both network and service errors close the dialog after the message.
                this.Close();
                return;
            }
            XElement retXml = XElement.Parse(e.Result);
            if (retXml.Attribute("Result").Value != "1")
            {
                RGBMessageBox.Show("请求云端计划设置信息发生异常错误：" + retXml.Attribute("Remark").Value, "异常错误", this, RGBMesType.Error, RGBMesButtons.OK);
                this.Close();
                return;
            }

            //显示云端计划设置信息
            XElement cpEle = retXml.Element("CloudPlanServiceInfo");
            if (cpEle != null)
            {
                CP.CloudPlanServiceInfo service = new CP.CloudPlanServiceInfo();
                service.LoadXml(cpEle);

                // Any positive day, week or month price checks CheckBox_ShouFei, and nothing
                // here unchecks it.
                if (service.DayPrice > 0 || service.WeekPrice > 0 || service.MonthPrice > 0) this.CheckBox_ShouFei.IsChecked = true;
                this.NumberEditor_DayPrice.Value = service.DayPrice;
                this.NumberEditor_WeekPrice.Value = service.WeekPrice;
                this.NumberEditor_MonthPrice.Value = service.MonthPrice;

                if (!string.IsNullOrWhiteSpace(service.ServiceName))
                {
                    // A free plan name carries a "<UserName>-" prefix, which is dropped. Any other
                    // name is shown as saved.
                    string prefix = ((CP.UserInfo)CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserInfo).UserName + "-";
                    if (service.ServiceName.StartsWith(prefix, StringComparison.Ordinal)) this.TextEditor_Title.Text = service.ServiceName.Substring(prefix.Length);
                    else this.TextEditor_Title.Text = service.ServiceName;
                }
                // Only the title has its prefix removed; the summary is shown exactly as it was
                // received.
                this.TextEditor_Summary.Text = service.Summary;
            }
        }

        private void UpdateCloudPlanInfoAsync()
        {
            // A blank or whitespace-only title stops the submit and moves focus back to the title
            // box.
            if (string.IsNullOrWhiteSpace(this.TextEditor_Title.Text))
            {
                RGBMessageBox.Show("计划标题不能为空！", "信息提示", null, RGBMesType.Info, RGBMesButtons.OK);
                this.TextEditor_Title.Focus();
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("action").Append("=").Append("updatecloudplanprice2").Append("&")
             .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
             .Append("SessionID").Append("=").Append(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.SessionID).Append("&")
             .Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID);

            StringBuilder postData = new StringBuilder();
            // A paid plan sends the title as typed with the edited prices. A free plan sends
            // "<UserName>-<title>" with all prices 0, the same prefix that the loader removes.
            if (this.CheckBox_ShouFei.IsChecked == true)
            {
                postData.Append("ServiceName").Append("=").Append(EscapeFormValue(this.TextEditor_Title.Text)).Append("&")
                    .Append("DayPrice").Append("=").Append(this.NumberEditor_DayPrice.Value).Append("&")
                    .Append("WeekPrice").Append("=").Append(this.NumberEditor_WeekPrice.Value).Append("&")
                    .Append("MonthPrice").Append("=").Append(this.NumberEditor_MonthPrice.Value).Append("&")
                    .Append("Summary").Append("=").Append(EscapeFormValue(this.TextEditor_Summary.Text));
            }
            else
            {
                postData.Append("ServiceName").Append("=").Append(EscapeFormValue(((CP.UserInfo)CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UserInfo).UserName + "-" + this.TextEditor_Title.Text)).Append("&")
                    .Append("DayPrice").Append("=").Append(0).Append("&")
                    .Append("WeekPrice").Append("=").Append(0).Append("&")
                    .Append("MonthPrice").Append("=").Append(0).Append("&")
                    .Append("Summary").Append("=").Append(EscapeFormValue(this.TextEditor_Summary.Text));
            }
            
            // The hash covers the query string, then the already escaped body, then SessionCode,
            // joined without separators, so the signed body matches the bytes that are posted.
            string sign = Cryptography.EncryptSHA256(sb.ToString() + postData.ToString() + CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.SessionCode);
            sb.Append("&").Append("Sign").Append("=").Append(sign);

            _updateUrl = CoreApp.Current.ActualServiceUrl + "?" + sb.ToString();
            _updatePostData = postData.ToString();

            //使用系统等待动画
            this.ProgressIndicatorMain.IsIndicating = true;

            ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateCloudPlanInfo));
        }

        /// <summary>
        /// Only %, &amp;, = and + are escaped. % goes first so the escapes added afterwards are not
        /// escaped again: "a&amp;b%" becomes "a%26b%25". Null is returned unchanged.
        /// </summary>
        private static string EscapeFormValue(string value)
        {
            if (value == null)
                return value;
            return value.Replace("%", "%25").Replace("&", "%26").Replace("=", "%3D").Replace("+", "%2B");
        }

        private void UpdateCloudPlanInfo(object state)
        {
            string ret = "";
            try
            {
                // ContentLength comes from the encoded byte count, which can differ from the
                // character count for non-ASCII text.
                byte[] postBytes = CoreApp.Current.ServiceEncoding.GetBytes(this._updatePostData);
                var httpWebRequest = WebRequest.Create(this._updateUrl) as HttpWebRequest;
                httpWebRequest.Method = "post";
                // The request is sent with HTTP/1.0.
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = postBytes.Length;
                using (Stream reqStream = httpWebRequest.GetRequestStream())
                {
                    reqStream.Write(postBytes, 0, postBytes.Length);
                }
                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                    {
                        ret = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException err)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show("提交云端计划设置信息发生网络错误：" + err.Message, "网络错误", this, RGBMesType.Error, RGBMesButtons.OK);
                }));
                return;
            }
            // The reply is parsed on the worker thread; only UI work is sent through the
            // Dispatcher.
            XElement uploadRetXml = XElement.Parse(ret);
            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "错误提示", this, RGBMesType.Error, RGBMesButtons.OK);
                }));
                return;
            }
            // On success the service's Remark is shown, then DialogResult true closes the dialog.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示", null, RGBMesType.Info, RGBMesButtons.OK);
                this.DialogResult = true;
            }));
        }
    }
}
