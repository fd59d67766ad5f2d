// Part of the SQL Server stand-in (SQL Server is replaced by PostgreSQL here): a command that takes T-SQL
// text or a stored procedure name, rewrites it for PostgreSQL and runs it with Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>A T-SQL command run on PostgreSQL. Every result set is read in full before the caller sees it.</summary>
    public class StandInCommand : DbCommand, ICloneable
    {
        private StandInConnection m_connection;
        private StandInParameterCollection m_parameters;
        private string m_text = "";
        private int m_timeout = 30;

        public StandInCommand()
        {
            CommandType = CommandType.Text;
        }

        /// <summary>When set, the CLR type each column of the first result set is read as (EF's store types).</summary>
        internal Type[] ResultTypes { get; set; }

        public override string CommandText
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public override int CommandTimeout
        {
            get { return m_timeout; }
            // Negative values are kept here, unlike SqlClient, which throws ArgumentException for
            // them.
            set { m_timeout = value; }
        }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return m_connection; }
            set { m_connection = (StandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return StandInParameters; }
        }

        /// <summary>The parameters, made by NewParameters on first use.</summary>
        protected StandInParameterCollection StandInParameters
        {
            get { return m_parameters ?? (m_parameters = NewParameters()); }
        }

        protected virtual StandInParameterCollection NewParameters()
        {
            return new StandInParameterCollection();
        }

        /// <summary>
        /// Only stored: each statement runs in the connection's current transaction (see
        /// NewNpgsqlCommand), whatever is set here, while SqlClient throws when the command's
        /// transaction does not match the connection's.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Empty here, while SqlClient asks the server to stop the running command.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Empty here, while SqlClient prepares the command on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new StandInParameter();
        }

        public override int ExecuteNonQuery()
        {
            var sets = Run();
            int affected = -1;
            foreach (var set in sets)
                if (set.RecordsAffected >= 0)
                    affected = (affected < 0 ? 0 : affected) + set.RecordsAffected;
            return affected;
        }

        public override object ExecuteScalar()
        {
            var sets = Run();
            var first = sets.FirstOrDefault(s => s.Columns != null);
            return first == null || first.Rows.Count == 0 ? null : first.Rows[0][0];
        }

        /// <summary>
        /// Only CloseConnection is honored. SchemaOnly, SingleRow, SequentialAccess and the other
        /// behaviors, which SqlClient applies, are ignored, and every result is read before the
        /// reader is returned.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var reader = NewReader(Run());
            if ((behavior & CommandBehavior.CloseConnection) != 0)
                reader.Closed += () => m_connection.Close();
            return reader;
        }

        /// <summary>A reader of this command's kind over buffered results.</summary>
        protected virtual BufferedReader NewReader(List<ResultSet> sets)
        {
            return new BufferedReader(sets);
        }

        public object Clone()
        {
            var copy = (StandInCommand)MemberwiseClone();
            copy.m_parameters = NewParameters();
            foreach (StandInParameter p in StandInParameters)
                copy.m_parameters.Add(p.Clone());
            return copy;
        }

        private List<ResultSet> Run()
        {
            if (m_connection == null || m_connection.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            var conn = m_connection.Inner;
            var sets = new List<ResultSet>();
            if (CommandType == CommandType.StoredProcedure)
            {
                RunProcedure(m_text, StandInParameters.Cast<StandInParameter>().ToList(), null, sets);
                return sets;
            }
            var statements = TSql.Rewrite(m_text, () => Compat.MixedCaseNames(conn));
            // One statement at a time, as a T-SQL batch runs: not as one transaction, so that
            // CREATE/DROP DATABASE may stand among other statements.
            foreach (var statement in statements)
            {
                if (statement.Sql != null)
                    RunText(statement.Sql, sets);
                else
                    RunSpecial(statement, sets);
            }
            return sets;
        }

        private void RunSpecial(Statement statement, List<ResultSet> sets)
        {
            if (statement.Condition != null)
            {
                var condition = new List<ResultSet>();
                RunText(statement.Condition, condition);
                if (Convert.ToBoolean(condition[0].Rows[0][0]) && statement.Then != null)
                {
                    if (statement.Then.Sql != null)
                        RunText(statement.Then.Sql, sets);
                    else
                        RunSpecial(statement.Then, sets);
                }
            }
            else if (statement.Procedure != null)
                RunProcedure(statement.Procedure, null, statement.Arguments, sets);
        }

        private void RunText(string sql, List<ResultSet> sets)
        {
            using (var cmd = NewNpgsqlCommand(sql))
            {
                foreach (StandInParameter p in StandInParameters)
                    cmd.Parameters.Add(p.ToNpgsql(TSql.ParameterName(p.ParameterName)));
                Read(cmd, sets);
            }
        }

        /// <summary>
        /// Calls the PostgreSQL function or procedure of a stored procedure: "SELECT * FROM f("a" => @p0, ..)"
        /// or "CALL p(..)", the parameters matched to its arguments by name (case-insensitive) or, for EXEC's
        /// argument texts, by position. Output parameters take the same-named column of the first row.
        /// </summary>
        private void RunProcedure(string name, List<StandInParameter> parameters, List<string> arguments, List<ResultSet> sets)
        {
            var proc = Compat.Procedure(m_connection.Inner, name);
            var args = new List<string>();
            using (var cmd = NewNpgsqlCommand(""))
            {
                if (arguments != null)
                {
                    var texts = TSql.Rewrite("SELECT " + string.Join(", ", arguments), null)[0].Sql;
                    args.Add(texts.Substring("SELECT ".Length));
                    foreach (StandInParameter p in StandInParameters)
                        cmd.Parameters.Add(p.ToNpgsql(TSql.ParameterName(p.ParameterName)));
                }
                else
                {
                    foreach (var p in parameters)
                    {
                        if (p.Direction == ParameterDirection.ReturnValue)
                            continue;
                        string wanted = p.ParameterName.TrimStart('@');
                        int index = Array.FindIndex(proc.ArgumentNames, a => string.Equals(a, wanted, StringComparison.OrdinalIgnoreCase));
                        if (index < 0)
                            throw new InvalidOperationException("Procedure " + name + " has no parameter " + p.ParameterName + ".");
                        bool input = p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput;
                        if (proc.IsInput(index) && input && p.Value == null)
                            continue; // SqlClient sends no value: the argument's default applies.
                        if (!proc.IsInput(index) && !proc.IsProcedure)
                            continue; // a function's OUT argument is a result column
                        string pname = "p" + cmd.Parameters.Count;
                        if (input)
                            cmd.Parameters.Add(p.ToNpgsql(pname));
                        args.Add(TSql.Quote(proc.ArgumentNames[index]) + " => " + (input ? "@" + pname : "NULL"));
                    }
                }
                cmd.CommandText = (proc.IsProcedure ? "CALL " : "SELECT * FROM ") + proc.Name + "(" + string.Join(", ", args) + ")";
                int before = sets.Count;
                Read(cmd, sets);
                if (parameters != null && sets.Count > before && sets[before].Columns != null)
                {
                    var result = sets[before];
                    foreach (var p in parameters.Where(x => x.Direction != ParameterDirection.Input))
                    {
                        int column = result.Ordinal(p.ParameterName.TrimStart('@'));
                        if (column < 0 && p.Direction == ParameterDirection.ReturnValue && result.Columns.Length == 1)
                            column = 0;
                        if (column >= 0)
                            p.Value = result.Rows.Count == 0 ? DBNull.Value : result.Rows[0][column];
                    }
                }
            }
        }

        private NpgsqlCommand NewNpgsqlCommand(string sql)
        {
            var cmd = new NpgsqlCommand(sql, m_connection.Inner);
            cmd.CommandTimeout = m_timeout;
            if (m_connection.Transaction != null)
                cmd.Transaction = m_connection.Transaction.Inner;
            return cmd;
        }

        private static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";

        private void Read(NpgsqlCommand cmd, List<ResultSet> sets)
        {
            if (Trace)
                Console.Error.WriteLine("[sqlstandin] " + cmd.CommandText);
            using (var reader = cmd.ExecuteReader())
            {
                do
                {
                    sets.Add(ResultSet.Fill(reader, sets.Count == 0 ? ResultTypes : null));
                }
                while (reader.NextResult());
            }
        }
    }

    /// <summary>A SQL Server parameter, sent to Npgsql with the matching PostgreSQL type.</summary>
    public class StandInParameter : DbParameter
    {
        private SqlDbType? m_sqlDbType;
        private DbType? m_dbType;
        private string m_name = "";

        public StandInParameter()
        {
            Direction = ParameterDirection.Input;
        }

        public StandInParameter(string name, object value) : this()
        {
            ParameterName = name;
            Value = value;
        }

        public StandInParameter(string name, SqlDbType type) : this()
        {
            ParameterName = name;
            SqlDbType = type;
        }

        public override string ParameterName
        {
            get { return m_name; }
            set { m_name = value ?? ""; }
        }

        /// <summary>The SQL Server type; Structured takes a DataTable value.</summary>
        public SqlDbType SqlDbType
        {
            // Defaults to NVarChar unless set, without looking at Value, unlike SqlClient, which
            // infers the type from the value (an int gives Int).
            get { return m_sqlDbType ?? SqlDbType.NVarChar; }
            set { m_sqlDbType = value; }
        }

        public override DbType DbType
        {
            // String unless set, again not inferred from Value as SqlClient does (an int gives
            // Int32).
            get { return m_dbType ?? DbType.String; }
            set { m_dbType = value; }
        }

        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        /// <summary>
        /// ToNpgsql never passes Size on, so strings are not cut to it as SqlClient cuts them.
        /// </summary>
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// Not read by ToNpgsql, whereas SqlClient uses it to name the table type of a Structured
        /// value.
        /// </summary>
        public virtual string TypeName { get; set; }

        public override void ResetDbType()
        {
            m_dbType = null;
            m_sqlDbType = null;
        }

        internal StandInParameter Clone()
        {
            return (StandInParameter)MemberwiseClone();
        }

        /// <summary>The Npgsql parameter of this value. A Structured (table) value goes as an array of its single column.</summary>
        internal NpgsqlParameter ToNpgsql(string name)
        {
            var p = new NpgsqlParameter { ParameterName = name };
            object value = Value ?? DBNull.Value;
            var table = value as DataTable;
            if (table != null || m_sqlDbType == SqlDbType.Structured)
            {
                // SqlClient takes table-valued parameters of any number of columns; here only a
                // DataTable of a single column passes.
                if (table == null || table.Columns.Count != 1)
                    throw new NotSupportedException("A table-valued parameter must be a DataTable of one column.");
                var column = table.Columns[0];
                var array = Array.CreateInstance(column.DataType, table.Rows.Count);
                for (int i = 0; i < table.Rows.Count; i++)
                    array.SetValue(table.Rows[i][0] is DBNull ? null : table.Rows[i][0], i);
                p.Value = array;
                return p;
            }
            NpgsqlDbType? type = null;
            if (m_sqlDbType.HasValue)
                type = FromSqlDbType(m_sqlDbType.Value);
            else if (m_dbType.HasValue)
                type = FromDbType(m_dbType.Value);
            if (value is string || value is char[])
                type = NpgsqlDbType.Unknown; // the column decides, so citext keeps comparing case-insensitively
            if (value is byte && type == NpgsqlDbType.Smallint)
                value = (short)(byte)value;
            if (type.HasValue)
                p.NpgsqlDbType = type.Value;
            else if (value is DBNull)
                p.NpgsqlDbType = NpgsqlDbType.Unknown;
            p.Value = value;
            return p;
        }

        private static NpgsqlDbType? FromSqlDbType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.Bit: return NpgsqlDbType.Boolean;
                case SqlDbType.TinyInt:
                case SqlDbType.SmallInt: return NpgsqlDbType.Smallint;
                case SqlDbType.Int: return NpgsqlDbType.Integer;
                case SqlDbType.BigInt: return NpgsqlDbType.Bigint;
                case SqlDbType.Real: return NpgsqlDbType.Real;
                case SqlDbType.Float: return NpgsqlDbType.Double;
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: return NpgsqlDbType.Numeric;
                case SqlDbType.Date: return NpgsqlDbType.Date;
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.SmallDateTime: return NpgsqlDbType.Timestamp;
                case SqlDbType.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case SqlDbType.Time: return NpgsqlDbType.Time;
                case SqlDbType.UniqueIdentifier: return NpgsqlDbType.Uuid;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return NpgsqlDbType.Bytea;
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.VarChar:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.NText:
                case SqlDbType.Xml: return NpgsqlDbType.Unknown;
                default: return null;
            }
        }

        private static NpgsqlDbType? FromDbType(DbType type)
        {
            switch (type)
            {
                case DbType.Boolean: return NpgsqlDbType.Boolean;
                case DbType.Byte:
                case DbType.Int16: return NpgsqlDbType.Smallint;
                case DbType.Int32: return NpgsqlDbType.Integer;
                case DbType.Int64: return NpgsqlDbType.Bigint;
                case DbType.Single: return NpgsqlDbType.Real;
                case DbType.Double: return NpgsqlDbType.Double;
                case DbType.Decimal:
                case DbType.Currency: return NpgsqlDbType.Numeric;
                case DbType.Date: return NpgsqlDbType.Date;
                case DbType.DateTime:
                case DbType.DateTime2: return NpgsqlDbType.Timestamp;
                case DbType.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case DbType.Guid: return NpgsqlDbType.Uuid;
                case DbType.Binary: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Unknown;
            }
        }
    }

    /// <summary>The parameters of a stand-in command.</summary>
    public class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<StandInParameter> m_items = new List<StandInParameter>();

        public override int Count
        {
            get { return m_items.Count; }
        }

        public override object SyncRoot
        {
            get { return m_items; }
        }

        public override int Add(object value)
        {
            // No check here against null, a parameter added twice or one held by another
            // collection, cases in which SqlClient throws.
            m_items.Add((StandInParameter)value);
            return m_items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear()
        {
            m_items.Clear();
        }

        public override bool Contains(object value)
        {
            return m_items.Contains(value as StandInParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)m_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return m_items.IndexOf(value as StandInParameter);
        }

        public override int IndexOf(string parameterName)
        {
            string name = (parameterName ?? "").TrimStart('@');
            // A leading '@' is ignored on both sides, so "id" finds "@id", which SqlClient,
            // comparing the names as given, does not.
            return m_items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            m_items.Insert(index, (StandInParameter)value);
        }

        public override void Remove(object value)
        {
            m_items.Remove(value as StandInParameter);
        }

        public override void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            // An unknown name reaches List.RemoveAt(-1), which throws ArgumentOutOfRangeException;
            // SqlClient throws IndexOutOfRangeException.
            RemoveAt(IndexOf(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return m_items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0)
                throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            return m_items[i];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            m_items[index] = (StandInParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            // An unknown name gives index -1 and so ArgumentOutOfRangeException; SqlClient throws
            // IndexOutOfRangeException.
            m_items[IndexOf(parameterName)] = (StandInParameter)value;
        }
    }
}
