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

        public void InsertDPBankRequest(string requestId, string userId, string groupId, string userCode, clsDPSendRequest request, string remark = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>Records which page (desktop or mobile) and device a client opened the DP gateway from.</summary>
        public void InsertDPRequestInitiatedFrom(string userId, string groupId, string userCode, string groupCode, string dpBankId, string product, string callingFrom, bool isMobileDevice)
        {
            DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING).ExecuteDataSet("stp_InsertDPRequestInitiatedFrom", userId, groupId, userCode, groupCode, dpBankId, product, callingFrom, isMobileDevice ? 1 : 0);
        }
    }
}
