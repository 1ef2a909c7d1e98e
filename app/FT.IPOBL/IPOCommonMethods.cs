using System.Data;
using Newtonsoft.Json.Linq;

namespace FT.IPOBL
{
    public static class IPOCommonMethods
    {
        /// <summary>A table with one row per JSON object of the array and one column per property (types taken from the first row).</summary>
        public static DataTable toDataTable(JArray items)
        {
            return items.ToObject<DataTable>();
        }
    }
}
