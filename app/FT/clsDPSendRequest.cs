using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT
{
    /// <summary>
    /// One request to a DP bank: the fields the page sets, the message it becomes for the bank
    /// (FormQueryString) and its record in the DP gateway database.
    /// </summary>
    public class clsDPSendRequest
    {
        public int MessageValue { get; set; }
        public string MessageVersion { get; set; }
        public string MessageType { get; set; }
        public string DPBankId { get; set; }
        public string ClientId { get; set; }
        public string BrokerId { get; set; }
        public string DPBenificiaryId { get; set; }
        public DataTable HoldReleaseValue { get; set; }
        public DataTable HoldReleaseDetails { get; set; }
        public string Exchange { get; set; }
        public string TransactionReferenceNo { get; set; }
        public string DateTime { get; set; }
        public string ManagerId { get; set; }
        public string Description { get; set; }
        public string BatchId { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string BankAccountNo { get; set; }
        public string RelationID { get; set; }
        public string SystemID { get; set; }
        public string ClientKey { get; set; }
        public string DematAccNo { get; set; }
        public int CurrentPageNo { get; set; }
        public string ISIN { get; set; }
        public string SMID { get; set; }
        public string ClientName { get; set; }
        public string BalanceType { get; set; }
        public string AuthCode { get; set; }
        public int RecordCount { get; set; }
        public int TotalBlockedQty { get; set; }
        public string strActionId { get; set; }
        public string strHoldActionType { get; set; }
        public string strDate { get; set; }
        public string strProcessCode { get; set; }

        private static int refSequence;

        /// <summary>
        /// A reference unique to each request: the user id, the time to the millisecond and a
        /// running number of this process, e.g. "DEMO0120260101093015123" + "0007".
        /// </summary>
        public string GetDPTransactionRefNo(string userId)
        {
            int sequence = Interlocked.Increment(ref refSequence) % 10000;
            return userId + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + sequence.ToString("D4");
        }

        /// <summary>
        /// The message id a FED message carries (16 digits, unique to each message of this process): the time to
        /// the second and a running number, e.g. "260101093015" + "0007". FED keys its replies by it.
        /// </summary>
        public string GetDPSMID(string userId, string dpBankId)
        {
            int sequence = Interlocked.Increment(ref refSequence) % 10000;
            return System.DateTime.Now.ToString("yyMMddHHmmss") + sequence.ToString("D4");
        }

        /// <summary>
        /// FED's fixed-width message: type 8, message id 16, time 14, broker 10, user 16, DP id 8, client id 16,
        /// client name 40, then for holdings (BITB106A) the balance type 2, for a hold (BITB203A) the ISIN 12,
        /// quantity 15 (zero-filled), action id 20, action type 1, date 8 and process code 9. Text is padded with
        /// spaces on the right and cut to its width.
        /// </summary>
        private string FedMessage()
        {
            StringBuilder message = new StringBuilder()
                .Append(Fixed(MessageType, 8)).Append(Fixed(SMID, 16)).Append(Fixed(DateTime, 14)).Append(Fixed(BrokerId, 10))
                .Append(Fixed(UserId, 16)).Append(Fixed(DPBenificiaryId, 8)).Append(Fixed(ClientId, 16)).Append(Fixed(ClientName, 40));
            if (MessageType == "BITB106A")
            {
                return message.Append(Fixed(BalanceType, 2)).ToString();
            }
            return message.Append(Fixed(ISIN, 12)).Append(TotalBlockedQty.ToString("D15")).Append(Fixed(strActionId, 20))
                .Append(Fixed(strHoldActionType, 1)).Append(Fixed(strDate, 8)).Append(Fixed(strProcessCode, 9)).ToString();
        }

        /// <summary>The text padded with spaces to the width, or cut to it.</summary>
        private static string Fixed(string value, int width)
        {
            return (value ?? "").PadRight(width).Substring(0, width);
        }

        /// <summary>
        /// ING's request (form code "4"): the DPIF header (version, type, relation, system, exchange, time,
        /// reference, user) and the account (DP id, client id, client key, auth code) with the page to list
        /// (AERQ) or the one ISIN and quantity to hold or release (HARQ, HRRQ).
        /// </summary>
        private XElement INGRequestXml()
        {
            XElement detail = new XElement("TXNDTL",
                new XElement("DPID", DPBenificiaryId ?? ""),
                new XElement("CLNTID", ClientId ?? ""),
                new XElement("CLNTKEY", ClientKey ?? ""),
                new XElement("AUTHCD", AuthCode ?? ""));
            if (MessageType == "AERQ")
            {
                detail.Add(new XElement("PAGENO", CurrentPageNo));
            }
            else
            {
                detail.Add(new XElement("ISIN", ISIN ?? ""), new XElement("QTY", TotalBlockedQty));
            }
            return new XElement("DPIFTXN", TransactionHeader(), detail);
        }

        /// <summary>The DPIF header: version, type, relation, system, exchange, time, reference and user.</summary>
        private XElement TransactionHeader()
        {
            return new XElement("TXNHDR",
                new XElement("MSGVER", MessageVersion ?? ""),
                new XElement("MSGTP", MessageType),
                new XElement("RELID", RelationID ?? ""),
                new XElement("SYSID", SystemID ?? ""),
                new XElement("EXCH", Exchange ?? ""),
                new XElement("DTTM", DateTime ?? ""),
                new XElement("TXNREFNO", TransactionReferenceNo ?? ""),
                new XElement("USERID", UserId ?? ""));
        }

        /// <summary>
        /// The request as the bank's gateway takes it. Holdings (HDRQ) at the DPIF banks: form code
        /// "2" (BOM) gives the DPIFTXN XML as it is, since ProcessBOMRequest encodes it itself; the
        /// bank group codes "5"-"10" (GET) and "12"-"15" (POST) give it URL-encoded, because the page
        /// puts the value after "sRequestParm=" in the query string or the form body as it is.
        /// FED (form code "3", BITB106A holdings, BITB203A hold) gets its fixed-width message URL-encoded for
        /// the same reason; ING (form code "4", AERQ, HARQ, HRRQ) its DPIF XML as it is, as the SOAP text.
        /// </summary>
        public string FormQueryString(string formCode, string url = "")
        {
            if (formCode == "1")
            {
                return PNBQueryString();
            }
            if (formCode == "11")
            {
                return UCOHoldSyncQueryString(url);
            }
            // Hold (HARQ) and release (HRRQ) at the DPIF banks and BOM: encoded as the holdings request is.
            if ((MessageType == "HARQ" || MessageType == "HRRQ") && IsDPIFFormCode(formCode))
            {
                string xml = HoldReleaseRequestXml().ToString(SaveOptions.DisableFormatting);
                return formCode == "2" ? xml : Uri.EscapeDataString(xml);
            }
            if (MessageType == "HDRQ" && IsDPIFFormCode(formCode))
            {
                string xml = HoldingRequestXml().ToString(SaveOptions.DisableFormatting);
                return formCode == "2" ? xml : Uri.EscapeDataString(xml);
            }
            if (formCode == "3" && (MessageType == "BITB106A" || MessageType == "BITB203A"))
            {
                return Uri.EscapeDataString(FedMessage());
            }
            if (formCode == "4" && (MessageType == "AERQ" || MessageType == "HARQ" || MessageType == "HRRQ"))
            {
                return INGRequestXml().ToString(SaveOptions.DisableFormatting);
            }
            throw new NotSupportedException("No request form " + formCode + " for message type " + MessageType);
        }

        /// <summary>
        /// PNB (form "1"): msg (5 holdings, 1 hold, 2 release), the account (dpid, clientid), the broker, the
        /// reference and date where set, then each scrip of a hold or release as an isin and a qty.
        /// </summary>
        private string PNBQueryString()
        {
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
            {
                Parameter("msg", MessageValue.ToString()), Parameter("dpid", DPBenificiaryId), Parameter("clientid", ClientId),
                Parameter("brokerid", BrokerId), Parameter("txnrefno", TransactionReferenceNo), Parameter("date", DateTime)
            };
            if (HoldReleaseValue != null)
            {
                foreach (DataRow row in HoldReleaseValue.Rows)
                {
                    parameters.Add(Parameter("isin", Convert.ToString(row["ISIN"])));
                    parameters.Add(Parameter("qty", Convert.ToString(row["Quantity"])));
                }
            }
            return JoinParameters(parameters);
        }

        /// <summary>UCO hold sync (form "11"): the account, the client's bank account, the reference and the return URL.</summary>
        private string UCOHoldSyncQueryString(string returnUrl)
        {
            return JoinParameters(new[]
            {
                Parameter("dpid", DPBenificiaryId), Parameter("clientid", ClientId), Parameter("brokerid", BrokerId), Parameter("userid", UserId),
                Parameter("txnrefno", TransactionReferenceNo), Parameter("accountno", BankAccountNo), Parameter("returnurl", returnUrl)
            });
        }

        private static KeyValuePair<string, string> Parameter(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        /// <summary>"key=value&amp;…" with each value escaped; parameters without a value are left out.</summary>
        private static string JoinParameters(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return string.Join("&", parameters.Where(p => p.Value != null).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        /// <summary>True for BOM's form code "2" and the DPIF bank group codes "5"-"10" and "12"-"15".</summary>
        private static bool IsDPIFFormCode(string formCode)
        {
            int code;
            return int.TryParse(formCode, out code) && (code == 2 || (code >= 5 && code <= 10) || (code >= 12 && code <= 15));
        }

        /// <summary>
        /// The holdings request of one account: the header (version, type, relation, system,
        /// exchange, time, reference, user) and the account (DP id, client id, client key, demat
        /// account, ISIN filter, page).
        /// </summary>
        private XElement HoldingRequestXml()
        {
            XElement header = TransactionHeader();
            header.Add(new XElement("GROUPID", GroupId ?? ""));
            return new XElement("DPIFTXN", header,
                new XElement("TXNDTL",
                    new XElement("DPID", DPBenificiaryId ?? ""),
                    new XElement("CLNTID", ClientId ?? ""),
                    new XElement("CLNTKEY", ClientKey ?? ""),
                    new XElement("DMATACNO", DematAccNo ?? ""),
                    new XElement("ISIN", ISIN ?? ""),
                    new XElement("PAGENO", CurrentPageNo)));
        }

        /// <summary>
        /// A hold or release request: the holdings request's header and account, plus the number of
        /// scrips (RECCNT), their total quantity (TOTQTY) and one HARQDTL/HRRQDTL per row of
        /// HoldReleaseDetails (serial number, ISIN, quantity, scrip name).
        /// </summary>
        private XElement HoldReleaseRequestXml()
        {
            XElement xml = HoldingRequestXml();
            xml.Element("TXNHDR").Add(new XElement("RECCNT", RecordCount));
            xml.Element("TXNDTL").Add(new XElement("TOTQTY", TotalBlockedQty),
                HoldReleaseDetails.Rows.Cast<DataRow>().Select(row => new XElement(MessageType + "DTL",
                    new XElement("SRNO", row["SRNO"]), new XElement("ISIN", row["ISIN"]),
                    new XElement("QTY", row["Quantity"]), new XElement("SCRIPNM", row["ScripName"]))));
            return xml;
        }

        /// <summary>
        /// Stores the request under its batch id (keyed by its transaction reference, or by the batch id when
        /// it has none yet, as ING's) and each of its scrips (HoldReleaseDetails, else HoldReleaseValue) with
        /// the scrip's own reference (TransRefNo) where it has one, its segment and its LCP, haircut and
        /// collateral value where the table carries them.
        /// </summary>
        public void InsertDPBankRequest(string requestId, string userId, string groupId, string userCode, clsDPSendRequest request, string remark = "")
        {
            Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING);
            string refNo = string.IsNullOrEmpty(request.TransactionReferenceNo) ? request.BatchId : request.TransactionReferenceNo;
            db.ExecuteDataSet("stp_InsertDPBankRequest", request.BatchId, refNo, userId, groupId, userCode, request.DPBankId,
                request.MessageType, request.Description, request.ClientId, request.DPBenificiaryId, remark);
            DataTable scrips = request.HoldReleaseDetails ?? request.HoldReleaseValue;
            if (scrips == null)
            {
                return;
            }
            foreach (DataRow row in scrips.Rows)
            {
                db.ExecuteDataSet("stp_InsertDPRequestScrip", request.BatchId, ScripValue(row, "TransRefNo", refNo), Convert.ToString(row["ISIN"]),
                    Convert.ToString(row["ScripName"]), Convert.ToInt32(row["Quantity"]), Convert.ToInt32(ScripValue(row, "SegmentId", 0)),
                    ScripValue(row, "nLCP", 0), ScripValue(row, "nHairCutPer", 0), ScripValue(row, "nCollateralValue", 0));
            }
        }

        /// <summary>A scrip row's value of the column, or the default when the table has no such column or it is empty.</summary>
        private static object ScripValue(DataRow row, string column, object defaultValue)
        {
            return row.Table.Columns.Contains(column) && !(row[column] is DBNull) && Convert.ToString(row[column]) != "" ? row[column] : defaultValue;
        }

        /// <summary>Records which page (desktop or mobile) and device a client opened the DP gateway from.</summary>
        public void InsertDPRequestInitiatedFrom(string userId, string groupId, string userCode, string groupCode, string dpBankId, string product, string callingFrom, bool isMobileDevice)
        {
            DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_InsertDPRequestInitiatedFrom", userId, groupId, userCode, groupCode, dpBankId, product, callingFrom, isMobileDevice ? 1 : 0);
        }
    }
}
