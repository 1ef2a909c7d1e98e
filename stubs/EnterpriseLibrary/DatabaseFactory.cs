// Stand-in for the Enterprise Library DatabaseFactory: a name is looked up in Web.config's
// connectionStrings; anything else is taken as a connection string itself.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string name)
        {
            return CreateDatabase(name, false);
        }

        public static Database CreateDatabase(string name, bool enableQuerySchemaCaching)
        {
            ConnectionStringSettings configured = ConfigurationManager.ConnectionStrings[name];
            return new MariaDbDatabase(configured != null ? configured.ConnectionString : name);
        }

        private sealed class MariaDbDatabase : Database
        {
            public MariaDbDatabase(string connectionString) : base(connectionString)
            {
            }
        }
    }
}
