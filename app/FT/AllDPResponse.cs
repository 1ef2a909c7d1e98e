using System;
using System.Collections.Specialized;
using System.Web;

namespace FT
{
    /// <summary>
    /// Processes a bank's reply: stores what it says in the DP gateway database and sends the
    /// browser back to DPHoldingView.aspx with the query string Page_Load reads.
    /// </summary>
    public class AllDPResponse
    {
        public string ReqBatchId { get; set; }

        public void ProcessDPResponse(string bankId, NameValueCollection response, clsDPSendRequest request)
        {
            throw new NotImplementedException();
        }

        public clsDPResponse ProcessDPPNBCNTResponse(string bankId, NameValueCollection response)
        {
            throw new NotImplementedException();
        }

        public void ProcessINGResponse(string response)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the browser back to the holding view with the reply's message type, for the client
        /// of this session (the identity BasePage put there).
        /// </summary>
        private static void ReturnToHoldingView(string msg, string bankId, string batchId)
        {
            HttpContext context = HttpContext.Current;
            NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
            query["msg"] = msg;
            query["UserId"] = Convert.ToString(context.Session["UserID"]);
            query["GroupId"] = Convert.ToString(context.Session["GroupId"]);
            query["BankId"] = bankId;
            query["ProductId"] = Convert.ToString(context.Session["Product"]);
            if (!string.IsNullOrEmpty(batchId))
            {
                query["BatchId"] = batchId;
            }
            context.Response.Redirect("DPHoldingView.aspx?" + query, false);
        }
    }
}
