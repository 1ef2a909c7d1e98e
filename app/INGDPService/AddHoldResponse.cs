using System.Xml.Schema;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>The add-hold answer: the DPIF HARP reply (or ErrorData) as text.</summary>
    [XmlType(Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class AddHoldResponse
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string @return;
    }
}
