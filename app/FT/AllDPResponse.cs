using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT
{
    /// <summary>
    /// Processes a bank's reply: stores what it says in the DP gateway database and sends the
    /// browser back to DPHoldingView.aspx with the query string Page_Load reads.
    /// </summary>
    public class AllDPResponse
    {
        public string ReqBatchId { get; set; }

        private static readonly string[] DPIFBanks = { "SIB", "CBI", "OBC", "HDFC", "ANDHRA", "UBI", "BOB", "AXISNSDL", "AXISCDSL", "SHCIL", "BOM" };

        /// <summary>
        /// Processes a bank's reply (response["ResponseParameter"]). For the DPIF banks and BOM the
        /// reply is a DPIFTXN document whose TXNHDR/MSGTP names what it answers.
        /// </summary>
        public void ProcessDPResponse(string bankId, NameValueCollection response, clsDPSendRequest request)
        {
            if (DPIFBanks.Contains(bankId))
            {
                XElement reply = XElement.Parse(response["ResponseParameter"]);
                string messageType = (string)reply.Descendants("MSGTP").FirstOrDefault();
                if (messageType == "HDRP")
                {
                    ProcessHoldingView(bankId, reply);
                    return;
                }
                if (messageType == "HARP" || messageType == "HRRP")
                {
                    ProcessHoldRelease(bankId, reply, messageType == "HARP");
                    return;
                }
                throw new NotSupportedException("No processing for DPIF message " + messageType + " of " + bankId);
            }
            throw new NotSupportedException("No reply processing for bank " + bankId);
        }

        /// <summary>
        /// HDRP: stores each HLDREC (ISIN, scrip, free, blocked and available quantity) as the
        /// holdings of the account CLNTKEY for this session's client at the bank (LoadViewHoldings
        /// cleared the old ones), then returns the browser to the holding view. A reply whose
        /// RESPCD is not a success code ("0000", SHCIL "00000") stores nothing and shows the bank's
        /// RESPDESC on the page instead; SIB's replies reach here even then, because the page's
        /// check passes any SIB reply that has a TXNHDR.
        /// </summary>
        private static void ProcessHoldingView(string bankId, XElement reply)
        {
            string code = (string)reply.Descendants("RESPCD").FirstOrDefault();
            if (code != "0000" && code != "00000")
            {
                ShowBankError((string)reply.Descendants("RESPDESC").FirstOrDefault());
                return;
            }
            HttpContext context = HttpContext.Current;
            string userId = Convert.ToString(context.Session["UserID"]);
            string groupId = Convert.ToString(context.Session["GroupId"]);
            string clientKey = (string)reply.Descendants("CLNTKEY").FirstOrDefault();
            Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING);
            foreach (XElement row in reply.Descendants("HLDREC"))
            {
                db.ExecuteDataSet("stp_InsertHoldingView", userId, groupId, bankId, clientKey, (string)row.Element("ISIN"), (string)row.Element("SCRIPNM"),
                    (int)row.Element("FREEQTY"), (int)row.Element("BLKQTY"), (int)row.Element("AVLQTY"));
            }
            ReturnToHoldingView("HDRP", bankId, null);
        }

        /// <summary>The order-management message code of an allocation (deallocations use DP_DEALLOCATION_MSGCODE).</summary>
        private const int AllocationRequestType = 1;

        /// <summary>
        /// HARP (hold) or HRRP (release): marks the request of the reply's TXNREFNO answered and each of its
        /// scrips (SRNO, ISIN, QTY, RESPCD, RESPDESC and a failure's REASON in HARPDTL/HRRPDTL) SUCCESS or
        /// FAILURE; a scrip's success moves its quantity between free and blocked in the stored holdings and
        /// tells the order-management server: an allocation for shares held, a deallocation for shares freed
        /// at AXIS (the page deallocates the other banks' releases before sending them). Then returns to the
        /// holding view. A reply whose RESPCD is not a success code shows the bank's RESPDESC instead.
        /// </summary>
        private static void ProcessHoldRelease(string bankId, XElement reply, bool hold)
        {
            string code = (string)reply.Descendants("RESPCD").FirstOrDefault();
            string description = (string)reply.Descendants("RESPDESC").FirstOrDefault();
            Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING);
            DataRow request = db.ExecuteDataSet("stp_UpdateDPBankRequestStatus", (string)reply.Descendants("TXNREFNO").First(),
                IsSuccessCode(code) ? "SUCCESS" : "FAILURE", description).Tables[0].Rows[0];
            if (!IsSuccessCode(code))
            {
                ShowBankError(description);
                return;
            }
            string batchId = Convert.ToString(request["sBatchId"]);
            string userId = Convert.ToString(request["sUserId"]);
            string groupId = Convert.ToString(request["sGroupId"]);
            var scrips = new List<Dictionary<string, string>>();
            foreach (XElement element in reply.Descendants(hold ? "HARPDTL" : "HRRPDTL").First().Elements())
            {
                if (element.Name == "SRNO")
                {
                    scrips.Add(new Dictionary<string, string>());
                }
                scrips[scrips.Count - 1][element.Name.LocalName] = element.Value;
            }
            User user = SessionManager.GetLoggedinUser;
            foreach (Dictionary<string, string> scrip in scrips)
            {
                bool success = IsSuccessCode(scrip["RESPCD"]);
                int heldQty = hold ? Convert.ToInt32(scrip["QTY"]) : -Convert.ToInt32(scrip["QTY"]);
                db.ExecuteDataSet("stp_UpdateDPRequestScripResult", batchId, scrip["ISIN"], success ? "SUCCESS" : "FAILURE",
                    scrip.ContainsKey("REASON") ? scrip["REASON"] : scrip["RESPDESC"], userId, groupId, bankId, heldQty);
                if (success && (hold || bankId.StartsWith("AXIS")))
                {
                    new clsDPOMSRequest().DPAllocDeallocRequest(user.UserInfo.OMIP, user.UserInfo.OMConString, GenericConfigManager.DPGATEWAY_CONN_STRING,
                        userId, groupId, "NSE", bankId, scrip["ISIN"], Convert.ToString(request["sDPBeneficiaryId"]), heldQty, 0,
                        Convert.ToString(request["sUserCode"]), 0, 0, hold ? AllocationRequestType : Convert.ToInt32(ConfigManager.DP_DEALLOCATION_MSGCODE),
                        "", new clsDPSendRequest().GetDPTransactionRefNo(userId), user.ManagerVersion);
                }
            }
            ReturnToHoldingView(hold ? "HARP" : "HRRP", bankId, batchId);
        }

        /// <summary>A DPIF response code of success: "0000", or SHCIL's "00000".</summary>
        private static bool IsSuccessCode(string code)
        {
            return code == "0000" || code == "00000";
        }

        /// <summary>Shows a bank's error text on the page being processed and hides both holding grids.</summary>
        private static void ShowBankError(string description)
        {
            Page page = (Page)HttpContext.Current.Handler;
            ((Label)page.FindControl("lblDPErrMsg")).Text = description;
            page.FindControl("gvHoldingView").Visible = false;
            page.FindControl("gvSIBHoldingView").Visible = false;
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
