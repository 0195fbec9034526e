/*
 * Fills an HTML template file with values and keeps the filled HtmlAgilityPack document for
 * saving. Generate loads the template and hands its root node to the inherited FillDocument. The
 * overrides below give that fill logic its access to HtmlAgilityPack nodes: children, repeater
 * elements, attributes, copying, removal and value replacement. Problems are collected in Errors
 * instead of being thrown. SaveHtml only writes something after a Generate has set
 * GeneratedHtmlDocument.
 */
using System.Net;
using System.Text;
using HtmlAgilityPack;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Fills the HTML template of a print (PrintMethod) the way XmlExport fills an XML one (see
    /// TemplateGenerator); values are HTML-encoded. It is an XmlExport so that the controller's
    /// data source handler, which serves XmlExports, serves it too (PrintMethod.PrintHtml).
    /// </summary>
    public class HtmlGenerator : XmlExport
    {
        public HtmlGenerator() : base(null)
        {
        }

        /// <summary>
        /// The filled document of the last Generate.
        /// </summary>
        public HtmlDocument GeneratedHtmlDocument { get; private set; }

        public bool Generate(string templatePath)
        {
            // Errors and the previous result are reset first, so a failed call never leaves an
            // older document for SaveHtml to write.
            Errors.Clear();
            GeneratedHtmlDocument = null;
            if (!File.Exists(templatePath))
            {
                Errors.Add(new Error("HtmlGenerator: template [" + templatePath + "] not found"));
                return false;
            }
            HtmlDocument document = new HtmlDocument();
            // Keeps tag and attribute names in the case the template uses when the document is
            // written out.
            document.OptionOutputOriginalCase = true;
            document.Load(templatePath);
            FillDocument(document.DocumentNode);
            GeneratedHtmlDocument = document;
            // The document is kept even when filling added errors; the result only reports whether
            // Errors stayed empty.
            return Errors.Count == 0;
        }

        public void SaveHtml(string path)
        {
            // UTF8Encoding(false) writes UTF-8 without a byte order mark.
            Save(() => GeneratedHtmlDocument.Save(path, new UTF8Encoding(false)));
        }

        public void SaveHtml(Stream stream)
        {
            Save(() => GeneratedHtmlDocument.Save(stream, new UTF8Encoding(false)));
        }

        /// <summary>
        /// Shared by both SaveHtml overloads: a missing document or an exception from the save ends
        /// up in Errors, never with the caller.
        /// </summary>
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

        protected override IEnumerable<object> Children(object node)
        {
            return ((HtmlNode)node).ChildNodes;
        }

        protected override bool IsRepeater(object value)
        {
            HtmlNode node = (HtmlNode)value;
            // Only element nodes count, and the name test ignores case, so <silverrepeater> and
            // <SilverRepeater> both mark a repeater.
            return node.NodeType == HtmlNodeType.Element && string.Equals(node.Name, "SilverRepeater", StringComparison.OrdinalIgnoreCase);
        }

        protected override string Attribute(object node, string name)
        {
            // An absent attribute gives an empty string, never null.
            return ((HtmlNode)node).GetAttributeValue(name, "");
        }

        protected override object CopyBefore(object node, object reference)
        {
            HtmlNode referenceNode = (HtmlNode)reference;
            // Inserts a deep copy of node just before reference, under the same parent, and
            // returns the inserted copy; reference must have a parent.
            return referenceNode.ParentNode.InsertBefore(((HtmlNode)node).CloneNode(true), referenceNode);
        }

        protected override void Remove(object node)
        {
            ((HtmlNode)node).Remove();
        }

        protected override void FillValues(object value)
        {
            HtmlNode node = (HtmlNode)value;
            // Text and attribute values are raw HTML here, so the values are encoded.
            if (node is HtmlTextNode text)
            {
                text.Text = Replace(text.Text, WebUtility.HtmlEncode);
            }
            // Only attributes whose value holds a '{' are rewritten; other attributes and all
            // element nodes' own text are left alone.
            foreach (HtmlAttribute attribute in node.Attributes.Where(a => a.Value != null && a.Value.Contains('{')))
            {
                attribute.Value = Replace(attribute.Value, WebUtility.HtmlEncode);
            }
        }
    }
}
