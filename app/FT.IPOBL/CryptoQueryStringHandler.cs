using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace FT.IPOBL
{
    /// <summary>
    /// Query strings carried as one AES-encrypted, URL-safe base64 parameter (ParameterName); the key is
    /// QUERYSTRING_CRYPTO_KEY (base64, 32 bytes) of Web.config's appSettings. CryptoQueryStringModule
    /// turns the parameter back into the plain query string before the page runs.
    /// </summary>
    public static class CryptoQueryStringHandler
    {
        /// <summary>The name of the one parameter that carries the encrypted query string.</summary>
        public const string ParameterName = "eq";

        /// <summary>The values as a query string ("a=1&amp;b=2", URL-encoded), encrypted into "eq=&lt;token&gt;".</summary>
        public static string EncryptQueryStrings(NameValueCollection values)
        {
            StringBuilder plain = new StringBuilder();
            foreach (string key in values.AllKeys)
            {
                if (plain.Length > 0)
                {
                    plain.Append('&');
                }
                plain.Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(values[key]));
            }
            using (Aes aes = NewAes())
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plain.ToString());
                    crypto.Write(data, 0, data.Length);
                }
                string token = Convert.ToBase64String(output.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                return ParameterName + "=" + token;
            }
        }

        /// <summary>The plain query string inside a token made by EncryptQueryStrings; throws on a token it did not make.</summary>
        public static string DecryptQueryString(string token)
        {
            string base64 = token.Replace('-', '+').Replace('_', '/');
            byte[] data = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            using (Aes aes = NewAes())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes NewAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Convert.FromBase64String(ConfigurationManager.AppSettings["QUERYSTRING_CRYPTO_KEY"]);
            return aes;
        }
    }
}
