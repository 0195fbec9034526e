using System.Data;
using System.Data.OleDb;

namespace Silver.BusinessControllers.Tests.Stubs
{
    public class OleDbStandInTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "oledb-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly OleDbConnection connection;

        public OleDbStandInTests()
        {
            connection = new OleDbConnection("Provider=SQLOLEDB;Data Source=" + file);
            connection.Open();
            Run("CREATE TABLE [Items] ([Id] uniqueidentifier PRIMARY KEY, [Name] nvarchar(50), [Born] datetime, [Active] bit, [Rank] int)");
        }

        public void Dispose()
        {
            connection.Dispose();
            File.Delete(file);
        }

        private int Run(string sql, params object[] values)
        {
            OleDbCommand command = new OleDbCommand(sql, connection);
            foreach (object value in values)
            {
                command.Parameters.AddWithValue("@ignored", value);
            }
            return command.ExecuteNonQuery();
        }

        [Fact]
        public void MarkersBindInOrderOutsideLiteralsNamesAndComments()
        {
            OleDbCommand command = new OleDbCommand("SELECT ? AS [a?], '?''?' AS b /* ? */, ? AS c -- ?\n", connection);
            command.Parameters.AddWithValue("@second", "first");
            command.Parameters.AddWithValue("@first", "second");
            using (OleDbDataReader reader = command.ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal(new object[] { "first", "?'?", "second" }, new[] { reader["a?"], reader["b"], reader["c"] });
            }
        }

        [Fact]
        public void RowsRoundTripWithGuidDateTimeBoolAndNull()
        {
            Guid id = Guid.NewGuid();
            DateTime born = new DateTime(2024, 2, 29, 13, 5, 9, 120);
            Assert.Equal(1, Run("INSERT INTO Items (Id, Name, Born, Active, Rank) VALUES (?, ?, ?, ?, ?)", id, "a?b", born, true, null));

            // A key given as text finds the row that a Guid stored, and a DateTime compares with a DateTime.
            OleDbCommand select = new OleDbCommand("SELECT * FROM Items WHERE Id = ? AND Born = ?", connection);
            select.Parameters.AddWithValue("@id", id.ToString());
            select.Parameters.AddWithValue("@born", born);
            using (OleDbDataReader reader = select.ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal(new object[] { id, "a?b", born, true, DBNull.Value }, Enumerable.Range(0, 5).Select(reader.GetValue));
                Assert.Equal(id, reader.GetGuid(0));
            }

            Assert.Equal(1, Run("UPDATE Items SET Active = ?, Rank = ?, Name = ? WHERE Id = ?", false, 7, null, id));
            OleDbCommand count = new OleDbCommand("SELECT Rank FROM Items WHERE Active = ? AND Name IS NULL", connection);
            count.Parameters.AddWithValue("@active", false);
            Assert.Equal(7, count.ExecuteScalar());

            Assert.Equal(1, Run("DELETE FROM Items WHERE Id = ?", id));
            Assert.Null(count.ExecuteScalar());
        }

        [Fact]
        public void AdapterFillsOnAClosedConnectionWithTypedColumns()
        {
            Guid id = Guid.NewGuid();
            Run("INSERT INTO Items (Id, Name, Active, Rank) VALUES (?, ?, ?, ?)", id, "x", true, 3);
            connection.Close();

            OleDbCommand command = new OleDbCommand("SELECT * FROM Items WHERE Rank = ?", connection);
            command.Parameters.AddWithValue("@rank", 3);
            DataSet ds = new DataSet();
            new OleDbDataAdapter(command).Fill(ds);

            Assert.Equal(ConnectionState.Closed, connection.State);
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(id, (Guid)row["id"]);
            Assert.Equal(3, (int)row["Rank"]);
            Assert.True((bool)row["Active"]);
            Assert.Equal(DBNull.Value, row["Born"]);
        }
    }
}
