/*
 * Looks up a message text by code through stp_GetMsgCodeValue on the DP gateway database.
 */
using System;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT
{
    /// <summary>Message texts by code, from the message table.</summary>
    public static class MsgManager
    {
        public static string GetMsgCodeValue(string code)
        {
            DataTable dt = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_GetMsgCodeValue", code).Tables[0];
            // The first row's sMsgValue is used; with no row the code itself comes back, so a
            // missing DP01 shows "DP01".
            return dt.Rows.Count > 0 ? Convert.ToString(dt.Rows[0]["sMsgValue"]) : code;
        }
    }
}
