using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FT.IPOBL
{
    /// <summary>JSON calls to REST services (the DP vendor service).</summary>
    public static class RestClientHelper
    {
        /// <summary>
        /// POSTs the body as JSON to the URL and reads the answer as T; an empty answer gives default(T).
        /// useProxy sends the call through the system's default proxy, otherwise it goes direct.
        /// </summary>
        public static T Post<T>(string url, JObject body, bool useProxy)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Proxy = useProxy ? WebRequest.DefaultWebProxy : null;
            byte[] payload = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            request.ContentLength = payload.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(payload, 0, payload.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
    }
}
