using System;
using System.Collections;
using System.Linq;

namespace ZalvaNex
{
    public static class CommonExtensions
    {
        /// <summary>
        /// 用分隔符连接各项的文本
        /// </summary>
        public static string ToSplitString(this IEnumerable source, string separator = "")
        {
            // Null items become empty text.
            return string.Join(separator, source.Cast<object>());
        }

        /// <summary>
        /// 将各号码左补零到指定宽度后用分隔符连接，如 {1,12} 宽度 2 得 "01 12"
        /// </summary>
        public static string ToSplitNumberString(this IEnumerable source, int width, string separator)
        {
            // PadLeft never truncates: 123 at width 2 stays "123".
            return string.Join(separator, source.Cast<object>().Select(x => Convert.ToString(x).PadLeft(width, '0')));
        }

        /// <summary>
        /// 解析版本号，"1" 视为 "1.0"，无法解析时为 0.0
        /// </summary>
        public static Version GetVersion(this string text)
        {
            Version version;
            if (string.IsNullOrWhiteSpace(text)) return new Version(0, 0);
            text = text.Trim();
            // Version.TryParse needs at least two parts, so "2" becomes "2.0"; "1.2.3" is
            // unchanged.
            if (!text.Contains('.')) text += ".0";
            // Forms like "1.x" give 0.0 rather than throwing.
            return Version.TryParse(text, out version) ? version : new Version(0, 0);
        }

        public static string EncryptMD5(this string text)
        {
            return Security.Cryptography.EncryptMD5(text);
        }

        public static string EncryptSHA256(this string text)
        {
            return Security.Cryptography.EncryptSHA256(text);
        }
    }
}
