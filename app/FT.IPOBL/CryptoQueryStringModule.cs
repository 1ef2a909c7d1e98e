using System;
using System.Security.Cryptography;
using System.Web;

namespace FT.IPOBL
{
    /// <summary>
    /// Registered in Web.config (system.web/httpModules): at the start of a request whose query string
    /// carries CryptoQueryStringHandler.ParameterName, replaces the query string by the decrypted one, so
    /// the page reads its plain keys from Request.QueryString. A token that does not decrypt is logged
    /// and the request goes on unchanged.
    /// </summary>
    public class CryptoQueryStringModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += OnBeginRequest;
        }

        public void Dispose()
        {
        }

        private static void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            string token = context.Request.QueryString[CryptoQueryStringHandler.ParameterName];
            if (token == null)
            {
                return;
            }
            try
            {
                context.RewritePath(context.Request.FilePath, context.Request.PathInfo, CryptoQueryStringHandler.DecryptQueryString(token));
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                LogWriter.WriteLog("CryptoQueryStringModule", "OnBeginRequest", "Query string not decrypted: " + ex.Message, "DP");
            }
        }
    }
}
