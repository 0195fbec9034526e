/*
 * Tests SilverOleDBBusinessObject against a new database file in the temp folder; each test gets
 * its own class instance and so its own file, which Dispose deletes. The constructor creates the
 * Customers and Countries tables, registers the connection string under the solution domain Shop,
 * and builds the one business object that every helper and test shares. Entity builds a
 * BusinessEntity from the Document configuration and wires in lookups, the solution and that
 * business object. Customer and Country insert records through Create and return what the insert
 * filled in.
 */
using System.Data.OleDb;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    public class OleDBBusinessObjectTests : IDisposable
    {
        /// <summary>
        /// Customers.CountryID is a lookup that resolves against Countries, showing its Name as
        /// text. Both base entities use domain identifier Shop, which matches the domain the
        /// solution registers.
        /// </summary>
        private const string Document =
            "<Configuration><LookUps><LookUp name='Country' table='Countries' valueField='CountryID' textField='Name'/></LookUps>" +
            "<BusinessEntities><BusinessEntity name='Customer'>" +
            "<BaseEntity name='Customers' businessObject='db' domainIdentifier='Shop'>" +
            "<Property name='CustomerID' dataType='guid' primaryKey='true'/><Property name='Name' keepUnique='true'/>" +
            "<Property name='Age' dataType='int'/><Property name='CountryID' dataType='int' lookUp='Country'/>" +
            "</BaseEntity></BusinessEntity>" +
            "<BusinessEntity name='Country'><BaseEntity name='Countries' businessObject='db' domainIdentifier='Shop'>" +
            "<Property name='CountryID' dataType='int' primaryKey='true'/><Property name='Name'/>" +
            "</BaseEntity></BusinessEntity></BusinessEntities></Configuration>";

        /// <summary>
        /// A GUID in the file name keeps each test's rows apart from every other test's.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "bo-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly XmlDocument document = new XmlDocument();
        private readonly SilverSolutionConfiguration solution = new SilverSolutionConfiguration { Name = "Shop" };
        private readonly SilverOleDBBusinessObject businessObject;

        public OleDBBusinessObjectTests()
        {
            using (OleDbConnection connection = new OleDbConnection(ConnectionString))
            {
                connection.Open();
                // Countries uses an autoincrement key, so the first two countries get 1 and 2. The
                // UNIQUE constraint on Name lets the database itself reject duplicate names.
                new OleDbCommand("CREATE TABLE [Customers] ([CustomerID] uniqueidentifier PRIMARY KEY, [Name] nvarchar(50) UNIQUE, [Age] int, [CountryID] int);" +
                                 "CREATE TABLE [Countries] ([CountryID] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] nvarchar(50))", connection).ExecuteNonQuery();
            }
            document.LoadXml(Document);
            // Base entities whose domain identifier is Shop resolve their connection through this
            // solution entry.
            solution.Domains.OleDB.Add(new SilverSolutionDomainOleDB { Identifier = "Shop", ConnectionString = ConnectionString });
            XmlDocument bo = new XmlDocument();
            bo.LoadXml("<BusinessObject name='db' domain='OleDB' oleDBConnectionString='" + ConnectionString + "'/>");
            businessObject = new SilverOleDBBusinessObject(new BusinessObjectConfiguration(bo.DocumentElement), null, null);
        }

        private string ConnectionString => "Provider=SQLOLEDB;Data Source=" + file;

        public void Dispose()
        {
            File.Delete(file);
        }

        private BusinessEntity Entity(string name)
        {
            // The XPath picks the BusinessEntity element by its name attribute, which only the
            // tests supply.
            BusinessEntity entity = BusinessEntity.Create(new BusinessEntityConfiguration(document.SelectSingleNode("//BusinessEntity[@name='" + name + "']")));
            // Each lookup property gets an InputLookUp built from its configuration. Retrieve
            // needs this to fill LookUpValue and LookUpCodeValue, as the checks after reading a
            // customer show.
            foreach (BaseEntityProperty property in entity.MainBaseEntity.Properties.Where(p => p.Mapping.InputControl.LookUp != null))
            {
                property.InputLookUp = new BaseEntityPropertyLookUp { Configuration = property.Mapping.InputControl.LookUp };
            }
            entity.SolutionConfiguration = solution;
            entity.BusinessObjects = new SilverBusinessObjects { businessObject };
            return entity;
        }

        private BusinessEntity Customer(string name, int age, int? country = null)
        {
            BusinessEntity customer = Entity("Customer");
            customer.Fetch("", null);
            customer.Property("Name").Value = name;
            customer.Property("Age").Value = age;
            customer.Property("CountryID").Value = country;
            // Create writes the generated CustomerID back into the entity, which the tests then
            // read as the key.
            Assert.True(businessObject.Create(customer.MainBaseEntity, customer), string.Join("; ", businessObject.Errors));
            return customer;
        }

        private int Country(string name)
        {
            BusinessEntity country = Entity("Country");
            country.Property("Name").Value = name;
            Assert.True(businessObject.Create(country.MainBaseEntity, country));
            // The cast works because Create fills the autoincrement key as an int.
            return (int)country.Property("CountryID").Value;
        }

        [Fact]
        public void RecordsAreCreatedReadUpdatedCountedAndDeleted()
        {
            Assert.Equal((1, 2), (Country("Belgium"), Country("Chile")));
            string key = Customer("Ann", 30, 2).Property("CustomerID").ValueToString;

            BusinessEntity read = Entity("Customer");
            read.Fetch(key, null);
            // LookUpValue holds the country's text, Chile, and LookUpCodeValue holds its key, 2.
            Assert.Equal(("Ann", (object)30, (object)"Chile", (object)2), (read.Property("Name").ValueToString, read.Property("Age").Value,
                         read.MainBaseEntity.Properties[3].LookUpValue, read.MainBaseEntity.Properties[3].LookUpCodeValue));

            read.Property("Age").Value = 31;
            // Setting null and updating clears the stored column, which the check after the next
            // Fetch confirms.
            read.Property("CountryID").Value = null;
            Assert.True(businessObject.Update(read.MainBaseEntity, read, false));
            read.Fetch(key, null);
            Assert.Equal((object)31, read.Property("Age").Value);
            Assert.Null(read.Property("CountryID").Value);

            // Only Name is set, so Count filters on Name alone.
            IBaseEntity byName = Entity("Customer").MainBaseEntity;
            byName.Properties[1].Value = "Ann";
            Assert.Equal(1, businessObject.Count(byName));
            Assert.True(businessObject.Delete(read.MainBaseEntity));
            Assert.Equal(0, businessObject.Count(byName));
            read.Fetch(key, null);
            // Fetching a key that no longer exists leaves the key property null, and no error is
            // raised.
            Assert.Null(read.Property("CustomerID").Value);
            Assert.Empty(businessObject.Errors);
        }

        [Theory]
        [InlineData("Age", "GE", "30", null, null, "Cid,Dan,Eve,Fay", 2)]
        [InlineData("Age", "", "20", null, "40", "Bob,Cid,Dan", 2)]
        [InlineData("Name", "", "*a*", null, null, "Fay,Dan,Ann", 0)]
        [InlineData("CountryID", "ISNULL", null, null, null, "Bob,Dan,Fay", 0)]
        [InlineData("Age", "NOTIN", null, "20, 30, 99", null, "Ann,Dan,Eve,Fay", 1)]
        [InlineData("CountryID", "IN", "", "", "Country", "Ann,Cid,Eve", 0)]
        public void APageOfASearchComesOrderedWithTheTotalCount(string field, string op, string value, string inValues, string extra, string expected, int start)
        {
            Country("Belgium");
            Country("Chile");
            string[] names = { "Ann", "Bob", "Cid", "Dan", "Eve", "Fay" };
            // The expression i % 2 == 0 ? 1 + i / 2 % 2 : null gives i = 0, 2 and 4 the countries
            // 1, 2 and 1, and leaves every odd i without a country.
            for (int i = 0; i < names.Length; i++) Customer(names[i], 10 + 10 * i, i % 2 == 0 ? 1 + i / 2 % 2 : null);
            BusinessEntity search = Entity("Customer");
            BaseEntityProperty searched = search.MainBaseEntity.Properties.Find(p => p.Name == field);
            BusinessEntityListQuery query = new BusinessEntityListQuery
            {
                BaseEntity = search.MainBaseEntity, SearchEntity = search, StartRowIndex = start, PageSize = 3,
                OrderField = search.MainBaseEntity.Properties[field == "Name" ? 1 : 2], OrderDescending = field == "Name"
            };
            bool isLookUp = extra == "Country";
            // The text value is converted to the property's data type first. For a lookup search
            // the extra value goes in the last argument; otherwise it is the second bound of a
            // range.
            query.Conditions.Add(BusinessEntitySearchCondition.Create(searched, op, BaseEntityProperty.ConvertValue(value, searched.Mapping.DataType), isLookUp ? null : extra, inValues, isLookUp ? extra : ""));

            Assert.True(businessObject.RetrieveList(query), string.Join("; ", businessObject.Errors));

            string[] all = expected.Split(',');
            // The expected list holds every match in order, so the page is that list skipped by
            // start and cut to the page size of 3, while SelectCount must equal the full length.
            Assert.Equal(all.Skip(start).Take(3), query.Rows.Select(r => r.Properties[1].ValueToString));
            Assert.Equal(all.Length, query.SelectCount);
            Assert.EndsWith("LIMIT ? OFFSET ?", query.SqlStatement);
            // Every row that has a country must come back with its lookup text filled.
            Assert.All(query.Rows.Where(r => r.Properties[3].Value != null), r => Assert.NotNull(r.Properties[3].LookUpValue));
        }

        [Fact]
        public void AListReadsThroughTheEntityListWithPagingAndLeavesOutExcludedFields()
        {
            // The ages are 20 to 24, so GT 21 matches C2, C3 and C4.
            for (int i = 0; i < 5; i++) Customer("C" + i, 20 + i);
            SilverBusinessEntity search = new SilverBusinessEntity { Data = Entity("Customer") };
            search.Data.Property("Age").Value = 21;
            search.Data.Property("Age").SearchOperator = "GT";
            SilverBusinessEntityList list = new SilverBusinessEntityList { Base = new BusinessEntityList(search.Data.Configuration) };
            list.InstanceExcludeProperties = new SilverBusinessEntityListExcludeProperties { "Age" };

            // With 3 matches and pages of 2 there are 2 pages, and the second page (index 1) holds
            // a single row.
            list.GetEntities(search, search.Data.BusinessObjects, 2, 2);

            Assert.Empty(list.Errors);
            Assert.Equal((3, 2, 1), (list.Base.SelectCount, list.Base.PageCount, list.Base.PageIndex));
            Assert.Single(list);
            Assert.All(list, e => Assert.Null(e.Data.Property("Age").Value));
            // The excluded field is left out of the generated column list entirely, not just
            // blanked in the results.
            Assert.DoesNotContain("[Age],", list.Base.SqlStatement);
        }

        [Theory]
        [InlineData("solution")]
        [InlineData("entity")]
        [InlineData("connection")]
        [InlineData("repository")]
        [InlineData("none")]
        public void TheConnectionComesFromTheBaseEntityItsConfigurationOrTheSolution(string source)
        {
            BusinessEntity customer = Entity("Customer");
            BaseEntityConfiguration stored = customer.MainBaseEntity.Configuration.BaseEntity;
            // Every source except solution points the base entity at an identifier, Elsewhere,
            // that the solution does not register, so the connection must come from somewhere
            // else.
            if (source != "solution") stored.DomainIdentifier = "Elsewhere";
            if (source == "entity") stored.Domains.OleDB.ConnectionString = ConnectionString;
            SilverOleDBBusinessObject used = businessObject;
            if (source == "connection") customer.MainBaseEntity.Domains.OleDB = new BaseEntityDomainOleDB { Connection = new OleDbConnection(ConnectionString) };
            // The repository business object is built from the same configuration and succeeds
            // even though nothing else supplies a connection.
            if (source == "repository") used = new SilverESERepositoryBusinessObject(businessObject.Configuration);
            customer.Property("Name").Value = "Ann";

            Assert.Equal(source != "none", used.Create(customer.MainBaseEntity, customer));
            // With no source at all Create fails, reporting one error that names the unresolved
            // identifier.
            if (source == "none") Assert.Contains("no OleDB connection (domain identifier [Elsewhere])", Assert.Single(used.Errors).Message);
        }

        [Theory]
        [InlineData("retrieve", "Retrieve [Customers]: missing key value [CustomerID]")]
        [InlineData("update", "Update [Customers]: missing key value [CustomerID]")]
        [InlineData("delete", "Delete [Customers]: no record with key [CustomerID]")]
        [InlineData("duplicate", "Create [Customers]: duplicate record, ")]
        [InlineData("validate", "Validate [Customers]: duplicate record, [Name] = Ann exists")]
        [InlineData("column", "Retrieve [Customers]: ")]
        public void FailuresReturnFalseWithAClearError(string failure, string message)
        {
            // One customer named Ann is stored first, which gives the duplicate and validate cases
            // something to collide with.
            string key = Customer("Ann", 30).Property("CustomerID").ValueToString;
            BusinessEntity other = Entity("Customer");
            IBaseEntity main = other.MainBaseEntity;
            bool done;
            switch (failure)
            {
                // The entity has no key set, so Retrieve and Update fail before they reach the
                // database.
                case "retrieve": done = businessObject.Retrieve(main, other, null) != null; break;
                case "update": done = businessObject.Update(main, other, false); break;
                case "delete":
                    main.Properties[0].Value = Guid.NewGuid();
                    done = businessObject.Delete(main);
                    break;
                case "column":
                    main.Properties[0].Value = key;
                    // Remapping Age to a column that does not exist makes the database reject the
                    // query, and its message is passed through in the error.
                    main.Properties[2].Mapping.BaseEntityPropertyName = "Years";
                    done = businessObject.Retrieve(main, other, null) != null;
                    Assert.Contains("no such column: Years", businessObject.Errors[0].Message);
                    break;
                default:
                    main.Properties[0].Value = Guid.NewGuid();
                    main.Properties[1].Value = "Ann";
                    BaseEntityProperties unique = new BaseEntityProperties { main.Properties[1] };
                    done = failure == "validate" ? businessObject.Validate(main, unique, "create") : businessObject.Create(main, other);
                    // With Ann's real key, update-mode validation treats the match as the record
                    // itself and passes without adding an error.
                    main.Properties[0].Value = key;
                    Assert.True(businessObject.Validate(main, unique, "update"));
                    break;
            }

            Assert.False(done);
            // Each failure must leave exactly one error, so no step reports the same failure
            // twice.
            Assert.StartsWith(message, Assert.Single(businessObject.Errors).Message);
        }
    }
}
