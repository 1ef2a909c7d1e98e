using System;
using System.Data;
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

        public string GetDPSMID(string userId, string dpBankId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The request as the bank's gateway takes it. Holdings (HDRQ) at the DPIF banks: form code
        /// "2" (BOM) gives the DPIFTXN XML as it is, since ProcessBOMRequest encodes it itself; the
        /// bank group codes "5"-"10" (GET) and "12"-"15" (POST) give it URL-encoded, because the page
        /// puts the value after "sRequestParm=" in the query string or the form body as it is.
        /// </summary>
        public string FormQueryString(string formCode, string url = "")
        {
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
            throw new NotSupportedException("No request form " + formCode + " for message type " + MessageType);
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
            return new XElement("DPIFTXN",
                new XElement("TXNHDR",
                    new XElement("MSGVER", MessageVersion ?? ""),
                    new XElement("MSGTP", MessageType),
                    new XElement("RELID", RelationID ?? ""),
                    new XElement("SYSID", SystemID ?? ""),
                    new XElement("EXCH", Exchange ?? ""),
                    new XElement("DTTM", DateTime ?? ""),
                    new XElement("TXNREFNO", TransactionReferenceNo ?? ""),
                    new XElement("USERID", UserId ?? ""),
                    new XElement("GROUPID", GroupId ?? "")),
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
