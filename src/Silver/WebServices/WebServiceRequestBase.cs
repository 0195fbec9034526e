using System.Xml;

namespace Silver.WebServices
{
    /// <summary>
    /// Base of every Silver web service request: gives the document frame that subclasses fill.
    /// </summary>
    public abstract class WebServiceRequestBase
    {
        public const string TEMPLATE =
            "<SilverWebService name=\"\">" +
                "<Request>" +
                    "<Authentication sessionToken=\"\">" +
                        "<Consumer>" +
                            "<Username/><Password/><UserType/><UserID/><PasswordReset/><Email/><LogID/>" +
                            "<ConsumerKey/><UserKey/><ClientIPAddress/><ServerIPAddress/><Solution/>" +
                        "</Consumer>" +
                        "<ConsumerUser><Username/></ConsumerUser>" +
                    "</Authentication>" +
                    "<Context instanceNumber=\"\" instanceKey=\"\"/>" +
                    "<BusinessEntity name=\"\" id=\"\"/>" +
                "</Request>" +
            "</SilverWebService>";

        private XmlDocument requestDocument = null;

        /// <summary>
        /// The request's document, built from the template on the first call; later calls return
        /// the same document, so subclasses that append nodes add them again.
        /// </summary>
        public virtual XmlDocument RequestDocument()
        {
            if (requestDocument == null)
            {
                requestDocument = new XmlDocument();
                requestDocument.LoadXml(TEMPLATE);
            }
            return requestDocument;
        }
    }
}
