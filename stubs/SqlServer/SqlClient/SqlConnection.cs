// Stand-in for System.Data.SqlClient (SQL Server is replaced by PostgreSQL here): compiled into each part
// that uses SqlClient, so its SqlConnection/SqlCommand/SqlParameter/SqlDataReader win over the framework's
// (warning CS0436) and reach PostgreSQL through SqlServerStandIn. Only the members the callers use.
using System.Data.Common;
using SqlServerStandIn;

namespace System.Data.SqlClient
{
    /// <summary>A connection to SQL Server, served by PostgreSQL (see SqlServerStandIn.StandInConnection).</summary>
    internal class SqlConnection : StandInConnection
    {
        static SqlConnection()
        {
            Registration.Init();
        }

        public SqlConnection()
        {
        }

        public SqlConnection(string connectionString) : base(connectionString)
        {
        }

        public new SqlCommand CreateCommand()
        {
            return (SqlCommand)base.CreateCommand();
        }

        protected override StandInCommand NewCommand()
        {
            return new SqlCommand();
        }

        /// <summary>Empties every connection pool, so that no idle connection holds a database.</summary>
        public new static void ClearAllPools()
        {
            StandInConnection.ClearAllPools();
        }
    }
}
