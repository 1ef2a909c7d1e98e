using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>
    /// Client proxy of ING's DP SOAP 1.1 service (document/literal, bare): balance inquiry, add hold and release
    /// hold, each carrying one DPIF request as text and answering one DPIF reply as text.
    /// </summary>
    [WebServiceBinding(Name = "OSTDEBOSWSIServiceSoapBinding", Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class OSTDEBOSWSIService : SoapHttpClientProtocol
    {
        /// <summary>The XML namespace of the service's messages.</summary>
        public const string ServiceNamespace = "http://ostdebos.ws.ing.com/";

        /// <summary>Asks for the balances (free and blocked per ISIN) of an account (AERQ, answered by AERP).</summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("InquireAccountBalanceResponse", Namespace = ServiceNamespace)]
        public InquireAccountBalanceResponse InquireAccountBalance([XmlElement("InquireAccountBalance", Namespace = ServiceNamespace)] InquireAccountBalance request)
        {
            return (InquireAccountBalanceResponse)Invoke("InquireAccountBalance", new object[] { request })[0];
        }

        /// <summary>Asks the bank to put a quantity of one ISIN on hold (HARQ, answered by HARP).</summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("AddHoldResponse", Namespace = ServiceNamespace)]
        public AddHoldResponse AddHold([XmlElement("AddHold", Namespace = ServiceNamespace)] AddHold request)
        {
            return (AddHoldResponse)Invoke("AddHold", new object[] { request })[0];
        }

        /// <summary>Asks the bank to release a held quantity of one ISIN (HRRQ, answered by HRRP).</summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ReleaseHoldResponse", Namespace = ServiceNamespace)]
        public ReleaseHoldResponse ReleaseHold([XmlElement("ReleaseHold", Namespace = ServiceNamespace)] ReleaseHold request)
        {
            return (ReleaseHoldResponse)Invoke("ReleaseHold", new object[] { request })[0];
        }
    }
}
