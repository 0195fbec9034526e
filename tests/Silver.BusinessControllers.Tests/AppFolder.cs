using System.Xml;
using Microsoft.Data.Sqlite;

namespace Silver.BusinessControllers.Tests
{
    /// <summary>
    /// A copy of the shipped application folder (app/) in a new temporary directory, with a SQLite
    /// database made from each script of its sql folder (App_Data/{script name}.db) and the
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
            CopyDirectory(Source, Directory);
            DataDirectory = Path.Combine(Directory, "App_Data");
            foreach (string script in System.IO.Directory.GetFiles(Path.Combine(Directory, "sql"), "*.sql"))
            {
                string database = Path.Combine(DataDirectory, Path.GetFileNameWithoutExtension(script) + ".db");
                using (SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = database }.ConnectionString))
                {
                    connection.Open();
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = File.ReadAllText(script);
                    command.ExecuteNonQuery();
                }
            }
            AppDomain.CurrentDomain.SetData("DataDirectory", DataDirectory);
        }

        /// <summary>
        /// The app folder of the repository, found upwards from the test binaries.
        /// </summary>
        public static string Source
        {
            get
            {
                for (DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
                {
                    string candidate = Path.Combine(directory.FullName, "app");
                    if (File.Exists(Path.Combine(candidate, "SilverApplication.xml"))) return candidate;
                }
                throw new DirectoryNotFoundException("No app folder with SilverApplication.xml above " + AppContext.BaseDirectory);
            }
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
            foreach (string file in System.IO.Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string directory in System.IO.Directory.GetDirectories(source)) CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
        }
    }

    [CollectionDefinition(AppFolder.Collection, DisableParallelization = true)]
    public class AppFolderCollection
    {
    }
}
