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
    public class BusinessEntityMethod : SilverConstrainedActionBase
    {
        public BusinessEntityMethod(XmlNode node) : base(node)
        {
        }

        /// <summary>
        /// The methods of a BusinessEntity node.
        /// </summary>
        public static List<BusinessEntityMethod> ParseAll(XmlNode entityNode)
        {
            return List(entityNode, "Methods/Method", n => new BusinessEntityMethod(n));
        }
    }
}
