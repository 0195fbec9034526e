using System.Xml;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Fills an XML template (see TemplateGenerator); values are escaped by the document. Its
    /// nodes are typed object so that HtmlGenerator, an XmlExport over HTML nodes, can share the
    /// controller's data source handler.
    /// </summary>
    public class XmlExportBase : TemplateGenerator<object>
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

        protected override IEnumerable<object> Children(object node)
        {
            return ((XmlNode)node).ChildNodes.Cast<XmlNode>();
        }

        protected override bool IsRepeater(object node)
        {
            return node is XmlElement element && element.LocalName == "SilverRepeater";
        }

        protected override string Attribute(object node, string name)
        {
            return ((XmlElement)node).GetAttribute(name);
        }

        protected override object CopyBefore(object node, object reference)
        {
            XmlNode referenceNode = (XmlNode)reference;
            return referenceNode.ParentNode.InsertBefore(((XmlNode)node).CloneNode(true), referenceNode);
        }

        protected override void Remove(object node)
        {
            ((XmlNode)node).ParentNode.RemoveChild((XmlNode)node);
        }

        protected override void FillValues(object value)
        {
            XmlNode node = (XmlNode)value;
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
    /// hands to its repeaters. Nothing reads the export's configuration that the controller gives.
    /// </summary>
    public class XmlExport : XmlExportBase
    {
        public XmlExport(SilverExport configuration)
        {
        }
    }
}
