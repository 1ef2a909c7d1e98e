/*
 * Reads request facts from HttpContext.Current: a mobile-device check, plus a session flag that
 * records authentication.
 */
using System.Web;

namespace FT
{
    public static class Utility
    {
        /// <summary>True when the browser reports a mobile device, or its user agent names one.</summary>
        public static bool DetectMobileDevice(bool checkUserAgent = false)
        {
            HttpRequest request = HttpContext.Current.Request;
            if (request.Browser != null && request.Browser.IsMobileDevice)
            {
                return true;
            }
            // The agent is lower-cased first, but its words count only when checkUserAgent is
            // true. An "Android" agent with a desktop Browser result therefore returns false by
            // default and true when the flag is passed.
            string agent = (request.UserAgent ?? "").ToLower();
            return checkUserAgent && (agent.Contains("mobile") || agent.Contains("android") || agent.Contains("iphone"));
        }

        public static void SetAuthenticationStatus(bool isAuthenticated)
        {
            HttpContext.Current.Session["IsAuthenticated"] = isAuthenticated;
        }
    }
}
