using System.Net;
using System.Text;
using HtmlAgilityPack;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Fills the HTML template of a print (PrintMethod) the way XmlExport fills an XML one (see
    /// TemplateGenerator); values are HTML-encoded.
    /// </summary>
    public class HtmlGenerator : TemplateGenerator<HtmlNode>
    {
        public HtmlGenerator(SilverPrint configuration)
        {
            Configuration = configuration;
        }

        public SilverPrint Configuration { get; }

        /// <summary>
        /// The filled document of the last Generate.
        /// </summary>
        public HtmlDocument GeneratedHtmlDocument { get; private set; }

        public bool Generate(string templatePath)
        {
            Errors.Clear();
            GeneratedHtmlDocument = null;
            if (!File.Exists(templatePath))
            {
                Errors.Add(new Error("HtmlGenerator: template [" + templatePath + "] not found"));
                return false;
            }
            HtmlDocument document = new HtmlDocument();
            document.OptionOutputOriginalCase = true;
            document.Load(templatePath);
            FillDocument(document.DocumentNode);
            GeneratedHtmlDocument = document;
            return Errors.Count == 0;
        }

        public void SaveHtml(string path)
        {
            Save(() => GeneratedHtmlDocument.Save(path, new UTF8Encoding(false)));
        }

        public void SaveHtml(Stream stream)
        {
            Save(() => GeneratedHtmlDocument.Save(stream, new UTF8Encoding(false)));
        }

        private void Save(Action save)
        {
            if (GeneratedHtmlDocument == null)
            {
                Errors.Add(new Error("HtmlGenerator: no generated document to save"));
                return;
            }
            try
            {
                save();
            }
            catch (Exception exception)
            {
                Errors.Add(new Error("HtmlGenerator: save failed: " + exception.Message));
            }
        }

        protected override IEnumerable<HtmlNode> Children(HtmlNode node)
        {
            return node.ChildNodes;
        }

        protected override bool IsRepeater(HtmlNode node)
        {
            return node.NodeType == HtmlNodeType.Element && string.Equals(node.Name, "SilverRepeater", StringComparison.OrdinalIgnoreCase);
        }

        protected override string Attribute(HtmlNode node, string name)
        {
            return node.GetAttributeValue(name, "");
        }

        protected override HtmlNode CopyBefore(HtmlNode node, HtmlNode reference)
        {
            return reference.ParentNode.InsertBefore(node.CloneNode(true), reference);
        }

        protected override void Remove(HtmlNode node)
        {
            node.Remove();
        }

        protected override void FillValues(HtmlNode node)
        {
            // Text and attribute values are raw HTML here, so the values are encoded.
            if (node is HtmlTextNode text)
            {
                text.Text = Replace(text.Text, WebUtility.HtmlEncode);
            }
            foreach (HtmlAttribute attribute in node.Attributes.Where(a => a.Value != null && a.Value.Contains('{')))
            {
                attribute.Value = Replace(attribute.Value, WebUtility.HtmlEncode);
            }
        }
    }
}
