using System;
using System.Collections.Concurrent;
using System.Data;
using System.Net;
using Newtonsoft.Json.Linq;

namespace FT.TradingBL
{
    public static class Reports
    {
        /// <summary>The last stock view the risk server sent per client ("user|group").</summary>
        private static readonly ConcurrentDictionary<string, JArray> StockViews = new ConcurrentDictionary<string, JArray>();

        /// <summary>
        /// Asks the risk server at rmsPath for a report of the client (only the stock view is
        /// served) and keeps its answer for GetStockView. "Y" when the server answered, else "N".
        /// </summary>
        public static string GenerateRMSQSRequest(string omConString, string userId, string groupId, string userCode, string groupCode, int requestType, string rmsPath, string managerVersion, string extra)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    string url = rmsPath.TrimEnd('/') + "/StockView?UserId=" + Uri.EscapeDataString(userId) + "&GroupId=" + Uri.EscapeDataString(groupId)
                        + "&RequestType=" + requestType;
                    StockViews[userId + "|" + groupId] = JArray.Parse(client.DownloadString(url));
                }
                return "Y";
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Reports", "GenerateRMSQSRequest", ex.Message, "DP");
                return "N";
            }
        }

        /// <summary>
        /// The client's stock view from the last GenerateRMSQSRequest, one row per segment and ISIN
        /// and a "COMBINED" row per ISIN (column "1"), in the template's numbered columns.
        /// </summary>
        public static DataTable GetStockView(string omConString, string userId, string groupId, int vendorId, string exchange, string scrip, DataTable template, string managerVersion, string ofConString, int subClientId, string product, string extra)
        {
            DataTable view = template.Clone();
            JArray rows;
            if (StockViews.TryGetValue(userId + "|" + groupId, out rows))
            {
                foreach (JObject item in rows)
                {
                    DataRow row = view.NewRow();
                    foreach (JProperty field in item.Properties())
                    {
                        if (view.Columns.Contains(field.Name))
                        {
                            row[field.Name] = Convert.ToString(field.Value);
                        }
                    }
                    view.Rows.Add(row);
                }
            }
            return view;
        }
    }
}
