using System.Globalization;
using Silver.Configuration;
using Silver.Rules.Interfaces;

namespace Silver.Rules
{
    /// <summary>
    /// Runs a create, update or delete among the business rules of its entity. A top-level
    /// operation takes a lock ID, plans (locks the business entities and base entities it will
    /// touch, failing when another lock ID holds one), executes and releases its locks. What a
    /// rule starts on other controllers runs with calledFromRule and the same lock ID, under the
    /// locks of the operation that started it.
    /// </summary>
    public class SilverBusinessRulesManager
    {
        private readonly object sync = new object();
        // Locked record ("solution/entity name/key") and the lock ID holding it.
        private readonly Dictionary<string, string> businessEntityLocks = new Dictionary<string, string>();
        private readonly Dictionary<string, string> baseEntityLocks = new Dictionary<string, string>();

        public static SilverBusinessRulesManager Instance { get; } = new SilverBusinessRulesManager();

        public string GetLockID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Locks, for the lock ID, the entity and its base entities and the records that the
        /// update and delete actions of its rules for the context will touch. Records without a
        /// key (not stored yet) need no lock. Records the lock ID holds already stay its own, so
        /// planning again under the same lock ID succeeds.
        /// </summary>
        public RulesExecutionResult Plan(IRuleBusinessEntity businessEntity, IRuleBusinessController controller, string lockID, RuleExecutionContext context)
        {
            string solution = controller.SolutionName;
            List<string> entities = new List<string>();
            List<string> baseEntities = new List<string>();

            AddLockKey(entities, solution, businessEntity.ConfigurationName, businessEntity.KeyValue);
            foreach (BusinessRuleConfiguration rule in SilverBusinessRulesCache.Instance.GetRules(solution, businessEntity.ConfigurationName, context))
            {
                foreach (BusinessRuleAction action in rule.Actions.FindAll(a => a.Type != "create"))
                    AddLockKey(entities, solution, action.BusinessEntity, businessEntity.GetPropertyValue(action.KeyProperty));
            }
            foreach (KeyValuePair<string, string> baseEntity in businessEntity.BaseEntityKeys)
                AddLockKey(baseEntities, solution, baseEntity.Key, baseEntity.Value);

            lock (sync)
            {
                string locked = entities.Find(k => IsLockedByOther(businessEntityLocks, k, lockID)) ?? baseEntities.Find(k => IsLockedByOther(baseEntityLocks, k, lockID));
                if (locked != null)
                    return new RulesExecutionResult(false, "Record " + locked + " is locked by another operation");

                entities.ForEach(k => businessEntityLocks[k] = lockID);
                baseEntities.ForEach(k => baseEntityLocks[k] = lockID);
            }
            return new RulesExecutionResult(true, string.Empty);
        }

        /// <summary>
        /// Checks the constraints of the entity's rules for the context, runs the store when they
        /// all hold and then performs the rules' actions under the lock ID. A rule whose constraint
        /// does not hold fails the operation with its message and the store does not run.
        /// </summary>
        public RulesExecutionResult Execute(IRuleBusinessEntity businessEntity, IRuleBusinessController controller, Func<bool> store, string lockID, RuleExecutionContext context)
        {
            List<BusinessRuleConfiguration> rules = SilverBusinessRulesCache.Instance.GetRules(controller.SolutionName, businessEntity.ConfigurationName, context);

            BusinessRuleConfiguration failing = rules.Find(r => !r.Constraints.TrueForAll(c => Holds(c, businessEntity)));
            if (failing != null)
                return new RulesExecutionResult(false, failing.Message);

            if (!store())
                return new RulesExecutionResult(false, context + " of " + businessEntity.ConfigurationName + " failed");

            foreach (BusinessRuleConfiguration rule in rules)
            {
                foreach (BusinessRuleAction action in rule.Actions)
                {
                    string error = Perform(action, businessEntity, controller, lockID);
                    if (error != null)
                        return new RulesExecutionResult(false, "Rule " + rule.Name + ": " + error);
                }
            }
            return new RulesExecutionResult(true, string.Empty);
        }

        public void UnlockBaseEntity(string lockID)
        {
            Release(baseEntityLocks, lockID);
        }

        public void UnlockBusinessEntity(string lockID)
        {
            Release(businessEntityLocks, lockID);
        }

        private void Release(Dictionary<string, string> locks, string lockID)
        {
            lock (sync)
            {
                foreach (string key in locks.Where(l => l.Value == lockID).Select(l => l.Key).ToList())
                    locks.Remove(key);
            }
        }

        private static void AddLockKey(List<string> keys, string solution, string name, string keyValue)
        {
            if (!string.IsNullOrEmpty(keyValue))
                keys.Add(solution + "/" + name + "/" + keyValue);
        }

        private static bool IsLockedByOther(Dictionary<string, string> locks, string key, string lockID)
        {
            return locks.TryGetValue(key, out string holder) && holder != lockID;
        }

        /// <summary>
        /// The entity's property compared with the constraint's value: EQ (the default), NE, GT or
        /// LT, as numbers when both are numbers. A missing property does not hold.
        /// </summary>
        private static bool Holds(SilverExportConstraint constraint, IRuleBusinessEntity businessEntity)
        {
            string value = businessEntity.GetPropertyValue(constraint.PropertyName);
            if (value == null)
                return false;

            string expected = constraint.PropertyValue ?? string.Empty;
            switch (constraint.Operator.ToUpperInvariant())
            {
                case "NE":
                    return value != expected;
                case "GT":
                    return Compare(value, expected) > 0;
                case "LT":
                    return Compare(value, expected) < 0;
                default:
                    return value == expected;
            }
        }

        private static int Compare(string value, string expected)
        {
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number)
                && decimal.TryParse(expected, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal expectedNumber))
                return number.CompareTo(expectedNumber);
            return string.CompareOrdinal(value, expected);
        }

        /// <summary>
        /// Creates a record of the action's entity in its controller, or updates or deletes the
        /// record whose key is the value of the action's key property, after setting the
        /// transformations' target properties from the rule's entity (or literal values). Returns
        /// why it failed, or null.
        /// </summary>
        private static string Perform(BusinessRuleAction action, IRuleBusinessEntity source, IRuleBusinessController controller, string lockID)
        {
            IRuleBusinessController target = string.IsNullOrEmpty(action.BusinessController) ? controller : controller.GetController(action.BusinessController);
            if (target == null)
                return "controller " + action.BusinessController + " not found";

            string keyValue = action.Type == "create" ? null : source.GetPropertyValue(action.KeyProperty);
            IRuleBusinessEntity record = target.GetBusinessEntity(action.BusinessEntity, keyValue);
            if (record == null)
                return action.BusinessEntity + " " + keyValue + " not found";

            foreach (SilverCopyActionTransformation transformation in action.Transformations)
            {
                object value = string.IsNullOrEmpty(transformation.PropertyName) ? transformation.PropertyValue : source.GetPropertyValue(transformation.PropertyName);
                if (!record.SetPropertyValue(transformation.TargetProperty, value))
                    return "property " + transformation.TargetProperty + " of " + action.BusinessEntity + " not found";
            }

            bool done;
            switch (action.Type)
            {
                case "create":
                    done = target.Create(record, true, lockID);
                    break;
                case "update":
                    done = target.Update(record, false, false, true, lockID);
                    break;
                case "delete":
                    done = target.Delete(record, true, lockID);
                    break;
                default:
                    return "unknown action type " + action.Type;
            }
            return done ? null : action.Type + " of " + action.BusinessEntity + " failed";
        }
    }
}
