using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT
{
    /// <summary>Requests to the order-management server about shares put on hold or released at a DP bank.</summary>
    public class clsDPOMSRequest
    {
        private const int TimeoutMilliseconds = 5000;

        /// <summary>
        /// Tells the order-management server at omIP ("host:port") that shares were newly held (positive quantity,
        /// an allocation) or are to be freed (negative quantity, a deallocation), and stores its answer code in the
        /// DP gateway database under the transaction reference. No answer leaves the reference unanswered.
        /// </summary>
        public void DPAllocDeallocRequest(string omIP, string omConString, string dpConString, string userId, string groupId, string exchange, string dpBankId, string isin, string dpBeneficiaryId, int quantity, int price, string userCode, int segmentId, int token, int requestType, string remark, string transactionRef, string managerVersion)
        {
            Database db = DatabaseFactory.CreateDatabase(dpConString);
            db.ExecuteDataSet("stp_InsertDPOMSRequest", transactionRef, userId, groupId, dpBankId, isin, dpBeneficiaryId, quantity, requestType);
            NameValueCollection fields = HttpUtility.ParseQueryString(string.Empty);
            fields["TransactionRef"] = transactionRef;
            fields["UserId"] = userId;
            fields["GroupId"] = groupId;
            fields["UserCode"] = userCode;
            fields["Exchange"] = exchange;
            fields["DPBankId"] = dpBankId;
            fields["ISIN"] = isin;
            fields["DPBeneficiaryId"] = dpBeneficiaryId;
            fields["Quantity"] = Convert.ToString(quantity);
            fields["Price"] = Convert.ToString(price);
            fields["SegmentId"] = Convert.ToString(segmentId);
            fields["Token"] = Convert.ToString(token);
            fields["RequestType"] = Convert.ToString(requestType);
            fields["Remark"] = remark;
            fields["ManagerVersion"] = managerVersion;
            string answer = Post("http://" + omIP + "/DPAllocDealloc", fields, "DPAllocDeallocRequest");
            if (answer != null)
            {
                db.ExecuteDataSet("stp_UpdateDPOMSResponse", transactionRef, answer.Trim());
            }
        }

        /// <summary>
        /// The order-management server's answer to the transaction reference as "Y|code", waiting up to five
        /// seconds for it; "N|" when none came, "E" when the database could not be read.
        /// </summary>
        public string CheckResponse(string transactionRef, string dpConString)
        {
            try
            {
                Database db = DatabaseFactory.CreateDatabase(dpConString);
                DateTime until = DateTime.Now.AddMilliseconds(TimeoutMilliseconds);
                while (true)
                {
                    DataTable answer = db.ExecuteDataSet("stp_GetDPOMSResponse", transactionRef).Tables[0];
                    if (answer.Rows.Count > 0)
                    {
                        return "Y|" + Convert.ToString(answer.Rows[0]["sResponseCode"]);
                    }
                    if (DateTime.Now >= until)
                    {
                        return "N|";
                    }
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("clsDPOMSRequest", "CheckResponse", ex.ToString(), "DP");
                return "E";
            }
        }

        /// <summary>
        /// Today's accepted hold quantity less today's accepted releases of the scrip at the bank account and segment
        /// (nNetHoldQty), and the collateral value of one of its shares (nCollateralValue).
        /// </summary>
        public DataTable GetTodaysHoldQuantity(string userId, string dpBankId, string isin, string dpBeneficiaryId, string clientId, int segmentId)
        {
            return DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING)
                .ExecuteDataSet("stp_GetTodaysHoldQuantity", userId, dpBankId, isin, dpBeneficiaryId, clientId, segmentId).Tables[0];
        }

        /// <summary>Tells the user's order-management server the collateral value released from the segment.</summary>
        public void SendDPReleaseResponseToManager(string userId, string groupId, string transactionRef, int segmentId, string dpBankId, double collateralValue, string managerId, string managerVersion)
        {
            DataTable user = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_GetUserDetails", userId, groupId).Tables[0];
            NameValueCollection fields = HttpUtility.ParseQueryString(string.Empty);
            fields["TransactionRef"] = transactionRef;
            fields["UserId"] = userId;
            fields["GroupId"] = groupId;
            fields["SegmentId"] = Convert.ToString(segmentId);
            fields["DPBankId"] = dpBankId;
            fields["CollateralValue"] = collateralValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            fields["ManagerId"] = managerId;
            fields["ManagerVersion"] = managerVersion;
            Post("http://" + Convert.ToString(user.Rows[0]["sOMIP"]) + "/DPReleaseResponse", fields, "SendDPReleaseResponseToManager");
        }

        /// <summary>Posts the form to the server and returns its answer, or null (logged) when none came in time.</summary>
        private static string Post(string url, NameValueCollection fields, string callerName)
        {
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(fields.ToString());
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                LogWriter.WriteLog("clsDPOMSRequest", callerName, url + " : " + ex.Message, "DP");
                return null;
            }
        }
    }
}
