using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalvaNex.Security
{
    /// <summary>
    /// 摘要与加解密；摘要为大写十六进制文本，文本按 UTF-8 编码
    /// </summary>
    public static class Cryptography
    {
        private const string RandomCodeChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string EncryptSHA256(string text)
        {
            // Null is hashed as empty text, so null and "" give the same digest.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        }

        public static string EncryptMD5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        }

        /// <summary>
        /// 生成由数字和字母组成的随机码
        /// </summary>
        public static string GetRandomCode(int length)
        {
            // Each character is drawn uniformly from the 62 characters by a cryptographic
            // generator.
            return RandomNumberGenerator.GetString(RandomCodeChars, length);
        }

        /// <summary>
        /// AES-CBC 解密：密钥为 key 的 UTF-8 文本的 SHA-256，密文前 16 字节为 IV，PKCS7 填充
        /// </summary>
        public static byte[] AesDecrypt(byte[] data, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // The SHA-256 output is always 32 bytes, so this is AES-256 for any key text.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
                // Input shorter than 16 bytes throws. A wrong key or damaged data fails the
                // padding check with CryptographicException.
                return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            }
        }
    }
}
