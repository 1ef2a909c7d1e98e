using System;
using Newtonsoft.Json.Linq;

namespace FT.IPOBL
{
    public static class RestClientHelper
    {
        public static T Post<T>(string url, JObject body, bool useProxy)
        {
            throw new NotImplementedException();
        }
    }
}
