using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// A security check: a function expression (Method) or a basement call (MethodBasementCall)
    /// on Domain and Identifier, whose value is a bool that allows the action.
    /// XML: &lt;Security method="" domain="" identifier=""&gt;&lt;MethodBasementCall .../&gt;&lt;/Security&gt;
    /// </summary>
    public class SecurityConfiguration
    {
        public SecurityConfiguration(XmlNode node)
        {
            Method = Text(node, "method");
            MethodBasementCall = BasementCallConfiguration.Parse(node, "MethodBasementCall");
            Domain = Text(node, "domain");
            Identifier = Text(node, "identifier");
        }

        public string Method { get; }

        public BasementCallConfiguration MethodBasementCall { get; }

        public string Domain { get; }

        public string Identifier { get; }

        /// <summary>
        /// The check in the parent's child element of that name, or null (no restriction) when
        /// there is none.
        /// </summary>
        public static SecurityConfiguration Parse(XmlNode parent, string elementName = "Security")
        {
            return Optional(parent, elementName, n => new SecurityConfiguration(n));
        }
    }

    /// <summary>
    /// The security of a business entity (BusinessEntityConfiguration.Security): whether its CRUD
    /// actions are logged, and a check per operation, null where the operation is not restricted.
    /// XML: &lt;Security useLog="true"&gt;&lt;Read method=""/&gt;&lt;Create/&gt;&lt;Update/&gt;&lt;Delete/&gt;&lt;/Security&gt;
    /// (each operation element has the form of SecurityConfiguration).
    /// </summary>
    public class BusinessEntitySecurityConfiguration
    {
        /// <summary>
        /// A null node gives no logging and no checks.
        /// </summary>
        public BusinessEntitySecurityConfiguration(XmlNode node)
        {
            UseLog = Flag(node, "useLog");
            Read = SecurityConfiguration.Parse(node, "Read");
            Create = SecurityConfiguration.Parse(node, "Create");
            Update = SecurityConfiguration.Parse(node, "Update");
            Delete = SecurityConfiguration.Parse(node, "Delete");
        }

        public bool UseLog { get; }

        public SecurityConfiguration Read { get; }

        public SecurityConfiguration Create { get; }

        public SecurityConfiguration Update { get; }

        public SecurityConfiguration Delete { get; }

        /// <summary>
        /// The entity node's Security element; never null, since LogCrudAction reads UseLog
        /// without a check.
        /// </summary>
        public static BusinessEntitySecurityConfiguration Parse(XmlNode entityNode)
        {
            return new BusinessEntitySecurityConfiguration(entityNode?.SelectSingleNode("Security"));
        }
    }
}
