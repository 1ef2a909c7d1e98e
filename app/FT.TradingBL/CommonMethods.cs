using System;
using System.Data;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.TradingBL
{
    public static class CommonMethods
    {
        /// <summary>A trace number for a DP vendor call: the user id and a time stamp to the millisecond.</summary>
        public static string GenerateTraceNo(string userId)
        {
            return userId + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>The scrip master rows (sSecurityDesc, sISINCode) for a scrip name (flag 0) or an ISIN (flag 1).</summary>
        public static DataTable GetScripDetails(string scrip, int searchFlag, string omConString)
        {
            return DatabaseFactory.CreateDatabase(omConString).ExecuteDataSet("stp_GetScripDetails", scrip, searchFlag).Tables[0];
        }

        public static XmlAttribute CreateXmlAttribute(XmlDocument doc, string name, string value)
        {
            XmlAttribute attribute = doc.CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }
    }
}
