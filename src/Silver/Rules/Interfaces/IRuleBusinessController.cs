namespace Silver.Rules.Interfaces
{
    /// <summary>
    /// What the rules engine reaches of a business controller: its parts, and entity create,
    /// update, delete and validation that a rule may start itself (calledFromRule, with the lock
    /// of the rule that started it).
    /// </summary>
    public interface IRuleBusinessController
    {
        IRuleBusinessControllerConfiguration Configuration { get; }

        IRuleBusinessObjects BusinessObjects { get; }

        IRuleSilverBusinessEntity MainBusinessEntity { get; }

        IRuleSilverBusinessEntityList MainList { get; }

        List<IRuleBusinessEntityProperty> SessionSecurityProperties { get; set; }

        /// <summary>
        /// The solution whose rules and locks apply to this controller.
        /// </summary>
        string SolutionName { get; }

        /// <summary>
        /// Another controller of the same solution and session by name (as its controller factory
        /// makes it); null when there is none.
        /// </summary>
        IRuleBusinessController GetController(string controllerName);

        /// <summary>
        /// The named business entity of this controller (its main one when the name is empty): a
        /// new one to create when keyValue is empty, otherwise the stored record with that key,
        /// or null when there is none.
        /// </summary>
        IRuleBusinessEntity GetBusinessEntity(string businessEntityName, string keyValue);

        IRuleBusinessEntity InstantiateBusinessEntity(IRuleBusinessEntityConfiguration businessEntityConfig, bool addNew);

        IRuleSilverBusinessEntityList InstantiateSilverBusinessEntityList(IRuleSilverBusinessEntityListConfiguration configuration);

        bool Create(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID);

        bool Update(IRuleBusinessEntity businessEntity, bool performTriggers, bool calledFromMethod, bool calledFromRule, string parentRuleLockID);

        bool Delete(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID);

        bool ServerValidateBasementCall(IRuleBusinessEntity businessEntity, string serverValidationFunction, string serverValidationDomain, string serverValidationDomainIdentifier, out bool showErrorMessage);
    }
}
