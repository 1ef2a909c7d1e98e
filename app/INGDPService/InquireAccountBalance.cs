using System.Xml.Schema;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>The balance inquiry message: the DPIF AERQ request as text.</summary>
    [XmlType(Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class InquireAccountBalance
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string acctBalReq;
    }
}
