using System;
using System.Collections.Specialized;

namespace FT.IPOBL
{
    public static class CryptoQueryStringHandler
    {
        public static string EncryptQueryStrings(NameValueCollection values)
        {
            throw new NotImplementedException();
        }
    }
}
