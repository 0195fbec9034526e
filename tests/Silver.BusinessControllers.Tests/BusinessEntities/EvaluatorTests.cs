/*
 * Tests the value, constraint, URL, look-up and security evaluators against real SQL run through
 * the OleDb classes. Each test instance creates a fresh database file with Orders and Countries
 * tables and registers it as OleDB domain "shop" of solution "Shop". It also gives the session an
 * Email and sets Name and Age on the entity. Several tests change the data after a first
 * evaluation, so a second result that stays the same shows it came from a cache. Dispose removes
 * the file.
 */
using System.Data;
using System.Data.OleDb;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Security;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    /// <summary>
    /// The evaluators over the Customer test entity (Name "Ann", Age 40) and a SQLite file that
    /// is the solution's OleDB domain "shop".
    /// </summary>
    public class EvaluatorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test case, so each case gets a database file under
        /// its own name.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "eval-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly BusinessEntity entity = EntityTestModel.Entity(new FakeBusinessObject());

        public EvaluatorTests()
        {
            // Ann's orders total 15 and Bob's total 7. Two countries are in EU and one in NA. The
            // look-up test checks that Region and Secret never appear among the returned columns.
            Run("CREATE TABLE [Orders] ([Customer] nvarchar(50), [Amount] int)",
                "INSERT INTO [Orders] VALUES ('Ann', 10), ('Ann', 5), ('Bob', 7)",
                "CREATE TABLE [Countries] ([Code] nvarchar(2), [Name] nvarchar(50), [Region] nvarchar(10), [Secret] nvarchar(10))",
                "INSERT INTO [Countries] VALUES ('NL', 'Netherlands', 'EU', 'x'), ('BE', 'Belgium', 'EU', 'x'), ('US', 'United States', 'NA', 'x')");
            SilverSolutionConfiguration solution = new SilverSolutionConfiguration { Name = "Shop" };
            // The same connection string serves this domain, the Run helper and the look-up
            // configuration, so all of them reach the same file.
            solution.Domains.OleDB.Add(new SilverSolutionDomainOleDB { Identifier = "shop", ConnectionString = Connection });
            entity.SolutionConfiguration = solution;
            entity.SessionSecurityProperties = new BusinessEntityProperties { new BusinessEntityProperty { Name = "Email", Value = "ann@shop.org" } };
            entity.Property("Name").Value = "Ann";
            entity.Property("Age").Value = 40;
        }

        private string Connection => "Provider=SQLOLEDB;Data Source=" + file;

        public void Dispose()
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(file);
        }

        private void Run(params string[] statements)
        {
            using (OleDbConnection connection = new OleDbConnection(Connection))
            {
                connection.Open();
                // The statements run in order on one open connection, so later statements see the
                // tables that earlier ones created.
                foreach (string sql in statements) new OleDbCommand(sql, connection).ExecuteNonQuery();
            }
        }

        private static T Parse<T>(string xml, Func<XmlNode, T> make)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return make(document.DocumentElement);
        }

        /// <summary>
        /// Every evaluator gets the prefix "P: ", which ExpressionsEvaluateByTheirPrefix expects at
        /// the start of each error message.
        /// </summary>
        private ValueEvaluator Evaluator() => new ValueEvaluator(new ValueEvaluatorContext(entity), "P: ");

        /// <summary>
        /// Each prefix selects a source: Constant:, BusinessEntityProperty:,
        /// BusinessEntity:&lt;base entity&gt;.&lt;property&gt; and SilverSession. A name that is
        /// not found still counts as handled, but it gives a null value and one error. "none" marks
        /// text that no evaluator takes up.
        /// </summary>
        [Theory]
        [InlineData("Constant:True", true, 0)]
        [InlineData("BusinessEntityProperty:Name", "Ann", 0)]
        [InlineData("BusinessEntity:Customers.Age", 40, 0)]
        [InlineData("SilverSession.Email", "ann@shop.org", 0)]
        [InlineData("BusinessEntityProperty:Missing", null, 1)]
        [InlineData("SilverSession.Missing", null, 1)]
        [InlineData("Constant:Tomorrow", null, 1)]
        [InlineData("plain text", "none", 0)]
        public void ExpressionsEvaluateByTheirPrefix(string expression, object value, int errors)
        {
            ValueEvaluator evaluator = Evaluator();
            // The evaluators are tried in order and the first one that applies wins.
            bool applied = evaluator.EvaluateBusinessEntityProperty(expression) || evaluator.EvaluateSecurityProperty(expression) || evaluator.EvaluateConstant(expression);

            // Non-string expected values such as true or 40 turn into null under as string, so
            // they count as applied.
            Assert.Equal(value as string != "none", applied);
            if (applied) Assert.Equal(value, evaluator.Value);
            Assert.Equal(errors, evaluator.Errors.Count);
            Assert.All(evaluator.Errors, e => Assert.StartsWith("P: ", e.Message));
        }

        [Fact]
        public void BasementCallsRunWithParametersAndReuseTheirCachedResult()
        {
            // The first parameter is the literal 12. The second names the Name property, so the
            // query asks whether the orders of the entity's current Name sum to more than 12: for
            // Ann, 10 + 5 = 15 > 12, which is true.
            BasementCallConfiguration call = Parse("<Call name='Big' query='SELECT SUM([Amount]) &gt; ? FROM [Orders] WHERE [Customer] = ?' dataType='boolean'>" +
                                                   "<Parameter value='12'/><Parameter value='Name'/></Call>", n => new BasementCallConfiguration(n));
            ValueEvaluator evaluator = Evaluator();

            Assert.True(evaluator.EvaluateBasementCall(call, "OleDB", "shop"));
            Assert.Empty(evaluator.Errors);
            Assert.True((bool)evaluator.Value);

            // Ann's live total drops to 5, so only a cached result can still answer true.
            Run("DELETE FROM [Orders] WHERE [Amount] = 10");
            ValueEvaluator cached = Evaluator();
            cached.EvaluateBasementCall(call, "OleDB", "shop");
            Assert.True((bool)cached.Value);
            Assert.Single(entity.EntityBasementCallCache);

            // With Name set to Bob the parameters differ, so the query runs again (7 > 12 is
            // false) and the cache gains a second item.
            entity.Property("Name").Value = "Bob";
            ValueEvaluator other = Evaluator();
            other.EvaluateBasementCall(call, "OleDB", "shop");
            Assert.False((bool)other.Value);
            Assert.Equal(2, entity.EntityBasementCallCache.Count);
        }

        /// <summary>
        /// The text before the colon sets the result type. Only functions that read the entity,
        /// whether through BusinessEntityProperty: or a bare property name, are cached on the
        /// entity; the others go to the global cache.
        /// </summary>
        [Theory]
        [InlineData("int:max(BusinessEntityProperty:Age, 18)", 40, true)]
        [InlineData("upper(SilverSession.Email)", "ANN@SHOP.ORG", false)]
        [InlineData("boolean:instr(lower('X-Ann'), Name)", true, true)]
        public void FunctionsRunAsSelectOfTheirArguments(string function, object value, bool readsEntity)
        {
            // A fresh global cache lets Single find exactly the item this call adds.
            entity.GlobalBasementCallCache = new SilverBasementCallCache();
            ValueEvaluator evaluator = Evaluator();
            // Name changes after the evaluator is built, so the value is read at evaluation time:
            // instr('x-ann', 'ann') returns 3, and 3 as a boolean is true.
            entity.Property("Name").Value = "ann";

            Assert.True(evaluator.EvaluateBasementCall(function, "", "shop"));
            Assert.Empty(evaluator.Errors);
            Assert.Equal(value, evaluator.Value);
            Assert.Equal(function, (readsEntity ? entity.EntityBasementCallCache : entity.GlobalBasementCallCache).Single().Query);
        }

        /// <summary>
        /// In every case Value stays null. Plain text does not apply. A query on a missing table
        /// and a value that cannot convert to boolean ("yes") both apply with one error. A function
        /// sent to the unknown domain "elsewhere" applies with one error and leaves an invalid
        /// cache item.
        /// </summary>
        [Theory]
        [InlineData("plain text", null, false, false, 0)]
        [InlineData(null, "SELECT [Nope] FROM [Missing]", true, true, 1)]
        [InlineData(null, "SELECT 'yes'", true, true, 1)]
        [InlineData("count(1)", null, true, false, 1)]
        public void CallsThatDoNotApplyOrFailSayWhy(string function, string query, bool applies, bool valid, int errors)
        {
            BasementCallConfiguration call = query == null ? null : Parse("<Call query=\"" + query + "\" dataType='boolean'/>", n => new BasementCallConfiguration(n));
            ValueEvaluator evaluator = Evaluator();

            bool applied = call != null ? evaluator.EvaluateBasementCall(call, "OleDB", "shop") : evaluator.EvaluateBasementCall(function, "OleDB", "elsewhere");

            Assert.Equal(applies, applied);
            Assert.Equal(errors, evaluator.Errors.Count);
            Assert.Null(evaluator.Value);
            // Where the call applies, the entity cache holds exactly one item, and the row's valid
            // flag says how it must be marked.
            if (applies) Assert.Equal(valid, entity.EntityBasementCallCache.Single().Valid);
        }

        [Theory]
        [InlineData("boolean:instr(SilverSession.Email, 'ann')", true, true)]
        [InlineData("Name", false, null)]
        public void GetValueKeepsTheItemOfTheLastCallFirst(string function, bool valid, object value)
        {
            SilverBasementCallCache cache = new SilverBasementCallCache();
            // This first call leaves an item for the 'zed' query, which evaluates false because
            // instr gives 0.
            cache.GetValue("boolean:instr(SilverSession.Email, 'zed')", null, entity.SessionSecurityProperties, entity, "OleDB", "shop", "Shop");

            object result = cache.GetValue(function, null, entity.SessionSecurityProperties, entity, "OleDB", "shop", "Shop");

            Assert.Equal(value, result);
            SilverBasementCallCacheItem item = cache.Find(p => p.Query == function);
            // A valid second call must sit at index 0, ahead of the 'zed' item. A bare "Name" must
            // give null and no item that is both valid and first.
            Assert.Equal(valid, item != null && item.Valid && item == cache[0]);
        }

        /// <summary>
        /// Age is 40 and the Name constraint always holds, so each row checks only the Age
        /// operator. An empty operator compares for equality. The function value max(40, 50) gives
        /// 50, so EQ fails. A missing property and LIKE both give false along with errors.
        /// </summary>
        [Theory]
        [InlineData("", "40", true)]
        [InlineData("NE", "40", false)]
        [InlineData("GT", "30", true)]
        [InlineData("LE", "30", false)]
        [InlineData("IN", "10, 40", true)]
        [InlineData("NOTIN", "10, 40", false)]
        [InlineData("ISNOTNULL", "", true)]
        [InlineData("EQ", "int:max(BusinessEntityProperty:Age, 50)", false)]
        [InlineData("LT", "BusinessEntityProperty:Missing", false)]
        [InlineData("LIKE", "4%", false)]
        public void ConstraintsCompareAsTheirOperatorSays(string op, string value, bool holds)
        {
            List<SilverExportConstraint> constraints = new List<SilverExportConstraint>
            {
                Parse("<Constraint propertyName='Name' propertyValue='Ann'/>", n => new SilverExportConstraint(n)),
                Parse("<Constraint propertyName='Age' operator='" + op + "' propertyValue='" + value + "' basementDomainIdentifier='shop'/>", n => new SilverExportConstraint(n))
            };
            ConstraintEvaluator evaluator = new ConstraintEvaluator(constraints);

            Assert.Equal(holds, evaluator.Evaluate(entity));
            // Only the LIKE row and the missing-property row may log errors.
            Assert.Equal(op == "LIKE" || value.Contains("Missing"), evaluator.Errors.Count > 0);
        }

        [Fact]
        public void NavigateUrlTakesSourceThenTargetValues()
        {
            // who comes from the source entity, and lit is copied as written. age waits for a
            // target entity. bad names a property that does not exist.
            UrlConstruction url = Parse("<SuccessUrl basePath='/done'><Parameter name='who' value='BusinessEntity:Customers.Name'/>" +
                                        "<Parameter name='lit' value='x'/><Parameter name='age' value='TargetEntity:BusinessEntityProperty:Age'/>" +
                                        "<Parameter name='bad' value='BusinessEntityProperty:Missing'/></SuccessUrl>", n => new UrlConstruction(n));
            NavigateURL navigateURL = new NavigateURL(url);
            entity.Property("Name").Value = "Ann & Bob";

            navigateURL.ApplyBusinessEntity(entity);
            // Values are form-encoded: spaces become + and & becomes %26. Parameters still without
            // a value appear empty.
            Assert.Equal("/done?who=Ann+%26+Bob&lit=x&age=&bad=", navigateURL.Url);
            // Only the missing property fails; the TargetEntity value that is not yet applied is
            // no error.
            Assert.Single(navigateURL.Errors);

            BusinessEntity target = EntityTestModel.Entity(new FakeBusinessObject());
            target.Property("Age").Value = 7;
            navigateURL.ApplyTargetEntity(target);
            // Applying the target fills age and keeps the source values already set.
            Assert.Equal("/done?who=Ann+%26+Bob&lit=x&age=7&bad=", navigateURL.Url);
        }

        /// <summary>
        /// The region filter runs with the given operator. An empty operator matches EU exactly, IN
        /// takes the comma list, and the unknown operator XX fails with an error and no tables. The
        /// expected Belgium-before-Netherlands order differs from insertion order, since NL was
        /// inserted first.
        /// </summary>
        [Theory]
        [InlineData("", "EU", "Belgium,Netherlands")]
        [InlineData("IN", "NA, EU", "Belgium,Netherlands,United States")]
        [InlineData("XX", "EU", null)]
        public void LookUpsReadTheirFieldsWithFiltersAsParameters(string op, string value, string names)
        {
            LookUpConfiguration lookUp = Parse("<LookUp name='Countries' connectionString='" + Connection + "' table='Countries' valueField='Code' textField='Name'/>", n => new LookUpConfiguration(n));
            SilverLookUpFilters filters = new SilverLookUpFilters { new SilverLookUpFilter { PropertyName = "Region", Operator = op, PropertyValue = value } };
            SilverDataObjectCacheController cache = new SilverDataObjectCacheController();
            SilverLookUpDataObject lookUpData = new SilverLookUpDataObject(null, null, cache, null);

            DataSet first = lookUpData.RetrieveDataSet(lookUp, filters);
            // After every country is deleted, the second retrieve must still return the same rows,
            // so it has to come from the cache.
            Run("DELETE FROM [Countries]");
            DataSet second = lookUpData.RetrieveDataSet(lookUp, filters);

            Assert.Equal(names == null, lookUpData.Errors.Count > 0);
            foreach (DataSet dataSet in new[] { first, second })
            {
                if (names == null) Assert.Empty(dataSet.Tables);
                else Assert.Equal(names, string.Join(",", dataSet.Tables["Countries"].Rows.Cast<DataRow>().Select(r => r["Name"])));
            }
            // Only the value and text fields, Code and Name, come back as columns.
            if (names != null) Assert.Equal(new[] { "Code", "Name" }, first.Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Theory]
        [InlineData("ann@shop.org", true)]
        [InlineData("bob@shop.org", false)]
        public void ReadSecurityEvaluatesItsBasementCall(string email, bool allowed)
        {
            XmlDocument document = EntityTestModel.LoadDocument();
            XmlNode entityNode = document.SelectSingleNode("//BusinessEntity");
            entityNode.InnerXml += "<Security><Read identifier='shop'><MethodBasementCall query='SELECT ? = ?' dataType='boolean'>" +
                                   "<Parameter value='SilverSession.Email'/><Parameter value=\"'ann@shop.org'\"/></MethodBasementCall></Read></Security>";
            BusinessEntityConfiguration configuration = new BusinessEntityConfiguration(entityNode);
            entity.Configuration = configuration;
            // Index 0 is the Email property set in the constructor.
            entity.SessionSecurityProperties[0].Value = email;

            Assert.Equal(allowed, entity.ReadPermission());
            BusinessEntitySecurityBase security = new BusinessEntitySecurityBase(null, entity.SessionSecurityProperties) { SolutionConfiguration = entity.SolutionConfiguration };
            // The security object built on its own must agree with ReadPermission: Visible when
            // reading is allowed and Hidden when it is not, with no errors.
            Assert.Equal(allowed ? EntityVisibility.Visible : EntityVisibility.Hidden, security.Evaluate(configuration));
            Assert.Empty(security.Errors);
        }
    }
}
