// Part of the SQL Server stand-in (SQL Server is replaced by PostgreSQL here): a connection that takes a
// SQL Server connection string and opens the matching PostgreSQL database with Npgsql.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// A connection to SQL Server, served by PostgreSQL on this machine. "Data Source" (an address or
    /// .\SQLEXPRESS) is this machine, 127.0.0.1; "Initial Catalog" is the database ("master" is the
    /// maintenance database postgres); Integrated Security connects as the local role named as the
    /// process user. The environment variables SQLSTANDIN_PGHOST, SQLSTANDIN_PGPORT (default 5432)
    /// and SQLSTANDIN_PGUSER change host, port and role.
    /// </summary>
    public class StandInConnection : DbConnection
    {
        private string m_connectionString = "";
        private readonly NpgsqlConnection m_inner = new NpgsqlConnection();

        public StandInConnection()
        {
        }

        public StandInConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>The Npgsql connection that does the work.</summary>
        public NpgsqlConnection Inner
        {
            get { return m_inner; }
        }

        /// <summary>The transaction begun on this connection and still open.</summary>
        internal StandInTransaction Transaction { get; set; }

        public override string ConnectionString
        {
            get { return m_connectionString; }
            set
            {
                m_connectionString = value ?? "";
                m_inner.ConnectionString = ToNpgsql(m_connectionString);
            }
        }

        public override string Database
        {
            get { return FromPostgres(m_inner.Database); }
        }

        public override string DataSource
        {
            // DataSource gives the PostgreSQL host in use, not the Data Source of the connection
            // string as SqlConnection does.
            get { return m_inner.Host; }
        }

        public override string ServerVersion
        {
            // This gives PostgreSQL's own version string, not a SQL Server version like the one
            // SqlConnection reports.
            get { return m_inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return m_inner.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed; }
        }

        public override int ConnectionTimeout
        {
            get { return m_inner.ConnectionTimeout; }
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return StandInFactory.Instance; }
        }

        public override void Open()
        {
            m_inner.Open();
            // Open may run Compat.sql in the database the first time that database is seen, which
            // SqlConnection.Open never does to a database.
            Compat.Ensure(m_inner);
        }

        public override void Close()
        {
            Transaction = null;
            m_inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            m_inner.ChangeDatabase(ToPostgres(databaseName));
            Compat.Ensure(m_inner);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            Transaction = new StandInTransaction(this, isolationLevel == IsolationLevel.Unspecified
                ? m_inner.BeginTransaction() : m_inner.BeginTransaction(isolationLevel));
            return Transaction;
        }

        protected override DbCommand CreateDbCommand()
        {
            var command = NewCommand();
            command.Connection = this;
            return command;
        }

        /// <summary>A new command of this connection's kind.</summary>
        protected virtual StandInCommand NewCommand()
        {
            return new StandInCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>Empties every connection pool, so that no idle connection holds a database.</summary>
        public static void ClearAllPools()
        {
            NpgsqlConnection.ClearAllPools();
        }

        /// <summary>The Npgsql connection string for a SQL Server one.</summary>
        public static string ToNpgsql(string sqlServer)
        {
            // Any keyword is accepted here and only the ones read below reach Npgsql, unlike
            // SqlConnection, which throws ArgumentException for a keyword it does not support;
            // Data Source, Encrypt and MultipleActiveResultSets, among others, have no effect.
            var source = new DbConnectionStringBuilder { ConnectionString = sqlServer ?? "" };
            var target = new NpgsqlConnectionStringBuilder();
            target.Host = Environment.GetEnvironmentVariable("SQLSTANDIN_PGHOST") ?? "127.0.0.1";
            string port = Environment.GetEnvironmentVariable("SQLSTANDIN_PGPORT");
            target.Port = string.IsNullOrEmpty(port) ? 5432 : int.Parse(port);
            target.Database = ToPostgres(Get(source, "Initial Catalog", "Database") ?? "master");
            string user = Get(source, "User ID", "UID", "User");
            string integrated = Get(source, "Integrated Security", "Trusted_Connection");
            bool windows = integrated != null && (integrated.Equals("true", StringComparison.OrdinalIgnoreCase)
                || integrated.Equals("sspi", StringComparison.OrdinalIgnoreCase) || integrated.Equals("yes", StringComparison.OrdinalIgnoreCase));
            if (windows || string.IsNullOrEmpty(user))
                target.Username = Environment.GetEnvironmentVariable("SQLSTANDIN_PGUSER") ?? Environment.UserName;
            else
            {
                target.Username = user;
                target.Password = Get(source, "Password", "PWD");
            }
            string timeout = Get(source, "Connect Timeout", "Connection Timeout", "Timeout");
            if (!string.IsNullOrEmpty(timeout))
                target.Timeout = Math.Min(1024, Math.Max(1, int.Parse(timeout)));
            string pooling = Get(source, "Pooling");
            if (!string.IsNullOrEmpty(pooling))
                target.Pooling = bool.Parse(pooling);
            target.SearchPath = "dbo,public";
            // The connection never enlists in an ambient System.Transactions transaction, unlike
            // SqlClient, whose Enlist defaults to true.
            target.Enlist = false;
            // Statements that repeat are prepared once per connection instead of planned anew
            // (the legacy EF's large queries take PostgreSQL long to plan).
            target.MaxAutoPrepare = 100;
            return target.ConnectionString;
        }

        /// <summary>The PostgreSQL database of a SQL Server database name.</summary>
        public static string ToPostgres(string database)
        {
            return string.Equals(database, "master", StringComparison.OrdinalIgnoreCase) ? "postgres" : database;
        }

        private static string FromPostgres(string database)
        {
            return database == "postgres" ? "master" : database;
        }

        private static string Get(DbConnectionStringBuilder builder, params string[] keys)
        {
            object value;
            foreach (string key in keys)
                if (builder.TryGetValue(key, out value) && value != null)
                    return value.ToString();
            return null;
        }
    }

    /// <summary>A transaction of a stand-in connection.</summary>
    public class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection m_connection;

        internal StandInTransaction(StandInConnection connection, NpgsqlTransaction inner)
        {
            m_connection = connection;
            Inner = inner;
        }

        public NpgsqlTransaction Inner { get; private set; }

        protected override DbConnection DbConnection
        {
            get { return m_connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return Inner.IsolationLevel; }
        }

        public override void Commit()
        {
            Inner.Commit();
            m_connection.Transaction = null;
        }

        public override void Rollback()
        {
            Inner.Rollback();
            m_connection.Transaction = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
                if (m_connection.Transaction == this)
                    m_connection.Transaction = null;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Installs the T-SQL compatibility objects (Compat.sql) once in each database opened.</summary>
    internal static class Compat
    {
        private static readonly ConcurrentDictionary<string, bool> Installed = new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentDictionary<string, ProcedureInfo> Procedures = new ConcurrentDictionary<string, ProcedureInfo>(StringComparer.OrdinalIgnoreCase);
        private static string s_script;
        /// <summary>The version Compat.sql's dbo.sqlstandin_compat() returns.</summary>
        private const int Version = 2;

        internal static void Ensure(NpgsqlConnection connection)
        {
            string key = connection.Host + ":" + connection.Port + "/" + connection.Database;
            if (Installed.ContainsKey(key))
                return;
            bool current;
            using (var check = new NpgsqlCommand("SELECT to_regprocedure('dbo.sqlstandin_compat()') IS NOT NULL", connection))
                current = (bool)check.ExecuteScalar();
            if (current)
                using (var version = new NpgsqlCommand("SELECT dbo.sqlstandin_compat()", connection))
                    current = (int)version.ExecuteScalar() >= Version;
            if (!current)
            {
                using (var tx = connection.BeginTransaction())
                using (var lck = new NpgsqlCommand("SELECT pg_advisory_xact_lock(7231001)", connection, tx))
                {
                    lck.ExecuteNonQuery();
                    using (var install = new NpgsqlCommand(Script, connection, tx))
                        install.ExecuteNonQuery();
                    tx.Commit();
                }
            }
            Installed[key] = true;
        }

        private static string Script
        {
            get
            {
                if (s_script == null)
                {
                    using (var stream = typeof(Compat).Assembly.GetManifestResourceStream("SqlServerStandIn.Compat.sql"))
                    using (var reader = new StreamReader(stream))
                        s_script = reader.ReadToEnd();
                }
                return s_script;
            }
        }

        /// <summary>The mixed-case names of tables and columns ("n:") and routines ("f:") of the connection's database, by lower-case spelling.</summary>
        internal static IDictionary<string, string> MixedCaseNames(NpgsqlConnection connection)
        {
            var map = new Dictionary<string, string>();
            const string sql = "SELECT 'n:', relname::text FROM pg_class WHERE relname <> lower(relname) " +
                               "UNION SELECT 'n:', attname::text FROM pg_attribute WHERE attnum > 0 AND attname <> lower(attname) " +
                               "UNION SELECT 'f:', proname::text FROM pg_proc WHERE proname <> lower(proname)";
            using (var cmd = new NpgsqlCommand(sql, connection))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    map[reader.GetString(0) + reader.GetString(1).ToLowerInvariant()] = reader.GetString(1);
            return map;
        }

        /// <summary>The PostgreSQL routine standing for a stored procedure ("[dbo].[Name]", "dbo.Name" or "Name").</summary>
        internal static ProcedureInfo Procedure(NpgsqlConnection connection, string name)
        {
            string[] parts = name.Split('.');
            string schema = parts.Length > 1 ? TSql.Unquote(parts[parts.Length - 2]) : "dbo";
            string proc = TSql.Unquote(parts[parts.Length - 1]);
            string key = connection.Database + "/" + schema + "." + proc;
            ProcedureInfo info;
            if (Procedures.TryGetValue(key, out info))
                return info;
            const string sql = "SELECT n.nspname::text, p.proname::text, p.prokind = 'p', p.proargnames::text[], p.proargmodes::text[] " +
                               "FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace " +
                               "WHERE lower(n.nspname) = lower(@s) AND lower(p.proname) = lower(@n) ORDER BY p.oid LIMIT 1";
            using (var cmd = new NpgsqlCommand(sql, connection))
            {
                cmd.Parameters.AddWithValue("s", schema);
                cmd.Parameters.AddWithValue("n", proc);
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                    info = new ProcedureInfo
                    {
                        Name = TSql.Quote(reader.GetString(0)) + "." + TSql.Quote(reader.GetString(1)),
                        IsProcedure = reader.GetBoolean(2),
                        ArgumentNames = reader.IsDBNull(3) ? new string[0] : (string[])reader.GetValue(3),
                        ArgumentModes = reader.IsDBNull(4) ? null : (string[])reader.GetValue(4)
                    };
                }
            }
            Procedures[key] = info;
            return info;
        }
    }

    /// <summary>A PostgreSQL function or procedure standing for a stored procedure.</summary>
    internal sealed class ProcedureInfo
    {
        public string Name;
        public bool IsProcedure;
        public string[] ArgumentNames;
        /// <summary>i, o, b (inout), v (variadic), t (table column); null when all are inputs.</summary>
        public string[] ArgumentModes;

        public bool IsInput(int i)
        {
            return ArgumentModes == null || ArgumentModes[i] == "i" || ArgumentModes[i] == "b" || ArgumentModes[i] == "v";
        }
    }
}
