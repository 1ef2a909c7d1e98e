using System;
using System.Configuration;
using System.Data;

namespace FT
{
    /// <summary>
    /// The servers and databases a user trades through. The user table names the connection
    /// strings, which Web.config holds.
    /// </summary>
    [Serializable]
    public class UserDetails
    {
        public string OMConString { get; private set; }
        public string OFConString { get; private set; }
        public string OMIP { get; private set; }
        public string RMSMsmqpath { get; private set; }

        public UserDetails()
        {
        }

        public UserDetails(DataRow row)
        {
            OMConString = ConfigurationManager.ConnectionStrings[Convert.ToString(row["sOMConName"])].ConnectionString;
            OFConString = ConfigurationManager.ConnectionStrings[Convert.ToString(row["sOFConName"])].ConnectionString;
            OMIP = Convert.ToString(row["sOMIP"]);
            RMSMsmqpath = Convert.ToString(row["sRMSMsmqpath"]);
        }
    }
}
