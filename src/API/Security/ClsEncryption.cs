using System.Security.Cryptography;
using System.Text;

namespace Violet.API.Security
{
    /// <summary>
    /// Encrypts text under a pass phrase: AES with the key and IV derived from the phrase, so the
    /// same text and phrase always give the same Base64 result.
    /// </summary>
    public static class ClsEncryption
    {
        public static string EncryptString(string text, string key)
        {
            byte[] keyBytes = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
            using (Aes aes = Aes.Create())
            {
                aes.Key = keyBytes;
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), MD5.HashData(keyBytes)));
            }
        }
    }
}
