// Stand-in for the Enterprise Library Data Access Block's Database (not served by NuGet here):
// only the member the page calls, running stored procedures on MariaDB through MySqlConnector.
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        private readonly string connectionString;

        protected Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Calls the procedure with the values as positional parameters and returns every result set.</summary>
        public virtual DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                object[] values = parameterValues ?? new object[0];
                cmd.CommandText = "CALL " + storedProcedureName + "(" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                new MySqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }
    }
}
