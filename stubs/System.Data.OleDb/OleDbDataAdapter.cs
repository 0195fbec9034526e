// Stand-in replacing System.Data.OleDb on this machine (OLE DB works only on Windows): the OleDb
// members the project calls, handing on to SQLite through Microsoft.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb
{
    /// <summary>
    /// Fill(DataSet) and Fill(DataTable) come from DbDataAdapter: they open a closed connection and
    /// close it again, and type the columns as OleDbDataReader.GetFieldType does.
    /// </summary>
    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
