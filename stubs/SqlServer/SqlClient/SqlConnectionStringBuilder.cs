// Stand-in for System.Data.SqlClient (SQL Server is replaced by PostgreSQL here); see SqlConnection.cs.
using System.Data.Common;
using SqlServerStandIn;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Builds a SQL Server connection string. The code builds one before its first database call, so the
    /// stand-in is put in place here too (SqlServerStandIn.Registration.Init).
    /// </summary>
    internal class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        static SqlConnectionStringBuilder()
        {
            Registration.Init();
        }

        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string InitialCatalog
        {
            get { return Get("Initial Catalog"); }
            set { this["Initial Catalog"] = value; }
        }

        public bool IntegratedSecurity
        {
            get { return Get("Integrated Security") == bool.TrueString; }
            set { this["Integrated Security"] = value.ToString(); }
        }

        public bool MultipleActiveResultSets
        {
            get { return Get("MultipleActiveResultSets") == bool.TrueString; }
            set { this["MultipleActiveResultSets"] = value.ToString(); }
        }

        public int ConnectTimeout
        {
            get { return int.Parse(Get("Connect Timeout") ?? "15"); }
            set { this["Connect Timeout"] = value; }
        }

        private string Get(string key)
        {
            object value;
            return TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }
}
