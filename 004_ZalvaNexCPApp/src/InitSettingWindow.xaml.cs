/*
 * Modal prompt that cannot be closed until a nickname has been saved on the server. Enter or OK
 * checks that the text is not blank, then builds a signed query and form body on the UI thread. It
 * posts them from a thread-pool thread and parses the XML reply. On success it stores the nickname
 * in CoreClient and sets DialogResult, which closes the window. Every other close attempt is
 * cancelled with a warning.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.IO;
using System.Text;
using System.Xml.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class InitSettingWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Built on the UI thread and read by the worker thread, which cannot touch the text box
        /// directly.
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

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult becomes true only after a successful reply, so any other close,
            // including the title-bar button, is cancelled.
            if (DialogResult != true)
            {
                RGBMessageBox.Show("必须先输入一个昵称！", "提示", this, RGBMesType.Warn, RGBMesButtons.OK);
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        private void TextEditor_Title_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter reuses the OK handler; it does not read sender or e, so null is passed.
                Button_OK_Click(null, null);
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TextEditor_Title.Text))
            {
                RGBMessageBox.Show("昵称不能为空！", "提示", this, RGBMesType.Warn, RGBMesButtons.OK);
                TextEditor_Title.Focus();
                return;
            }

            UpdateCloudPlanInfoAsync();
        }

        private void UpdateCloudPlanInfoAsync()
        {
            StringBuilder queryString = new StringBuilder();
            queryString.Append("action").Append("=").Append("InitNick").Append("&")
                .Append("Service").Append("=").Append(CoreApp.Current.ServiceID).Append("&")
                .Append("SessionID").Append("=").Append(CoreClient.Current.SessionID).Append("&")
                .Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID);

            StringBuilder postString = new StringBuilder();
            postString.Append("ServiceName").Append("=").Append(TextEditor_Title.Text);

            // The signature is SHA-256 over the query, then the body, then SessionCode. It is
            // computed before Sign is appended, so Sign is not part of the signed text.
            string sign = ZalvaNex.Security.Cryptography.EncryptSHA256(queryString.ToString() + postString.ToString() + CoreClient.Current.SessionCode);
            queryString.Append("&").Append("Sign").Append("=").Append(sign);

            _updateUrl = CoreApp.Current.ActualServiceUrl + "?" + queryString.ToString();
            _updatePostData = postString.ToString();

            // The indicator is switched off on both failure paths; on success the window closes
            // instead.
            ProgressIndicatorMain.IsIndicating = true;
            ThreadPool.QueueUserWorkItem(UpdateCloudPlanInfo);
        }

        private void UpdateCloudPlanInfo(object state)
        {
            //上载方案
            string retString = "";
            // The same ServiceEncoding is used to encode the body and to decode the reply.
            byte[] reqBytes = CoreApp.Current.ServiceEncoding.GetBytes(_updatePostData);
            XElement uploadRetXml;
            try
            {
                HttpWebRequest req = WebRequest.Create(_updateUrl) as HttpWebRequest;
                req.Method = "post";
                req.ProtocolVersion = HttpVersion.Version10;
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = reqBytes.Length;

                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(reqBytes, 0, reqBytes.Length);
                }

                using (var res = req.GetResponse())
                using (StreamReader sr = new StreamReader(res.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                {
                    retString = sr.ReadToEnd();
                }

                // Malformed XML throws here and is reported through the same catch as network
                // errors.
                uploadRetXml = XElement.Parse(retString);
            }
            catch (Exception ex)
            {
                // This method runs on a thread-pool thread, so all UI changes are posted back to
                // the dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(ex.Message, "错误提示", this, RGBMesType.Warn, RGBMesButtons.OK);
                }));
                return;
            }
            // Result "1" means success; any other value shows the server's Remark text.
            if (uploadRetXml.Attribute("Result").Value != "1")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressIndicatorMain.IsIndicating = false;
                    RGBMessageBox.Show(uploadRetXml.Attribute("Remark").Value, "错误提示", this, RGBMesType.Warn, RGBMesButtons.OK);
                }));
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The text box is read inside the dispatcher callback because it belongs to the UI
                // thread.
                CoreClient.Current.TermInfo = new XElement("TermInfo", new XElement("TermName", TextEditor_Title.Text));
                CoreClient.Current.PlanQunFaFormatManager.PlanNick = TextEditor_Title.Text;
                DialogResult = true;
            }));
        }
    }
}
