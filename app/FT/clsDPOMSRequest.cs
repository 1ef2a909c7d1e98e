using System;
using System.Data;

namespace FT
{
    /// <summary>Requests to the order-management server about shares put on hold or released at a DP bank.</summary>
    public class clsDPOMSRequest
    {
        public void DPAllocDeallocRequest(string omIP, string omConString, string dpConString, string userId, string groupId, string exchange, string dpBankId, string isin, string dpBeneficiaryId, int quantity, int price, string userCode, int segmentId, int token, int requestType, string remark, string transactionRef, string managerVersion)
        {
            throw new NotImplementedException();
        }

        public string CheckResponse(string transactionRef, string dpConString)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTodaysHoldQuantity(string userId, string dpBankId, string isin, string dpBeneficiaryId, string clientId, int segmentId)
        {
            throw new NotImplementedException();
        }

        public void SendDPReleaseResponseToManager(string userId, string groupId, string transactionRef, int segmentId, string dpBankId, double collateralValue, string managerId, string managerVersion)
        {
            throw new NotImplementedException();
        }
    }
}
