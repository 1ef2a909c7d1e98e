/*
 * Runs SQL text on one MySqlConnector connection that opens on first use and stays open until
 * CloseConnection. Command rewrites Exec text into CALL and sets the session mode each time the
 * connection opens. ExecuteTable and ExecuteQuery set errorCode to 0 on success and leave
 * errorMessage unchanged. On failure they set errorCode to -1 and put the exception text in
 * errorMessage.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace GenericDBManipulation
{
    /// <summary>
    /// Runs the page's "Exec stp_X 'a', 'b'" text on MariaDB as "CALL stp_X('a', 'b')". The session
    /// has NO_BACKSLASH_ESCAPES, so a quoted value means what it means in T-SQL (SQL Server).
    /// Errors come back through errorCode (-1) and errorMessage, never as exceptions.
    /// </summary>
    public class DataFetcher
    {
        /// <summary>
        /// "Exec stp_GetDPDetails 'X';" becomes "CALL stp_GetDPDetails('X')". The procedure name
        /// must be word characters, and the trailing semicolon and spaces are dropped. "Exec stp_A"
        /// with no arguments gives "CALL stp_A()", and text that does not match runs unchanged.
        /// </summary>
        private static readonly Regex ExecPattern = new Regex(@"^\s*Exec\s+(\w+)\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly MySqlConnection connection;

        public DataFetcher(string connectionString)
        {
            connection = new MySqlConnection(connectionString);
        }

        public DataTable ExecuteTable(string sql, ref int errorCode, ref string errorMessage, int timeout = 0)
        {
            DataTable table = new DataTable();
            try
            {
                using (MySqlCommand cmd = Command(sql, timeout))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
                // On failure the table created at the start is returned anyway, so callers must
                // check errorCode rather than the row count.
                errorCode = 0;
            }
            catch (Exception ex)
            {
                errorCode = -1;
                errorMessage = ex.Message;
            }
            return table;
        }

        public void ExecuteQuery(string sql, ref int errorCode, ref string errorMessage)
        {
            try
            {
                using (MySqlCommand cmd = Command(sql, 0))
                {
                    cmd.ExecuteNonQuery();
                }
                errorCode = 0;
            }
            catch (Exception ex)
            {
                errorCode = -1;
                errorMessage = ex.Message;
            }
        }

        public void CloseConnection()
        {
            connection.Close();
        }

        private MySqlCommand Command(string sql, int timeout)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                // This runs only right after the connection opens, so the mode covers every later
                // command in that session, and a reopened connection gets it again.
                using (MySqlCommand setSqlMode = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", connection))
                {
                    setSqlMode.ExecuteNonQuery();
                }
            }
            Match m = ExecPattern.Match(sql);
            MySqlCommand cmd = connection.CreateCommand();
            cmd.CommandText = m.Success ? "CALL " + m.Groups[1].Value + "(" + m.Groups[2].Value + ")" : sql;
            // The default of 0 means no time limit under the ADO.NET convention.
            cmd.CommandTimeout = timeout;
            return cmd;
        }
    }
}
