using System.Xml;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Fills an XML template (see TemplateGenerator); values are escaped by the document.
    /// </summary>
    public class XmlExportBase : TemplateGenerator<XmlNode>
    {
        /// <summary>
        /// The filled template; throws FileNotFoundException when the template is missing.
        /// </summary>
        public XmlDocument Export(string templateFileName)
        {
            if (!File.Exists(templateFileName))
            {
                throw new FileNotFoundException("XmlExport: template [" + templateFileName + "] not found", templateFileName);
            }
            XmlDocument document = new XmlDocument();
            document.Load(templateFileName);
            FillDocument(document);
            return document;
        }

        protected override IEnumerable<XmlNode> Children(XmlNode node)
        {
            return node.ChildNodes.Cast<XmlNode>();
        }

        protected override bool IsRepeater(XmlNode node)
        {
            return node is XmlElement && node.LocalName == "SilverRepeater";
        }

        protected override string Attribute(XmlNode node, string name)
        {
            return ((XmlElement)node).GetAttribute(name);
        }

        protected override XmlNode CopyBefore(XmlNode node, XmlNode reference)
        {
            return reference.ParentNode.InsertBefore(node.CloneNode(true), reference);
        }

        protected override void Remove(XmlNode node)
        {
            node.ParentNode.RemoveChild(node);
        }

        protected override void FillValues(XmlNode node)
        {
            if (node is XmlText || node is XmlCDataSection)
            {
                node.Value = Replace(node.Value, v => v);
            }
            else if (node.Attributes != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    attribute.Value = Replace(attribute.Value, v => v);
                }
            }
        }
    }

    /// <summary>
    /// The XML template of an export (ExportMethod), filled from the entity that the controller
    /// hands to its repeaters.
    /// </summary>
    public class XmlExport : XmlExportBase
    {
        public XmlExport(SilverExport configuration)
        {
            Configuration = configuration;
        }

        public SilverExport Configuration { get; }
    }
}
