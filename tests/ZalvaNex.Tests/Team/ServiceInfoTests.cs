using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Xunit;
using ZalvaNex.CP;
using ZalvaNex.Security;
using ZalvaNex.Tests.Data;

namespace ZalvaNex.Tests.Team
{
    public class ServiceInfoTests
    {
        /// <summary>
        /// T3/T6/T9/T11: the replies of the stand-in, sent the way the team and cloud-plan windows
        /// send their requests, read through the service data classes those windows use.
        /// </summary>
        [Fact]
        public void CloudPlanAndTeamRepliesLoadIntoServiceInfos()
        {
            using (var service = new StandInService("2024020101\t1,2,3,4,5\t2024-02-01 10:00:00\n", "owner\tsecret\nmember\tpw\n"))
            {
                var web = new WebClient { Encoding = Encoding.UTF8 };
                string url = service.BaseUrl + "/svc?", pwd = Cryptography.EncryptSHA256("secret");
                XElement pre = XElement.Parse(web.DownloadString(url + "Action=PreLogin6&Service=ZNCP01&UserName=owner&SafeSign=" + Cryptography.EncryptSHA256("ZNCP01owner" + pwd)));
                string sid = pre.Element("Data").Attribute("SessionID").Value;
                string code = Cryptography.EncryptSHA256(pre.Element("Data").Attribute("SessionCode").Value + pwd);
                web.DownloadString(url + "Action=Login&Service=ZNCP01&SessionID=" + sid);
                Func<string, string, XElement> post = (action, body) =>
                {
                    string q = "action=" + action + "&Service=ZNCP01&SessionID=" + sid + "&Type=ssc";
                    return XElement.Parse(web.UploadString(url + q + "&Sign=" + Cryptography.EncryptSHA256(q + body + code), body));
                };

                // T11 free plan: the title gets the "UserName-" prefix, the summary may hold "&".
                Assert.Equal("1", post("updatecloudplanprice2", "ServiceName=owner-稳赚&DayPrice=0&WeekPrice=0&MonthPrice=0&Summary=a&b").Attribute("Result").Value);
                var price = new CloudPlanServiceInfo();
                price.LoadXml(XElement.Parse(web.DownloadString(url + "action=getcloudplanprice&Service=ZNCP01&SessionID=" + sid + "&Type=ssc")).Element("CloudPlanServiceInfo"));
                Assert.Equal(("owner-稳赚", 0d, 0d, "a&b"), (price.ServiceName, price.DayPrice, price.MonthPrice, price.Summary));
                Assert.Equal("1", post("updatecloudplanprice2", "ServiceName=包月&DayPrice=1.5&WeekPrice=8&MonthPrice=30&Summary=").Attribute("Result").Value);
                price.LoadXml(XElement.Parse(web.DownloadString(url + "action=getcloudplanprice&Service=ZNCP01&SessionID=" + sid + "&Type=ssc")).Element("CloudPlanServiceInfo"));
                Assert.Equal(("包月", 1.5, 8d, 30d), (price.ServiceName, price.DayPrice, price.WeekPrice, price.MonthPrice));

                // T9: the list of this lottery's plans.
                XElement list = XElement.Parse(web.DownloadString(url + "Action=getud&Service=ZNCP01&SessionID=" + sid + "&Type=ssc&PageIndex=1&PageSize=50")).Element("UserDiggInfos");
                Assert.Equal("1", list.Attribute("ItemCount").Value);
                var digg = new UserDiggInfo();
                digg.LoadXml(list.Elements().Single());
                Assert.Equal(("owner", "包月"), (digg.UserName, digg.Title));

                // T6 then T3: a sub-user with an expiry and denied codes, then without either.
                Assert.Equal("1", post("NewTermUser", new XElement("Data", new XAttribute("UserName", "member"), new XAttribute("Expiration", new DateTime(2025, 1, 31)),
                    new XAttribute("ServicePermission", "1,3"), new XAttribute("Remarks", "月卡")).ToString()).Attribute("Result").Value);
                Func<SubServiceSaleInfo> first = () =>
                {
                    XElement data = post("GetTermUsers", new XElement("Data", new XAttribute("PageIndex", 1), new XAttribute("PageSize", 50)).ToString()).Element("Data");
                    Assert.Equal("1", data.Attribute("ItemCount").Value);
                    var info = new SubServiceSaleInfo();
                    info.LoadXml(data.Elements().Single());
                    return info;
                };
                SubServiceSaleInfo user = first();
                Assert.Equal(("member", (DateTime?)new DateTime(2025, 1, 31), "1,3", "月卡"), (user.UserName, user.Expiration, user.ServicePermission, user.Remarks));
                Assert.Equal("1", post("UpdateTermUser", new XElement("Data", new XAttribute("ID", user.ID)).ToString()).Attribute("Result").Value);
                user = first();
                Assert.Null(user.Expiration);
                Assert.Equal("", user.ServicePermission);
            }
        }
    }
}
