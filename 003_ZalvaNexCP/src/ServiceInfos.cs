/*
 * Plain data classes for cloud-plan XML records, each filled by a LoadXml method that reads fields
 * through XmlValue. XmlValue.Get takes an attribute first and falls back to a child element of the
 * same name, so one reader serves both layouts. GetDouble turns blank or missing values into 0 and
 * parses the rest with the invariant culture. Dates are parsed separately in SubServiceSaleInfo.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace ZalvaNex.CP
{
    internal static class XmlValue
    {
        /// <summary>
        /// 读取同名属性，没有时读取同名子节点
        /// </summary>
        public static string Get(XElement config, string name)
        {
            XAttribute att = config.Attribute(name);
            // The attribute wins when both exist: <X Title="a"><Title>b</Title></X> gives "a".
            if (att != null)
                return att.Value;
            XElement el = config.Element(name);
            // Returns null when neither exists. An element's Value joins the text of all its
            // descendants.
            return el == null ? null : el.Value;
        }

        public static double GetDouble(XElement config, string name)
        {
            string value = Get(config, name);
            // With the invariant culture, "12.5" reads as 12.5 whatever the machine's locale.
            // Non-numeric text throws FormatException.
            return string.IsNullOrWhiteSpace(value) ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// 云端计划信息
    /// </summary>
    public class UserDiggInfo
    {
        public string UserName { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        /// <summary>
        /// Every property is assigned, so a reused instance keeps no earlier values; missing fields
        /// become null.
        /// </summary>
        public void LoadXml(XElement config)
        {
            UserName = XmlValue.Get(config, "UserName");
            Title = XmlValue.Get(config, "Title");
            Summary = XmlValue.Get(config, "Summary");
        }
    }

    /// <summary>
    /// 云端计划收费服务信息
    /// </summary>
    public class CloudPlanServiceInfo
    {
        public string ServiceName { get; set; }

        public double DayPrice { get; set; }

        public double WeekPrice { get; set; }

        public double MonthPrice { get; set; }

        public string Summary { get; set; }

        public void LoadXml(XElement config)
        {
            ServiceName = XmlValue.Get(config, "ServiceName");
            DayPrice = XmlValue.GetDouble(config, "DayPrice");
            WeekPrice = XmlValue.GetDouble(config, "WeekPrice");
            MonthPrice = XmlValue.GetDouble(config, "MonthPrice");
            Summary = XmlValue.Get(config, "Summary");
        }
    }

    /// <summary>
    /// 团队子用户的服务信息
    /// </summary>
    public class SubServiceSaleInfo
    {
        public string ID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 到期时间，为空表示不限
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// 禁用的功能代码，以逗号分隔
        /// </summary>
        public string ServicePermission { get; set; }

        public string Remarks { get; set; }

        public void LoadXml(XElement config)
        {
            ID = XmlValue.Get(config, "ID");
            UserName = XmlValue.Get(config, "UserName");
            string expiration = XmlValue.Get(config, "Expiration");
            // Blank or missing text gives null. Convert.ToDateTime parses with the current
            // culture, unlike GetDouble, and throws on unparsable text.
            Expiration = string.IsNullOrWhiteSpace(expiration) ? (DateTime?)null : Convert.ToDateTime(expiration);
            ServicePermission = XmlValue.Get(config, "ServicePermission");
            Remarks = XmlValue.Get(config, "Remarks");
        }
    }
}
