using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalvaNex
{
    public static class StringFormat
    {
        /// <summary>
        /// &amp;amp; is matched as a unit so encoded ampersands in query strings stay part of the
        /// link.
        /// </summary>
        private static readonly Regex LinkRegex = new Regex(@"(?:https?://|www\.)(?:[\w\-./?%=#:~+@!,]|&amp;)+", RegexOptions.IgnoreCase);

        /// <summary>
        /// 将已做 HTML 编码的文本中的网址替换为经中转地址打开的超链接
        /// </summary>
        /// <param name="html">HTML 文本</param>
        /// <param name="target">超链接的 target</param>
        /// <param name="transferUrl">中转地址</param>
        /// <param name="appId">应用标识</param>
        /// <param name="appIdKey">应用标识的参数名</param>
        /// <param name="urlKey">原网址的参数名</param>
        public static string ReplaceLinkForHtml(string html, string target, string transferUrl, string appId, string appIdKey, string urlKey)
        {
            if (string.IsNullOrEmpty(html)) return html;
            return LinkRegex.Replace(html, m =>
            {
                // Decoded first so "&amp;" becomes "&" before URL escaping.
                string url = WebUtility.HtmlDecode(m.Value);
                if (!url.Contains("://")) url = "http://" + url;
                // The joiner is "&" when transferUrl already has a query, otherwise "?". Both
                // values are escaped; the key names are inserted as given.
                string href = transferUrl + (transferUrl.Contains("?") ? "&" : "?") + appIdKey + "=" + Uri.EscapeDataString(appId)
                    + "&" + urlKey + "=" + Uri.EscapeDataString(url);
                // The href is HTML-encoded for the attribute. The link text keeps the already
                // encoded match.
                return "<a href=\"" + WebUtility.HtmlEncode(href) + "\" target=\"" + target + "\">" + m.Value + "</a>";
            });
        }

        /// <summary>
        /// 将 Base64 文本还原为字符串（默认 UTF-8）
        /// </summary>
        public static string GetBase64StringSource(string base64, Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(base64)) return "";
            // Null or empty gives "". Invalid Base64 throws FormatException.
            return (encoding ?? Encoding.UTF8).GetString(Convert.FromBase64String(base64));
        }
    }
}
