/*
 * Drives SilverBusinessEntityList.GetEntities against a FakeBusinessObject and checks the query
 * the fake records. The constructor builds a search entity and a list over one entity
 * configuration. Each test sets search properties or list settings, calls GetEntities once, then
 * inspects the fake's Queries and the list's Base for conditions, order, paging figures and
 * errors.
 */
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    public class SilverBusinessEntityListTests
    {
        /// <summary>
        /// Records each query it receives and serves the rows added with AddRow; xUnit makes a new
        /// test class instance per test, so every test starts with no queries and no rows.
        /// </summary>
        private readonly FakeBusinessObject businessObject = new FakeBusinessObject();
        private readonly SilverBusinessEntity search;
        private readonly SilverBusinessEntityList list;

        public SilverBusinessEntityListTests()
        {
            search = new SilverBusinessEntity { Data = EntityTestModel.Entity(businessObject) };
            // The list's Base is built from the search entity's own configuration, so both resolve
            // the same field names.
            list = new SilverBusinessEntityList { Base = new BusinessEntityList(search.Data.Configuration) };
        }

        [Theory]
        [InlineData("Name", "", "Ann", "", null, "EQ", "Ann")]
        [InlineData("Name", "", "An*", "", null, "LIKE", "An%")]
        [InlineData("Name", "eq", null, "", null, "ISNULL", null)]
        [InlineData("Name", "<>", null, "", null, "ISNOTNULL", null)]
        [InlineData("Age", ">=", "18", "", null, "GE", 18)]
        [InlineData("Age", "", "18", "", "30", "BETWEEN", 18)]
        [InlineData("Age", "notin", null, "18, 21", null, "NOTIN", null)]
        [InlineData("Name", "XX", "Ann", "", null, null, null)]
        public void SearchPropertiesReachTheBusinessObjectAsConditions(string property, string searchOperator, string value, string inValues, string rangeEnd,
                                                                       string expectedOperator, object expectedValue)
        {
            // The property is set on the entity MakeSearchEntity returns, while GetEntities is
            // handed search itself, so the expected conditions only appear if both reach the same
            // property objects.
            BusinessEntityProperty searchProperty = search.MakeSearchEntity().Data.Property(property);
            searchProperty.Value = value;
            searchProperty.SearchOperator = searchOperator;
            searchProperty.SearchOperatorInValues = inValues;
            searchProperty.SearchRangeEndValue = rangeEnd;

            list.GetEntities(search, search.Data.BusinessObjects, 0, 10);

            // The XX row: an unknown operator sends no query at all and leaves an error naming it
            // in the list's Base.
            if (expectedOperator == null)
            {
                Assert.Empty(businessObject.Queries);
                Assert.Contains(list.Base.Errors, e => e.Message.Contains("unsupported search operator [XX]"));
                return;
            }
            BusinessEntitySearchCondition condition = Assert.Single(businessObject.Queries.Single().Conditions);
            Assert.Equal(property, condition.Field.Name);
            Assert.Equal(expectedOperator, condition.Operator);
            Assert.Equal(expectedValue, condition.Value);
            // Only the BETWEEN row gives a range end, and it must arrive converted to the int 30;
            // every other row expects null.
            Assert.Equal(rangeEnd == null ? null : (object)30, condition.RangeEndValue);
            // The text 18, 21 is expected split and each part converted to int, giving { 18, 21 };
            // rows without in-values expect an empty array, not null.
            Assert.Equal(inValues == "" ? new object[0] : new object[] { 18, 21 }, condition.InValues);
        }

        [Fact]
        public void APageOfRowsComesWithTheListsAppendsOrderAndFigures()
        {
            for (int i = 0; i < 5; i++) businessObject.AddRow(Guid.NewGuid(), "Customer " + i, 20 + i);
            // The list configuration from the test document adds an append condition, Age GE 18,
            // to the query.
            list.Base.ListConfiguration = new BusinessEntityListConfiguration(EntityTestModel.LoadDocument().SelectSingleNode("//BusinessEntityList"));
            search.MakeSearchEntity().Data.Property("Age").RuntimeOrderFieldActive = true;

            // Start 2 and size 2 over five rows give page index 2 / 2 = 1, page count ceil(5 / 2)
            // = 3 and select count 5. The expected names are the third and fourth rows in the
            // order AddRow added them, so the descending Age order is checked on the recorded
            // query alone.
            list.GetEntities(search, search.Data.BusinessObjects, 2, 2);

            BusinessEntityListQuery query = businessObject.Queries.Single();
            BusinessEntitySearchCondition append = Assert.Single(query.Conditions);
            Assert.Equal(("Age", "GE", (object)18), (append.Field.Name, append.Operator, append.Value));
            Assert.Equal(("Age", true), (query.OrderField.Name, query.OrderDescending));
            Assert.Equal(new[] { "Customer 2", "Customer 3" }, list.Select(e => e.Data.Property("Name").ValueToString));
            Assert.Equal(list.Select(e => e.Data.Properties), list.BusinessEntityPropertiesList);
            Assert.Equal(list.Select(e => e.Data), list.Base);
            Assert.Equal((1, 3, 5, "SELECT * FROM Customers"), (list.Base.PageIndex, list.Base.PageCount, list.Base.SelectCount, list.Base.SqlStatement));
            Assert.All(list, e => Assert.Equal(EditModes.ReadOnly, e.Data.EditMode));
        }
    }
}
