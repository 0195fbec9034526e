using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// An entity as a controller shows it, from an Entity element: businessEntity (a
    /// BusinessEntities/BusinessEntity of the document, the Base), name (default businessEntity),
    /// uiName (default the business entity's), and the children LinkedList
    /// (SilverBusinessEntityListConfiguration), MatrixList (uiName) and Identifier
    /// (IdentifierInfo, owned by the controller level).
    /// </summary>
    public class SilverBusinessEntityConfiguration
    {
        /// <summary>
        /// Base stays null when the document has no such business entity.
        /// </summary>
        public SilverBusinessEntityConfiguration(XmlNode node, XmlDocument document)
        {
            string businessEntityName = ConfigXml.Text(node, "businessEntity");
            XmlNode baseNode = ConfigXml.Named(document, "BusinessEntities/BusinessEntity", businessEntityName);
            Base = baseNode == null ? null : BusinessEntityConfiguration.GetBusinessEntityConfiguration(baseNode);
            Name = ConfigXml.Text(node, "name", businessEntityName);
            UiName = ConfigXml.Text(node, "uiName", Base?.UiName ?? "");
            LinkedLists = ConfigXml.List(node, "LinkedList", n => new SilverBusinessEntityListConfiguration(n, document, null));
            MatrixLists = ConfigXml.List(node, "MatrixList", n => new SilverBusinessEntityMatrixList { UiName = ConfigXml.Text(n, "uiName") });
            Identifiers.IdentifierList = ConfigXml.List(node, "Identifier", n => new IdentifierInfo(n));
            CopyActions = SilverCopyAction.ParseAll(node);
            Exports = SilverExport.ParseAll(node);
            Prints = SilverPrint.ParseAll(node);
        }

        /// <summary>
        /// The business entity as it is, with no linked lists.
        /// </summary>
        public SilverBusinessEntityConfiguration(BusinessEntityConfiguration businessEntityConfiguration)
        {
            Base = businessEntityConfiguration;
            Name = businessEntityConfiguration.Name;
            UiName = businessEntityConfiguration.UiName;
        }

        public string Name { get; set; }

        public string UiName { get; set; }

        public BusinessEntityConfiguration Base { get; set; }

        public List<SilverBusinessEntityListConfiguration> LinkedLists { get; set; } = new List<SilverBusinessEntityListConfiguration>();

        public List<SilverBusinessEntityMatrixList> MatrixLists { get; set; } = new List<SilverBusinessEntityMatrixList>();

        public Identifiers Identifiers { get; } = new Identifiers();

        public List<SilverCopyAction> CopyActions { get; set; } = new List<SilverCopyAction>();

        public List<SilverExport> Exports { get; set; } = new List<SilverExport>();

        public List<SilverPrint> Prints { get; set; } = new List<SilverPrint>();
    }

    public class SilverBusinessEntityMatrixList
    {
        public string UiName { get; set; } = "";
    }

    /// <summary>
    /// An Entity element of a BusinessController: the entity (SilverBusinessEntityConfiguration)
    /// and how the controller uses it: behaviour (default "Main"), silverUserControlName,
    /// entityNotFoundMessage, active (default true), activeFunction, basementDomain and
    /// basementDomainIdentifier (where activeFunction is evaluated).
    /// </summary>
    public class SilverBusinessEntityConfigurationMapping
    {
        public SilverBusinessEntityConfigurationMapping(XmlNode node, XmlDocument document)
        {
            SilverBusinessEntityConfiguration = new SilverBusinessEntityConfiguration(node, document);
            Behaviour = ConfigXml.Text(node, "behaviour", "Main");
            SilverUserControlName = ConfigXml.Text(node, "silverUserControlName");
            EntityNotFoundMessage = ConfigXml.Text(node, "entityNotFoundMessage");
            Active = ConfigXml.Bool(node, "active", true);
            ActiveFunction = ConfigXml.Text(node, "activeFunction");
            BasementDomain = ConfigXml.Text(node, "basementDomain");
            BasementDomainIdentifier = ConfigXml.Text(node, "basementDomainIdentifier");
            ActiveBasementCall = BasementCallConfiguration.Parse(node, "ActiveBasementCall");
        }

        public SilverBusinessEntityConfiguration SilverBusinessEntityConfiguration { get; set; }

        public string Behaviour { get; set; }

        public string SilverUserControlName { get; set; }

        public string EntityNotFoundMessage { get; set; }

        public bool Active { get; set; }

        public string ActiveFunction { get; set; }

        public string BasementDomain { get; set; }

        public string BasementDomainIdentifier { get; set; }

        public BasementCallConfiguration ActiveBasementCall { get; set; }
    }
}
