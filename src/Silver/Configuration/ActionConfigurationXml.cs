using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// Reads the attributes and child lists of the action sections (methods, triggers, exports,
    /// prints, copy actions, security, rules). A missing node or attribute gives the default, and
    /// the default of a text is "", because callers trim and measure texts without a null check.
    /// </summary>
    internal static class ActionConfigurationXml
    {
        public static string Text(XmlNode node, string name, string defaultValue = "")
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// "true" or "1" (any case) is true; a missing or blank attribute gives the default; any
        /// other text is false.
        /// </summary>
        public static bool Flag(XmlNode node, string name, bool defaultValue = false)
        {
            string value = Text(node, name, null);
            if (string.IsNullOrWhiteSpace(value)) return defaultValue;
            value = value.Trim().ToLowerInvariant();
            return value == "true" || value == "1";
        }

        public static List<T> List<T>(XmlNode parent, string xpath, Func<XmlNode, T> parse)
        {
            List<T> result = new List<T>();
            if (parent != null)
            {
                foreach (XmlNode node in parent.SelectNodes(xpath)) result.Add(parse(node));
            }
            return result;
        }

        /// <summary>
        /// The child element parsed, or null when the parent has no such child.
        /// </summary>
        public static T Optional<T>(XmlNode parent, string xpath, Func<XmlNode, T> parse) where T : class
        {
            XmlNode node = parent?.SelectSingleNode(xpath);
            return node == null ? null : parse(node);
        }
    }
}
