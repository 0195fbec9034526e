using Silver.Configuration;

namespace Silver.Rules
{
    /// <summary>
    /// The business rules of each solution, registered as the controller cache builds the
    /// configurations of its entities.
    /// </summary>
    public class SilverBusinessRulesCache
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, List<BusinessRuleConfiguration>> rules = new Dictionary<string, List<BusinessRuleConfiguration>>();

        public static SilverBusinessRulesCache Instance { get; } = new SilverBusinessRulesCache();

        /// <summary>
        /// Registers the rule for the solution; a rule of the same entity and name replaces the one
        /// registered before, so a configuration built again adds no duplicates.
        /// </summary>
        public void AddRule(string solutionName, BusinessRuleConfiguration rule)
        {
            lock (sync)
            {
                if (!rules.TryGetValue(solutionName ?? "", out List<BusinessRuleConfiguration> list))
                {
                    list = new List<BusinessRuleConfiguration>();
                    rules[solutionName ?? ""] = list;
                }
                list.RemoveAll(r => r.BusinessEntityName == rule.BusinessEntityName && r.Name == rule.Name);
                list.Add(rule);
            }
        }

        /// <summary>
        /// The solution's rules of the business entity configuration for the context, in the
        /// order they were registered.
        /// </summary>
        public List<BusinessRuleConfiguration> GetRules(string solutionName, string businessEntityName, RuleExecutionContext context)
        {
            lock (sync)
            {
                if (!rules.TryGetValue(solutionName ?? "", out List<BusinessRuleConfiguration> list))
                    return new List<BusinessRuleConfiguration>();
                return list.FindAll(r => r.BusinessEntityName == businessEntityName
                    && Enum.TryParse(r.Context, true, out RuleExecutionContext ruleContext) && ruleContext == context);
            }
        }
    }
}
