/*
 * Typed operations on top of WebServiceClientBase's Execute. Each public method builds a request
 * and a matching response object, runs them through the private Execute wrapper, and returns the
 * success flag or copies response fields into out parameters. The authentication overloads build
 * user, partner or profile requests and all pass through the virtual Authenticate(requestDoc),
 * which returns the client's token on success and null on failure. Entity, lookup and domain
 * operations hand the controller, property list, data set or registration object to the response
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Silver.BusinessEntities;
using Silver.Core;
using Silver.Configuration;
using Silver.Security;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
    public abstract class SilverWebServiceClientBase : WebServiceClientBase
    {
        public SilverWebServiceClientBase()
        {

        }
        public SilverWebServiceClientBase(SilverWebServiceToken webServiceToken) : base(webServiceToken)
        {

        }

        /// <summary>
        /// Unlike the other overloads, this one calls Execute directly with an empty authentication
        /// request, so a subclass's Authenticate(requestDoc) override is not applied. Without a
        /// token it records an error and returns false without calling the service.
        /// </summary>
        public bool Authenticate()
        {
            bool result = false;

            if (webServiceToken != null)
            {
                result = Execute(
                    new AuthenticationWebServiceRequest(),
                    new AuthenticationWebServiceResponse()
                );
            }
            else
            {
                Errors.Add(new Error("Authenticate failed, no webService Token"));
            }
            return result;
        }
        /// <summary>
        /// Virtual so that subclasses can adjust the token before the request runs. On success it
        /// returns the client's own webServiceToken field, not a token taken from the response
        /// object here.
        /// </summary>
        public virtual SilverWebServiceToken Authenticate(AuthenticationWebServiceRequest requestDoc)
        {
            if (Execute(
                requestDoc,
                new AuthenticationWebServiceResponse()))
            {
                return webServiceToken;
            }
            else return null;
        }
        /// <summary>
        /// This and the following overloads differ only in the request they build. Each goes
        /// through Authenticate(requestDoc), so a null return means the request failed.
        /// </summary>
        public SilverWebServiceToken Authenticate(string username, string password, string? impersonateUsername, string? ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(username, password, impersonateUsername, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken Authenticate(string username, Guid consumerKey, string? impersonateUsername, string? ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(username, consumerKey, impersonateUsername, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken Authenticate(string email, Guid passwordReset, string? ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(email, passwordReset, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken Authenticate(Guid userID, Guid passwordReset, string? ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(userID, passwordReset, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken Authenticate(string userKey, string? ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(userKey, ipAddress);
            return Authenticate(webServiceRequest);
        }
        /// <summary>
        /// The redirect variants build their request from the user and log IDs with true as the
        /// third argument.
        /// </summary>
        public SilverWebServiceToken AuthenticateRedirect(Guid userID, Guid logID, string? ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(userID, logID, true, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken AuthenticatePartner(string username, string password, string ipAddress)
        {
            PartnerAuthenticationWebServiceRequest webServiceRequest = new PartnerAuthenticationWebServiceRequest(username, password, "", ipAddress);

            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken AuthenticatePartnerRedirect(Guid userID, Guid logID, string? ipAddress)
        {
            PartnerAuthenticationWebServiceRequest webServiceRequest = new PartnerAuthenticationWebServiceRequest(userID, logID, true, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken AuthenticateProfile(string email, string password, string ipAddress)
        {
            ProfileAuthenticationWebServiceRequest webServiceRequest = new ProfileAuthenticationWebServiceRequest(email, password, ipAddress);
            return Authenticate(webServiceRequest);
        }
        public SilverWebServiceToken AuthenticateProfileRedirect(Guid userID, Guid logID, string? ipAddress)
        {
            ProfileAuthenticationWebServiceRequest webServiceRequest = new ProfileAuthenticationWebServiceRequest(userID, logID, true, ipAddress);
            return Authenticate(webServiceRequest);
        }
        /// <summary>
        /// The anonymous user signs in with the fixed anonymous user ID and an empty password reset,
        /// which is not sent.
        /// </summary>
        public SilverWebServiceToken AuthenticateAnonymous(string ipAddress)
        {
            UserAuthenticationWebServiceRequest webServiceRequest = new UserAuthenticationWebServiceRequest(SilverUserSession.ANONYMOUS_USER, Guid.Empty, ipAddress);
            return Authenticate(webServiceRequest);
        }
        /// <summary>
        /// startRowIndex and pageSize page the search results; the response writes the rows into
        /// entityList.
        /// </summary>
        public bool GetEntities(SilverBusinessEntityList entityList, SilverBusinessController controller, int startRowIndex, int pageSize)
        {
            return Execute
                (
                new SearchEntitiesWebServiceRequest(controller, startRowIndex, pageSize, true),
                new SearchEntitiesWebServiceResponse(controller, entityList)
                );
        }
        /// <summary>
        /// The response receives the main entity's key property. The second overload uses the
        /// controller and main entity names with an explicit key property and property list instead
        /// of the whole controller, and gives the response that key property.
        /// </summary>
        public bool CreateEntity(SilverBusinessController controller)
        {
            return Execute(
                new CreateEntityWebServiceRequest(controller),
                new CreateEntityWebServiceResponse(controller.MainBusinessEntity.Data.KeyProperty)
                );
        }
        public bool CreateEntity(SilverBusinessController controller, BusinessEntityProperty keyProperty, List<BusinessEntityProperty> properties)
        {
            return Execute(
                new CreateEntityWebServiceRequest(controller.Name, controller.MainBusinessEntity.Name, keyProperty, properties),
                new CreateEntityWebServiceResponse(keyProperty)
                );
        }
        public bool RetrieveEntity(SilverBusinessController controller, object primaryKeyValue)
        {
            // Special for retrieving a new entity that requires the Primary Key in the request (to call out to a remote GetPrimaryKey):
            if (primaryKeyValue != null && primaryKeyValue.ToString().Length > 0 && controller.MainBusinessEntity.Data.KeyProperty.Value == null && controller.MainBusinessEntity.Data.KeyProperty.ValueToString.Length == 0)
            {
                controller.MainBusinessEntity.Data.KeyProperty.Value = primaryKeyValue;
            }
            return Execute(
                new RetrieveEntityWebServiceRequest(controller),
                new RetrieveEntityWebServiceResponse(controller)
                );
        }
        public bool RetrieveEntity(string controllerName, string entityName, BusinessEntityProperty keyProperty, List<BusinessEntityProperty> properties)
        {
            // Works on names and a loose property list; the response receives properties instead
            // of a controller.
            return Execute(
                new RetrieveEntityWebServiceRequest(controllerName, entityName, keyProperty),
                new RetrieveEntityWebServiceResponse(properties)
                );
        }
        public bool UpdateEntity(SilverBusinessController controller)
        {
            return Execute(
                new UpdateEntityWebServiceRequest(controller),
                new UpdateEntityWebServiceResponse(controller)
                );
        }
        public bool UpdateEntity(SilverBusinessController controller, List<BusinessEntityProperty> updateProperties)
        {
            // Builds the request from the names, the main entity's key property and
            // updateProperties only, while the response is still given the whole controller.
            return Execute(
                new UpdateEntityWebServiceRequest(controller.Name, controller.MainBusinessEntity.Name, controller.MainBusinessEntity.Data.KeyProperty, updateProperties),
                new UpdateEntityWebServiceResponse(controller)
                );
        }
        public bool DeleteEntity(SilverBusinessController controller)
        {
            // Deletion is limited to the controllers named SilverMessage, SilverMessageRecipient
            // and SilverUserAccessToken, compared case-sensitively. Any other controller returns
            // false at once, without a call or an added error.
            if (controller.Configuration.Name != "SilverMessage" && controller.Configuration.Name != "SilverMessageRecipient" && controller.Configuration.Name != "SilverUserAccessToken")
                return false;
            else
            return Execute(
                new DeleteEntityWebServiceRequest(controller),
                new DeleteEntityWebServiceResponse()
                );
        }

        public bool ResetUserPasswordByName(string username, string filterSolutionName, string ipAddress, out Guid passwordReset, out string userID, out string userName, out string emailAddress, out string solutionName)
        {
            ResetUserPasswordWebServiceResponse response = new ResetUserPasswordWebServiceResponse();
            bool result = Execute(
                new ResetUserPasswordWebServiceRequest(username, filterSolutionName),
                response
                );

            // On failure every out value is set to Guid.Empty or an empty string, so callers
            // always receive assigned values.
            if (result)
            {
                passwordReset = response.PasswordReset;
                userID = response.UserID;
                userName = response.UserName;
                emailAddress = response.EmailAddress;
                solutionName = response.SolutionName;
            }
            else
            {
                passwordReset = Guid.Empty;
                userID = "";
                userName = "";
                emailAddress = "";
                solutionName = "";
            }

            return result;
        }
        public bool ResetUserPasswordByEmail(string email, string filterSolutionName, string filterUserName, string ipAddress, out Guid passwordReset, out string userID, out string userName, out string emailAddress, out string solutionName)
        {
            // The request takes filterUserName before filterSolutionName, an order different from
            // this method's parameters. Outputs are blanked on failure, just as in
            // ResetUserPasswordByName.
            ResetUserPasswordWebServiceRequest resetRequest = new ResetUserPasswordWebServiceRequest(email, filterUserName, filterSolutionName);
            ResetUserPasswordWebServiceResponse resetResponse = new ResetUserPasswordWebServiceResponse();
            bool result = Execute(resetRequest, resetResponse);

            if (result)
            {
                passwordReset = resetResponse.PasswordReset;
                userID = resetResponse.UserID;
                userName = resetResponse.UserName;
                emailAddress = resetResponse.EmailAddress;
                solutionName = resetResponse.SolutionName;
            }
            else
            {
                passwordReset = Guid.Empty;
                userID = "";
                userName = "";
                emailAddress = "";
                solutionName = "";
            }

            return result;
        }
        /// <summary>
        /// The reset key of the reply is handed back to the caller through passwordReset.
        /// </summary>
        public bool ResetProfilePasswordByEmail(string emailAddress, out Guid passwordReset)
        {
			var response = new ResetProfilePasswordWebServiceResponse();
			bool result = Execute(new ResetProfilePasswordWebServiceRequest(emailAddress), response);
			// Copied whether or not Execute succeeded, unlike the user reset methods, so a false
			// result leaves passwordReset at whatever the response holds.
			passwordReset = response.PasswordReset;
			return result;
		}

        public bool RegisterDomains(DomainRegistration domainRegistration)
        {
            // The same registration object goes into the request and the response; the second
            // overload also gives the request a solution name.
            return Execute(
                new RegisterDomainsWebServiceRequest(domainRegistration),
                new RegisterDomainsWebServiceResponse(domainRegistration)
                );
        }
        public bool RegisterDomains(DomainRegistration domainRegistration, string solutionName)
        {
            return Execute(
                new RegisterDomainsWebServiceRequest(domainRegistration, solutionName),
                new RegisterDomainsWebServiceResponse(domainRegistration)
                );
        }

        public bool CreateUser(Guid userID, string solution, string userName, string password, string email, Guid userTypeID, DateTime expirationDate, string userControllerID, out Guid newUserID, out string newUserHID)
        {
            CreateUserWebServiceRequest createRequest = new CreateUserWebServiceRequest(userID, solution, userName, password, email, userTypeID, expirationDate, userControllerID);
            CreateUserWebServiceResponse createResponse = new CreateUserWebServiceResponse();
            bool result = Execute(createRequest, createResponse);

            // On success both new IDs come from the response; on failure newUserID is Guid.Empty
            // and newUserHID is empty.
            if (result)
            {
                newUserID = createResponse.UserID;
                newUserHID = createResponse.UserHID;
            }
            else
            {
                newUserID = Guid.Empty;
                newUserHID = "";
            }

            return result;
        }

        public bool ExpireUser(Guid userID, DateTime expirationDate)
        {
            ExpireUserWebServiceRequest expireRequest = new ExpireUserWebServiceRequest(userID, expirationDate);
            ExpireUserWebServiceResponse expireResponse = new ExpireUserWebServiceResponse();
            // Only the success flag is returned; nothing is read back from the response.
            return Execute(expireRequest, expireResponse);
        }

        public bool LookUpRetrieveSet(string name, SilverLookUpFilters filters, DataSet resultSet)
        {
            // The lookup name goes to both request and response, and resultSet is handed to the
            // response, so the caller's DataSet is the one it works on.
            return Execute(
                new LookUpWebServiceRequest(name, filters),
                new LookUpWebServiceResponse(name, resultSet)
                );
        }

        // Private to force the use of the public operation methods:
        private bool Execute(WebServiceRequestBase request, WebServiceResponseBase response)
        {
            // Every public operation passes through this single wrapper, which returns
            // base.Execute's success flag unchanged.
            return base.Execute(request, response);
        }
    }
}
