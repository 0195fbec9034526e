// Stand-in replacing System.Data.OleDb on this machine (OLE DB works only on Windows): the OleDb
// members the project calls, handing on to SQLite through Microsoft.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Reads SQLite rows as the SQL Server types that the columns declare: int gives Int32, bit
    /// gives bool, uniqueidentifier gives Guid (stored as text), datetime gives DateTime (stored as
    /// ISO text), and so on. A column with no such declared type (an expression, a blob) gives the
    /// stored value as it is: Int64, Double, String or byte[].
    /// </summary>
    public sealed class OleDbDataReader : DbDataReader
    {
        private static readonly Dictionary<string, Type> declaredTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", typeof(int) }, { "integer", typeof(int) }, { "smallint", typeof(short) }, { "tinyint", typeof(byte) },
            { "bigint", typeof(long) }, { "bit", typeof(bool) }, { "boolean", typeof(bool) },
            { "uniqueidentifier", typeof(Guid) }, { "datetime", typeof(DateTime) }, { "datetime2", typeof(DateTime) },
            { "date", typeof(DateTime) }, { "smalldatetime", typeof(DateTime) }, { "decimal", typeof(decimal) },
            { "numeric", typeof(decimal) }, { "money", typeof(decimal) }, { "float", typeof(double) }, { "real", typeof(double) },
            { "char", typeof(string) }, { "nchar", typeof(string) }, { "varchar", typeof(string) }, { "nvarchar", typeof(string) },
            { "text", typeof(string) }, { "ntext", typeof(string) }, { "xml", typeof(string) }
        };

        private readonly SqliteDataReader inner;
        private readonly SqliteCommand command;

        internal OleDbDataReader(SqliteDataReader inner, SqliteCommand command)
        {
            this.inner = inner;
            this.command = command;
        }

        public override int Depth => 0;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override Type GetFieldType(int ordinal)
        {
            string name = inner.GetDataTypeName(ordinal);
            int cut = name.IndexOfAny(new[] { '(', ' ' });
            return declaredTypes.TryGetValue(cut < 0 ? name : name.Substring(0, cut), out Type type) ? type : typeof(object);
        }

        public override object GetValue(int ordinal)
        {
            Type type = GetFieldType(ordinal);
            if (inner.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }
            if (type == typeof(Guid))
            {
                return inner.GetGuid(ordinal);
            }
            if (type == typeof(bool))
            {
                return inner.GetBoolean(ordinal);
            }
            if (type == typeof(DateTime))
            {
                return inner.GetDateTime(ordinal);
            }
            object value = inner.GetValue(ordinal);
            return type == typeof(object) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();

        public override void Close()
        {
            inner.Close();
            // The real OleDbDataReader's Close leaves the OleDbCommand that created it undisposed.
            // This stub disposes its SqliteCommand along with the reader.
            command.Dispose();
        }
    }
}
