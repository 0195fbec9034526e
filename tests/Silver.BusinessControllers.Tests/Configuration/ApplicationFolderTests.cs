using System.Data.OleDb;
using System.Xml;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.Configuration
{
    [Collection(AppFolder.Collection)]
    public class ApplicationFolderTests
    {
        /// <summary>
        /// Maps declared column types and property data types to one family so that synonyms match:
        /// nvarchar and string both give string. A type absent from the map throws
        /// KeyNotFoundException at the comparison.
        /// </summary>
        private static readonly Dictionary<string, string> Families = new Dictionary<string, string>
        {
            { "guid", "guid" }, { "uniqueidentifier", "guid" }, { "int", "int" }, { "integer", "int" }, { "datetime", "datetime" },
            { "double", "double" }, { "float", "double" }, { "binary", "binary" }, { "varbinary", "binary" }, { "string", "string" }, { "nvarchar", "string" }
        };

        /// <summary>
        /// Every controller of App_Data/EssenceCore.xml and of the sample solution's document parses,
        /// and each base entity (but those of an OData service) and look-up names a table of the database its domain opens, with a
        /// column of a matching type for each property.
        /// </summary>
        [Fact]
        public void ShippedControllersMatchTheDatabaseSchemas()
        {
            using AppFolder app = new AppFolder();
            XmlDocument applicationDocument = app.ApplicationDocument;
            SilverApplicationConfiguration application = new SilverApplicationConfiguration(applicationDocument, app.Directory);
            SilverSolutionConfiguration sample = application.Solutions.Single(s => s.Name == "Sample");
            Dictionary<string, string> domains = sample.Domains.OleDB.ToDictionary(d => d.Identifier, d => d.ConnectionString);
            // The user database becomes reachable by its identifier, like any OleDB domain of the
            // solution.
            domains[application.UserDatabaseIdentifier] = application.UserDatabaseConnectionString;
            List<string> problems = new List<string>();
            int controllers = 0;

            // The core document belongs to no solution, so it is parsed with an empty solution
            // name.
            foreach ((XmlDocument document, string solution) in new[] { (app.EssenceCoreDocument, ""), (app.ConfigurationDocument(sample.BusinessControllersConfigurationFile), sample.Name) })
            {
                foreach (XmlNode name in document.SelectNodes("/*/BusinessControllers/BusinessController/@name"))
                {
                    BusinessControllerConfiguration controller = new BusinessControllerConfiguration(name.Value, app.Directory, document, solution, applicationDocument, null);
                    Assert.NotNull(controller.Name);
                    controllers++;
                    // Each entity's linked lists plus the main list; a list whose base names no
                    // business entity yields a null entity configuration, which is reported below.
                    IEnumerable<SilverBusinessEntityListConfiguration> lists = controller.Entities.SelectMany(e => e.SilverBusinessEntityConfiguration.LinkedLists).Append(controller.MainListConfiguration);
                    IEnumerable<BusinessEntityConfiguration> entities = controller.Entities.Select(e => e.SilverBusinessEntityConfiguration.Base).Concat(lists.Select(l => l.Base?.EntityConfiguration));
                    foreach (BusinessEntityConfiguration entity in entities)
                    {
                        if (entity == null)
                        {
                            problems.Add(controller.Name + ": an entity or list names no business entity of the document");
                            continue;
                        }
                        foreach (BaseEntityConfiguration table in entity.BaseEntityMappings.Select(m => m.BaseEntity).Where(t => t.Domain != "OData"))
                        {
                            // OleDB tables use the solution's domain connection. Other domains
                            // take the ESE repository connection of the controller's business
                            // object with the same name and domain. An unknown identifier or
                            // business object yields null, which Columns turns into an empty
                            // table.
                            string connection = table.Domain == "OleDB"
                                ? domains.GetValueOrDefault(table.DomainIdentifier)
                                : controller.BusinessObjects.Find(b => b.Name == table.BusinessObjectName && b.Domain == table.Domain)?.Domains.ESERepository.OleDBConnectionString;
                            Dictionary<string, string> columns = Columns(connection, table.Name);
                            // A missing table is reported once here and then again once per
                            // property as a missing column.
                            if (columns.Count == 0) problems.Add(entity.Name + ": no table " + table.Name);
                            foreach (BaseEntityPropertyMapping property in table.PropertyMappings)
                            {
                                string type = columns.GetValueOrDefault(property.BaseEntityPropertyName);
                                // A missing column is reported; an empty declared type, which
                                // SQLite allows, skips the family comparison.
                                if (type == null) problems.Add(entity.Name + ": no column " + table.Name + "." + property.BaseEntityPropertyName);
                                else if (type.Length > 0 && Families[type] != Families[property.DataType]) problems.Add(entity.Name + ": " + table.Name + "." + property.BaseEntityPropertyName + " is " + type);
                                LookUpConfiguration lookUp = property.InputControl.LookUp;
                                // The look-up's value and text fields must both be columns of its
                                // table, read in the look-up's own domain.
                                if (lookUp != null && !new[] { lookUp.Domains.OleDB.ValueField, lookUp.Domains.OleDB.TextField }.All(Columns(domains.GetValueOrDefault(lookUp.DomainIdentifier), lookUp.Domains.OleDB.Table).ContainsKey))
                                {
                                    problems.Add("look-up " + lookUp.Name + " names no table or columns of its domain");
                                }
                            }
                        }
                    }
                }
            }

            // All problems are gathered first so that one run reports every mismatch at once.
            Assert.Empty(problems);
            // Guards against the loops finding no controllers and passing with an empty problem
            // list.
            Assert.True(controllers > 50, controllers + " controllers");
        }

        /// <summary>
        /// The columns of a table (or view) and their declared types, lower case without a size.
        /// </summary>
        private static Dictionary<string, string> Columns(string connectionString, string table)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();
            // No connection means no columns, which the caller reports as a missing table.
            if (connectionString == null) return columns;
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                using (OleDbDataReader reader = new OleDbCommand("PRAGMA table_info([" + table + "])", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Size and case are dropped, so NVARCHAR(255) becomes nvarchar.
                        columns[reader["name"].ToString()] = reader["type"].ToString().Split('(')[0].ToLowerInvariant();
                    }
                }
            }
            return columns;
        }
    }
}
