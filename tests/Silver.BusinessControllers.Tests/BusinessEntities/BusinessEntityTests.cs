/*
 * Tests for business entities built on the Customer model from EntityTestModel. They cover
 * converting values by their mapping's data type, fetching by an empty, existing or unknown key,
 * running a configured method's transformations, and how a secured entity refuses fetch, list,
 * create and delete unless a privileged action allows them. Each test builds its own
 * FakeBusinessObject and checks its Calls counter to see whether the operation reached storage or
 * was refused first.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    public class BusinessEntityTests
    {
        /// <summary>
        /// Each row gives the type name that ConvertValue's result must have, and null means the
        /// result itself must be null. Padded digits (" 12 ") and an Int64 (7L) both become Int32,
        /// while text that does not parse ("12%") stays a String. An empty string becomes null for
        /// a guid mapping but stays a String for a string mapping.
        /// </summary>
        [Theory]
        [InlineData("3f2504e0-4f89-11d3-9a0c-0305e82c3301", "guid", "Guid")]
        [InlineData(" 12 ", "int", "Int32")]
        [InlineData(7L, "integer", "Int32")]
        [InlineData("12%", "int", "String")]
        [InlineData("", "guid", null)]
        [InlineData("", "string", "String")]
        [InlineData("1", "bit", "Boolean")]
        [InlineData("2024-01-02T03:04:05", "datetime", "DateTime")]
        public void ValuesTakeTheDataTypeOfTheirMapping(object value, string dataType, string typeName)
        {
            // The null-conditional lets a null result match a null typeName instead of throwing.
            Assert.Equal(typeName, BaseEntityProperty.ConvertValue(value, dataType)?.GetType().Name);
        }

        [Theory]
        [InlineData("", EditModes.Create, 0)]
        [InlineData("existing", EditModes.Editing, 1)]
        [InlineData("missing", EditModes.Undefined, 1)]
        public void FetchReadsTheRecordOfTheKeyOrStartsANewOne(string key, EditModes mode, int reads)
        {
            FakeBusinessObject businessObject = new FakeBusinessObject();
            Guid id = Guid.NewGuid();
            businessObject.AddRow(id, "Ann", 40);
            BusinessEntity entity = EntityTestModel.Entity(businessObject);

            // An empty key asks for a new record, the stored row's id asks for an existing one,
            // and a fresh Guid is a key that no row holds.
            entity.Fetch(key == "existing" ? id.ToString() : key == "missing" ? Guid.NewGuid().ToString() : "", entity.BusinessObjects);

            Assert.Empty(entity.Errors);
            Assert.Equal(mode, entity.EditMode);
            Assert.Equal(reads, businessObject.Calls);
            // Remark is declared on the entity outside its base entity, yet Property must return
            // null for it, while Age must resolve to the very BaseEntityProperty of the first base
            // entity.
            Assert.Null(entity.Property("Remark"));
            Assert.Same(entity.BaseEntities[0].Properties.Find(p => p.Name == "Age"), entity.Property("Age").Base);
            // A new record must get a Guid key of its own, not the stored row's id.
            if (key == "") Assert.NotEqual(id, Assert.IsType<Guid>(entity.KeyProperty.Value));
            if (key == "existing") Assert.Equal(40, entity.Property("Age").Value);
            // For an unknown key Retrieve finds no row, so the key stays unset and the mode is
            // Undefined, although one read was made.
            if (key == "missing") Assert.Null(entity.KeyProperty.Value);
        }

        [Fact]
        public void ExecuteMethodSetsItsTargetsAndReportsWhatItCannot()
        {
            XmlDocument document = new XmlDocument();
            // The first transformation copies Age into Name. The second targets Nickname, which
            // the model does not define.
            document.LoadXml("<Method name='Copy'><Transformations><Transformation targetProperty='Name' propertyName='Age'/>" +
                             "<Transformation targetProperty='Nickname' propertyName='Name'/></Transformations></Method>");
            BusinessEntity entity = EntityTestModel.Entity(new FakeBusinessObject());
            entity.Methods.Add(new BusinessEntityRuntimeMethod(new BusinessEntityMethod(document.DocumentElement)));
            entity.Property("Age").Value = 40;

            // One failed transformation makes the whole call return false and log an error naming
            // Nickname, but the step that worked still leaves Name at 40.
            Assert.False(entity.ExecuteMethod("Copy"));
            Assert.Equal(40, entity.Property("Name").Value);
            Assert.Contains(entity.Errors, e => e.Message.Contains("Nickname"));
            Assert.False(entity.ExecuteMethod("Unknown"));
        }

        /// <summary>
        /// "none" adds no privileged action, "valid" adds a key made by Grant, and "altered" adds
        /// that key with one character changed; only "valid" may let the operation through.
        /// </summary>
        [Theory]
        [InlineData("fetch", "none", false)]
        [InlineData("fetch", "valid", true)]
        [InlineData("list", "none", false)]
        [InlineData("list", "valid", true)]
        [InlineData("create", "none", false)]
        [InlineData("create", "valid", true)]
        [InlineData("delete", "altered", false)]
        [InlineData("delete", "valid", true)]
        public void AConfiguredCheckRefusesWhatNoPrivilegedActionAllows(string operation, string grant, bool allowed)
        {
            FakeBusinessObject businessObject = new FakeBusinessObject();
            Guid id = Guid.NewGuid();
            businessObject.AddRow(id, "Ann", 40);
            BusinessEntity entity = EntityTestModel.Entity(businessObject, true);
            SilverBusinessEntityList list = new SilverBusinessEntityList { Base = new BusinessEntityList(entity.Configuration) };
            // A list keeps its own privileged actions, so the list case grants on the list and
            // every other case grants on the entity.
            if (grant != "none") (operation == "list" ? list.PrivilegedActions : entity.PrivilegedActions).Add(EntityTestModel.Grant("Customer", grant == "altered"));

            bool done;
            switch (operation)
            {
                case "fetch":
                    entity.Fetch(id.ToString(), entity.BusinessObjects);
                    done = entity.Property("Name").ValueToString == "Ann";
                    break;
                case "list":
                    list.GetEntities(new SilverBusinessEntity { Data = entity }, entity.BusinessObjects, 0, 10);
                    done = list.Count == 1;
                    break;
                case "create":
                    done = businessObject.Create(entity.BaseEntities[0], entity);
                    break;
                default:
                    // Setting the key to the stored id gives DeleteBaseEntity a row to remove, so
                    // a permitted delete returns true.
                    entity.KeyProperty.Value = id;
                    done = businessObject.Delete(entity.BaseEntities[0]);
                    break;
            }

            Assert.Equal(allowed, done);
            // A refused operation must stop before reaching the fake, which leaves Calls at zero.
            // A permitted one makes exactly one call.
            Assert.Equal(allowed ? 1 : 0, businessObject.Calls);
        }
    }
}
