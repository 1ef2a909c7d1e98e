using System;
using System.Data;

namespace FT.TradingBL
{
    public static class Reports
    {
        public static string GenerateRMSQSRequest(string omConString, string userId, string groupId, string userCode, string groupCode, int requestType, string rmsPath, string managerVersion, string extra)
        {
            throw new NotImplementedException();
        }

        public static DataTable GetStockView(string omConString, string userId, string groupId, int vendorId, string exchange, string scrip, DataTable template, string managerVersion, string ofConString, int subClientId, string product, string extra)
        {
            throw new NotImplementedException();
        }
    }
}
