using System;
using System.Data;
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

        public string GetDPTransactionRefNo(string userId)
        {
            throw new NotImplementedException();
        }

        public string GetDPSMID(string userId, string dpBankId)
        {
            throw new NotImplementedException();
        }

        public string FormQueryString(string formCode, string url = "")
        {
            throw new NotImplementedException();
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
