/*
 * Drives the shared SilverBusinessRulesManager against in-memory fakes: Controller parses rule XML
 * into SilverBusinessRulesCache under a fresh solution name, and FakeController serves FakeEntity
 * records from dictionaries and logs every store as one text line. Each test plans with a lock ID,
 * which holds records against other lock IDs. It then executes the rules around a store delegate
 * and finally releases the locks by that ID.
 */
using System.Xml;
using Silver.Configuration;
using Silver.Rules;
using Silver.Rules.Interfaces;

namespace Silver.BusinessControllers.Tests.Rules
{
    public class SilverBusinessRulesManagerTests
    {
        /// <summary>
        /// Record held as property values by name; its key is the ID value and its base-table keys
        /// come from Bases.
        /// </summary>
        private class FakeEntity : IRuleBusinessEntity
        {
            public string ConfigurationName { get; set; }
            public string KeyValue => Values.TryGetValue("ID", out object key) ? key?.ToString() ?? "" : "";
            public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
            public Dictionary<string, string> Bases { get; } = new Dictionary<string, string>();
            public IEnumerable<KeyValuePair<string, string>> BaseEntityKeys => Bases;
            /// <summary>
            /// An absent property gives null and a null value gives "", so a constraint on an
            /// unknown property sees null.
            /// </summary>
            public string GetPropertyValue(string propertyName) => Values.TryGetValue(propertyName, out object v) ? v?.ToString() ?? "" : null;
            public bool SetPropertyValue(string propertyName, object value)
            {
                // Only existing properties can be set, which is why GetBusinessEntity seeds ID and
                // Text on a new record.
                if (!Values.ContainsKey(propertyName)) return false;
                Values[propertyName] = value;
                return true;
            }
        }

        /// <summary>
        /// Configuration members are all null; only controller and record lookups and the three
        /// stores have behaviour.
        /// </summary>
        private class FakeController : IRuleBusinessController
        {
            public string SolutionName { get; set; }
            public Dictionary<string, FakeController> Others { get; } = new Dictionary<string, FakeController>();
            public Dictionary<string, FakeEntity> Records { get; } = new Dictionary<string, FakeEntity>();
            public List<string> Calls { get; } = new List<string>();
            public IRuleBusinessControllerConfiguration Configuration => null;
            public IRuleBusinessObjects BusinessObjects => null;
            public IRuleSilverBusinessEntity MainBusinessEntity => null;
            public IRuleSilverBusinessEntityList MainList => null;
            public List<IRuleBusinessEntityProperty> SessionSecurityProperties { get; set; }
            public IRuleBusinessController GetController(string controllerName) => Others.GetValueOrDefault(controllerName);
            public IRuleBusinessEntity GetBusinessEntity(string businessEntityName, string keyValue)
            {
                // A key means a stored record, or null when none has that key; an empty key builds
                // a new record whose Text a transformation can set.
                if (!string.IsNullOrEmpty(keyValue)) return Records.GetValueOrDefault(keyValue);
                FakeEntity entity = new FakeEntity { ConfigurationName = businessEntityName };
                entity.Values["ID"] = "";
                entity.Values["Text"] = "";
                return entity;
            }
            public IRuleBusinessEntity InstantiateBusinessEntity(IRuleBusinessEntityConfiguration businessEntityConfig, bool addNew) => null;
            public IRuleSilverBusinessEntityList InstantiateSilverBusinessEntityList(IRuleSilverBusinessEntityListConfiguration configuration) => null;
            public bool Create(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID) => Record("create", businessEntity, calledFromRule, parentRuleLockID);
            public bool Update(IRuleBusinessEntity businessEntity, bool performTriggers, bool calledFromMethod, bool calledFromRule, string parentRuleLockID) => Record("update", businessEntity, calledFromRule, parentRuleLockID);
            public bool Delete(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID) => Record("delete", businessEntity, calledFromRule, parentRuleLockID);
            public bool ServerValidateBasementCall(IRuleBusinessEntity businessEntity, string serverValidationFunction, string serverValidationDomain, string serverValidationDomainIdentifier, out bool showErrorMessage)
            {
                showErrorMessage = false;
                return true;
            }

            // As SilverBusinessController.ExecuteRules does for a nested call: the store runs
            // under the parent's lock ID, without planning.
            private bool Record(string operation, IRuleBusinessEntity entity, bool calledFromRule, string lockID)
            {
                // For the log rule below this reads "create Log New True " followed by the
                // parent's lock ID.
                Calls.Add(operation + " " + entity.ConfigurationName + " " + entity.GetPropertyValue("Text") + " " + calledFromRule + " " + lockID);
                return true;
            }
        }

        /// <summary>
        /// Amount 50 and CustomerID 7 feed the constraint and customer-update tests; a base key is
        /// filed under tblOrder, where entities with different names can overlap.
        /// </summary>
        private static FakeEntity Order(string key, string baseKey = null)
        {
            FakeEntity order = new FakeEntity { ConfigurationName = "Order" };
            order.Values["ID"] = key;
            order.Values["Status"] = "New";
            order.Values["Amount"] = "50";
            order.Values["CustomerID"] = "7";
            if (baseKey != null) order.Bases["tblOrder"] = baseKey;
            return order;
        }

        private static FakeController Controller(params string[] rulesXml)
        {
            // A new GUID per controller keeps each test's rules apart in the shared cache, since
            // AddRule files them under the solution name.
            FakeController controller = new FakeController { SolutionName = Guid.NewGuid().ToString() };
            XmlDocument document = new XmlDocument();
            // With no arguments the BusinessRules element is empty and the controller has no
            // rules.
            document.LoadXml("<BusinessEntity name='Order'><BusinessRules>" + string.Join("", rulesXml) + "</BusinessRules></BusinessEntity>");
            BusinessRuleConfiguration.ParseAll(document.DocumentElement).ForEach(r => SilverBusinessRulesCache.Instance.AddRule(controller.SolutionName, r));
            return controller;
        }

        /// <summary>
        /// The first lock ID plans order 1 with base key 10. Another lock ID is expected to be
        /// refused for Order 1 itself and for an OrderView sharing base key 10, and to pass for
        /// Order 2 or for base key 11; a refusal carries a message, a success none.
        /// </summary>
        [Theory]
        [InlineData("Order", "1", null, false)]
        [InlineData("Order", "2", null, true)]
        [InlineData("OrderView", "1", "10", false)]
        [InlineData("OrderView", "1", "11", true)]
        public void ALockHoldsItsRecordsUntilReleased(string otherEntity, string otherKey, string otherBaseKey, bool otherMayPlan)
        {
            SilverBusinessRulesManager manager = SilverBusinessRulesManager.Instance;
            FakeController controller = Controller();
            string first = manager.GetLockID(), second = manager.GetLockID();
            FakeEntity other = Order(otherKey, otherBaseKey);
            other.ConfigurationName = otherEntity;

            Assert.True(manager.Plan(Order("1", "10"), controller, first, RuleExecutionContext.Update).IsSuccess);
            RulesExecutionResult planned = manager.Plan(other, controller, second, RuleExecutionContext.Update);
            Assert.Equal(otherMayPlan, planned.IsSuccess);
            Assert.Equal(otherMayPlan, planned.Message.Length == 0);
            // A nested plan under the holder's lock ID runs under its locks.
            Assert.True(manager.Plan(Order("1", "10"), controller, first, RuleExecutionContext.Update).IsSuccess);

            bool stored = false;
            // The lambda's result is the assignment's value true, and stored shows that Execute
            // ran the store.
            Assert.True(manager.Execute(Order("1", "10"), controller, () => stored = true, first, RuleExecutionContext.Update).IsSuccess);
            Assert.True(stored);

            manager.UnlockBaseEntity(first);
            manager.UnlockBusinessEntity(first);
            Assert.True(manager.Plan(other, controller, second, RuleExecutionContext.Update).IsSuccess);
        }

        /// <summary>
        /// The BeforeCreate rule creates a Log whose Text is the order's Status, New, and updates
        /// the Customer keyed by the order's CustomerID, 7.
        /// </summary>
        [Fact]
        public void ARuleActsOnAnotherControllerUnderTheParentsLock()
        {
            SilverBusinessRulesManager manager = SilverBusinessRulesManager.Instance;
            FakeController controller = Controller(
                "<BusinessRule name='log' context='BeforeCreate'><Actions>" +
                "<Action type='create' businessController='Logs' businessEntity='Log'><Transformations>" +
                "<Transformation targetProperty='Text' propertyName='Status'/></Transformations></Action>" +
                "<Action type='update' businessController='Customers' businessEntity='Customer' keyProperty='CustomerID'><Transformations>" +
                "<Transformation targetProperty='Text' propertyValue='has orders'/></Transformations></Action>" +
                "</Actions></BusinessRule>");
            FakeController logs = new FakeController(), customers = new FakeController();
            controller.Others["Logs"] = logs;
            controller.Others["Customers"] = customers;
            FakeEntity customer = new FakeEntity { ConfigurationName = "Customer" };
            customer.Values["ID"] = "7";
            customer.Values["Text"] = "";
            // The update action fetches customer 7 by key, so it must be stored here.
            customers.Records["7"] = customer;
            string lockID = manager.GetLockID(), other = manager.GetLockID();

            Assert.True(manager.Plan(Order(""), controller, lockID, RuleExecutionContext.BeforeCreate).IsSuccess);
            // The customer the rule will update is held by the plan.
            Assert.False(manager.Plan(customer, controller, other, RuleExecutionContext.Update).IsSuccess);
            Assert.True(manager.Execute(Order(""), controller, () => true, lockID, RuleExecutionContext.BeforeCreate).IsSuccess);
            manager.UnlockBaseEntity(lockID);
            manager.UnlockBusinessEntity(lockID);

            // Both nested stores come with calledFromRule true and the parent's lock ID rather
            // than a new one.
            Assert.Equal(new[] { "create Log New True " + lockID }, logs.Calls);
            Assert.Equal(new[] { "update Customer has orders True " + lockID }, customers.Calls);
        }

        /// <summary>
        /// The rule runs only in Update context. Status is New, so the case with no operator passes
        /// and NE fails. The Amount cases hold only under numeric comparison, because the text "50"
        /// sorts after "100". An unknown property fails, and a Delete skips the Update rule, so
        /// even its failing constraint lets the store run.
        /// </summary>
        [Theory]
        [InlineData("Status", "", "New", RuleExecutionContext.Update, true)]
        [InlineData("Status", "NE", "New", RuleExecutionContext.Update, false)]
        [InlineData("Amount", "GT", "100", RuleExecutionContext.Update, false)]
        [InlineData("Amount", "LT", "100", RuleExecutionContext.Update, true)]
        [InlineData("Missing", "", "", RuleExecutionContext.Update, false)]
        [InlineData("Status", "NE", "New", RuleExecutionContext.Delete, true)]
        public void AFailingRuleFailsTheOperationWithItsMessage(string property, string op, string value, RuleExecutionContext context, bool succeeds)
        {
            SilverBusinessRulesManager manager = SilverBusinessRulesManager.Instance;
            FakeController controller = Controller(
                "<BusinessRule name='check' context='Update' message='Order may not change'><Constraints>" +
                "<Constraint propertyName='" + property + "' operator='" + op + "' propertyValue='" + value + "'/></Constraints></BusinessRule>");
            bool stored = false;

            RulesExecutionResult result = manager.Execute(Order("1"), controller, () => stored = true, manager.GetLockID(), context);

            // A failed rule must keep the store delegate from running and return the rule's
            // message; a success returns an empty message.
            Assert.Equal(succeeds, result.IsSuccess);
            Assert.Equal(succeeds, stored);
            Assert.Equal(succeeds ? "" : "Order may not change", result.Message);
        }
    }
}
