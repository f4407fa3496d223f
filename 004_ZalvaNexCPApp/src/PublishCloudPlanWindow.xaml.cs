/*
 * Publishes the plan text typed in the window to the service as a shared cloud plan and reports
 * the outcome. The OK button reads the editor on the UI thread, then hands the text to a
 * thread-pool task. That task builds a signed query string, posts the text as the request body and
 * parses the XML reply. Refused replies and exceptions both retry by recursion until the attempt
 * count runs out, after which the error is logged and shown. Results reach the screen through the
 * dispatcher, since the worker thread cannot touch the controls.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using ZalvaNex.Controls;
using System.IO;
using System.Text;
using System.Windows.Controls;
using ZalvaNex.Security;
using System.Windows.Threading;
using System.Net;

namespace ZalvaNex.CP.App
{
    public partial class PublishCloudPlanWindow
    {
        public PublishCloudPlanWindow()
        {
            InitializeComponent();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Three means up to three attempts in total: the first call plus two retries.
            WebSendPlanAsync(TextEditor_PlanData.Text, 3);
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The qunfaData argument is not read here; the text is taken from the editor again, so the
        /// empty check and the sent text match.
        /// </summary>
        private void WebSendPlanAsync(string qunfaData = null, int tryCount = 3)
        {
            if (string.IsNullOrWhiteSpace(TextEditor_PlanData.Text))
            {
                RGBMessageBox.Show("请输入云端计划内容");
                return;
            }
            ProgressIndicatorMain.IsIndicating = true;

            Action<string, int> action = new Action<string, int>(WebSendPlan);
            // Copied into a local on the UI thread because the task below runs on the thread pool,
            // where reading the WPF editor would throw.
            string planData = TextEditor_PlanData.Text;
            System.Threading.Tasks.Task.Run(() => action(planData, tryCount));
        }
        private void WebSendPlan(string qunfaData, int tryCount)
        {
            try
            {
                // Turns off the "Expect: 100-continue" handshake for every request made through
                // ServicePointManager in the process, so the body is sent without first waiting
                // for the server's go-ahead.
                System.Net.ServicePointManager.Expect100Continue = false;
                if (!string.IsNullOrWhiteSpace(qunfaData))
                {
                    string shareUrl = CoreApp.Current.CurrentClient.GetShareUrl(null);

                    // WebFontColor holds decimal R,G,B parts separated by commas, e.g.
                    // "255,0,128", which becomes "FF0080". Fewer than three parts, or a part above
                    // 255, throws; that lands in the catch below and uses up an attempt.
                    string[] color = CoreApp.Current.CurrentClient.PlanQunFaFormatManager.WebFontColor.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string webColor = Convert.ToByte(color[0]).ToString("X2") +
                        Convert.ToByte(color[1]).ToString("X2") +
                        Convert.ToByte(color[2]).ToString("X2");

                    StringBuilder param = new StringBuilder();
                    param.Append("action").Append("=").Append("shareplan")
                        .Append("&").Append("Service").Append("=").Append(CoreApp.Current.ServiceID)
                        .Append("&").Append("SessionID").Append("=").Append(CoreApp.Current.CurrentClient.SessionID)
                        .Append("&").Append("Type").Append("=").Append(CoreApp.Current.CurrentLotteryInfo.ID)
                        .Append("&").Append("FontSize").Append("=").Append(CoreApp.Current.CurrentClient.PlanQunFaFormatManager.WebFontSize)
                        .Append("&").Append("FontColor").Append("=").Append(webColor)
                        .Append("&").Append("PlanSafeCode").Append("=").Append(CoreApp.Current.CurrentClient.PlanQunFaFormatManager.WebSafeCode);
                    // The hash covers the query exactly as built so far plus the session code, so
                    // changing any parameter name, value or order changes the signature. Sign
                    // itself is appended afterwards and is not part of the hashed text.
                    string sign = Cryptography.EncryptSHA256(param.ToString() + CoreApp.Current.CurrentClient.SessionCode);
                    param.Append("&").Append("Sign").Append("=").Append(sign);

                    string ret = "";
                    // Parameters travel in the URL, while the plan text goes in the POST body,
                    // encoded with the service encoding.
                    HttpWebRequest wreq = WebRequest.Create(CoreApp.Current.ActualServiceUrl + "?" + param.ToString()) as HttpWebRequest;
                    wreq.Method = "post";  //post data 
                    wreq.ProtocolVersion = HttpVersion.Version10;
                    using (Stream reqStream = wreq.GetRequestStream())
                    {
                        byte[] b = CoreApp.Current.ServiceEncoding.GetBytes(qunfaData);
                        reqStream.Write(b, 0, b.Length);
                    }

                    using (WebResponse wresp = wreq.GetResponse())
                    {
                        using (StreamReader sr = new StreamReader(wresp.GetResponseStream(), CoreApp.Current.ServiceEncoding))
                        {
                            ret = sr.ReadToEnd();
                        }
                    }
                    var uploadRetXml = XElement.Parse(ret);
                    // A root Result attribute of "1" means success; any other value counts as a
                    // failed attempt. A missing Result attribute throws and is handled by the
                    // catch.
                    if (uploadRetXml.Attribute("Result").Value != "1")
                    {
                        if (tryCount > 1)
                        {
                            // Recurses with one fewer attempt. Each nested call handles its own
                            // errors, so nothing propagates back here.
                            WebSendPlan(qunfaData, tryCount - 1);
                        }
                        else
                        {
                            // Remark is preferred for the message; when it is absent, the raw
                            // Result code is shown instead.
                            ZalvaNex.DevTools.WriteNote("发布手动云端计划时失败：" +
                            (uploadRetXml.Attribute("Remark") != null ?
                            uploadRetXml.Attribute("Remark").Value :
                            uploadRetXml.Attribute("Result").Value),
                            "note.log",
                            CoreApp.Current.ConfigRootPath);
                            Dispatcher.BeginInvoke(new Action(() =>
                                MessageBox.Show("发布手动云端计划时失败：" +
                                (uploadRetXml.Attribute("Remark") != null ?
                                uploadRetXml.Attribute("Remark").Value :
                                uploadRetXml.Attribute("Result").Value))));
                            return;
                        }
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            ProgressIndicatorMain.IsIndicating = false;
                                            RGBMessageBox.Show("发布手动云端计划成功！");
                                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building, sending or parsing share the same attempt budget as
                // refused replies.
                if (tryCount > 1)
                {
                    WebSendPlan(qunfaData, tryCount - 1);
                }
                else
                {
                    // The full stack trace goes to note.log, while the user sees only the message.
                    ZalvaNex.DevTools.WriteNote("发布手动云端计划时发生异常：" + ex.Message + "\r\n" + ex.StackTrace,
                    "note.log",
                    CoreApp.Current.ConfigRootPath);
                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        ProgressIndicatorMain.IsIndicating = false;
                                        RGBMessageBox.Show("发布手动云端计划时发生异常：" + ex.Message);
                                    }));
                }
            }
        }
    }
}
