/*
 * Serves named text settings from one database table. Get runs stp_GetSettings, loads every row
 * into a case-insensitive dictionary, keeps that dictionary in HttpContext.Items for the rest of
 * the request and answers each lookup from it. Each property is a fixed key name passed to Get,
 * and GenericConfigManager and PGConfigManager reuse Get for their own keys. The table is reached
 * through GenericConfigManager.DPGATEWAY_CONN_STRING, so Web.config must define that connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace FT.GenericBL
{
    /// <summary>
    /// Settings read from the settings table (stp_GetSettings), loaded once per request so that a
    /// change takes effect on the next request while the site runs.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// Each property calls Get on every access and never caches the value itself, so a caller
        /// that reads one twice in a request gets the same cached text both times.
        /// </summary>
        public static string ECIPHER_PASSWORD_CAPTION { get { return Get("ECIPHER_PASSWORD_CAPTION"); } }
        public static string GENERATE_CIPHER_CAPTION { get { return Get("GENERATE_CIPHER_CAPTION"); } }
        public static string AUTHENTICATE_BUTTON_CAPTION { get { return Get("AUTHENTICATE_BUTTON_CAPTION"); } }
        public static string DP_BOB_HOLDALL_SCRIPS_BUTTON_TEXT { get { return Get("DP_BOB_HOLDALL_SCRIPS_BUTTON_TEXT"); } }
        public static string DP_BOB_RELEASEALL_SCRIPS_BUTTON_TEXT { get { return Get("DP_BOB_RELEASEALL_SCRIPS_BUTTON_TEXT"); } }
        public static string CSS_NETNET_FOLDER_PATH { get { return Get("CSS_NETNET_FOLDER_PATH"); } }
        public static string DP_HOLD_COUNT { get { return Get("DP_HOLD_COUNT"); } }
        /// <summary>
        /// The holding page hides its release column only when this is exactly "OFF"; an empty or
        /// missing setting leaves the column visible.
        /// </summary>
        public static string DP_RELEASE_VISIBLE { get { return Get("DP_RELEASE_VISIBLE"); } }
        public static string DP_HOLDINGVIEW_STOCKVALUE_TEXT { get { return Get("DP_HOLDINGVIEW_STOCKVALUE_TEXT"); } }
        public static string DP_HOLDINGVIEW_TOTALVALUE_TEXT { get { return Get("DP_HOLDINGVIEW_TOTALVALUE_TEXT"); } }
        public static string TENANTID { get { return Get("TENANTID"); } }
        public static string DP_HOLDINGVIEW_PAGESIZE { get { return Get("DP_HOLDINGVIEW_PAGESIZE"); } }
        public static string DP_ALLOWEDBANKS { get { return Get("DP_ALLOWEDBANKS"); } }
        public static string DP_DEALLOCATION_MSGCODE { get { return Get("DP_DEALLOCATION_MSGCODE"); } }
        public static string DP_DEFAULT_BANK { get { return Get("DP_DEFAULT_BANK"); } }
        public static string XPLAZA_ACTIVE_STATUS { get { return Get("XPLAZA_ACTIVE_STATUS"); } }
        public static string DP_BOB_REQUEST_METHOD { get { return Get("DP_BOB_REQUEST_METHOD"); } }
        public static string RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE { get { return Get("RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE"); } }
        public static string RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE { get { return Get("RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE"); } }

        /// <summary>The value of a setting, or "" when the table has no such key.</summary>
        internal static string Get(string key)
        {
            HttpContext context = HttpContext.Current;
            // Items lives for one request, so the first Get in a request loads the whole table and
            // later calls reuse it; with no current request the cache lookup is skipped.
            Dictionary<string, string> settings = context == null ? null : context.Items["FT.Settings"] as Dictionary<string, string>;
            if (settings == null)
            {
                // Keys compare case-insensitively, so "dp_release_visible" finds the
                // DP_RELEASE_VISIBLE row.
                settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                DataTable dt = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_GetSettings").Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    // A key repeated in the table keeps the value of its last row, and a null
                    // sValue becomes "" because Convert.ToString turns DBNull into an empty
                    // string.
                    settings[Convert.ToString(row["sKey"])] = Convert.ToString(row["sValue"]);
                }
                // Outside a request, for example on a background thread, nothing is stored, so
                // every Get reruns stp_GetSettings.
                if (context != null)
                {
                    context.Items["FT.Settings"] = settings;
                }
            }
            string value;
            // A missing key and a key stored with an empty value both give "", so callers cannot
            // tell them apart.
            return settings.TryGetValue(key, out value) ? value : "";
        }
    }
}
