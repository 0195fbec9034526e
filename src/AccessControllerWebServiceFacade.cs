/*
 * A web service client preset for the SilverCentral solution, whose token is built from a given
 * URL, passed in directly, or taken from a user or profile session's user management token.
 */
using System;
using Silver.Security;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public sealed class AccessControllerWebServiceFacade : SilverWebServiceClientBase
    {
        public static readonly String SILVERCENTRAL_SOLUTION_NAME = "SilverCentral";
        public static readonly String SILVERCENTRAL_WEBSERVICE_URL = "http://usercentral.example/Service";
        public static readonly string SILVERCENTRAL_WEBSERVICE_ENDPOINT = "/services/SilverWebService.svc/Operate";

        public AccessControllerWebServiceFacade(String webserviceURL)
        {
            WebServiceToken = CreateUserManagementWebServiceToken(webserviceURL);
        }
        public AccessControllerWebServiceFacade(SilverWebServiceToken webServiceToken) : base(webServiceToken)
        {

        }
        public AccessControllerWebServiceFacade(SilverUserSession userSession) : base(userSession.UserManagementWebServiceToken)
        {

        }
        public AccessControllerWebServiceFacade(SilverProfileSession profileSession) : base(profileSession.UserManagementWebServiceToken)
        {

        }

        /// <summary>
        /// Solution and UserType are written onto the client's token before the base method runs
        /// the request and returns that token, so a successful result names SilverCentral. The base
        /// class's named Authenticate overloads dispatch here as well.
        /// </summary>
        public override SilverWebServiceToken Authenticate(AuthenticationWebServiceRequest requestDoc)
        {
            webServiceToken.Solution = SILVERCENTRAL_SOLUTION_NAME;
            webServiceToken.UserType = requestDoc.UserType;
            return base.Authenticate(requestDoc);
        }

        public static SilverWebServiceToken CreateUserManagementWebServiceToken(String webserviceURL)
        {
            // An empty URL falls back to the default service address constant; the endpoint path
            // is the same either way.
            if (webserviceURL.Length > 0)
                return (new SilverWebServiceToken(SILVERCENTRAL_SOLUTION_NAME, webserviceURL, SILVERCENTRAL_WEBSERVICE_ENDPOINT));
            else
                return (new SilverWebServiceToken(SILVERCENTRAL_SOLUTION_NAME, SILVERCENTRAL_WEBSERVICE_URL, SILVERCENTRAL_WEBSERVICE_ENDPOINT));
        }
    }
}
