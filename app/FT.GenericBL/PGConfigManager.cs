/*
 * Names further keys for ConfigManager.Get, read from the same per-request settings cache. Each
 * property rereads that cache on access and gives "" for a key the table lacks.
 */
namespace FT.GenericBL
{
    /// <summary>Payment-gateway and DP gateway settings, from the same settings table as ConfigManager.</summary>
    public static class PGConfigManager
    {
        public static string UCOHOLD_DP_BUTTON_CAPTION { get { return ConfigManager.Get("UCOHOLD_DP_BUTTON_CAPTION"); } }
        public static string SEARCH_BUTTON_CAPTION { get { return ConfigManager.Get("SEARCH_BUTTON_CAPTION"); } }
        public static string DP_RALLETIX_SIBHOLD { get { return ConfigManager.Get("DP_RALLETIX_SIBHOLD"); } }
        public static string DP_ARIHANT_SIBHOLD { get { return ConfigManager.Get("DP_ARIHANT_SIBHOLD"); } }
        public static string DP_MULTIDP_URL_OPTION { get { return ConfigManager.Get("DP_MULTIDP_URL_OPTION"); } }
        public static string PGDP_NODE_SERVICE_URL { get { return ConfigManager.Get("PGDP_NODE_SERVICE_URL"); } }
        /// <summary>
        /// The holding page's hold and OTP requests build their proxy from these four keys. There,
        /// the port must parse as an integer, and the user name and password go into a
        /// NetworkCredential as they are, empty or not.
        /// </summary>
        public static string PG_PNB_PROXY_IP { get { return ConfigManager.Get("PG_PNB_PROXY_IP"); } }
        public static string PG_PNB_PROXY_PORT { get { return ConfigManager.Get("PG_PNB_PROXY_PORT"); } }
        public static string PG_PNB_PROXY_USERNAME { get { return ConfigManager.Get("PG_PNB_PROXY_USERNAME"); } }
        public static string PG_PNB_PROXY_PWD { get { return ConfigManager.Get("PG_PNB_PROXY_PWD"); } }
        /// <summary>
        /// A second proxy set, separate from the PG_PNB_PROXY_* keys above; nothing on the holding
        /// page reads it.
        /// </summary>
        public static string PG_PROXY_IP { get { return ConfigManager.Get("PG_PROXY_IP"); } }
        public static string PG_PROXY_PORT { get { return ConfigManager.Get("PG_PROXY_PORT"); } }
        public static string PG_PROXY_USERNAME { get { return ConfigManager.Get("PG_PROXY_USERNAME"); } }
        public static string PG_PROXY_PWD { get { return ConfigManager.Get("PG_PROXY_PWD"); } }
    }
}
