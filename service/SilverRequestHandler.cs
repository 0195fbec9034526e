/*
 * Parses one XML request, decides whether it is a sign-in or an operation on an existing session,
 * and builds the SilverResponse document that Handle returns as text/xml. Sign-in picks one
 * credential path of the facade from which Consumer fields are filled; other requests find their
 * session by token in WebServiceSessions, and the facade then takes that session's security
 * properties. Look-ups read a cached look-up configuration, special functions are handed to
 * SilverCentralFunctions, and entity operations resolve a central or solution controller and run
 * SilverEntityOperation, after which the call is logged. A fresh facade comes from the host for
 * each request, while sessions and caches are shared, and one lock lets only one Answer run at a
 * time.
 */
using System.Data;
using System.Text;
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using Silver.Security.Interfaces;

namespace Silver.Service
{
    /// <summary>
    /// Answers one request of the Silver web service protocol with the library's own classes.
    /// A request without an operation is a sign-in (Request/Authentication/Consumer, handed to the
    /// facade's Get*CredentialsForServiceConsumer, which keep the session in WebServiceSessions);
    /// every other request must carry the session token that sign-in answered
    /// (Request/Authentication/@sessionToken). Request/LookUp is a look-up, an ExtendedMethod with
    /// specialFunction is a special function, and Create, Retrieve, Update, Delete and Search under
    /// Request/BusinessEntity run on the controller named by the root's @name: a central controller
    /// through the facade, or a controller of the solution that Consumer/Solution names, each
    /// written to the web-service log (SilverWebserviceLog). Requests are answered one at a time.
    /// </summary>
    public class SilverRequestHandler
    {
        /// <summary>
        /// These element names form the XPath below that finds the request's single operation
        /// element.
        /// </summary>
        private static readonly string[] Operations = { "Create", "Retrieve", "Update", "Delete", "Search", "ExtendedMethod" };

        /// <summary>
        /// Lock object shared by every Handle call on this handler.
        /// </summary>
        private readonly object gate = new object();
        private readonly SilverServiceHost host;

        public SilverRequestHandler(SilverServiceHost host)
        {
            this.host = host;
        }

        public async Task<IResult> Handle(HttpRequest request)
        {
            // The body is read before the lock is taken, so only Answer runs one at a time.
            string body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
            XmlDocument answer;
            lock (gate)
            {
                try
                {
                    // Either client or server address may be null when the connection does not
                    // know it.
                    answer = Answer(body, request.HttpContext.Connection.RemoteIpAddress?.ToString(), request.HttpContext.Connection.LocalIpAddress?.ToString());
                }
                catch (Exception e)
                {
                    // Any exception from Answer becomes an error response with no root name or
                    // controller, so the caller still gets XML.
                    SilverResponse failed = new SilverResponse("", "");
                    failed.AddError("The service could not answer: " + e.Message);
                    answer = failed.Document;
                }
            }
            // Every answer, error answers included, is sent as text/xml in UTF-8.
            return Results.Text(answer.OuterXml, "text/xml", Encoding.UTF8);
        }

        public XmlDocument Answer(string requestText, string clientAddress, string serverAddress)
        {
            XmlDocument requestDoc = new XmlDocument();
            try
            {
                // Text that is not XML is answered with an error response built without a root
                // name.
                requestDoc.LoadXml(requestText);
            }
            catch (XmlException e)
            {
                SilverResponse invalid = new SilverResponse("", "");
                invalid.AddError("The request is no XML document: " + e.Message);
                return invalid.Document;
            }

            XmlElement root = requestDoc.DocumentElement;
            string controllerName = root.GetAttribute("name");
            SilverResponse response = new SilverResponse(root.Name, controllerName);
            // A document without a Request element leaves these nodes null, and Text then gives ""
            // for them.
            XmlNode xnRequest = root.SelectSingleNode("Request");
            XmlNode xnLookUp = xnRequest?.SelectSingleNode("LookUp");
            XmlNode xnOperation = xnRequest?.SelectSingleNode("BusinessEntity/*[" + string.Join(" or ", Operations.Select(o => "self::" + o)) + "]");
            string sessionToken = Text(xnRequest, "Authentication/@sessionToken");

            AccessControllerNewFacade facade = host.Facade();
            SilverWebServiceSessionBase session;
            // A request with neither look-up nor operation is a sign-in, and the token it carries
            // is passed along to the facade.
            if (xnLookUp == null && xnOperation == null)
            {
                session = SignIn(facade, xnRequest?.SelectSingleNode("Authentication/Consumer"), sessionToken);
                // The generic message is added only when the facade explained nothing, so a
                // failure is not reported twice.
                if (session == null && facade.Errors.Count == 0) response.AddError("Sign-in failed.");
            }
            else
            {
                session = WebServiceSessions.Instance.GetSession(sessionToken);
                if (session == null) response.AddError("The session token is not valid; sign in first.");
            }
            // Facade errors from sign-in are copied in both branches; no session ends the request
            // here.
            response.AddErrors(facade.Errors);
            if (session == null) return response.Document;

            // The response carries the session's impersonated-user token, which the client sends
            // back on later requests.
            response.SessionToken = session.ImpersonatedUserToken;
            // Every facade call below runs under the session's security properties.
            facade.SecurityProperties = session.SecurityProperties;
            // A look-up takes precedence over any operation element in the same request.
            if (xnLookUp != null)
            {
                LookUp(response, facade, xnLookUp);
            }
            else if (xnOperation != null && xnOperation.Name == "ExtendedMethod")
            {
                SpecialFunction(response, facade, session, xnOperation);
            }
            else if (xnOperation != null)
            {
                Entity(response, facade, session, controllerName, Text(xnRequest, "Authentication/Consumer/Solution"), xnOperation);
                // Only entity operations are logged, after the answer is built, so response size
                // and the count of Error elements describe the finished response.
                facade.CreateWebserviceUserLog(new SilverWebserviceLog(session, clientAddress, serverAddress)
                {
                    BusinessController = controllerName, BusinessControllerID = Text(xnOperation, "../@id"), Operation = xnOperation.Name,
                    RequestSize = requestText.Length, ResponseSize = response.Document.OuterXml.Length, ErrorCount = response.Document.SelectNodes("//Error").Count
                });
            }
            return response.Document;
        }

        /// <summary>
        /// The sign-in that the Consumer fields ask for (see AuthenticationWebServiceRequest); with
        /// none filled, the session of the token is checked again.
        /// </summary>
        private static SilverWebServiceSessionBase SignIn(AccessControllerNewFacade facade, XmlNode consumer, string sessionToken)
        {
            // Without a Consumer node, every field is "" and every id is Guid.Empty, which leads
            // to the name and password path at the end.
            WebServiceSessions sessions = WebServiceSessions.Instance;
            string userType = Text(consumer, "UserType");
            string username = Text(consumer, "Username");
            string password = Text(consumer, "Password");
            string email = Text(consumer, "Email");
            string userKey = Text(consumer, "UserKey");
            Guid userID = Id(consumer, "UserID");
            Guid passwordReset = Id(consumer, "PasswordReset");
            Guid logID = Id(consumer, "LogID");
            DateTime? logDate = (DateTime?)Utils.XmlDecode(Text(consumer, "LogID/@logDate"), "datetime");

            // The checks run in order and the first that matches decides; profiles use a log id if
            // present, else e-mail and password.
            if (userType == "Profile")
            {
                if (logID != Guid.Empty) return facade.GetProfileCredentialsForServiceConsumer(sessions, userID, logID, logDate, "", "", sessionToken);
                return facade.GetProfileCredentialsForServiceConsumer(sessions, email, password, "", "", sessionToken);
            }
            // The anonymous user id selects anonymous credentials before any other field is looked
            // at.
            if (userID == SilverUserSession.ANONYMOUS_USER) return facade.GetAnonymousCredentialsForServiceConsumer(sessions, userID, "", "", sessionToken);
            if (userKey.Length > 0) return facade.GetConsumerUserCredentialsForServiceConsumer(sessions, userKey, "", "", sessionToken);
            // A ConsumerKey goes with the user name; a UserKey found above wins over it.
            if (Text(consumer, "ConsumerKey").Length > 0) return facade.GetConsumerUserCredentialsForServiceConsumer(sessions, username, Id(consumer, "ConsumerKey"), "", "", sessionToken);
            // A password-reset key is matched by e-mail address when one is sent, else by UserID.
            if (passwordReset != Guid.Empty && email.Length > 0) return facade.GetUserCredentialsForServiceConsumer(sessions, email, passwordReset, "", "", sessionToken);
            if (passwordReset != Guid.Empty) return facade.GetUserCredentialsForServiceConsumer(sessions, userID, passwordReset, "", "", sessionToken);
            // A partner signing in by log id must hold an editor licence; HasEditorLicense adds
            // the error itself, so Answer adds no generic message.
            if (userType == "Partner" && logID != Guid.Empty && !HasEditorLicense(facade, userID)) return null;
            if (logID != Guid.Empty) return facade.GetUserCredentialsForServiceConsumer(sessions, userID, logID, logDate, "", "", sessionToken);
            // Last path: name, password and user type.
            return facade.GetUserCredentialsForServiceConsumer(sessions, username, password, userType, "", "", sessionToken);
        }

        /// <summary>
        /// A partner's redirect passes the same editor licence check as its sign-in by name and
        /// password.
        /// </summary>
        private static bool HasEditorLicense(AccessControllerNewFacade facade, Guid userID)
        {
            // A user that cannot be retrieved fails the same way as one without the licence flag.
            SilverBusinessEntity partner = new SilverUserController(facade).RetrieveEntity(userID);
            if (partner != null && partner.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_HASEDITORLICENSE).ValueToString == "1") return true;
            // The error goes into facade.Errors so that Answer copies it into the response.
            facade.Errors.Add(new Error("Partner has no valid editor license."));
            return false;
        }

        /// <summary>
        /// Message/LookUp with the look-up's columns and one item a row, its values in column order.
        /// </summary>
        private void LookUp(SilverResponse response, AccessControllerNewFacade facade, XmlNode xnLookUp)
        {
            string name = Text(xnLookUp, "@name");
            // Look-ups are known only by name through the access controller cache.
            XmlNode node = host.AccessControllerCache.GetLookUpNode(name);
            if (node == null)
            {
                response.AddError("Unknown look-up '" + name + "'.");
                return;
            }
            SilverLookUpFilters filters = new SilverLookUpFilters();
            foreach (XmlNode xnFilter in xnLookUp.SelectNodes("Filters/Filter"))
            {
                // Absent filter attributes become "".
                filters.Add(new SilverLookUpFilter { PropertyName = Text(xnFilter, "@name"), PropertyValue = Text(xnFilter, "@value"), Operator = Text(xnFilter, "@operator") });
            }
            DataSet dataSet = facade.LookUpRetrieveSet(new LookUpConfiguration(node), filters);
            response.AddErrors(facade.Errors);
            // A failed look-up or an empty data set writes no LookUp element.
            if (facade.Errors.Count > 0 || dataSet.Tables.Count == 0) return;

            // Only the first table of the data set is answered.
            DataTable table = dataSet.Tables[0];
            XmlElement xeLookUp = SilverResponse.Element(response.Message, "LookUp", ("name", name));
            XmlElement xeColumns = SilverResponse.Element(xeLookUp, "Columns");
            foreach (DataColumn column in table.Columns) SilverResponse.Element(xeColumns, "Column", ("name", column.ColumnName));
            XmlElement xeItems = SilverResponse.Element(xeLookUp, "Items");
            foreach (DataRow row in table.Rows)
            {
                XmlElement xeProperties = SilverResponse.Element(SilverResponse.Element(xeItems, "Item"), "Properties");
                foreach (DataColumn column in table.Columns)
                {
                    object value = row[column] == DBNull.Value ? null : row[column];
                    // Database nulls become null before encoding; Guid columns are encoded as guid
                    // and every other column as string.
                    SilverResponse.Element(xeProperties, "Property", ("value", Utils.XmlEncode(value, column.DataType == typeof(Guid) ? "guid" : "string")));
                }
            }
        }

        /// <summary>
        /// The special functions of the central store (see SpecialFunctionWebServiceRequest); the
        /// answer is ExtendedMethod with the function's output properties.
        /// </summary>
        private static void SpecialFunction(SilverResponse response, AccessControllerNewFacade facade, SilverWebServiceSessionBase session, XmlNode xnMethod)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            // Values stay in their encoded form for SilverCentralFunctions to decode, and a
            // repeated property name keeps its last value.
            foreach (XmlNode xnProperty in xnMethod.SelectNodes("Properties/Property")) input[Text(xnProperty, "@propertyName")] = Text(xnProperty, "@propertyValue");
            Dictionary<string, string> output = new Dictionary<string, string>();
            Errors errors = new Errors();
            bool result = false;
            string name = (string)Utils.XmlDecode(Text(xnMethod, "@name"), "string");

            // The attribute must equal the encoded form of true exactly; anything else, absence
            // included, refuses the call.
            if (Text(xnMethod, "@specialFunction") != Utils.XmlEncode(true, "boolean"))
            {
                errors.Add(new Error("Only special functions are served, not extended method '" + name + "'."));
            }
            else if (name == "CreateUser")
            {
                result = SilverCentralFunctions.CreateUser(facade, input, output, errors);
            }
            else if (name == "ExpireUser")
            {
                result = SilverCentralFunctions.ExpireUser(facade, input, errors);
            }
            else if (name == "RegisterDomains")
            {
                result = SilverCentralFunctions.RegisterDomains(facade, session, input, output);
            }
            else if (name == "ResetUserPassword")
            {
                result = SilverCentralFunctions.ResetUserPassword(facade, input, output, errors);
            }
            else if (name == "ResetProfilePassword")
            {
                result = SilverCentralFunctions.ResetProfilePassword(facade, input, output, errors);
            }
            else
            {
                errors.Add(new Error("Unknown special function '" + name + "'."));
            }

            // The answer carries no entity name, and output properties are written even when the
            // function failed, as RegisterDomains always fills them.
            XmlElement xeProperties = SilverResponse.Element(response.Operation("", "ExtendedMethod", result, errors), "Properties");
            foreach (KeyValuePair<string, string> property in output)
            {
                SilverResponse.Element(xeProperties, "Property", ("propertyName", property.Key), ("propertyValue", property.Value));
            }
        }

        private void Entity(SilverResponse response, AccessControllerNewFacade facade, SilverWebServiceSessionBase session, string controllerName, string solutionName, XmlNode xnOperation)
        {
            // Solution names are compared exactly; no match means only a central controller may be
            // used.
            SilverSolutionConfiguration solution = host.ApplicationConfiguration.Solutions.Find(s => s.Name == solutionName);
            SilverBusinessController controller;
            if (solution == null)
            {
                // A name the facade does not call central gives null and the unknown-controller
                // error below.
                controller = facade.IsSilverCentralController(controllerName) ? facade.GetSilverController(controllerName) : null;
            }
            else
            {
                // As a solution's own service signs its users in: the solution's data joins the
                // session's security properties. A session with no solution of its own (the
                // anonymous one) takes the data of the solution its request names, for that request.
                SilverUserSession userSession = (session as SilverWebServiceUserSession)?.SilverUserSession;
                // A session whose user has no current solution gets a fresh user session here, so
                // the solution data is set on that one.
                SilverUserSession solutionSession = userSession != null && userSession.CurrentSolution == null ? new SilverUserSession() : userSession;
                if (solutionSession != null) facade.SetSolutionData(solutionSession, solution);
                BusinessEntityProperties securityProperties = session.SecurityProperties;
                if (solutionSession != userSession) securityProperties.AddRange(solutionSession.GetSolutionData(solution.Name));
                // A solution controller is built from the solution's own configuration document
                // with the security properties gathered above.
                controller = host.BusinessControllerCache.Controller(controllerName, host.ConfigurationDocument(solution), host.ApplicationDocument, securityProperties,
                    host.TranslationsCache, solution, host.AccessControllerCache, (IUserAccessTokenProvider)null);
            }
            if (controller == null)
            {
                response.AddError("Unknown controller '" + controllerName + "'" + (solution != null ? " in solution '" + solution.Name + "'." : "."));
                return;
            }
            // A controller is run centrally exactly when no solution was named.
            new SilverEntityOperation(facade, controller, solution == null).Answer(response, xnOperation);
        }

        /// <summary>
        /// A null node or an XPath with no match gives "", never null, so callers can test Length
        /// directly.
        /// </summary>
        public static string Text(XmlNode node, string xpath)
        {
            XmlNode found = node?.SelectSingleNode(xpath);
            return found != null ? found.InnerText : "";
        }

        private static Guid Id(XmlNode node, string xpath)
        {
            string text = Text(node, xpath);
            // Empty text gives Guid.Empty; otherwise the text is decoded as a guid.
            return text.Length > 0 ? (Guid)Utils.XmlDecode(text, "guid") : Guid.Empty;
        }
    }
}
