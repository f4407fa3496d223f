/*
 * Lets the user edit the current lottery's cloud plan listing: its title, summary and day, week
 * and month prices. On Loaded, the window fetches the current settings with a signed GET and fills
 * the form. On OK, it builds a signed query and a form body on the UI thread, stores them in two
 * fields, and posts them from a thread pool thread. Results from that worker thread return to the
 * UI through Dispatcher.BeginInvoke. Success sets DialogResult to true, Cancel sets it to false,
 * and a failed load closes the window.
 */
namespace ZalvaNex.CP.App
{
	using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.IO;
    using ZalvaNex.CP.App.Properties;
    using ZalvaNex.CP;
    using ZalvaNex.Security;
    using ZalvaNex.Controls;
    using System.Windows.Threading;

    public partial class CloudPlanSettingWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Written by UpdateCloudPlanInfoAsync before the work item is queued, and read only by
        /// UpdateCloudPlanInfo on the worker thread.
        /// </summary>
        private string _updateUrl = "";
        private string _updatePostData = "";

        public CloudPlanSettingWindow()
        {
            this.InitializeComponent();

            // Uri(string) throws when TGUrl is not a valid absolute URI, so a bad value stops the
            // window from being built.
            this.Hyperlink_TG.NavigateUri = new Uri(CoreApp.Current.AppConfig.Element("TGUrl").Value);
            this.Hyperlink_TG.Content = CoreApp.Current.AppConfig.Element("TGUrl").Value;

            // 请求云端服务设置信息
            this.Loaded += CloudPlanSettingWindow_Loaded;
        }



        void CloudPlanSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 云端计划设置
            LoadCloudPlanInfoAsync();
        }


        /// <summary>
        /// 确定提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            UpdateCloudPlanInfoAsync();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        #region 请求云端服务设置信息
        // 云端计划设置
        private void LoadCloudPlanInfoAsync()
        {
            this.ProgressIndicatorMain.IsIndicating = true;

            StringBuilder args = new StringBuilder();
            args.Append("action").Append("=").Append("getcloudplanprice").Append("&");
            args.Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&");
            args.Append("SessionID").Append("=").Append(CoreClient.Current.SessionID).Append("&");
            args.Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID);

            // The digest covers the query and then SessionCode. It is computed before Sign is
            // appended, so Sign is not part of its own input.
            string reqSign = Cryptography.EncryptSHA256(args.ToString() + CoreClient.Current.SessionCode);
            args.Append("&").Append("Sign").Append("=").Append(reqSign);

            WebClient client = new WebClient();
            client.Encoding = CoreApp.Current.ServiceEncoding;
            client.DownloadStringCompleted += loadClient_DownloadStringCompleted;
            client.DownloadStringAsync(new Uri(CoreApp.Current.ActualServiceUrl + "?" + args.ToString()));
        }

        /// <summary>
        /// WebClient raises this on the UI thread that started the download, so the controls can be
        /// set directly.
        /// </summary>
        private void loadClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            this.ProgressIndicatorMain.IsIndicating = false;

            if (e.Error != null)
            {
                RGBMessageBox.Show("请求云端计划设置信息发生网络错误：" + e.Error.Message, "网络错误", this, RGBMesType.错误, RGBMesButtons.确认);
                // A failed load closes the window, so the form is never edited without the current
                // values.
                this.Close();
                return;
            }

            XElement xeleRoot = XElement.Parse(e.Result);
            if (xeleRoot.Attribute("Result").Value != "1")// 错误
            {
                RGBMessageBox.Show("请求云端计划设置信息发生异常错误：" + xeleRoot.Attribute("Remark").Value, "异常错误", this, RGBMesType.错误, RGBMesButtons.确认);
                this.Close();
                return;
            }

            var xele = xeleRoot.Element("CloudPlanServiceInfo");
            if (xele != null)
            {
                CloudPlanServiceInfo info = new CloudPlanServiceInfo();
                info.LoadXml(xele);
                // Only a positive day price ticks the paid box; week or month prices alone do not.
                if (info.DayPrice > 0)
                {
                    this.CheckBox_ShouFei.IsChecked = true;
                }

                this.NumberEditor_DayPrice.Value = (double)info.DayPrice;
                this.NumberEditor_WeekPrice.Value = (double)info.WeekPrice;
                this.NumberEditor_MonthPrice.Value = (double)info.MonthPrice;
                if (!string.IsNullOrWhiteSpace(info.ServiceName))
                {
                    // A free plan name carries a "<UserName>-" prefix, which is dropped. Any other
                    // name is shown as saved.
                    string prefix = ((UserInfo)CoreClient.Current.UserInfo).UserName + "-";
                    if (info.ServiceName.StartsWith(prefix, StringComparison.Ordinal))
                        this.TextEditor_Title.Text = info.ServiceName.Substring(prefix.Length);
                    else
                        this.TextEditor_Title.Text = info.ServiceName;
                }
                this.TextEditor_Summary.Text = info.Summary;
            }
        }
        #endregion


        #region 更新计划信息
        /// <summary>
        /// 更新计划
        /// </summary>
        private void UpdateCloudPlanInfoAsync()
        {
            // A blank or whitespace-only title stops here, before any request is made.
            if (string.IsNullOrWhiteSpace(this.TextEditor_Title.Text))
            {
                RGBMessageBox.Show("计划标题不能为空！", "信息提示");
                this.TextEditor_Title.Focus();
                return;
            }

            StringBuilder args = new StringBuilder();
            args.Append("action").Append("=").Append("updatecloudplanprice2").Append("&");
            args.Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&");
            args.Append("SessionID").Append("=").Append(CoreClient.Current.SessionID).Append("&");
            args.Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID);

            StringBuilder postData = new StringBuilder();
            // Unticked means a free plan: ServiceName becomes "<UserName>-<title>", for example
            // "u1-Plan", and all prices are 0. The load handler strips that prefix again.
            if (this.CheckBox_ShouFei.IsChecked == true)
            {
                postData.Append("ServiceName").Append("=").Append(EscapeFormValue(this.TextEditor_Title.Text)).Append("&");
                postData.Append("DayPrice").Append("=").Append(this.NumberEditor_DayPrice.Value).Append("&");
                postData.Append("WeekPrice").Append("=").Append(this.NumberEditor_WeekPrice.Value).Append("&");
                postData.Append("MonthPrice").Append("=").Append(this.NumberEditor_MonthPrice.Value).Append("&");
                postData.Append("Summary").Append("=").Append(EscapeFormValue(this.TextEditor_Summary.Text));
            }
            else
            {
                postData.Append("ServiceName").Append("=").Append(EscapeFormValue(((UserInfo)CoreClient.Current.UserInfo).UserName + "-" + this.TextEditor_Title.Text)).Append("&");
                postData.Append("DayPrice").Append("=").Append(0).Append("&");
                postData.Append("WeekPrice").Append("=").Append(0).Append("&");
                postData.Append("MonthPrice").Append("=").Append(0).Append("&");
                postData.Append("Summary").Append("=").Append(EscapeFormValue(this.TextEditor_Summary.Text));
            }

            // The signed text is the query, then the form body, then SessionCode, in that order.
            // Any change to the body after this line no longer matches Sign.
            string reqSign = Cryptography.EncryptSHA256(args.ToString() + postData.ToString() + CoreClient.Current.SessionCode);
            args.Append("&").Append("Sign").Append("=").Append(reqSign);

            _updateUrl = CoreApp.Current.ActualServiceUrl + "?" + args.ToString();
            _updatePostData = postData.ToString();

            this.ProgressIndicatorMain.IsIndicating = true;
            // The network call runs on a thread pool thread, and the progress indicator stays on
            // until a result is sent back through the Dispatcher.
            ThreadPool.QueueUserWorkItem(UpdateCloudPlanInfo);
        }

        /// <summary>
        /// '%' is replaced first, so the '%' added by later replacements is not escaped again;
        /// "50%&amp;a=b+c" becomes "50%25%26a%3Db%2Bc". Other characters, spaces included, pass
        /// unchanged, and null is returned as null.
        /// </summary>
        private static string EscapeFormValue(string value)
        {
            if (value == null)
                return value;
            return value.Replace("%", "%25").Replace("&", "%26").Replace("=", "%3D").Replace("+", "%2B");
        }

        private void UpdateCloudPlanInfo(object state)
        {
            string uploadRet = "";
            
            // The body is encoded with ServiceEncoding, the same encoding used to read the reply;
            // ContentLength is the byte count, not the character count.
            byte[] postDataBytes = CoreApp.Current.ServiceEncoding.GetBytes(_updatePostData);

            try
            {
                // Only WebException is caught here, and since this runs on a worker thread, every
                // UI change goes through the Dispatcher.
                HttpWebRequest req = WebRequest.Create(_updateUrl) as HttpWebRequest;
                req.Method = "post";
                req.ProtocolVersion = HttpVersion.Version10;
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = postDataBytes.Length;
                using (Stream postStream = req.GetRequestStream())
                {
                    postStream.Write(postDataBytes, 0, postDataBytes.Length);
                }

                using (WebResponse res = req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(res.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                    {
                        uploadRet = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // BeginInvoke is needed because the controls belong to the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show("更新云端计划设置发生网络错误：" + ex.Message, "网络错误", this, RGBMesType.错误, RGBMesButtons.确认);
                }));
                return;
            }


            // 解释错误
            XElement uploadRetXml = XElement.Parse(uploadRet);

            //返回值不为1
            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "错误提示", this, RGBMesType.错误, RGBMesButtons.确认);
                }));
                return;
            }

            // Remark is shown as the success message. Setting DialogResult to true closes a window
            // opened with ShowDialog, and the indicator is not reset on this path.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "信息提示");
                this.DialogResult = true;
            }));
        }
        #endregion

    }
}
