using System.Xml.Schema;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>The release-hold answer: the DPIF HRRP reply (or ErrorData) as text.</summary>
    [XmlType(Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class ReleaseHoldResponse
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string @return;
    }
}
