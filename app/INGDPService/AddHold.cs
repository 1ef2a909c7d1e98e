using System.Xml.Schema;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>The add-hold message: the DPIF HARQ request as text.</summary>
    [XmlType(Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class AddHold
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string addHoldReq;
    }
}
