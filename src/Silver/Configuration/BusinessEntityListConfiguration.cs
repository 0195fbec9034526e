using Silver.Rules.Interfaces;
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A BusinessEntityLists/BusinessEntityList element: name, version, businessEntityName (a
    /// BusinessEntities/BusinessEntity of the same document), uiName, domain and identifier (where
    /// the export functions are evaluated), allowExportExcel (default false),
    /// allowExportExcelFunction, and the query extensions of each domain (BusinessEntityListDomains).
    /// </summary>
    public class BusinessEntityListConfiguration
    {
        public BusinessEntityListConfiguration(XmlNode node)
        {
            UiName = ConfigXml.Text(node, "uiName");
            XmlNode entityNode = ConfigXml.Named(node.OwnerDocument, "BusinessEntities/BusinessEntity", ConfigXml.Text(node, "businessEntityName", null));
            EntityConfiguration = entityNode == null ? null : BusinessEntityConfiguration.GetBusinessEntityConfiguration(entityNode);
            Domain = ConfigXml.Text(node, "domain");
            Identifier = ConfigXml.Text(node, "identifier");
            AllowExportExcel = ConfigXml.Bool(node, "allowExportExcel");
            AllowExportExcelFunction = ConfigXml.Text(node, "allowExportExcelFunction");
            Domains = new BusinessEntityListDomains(node);
            AllowExportExcelBasementCall = BasementCallConfiguration.Parse(node, "AllowExportExcelBasementCall");
        }

        public string UiName { get; set; }

        public BusinessEntityConfiguration EntityConfiguration { get; set; }

        public string Domain { get; set; }

        public string Identifier { get; set; }

        public bool AllowExportExcel { get; set; }

        public string AllowExportExcelFunction { get; set; }

        public BasementCallConfiguration AllowExportExcelBasementCall { get; set; }

        public BusinessEntityListDomains Domains { get; set; }
    }

    /// <summary>
    /// A list as a controller or an entity shows it: the MainList of a BusinessController or a
    /// LinkedList of an Entity. Attributes: baseList (the BusinessEntityList it shows), name
    /// (default baseList), uiName (default the base list's), visible (default true),
    /// visibleFunction, domain and identifier (where visibleFunction is evaluated), and its own
    /// query extensions. An Entity child gives the configuration of the list's entities; without
    /// one it is the base list's business entity with no linked lists.
    /// </summary>
    public class SilverBusinessEntityListConfiguration : IRuleSilverBusinessEntityListConfiguration
    {
        /// <summary>
        /// A listName replaces the node's baseList; a null node with a listName is a plain view of
        /// that list.
        /// </summary>
        public SilverBusinessEntityListConfiguration(XmlNode node, XmlDocument document, string listName)
        {
            BaseListName = listName ?? ConfigXml.Text(node, "baseList");
            XmlNode baseNode = ConfigXml.Named(document, "BusinessEntityLists/BusinessEntityList", BaseListName);
            Base = baseNode == null ? null : new BusinessEntityListConfiguration(baseNode);
            Name = ConfigXml.Text(node, "name", BaseListName);
            UiName = ConfigXml.Text(node, "uiName", Base?.UiName ?? "");
            Visible = ConfigXml.Bool(node, "visible", true);
            VisibleFunction = ConfigXml.Text(node, "visibleFunction");
            Domain = ConfigXml.Text(node, "domain");
            Identifier = ConfigXml.Text(node, "identifier");
            Domains = new BusinessEntityListDomains(node);
            CopyActions = SilverCopyAction.ParseAll(node);
            VisibleBasementCall = BasementCallConfiguration.Parse(node, "VisibleBasementCall");
            XmlNode entityNode = node?.SelectSingleNode("Entity");
            if (entityNode != null)
            {
                EntityConfiguration = new SilverBusinessEntityConfiguration(entityNode, document);
            }
            else if (Base?.EntityConfiguration != null)
            {
                EntityConfiguration = new SilverBusinessEntityConfiguration(Base.EntityConfiguration);
            }
        }

        public string Name { get; set; }

        public string BaseListName { get; set; }

        public string UiName { get; set; }

        public BusinessEntityListConfiguration Base { get; set; }

        public SilverBusinessEntityConfiguration EntityConfiguration { get; set; }

        public bool Visible { get; set; }

        public string VisibleFunction { get; set; }

        public BasementCallConfiguration VisibleBasementCall { get; set; }

        public List<SilverCopyAction> CopyActions { get; set; } = new List<SilverCopyAction>();

        public string Domain { get; set; }

        public string Identifier { get; set; }

        public BusinessEntityListDomains Domains { get; set; }
    }

    /// <summary>
    /// Names of properties a list leaves out of what it fetches.
    /// </summary>
    public class SilverBusinessEntityListExcludeProperties : List<string>
    {
    }

    /// <summary>
    /// The filters a list appends to its search, per domain: the child elements OleDB, OData, ESE
    /// and ESERepository of a list, each with Where children (propertyName, propertyValue,
    /// operator, and for OleDB and ESE inValues and inLookUp). Each domain is there, with no
    /// filters, when the list names none.
    /// </summary>
    public class BusinessEntityListDomains
    {
        public BusinessEntityListDomains(XmlNode listNode)
        {
            OleDB = new BusinessEntityListDomain<OleDB.BusinessEntityListQueryExtensionsWhereAppend>(listNode?.SelectSingleNode("OleDB"));
            OData = new BusinessEntityListDomain<OData.BusinessEntityListQueryExtensionsWhereAppend>(listNode?.SelectSingleNode("OData"));
            ESE = new BusinessEntityListDomain<ESE.BusinessEntityListQueryExtensionsWhereAppend>(listNode?.SelectSingleNode("ESE"));
            ESERepository = new BusinessEntityListDomain<ESERepository.BusinessEntityListQueryExtensionsWhereAppend>(listNode?.SelectSingleNode("ESERepository"));
        }

        public BusinessEntityListDomain<OleDB.BusinessEntityListQueryExtensionsWhereAppend> OleDB { get; }

        public BusinessEntityListDomain<OData.BusinessEntityListQueryExtensionsWhereAppend> OData { get; }

        public BusinessEntityListDomain<ESE.BusinessEntityListQueryExtensionsWhereAppend> ESE { get; }

        public BusinessEntityListDomain<ESERepository.BusinessEntityListQueryExtensionsWhereAppend> ESERepository { get; }
    }

    public class BusinessEntityListDomain<T> where T : BusinessEntityListQueryExtensionsWhereAppendBase, new()
    {
        public BusinessEntityListDomain(XmlNode domainNode)
        {
            QueryExtensions.Where.Appends = ConfigXml.List(domainNode, "Where", n =>
            {
                T append = new T();
                append.Read(n);
                return append;
            });
        }

        public BusinessEntityListQueryExtensions<T> QueryExtensions { get; } = new BusinessEntityListQueryExtensions<T>();
    }

    public class BusinessEntityListQueryExtensions<T>
    {
        public BusinessEntityListQueryExtensionsWhere<T> Where { get; } = new BusinessEntityListQueryExtensionsWhere<T>();
    }

    public class BusinessEntityListQueryExtensionsWhere<T>
    {
        public List<T> Appends { get; set; } = new List<T>();
    }

    /// <summary>
    /// One filter: PropertyValue is a literal, or "BusinessEntityProperty:X" (the parent record's
    /// X) or a session property, as the controller resolves it.
    /// </summary>
    public abstract class BusinessEntityListQueryExtensionsWhereAppendBase
    {
        public string PropertyName { get; set; } = "";

        public string PropertyValue { get; set; } = "";

        public string Operator { get; set; } = "";

        internal virtual void Read(XmlNode node)
        {
            PropertyName = ConfigXml.Text(node, "propertyName");
            PropertyValue = ConfigXml.Text(node, "propertyValue");
            Operator = ConfigXml.Text(node, "operator");
        }
    }
}
