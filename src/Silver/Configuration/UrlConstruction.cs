using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// How a URL to navigate to is built: BasePath followed by "?name=value&amp;..." for each
    /// parameter, whose value the caller resolves (e.g. "BusinessEntity:Base.Property").
    /// XML: &lt;SuccessUrl basePath="/done"&gt;&lt;Parameter name="id" value="BusinessEntity:Order.ID"/&gt;&lt;/SuccessUrl&gt;
    /// </summary>
    public class UrlConstruction
    {
        public UrlConstruction(XmlNode node)
        {
            BasePath = Text(node, "basePath");
            Parameters = List(node, "Parameter", p => new UrlConstructionParameter(p));
        }

        public string BasePath { get; }

        public List<UrlConstructionParameter> Parameters { get; }

        /// <summary>
        /// The construction in the parent's child element of that name, or null when there is none.
        /// </summary>
        public static UrlConstruction Parse(XmlNode parent, string elementName)
        {
            return Optional(parent, elementName, n => new UrlConstruction(n));
        }
    }

    public class UrlConstructionParameter
    {
        public UrlConstructionParameter(XmlNode node)
        {
            Name = Text(node, "name");
            Value = Text(node, "value");
        }

        public string Name { get; }

        public string Value { get; }
    }
}
