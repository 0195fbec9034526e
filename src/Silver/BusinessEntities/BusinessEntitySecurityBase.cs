using Silver.Configuration;
using Silver.Core;
using Silver.Security;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Whether a session may see entities of a configuration, before any record is read: a valid
    /// privileged action for the entity shows it; else a configuration whose Security has no
    /// Read check is visible; else its check (Method, else MethodBasementCall, evaluated with the
    /// session's security properties in the entity's solution and main domain) must give true,
    /// and anything else, evaluation errors included (in Errors), hides it.
    /// </summary>
    public class BusinessEntitySecurityBase
    {
        private readonly PrivilegedActions privilegedActions;
        private readonly BusinessEntityProperties securityProperties;

        /// <param name="privilegedActions">The session's privileged actions; null for none.</param>
        public BusinessEntitySecurityBase(PrivilegedActions privilegedActions, BusinessEntityProperties securityProperties)
        {
            this.privilegedActions = privilegedActions ?? new PrivilegedActions();
            this.securityProperties = securityProperties;
        }

        /// <summary>
        /// The solution whose domains the checks run on; when null, the entity configuration's
        /// solution of the application the host loaded.
        /// </summary>
        public SilverSolutionConfiguration SolutionConfiguration { get; set; }

        public Errors Errors { get; } = new Errors();

        public EntityVisibility Evaluate(BusinessEntityConfiguration configuration)
        {
            SecurityConfiguration check = configuration.Security != null ? configuration.Security.Read : null;
            if (check == null || PrivilegedActionSecurity.IsAllowed(privilegedActions, configuration.Name)) return EntityVisibility.Visible;
            BaseEntityConfigurationMapping main = configuration.BaseEntityMappings.Find(m => m.Behaviour == "Main") ?? configuration.BaseEntityMappings.FirstOrDefault();
            BaseEntityConfiguration stored = main != null ? main.BaseEntity : null;
            ValueEvaluatorContext context = new ValueEvaluatorContext(null, configuration.SolutionName, stored != null ? stored.Domain : "", stored != null ? stored.DomainIdentifier : "", securityProperties, null, null);
            if (SolutionConfiguration != null) context.SolutionConfiguration = SolutionConfiguration;
            ValueEvaluator evaluator = new ValueEvaluator(context, "BusinessEntitySecurity [" + configuration.Name + "]: ");
            return evaluator.EvaluateSecurityCheck(check, Errors, "BusinessEntitySecurity [" + configuration.Name + "]: basement call expected") ? EntityVisibility.Visible : EntityVisibility.Hidden;
        }
    }
}
