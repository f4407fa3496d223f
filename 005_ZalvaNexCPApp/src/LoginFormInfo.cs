/*
 * Holds the remembered login fields and round-trips most of them through the attributes of a
 * LoginForm XML element. SessionID and SessionCode are neither written nor read by the XML
 * methods, so they live only in memory.
 */
using System;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 保存的登录信息
    /// </summary>
    public class LoginFormInfo
    {
        public string UserName { get; set; }

        /// <summary>
        /// 密码的SHA256值，不记住密码时为空
        /// </summary>
        public string Password { get; set; }

        public bool RemeberPassword { get; set; }

        public bool AutoLogin { get; set; }

        public string SessionID { get; set; }

        public string SessionCode { get; set; }

        /// <summary>
        /// 保存时间
        /// </summary>
        public string Remark { get; set; }

        public void LoadXml(XElement config)
        {
            UserName = (string)config.Attribute("UserName");
            Password = (string)config.Attribute("Password");
            // A missing attribute gives false for the flags and null for the strings. A flag that
            // is present but not a valid boolean throws FormatException from the explicit
            // conversion.
            RemeberPassword = (bool?)config.Attribute("RemeberPassword") ?? false;
            AutoLogin = (bool?)config.Attribute("AutoLogin") ?? false;
            Remark = (string)config.Attribute("Remark");
        }

        public XElement ToXml()
        {
            // Null strings are written as empty attributes, so a later LoadXml reads them back as
            // empty strings, not null.
            return new XElement("LoginForm",
                new XAttribute("UserName", UserName ?? ""),
                new XAttribute("Password", Password ?? ""),
                new XAttribute("RemeberPassword", RemeberPassword),
                new XAttribute("AutoLogin", AutoLogin),
                new XAttribute("Remark", Remark ?? ""));
        }

        public LoginFormInfo Clone()
        {
            // This is a shallow copy, which shares nothing mutable because every property is a
            // string or a bool.
            return (LoginFormInfo)this.MemberwiseClone();
        }

        public override string ToString()
        {
            return UserName;
        }
    }
}
