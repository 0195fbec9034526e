/*
 * Adapts session objects to the ISilverUserSessionProxy interface. The partner and consumer
 * proxies read security properties, language and the central web-service token from the session
 * they wrap. DummySessionProxy holds fixed values for an anonymous session. Across the three
 * classes, the per-solution token, the basement cache list and single cache item lookups return
 * null or an empty result, and only the consumer proxy has access tokens.
 */
using Silver.Core.OS.Stores;
using Silver.BusinessEntities;
using Silver.Core.OS;
using Silver.Security.Interfaces;
using Silver.Security;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public class SilverPartnerSessionProxy : ISilverUserSessionProxy
    {
        private SilverPartnerSession partnerSession = null;

        public SilverPartnerSessionProxy(SilverPartnerSession partnerSession)
        {
            this.partnerSession = partnerSession;
        }

        /// <summary>
        /// Forwarded on each read, so it reflects the session's current partner credentials rather
        /// than a copy made at construction.
        /// </summary>
        public BusinessEntityProperties SecurityProperties => partnerSession.CurrentPartnerCredentials;
        public SessionTypes SessionType => SessionTypes.Partner;
        public string LanguageCode {
            get
            {
                // Finds the credential whose mapped column is the users' language code and returns
                // its value as text.
                BusinessEntityProperty property = partnerSession.CurrentPartnerCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_LANGUAGECODE);
                return property.ValueToString;
            }
        }

        /// <summary>
        /// Partner sessions expose no user access tokens through this proxy.
        /// </summary>
        public SilverUserAccessToken? GetUserAccessToken(string domain, string identifier)
        {
            return null;
        }

        public SilverWebServiceToken? GetWebServiceToken(string solution)
        {
            return null;
        }

        public SilverWebServiceToken? GetSilverCentralWebServiceToken() => partnerSession.UserManagementWebServiceToken;

        /// <summary>
        /// Returns null, whereas DummySessionProxy returns an empty list; callers of the interface
        /// see both.
        /// </summary>
        public List<SilverBasementCallCacheItem> GetBasementCallCacheItems()
        {
            return null;
        }

        public SilverBasementCallCacheItem GetBasementCallCacheItem(string basementCallName)
        {
            return null;        
        }
    }

    public class SilverConsumerSessionProxy : ISilverUserSessionProxy
    {
        private SilverConsumerSession consumerSession = null;

        public SilverConsumerSessionProxy(SilverConsumerSession consumerSession)
        {
            this.consumerSession = consumerSession;
        }

        /// <summary>
        /// Prefers the impersonated user's credentials; when there are none it falls back to the
        /// consumer user's credentials, and it gives null when neither is set.
        /// </summary>
        public BusinessEntityProperties SecurityProperties => consumerSession.ImpersonatedUserCredentials != null ? consumerSession.ImpersonatedUserCredentials : 
                                                              consumerSession.ConsumerUserCredentials != null ? consumerSession.ConsumerUserCredentials : null;
        public SessionTypes SessionType => SessionTypes.Consumer;
        public string LanguageCode => consumerSession.LanguageCode;

        /// <summary>
        /// The only proxy here that forwards access-token lookups to its session.
        /// </summary>
        public SilverUserAccessToken? GetUserAccessToken(string domain, string identifier)
        {
            return consumerSession.GetUserAccessToken(domain, identifier);
        }

        public SilverWebServiceToken? GetWebServiceToken(string solution)
        {
            return null;
        }

        public SilverWebServiceToken? GetSilverCentralWebServiceToken() => consumerSession.UserManagementWebServiceToken;

        public List<SilverBasementCallCacheItem> GetBasementCallCacheItems()
        {
            return null;
        }

        public SilverBasementCallCacheItem GetBasementCallCacheItem(string basementCallName)
        {
            return null;
        }
    }

    public class DummySessionProxy : ISilverUserSessionProxy
    {
        /// <summary>
        /// Defaults used by the parameterless constructor: an empty property set and language "EN".
        /// </summary>
        private BusinessEntityProperties securityProperties = new BusinessEntityProperties();
        private string languageCode = "EN";

        public DummySessionProxy() { }

        public DummySessionProxy(BusinessEntityProperties securityProperties, string languageCode)
        {
            this.securityProperties = securityProperties;
            this.languageCode = languageCode;
        }

        public BusinessEntityProperties SecurityProperties => securityProperties;
        /// <summary>
        /// Reports Anonymous whichever constructor was used.
        /// </summary>
        public SessionTypes SessionType => SessionTypes.Anonymous;
        public string LanguageCode => languageCode;

        public SilverUserAccessToken? GetUserAccessToken(string domain, string identifier)
        {
            return null;
        }

        public SilverWebServiceToken? GetWebServiceToken(string solution)
        {
            return null;
        }

        public SilverWebServiceToken? GetSilverCentralWebServiceToken() => null;

        public List<SilverBasementCallCacheItem> GetBasementCallCacheItems()
        {
            return new List<SilverBasementCallCacheItem>();
        }

        public SilverBasementCallCacheItem GetBasementCallCacheItem(string basementCallName)
        {
            return null;
        }
    }
}
