using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// Reads the attributes and child elements of the configuration documents. An absent node or
    /// attribute gives the default; a present value that is not a valid boolean, number or enum
    /// member throws, so a typing mistake in a document is not silently taken as the default.
    /// </summary>
    internal static class ConfigXml
    {
        public static string Text(XmlNode node, string name, string fallback = "")
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return attribute != null ? attribute.Value : fallback;
        }

        public static bool Bool(XmlNode node, string name, bool fallback = false)
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return attribute != null ? XmlConvert.ToBoolean(attribute.Value.Trim().ToLowerInvariant()) : fallback;
        }

        /// <summary>
        /// "true" or "1" (any case) is true; a missing or blank attribute gives the default; any
        /// other text is false. The action sections (methods, triggers, exports, prints, copy
        /// actions, security, rules) read their flags so.
        /// </summary>
        public static bool Flag(XmlNode node, string name, bool fallback = false)
        {
            string value = Text(node, name, null);
            if (string.IsNullOrWhiteSpace(value)) return fallback;
            value = value.Trim().ToLowerInvariant();
            return value == "true" || value == "1";
        }

        public static int Int(XmlNode node, string name, int fallback = 0)
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return attribute != null ? XmlConvert.ToInt32(attribute.Value.Trim()) : fallback;
        }

        public static T Enum<T>(XmlNode node, string name, T fallback) where T : struct, System.Enum
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return attribute != null ? System.Enum.Parse<T>(attribute.Value.Trim(), true) : fallback;
        }

        public static IEnumerable<XmlNode> Nodes(XmlNode node, string xpath)
        {
            return node == null ? Enumerable.Empty<XmlNode>() : node.SelectNodes(xpath).Cast<XmlNode>();
        }

        public static List<T> List<T>(XmlNode node, string xpath, Func<XmlNode, T> make)
        {
            return Nodes(node, xpath).Select(make).ToList();
        }

        /// <summary>
        /// The child element parsed, or null when the parent has no such child.
        /// </summary>
        public static T Optional<T>(XmlNode parent, string xpath, Func<XmlNode, T> parse) where T : class
        {
            XmlNode node = parent?.SelectSingleNode(xpath);
            return node == null ? null : parse(node);
        }

        /// <summary>
        /// The element under the document's root at the given path whose name attribute equals
        /// the name, or null. The name is compared, not pasted into the XPath.
        /// </summary>
        public static XmlNode Named(XmlDocument document, string path, string name)
        {
            if (name == null) return null;
            return Nodes(document?.DocumentElement, path).FirstOrDefault(n => Text(n, "name", null) == name);
        }
    }
}
