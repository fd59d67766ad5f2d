// Stand-in for System.Data.SqlClient (SQL Server is replaced by PostgreSQL here); see SqlConnection.cs.
using System.Collections.Generic;
using SqlServerStandIn;

namespace System.Data.SqlClient
{
    /// <summary>A T-SQL command or stored procedure call, run on PostgreSQL.</summary>
    internal class SqlCommand : StandInCommand
    {
        public SqlCommand()
        {
        }

        public SqlCommand(string cmdText)
        {
            CommandText = cmdText;
        }

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public new SqlConnection Connection
        {
            get { return (SqlConnection)base.Connection; }
            set { base.Connection = value; }
        }

        public new SqlParameterCollection Parameters
        {
            get { return (SqlParameterCollection)StandInParameters; }
        }

        public new SqlDataReader ExecuteReader()
        {
            return (SqlDataReader)base.ExecuteReader();
        }

        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            return (SqlDataReader)base.ExecuteReader(behavior);
        }

        protected override StandInParameterCollection NewParameters()
        {
            return new SqlParameterCollection();
        }

        protected override BufferedReader NewReader(List<ResultSet> sets)
        {
            return new SqlDataReader(sets);
        }
    }

    /// <summary>The parameters of a SqlCommand.</summary>
    internal class SqlParameterCollection : StandInParameterCollection
    {
        /// <summary>
        /// A null parameter is added here without a check, unlike SqlClient, which throws
        /// ArgumentNullException. A parameter already held by another collection is also accepted.
        /// </summary>
        public SqlParameter Add(SqlParameter value)
        {
            base.Add(value);
            return value;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlParameter(parameterName, value));
        }

        /// <summary>
        /// Read-only here, unlike SqlClient, whose indexers can also replace a parameter.
        /// </summary>
        public new SqlParameter this[int index]
        {
            get { return (SqlParameter)base[index]; }
        }

        public new SqlParameter this[string parameterName]
        {
            get { return (SqlParameter)base[parameterName]; }
        }
    }

    /// <summary>A SqlCommand parameter; SqlDbType.Structured takes a DataTable of one column.</summary>
    internal class SqlParameter : StandInParameter
    {
        public SqlParameter()
        {
        }

        public SqlParameter(string parameterName, object value) : base(parameterName, value)
        {
        }

        public SqlParameter(string parameterName, SqlDbType dbType) : base(parameterName, dbType)
        {
        }

        public SqlParameter(string parameterName, SqlDbType dbType, int size) : base(parameterName, dbType)
        {
            Size = size;
        }
    }

    /// <summary>Reads the rows of a SqlCommand, read in full beforehand.</summary>
    internal class SqlDataReader : BufferedReader
    {
        internal SqlDataReader(List<ResultSet> sets) : base(sets)
        {
        }
    }
}
