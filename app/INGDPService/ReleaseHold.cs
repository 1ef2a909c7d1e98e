using System.Xml.Schema;
using System.Xml.Serialization;

namespace INGDPService
{
    /// <summary>The release-hold message: the DPIF HRRQ request as text.</summary>
    [XmlType(Namespace = OSTDEBOSWSIService.ServiceNamespace)]
    public class ReleaseHold
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string releaseHoldReq;
    }
}
