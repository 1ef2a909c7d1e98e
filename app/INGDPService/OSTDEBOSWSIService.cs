using System;
using System.Web.Services.Protocols;

namespace INGDPService
{
    /// <summary>Client proxy of ING's DP SOAP service (balance inquiry, add hold, release hold).</summary>
    public class OSTDEBOSWSIService : SoapHttpClientProtocol
    {
        public InquireAccountBalanceResponse InquireAccountBalance(InquireAccountBalance request)
        {
            throw new NotImplementedException();
        }

        public AddHoldResponse AddHold(AddHold request)
        {
            throw new NotImplementedException();
        }

        public ReleaseHoldResponse ReleaseHold(ReleaseHold request)
        {
            throw new NotImplementedException();
        }
    }
}
