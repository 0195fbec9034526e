using Silver.BusinessEntities;
using Silver.Security;
using Silver.Security.Interfaces;
using System;
using System.Collections.Generic;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Whenever the class is used in the opposite direction of the local domain (ex. RemoteBasementCall), we MUST be certain to nutralize the cached providers.
    /// If not the provider is serialized (and we get a problem for requests bigger than 50k chars!!)
    /// </summary>
    public class SilverUserSessionProxy : ISilverUserSessionProxy, ISecurityProperties, IUserAccessTokenProvider, IWebServiceTokenProvider, IPersistentBasementCallCache
    {
        /// <summary>
        /// Holds a reference, not a copy: every read reflects the session's current user at call
        /// time.
        /// </summary>
        private SilverUserSession userSession = null;

        public SilverUserSessionProxy(SilverUserSession userSession)
        {
            this.userSession = userSession;
        }

        public BusinessEntityProperties SecurityProperties { get { return userSession.GetSecurityProperties(); } }

        public SessionTypes SessionType { get { return SessionTypes.UserSession; } }

        public String LanguageCode { get { return userSession.CurrentLanguageCode; } }

        public SilverUserAccessToken GetUserAccessToken(string domain, string identifier)
        {
            return userSession.GetUserAccessToken(domain, identifier);
        }

        public SilverWebServiceToken GetWebServiceToken(string solution)
        {
            // Throws when the current user has no web service token list; returns null when the
            // solution is absent.
            return userSession.CurrentWebServiceTokens.Find(p => p.Solution == solution);
        }

        public SilverWebServiceToken GetSilverCentralWebServiceToken()
        {
            return userSession.UserManagementWebServiceToken;
        }

        public List<SilverBasementCallCacheItem> GetBasementCallCacheItems()
        {
            return userSession.CurrentBasementCallCacheItems;
        }

        public SilverBasementCallCacheItem GetBasementCallCacheItem(String basementCallName)
        {
            // Throws when the current user has no cache list; the first item with a matching name
            // wins.
            return userSession.CurrentBasementCallCacheItems.Find(p => p.Name == basementCallName);
        }
    }
}
