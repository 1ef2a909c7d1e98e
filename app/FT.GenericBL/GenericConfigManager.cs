/*
 * Gives named connection strings straight from Web.config and a few switches through
 * ConfigManager.Get, including the SSO product list parsed into a dictionary.
 * DPGATEWAY_CONN_STRING is also the connection ConfigManager itself uses to read the settings
 * table.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace FT.GenericBL
{
    /// <summary>Connection strings come from Web.config; the switches from the settings table.</summary>
    public static class GenericConfigManager
    {
        public static string DPGATEWAY_CONN_STRING { get { return Connection("DPGATEWAY_CONN_STRING"); } }
        public static string WEBADMIN_CONN_STRING { get { return Connection("WEBADMIN_CONN_STRING"); } }
        public static string PG_CONN_STRING { get { return Connection("PG_CONN_STRING"); } }
        public static string PMS_ODIN_CONN_STRING { get { return Connection("PMS_ODIN_CONN_STRING"); } }
        public static string DISPLAY_MAPPED_DP_BANK { get { return ConfigManager.Get("DISPLAY_MAPPED_DP_BANK"); } }

        /// <summary>Products signed on from another system, keyed by upper-case product code.</summary>
        public static Dictionary<string, string> SSO_PRODUCT_LIST
        {
            get
            {
                // Parsed again on every access: " dt, Cnt ,,DT" gives keys DT and CNT, each mapped
                // to itself. Distinct is needed because ToDictionary throws on a repeated key, and
                // an empty setting gives an empty dictionary.
                return ConfigManager.Get("SSO_PRODUCT_LIST").Split(',').Select(p => p.Trim().ToUpper()).Where(p => p.Length > 0)
                    .Distinct().ToDictionary(p => p, p => p);
            }
        }

        private static string Connection(string name)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[name];
            // Null when Web.config has no connection string of that name.
            return setting == null ? null : setting.ConnectionString;
        }
    }
}
