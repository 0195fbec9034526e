using System.Xml;
using Silver.Core;

namespace Silver.WebServices
{
    /// <summary>
    /// Base of every Silver web service response: checks the answer's frame; subclasses read
    /// Response/Message.
    /// </summary>
    public abstract class WebServiceResponseBase
    {
        /// <summary>
        /// The answer could not be used: missing nodes, or errors the service reports for the
        /// whole request (Response/Errors/Error).
        /// </summary>
        protected Errors responseErrors = new Errors();

        /// <summary>
        /// Errors that the performed operation reports; filled by subclasses.
        /// </summary>
        protected Errors operationErrors = new Errors();

        /// <summary>
        /// True when the root has a Response node that reports no error.
        /// </summary>
        public virtual bool Process(XmlDocument responseDoc)
        {
            XmlNode xnResponse = responseDoc.DocumentElement?.SelectSingleNode("Response");
            if (xnResponse == null)
            {
                responseErrors.Add(new Error("WebServiceResponseBase: Response node is missing."));
                return false;
            }

            XmlNodeList xnlErrors = xnResponse.SelectNodes("Errors/Error");
            foreach (XmlNode xnError in xnlErrors)
            {
                responseErrors.Add(new Error(xnError.InnerText));
            }
            return xnlErrors.Count == 0;
        }

        /// <summary>
        /// Response errors followed by operation errors.
        /// </summary>
        public Errors Errors
        {
            get
            {
                Errors errors = new Errors();
                errors.AddRange(responseErrors);
                errors.AddRange(operationErrors);
                return errors;
            }
        }
    }
}
