using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MjLib
{
    /// <summary>
    /// AES-128 (CBC, PKCS7) text encryption under a text key, as Base64; and hex digests.
    /// The key's UTF-8 bytes, cut or zero-padded to 16, serve as key and IV.
    /// </summary>
    public static class Crypto
    {
        static Aes NewAes(string key)
        {
            byte[] k = new byte[16];
            byte[] src = Encoding.UTF8.GetBytes(key ?? "");
            Array.Copy(src, k, Math.Min(16, src.Length));
            Aes aes = Aes.Create();
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = k;
            aes.IV = k;
            return aes;
        }

        public static string EncryptAES128(string text, string key)
        {
            using (Aes aes = NewAes(key))
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                byte[] b = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(t.TransformFinalBlock(b, 0, b.Length));
            }
        }

        /// <summary>The text EncryptAES128 made under the same key; "" when it is not such text.</summary>
        public static string DecryptAES128(string cipherText, string key)
        {
            try
            {
                using (Aes aes = NewAes(key))
                using (ICryptoTransform t = aes.CreateDecryptor())
                {
                    byte[] b = Convert.FromBase64String(cipherText ?? "");
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(b, 0, b.Length));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return "";
            }
        }

        /// <summary>Lower-case hex SHA-256 of the text's UTF-8 bytes.</summary>
        public static string GetSHA256Hash(string text)
        {
            using (var h = SHA256.Create()) return Hex(h.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }

        /// <summary>Lower-case hex MD5 of the text's UTF-8 bytes.</summary>
        public static string GetMD5Hash(string text)
        {
            using (var h = MD5.Create()) return Hex(h.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }

        static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("x2")));
    }
}
