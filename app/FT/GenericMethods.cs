using System;
using System.Data;
using System.Linq;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT
{
    public static class GenericMethods
    {
        /// <summary>The disclaimer rows of a module: sModule, sDisclaimer.</summary>
        public static DataTable GetDisclaimerDetails(string module)
        {
            return DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_GetDisclaimerDetails", module).Tables[0];
        }

        /// <summary>"SIB, BOB" gives "'SIB','BOB'", for an IN (…) filter; quotes inside a value are doubled.</summary>
        public static string FormatStringinInQueryFormat(string csv)
        {
            return string.Join(",", csv.Split(',').Select(v => "'" + v.Trim().Replace("'", "''") + "'"));
        }

        /// <summary>A batch id unique to the user and the moment: user id and a time stamp to the millisecond.</summary>
        public static string GenerateBatchId(string userId)
        {
            return userId + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
    }
}
