// Stand-in for the remote lottery service that the 005/006 client calls (see reference/server.md):
// the index lookup, PreLogin6, Login, Reg, clock2 with draw data, cloud plans, team info and users,
// the update check and placeholder pages. It answers every user as unpaid (ServiceState -1, a trial).
// Start: dotnet run --project stubs/LotteryService -- --port 8080 --draws draws.txt [--users users.txt] [--version 1.0.0.0] [--service ID]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ZalvaNex.Security;

namespace LotteryService {
    record Draw(int ID, string Numbers, DateTime Date);

    class User {
        public string Name, Pwd, QQ = "", Email = "", LoginIP = "", LoginTime = "";
        public DateTime RegisterTime = DateTime.Now;
        public XElement TermInfo;
        public List<TermUser> TermUsers = new List<TermUser>();
    }

    class TermUser {
        public string ID, UserName, Remarks, ServicePermission;
        public DateTime? Expiration;
        public DateTime AddTime = DateTime.Now;
    }

    class CloudPlan {
        public string UserName, Type, ServiceName, Summary;
        public decimal DayPrice, WeekPrice, MonthPrice;
    }

    class Session {
        public User User;
        public string Code;
        public bool LoggedIn;
    }

    static class Program {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        static readonly List<CloudPlan> Plans = new List<CloudPlan>();
        static string _drawsPath, _version = "1.0.0.0", _serviceId;
        static int _nextTermUserId = 1;

        static int Main(string[] args) {
            var opts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2) opts[args[i].TrimStart('-')] = args[i + 1];
            if (!opts.TryGetValue("port", out var port) || !opts.TryGetValue("draws", out _drawsPath)) {
                Console.Error.WriteLine("usage: LotteryService --port N --draws FILE [--users FILE] [--version V] [--service ID]");
                return 1;
            }
            opts.TryGetValue("service", out _serviceId);
            if (opts.TryGetValue("version", out var version)) _version = Version.Parse(version).ToString();
            Console.WriteLine("draws: " + ReadDraws().Count);
            if (opts.TryGetValue("users", out var usersPath)) {
                foreach (var f in File.ReadAllLines(usersPath).Where(l => l.Trim().Length > 0).Select(l => l.Split('\t'))) {
                    if (f.Length < 2) throw new FormatException("用户文件格式错误：" + f[0]);
                    var pwd = Regex.IsMatch(f[1], "^[0-9a-fA-F]{64}$") ? f[1] : Cryptography.EncryptSHA256(f[1]);
                    Users[f[0].Trim()] = new User { Name = f[0].Trim(), Pwd = pwd };
                }
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(port) + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            while (true) {
                var ctx = listener.GetContext();
                try {
                    Handle(ctx);
                } catch (Exception ex) {
                    Console.Error.WriteLine(ex.Message);
                    ctx.Response.Abort();
                }
            }
        }

        static void Handle(HttpListenerContext ctx) {
            string raw = ctx.Request.RawUrl, body, type = "text/xml", text;
            int qi = raw.IndexOf('?');
            var q = ParseQuery(qi < 0 ? "" : raw.Substring(qi + 1));
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Console.WriteLine(ctx.Request.HttpMethod + " " + raw);
            string baseUrl = "http://" + ctx.Request.Url.Authority;
            if (q.TryGetValue("Action", out var action)) {
                XElement resp;
                try {
                    resp = Api(action.ToLowerInvariant(), q, body, ctx.Request.RemoteEndPoint.Address.ToString(), baseUrl);
                } catch (Exception ex) {
                    resp = Reply(-1, "服务器错误：" + ex.Message);
                }
                text = resp.ToString(SaveOptions.DisableFormatting);
            } else if (q.ContainsKey("Service")) {
                string url = baseUrl + "/svc";
                if (Get(q, "Type").Equals("xml", StringComparison.OrdinalIgnoreCase)) {
                    text = new XElement("Index", new XElement("Url", url), new XElement("IP", url)).ToString();
                } else {
                    text = url;
                    type = "text/plain";
                }
            } else if (q.ContainsKey("id")) {
                text = new XElement("Apps", _serviceId == null ? null : new XElement("App", new XAttribute("ID", _serviceId),
                    new XAttribute("Version", _version), new XAttribute("Name", _serviceId), new XAttribute("Url", baseUrl + "/download"))).ToString();
            } else {
                string page = WebUtility.HtmlEncode(qi < 0 ? raw : raw.Substring(0, qi));
                text = "<html><head><meta charset=\"utf-8\"/><title>" + page + "</title></head><body><p>" + page + "：本地替身服务的占位页面。</p></body></html>";
                type = "text/html";
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static XElement Api(string action, Dictionary<string, string> q, string body, string ip, string baseUrl) {
            if (action == "reg") {
                string name = Get(q, "UserName").Trim(), pwd = Get(q, "Pwd");
                if (name.Length == 0 || pwd.Length == 0) return Reply(-2, "用户名和密码不能为空！");
                if (Users.ContainsKey(name)) return Reply(-2, "用户名已存在：" + name);
                Users[name] = new User { Name = name, Pwd = pwd, QQ = Get(q, "QQ"), Email = Get(q, "Email") };
                return Reply(1, "注册成功！");
            }
            if (action == "prelogin6") {
                string name = Get(q, "UserName");
                if (!Users.TryGetValue(name, out var user) || !Get(q, "SafeSign").Equals(Cryptography.EncryptSHA256(Get(q, "Service") + name + user.Pwd), StringComparison.OrdinalIgnoreCase))
                    return Reply(-2, "用户名或密码错误！");
                string sid = Guid.NewGuid().ToString("N");
                Sessions[sid] = new Session { User = user, Code = Guid.NewGuid().ToString("N") };
                return Reply(1, "", new XAttribute("ServiceState", -1), new XElement("Data", new XAttribute("SessionID", sid), new XAttribute("SessionCode", Sessions[sid].Code)));
            }
            if (action == "login") {
                if (!Sessions.TryGetValue(Get(q, "SessionID"), out var ls)) return Reply(-1, "会话不存在，请重新登录！");
                var lu = ls.User;
                var info = new XElement("UserInfo", new XAttribute("UserName", lu.Name), new XAttribute("RegisterTime", lu.RegisterTime.ToString(DateFormat)),
                    new XAttribute("QQ", lu.QQ), new XAttribute("Tel", ""), new XAttribute("Email", lu.Email), new XAttribute("AppServer", baseUrl.Substring(7)),
                    new XAttribute("LatestLoginIP", lu.LoginIP), new XAttribute("LatestLoginTime", lu.LoginTime), new XAttribute("ServiceExpiration", ""));
                ls.LoggedIn = true;
                lu.LoginIP = ip;
                lu.LoginTime = DateTime.Now.ToString(DateFormat);
                return Reply(1, "", new XAttribute("ShareUrl", baseUrl + "/share"),
                    new XElement("Data", info, lu.TermInfo == null ? null : new XElement(lu.TermInfo), new XElement("TermSubUserCount", lu.TermUsers.Count)), new XElement("Mes"));
            }

            if (!Sessions.TryGetValue(Get(q, "SessionID"), out var s) || !s.LoggedIn) return Reply(-3, "登录已失效，请重新登录！");
            var u = s.User;
            string lottery = Get(q, "Type");
            switch (action) {
                case "clock2": {
                    var r = Reply(1, "");
                    if (Get(q, "Auto_Data_Update") == "1") {
                        int after = int.Parse(Get(q, "DataID")), count = int.Parse(Get(q, "DataCount"));
                        var draws = ReadDraws().Where(d => d.ID > after).ToList();
                        r.Add(new XElement("Data", draws.Skip(Math.Max(0, draws.Count - count)).Select(d => new XElement("Item",
                            new XAttribute("ID", d.ID), new XAttribute("CPData", d.Numbers), new XAttribute("Date", d.Date.ToString(DateFormat))))));
                    }
                    if (q.ContainsKey("PlanName")) r.Add(PlanData(Get(q, "PlanName"), lottery));
                    if (Get(q, "NeedTermPlan") == "1") r.Add(new XElement("TermPlanData", new XAttribute("Result", 0)));
                    return r;
                }
                case "getud": {
                    int page = Math.Max(1, int.Parse(Get(q, "PageIndex"))), size = int.Parse(Get(q, "PageSize"));
                    var plans = Plans.Where(p => p.Type == lottery).ToList();
                    var r = Reply(1, "", new XElement("UserDiggInfos", new XAttribute("ItemCount", plans.Count),
                        plans.Skip((page - 1) * size).Take(size).Select(p => DiggInfo(p, true))));
                    if (q.ContainsKey("PlanName")) r.Add(PlanData(Get(q, "PlanName"), lottery));
                    return r;
                }
                case "getcloudplanprice": {
                    var p = FindPlan(u.Name, lottery);
                    return Reply(1, "", p == null ? null : Fields("CloudPlanServiceInfo", true, ("ServiceName", p.ServiceName),
                        ("DayPrice", p.DayPrice), ("WeekPrice", p.WeekPrice), ("MonthPrice", p.MonthPrice), ("Summary", p.Summary)));
                }
                case "updatecloudplanprice2": {
                    var m = Regex.Match(body, "^ServiceName=(.*)&DayPrice=([^&]*)&WeekPrice=([^&]*)&MonthPrice=([^&]*)&Summary=(.*)$", RegexOptions.Singleline);
                    if (!m.Success || m.Groups[1].Value.Trim().Length == 0) return Reply(-1, "云端计划设置内容不完整！");
                    var prices = new[] { 2, 3, 4 }.Select(i => decimal.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
                    var p = FindPlan(u.Name, lottery);
                    if (p == null) Plans.Add(p = new CloudPlan { UserName = u.Name, Type = lottery });
                    p.ServiceName = WebUtility.UrlDecode(m.Groups[1].Value);
                    (p.DayPrice, p.WeekPrice, p.MonthPrice) = (prices[0], prices[1], prices[2]);
                    p.Summary = WebUtility.UrlDecode(m.Groups[5].Value);
                    return Reply(1, "云端计划设置已保存！");
                }
                case "initnick": {
                    string nick = body.StartsWith("ServiceName=") ? body.Substring(12) : "";
                    if (string.IsNullOrWhiteSpace(nick)) return Reply(-1, "昵称不能为空！");
                    u.TermInfo ??= new XElement("TermInfo");
                    u.TermInfo.SetElementValue("TermName", nick);
                    return Reply(1, "团队昵称设置成功！");
                }
                case "updateterminfo":
                    u.TermInfo = XElement.Parse(body);
                    return Reply(1, "团队信息已保存！");
            }

            var data = XElement.Parse(body);
            var ids = data.Elements("ID").Select(e => e.Value).ToList();
            switch (action) {
                case "gettermusers": {
                    int page = Math.Max(1, (int?)data.Attribute("PageIndex") ?? 1), size = (int?)data.Attribute("PageSize") ?? 50;
                    string name = (string)data.Attribute("UserName");
                    DateTime? from = (DateTime?)data.Attribute("StartDate"), to = (DateTime?)data.Attribute("EndDate");
                    var list = u.TermUsers.Where(t => (name == null || t.UserName.Contains(name)) && (from == null || t.AddTime >= from) && (to == null || t.AddTime <= to)).ToList();
                    return Reply(1, "", new XElement("Data", new XAttribute("ItemCount", list.Count), list.Skip((page - 1) * size).Take(size).Select(t => Fields("Item", true,
                        ("ID", t.ID), ("UserName", t.UserName), ("Expiration", t.Expiration), ("Remarks", t.Remarks), ("ServicePermission", t.ServicePermission)))));
                }
                case "deletetermuser":
                    u.TermUsers.RemoveAll(t => ids.Contains(t.ID));
                    return Reply(1, "删除成功！");
                case "newtermuser": {
                    string name = (string)data.Attribute("UserName") ?? "";
                    if (!Users.ContainsKey(name)) return Reply(-4, "用户" + name + "还没有注册，请先注册！");
                    if (name == u.Name || u.TermUsers.Any(t => t.UserName == name)) return Reply(-1, "用户" + name + "已在团队中！");
                    u.TermUsers.Add(SetTermUser(new TermUser { ID = (_nextTermUserId++).ToString(), UserName = name }, data));
                    return Reply(1, "添加团队用户成功！");
                }
                case "updatetermuser": {
                    var t = u.TermUsers.FirstOrDefault(x => x.ID == (string)data.Attribute("ID"));
                    if (t == null) return Reply(-1, "团队用户不存在！");
                    SetTermUser(t, data);
                    return Reply(1, "修改成功！");
                }
                case "updatetermuserpermission":
                    foreach (var t in u.TermUsers.Where(x => ids.Count == 0 || ids.Contains(x.ID))) t.ServicePermission = (string)data.Attribute("ServicePermission") ?? "";
                    return Reply(1, "权限修改成功！");
            }
            return Reply(-1, "未知的操作：" + action);
        }

        static XElement Reply(int result, string remark, params object[] content) {
            return new XElement("Response", new XAttribute("Result", result), new XAttribute("Remark", remark), content);
        }

        static string Get(Dictionary<string, string> q, string key) {
            return q.TryGetValue(key, out var v) ? v : "";
        }

        static Dictionary<string, string> ParseQuery(string query) {
            var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in query.Split('&').Select(p => p.TrimStart('?')).Where(p => p.Length > 0)) {
                int eq = part.IndexOf('=');
                q[Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            return q;
        }

        static List<Draw> ReadDraws() {
            var draws = new List<Draw>();
            foreach (var line in File.ReadAllLines(_drawsPath).Where(l => l.Trim().Length > 0)) {
                var f = line.Split('\t');
                var numbers = f.Length < 3 ? null : f[1].Split(new[] { ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (numbers == null || !int.TryParse(f[0].Trim(), out var id) || numbers.Length == 0 || numbers.Any(n => !int.TryParse(n, out _))
                    || !DateTime.TryParse(f[2].Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    throw new FormatException("开奖数据格式错误：" + line);
                draws.Add(new Draw(id, string.Join(",", numbers), date));
            }
            return draws.OrderBy(d => d.ID).ToList();
        }

        static CloudPlan FindPlan(string userName, string lottery) {
            return Plans.FirstOrDefault(p => p.UserName == userName && p.Type == lottery);
        }

        static XElement DiggInfo(CloudPlan p, bool children) {
            return Fields("UserDiggInfo", children, ("UserName", p.UserName), ("Title", p.ServiceName), ("Summary", p.Summary));
        }

        static XElement PlanData(string planName, string lottery) {
            var p = FindPlan(planName, lottery);
            return new XElement("PlanData", new XAttribute("PlanName", planName), new XAttribute("Result", 0), p == null ? null : DiggInfo(p, false));
        }

        static TermUser SetTermUser(TermUser t, XElement data) {
            t.Expiration = (DateTime?)data.Attribute("Expiration");
            t.ServicePermission = (string)data.Attribute("ServicePermission") ?? "";
            t.Remarks = (string)data.Attribute("Remarks") ?? "";
            return t;
        }

        static XElement Fields(string name, bool children, params (string Key, object Value)[] fields) {
            var e = new XElement(name);
            foreach (var f in fields.Where(f => f.Value != null)) {
                e.SetAttributeValue(f.Key, f.Value);
                if (children) e.Add(new XElement(f.Key, f.Value));
            }
            return e;
        }
    }
}
