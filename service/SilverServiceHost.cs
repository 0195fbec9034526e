/*
 * Opens an application folder once and holds what every request needs from it. The constructor
 * sets DataDirectory, creates any missing database, then loads SilverApplication.xml and builds
 * the configuration and the access-controller, business-controller and translations caches from
 * it. The configuration is also published as the static application configuration. Facade returns
 * a new facade per call, bound to the local central store. ConfigurationDocument loads each
 * solution's controllers document on first use and keeps it.
 */
using System.Xml;
using Microsoft.Data.Sqlite;
using Silver.BusinessControllers;
using Silver.Configuration;

namespace Silver.Service
{
    /// <summary>
    /// The application folder the service opens, loaded once: DataDirectory is set to its
    /// App_Data, a missing database file there is made from its script in sql/ (App_Data/name.db
    /// from sql/name.sql), and the application document, the central controllers
    /// (AccessControllerCache), the solutions' controllers and the translations are loaded.
    /// </summary>
    public class SilverServiceHost
    {
        /// <summary>
        /// Keyed by solution name and filled lazily by ConfigurationDocument.
        /// </summary>
        private readonly Dictionary<string, XmlDocument> configurationDocuments = new Dictionary<string, XmlDocument>();

        public SilverServiceHost(string applicationDirectory)
        {
            ApplicationDirectory = Path.GetFullPath(applicationDirectory);
            string dataDirectory = Path.Combine(ApplicationDirectory, "App_Data");
            // Set before the databases and caches are built, so anything that resolves
            // DataDirectory during construction sees this App_Data folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            // Runs before the application document is loaded, so the caches built below find their
            // database files in place.
            CreateDatabases(Path.Combine(ApplicationDirectory, "sql"), dataDirectory);

            ApplicationDocument = new XmlDocument();
            ApplicationDocument.Load(Path.Combine(ApplicationDirectory, "SilverApplication.xml"));
            ApplicationConfiguration = new SilverApplicationConfiguration(ApplicationDocument, ApplicationDirectory);
            // A static shared by the whole process, so the host built last is the one this
            // property reports.
            SilverApplicationConfiguration.StaticApplicationConfiguration = ApplicationConfiguration;
            AccessControllerCache = new AccessControllerCache(ApplicationConfiguration, ApplicationDirectory);
            BusinessControllerCache = new SilverBusinessControllerCache(ApplicationDirectory);
            TranslationsCache = new SilverTranslationsCache(ApplicationDocument.DocumentElement.GetAttribute("silverTranslationsConnectionString"));
        }

        public string ApplicationDirectory { get; }

        public XmlDocument ApplicationDocument { get; }

        public SilverApplicationConfiguration ApplicationConfiguration { get; }

        public AccessControllerCache AccessControllerCache { get; }

        public SilverBusinessControllerCache BusinessControllerCache { get; }

        public SilverTranslationsCache TranslationsCache { get; }

        /// <summary>
        /// A facade on the central store, which is this machine's database.
        /// </summary>
        public AccessControllerNewFacade Facade()
        {
            // With UsesRemoteCentralDatabase false, SetUserSession does not rebuild a web-service
            // facade for each new session.
            return new AccessControllerNewFacade(AccessControllerCache, ApplicationDocument, ApplicationDirectory) { UsesRemoteCentralDatabase = false };
        }

        /// <summary>
        /// A solution's controllers document (xml/{file} named by the solution), loaded once.
        /// </summary>
        public XmlDocument ConfigurationDocument(SilverSolutionConfiguration solution)
        {
            // The key is the solution name, not the file name. A failed Load throws before Add, so
            // nothing is cached and the next call tries again.
            if (!configurationDocuments.TryGetValue(solution.Name, out XmlDocument document))
            {
                document = new XmlDocument();
                document.Load(Path.Combine(ApplicationDirectory, "xml", solution.BusinessControllersConfigurationFile));
                configurationDocuments.Add(solution.Name, document);
            }
            return document;
        }

        public static string FindAppFolder()
        {
            // The current directory is searched first. Each walk climbs to the root, checking
            // dir/app at every level; from /repo/service/bin it tries /repo/service/bin/app, then
            // /repo/service/app, then /repo/app.
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo directory = new DirectoryInfo(start); directory != null; directory = directory.Parent)
                {
                    string candidate = Path.Combine(directory.FullName, "app");
                    if (File.Exists(Path.Combine(candidate, "SilverApplication.xml"))) return candidate;
                }
            }
            // Reached only when neither walk finds SilverApplication.xml.
            throw new DirectoryNotFoundException("No app folder with SilverApplication.xml; set AppFolder.");
        }

        /// <summary>
        /// Makes each missing database of the data directory from its script (name.db from name.sql).
        /// </summary>
        public static void CreateDatabases(string scriptDirectory, string dataDirectory)
        {
            // Without a script folder, no database is created.
            if (!Directory.Exists(scriptDirectory)) return;
            foreach (string script in Directory.GetFiles(scriptDirectory, "*.sql"))
            {
                string database = Path.Combine(dataDirectory, Path.GetFileNameWithoutExtension(script) + ".db");
                // A database that already exists is left as it is, so each script runs only when
                // its database file is first made.
                if (File.Exists(database)) continue;
                // Opening a SQLite connection to a file that does not exist creates the empty
                // database file.
                using (SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = database }.ConnectionString))
                {
                    connection.Open();
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // The whole script is one command; Microsoft.Data.Sqlite runs each of its
                        // statements in turn.
                        command.CommandText = File.ReadAllText(script);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
