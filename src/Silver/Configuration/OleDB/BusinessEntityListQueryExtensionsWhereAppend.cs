using System.Xml;

namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensionsWhereAppend : BusinessEntityListQueryExtensionsWhereAppendBase
    {
        /// <summary>
        /// The values an IN or NOTIN operator compares with.
        /// </summary>
        public string InValues { get; set; } = "";

        /// <summary>
        /// A look-up whose values an IN or NOTIN operator compares with.
        /// </summary>
        public string InLookUp { get; set; } = "";

        internal override void Read(XmlNode node)
        {
            base.Read(node);
            InValues = ConfigXml.Text(node, "inValues");
            InLookUp = ConfigXml.Text(node, "inLookUp");
        }
    }
}
