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
    /// browser back to the holding view that made the request with the query string Page_Load reads.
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
            if (bankId == "PNB")
            {
                ProcessPNBHold(response);
                return;
            }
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
            if (bankId == "FED")
            {
                ProcessFedReply(response["ResponseParameter"], response["RequestType"]);
                return;
            }
            throw new NotSupportedException("No reply processing for bank " + bankId);
        }

        /// <summary>
        /// FED's fixed-width reply to a holdings request (BITB106A) or a hold (BITB203A): type 8, message id 16,
        /// code 4 ("0000" is success), description 60, DP id 8, client id 16; a hold's reply then names its ISIN
        /// (12); then a record count (4) and per record ISIN 12, scrip name 40, free 15 and blocked 15 (the
        /// account's holdings, or the held ISIN's new balance). A hold's result is stored on its scrip (message
        /// id, ISIN). On success the records replace the stored holdings and the browser goes back to the holding
        /// view with msg=BITB206A; otherwise the page shows FED's description.
        /// </summary>
        private static void ProcessFedReply(string reply, string requestType)
        {
            int at = 0;
            Func<int, string> next = width =>
            {
                string field = reply.Substring(at, width).Trim();
                at += width;
                return field;
            };
            next(8);
            string smid = next(16), code = next(4), description = next(60), clientKey = next(8) + next(16);
            Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING);
            if (requestType == "BITB203A")
            {
                db.ExecuteDataSet("stp_StoreDPScripResult", "", smid, next(12), code == "0000" ? "SUCCESS" : "FAILURE", description);
            }
            if (code != "0000")
            {
                ShowBankError(description);
                return;
            }
            HttpContext context = HttpContext.Current;
            string userId = Convert.ToString(context.Session["UserID"]);
            string groupId = Convert.ToString(context.Session["GroupId"]);
            int count = Convert.ToInt32(next(4));
            for (int i = 0; i < count; i++)
            {
                string isin = next(12), name = next(40);
                int free = Convert.ToInt32(next(15)), blocked = Convert.ToInt32(next(15));
                db.ExecuteDataSet("stp_InsertHoldingView", userId, groupId, "FED", clientKey, isin, name, free, blocked, free + blocked);
            }
            ReturnToHoldingView("BITB206A", "FED", null);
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
            if (!IsSuccessCode((string)reply.Descendants("RESPCD").FirstOrDefault()))
            {
                ShowBankError((string)reply.Descendants("RESPDESC").FirstOrDefault());
                return;
            }
            StoreHoldings(bankId, reply, reply.Descendants("HLDREC"));
            ReturnToHoldingView("HDRP", bankId, null);
        }

        /// <summary>
        /// Stores each holding row (ISIN, SCRIPNM, FREEQTY, BLKQTY, AVLQTY) of a DPIF reply as a holding of
        /// the reply's account CLNTKEY for this session's client at the bank.
        /// </summary>
        private static void StoreHoldings(string bankId, XElement reply, IEnumerable<XElement> rows)
        {
            HttpContext context = HttpContext.Current;
            string userId = Convert.ToString(context.Session["UserID"]);
            string groupId = Convert.ToString(context.Session["GroupId"]);
            string clientKey = (string)reply.Descendants("CLNTKEY").FirstOrDefault();
            Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING);
            foreach (XElement row in rows)
            {
                db.ExecuteDataSet("stp_InsertHoldingView", userId, groupId, bankId, clientKey, (string)row.Element("ISIN"), (string)row.Element("SCRIPNM"),
                    (int)row.Element("FREEQTY"), (int)row.Element("BLKQTY"), (int)row.Element("AVLQTY"));
            }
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

        /// <summary>
        /// PNB's CNT answer to a hold request (approvalcode "000": the OTP went to the client, else the error
        /// code): recorded on the request txnrefno and returned as the response code.
        /// </summary>
        public clsDPResponse ProcessDPPNBCNTResponse(string bankId, NameValueCollection response)
        {
            clsDPResponse result = new clsDPResponse { RespCode = response["approvalcode"] };
            DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_UpdatePNBRequest", response["txnrefno"], result.RespCode);
            return result;
        }

        /// <summary>
        /// PNB confirmed a hold after the OTP: the request txnrefno and its scrip succeed and the account's
        /// holding of the ISIN takes the free and blocked quantities PNB reports (freeqty, blkqty). The page
        /// shows the result itself, so the browser stays where it is.
        /// </summary>
        private static void ProcessPNBHold(NameValueCollection response)
        {
            DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_StorePNBHold", response["txnrefno"],
                response["isin"], Convert.ToInt32(response["freeqty"]), Convert.ToInt32(response["blkqty"]));
        }

        /// <summary>
        /// ING's DPIF reply, which the page has already found successful. AERP: each TXNDTL2 (ISIN, scrip, free,
        /// blocked and available quantity) becomes a holding of the account CLNTKEY and the browser goes back to
        /// the holding view with msg=AERP. HARP/HRRP: the answer (TXNDTL RESPCD, RESPDESC) for the scrip of the
        /// reply's TXNREFNO and ISIN is stored under the request's batch (ReqBatchId), and the browser goes back
        /// with the reply's type and the batch id (Page_Load sends it on to the batch's summary).
        /// </summary>
        public void ProcessINGResponse(string response)
        {
            XElement reply = XElement.Parse(response);
            string messageType = (string)reply.Descendants("MSGTP").FirstOrDefault();
            if (messageType == "AERP")
            {
                StoreHoldings("ING", reply, reply.Elements("TXNDTL2"));
                ReturnToHoldingView("AERP", "ING", null);
                return;
            }
            if (messageType != "HARP" && messageType != "HRRP")
            {
                throw new NotSupportedException("No processing for ING message " + messageType);
            }
            XElement detail = reply.Element("TXNDTL");
            DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_StoreDPScripResult", ReqBatchId, (string)reply.Descendants("TXNREFNO").FirstOrDefault(), (string)detail.Element("ISIN"),
                (string)detail.Element("RESPCD") == "0000" ? "SUCCESS" : "FAILURE", (string)detail.Element("RESPDESC"));
            ReturnToHoldingView(messageType, "ING", ReqBatchId);
        }

        /// <summary>
        /// Sends the browser back to the holding view that made the request (DPHoldingView.aspx or
        /// DPHoldingViewAM.aspx) with the reply's message type, for the client of this session (the
        /// identity BasePage put there).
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
            context.Response.Redirect(VirtualPathUtility.GetFileName(context.Request.FilePath) + "?" + query, false);
        }
    }
}
