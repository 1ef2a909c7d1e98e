using System.Xml.Schema;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>The balance inquiry's answer: the DPIF AERP reply (or ErrorData) as text.</summary>
    [XmlType(Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class InquireAccountBalanceResponse
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string @return;
    }
}
