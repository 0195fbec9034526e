/*
 * Runs the controller's jobs end to end on a fresh copy of the sample solution in each test. Each
 * test first edits the in-memory configuration document or the databases. It then takes
 * controllers from SampleSolution and creates records through them. Outcomes are checked by
 * reading back through a new controller or by querying a database with Rows. A new controller is
 * taken for nearly every step, so errors and bound data from one step do not carry into the next.
 * Scalar and CrudLog read counts and the central action log straight from the databases.
 */
using System.Xml;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers.Tests.Controllers
{
    /// <summary>
    /// The business controller's jobs on the sample solution, with controllers made the way
    /// SilverBusinessControllerCache makes them.
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class ControllerJobsTests
    {
        [Fact]
        public void J1_DescribesTheConfiguredEntitiesAndLists()
        {
            using SampleSolution sample = new SampleSolution();
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//Property[@name='Email']")).SetAttribute("entryHelper", "name@example.com");
            // The Get* calls are handed the application directory, so the edited document is
            // written to its xml folder for them to find.
            sample.ConfigurationDocument.Save(Path.Combine(sample.App.Directory, "xml", sample.Solution.BusinessControllersConfigurationFile));
            SilverBusinessController controller = sample.Controller("Customer");

            XmlDocument entities = controller.GetAvailableBusinessEntities(sample.App.Directory);
            XmlDocument lists = controller.GetAvailableBusinessEntityLists(sample.App.Directory);
            XmlDocument customer = controller.GetBusinessEntityConfiguration(sample.App.Directory, "Customer");
            // CustomerOrders is described through its list configuration, whose text must mention
            // the Order entity.
            XmlDocument orders = controller.GetBusinessEntityListConfiguration(sample.App.Directory, "CustomerOrders");

            Assert.Empty(controller.Errors);
            // The count attribute must agree with the number of BusinessEntity children, six in
            // the sample.
            Assert.Equal("6", entities.SelectSingleNode("//AvailableBusinessEntities/@count").Value);
            Assert.Equal(6, entities.SelectNodes("//AvailableBusinessEntities/BusinessEntity").Count);
            Assert.NotNull(lists.SelectSingleNode("//BusinessEntityList[@name='CustomerOrders']"));
            Assert.Equal("name@example.com", customer.SelectSingleNode("//Property[@name='Email']/@entryHelper").Value);
            Assert.Contains("Order", orders.OuterXml);
        }

        [Fact]
        public void J2_BuildsAControllerFromTheSolutionConfiguration()
        {
            using SampleSolution sample = new SampleSolution();

            SilverBusinessController controller = sample.Controller("Customer");
            // The factory creates another controller of the same solution by name.
            SilverBusinessController sibling = controller.BusinessControllerFactory.Create("Order");

            Assert.Empty(controller.Errors);
            Assert.Equal("Customer", controller.MainBusinessEntity.Configuration.Name);
            Assert.Equal("CustomerOrders", controller.MainBusinessEntity.LinkedLists[0].Configuration.Name);
            Assert.Contains(controller.BusinessObjects, o => o is SilverESERepositoryBusinessObject);
            Assert.Equal("Order", sibling.MainBusinessEntity.Configuration.Name);
            // An unknown controller name yields null rather than an error.
            Assert.Null(sample.Controller("NoSuchController"));
            SilverBusinessEntity other = sample.Controller("Customer").MainBusinessEntity;
            // The main entity can be replaced with one taken from another controller, and the
            // getter then returns that very object.
            controller.MainBusinessEntity = other;
            Assert.Same(other, controller.MainBusinessEntity);
        }

        [Fact]
        public void J3_CreatesAnEntityWithItsTriggerAndCrudLog()
        {
            using SampleSolution sample = new SampleSolution();
            SilverBusinessController controller = sample.Controller("Customer");

            IBusinessEntity ann = sample.Create(controller, ("Name", "Ann"), ("Status", "NEW"));

            // The creation trigger runs the extended method WelcomeCustomer on the record read back.
            Assert.Equal("1", ann.Property("Welcomed").ValueToString);
            // Status holds the code NEW, while LookUpValue gives that code's text from the
            // look-up.
            Assert.Equal("New", ann.Property("Status").Base.LookUpValue);
            // The central action log holds one row per CRUD action, C for a create, followed by
            // the record key.
            Assert.Contains(CrudLog(sample), l => l == "C " + ann.KeyProperty.ValueToString);
        }

        [Fact]
        public void J3_RefusesADuplicateARecordThatFailsValidationAndOneARuleRefuses()
        {
            using SampleSolution sample = new SampleSolution();
            sample.Create(sample.Controller("Customer"), ("Name", "Ann"));

            SilverBusinessController duplicate = sample.Controller("Customer");
            // InstantiateBusinessEntity makes a new entity for the main configuration, which is
            // given the same name as the stored customer.
            IBusinessEntity again = duplicate.InstantiateBusinessEntity(duplicate.MainBusinessEntity.Configuration.Base, true);
            again.Property("Name").Value = "Ann";
            // Validation alone refuses the duplicate, and the full Create refuses it as well.
            Assert.False(duplicate.ValidateCreate(again));
            Assert.False(duplicate.Create(again));

            SilverBusinessController order = sample.Controller("Order");
            // X-1 fails a validation rule whose message is checked below.
            Assert.False(order.Create(SampleSolution.New(order, ("OrderNumber", "X-1"))));
            Assert.Contains(order.Errors, e => e.Message == "An order number starts with O-");

            // A fresh controller keeps the previous refusal's errors out of this check.
            SilverBusinessController reserved = sample.Controller("Order");
            Assert.False(reserved.Create(SampleSolution.New(reserved, ("OrderNumber", "O-0"))));
            Assert.Contains(reserved.Errors, e => e.Message == "The order number O-0 is reserved");
            // Neither order reached the database.
            Assert.Equal(0, sample.Controller("Order").Count());
        }

        [Fact]
        public void J3_StoresEachComposition()
        {
            using SampleSolution sample = new SampleSolution();

            // An order keeps its address in linked tables and an employee keeps Skills in a
            // repository domain, as J6 and J16 show; each is read back through a new controller.
            IBusinessEntity order = sample.Create(sample.Controller("Order"), ("OrderNumber", "O-1"), ("Street", "Main 1"), ("City", "Gent"));
            IBusinessEntity employee = sample.Create(sample.Controller("Employee"), ("Name", "Eve"), ("Skills", "C#"));

            SilverBusinessController orders = sample.Controller("Order");
            orders.DataBind(order.KeyProperty.ValueToString);
            Assert.Equal("Gent", orders.MainBusinessEntity.Data.Property("City").ValueToString);
            SilverBusinessController employees = sample.Controller("Employee");
            employees.DataBind(employee.KeyProperty.ValueToString);
            Assert.Equal("C#", employees.MainBusinessEntity.Data.Property("Skills").ValueToString);
        }

        [Fact]
        public void J3_StoresASynchedRecordMadeBeforeItsMain()
        {
            using SampleSolution sample = new SampleSolution();
            // The synched base entity needs its own table in the sample database.
            sample.App.Rows("sample", "CREATE TABLE EmployeeNotes (NoteID uniqueidentifier PRIMARY KEY, Note nvarchar(255))");
            // Employees is moved to addNewOrder 2 and a synched EmployeeNotes base entity is
            // appended, so the synched record is stored before its main one.
            XmlElement employee = (XmlElement)sample.ConfigurationDocument.SelectSingleNode("//BusinessEntity[@name='Employee']");
            ((XmlElement)employee.SelectSingleNode("BaseEntity[@name='Employees']")).SetAttribute("addNewOrder", "2");
            employee.InnerXml += "<BaseEntity name=\"EmployeeNotes\" behaviour=\"Synched\" businessObject=\"Sample\" domainIdentifier=\"Sample\"><Property name=\"NoteID\" dataType=\"guid\" primaryKey=\"true\" /><Property name=\"Note\" /></BaseEntity>";

            sample.Create(sample.Controller("Employee"), ("Name", "Eve"), ("Note", "new"));

            // Success means exactly one employee row, counted through the controller.
            Assert.Equal(1, sample.Controller("Employee").Count());
        }

        [Fact]
        public void J3_UndoesTheMainRecordWhenItsLinkedRecordFails()
        {
            using SampleSolution sample = new SampleSolution();
            // Without the Addresses table, the linked address record cannot be stored.
            sample.App.Rows("sample", "DROP TABLE Addresses");
            SilverBusinessController order = sample.Controller("Order");
            IBusinessEntity entity = SampleSolution.New(order, ("OrderNumber", "O-1"), ("City", "Gent"));

            Assert.False(order.Create(entity));
            // The order row written before the failure must have been removed.
            Assert.Equal(0L, Scalar(sample, "sample", "SELECT COUNT(*) FROM Orders"));
        }

        [Fact]
        public void J4_LoadsAnEntityAndBindsTheController()
        {
            using SampleSolution sample = new SampleSolution();
            XmlElement linkedList = (XmlElement)sample.ConfigurationDocument.SelectSingleNode("//LinkedList[@baseList='CustomerOrders']");
            // The linked list is pointed at the Customers list and given one Where append per
            // domain, matching Name to the session value SilverSession.Solution.
            linkedList.SetAttribute("baseList", "Customers");
            linkedList.InnerXml = string.Concat(new[] { "OleDB", "OData", "ESE" }.Select(d => "<" + d + "><Where propertyName=\"Name\" propertyValue=\"SilverSession.Solution\" operator=\"EQ\" /></" + d + ">"));
            string key = sample.Create(sample.Controller("Customer"), ("Name", "Ann"), ("Status", "ACTIVE")).KeyProperty.ValueToString;
            // This customer's name equals the sample solution's name, so the appends above match
            // it.
            string own = sample.Create(sample.Controller("Customer"), ("Name", "Sample")).KeyProperty.ValueToString;

            SilverBusinessController controller = sample.Controller("Customer");
            controller.DataBind(key);
            SilverBusinessController selective = sample.Controller("Customer");
            selective.DataBindSelective(key, "Customer");
            selective.PrepareRuntimeValues();

            Assert.Equal("Ann", controller.MainBusinessEntity.Data.Property("Name").ValueToString);
            Assert.Equal("Active", controller.MainBusinessEntity.Data.Property("Status").Base.LookUpValue);
            // A controller without an extended search returns just the given key.
            Assert.Equal(new List<string> { key }, sample.Controller("Customer").DataBindKeys(key));
            // An extended list search filters on the session's solution, as its linked list's appends say.
            SilverBusinessController keys = sample.Controller("Customer");
            SilverBusinessEntity search = sample.Controller("Customer").MainBusinessEntity;
            // Adding a copy of the main entity marked ExtendedListSearch to BusinessEntities is
            // what widens DataBindKeys to the second key, in creation order.
            search.InstanceBehavior = "ExtendedListSearch";
            keys.BusinessEntities.Add(search);
            Assert.Equal(new List<string> { key, own }, keys.DataBindKeys(key));
            Assert.Empty(keys.Errors);
            Assert.Equal("Ann", selective.MainBusinessEntity.Data.Property("Name").ValueToString);
            Assert.Empty(selective.Errors);

            // An entity's basement call runs on the domain of that entity when it names none.
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//BusinessController[@name='Product']")).InnerXml +=
                "<Entity businessEntity=\"Customer\" behaviour=\"ExtendedListSearch\" active=\"false\"><ActiveBasementCall query=\"SELECT COUNT(*) > 0 FROM Customers\" dataType=\"boolean\" /></Entity>";
            SilverBusinessController products = sample.Controller("Product");
            // Product must be bound to a stored record before its runtime values are prepared.
            products.DataBind(sample.Create(sample.Controller("Product"), ("Code", "P1")).KeyProperty.ValueToString);
            // PrepareRuntimeValues evaluates the basement call; the count query on Customers is
            // true because customers exist, so the inactive entity must turn active.
            products.PrepareRuntimeValues();
            Assert.True(products.BusinessEntities.Find(e => e.InstanceBehavior == "ExtendedListSearch").Active);
        }

        [Fact]
        public void J4_LeavesTheEntityEmptyForARecordThatIsNotThere()
        {
            using SampleSolution sample = new SampleSolution();
            SilverBusinessController controller = sample.Controller("Customer");

            // A key with no record is not an error: the entity is left with a null key and null
            // values.
            controller.DataBind(Guid.NewGuid().ToString());

            Assert.Null(controller.MainBusinessEntity.Data.KeyProperty.Value);
            Assert.Null(controller.MainBusinessEntity.Data.Property("Name").Value);
        }

        [Fact]
        public void J5_UpdatesAnEntityAndLogsIt()
        {
            using SampleSolution sample = new SampleSolution();
            string key = sample.Create(sample.Controller("Customer"), ("Name", "Ann")).KeyProperty.ValueToString;
            SilverBusinessController controller = sample.Controller("Customer");
            controller.DataBind(key);

            controller.MainBusinessEntity.Data.Property("Email").Value = "ann@example.com";
            // Update returns false on failure, and Messages supplies the controller's errors as
            // the assertion text.
            Assert.True(controller.Update(controller.MainBusinessEntity.Data, false, false), SampleSolution.Messages(controller));

            SilverBusinessController reread = sample.Controller("Customer");
            reread.DataBind(key);
            Assert.Equal("ann@example.com", reread.MainBusinessEntity.Data.Property("Email").ValueToString);
            // U marks the update in the central action log.
            Assert.Contains(CrudLog(sample), l => l == "U " + key);

            // A second synched record is stored, but the first could not be: the update fails.
            sample.App.Rows("sample", "CREATE TABLE EmployeeNotes (EmployeeID uniqueidentifier PRIMARY KEY, Note nvarchar(255))");
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//BusinessEntity[@name='Employee']")).InnerXml += "<BaseEntity name=\"EmployeeNotes\" behaviour=\"Synched\" addNewOrder=\"2\" businessObject=\"Sample\" domainIdentifier=\"Sample\">" +
                "<Property name=\"EmployeeID\" propertyName=\"NoteEmployeeID\" dataType=\"guid\" primaryKey=\"true\" hideFromUI=\"true\" isForeignKeySegment=\"true\" synchMasterPropertyName=\"EmployeeID\" /><Property name=\"Note\" /></BaseEntity>";
            // The note table is keyed by the employee ID, which the synched property copies from
            // the main record.
            SilverBusinessController employee = sample.Controller("Employee");
            employee.DataBind(sample.Create(sample.Controller("Employee"), ("Name", "Eve"), ("Note", "new")).KeyProperty.ValueToString);
            // The profiles table lives in the repository database, so dropping it breaks only that
            // part of the employee.
            sample.App.Rows("eserepository", "DROP TABLE EmployeeProfiles");
            Assert.False(employee.Update(employee.MainBusinessEntity.Data, false, false));
        }

        [Fact]
        public void J6_DeletesAnEntity()
        {
            using SampleSolution sample = new SampleSolution();
            string key = sample.Create(sample.Controller("Order"), ("OrderNumber", "O-1"), ("City", "Gent")).KeyProperty.ValueToString;
            SilverBusinessController controller = sample.Controller("Order");
            controller.DataBind(key);

            // Delete must remove the order together with its address rows in both linked tables.
            Assert.True(controller.Delete(controller.MainBusinessEntity.Data), SampleSolution.Messages(controller));

            Assert.Equal(0, sample.Controller("Order").Count());
            Assert.Equal(0L, Scalar(sample, "sample", "SELECT COUNT(*) FROM Addresses"));
            Assert.Equal(0L, Scalar(sample, "sample", "SELECT COUNT(*) FROM OrderAddresses"));

            SilverBusinessController employee = sample.Controller("Employee");
            employee.DataBind(sample.Create(sample.Controller("Employee"), ("Name", "Eve")).KeyProperty.ValueToString);
            sample.App.Rows("eserepository", "DROP TABLE EmployeeProfiles");
            // With the profiles table gone, the delete fails as a whole and the employee row
            // stays.
            Assert.False(employee.Delete(employee.MainBusinessEntity.Data));
            Assert.Equal(1, sample.Controller("Employee").Count());
        }

        [Fact]
        public void J7_SearchesPagesAndCounts()
        {
            using SampleSolution sample = new SampleSolution();
            IBusinessEntity ann = sample.Create(sample.Controller("Customer"), ("Name", "Ann"), ("Status", "NEW"));
            sample.Create(sample.Controller("Customer"), ("Name", "Bob"), ("Status", "NEW"));
            sample.Create(sample.Controller("Customer"), ("Name", "Cy"), ("Status", "CLOSED"));
            // The order links to the first customer through CustomerID, which gives that customer
            // one linked-list row below.
            sample.Create(sample.Controller("Order"), ("OrderNumber", "O-1"), ("CustomerID", ann.KeyProperty.Value));

            SilverBusinessController controller = sample.Controller("Customer");
            SilverBusinessEntity search = controller.MainBusinessEntity.MakeSearchEntity();
            search.Data.Property("Status").Value = "CLOSED";
            // NE must reach the SQL as <>, as the statement check below confirms.
            search.Data.Property("Status").SearchOperator = "NE";
            SilverBusinessEntityList page = controller.GetMainEntitiesList(search, 1);

            Assert.Equal(1, page.Count);
            // The page holds one entity, while SelectCount counts both customers that are not
            // CLOSED.
            Assert.Equal(2, page.Base.SelectCount);
            Assert.Equal("Ann", page[0].Data.Property("Name").ValueToString);
            Assert.Contains("<>", page.Base.SqlStatement);

            SilverBusinessController bound = sample.Controller("Customer");
            bound.DataBind(ann.KeyProperty.ValueToString);
            // Linked-list visibility is set before the lists are bound by key.
            bound.SetLinkedListsVisibility(bound.MainBusinessEntity);
            bound.DataBindLinkedList(ann.KeyProperty.ValueToString, "Customer", 0, 10);
            Assert.Equal(1, bound.MainBusinessEntity.LinkedLists[0].Count);
            SilverBusinessController byName = sample.Controller("Customer");
            byName.DataBind(ann.KeyProperty.ValueToString);
            // The overload naming the entity and the list binds only CustomerOrders for the bound
            // record.
            byName.DataBindLinkedList("Customer", "CustomerOrders");
            Assert.Equal(1, byName.MainBusinessEntity.LinkedLists[0].Count);
            byName.ClearLinkedLists();
            // ClearLinkedLists empties the loaded rows but keeps the list itself.
            Assert.Equal(0, byName.MainBusinessEntity.LinkedLists[0].Count);
            // Clearing changed only memory, so all three customers are still stored.
            Assert.Equal(3, sample.Controller("Customer").Count());
        }

        [Fact]
        public void J8_SerializesTheControllerAndItsMainList()
        {
            using SampleSolution sample = new SampleSolution();
            // A list column with no showInService of its own is shown, with its values.
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//Property[@name='Email']")).RemoveAttribute("showInService");
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//Property[@name='OrderNumber']")).RemoveAttribute("showInService");
            string key = sample.Create(sample.Controller("Customer"), ("Name", "Ann"), ("Email", "ann@example.com")).KeyProperty.ValueToString;
            SilverBusinessController controller = sample.Controller("Customer");
            // The main list is filled before DataBind so that SerializeMainList has items to
            // write.
            controller.MainList.GetEntities(controller.MainBusinessEntity.MakeSearchEntity(), controller.BusinessObjects, 0, 10);
            controller.DataBind(key);

            XmlDocument serialized = controller.Serialize();
            XmlDocument mainList = controller.SerializeMainList();
            XmlDocument dataSource = controller.SerializeDataSource();

            Assert.Equal(key, serialized.SelectSingleNode("//BusinessEntity[@name='Customer']/@id").Value);
            Assert.Equal("Ann", serialized.SelectSingleNode("//Property[@name='Name']/@value").Value);
            // The linked list is serialized even while empty, with itemCount 0.
            Assert.Equal("0", serialized.SelectSingleNode("//LinkedLists/List[@name='CustomerOrders']/@itemCount")?.Value);
            Assert.Equal("1", mainList.SelectSingleNode("//MainList/@selectCount").Value);
            Assert.Equal("Customer", dataSource.SelectSingleNode("/SilverBusinessController/SelectedBusinessEntity").InnerText);
            // Email is the second property of each list item and is shown because its
            // showInService attribute was removed above.
            Assert.Equal("ann@example.com", mainList.SelectSingleNode("//Item/Properties/Property[2]/@value").Value);

            sample.Create(sample.Controller("Order"), ("OrderNumber", "O-1"), ("CustomerID", Guid.Parse(key)));
            // Rebinding the linked list after the order exists puts OrderNumber first in the
            // serialized item.
            controller.DataBindLinkedList("Customer", "CustomerOrders");
            Assert.Equal("O-1", controller.Serialize().SelectSingleNode("//List/Items/Item/Properties/Property[1]/@value").Value);
        }

        [Fact]
        public void J9_RunsAnExtendedMethod()
        {
            using SampleSolution sample = new SampleSolution();
            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//Export[@name='CustomerXml']")).InnerXml += "<Constraints><Constraint propertyName=\"Status\" propertyValue=\"ACTIVE\" /></Constraints>";
            // A Block method reference is appended to ExportCustomer so the test can show that its
            // success does not mask the export's failure.
            sample.ConfigurationDocument.SelectSingleNode("//ExtendedMethod[@name='ExportCustomer']/MethodReferences").InnerXml += "<MethodReference type=\"method\" origin=\"Customer\" name=\"Block\" />";
            string key = sample.Create(sample.Controller("Customer"), ("Name", "Ann")).KeyProperty.ValueToString;
            SilverBusinessController controller = sample.Controller("Customer");
            controller.DataBind(key);

            // Prevalidation of all extended methods runs before the single-method checks.
            controller.PreValidateExtendedMethods();
            // The new customer's status is not yet ACTIVE; ExportCustomer is expected to fail
            // prevalidation, while BlockCustomer passes.
            Assert.False(controller.PreValidateExtendedMethod(controller.MainBusinessEntity, "ExportCustomer"));
            Assert.True(controller.PreValidateExtendedMethod(controller.MainBusinessEntity, "BlockCustomer"));
            Assert.True(controller.ExtendedMethodEvaluateConstraints("BlockCustomer", controller.MainBusinessEntity));
            Assert.True(controller.ExecuteExtendedMethod("BlockCustomer", false, controller.MainBusinessEntity), SampleSolution.Messages(controller));
            // An unknown method name returns false rather than throwing.
            Assert.False(controller.ExecuteExtendedMethod("NoSuchMethod", false, controller.MainBusinessEntity));
            // The export fails (no Documents table); the method after it that succeeds does not hide that.
            controller.MainBusinessEntity.Data.Property("Status").Value = "ACTIVE";
            sample.App.Rows("sample", "DROP TABLE Documents");
            Assert.False(controller.ExecuteExtendedMethod("ExportCustomer", false, controller.MainBusinessEntity));

            SilverBusinessController reread = sample.Controller("Customer");
            reread.DataBind(key);
            // The block run earlier was stored, as a fresh read shows Blocked as 1.
            Assert.Equal("1", reread.MainBusinessEntity.Data.Property("Blocked").ValueToString);
        }

        [Fact]
        public void J16_StoresEntitiesInTheRepositoryDomains()
        {
            using SampleSolution sample = new SampleSolution();

            sample.Create(sample.Controller("Product"), ("Code", "P1"), ("Name", "Pen"));
            sample.Create(sample.Controller("Employee"), ("Name", "Eve"), ("Skills", "C#"));

            // Products go to the escrepository database, and employee skills go to
            // EmployeeProfiles in eserepository.
            Assert.Equal(1L, Scalar(sample, "escrepository", "SELECT COUNT(*) FROM Products WHERE Name = 'Pen'"));
            Assert.Equal(1L, Scalar(sample, "eserepository", "SELECT COUNT(*) FROM EmployeeProfiles WHERE Skills = 'C#'"));
        }

        private static long Scalar(SampleSolution sample, string database, string sql)
        {
            // Takes the first column of the first row as a long; the COUNT(*) queries used here
            // give exactly one row.
            return Convert.ToInt64(sample.App.Rows(database, sql)[0][0]);
        }

        private static List<string> CrudLog(SampleSolution sample)
        {
            // Each action row becomes the action letter, a space and the record ID, such as C
            // followed by a key.
            return sample.App.Rows("central", "SELECT CrudAction, ID FROM SilverBusinessEntityAction").Select(r => r[0] + " " + r[1]).ToList();
        }
    }
}
