using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// A method of a business entity (BusinessEntityConfiguration.Methods), which
    /// IBusinessEntity.ExecuteMethod runs by name: when its security check and enable constraints
    /// pass, each transformation sets a property of the entity itself (from another property,
    /// PropertyName, or from PropertyValue evaluated as with copy actions). Pre-validation hides
    /// the button when the visibility constraints fail and disables it when the enable constraints
    /// or the security check fail.
    /// XML (BusinessEntity/Methods/Method):
    /// &lt;Method name="" uiName=""&gt;&lt;Security .../&gt;&lt;VisibilityConstraints&gt;&lt;Constraint .../&gt;&lt;/VisibilityConstraints&gt;
    ///   &lt;EnableConstraints&gt;...&lt;/EnableConstraints&gt;&lt;Transformations&gt;&lt;Transformation .../&gt;&lt;/Transformations&gt;&lt;/Method&gt;
    /// </summary>
    public class BusinessEntityMethod
    {
        public BusinessEntityMethod(XmlNode node)
        {
            Name = Text(node, "name");
            UiName = Text(node, "uiName", Name);
            Security = SecurityConfiguration.Parse(node);
            VisibilityConstraints = SilverExportConstraint.ParseAll(node, "VisibilityConstraints");
            EnableConstraints = SilverExportConstraint.ParseAll(node, "EnableConstraints");
            Transformations = SilverCopyActionTransformations.Parse(node);
        }

        public string Name { get; }

        /// <summary>
        /// The name shown to the user; the name when absent.
        /// </summary>
        public string UiName { get; set; }

        public SecurityConfiguration Security { get; }

        public List<SilverExportConstraint> VisibilityConstraints { get; }

        public List<SilverExportConstraint> EnableConstraints { get; }

        public SilverCopyActionTransformations Transformations { get; }

        /// <summary>
        /// The methods of a BusinessEntity node.
        /// </summary>
        public static List<BusinessEntityMethod> ParseAll(XmlNode entityNode)
        {
            return List(entityNode, "Methods/Method", n => new BusinessEntityMethod(n));
        }
    }
}
