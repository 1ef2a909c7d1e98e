using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        /// <summary>
        /// The text a stored secret (a bank's service password) stands for: the secret is base64 of a 16-byte IV
        /// followed by the AES-256-CBC (PKCS7) cipher text of the UTF-8 text, under Web.config's DP_BANKAUTH_CRYPTO_KEY.
        /// </summary>
        public static string Decrypting(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Convert.FromBase64String(ConfigurationManager.AppSettings["DP_BANKAUTH_CRYPTO_KEY"]);
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        /// <summary>
        /// The order-entry session of the signed-on client: the OCSessionId the page keeps in its
        /// session (the product's session key from CheckQueryString, or the user id SetOdinInfo
        /// puts there), tagged with the product code (0, 23 DIET, 26 CNT), e.g. "DEMO01_23". The
        /// session already belongs to userId/groupId, so they are not looked up again.
        /// </summary>
        public static string GetSessionId(string userId, string groupId, int product)
        {
            return Convert.ToString(HttpContext.Current.Session["OCSessionId"]) + "_" + product;
        }
    }
}
