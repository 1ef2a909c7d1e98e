using System;
using System.Data;
using Newtonsoft.Json.Linq;

namespace FT.IPOBL
{
    public static class IPOCommonMethods
    {
        public static DataTable toDataTable(JArray items)
        {
            throw new NotImplementedException();
        }
    }
}
