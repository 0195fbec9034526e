using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Silver.Core;
using Silver.Security;

namespace Silver.WebServices
{
    /// <summary>
    /// Runs a request and response pair against the Silver web service that the token names:
    /// the request document is posted over HTTP and the answer handed to the response.
    /// </summary>
    public abstract class WebServiceClientBase
    {
        private static readonly HttpClient httpClient = new HttpClient();

        protected SilverWebServiceToken webServiceToken = null;

        private readonly Errors errors = new Errors();

        private WebrequestContext webrequestContext = null;

        public WebServiceClientBase()
        {
        }

        public WebServiceClientBase(SilverWebServiceToken webServiceToken)
        {
            this.webServiceToken = webServiceToken;
        }

        public SilverWebServiceToken WebServiceToken
        {
            get { return webServiceToken; }
            set { webServiceToken = value; }
        }

        /// <summary>
        /// Errors of every call since the caller last cleared them.
        /// </summary>
        public Errors Errors { get { return errors; } }

        /// <summary>
        /// Sent with each following request to identify the calling instance.
        /// </summary>
        public WebrequestContext WebrequestContext
        {
            get { return webrequestContext; }
            set { webrequestContext = value; }
        }

        /// <summary>
        /// True when the service answered, the response read the answer and nobody reported an
        /// error. A session token in the answer (Response/Authentication/@sessionToken) is kept
        /// on the token.
        /// </summary>
        protected bool Execute(WebServiceRequestBase request, WebServiceResponseBase response)
        {
            if (webServiceToken == null)
            {
                errors.Add(new Error("WebServiceClientBase: no web service token."));
                return false;
            }

            XmlDocument requestDoc = request.RequestDocument();
            AddSession(requestDoc);

            string address = webServiceToken.WebserviceURL + webServiceToken.Endpoint;
            XmlDocument responseDoc = new XmlDocument();
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, address))
                {
                    message.Content = new StringContent(requestDoc.OuterXml, Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage answer = httpClient.Send(message))
                    {
                        answer.EnsureSuccessStatusCode();
                        responseDoc.Load(answer.Content.ReadAsStream());
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is XmlException || e is UriFormatException || e is InvalidOperationException)
            {
                errors.Add(new Error(string.Format("WebServiceClientBase: no answer from '{0}': {1}", address, e.Message)));
                return false;
            }

            bool result = response.Process(responseDoc);
            Errors responseErrors = response.Errors;
            errors.AddRange(responseErrors);

            if (result)
            {
                XmlNode xaSessionToken = responseDoc.DocumentElement.SelectSingleNode("Response/Authentication/@sessionToken");
                if (xaSessionToken != null) webServiceToken.SessionToken = xaSessionToken.Value;
            }
            return result && responseErrors.Count == 0;
        }

        /// <summary>
        /// Writes what the service needs to know the session: the token's session, its solution
        /// and user type where the request names none, and the instance context.
        /// </summary>
        private void AddSession(XmlDocument requestDoc)
        {
            XmlNode xnAuthentication = requestDoc.DocumentElement.SelectSingleNode("Request/Authentication");
            xnAuthentication.Attributes["sessionToken"].Value = webServiceToken.SessionToken ?? "";

            XmlNode xnSolution = xnAuthentication.SelectSingleNode("Consumer/Solution");
            if (xnSolution.InnerText.Length == 0) xnSolution.InnerText = webServiceToken.Solution ?? "";

            XmlNode xnUserType = xnAuthentication.SelectSingleNode("Consumer/UserType");
            if (xnUserType.InnerText.Length == 0) xnUserType.InnerText = webServiceToken.UserType ?? "";

            if (webrequestContext != null)
            {
                XmlNode xnContext = requestDoc.DocumentElement.SelectSingleNode("Request/Context");
                xnContext.Attributes["instanceNumber"].Value = webrequestContext.InstanceNumber ?? "";
                xnContext.Attributes["instanceKey"].Value = webrequestContext.InstanceKey ?? "";
            }
        }
    }
}
