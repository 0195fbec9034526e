// Stand-in replacing System.Data.OleDb on this machine (OLE DB works only on Windows): the OleDb
// members the project calls, handing on to SQLite through Microsoft.Data.Sqlite.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// An OLE DB connection string opens the SQLite file named by its Data Source; the Provider key
    /// is dropped. ConnectionString gives back the string as it was set.
    /// </summary>
    public sealed class OleDbConnection : DbConnection
    {
        private string connectionString = "";

        internal SqliteConnection Inner { get; } = new SqliteConnection();

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                builder.Remove("Provider");
                Inner.ConnectionString = builder.ConnectionString;
                connectionString = value ?? "";
            }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();

        protected override DbCommand CreateDbCommand() => new OleDbCommand("", this);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("The OleDb stand-in has no transactions: nothing in the project begins one.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
