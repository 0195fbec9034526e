using Silver.Rules.Interfaces;
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A BusinessEntities/BusinessEntity element. Attributes: name, version, uiName, solutionName,
    /// composition ("SingleEntity" by default, "LinkedEntity" or "SynchedEntity"). Children:
    /// BaseEntity (each a BaseEntityConfigurationMapping; its Property children are the entity's
    /// properties), Property (a property of no base entity, by default of type "Injection") and
    /// Identifier (IdentifierInfo).
    /// </summary>
    public class BusinessEntityConfiguration : IRuleBusinessEntityConfiguration
    {
        public static BusinessEntityConfiguration GetBusinessEntityConfiguration(XmlNode node)
        {
            return new BusinessEntityConfiguration(node);
        }

        public BusinessEntityConfiguration(XmlNode node)
        {
            Name = ConfigXml.Text(node, "name");
            Version = ConfigXml.Text(node, "version");
            UiName = ConfigXml.Text(node, "uiName");
            SolutionName = ConfigXml.Text(node, "solutionName");
            Composition = ConfigXml.Text(node, "composition", "SingleEntity");
            foreach (XmlNode baseEntityNode in ConfigXml.Nodes(node, "BaseEntity"))
            {
                BaseEntityConfigurationMapping mapping = new BaseEntityConfigurationMapping(baseEntityNode);
                BaseEntityMappings.Add(mapping);
                PropertyMappings.AddRange(mapping.BaseEntity.PropertyMappings.Zip(ConfigXml.Nodes(baseEntityNode, "Property"), (p, n) => new BusinessEntityPropertyMapping(p, n)));
            }
            foreach (XmlNode propertyNode in ConfigXml.Nodes(node, "Property"))
            {
                PropertyMappings.Add(new BusinessEntityPropertyMapping(new BaseEntityPropertyMapping(propertyNode, ""), propertyNode));
            }
            Identifiers.IdentifierList = ConfigXml.List(node, "Identifier", n => new IdentifierInfo(n));
            Triggers = BusinessEntityTrigger.ParseAll(node);
            Methods = BusinessEntityMethod.ParseAll(node);
            Security = BusinessEntitySecurityConfiguration.Parse(node);
            BusinessRules = BusinessRuleConfiguration.ParseAll(node);
        }

        public string Name { get; set; }

        public string Version { get; set; }

        public string UiName { get; set; }

        /// <summary>
        /// The solution whose data the entity belongs to; "" means the controller's solution.
        /// </summary>
        public string SolutionName { get; set; }

        public string Composition { get; set; }

        /// <summary>
        /// In document order, which is the order base entities are added to a business entity.
        /// </summary>
        public List<BaseEntityConfigurationMapping> BaseEntityMappings { get; } = new List<BaseEntityConfigurationMapping>();

        public BusinessEntityPropertyMappings PropertyMappings { get; } = new BusinessEntityPropertyMappings();

        public Identifiers Identifiers { get; } = new Identifiers();

        public List<BusinessEntityTrigger> Triggers { get; }

        public List<BusinessEntityMethod> Methods { get; }

        public BusinessEntitySecurityConfiguration Security { get; }

        public List<BusinessRuleConfiguration> BusinessRules { get; }
    }

    /// <summary>
    /// A BaseEntity element of a business entity: behaviour ("Main" by default, "Linked", "Link"
    /// or "Synched"), addNewOrder (default 0), addNewMode (AddNewModes, default Default),
    /// deleteMode (DeleteModes, default Allowed), and the base entity itself (BaseEntityConfiguration).
    /// </summary>
    public class BaseEntityConfigurationMapping
    {
        public BaseEntityConfigurationMapping(XmlNode node)
        {
            Name = ConfigXml.Text(node, "name");
            Behaviour = ConfigXml.Text(node, "behaviour", "Main");
            AddNewOrder = ConfigXml.Int(node, "addNewOrder");
            AddNewMode = ConfigXml.Enum(node, "addNewMode", AddNewModes.Default);
            DeleteMode = ConfigXml.Enum(node, "deleteMode", DeleteModes.Allowed);
            BaseEntity = new BaseEntityConfiguration(node);
        }

        public string Name { get; set; }

        public string Behaviour { get; set; }

        public bool BehaviourIsSynced
        {
            get { return Behaviour == "Synched"; }
        }

        public int AddNewOrder { get; set; }

        public AddNewModes AddNewMode { get; set; }

        public DeleteModes DeleteMode { get; set; }

        public BaseEntityConfiguration BaseEntity { get; set; }
    }

    /// <summary>
    /// The stored record a base entity stands for: name (the table or resource), businessObject
    /// (the name of the document's BusinessObject that stores it), domain (default "OleDB"),
    /// domainIdentifier (the solution domain it lives in), betaMode (OData, default false), and
    /// its Property children (BaseEntityPropertyMapping).
    /// </summary>
    public class BaseEntityConfiguration
    {
        public BaseEntityConfiguration(XmlNode node)
        {
            Name = ConfigXml.Text(node, "name");
            BusinessObjectName = ConfigXml.Text(node, "businessObject");
            Domain = ConfigXml.Text(node, "domain", "OleDB");
            DomainIdentifier = ConfigXml.Text(node, "domainIdentifier");
            Domains.OData.BetaMode = ConfigXml.Bool(node, "betaMode");
            PropertyMappings = ConfigXml.List(node, "Property", n => new BaseEntityPropertyMapping(n, Name));
        }

        public string Name { get; set; }

        public string BusinessObjectName { get; set; }

        public string Domain { get; set; }

        public string DomainIdentifier { get; set; }

        public BaseEntityDomains Domains { get; } = new BaseEntityDomains();

        public List<BaseEntityPropertyMapping> PropertyMappings { get; }
    }

    public class BaseEntityDomains
    {
        /// <summary>
        /// Set at run time for the repository domains, which store through OleDB.
        /// </summary>
        public OleDBBaseEntityConfiguration OleDB { get; set; } = new OleDBBaseEntityConfiguration();

        public ODataBaseEntityConfiguration OData { get; } = new ODataBaseEntityConfiguration();
    }

    public class OleDBBaseEntityConfiguration
    {
        /// <summary>
        /// "" unless set at run time; the connection is then the one of the solution domain that
        /// DomainIdentifier names.
        /// </summary>
        public string ConnectionString { get; set; } = "";
    }

    public class ODataBaseEntityConfiguration
    {
        /// <summary>
        /// Reads the business object's service root with "v1/" turned into "v1/Beta/".
        /// </summary>
        public bool BetaMode { get; set; }
    }

    public class Identifiers
    {
        public List<IdentifierInfo> IdentifierList { get; set; } = new List<IdentifierInfo>();
    }

    /// <summary>
    /// An Identifier element: name (a data domain identifier) and owner (IdentifierOwner, default
    /// Solution).
    /// </summary>
    public class IdentifierInfo
    {
        public IdentifierInfo(XmlNode node)
        {
            Identifier = ConfigXml.Text(node, "name");
            Owner = ConfigXml.Enum(node, "owner", IdentifierOwner.Solution);
        }

        public string Identifier { get; set; }

        public IdentifierOwner Owner { get; set; }
    }
}
