using Newtonsoft.Json.Linq;

namespace FT.IPOBL
{
    /// <summary>The DP vendor service's answer: status ("SUCCESS" or another), message and the data rows.</summary>
    public class NodeResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public JArray data { get; set; }
    }
}
