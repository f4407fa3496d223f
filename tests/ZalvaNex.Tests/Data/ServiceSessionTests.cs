/*
 * Drives a LotteryClient against a StandInService process, from the HTTP login handshake through
 * UpdateData's clock2 requests, which import and save new draws, and on to logoff. Every test
 * shares AppFixture's single LotteryApp and its CurClient; the "App" collection keeps xunit from
 * running them in parallel. Login and Logoff are expected to throw IOException once they reach the
 * windows, so each test asserts that throw and still ends with the client released. The order
 * matters: LogIn makes the client current, ActualServiceUrl is then pointed at the service, and
 * only then is UpdateData called. Plan replies are fed to the plan managers directly as XElements.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;
using ZalvaNex.CP;
using ZalvaNex.CP.App;
using ZalvaNex.Security;
using ZalvaNex.Tests.App;

namespace ZalvaNex.Tests.Data
{
    [Collection("App")]
    public class ServiceSessionTests
    {
        /// <summary>
        /// Builds tab-separated draw lines for i in [from, to): term 240201001 + i, numbers joined
        /// by commas, time 10:(10 + i); Lines(0, 3) gives terms ending 001 to 003, the last at
        /// 10:12.
        /// </summary>
        private static string Lines(int from, int to)
        {
            return string.Concat(Enumerable.Range(from, to - from).Select(i => (240201001 + i) + "\t" + string.Join(",", StartChainTests.Draw(i)) + "\t2024-02-01 10:" + (10 + i) + ":00\n"));
        }

        /// <summary>
        /// CoreApp.Login up to LotteryApp.OnLogin, whose MainWindow cannot load here; a client
        /// left logged in by another test is logged off first.
        /// </summary>
        private static void LogIn(LotteryClient client)
        {
            LotteryApp app = AppFixture.Instance.App;
            if (app.CurClient != null) Assert.ThrowsAny<IOException>(() => app.Logoff());
            // Login runs on a foreground thread and is expected to throw only after CurClient has
            // been set, which the next assertion checks.
            AppFixture.RunForeground(() => Assert.ThrowsAny<IOException>(() => app.Login(client)));
            Assert.Same(client, app.CurClient);
        }

        [Fact]
        public void LoginFetchesNewDrawsThenLogsOff()
        {
            LotteryApp app = AppFixture.Instance.App;
            using (var service = new StandInService(Lines(0, 3), "fetcher\tsecret\n"))
            {
                // L2 as LoginWindow sends it: index → PreLogin6 → Login.
                var web = new WebClient { Encoding = app.ServiceEncoding };
                // The index reply's IP element gives the URL that every later request goes to.
                XElement index = XElement.Parse(web.DownloadString(service.BaseUrl + "/index?&Service=" + app.ServiceID + "&Type=xml"));
                app.ActualServiceUrl = index.Element("IP").Value;
                // The password is hashed once; the PreLogin6 SafeSign hashes ServiceID + user name
                // + that hash.
                string pwd = Cryptography.EncryptSHA256("secret");
                XElement pre = XElement.Parse(web.DownloadString(app.ActualServiceUrl + "?Action=PreLogin6&Service=" + app.ServiceID + "&UserName=fetcher&Ver=" + app.AppVersion
                    + "&SafeSign=" + Cryptography.EncryptSHA256(app.ServiceID + "fetcher" + pwd)));
                Assert.Equal("1", pre.Attribute("Result").Value);
                var client = new LotteryClient(3600)
                {
                    ServiceState = Convert.ToInt32(pre.Attribute("ServiceState").Value),
                    SessionID = pre.Element("Data").Attribute("SessionID").Value,
                    SessionCode = Cryptography.EncryptSHA256(pre.Element("Data").Attribute("SessionCode").Value + pwd),
                };
                XElement login = XElement.Parse(web.DownloadString(app.ActualServiceUrl + "?Action=Login&Service=" + app.ServiceID + "&SessionID=" + client.SessionID
                    + "&SafeSign=" + Cryptography.EncryptSHA256(app.ServiceID + client.SessionID + client.SessionCode)));
                XElement user = login.Element("Data").Element("UserInfo");
                client.UserInfo = new UserExtendInfo { UserName = user.Attribute("UserName").Value };
                // An empty ServiceExpiration and a ServiceState of -1 are what the trial path
                // below depends on.
                Assert.Equal("", user.Attribute("ServiceExpiration").Value);
                Assert.Equal(-1, client.ServiceState);

                LogIn(client);
                Assert.Empty(client.DataManager.DataSource);

                // M2/D6: the trial client asks for data explicitly; the three draws are imported and saved.
                var first = ForegroundContext.Run(cb => client.UpdateData(cb));
                Assert.Equal(new[] { 240201001, 240201002, 240201003 }, client.DataManager.DataSource.Select(x => x.Term));
                Assert.Equal(StartChainTests.Draw(2), client.DataManager.DataSource[2].Data.Select(x => (int)x.Value));
                Assert.Equal(new DateTime(2024, 2, 1, 10, 12, 0), client.DataManager.DataSource[2].TermDate);
                // The data file is XML with one Item element per saved draw.
                Assert.Equal(3, XElement.Load(client.DataManager.DataPath).Elements("Item").Count());
                // The new-number sound after SaveData is not supported on this system.
                Assert.IsType<PlatformNotSupportedException>(first.Error);

                // The second call asks for draws after the latest term and only appends those.
                File.AppendAllText(service.DrawsPath, Lines(3, 5));
                ForegroundContext.Run(cb => client.UpdateData(cb));
                // The request names the latest held term, 240201003, and asks for up to 1000
                // draws.
                Assert.Contains(service.Output, l => l.Contains("Action=clock2") && l.Contains("&Auto_Data_Update=1&DataID=240201003&DataCount=1000"));
                Assert.Equal(Enumerable.Range(240201001, 5), client.DataManager.DataSource.Select(x => x.Term));
                // Appended draws are linked to the ones already held, not kept as a separate
                // chain.
                Assert.Same(client.DataManager.DataSource[2], client.DataManager.DataSource[3].PrevData);
                Assert.Equal(5, XElement.Load(client.DataManager.DataPath).Elements("Item").Count());

                // M6: Logoff releases the client before LotteryApp.OnLogoff opens the login window.
                Assert.ThrowsAny<IOException>(() => app.Logoff());
                Assert.Null(app.CurClient);
                // Logoff releases the data manager as well as clearing CurClient.
                Assert.Null(client.DataManager);
                Assert.Equal("彩票数据分析 1.0.0.0", app.AppFullName);
            }
        }

        [Fact]
        public void RejectedSessionAndExpiredLicenceHeadForLogoff()
        {
            LotteryApp app = AppFixture.Instance.App;
            using (var service = new StandInService(Lines(0, 1), ""))
            {
                // The session ID was never issued, and the users file is empty, so the service
                // rejects every request from this client.
                var client = new LotteryClient(3600) { ServiceState = -1, SessionID = "unknown", SessionCode = "c", UserInfo = new UserExtendInfo { UserName = "rejected" } };
                LogIn(client);
                app.ActualServiceUrl = service.BaseUrl + "/svc";

                // Result -3: the caller hears the service's remark, then the forced logoff is
                // posted to the UI thread (the WPF dispatcher, which cannot load here).
                var rejected = ForegroundContext.Run(cb => client.UpdateData(cb));
                Assert.Equal(-1, rejected.Result.Result);
                Assert.Equal("数据更新失败：登录已失效，请重新登录！", rejected.Result.Remarks);
                // The error is the IOException thrown when the posted logoff reaches the window
                // step.
                Assert.IsAssignableFrom<IOException>(rejected.Error);
                Assert.Empty(client.DataManager.DataSource);

                // An expired licence takes the same path before any request is sent.
                client.UserInfo.ServiceExpiration = DateTime.Now.AddMinutes(-1);
                bool answered = false;
                // With the licence expired, UpdateData throws synchronously and never invokes its
                // callback.
                Assert.ThrowsAny<IOException>(() => client.UpdateData(r => answered = true));
                Assert.False(answered);

                Assert.ThrowsAny<IOException>(() => app.Logoff());
            }
        }

        [Fact]
        public void Clock2PlanRepliesUpdateCloudAndTermPlans()
        {
            // ServiceState 1 and a non-empty ServiceParent make this a team member; no service
            // runs, since the replies below are built by hand.
            var client = new LotteryClient(3600) { ServiceState = 1, ServiceParent = "leader", SessionID = "s", SessionCode = "c", UserInfo = new UserExtendInfo { UserName = "planner" } };
            LogIn(client);
            // Plan replies carry their text as Base64 of UTF-8, so the test encodes its text the
            // same way.
            string Base64(string text) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));

            // T10: only the followed plan's reply counts; unchanged data raises no second change.
            LotteryCloudPlanManager cloud = client.CloudPlanManager;
            int changes = 0;
            cloud.CloudPlanChanged += (s, e) => changes++;
            cloud.SetNewCloudPlan("alice");
            // A reply for a plan other than the followed one is ignored: no state change and no
            // event.
            cloud.UpdateCloudPlan(new XElement("PlanData", new XAttribute("PlanName", "bob"), new XAttribute("Result", 1), Base64("bob's plan")));
            Assert.Equal(CloudPlanState.Uninitialized, cloud.State);
            Assert.Equal(0, changes);
            var plan = new XElement("PlanData", new XAttribute("PlanName", "alice"), new XAttribute("Result", 1),
                new XElement("UserDiggInfo", new XAttribute("UserName", "alice")), Base64("万位 3 5 7"));
            cloud.UpdateCloudPlan(plan);
            // Sending the same reply twice raises CloudPlanChanged only once.
            cloud.UpdateCloudPlan(plan);
            Assert.Equal(("万位 3 5 7", "alice-时时彩", CloudPlanState.Norm, 1), (cloud.PlanData, cloud.PlanTitle, cloud.State, changes));
            // With Result 4 the reply text is kept as is (not decoded), the state becomes
            // Unauthorized, and PDHCode is emptied.
            cloud.UpdateCloudPlan(new XElement("PlanData", new XAttribute("PlanName", "alice"), new XAttribute("Result", 4), "未授权"));
            Assert.Equal(("未授权", "", CloudPlanState.Unauthorized), (cloud.PlanData, cloud.PDHCode, cloud.State));

            // T8: a team member's plan is decoded; Result 0 keeps it, an error shows the reply text.
            LotteryTermPlanManager term = client.TermPlanManager;
            term.UpdateTermPlan(new XElement("TermPlanData", new XAttribute("Result", 1), Base64("团队计划")));
            // Result 0 leaves the previous plan and state untouched.
            term.UpdateTermPlan(new XElement("TermPlanData", new XAttribute("Result", 0)));
            Assert.Equal(("团队计划", TermPlanState.Norm), (term.PlanData, term.State));
            term.UpdateTermPlan(new XElement("TermPlanData", new XAttribute("Result", -1), "服务错误"));
            Assert.Equal(("服务错误", TermPlanState.Error), (term.PlanData, term.State));
            client.ServiceParent = "";
            // With ServiceParent cleared, plan replies are ignored, so the earlier error text
            // stays.
            term.UpdateTermPlan(new XElement("TermPlanData", new XAttribute("Result", 1), Base64("x")));
            Assert.Equal("服务错误", term.PlanData);

            Assert.ThrowsAny<IOException>(() => AppFixture.Instance.App.Logoff());
        }

        /// <summary>
        /// Works like ForegroundContext.Run but returns on any callback result, not only Result 1,
        /// and runs afterCall between starting the request and waiting.
        /// </summary>
        private static (ObjectResult Result, Exception Error) Wait(LotteryClient client, Action afterCall = null)
        {
            var context = new ForegroundContext();
            ObjectResult result = null;
            var old = System.Threading.SynchronizationContext.Current;
            // The context must be current when UpdateData starts so that its completion is posted
            // here; the finally restores the test thread's own context.
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            try { client.UpdateData(r => result = r); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(old); }
            if (afterCall != null) afterCall();
            // Waits up to 30 seconds for either a callback result or a posted exception; only the
            // first exception is returned.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => result != null || context.Errors.Count > 0, TimeSpan.FromSeconds(30)));
            lock (context.Errors) return (result, context.Errors.Count == 0 ? null : context.Errors[0]);
        }

        [Fact]
        public void Clock2ReplyWithoutResultIsReportedToTheCaller()
        {
            LotteryApp app = AppFixture.Instance.App;
            using (var service = new StandInService(Lines(0, 1), ""))
            {
                var client = new LotteryClient(3600) { ServiceState = -1, SessionID = "s", SessionCode = "c", UserInfo = new UserExtendInfo { UserName = "portal" } };
                LogIn(client);
                // The query lands in the fragment, so the service answers with its placeholder page.
                app.ActualServiceUrl = service.BaseUrl + "/portal#";
                var reply = Wait(client);
                Assert.Null(reply.Error);
                // A reply with no Result is reported to the caller as 0 with a remark; nothing is
                // thrown and nothing is imported.
                Assert.Equal((0, "数据更新失败：服务器响应无效！"), (reply.Result.Result, reply.Result.Remarks));
                Assert.Empty(client.DataManager.DataSource);
                Assert.ThrowsAny<IOException>(() => app.Logoff());
            }
        }

        [Fact]
        public void Clock2ReplyAfterLogoffIsDropped()
        {
            LotteryApp app = AppFixture.Instance.App;
            using (var service = new StandInService(Lines(0, 2), "late\tsecret\n"))
            {
                var web = new WebClient { Encoding = app.ServiceEncoding };
                // This handshake skips the index request and calls the /svc endpoint directly.
                app.ActualServiceUrl = service.BaseUrl + "/svc";
                string pwd = Cryptography.EncryptSHA256("secret");
                XElement pre = XElement.Parse(web.DownloadString(app.ActualServiceUrl + "?Action=PreLogin6&Service=" + app.ServiceID + "&UserName=late&Ver=" + app.AppVersion
                    + "&SafeSign=" + Cryptography.EncryptSHA256(app.ServiceID + "late" + pwd)));
                var client = new LotteryClient(3600)
                {
                    ServiceState = -1,
                    SessionID = pre.Element("Data").Attribute("SessionID").Value,
                    SessionCode = Cryptography.EncryptSHA256(pre.Element("Data").Attribute("SessionCode").Value + pwd),
                    UserInfo = new UserExtendInfo { UserName = "late" },
                };
                web.DownloadString(app.ActualServiceUrl + "?Action=Login&Service=" + app.ServiceID + "&SessionID=" + client.SessionID
                    + "&SafeSign=" + Cryptography.EncryptSHA256(app.ServiceID + client.SessionID + client.SessionCode));
                LogIn(client);
                // Logged off while the request is on its way: the reply finds the client released.
                var reply = Wait(client, () => Assert.ThrowsAny<IOException>(() => app.Logoff()));
                Assert.Null(reply.Error);
                Assert.Null(client.DataManager);
            }
        }
    }
}
