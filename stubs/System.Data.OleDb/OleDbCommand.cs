// Stand-in replacing System.Data.OleDb on this machine (OLE DB works only on Windows): the OleDb
// members the project calls, handing on to SQLite through Microsoft.Data.Sqlite.
using System.Data.Common;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Runs its text on SQLite. OLE DB's positional ? markers become @p0, @p1 ... (outside quoted
    /// text, [bracketed] names and comments) and take the parameters in order, whatever their names.
    /// </summary>
    public sealed class OleDbCommand : DbCommand
    {
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public new OleDbConnection Connection { get; set; }
        public new OleDbParameterCollection Parameters => parameters;

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (OleDbConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new OleDbParameter();

        public new OleDbDataReader ExecuteReader() => (OleDbDataReader)base.ExecuteReader();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand command = ToSqlite();
            return new OleDbDataReader(command.ExecuteReader(behavior), command);
        }

        /// <summary>
        /// The rows that the statement and its triggers changed, as ADO.NET counts them (SQLite's own
        /// count leaves out what a view's INSTEAD OF triggers change).
        /// </summary>
        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                int before = SQLitePCL.raw.sqlite3_total_changes(Connection.Inner.Handle);
                command.ExecuteNonQuery();
                return SQLitePCL.raw.sqlite3_total_changes(Connection.Inner.Handle) - before;
            }
        }

        /// <summary>The first column of the first row, read as the reader reads it; null with no row.</summary>
        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        private SqliteCommand ToSqlite()
        {
            SqliteCommand command = Connection.Inner.CreateCommand();
            command.CommandText = NameMarkers(CommandText);
            command.CommandTimeout = CommandTimeout;
            for (int i = 0; i < parameters.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + i, ToStored(parameters[i].Value));
            }
            return command;
        }

        /// <summary>
        /// Null goes in as NULL and a Guid as its text ("d" format, lower case, as Guid.ToString()
        /// gives it). The driver stores the rest: bool as 0/1, DateTime as "yyyy-MM-dd HH:mm:ss.FFFFFFF".
        /// </summary>
        private static object ToStored(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            return value is Guid guid ? guid.ToString() : value;
        }

        internal static string NameMarkers(string sql)
        {
            StringBuilder text = new StringBuilder(sql.Length + 16);
            int marker = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
                string end = c == '\'' ? "'" : c == '"' ? "\"" : c == '[' ? "]"
                    : c == '-' && next == '-' ? "\n" : c == '/' && next == '*' ? "*/" : null;
                if (end != null)
                {
                    // Skip to the end of the literal, name or comment ('' and ]] escapes come out
                    // as two literals in a row).
                    int stop = sql.IndexOf(end, i + (c == '-' || c == '/' ? 2 : 1), StringComparison.Ordinal);
                    stop = stop < 0 ? sql.Length : stop + end.Length;
                    text.Append(sql, i, stop - i);
                    i = stop - 1;
                }
                else if (c == '?')
                {
                    text.Append("@p").Append(marker++);
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.ToString();
        }
    }
}
