using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// A named query that the value evaluator runs on the domain and identifier its caller names
    /// (the element that holds the call carries them). Each "?" in the query takes the value of the
    /// next parameter, an expression the evaluator resolves (an entity property, a security
    /// property such as "SilverSession.Email", or a constant); the first column of the first row,
    /// read as DataType, is the value.
    /// XML: &lt;XxxBasementCall name="" query="SELECT ... WHERE ID = ?" dataType="boolean"&gt;&lt;Parameter value="ID"/&gt;&lt;/XxxBasementCall&gt;
    /// </summary>
    public class BasementCallConfiguration
    {
        private BasementCallConfiguration()
        {
        }

        public BasementCallConfiguration(XmlNode node)
        {
            Name = Text(node, "name");
            Query = Text(node, "query");
            DataType = Text(node, "dataType", "string");
            Parameters = List(node, "Parameter", p => Text(p, "value"));
        }

        public string Name { get; }

        public string Query { get; }

        /// <summary>
        /// The data-type token of the value (Silver.Core.Utils tokens); "string" when absent.
        /// </summary>
        public string DataType { get; }

        public List<string> Parameters { get; }

        /// <summary>
        /// The call in the parent's child element of that name, or null when there is none: callers
        /// test the call for null before they evaluate it.
        /// </summary>
        public static BasementCallConfiguration Parse(XmlNode parent, string elementName)
        {
            return Optional(parent, elementName, n => new BasementCallConfiguration(n));
        }
    }
}
