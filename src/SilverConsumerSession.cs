using Silver.BusinessEntities;
using Silver.Security;
using Silver.Security.Interfaces;
using System;
using System.Collections.Generic;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Consumer sessions hold one consumer user with flat properties instead of per-user
    /// dictionaries.
    /// </summary>
    [Serializable()]
    public class SilverConsumerSession : Security.Interfaces.IUserAccessTokenProvider
    {
        public static readonly string CONSUMERCREDENTIALS = "ConsumerCredentials";

        public SilverConsumerSession()
        {

        }

        /// <summary>
        /// ID of the current logged consumer user
        /// </summary>
        public Guid ConsumerUserID { get; set; }

        /// <summary>
        /// Current consumer user name
        /// </summary>
        public string ConsumerUserName { get; set; }

        /// <summary>
        /// Get <c>BusinessEntityProperty</c> collection of the logged in consumer user
        /// </summary>
        public BusinessEntityProperties ConsumerUserCredentials { get; set; }

        /// <summary>
        /// Get <c>BusinessEntityProperty</c> collection of the logged in consumer key
        /// </summary>
        public BusinessEntityProperties ConsumerKeyProperties { get; set; }

        /// <summary>
        /// Get <c>BusinessEntityProperty</c> collection of the impersonated user related by the consumer
        /// </summary>
        public BusinessEntityProperties ImpersonatedUserCredentials { get; set; }

        /// <summary>
        /// Get the access tokens of the impersonating consumer user
        /// </summary>
        public List<SilverUserAccessToken> ConsumerUserAccessTokens { get; set; }

        public SilverWebServiceToken UserManagementWebServiceToken { get; set; }

        public ICachedUserAccessTokenProvider CachedUserAccessTokenProvider { get; set; }

        public Guid? InstanceID { get; set; }

        public string SolutionName
        {
            get
            {
                // Throws when ConsumerUserCredentials is null or lacks the solution property.
                return ConsumerUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString;
            }
        }

        public string HostBaseURL { get; set; }

        public string LanguageCode { get; set; }

        public SilverUserAccessToken GetUserAccessToken(string domain, string identifier)
        {
            // No user ID is passed, so authorization is resolved by solution, domain and
            // identifier only.
            var accessTokenByAuth = ODataAuthorizationContext.Create(SolutionName, domain, identifier, null);

            if (accessTokenByAuth != null)
            {
                return accessTokenByAuth;
            }
            else
            {
                // Throws when ConsumerUserAccessTokens was never set; a cached copy replaces a
                // found token when a provider is set.
                var accessToken = ConsumerUserAccessTokens.Find(p => p.Domain == domain && p.Identifier == identifier);

                if (accessToken != null && CachedUserAccessTokenProvider != null)
                    return CachedUserAccessTokenProvider.GetUserAccessToken(accessToken.UserAccessTokenID);

                else return accessToken;
            }
        }

        public SilverConsumerSessionProxy GetConsumerSessionProxy()
        {
            return new SilverConsumerSessionProxy(this);
        }
    }
}
