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

        IRuleBusinessEntity InstantiateBusinessEntity(IRuleBusinessEntityConfiguration businessEntityConfig, bool addNew);

        IRuleSilverBusinessEntityList InstantiateSilverBusinessEntityList(IRuleSilverBusinessEntityListConfiguration configuration);

        bool Create(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID);

        bool Update(IRuleBusinessEntity businessEntity, bool performTriggers, bool calledFromMethod, bool calledFromRule, string parentRuleLockID);

        bool Delete(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID);

        bool ServerValidateBasementCall(IRuleBusinessEntity businessEntity, string serverValidationFunction, string serverValidationDomain, string serverValidationDomainIdentifier, out bool showErrorMessage);
    }
}
