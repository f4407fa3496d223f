/*
 * Checks the SHA-256 and MD5 helpers on fixed inputs, through both the static methods and the
 * string extensions. A round trip then has the standard Aes class encrypt data that AesDecrypt
 * must decrypt.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using ZalvaNex;

namespace ZalvaNex.Tests.Base
{
    public class CryptographyTests
    {
        [Fact]
        public void DigestsOfKnownInputs()
        {
            // These are well-known digests of 'abc', written as upper-case hex.
            const string sha256 = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
            const string md5 = "900150983CD24FB0D6963F7D28E17F72";
            Assert.Equal(sha256, ZalvaNex.Security.Cryptography.EncryptSHA256("abc"));
            Assert.Equal(md5, ZalvaNex.Security.Cryptography.EncryptMD5("abc"));
            Assert.Equal(sha256, "abc".EncryptSHA256());
            Assert.Equal(md5, "abc".EncryptMD5());
            Assert.Equal("E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855", ZalvaNex.Security.Cryptography.EncryptSHA256(""));
        }

        [Fact]
        public void AesDecryptReversesEncryption()
        {
            // The data fixes the format AesDecrypt takes: the key is the SHA-256 of the UTF-8 key
            // string, and the data is the 16-byte IV followed by CBC ciphertext with default PKCS7
            // padding.
            string key = "init123" + ZalvaNex.Security.Cryptography.EncryptSHA256("pwd");
            byte[] plain = Encoding.UTF8.GetBytes("会话码-s123");
            byte[] data;
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                data = aes.IV.Concat(aes.EncryptCbc(plain, aes.IV)).ToArray();
            }

            Assert.Equal(plain, ZalvaNex.Security.Cryptography.AesDecrypt(data, key));
        }
    }
}
