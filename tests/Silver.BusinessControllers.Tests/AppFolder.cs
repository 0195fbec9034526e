using System.Data.OleDb;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace Silver.BusinessControllers.Tests
{
    /// <summary>
    /// A copy of the shipped application folder (app/, found as the service finds it) in a new
    /// temporary directory, with a SQLite database made from each script of its sql folder
    /// (App_Data/{script name}.db, made as the service makes them) and the
    /// process's DataDirectory set to that App_Data, which the shipped connection strings name.
    /// DataDirectory belongs to the whole process: tests that use an AppFolder go in the
    /// collection named Collection, which runs alone.
    /// </summary>
    public sealed class AppFolder : IDisposable
    {
        public const string Collection = "AppFolder";

        public AppFolder()
        {
            Directory = Path.Combine(Path.GetTempPath(), "silver-app-" + Guid.NewGuid().ToString("N"));
            CopyDirectory(Silver.Service.SilverServiceHost.FindAppFolder(), Directory);
            DataDirectory = Path.Combine(Directory, "App_Data");
            Silver.Service.SilverServiceHost.CreateDatabases(Path.Combine(Directory, "sql"), DataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", DataDirectory);
        }

        /// <summary>
        /// The application directory (the copy).
        /// </summary>
        public string Directory { get; }

        public string DataDirectory { get; }

        public XmlDocument ApplicationDocument
        {
            get { return Load("SilverApplication.xml"); }
        }

        public XmlDocument EssenceCoreDocument
        {
            get { return Load(Path.Combine("App_Data", "EssenceCore.xml")); }
        }

        /// <summary>
        /// A solution's configuration document, xml/{file}.
        /// </summary>
        public XmlDocument ConfigurationDocument(string file)
        {
            return Load(Path.Combine("xml", file));
        }

        /// <summary>
        /// The rows a query gives on the database App_Data/{database}.db.
        /// </summary>
        public List<object[]> Rows(string database, string sql)
        {
            List<object[]> rows = new List<object[]>();
            using OleDbConnection connection = new OleDbConnection("Data Source=" + Path.Combine(DataDirectory, database + ".db"));
            connection.Open();
            using OleDbDataReader reader = new OleDbCommand(sql, connection).ExecuteReader();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            System.IO.Directory.Delete(Directory, true);
        }

        private XmlDocument Load(string relativePath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(Directory, relativePath));
            return document;
        }

        private static void CopyDirectory(string source, string target)
        {
            System.IO.Directory.CreateDirectory(target);
            // Databases a run of the service or the example left in app/App_Data are not copied: each copy makes its own.
            foreach (string file in System.IO.Directory.GetFiles(source).Where(f => Path.GetExtension(f) != ".db")) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string directory in System.IO.Directory.GetDirectories(source)) CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
        }
    }

    [CollectionDefinition(AppFolder.Collection, DisableParallelization = true)]
    public class AppFolderCollection
    {
    }
}
