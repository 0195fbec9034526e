using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// A business rule of an entity (BusinessEntityConfiguration.BusinessRules), which
    /// SilverBusinessControllerCache registers per solution in SilverBusinessRulesCache. In the
    /// context it names (a RuleExecutionContext member, e.g. "BeforeCreate", "Update",
    /// "Delete"), the rule fails the operation with Message when one of its constraints does not
    /// hold, and otherwise performs its actions.
    /// XML (BusinessEntity/BusinessRules/BusinessRule):
    /// &lt;BusinessRule name="" context="BeforeCreate" message=""&gt;
    ///   &lt;Constraints&gt;&lt;Constraint .../&gt;&lt;/Constraints&gt;&lt;Actions&gt;&lt;Action .../&gt;&lt;/Actions&gt;
    /// &lt;/BusinessRule&gt;
    /// </summary>
    public class BusinessRuleConfiguration
    {
        public BusinessRuleConfiguration(XmlNode node, string businessEntityName)
        {
            Name = Text(node, "name");
            BusinessEntityName = businessEntityName;
            Context = Text(node, "context");
            Message = Text(node, "message");
            Constraints = SilverExportConstraint.ParseAll(node, "Constraints");
            Actions = List(node, "Actions/Action", n => new BusinessRuleAction(n));
        }

        public string Name { get; }

        /// <summary>
        /// The name of the business entity whose configuration holds the rule.
        /// </summary>
        public string BusinessEntityName { get; }

        public string Context { get; }

        public string Message { get; }

        public List<SilverExportConstraint> Constraints { get; }

        public List<BusinessRuleAction> Actions { get; }

        /// <summary>
        /// The rules of a BusinessEntity node, named after that node's name attribute.
        /// </summary>
        public static List<BusinessRuleConfiguration> ParseAll(XmlNode entityNode)
        {
            string entityName = Text(entityNode, "name");
            return List(entityNode, "BusinessRules/BusinessRule", n => new BusinessRuleConfiguration(n, entityName));
        }
    }

    /// <summary>
    /// What a rule does on another controller: Type "create" makes a record of BusinessEntity in
    /// BusinessController; "update" and "delete" act on the record whose key is the value of the
    /// rule entity's KeyProperty. The transformations set the record's properties as those of a
    /// copy action do, with the rule's entity as the source.
    /// XML: &lt;Action type="create|update|delete" businessController="" businessEntity="" keyProperty=""&gt;
    ///   &lt;Transformations .../&gt;&lt;/Action&gt;
    /// </summary>
    public class BusinessRuleAction
    {
        public BusinessRuleAction(XmlNode node)
        {
            Type = Text(node, "type", "create");
            BusinessController = Text(node, "businessController");
            BusinessEntity = Text(node, "businessEntity");
            KeyProperty = Text(node, "keyProperty");
            Transformations = SilverCopyActionTransformations.Parse(node);
        }

        public string Type { get; }

        public string BusinessController { get; }

        public string BusinessEntity { get; }

        public string KeyProperty { get; }

        public SilverCopyActionTransformations Transformations { get; }
    }
}
