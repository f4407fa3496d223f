/*
 * Makes the user enter a nickname before the window can close, then sends it to the service.
 * Return or OK checks the text, builds a signed query string and a form body, and hands both to a
 * thread-pool worker through two fields. The worker POSTs them, parses the XML reply and sends
 * every UI change back through the Dispatcher. Only a Result of "1" stores the nickname on the
 * current client and sets DialogResult to true, and that is the only thing that lets OnClosing
 * allow the close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using ZalvaNex;
using ZalvaNex.Controls;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    /// <summary>
    ///  初始昵称设置窗口
    /// </summary>
    public partial class InitSettingWindow : RGBWindow
    {
        /// <summary>
        /// Written on the UI thread just before the worker is queued and read by the worker, so
        /// they carry the latest request built.
        /// </summary>
        private string _updateUrl = "";
        private string _updatePostData = "";

        public InitSettingWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(InitSettingWindow_Loaded);
        }

        void InitSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TextEditor_Title.Focus();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // DialogResult becomes true only after a successful reply, so any other close is
            // cancelled and the prompt is shown instead.
            if (this.DialogResult != true)
            {
                RGBMessageBox.Show("必须先输入一个昵称！", "提示", this, RGBMesType.Information);
                e.Cancel = true;
            }
            
            base.OnClosing(e);
        }

        private void TextEditor_Title_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The OK handler reads neither argument, so nulls are passed.
                Button_OK_Click(null, null);
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Text that is empty or only whitespace is rejected. Any other text is sent exactly as
            // typed.
            if (string.IsNullOrWhiteSpace(TextEditor_Title.Text))
            {
                RGBMessageBox.Show("昵称不能为空！", "提示", this, RGBMesType.Information);
                TextEditor_Title.Focus();
                return;
            }

            UpdateCloudPlanInfoAsync();
        }

        private void UpdateCloudPlanInfoAsync()
        {
            #region 发送请求

            StringBuilder sbParams = new StringBuilder();
            sbParams.Append("action").Append("=").Append("InitNick").Append("&")
            .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
            .Append("SessionID").Append("=").Append(CoreApp.CurApp.CurClient.SessionID).Append("&")
            .Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID);

            StringBuilder sbData = new StringBuilder();
            sbData.Append("ServiceName").Append("=").Append(TextEditor_Title.Text);

            // SHA-256 runs over the query string (still without Sign), the form body and the
            // session code, joined with no separator, e.g. "action=InitNick&...&Type=5" +
            // "ServiceName=Tom" + code. Reordering or adding a parameter changes the signature.
            string sign = Cryptography.EncryptSHA256(sbParams.ToString() + sbData.ToString() + CoreApp.CurApp.CurClient.SessionCode);
            sbParams.Append("&").Append("Sign").Append("=").Append(sign);

            _updateUrl = CoreApp.Current.ActualServiceUrl + "?" + sbParams.ToString();
            _updatePostData = sbData.ToString();

            // Cleared only by the failure paths. On success the window closes instead.
            ProgressIndicatorMain.IsIndicating = true;

            System.Threading.ThreadPool.QueueUserWorkItem(UpdateCloudPlanInfo);            

            #endregion
        }

        private void UpdateCloudPlanInfo(object state)
        {
            #region 获取返回信息

            string retString = "";
            // The body bytes use ServiceEncoding, the same encoding used to read the reply.
            // ContentLength counts these bytes, not the characters.
            byte[] byteArray = CoreApp.Current.ServiceEncoding.GetBytes(_updatePostData);

            XElement uploadRetXml;
            try
            {
                HttpWebRequest httpWebRequest = WebRequest.Create(_updateUrl) as HttpWebRequest;
                httpWebRequest.Method = "post";
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = byteArray.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                }

                using (WebResponse wr = httpWebRequest.GetResponse())
                {
                    //在这里对接收到的页面内容进行处理
                    using (StreamReader sr = new StreamReader(wr.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                    {
                        retString = sr.ReadToEnd();
                    }
                }

                uploadRetXml = XElement.Parse(retString);
            }
            catch (Exception ex)
            {
                // Network, HTTP and XML parse errors all end here. UI work must go through the
                // Dispatcher because this code runs on a pool thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(ex.Message, "错误提示", this, RGBMesType.Information);
                }));
                return;
            }
            // The reply's root element must carry a Result attribute. Any value other than "1"
            // shows its Remark attribute to the user.
            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "错误提示", this, RGBMesType.Information);
                }));
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // This lambda runs on the UI thread, so the textbox is read there as it stands at
                // that moment. Setting DialogResult then closes the modal window and passes the
                // OnClosing check.
                CoreApp.CurApp.CurClient.TermInfo = new XElement("TermInfo", new XElement("TermName", TextEditor_Title.Text));
                CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PlanNick = TextEditor_Title.Text;
                this.DialogResult = true;
            }));

            #endregion
        }
    }
}
