using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// Exports an entity to XML from a template, stored in a new record of the target entity
    /// (ExportMethod). Its members keep the lower-case names that ExportMethod reads.
    /// XML (Exports/Export of an entity configuration):
    /// &lt;Export name="" template="file.xml" targetBusinessController="" targetBusinessEntity="" fileUploader=""
    ///   visible="true" visibleFunction="" basementDomain="" basementIdentifier=""&gt;
    ///   &lt;VisibleBasementCall .../&gt;&lt;Constraints&gt;&lt;Constraint .../&gt;&lt;/Constraints&gt;
    ///   &lt;PreMethods .../&gt;&lt;PostMethods .../&gt;&lt;Transformations .../&gt;
    /// &lt;/Export&gt;
    /// </summary>
    public class SilverExport : SilverTemplateActionBase
    {
        public SilverExport(XmlNode node) : base(node)
        {
            name = Text(node, "name");
            template = Text(node, "template");
            targetBusinessController = Text(node, "targetBusinessController", null);
            targetBusinessEntity = Text(node, "targetBusinessEntity", null);
            fileUploader = Text(node, "fileUploader");
            visible = Flag(node, "visible", true);
            basementDomain = Text(node, "basementDomain");
            basementIdentifier = Text(node, "basementIdentifier");
        }

        public string name { get; }

        public string template { get; }

        /// <summary>
        /// Null when the export creates no target record.
        /// </summary>
        public string targetBusinessController { get; }

        public string targetBusinessEntity { get; }

        public string fileUploader { get; }

        /// <summary>
        /// True when absent; when false, the function or basement call decides.
        /// </summary>
        public bool visible { get; }

        public string basementDomain { get; }

        public string basementIdentifier { get; }

        /// <summary>
        /// The exports of an entity configuration node.
        /// </summary>
        public static List<SilverExport> ParseAll(XmlNode parent)
        {
            return List(parent, "Exports/Export", n => new SilverExport(n));
        }
    }

    /// <summary>
    /// What an export and a print read alike: the function or basement call that decides their
    /// visibility, the constraints on the entity, the entity methods run before and after, and
    /// the transformations that fill the target record.
    /// </summary>
    public abstract class SilverTemplateActionBase
    {
        protected SilverTemplateActionBase(XmlNode node)
        {
            visibleFunction = Text(node, "visibleFunction");
            visibleBasementCall = BasementCallConfiguration.Parse(node, "VisibleBasementCall");
            Constraints = SilverExportConstraint.ParseAll(node, "Constraints");
            PreMethods = List(node, "PreMethods/PreMethod", n => new SilverCopyActionPreMethod(n));
            PostMethods = List(node, "PostMethods/PostMethod", n => new SilverCopyActionPostMethod(n));
            Transformations = SilverCopyActionTransformations.Parse(node);
        }

        public string visibleFunction { get; }

        public BasementCallConfiguration visibleBasementCall { get; }

        public List<SilverExportConstraint> Constraints { get; }

        public List<SilverCopyActionPreMethod> PreMethods { get; }

        public List<SilverCopyActionPostMethod> PostMethods { get; }

        public SilverCopyActionTransformations Transformations { get; }
    }

    /// <summary>
    /// A condition on a property of the entity: its value must equal the value from
    /// PropertyValueBasementCall or PropertyValue (evaluated on BasementDomain and
    /// BasementDomainIdentifier, or an entity property, or literal). Exports, prints, copy actions,
    /// entity methods and business rules use it.
    /// XML: &lt;Constraint propertyName="" propertyValue="" operator="" basementDomain=""
    ///   basementDomainIdentifier=""&gt;&lt;PropertyValueBasementCall .../&gt;&lt;/Constraint&gt;
    /// </summary>
    public class SilverExportConstraint
    {
        public SilverExportConstraint(XmlNode node)
        {
            PropertyName = Text(node, "propertyName");
            PropertyValue = Text(node, "propertyValue");
            PropertyValueBasementCall = BasementCallConfiguration.Parse(node, "PropertyValueBasementCall");
            BasementDomain = Text(node, "basementDomain");
            BasementDomainIdentifier = Text(node, "basementDomainIdentifier");
            Operator = Text(node, "operator");
        }

        public string PropertyName { get; }

        public string PropertyValue { get; }

        public BasementCallConfiguration PropertyValueBasementCall { get; }

        public string BasementDomain { get; }

        public string BasementDomainIdentifier { get; }

        public string Operator { get; }

        /// <summary>
        /// The Constraint children of the parent's element of that name (e.g. "Constraints").
        /// </summary>
        public static List<SilverExportConstraint> ParseAll(XmlNode parent, string listElement)
        {
            return List(parent, listElement + "/Constraint", n => new SilverExportConstraint(n));
        }
    }
}
