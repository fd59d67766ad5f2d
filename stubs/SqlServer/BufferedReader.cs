// Part of the SQL Server stand-in (SQL Server is replaced by PostgreSQL here): result sets read in full,
// because Npgsql allows one open reader per connection and SQL Server's callers read while they query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>One result set held in memory.</summary>
    public sealed class ResultSet
    {
        public string[] Columns;
        public Type[] Types;
        public string[] TypeNames;
        public List<object[]> Rows = new List<object[]>();
        public int RecordsAffected = -1;

        public int Ordinal(string name)
        {
            if (Columns == null)
                return -1;
            int i = Array.IndexOf(Columns, name);
            return i >= 0 ? i : Array.FindIndex(Columns, c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads the reader's current result set; expected, when given, are the CLR types the caller reads.</summary>
        internal static ResultSet Fill(NpgsqlDataReader reader, Type[] expected)
        {
            var set = new ResultSet();
            if (reader.FieldCount > 0)
            {
                int n = reader.FieldCount;
                set.Columns = new string[n];
                set.Types = new Type[n];
                set.TypeNames = new string[n];
                for (int i = 0; i < n; i++)
                {
                    set.Columns[i] = reader.GetName(i);
                    set.Types[i] = expected != null && i < expected.Length && expected[i] != null ? expected[i] : reader.GetFieldType(i);
                    set.TypeNames[i] = reader.GetDataTypeName(i);
                }
                while (reader.Read())
                {
                    var row = new object[n];
                    reader.GetValues(row);
                    for (int i = 0; i < n; i++)
                        row[i] = Coerce(row[i], set.Types[i]);
                    set.Rows.Add(row);
                }
            }
            set.RecordsAffected = reader.RecordsAffected;
            return set;
        }

        /// <summary>A value as the type SQL Server would have given (COUNT is int there, bigint here).</summary>
        internal static object Coerce(object value, Type type)
        {
            if (value == null || value is DBNull || type == null || type.IsInstanceOfType(value))
                return value;
            if (type == typeof(Guid))
                return value is string ? new Guid((string)value) : value;
            if (type == typeof(DateTimeOffset) && value is DateTime)
                return new DateTimeOffset((DateTime)value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }
    }

    /// <summary>A data reader over result sets held in memory.</summary>
    public class BufferedReader : DbDataReader
    {
        private readonly List<ResultSet> m_sets;
        private int m_set;
        private int m_row = -1;
        private bool m_closed;

        public BufferedReader(List<ResultSet> sets)
        {
            m_sets = sets;
            // Like SqlClient, the reader starts on the first set that has columns.
            while (m_set < m_sets.Count - 1 && m_sets[m_set].Columns == null)
                m_set++;
        }

        internal event Action Closed;

        private ResultSet Current
        {
            get { return m_set < m_sets.Count ? m_sets[m_set] : new ResultSet(); }
        }

        private object[] Row
        {
            get
            {
                if (m_row < 0 || m_row >= Current.Rows.Count)
                    throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return Current.Rows[m_row];
            }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return Current.Columns == null ? 0 : Current.Columns.Length; }
        }

        public override bool HasRows
        {
            get { return Current.Rows.Count > 0; }
        }

        public override bool IsClosed
        {
            get { return m_closed; }
        }

        public override int RecordsAffected
        {
            get
            {
                int total = -1;
                foreach (var set in m_sets)
                    if (set.RecordsAffected >= 0)
                        total = (total < 0 ? 0 : total) + set.RecordsAffected;
                return total;
            }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override void Close()
        {
            if (m_closed)
                return;
            m_closed = true;
            if (Closed != null)
                Closed();
        }

        public override bool NextResult()
        {
            // NextResult still moves across the sets after Close, where SqlDataReader throws
            // InvalidOperationException on a closed reader.
            m_row = -1;
            while (++m_set < m_sets.Count)
                if (m_sets[m_set].Columns != null)
                    return true;
            return false;
        }

        public override bool Read()
        {
            // A closed reader gives false here, where SqlDataReader throws
            // InvalidOperationException when Read is called after Close.
            if (m_closed || m_set >= m_sets.Count)
                return false;
            if (m_row < Current.Rows.Count)
                m_row++;
            return m_row < Current.Rows.Count;
        }

        public override string GetName(int ordinal)
        {
            return Current.Columns[ordinal];
        }

        public override int GetOrdinal(string name)
        {
            int i = Current.Ordinal(name);
            if (i < 0)
                throw new IndexOutOfRangeException(name);
            return i;
        }

        public override Type GetFieldType(int ordinal)
        {
            return Current.Types[ordinal];
        }

        public override string GetDataTypeName(int ordinal)
        {
            return Current.TypeNames[ordinal];
        }

        public override object GetValue(int ordinal)
        {
            return Row[ordinal];
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal)
        {
            return Row[ordinal] == null || Row[ordinal] is DBNull;
        }

        /// <summary>
        /// These getters convert through Convert, so a bigint value reads through GetInt32 and a
        /// number reads through GetString. SqlDataReader does no such conversion and throws
        /// InvalidCastException when the column's type differs from the getter's.
        /// </summary>
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        /// <summary>
        /// A string column is parsed into a Guid here, where SqlDataReader's GetGuid throws
        /// InvalidCastException for any column that is not uniqueidentifier.
        /// </summary>
        public override Guid GetGuid(int ordinal) { return (Guid)ResultSet.Coerce(GetValue(ordinal), typeof(Guid)); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = (byte[])GetValue(ordinal);
            if (buffer == null)
                return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = GetString(ordinal).ToCharArray();
            if (buffer == null)
                return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        public override DataTable GetSchemaTable()
        {
            // Only three schema columns are filled. SqlDataReader's schema table also holds
            // ColumnSize, NumericPrecision, AllowDBNull, IsKey, BaseTableName and more, so code
            // that reads those finds no such column here.
            var table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            for (int i = 0; i < FieldCount; i++)
                table.Rows.Add(GetName(i), i, GetFieldType(i));
            return table;
        }
    }
}
