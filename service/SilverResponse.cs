/*
 * Builds the XML answer document that a web service request returns. The constructor creates the
 * root, its Response element and empty Authentication and Errors children straight away, so the
 * token setter and AddError can always find them. Message and QueryString are created only when
 * first asked for. Operation adds each entity result under the one shared Message element. Every
 * node is made by the static Element helper, which creates it in the parent's document and appends
 * it as the parent's last child.
 */
using System.Xml;
using Silver.Core;

namespace Silver.Service
{
    /// <summary>
    /// The answer document, in the form the response classes read: the request's root element and
    /// name, Response/Authentication/@sessionToken, Response/Errors/Error for the request as a
    /// whole, Response/Message for entity operations and look-ups, Response/QueryString for lists.
    /// </summary>
    public class SilverResponse
    {
        /// <summary>
        /// The Response element; every later look-up and append is made relative to it rather than
        /// to the document root.
        /// </summary>
        private readonly XmlElement xeResponse;

        public SilverResponse(string rootName, string name)
        {
            Document = new XmlDocument();
            // An empty rootName falls back to SilverWebService as the root element name.
            XmlElement root = Document.CreateElement(rootName.Length > 0 ? rootName : "SilverWebService");
            root.SetAttribute("name", name);
            Document.AppendChild(root);
            xeResponse = Element(root, "Response");
            // The token attribute starts empty, so SessionToken only has to overwrite it.
            Element(xeResponse, "Authentication", ("sessionToken", ""));
            Element(xeResponse, "Errors");
        }

        public XmlDocument Document { get; }

        public string SessionToken
        {
            // Write-only; the constructor always creates Authentication, so the look-up finds it.
            set { ((XmlElement)xeResponse.SelectSingleNode("Authentication")).SetAttribute("sessionToken", value); }
        }

        public void AddErrors(IEnumerable<Error> errors)
        {
            // Only each error's Message text is kept, one Error element per entry, in input order.
            foreach (Error error in errors) AddError(error.Message);
        }

        public void AddError(string message)
        {
            // Each call appends a new Error, so a message added twice appears twice.
            Element((XmlElement)xeResponse.SelectSingleNode("Errors"), "Error").InnerText = message;
        }

        /// <summary>
        /// Message/BusinessEntity[@name, @performedOperation]/{operation}[@executionResult] with
        /// the operation's errors; the operation element is returned for what else it carries.
        /// </summary>
        public XmlElement Operation(string entityName, string operation, bool executionResult, IEnumerable<Error> errors)
        {
            // Every call adds a new BusinessEntity under the single Message element, so several
            // operations stack up in call order.
            XmlElement xeEntity = Element(Message, "BusinessEntity", ("name", entityName), ("performedOperation", operation));
            // The operation name is used as the element name, so it must be a valid XML name; the
            // result is written through Utils.XmlEncode as a boolean.
            XmlElement xeOperation = Element(xeEntity, operation, ("executionResult", Utils.XmlEncode(executionResult, "boolean")));
            XmlElement xeErrors = Element(xeOperation, "Errors");
            foreach (Error error in errors) Element(xeErrors, "Error").InnerText = error.Message;
            return xeOperation;
        }

        public XmlElement Message
        {
            // Created on first access and reused after that, so there is at most one Message
            // element.
            get { return (XmlElement)xeResponse.SelectSingleNode("Message") ?? Element(xeResponse, "Message"); }
        }

        public XmlElement QueryString
        {
            get { return (XmlElement)xeResponse.SelectSingleNode("QueryString") ?? Element(xeResponse, "QueryString"); }
        }

        public static XmlElement Element(XmlElement parent, string name, params (string Name, string Value)[] attributes)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            // Attributes are set in the order given; a repeated attribute name keeps its last
            // value.
            foreach ((string attribute, string value) in attributes) element.SetAttribute(attribute, value);
            parent.AppendChild(element);
            return element;
        }
    }
}
