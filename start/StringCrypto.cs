using System;
using System.Security.Cryptography;
using System.Text;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The string encryption and hashing behind ISQLite.EncryptString/DecryptString/ComputeHash.
    /// The app and the replacement portal/ERP server link this one file, so both sides agree:
    /// AES-256-CBC with a fixed app key and a random IV (base64 of IV + cipher text), and SHA-256
    /// as 64 upper-case hex digits.
    /// </summary>
    public static class StringCrypto
    {
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("PriraLix.MobileErp string protection"));

        /// <summary>
        /// Null stays null and the empty string stays empty; anything else gets a fresh IV, so the
        /// same text encrypts differently each time.
        /// </summary>
        public static string EncryptString(string src)
        {
            if (string.IsNullOrEmpty(src))
                return src;
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                var plain = Encoding.UTF8.GetBytes(src);
                var cipher = aes.EncryptCbc(plain, aes.IV);
                var all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        public static string DecryptString(string crypted)
        {
            if (string.IsNullOrEmpty(crypted))
                return crypted;
            var all = Convert.FromBase64String(crypted);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = new byte[16];
                Array.Copy(all, iv, 16);
                return Encoding.UTF8.GetString(aes.DecryptCbc(new ReadOnlySpan<byte>(all, 16, all.Length - 16), iv));
            }
        }

        public static string ComputeHash(string toHash)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(toHash ?? string.Empty)));
        }
    }
}
