/*
 * Builds search queries against the facade's business controllers and prepares per-session state
 * for users, consumers and partners. Most lookups follow one pattern: get a controller, turn its
 * main entity into a search entity with MakeSearchEntity, and set criteria on properties found by
 * mapped column name. They then call SearchEntities from offset 0, with either a page size of 1
 * (returning the first hit or null) or MAXIMUM_NUMBER_OF_RECORDS. The session methods create
 * dictionaries on the session when they are missing, keyed by the current user or partner, and
 * fill each key's slot only once. SetUserSession replaces the facade's session proxy and the
 * fields derived from it.
 */
using System;
using System.Collections.Generic;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.Security.DataAccess;
using Silver.Core.SystemTools;
using Silver.Core.SystemTools.ExceptionTools;
using Silver.Core.AssemblyTools;
using Silver.Core.EncodingTools;
using Silver.Core.Configuration;
using System.Security.Authentication;
using Silver.Rules.WebClients;
using Silver.WebServices.Connector;
using System.Security.Claims;
using Silver.Security.Authentication.Session;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        #region Access controller

        /// <summary>
        /// Returns the access controllers that match both the solution name and the business
        /// controller, up to MAXIMUM_NUMBER_OF_RECORDS. Each Find expects its mapped column to
        /// exist. If a mapping is missing, Find returns null and the Value assignment throws.
        /// </summary>
        public SilverBusinessEntityList GetSilverAccessControllers(string solutionName, string businessController)
        {
            SilverBusinessController accessController = GetSilverAccessController();
            // Criteria are set only after MakeSearchEntity, so they land on the search entity that
            // SearchEntities then runs with.
            accessController.MainBusinessEntity.MakeSearchEntity();
            accessController.MainBusinessEntity.Data.Properties.Find(p =>p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionName;
            accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).Value = businessController;
            return SearchEntities(accessController, 0, AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);
        }

        /// <summary>
        /// Same search pattern, filtered only by template ID and capped at the maximum record
        /// count.
        /// </summary>
        public SilverBusinessEntityList GetSilverUserTypes(string templateID)
        {
            SilverBusinessController userTypeController = GetSilverUserTypeController();
            userTypeController.MainBusinessEntity.MakeSearchEntity();
            userTypeController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERTYPE_TEMPLATEID).Value = templateID;
            return SearchEntities(userTypeController, 0, AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);
        }

        #region Security

        /// <summary>
        /// No criteria are set, so this returns all user groups up to the record cap.
        /// </summary>
        public SilverBusinessEntityList GetSilverUserGroups()
        {
            SilverBusinessController userGroupController = GetSilverUserGroupController();
            userGroupController.MainBusinessEntity.MakeSearchEntity();
            return SearchEntities(userGroupController, 0, AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);
        }

        /// <summary>
        /// Like GetSilverUserGroups, this is an unfiltered search capped at the maximum record
        /// count.
        /// </summary>
        public SilverBusinessEntityList GetSilverUserLevels()
        {
            SilverBusinessController userLevelController = GetSilverUserLevelController();
            userLevelController.MainBusinessEntity.MakeSearchEntity();
            return SearchEntities(userLevelController, 0, AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);
        }

        #endregion Security

        #region Access

        /// <summary>
        /// Uses a page size of 1, so only the first access controller matching both the solution
        /// and the type is fetched. Returns null when nothing matches.
        /// </summary>
        public SilverBusinessEntity GetSilverAccessControllerByType(string solutionName, string accessControllerType)
        {
            SilverBusinessController accessController = GetSilverAccessController();
            accessController.MainBusinessEntity.MakeSearchEntity();
            accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionName;
            accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value = accessControllerType;
            SilverBusinessEntityList result = SearchEntities(accessController, 0, 1);
            if (result.Count > 0) return result[0];
            else return null;
        }

        /// <summary>
        /// Picks a single access controller. An empty result gives null, and a single match is
        /// returned as is. With several matches, the first one flagged as default wins, then the
        /// first active one, then the first in the list. Example: three matches, none default, and
        /// only the second active, so the second is returned.
        /// </summary>
        public SilverBusinessEntity GetSilverAccessController(string solutionName, string businessController)
        {
            SilverBusinessEntityList accessControllers = GetSilverAccessControllers(solutionName, businessController);
            SilverBusinessEntity result = null;
            if (accessControllers.Count > 0)
            {
                if (accessControllers.Count == 1)
                {
                    result = accessControllers[0];
                }
                else
                {
                    // Only a ValueToString of exactly "1" counts as the default flag. The same
                    // rule applies to the active flag below.
                    result = accessControllers.Find(e => e.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT).ValueToString == "1");
                    if (result == null)
                    {
                        result = accessControllers.Find(e => e.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACTIVE).ValueToString == "1");
                        if (result == null) result = accessControllers[0];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the check record for an access controller ID with a single-row search. Returns the
        /// first hit or null.
        /// </summary>
        public SilverBusinessEntity GetSilverAccessControllerCheck(string userAccessControllerID)
        {
            SilverBusinessController accessControllerCheck = GetSilverAccessControllerCheck();
            accessControllerCheck.MainBusinessEntity.MakeSearchEntity();
            accessControllerCheck.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLERCHECK_ACCESSCONTROLLERID).Value = userAccessControllerID;
            SilverBusinessEntityList result = SearchEntities(accessControllerCheck, 0, 1);
            if (result.Count > 0) return result[0];
            else return null;
        }

        /// <summary>
        /// Loads the token through Fetch by ID instead of a search and returns the controller's
        /// main entity itself. Unlike the four-argument overload, there is no null return path
        /// here.
        /// </summary>
        public SilverBusinessEntity GetSilverUserAccessToken(string userAccessTokenID)
        {
            SilverBusinessController userAccessTokenController = GetSilverUserAccessTokenController();
            userAccessTokenController.MainBusinessEntity.MakeSearchEntity();
            userAccessTokenController.MainBusinessEntity.Fetch(userAccessTokenID);
            return userAccessTokenController.MainBusinessEntity;
        }

        /// <summary>
        /// The token must match user, identifier, host URL and token name together. Only the first
        /// matching row is fetched, and null is returned when none exists.
        /// </summary>
        public SilverBusinessEntity GetSilverUserAccessToken(string userID, string identifier, string hostURL, string tokenName)
        {
            SilverBusinessController userAccessTokenController = GetSilverUserAccessTokenController();
            userAccessTokenController.MainBusinessEntity.MakeSearchEntity();
            userAccessTokenController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_USERID).Value = userID;
            userAccessTokenController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).Value = identifier;
            userAccessTokenController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = hostURL;
            userAccessTokenController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_TOKENNAME).Value = tokenName;
            SilverBusinessEntityList result = SearchEntities(userAccessTokenController, 0, 1);
            if (result.Count > 0) return result[0];
            else return null;
        }
        #endregion Access
        #endregion Access controller


        #region Solution partner controller

        /// <summary>
        /// Looks up the link between a partner and a solution by both IDs. Returns the first hit or
        /// null.
        /// </summary>
        public SilverBusinessEntity GetSilverSolutionPartner(string partnerID, string solutionID)
        {
            SilverBusinessController solutionPartnerController = GetSilverSolutionPartnerController();
            solutionPartnerController.MainBusinessEntity.MakeSearchEntity();
            solutionPartnerController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONPARTNER_PARTNERID).Value = partnerID;
            solutionPartnerController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONPARTNER_SOLUTIONID).Value = solutionID;
            SilverBusinessEntityList result = SearchEntities(solutionPartnerController, 0, 1);
            if (result.Count > 0) return result[0];
            else return null;
        }
        #endregion Solution partner controller

        #region Log controller

        /// <summary>
        /// Maps the first log row with the given ID onto a SilverUserLog. Returns null when no row
        /// is found. It also returns null when any cast or property read inside the try throws,
        /// because the catch discards the partly filled object.
        /// </summary>
        public SilverUserLog GetSilverUserLog(Guid logID)
        {
            SilverBusinessController userLogController = GetSilverUserLogController();
            userLogController.MainBusinessEntity.MakeSearchEntity();
            userLogController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_LOGID).Value = logID;
            SilverBusinessEntityList result = SearchEntities(userLogController, 0, 1);
            SilverUserLog userLog = null;
            if (result.Count > 0)
            {
                userLog = new SilverUserLog();
                try
                {
                    // These casts need Value to hold a boxed Guid and a boxed DateTime. Any other
                    // stored type throws and ends in the catch below.
                    userLog.LogID = (Guid)result[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_LOGID).Value;
                    userLog.LogDate = (DateTime)result[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_LOGDATE).Value;
                    userLog.UserID = (Guid?)result[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_USERID).Value;
                    userLog.ClientAddress = result[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_CLIENTADDRESS).ValueToString;
                    userLog.ServerAddress = result[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_SERVERADDRESS).ValueToString;
                    BusinessEntityProperty impersonateProperty = result[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERLOG_IMPERSONATEID);
                    // An empty string and the text of Guid.Empty both count as no impersonation
                    // and leave ImpersonateID null. Any other value is cast to a nullable Guid.
                    if (impersonateProperty.ValueToString != "" && impersonateProperty.ValueToString != Guid.Empty.ToString()) userLog.ImpersonateID = (Guid?)impersonateProperty.Value;
                    else userLog.ImpersonateID = null;
                }
                catch (Exception)
                {
                    // A failure in any field discards the whole log instead of returning it half
                    // filled.
                    userLog = null;
                }
            }
            return userLog;
        }
        #endregion Log controller



        #region Message controller

        /// <summary>
        /// An unfiltered search for message types, capped at the maximum record count.
        /// </summary>
        public SilverBusinessEntityList GetSilverMessageTypes()
        {
            SilverBusinessController messageTypeController = GetSilverMessageTypeController();
            messageTypeController.MainBusinessEntity.MakeSearchEntity();
            return SearchEntities(messageTypeController, 0, AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);
        }

        #endregion Message controller


        #region Sessions


        #region User sessions

        /// <summary>
        /// A null session is ignored, and the previous proxy and its derived fields stay in place.
        /// Session type, security properties and the token provider all come from the same new
        /// proxy, so they match each other. The web service facade is rebuilt from the proxy's
        /// central token only when a remote central database is used; otherwise the existing
        /// webService is kept.
        /// </summary>
        public void SetUserSession(SilverUserSession userSession)
        {
            if (userSession != null)
            {
                this.userSessionProxy = new SilverUserSessionProxy(userSession);
                this.sessionType = this.userSessionProxy.SessionType;
                this.securityProperties = this.userSessionProxy.SecurityProperties;
                this.userAccessTokenProvider = this.userSessionProxy;
                if (this.usesRemoteCentralDatabase)
                {
                    this.webService = new AccessControllerWebServiceFacade(this.userSessionProxy.GetSilverCentralWebServiceToken());
                }
            }
        }

        public bool SetUserVerifications(SilverUserSession userSession, SilverSolutionConfiguration solutionConfig)
        {
            // Returns false and leaves the session untouched if the config is null, the solution
            // is named "EssenceCore", or no Twilio domain is marked Main. Otherwise it makes sure
            // the verifications dictionary exists and returns true.
            if (solutionConfig == null || solutionConfig.Name == "EssenceCore" || solutionConfig.Domains.Twilio.Find(p => p.Main) == null) return false;
            if (userSession.UserVerificationsDictionary == null) userSession.UserVerificationsDictionary = new Dictionary<Guid, List<IVerificationFactor>>();
            return true;
        }

        /// <summary>
        /// Builds one access token per configured OData domain for the current user, skipping the
        /// "EssenceCore" solution. Returns true only when the current user ends up with at least
        /// one token.
        /// </summary>
        public bool SetUserAccessTokens(SilverUserSession userSession, SilverSolutionConfiguration solutionConfig)
        {
            if (solutionConfig == null || solutionConfig.Name == "EssenceCore") return false;
            if (userSession.UserAccessTokensDictionary == null) userSession.UserAccessTokensDictionary = new Dictionary<Guid, List<SilverUserAccessToken>>();
            // Tokens are built only when CurrentUserAccessTokens is null. The slot for CurrentUser
            // is added first, and the loop then appends to CurrentUserAccessTokens, so that
            // property must yield this new list at this point.
            if (userSession.CurrentUserAccessTokens == null)
            {
                userSession.UserAccessTokensDictionary.Add(userSession.CurrentUser, new List<SilverUserAccessToken>());
                foreach (SilverSolutionDomainOData domainOData in solutionConfig.Domains.OData)
                {
                    bool trace = false;
                    // Tracing turns on only when a "trace" extended property exists and equals
                    // "true", ignoring case. A missing value or any other text leaves it false.
                    if (domainOData.ExtendedProperties.Get("trace") != null) trace = domainOData.ExtendedProperties.Get("trace").ToLower() == "true";
                    // ExactOnline domains get null client ID and secret, while every other OData
                    // type gets the configured ones. UserID stays null (not loaded yet) until
                    // LoadUserAccessTokens or LoadSharedUserAccessTokens binds a stored token.
                    var userAccessToken = new SilverUserAccessToken(null, null, domainOData.Domain, domainOData.Identifier, domainOData.ODataType, domainOData.BaseURL, userSession.HostBaseURL,domainOData.ODataType == "ExactOnline" ? null : domainOData.ClientID, domainOData.ODataType == "ExactOnline" ? null : domainOData.ClientSecret, null, solutionConfig.Name, trace) { AuthorizationProfileId = domainOData.AuthorizationProfileId, SolutionId = solutionConfig.ID };
                    // Every extended property of the domain is copied into the token's Properties,
                    // "trace" included.
                    foreach (string extendedPropertyKey in domainOData.ExtendedProperties.AllKeys)
                    {
                        userAccessToken.Properties.Add(extendedPropertyKey, domainOData.ExtendedProperties.Get(extendedPropertyKey));
                    }
                    userSession.CurrentUserAccessTokens.Add(userAccessToken);
                }
            }
            // False when the solution has no OData domains, even though an empty slot was still
            // added for the user.
            return userSession.CurrentUserAccessTokens.Count > 0;
        }

        /// <summary>
        /// The consumer version has no once-only guard. Each call appends one more token per OData
        /// domain to the existing list. Example: two domains and two calls give four tokens. As
        /// with the user version, ExactOnline domains get null client credentials.
        /// </summary>
        public bool SetUserAccessTokens(SilverConsumerSession consumerSession, SilverSolutionConfiguration solutionConfig)
        {
            if (solutionConfig == null || solutionConfig.Name == "EssenceCore") return false;
            if (consumerSession.ConsumerUserAccessTokens == null) consumerSession.ConsumerUserAccessTokens = new List<SilverUserAccessToken>();
            foreach (SilverSolutionDomainOData domainOData in solutionConfig.Domains.OData)
            {
                bool trace = false;
                if (domainOData.ExtendedProperties.Get("trace") != null) trace = domainOData.ExtendedProperties.Get("trace").ToLower() == "true";
                SilverUserAccessToken userAccessToken = new SilverUserAccessToken(null, null, domainOData.Domain, domainOData.Identifier, domainOData.ODataType, domainOData.BaseURL, consumerSession.HostBaseURL, domainOData.ODataType == "ExactOnline" ? null : domainOData.ClientID, domainOData.ODataType == "ExactOnline" ? null : domainOData.ClientSecret, null, solutionConfig.Name, trace) { AuthorizationProfileId = domainOData.AuthorizationProfileId, SolutionId = solutionConfig.ID };
                foreach (string extendedPropertyKey in domainOData.ExtendedProperties.AllKeys)
                {
                    userAccessToken.Properties.Add(extendedPropertyKey, domainOData.ExtendedProperties.Get(extendedPropertyKey));
                }
                consumerSession.ConsumerUserAccessTokens.Add(userAccessToken);
            }
            return consumerSession.ConsumerUserAccessTokens.Count > 0;
        }

        /// <summary>
        /// The reverse of the access-token rule: only the "EssenceCore" solution gets web service
        /// tokens. Returns false when the config is missing, the solution is a different one, or
        /// the current user already has a slot.
        /// </summary>
        public bool SetWebServiceTokens(SilverUserSession userSession, SilverSolutionConfiguration solutionConfig)
        {
            if (solutionConfig == null || solutionConfig.Name != "EssenceCore") return false;
            if (userSession.WebServiceTokensDictionary == null) userSession.WebServiceTokensDictionary = new Dictionary<Guid, List<SilverWebServiceToken>>();
            if (userSession.WebServiceTokensDictionary.ContainsKey(userSession.CurrentUser)) return false;
            userSession.WebServiceTokensDictionary.Add(userSession.CurrentUser, new List<SilverWebServiceToken>());
            // True only here, when the slot was created.
            return true;
        }

        /// <summary>
        /// Registers one web service token for the current user, but only while that user has no
        /// slot yet. A null token or an existing slot leaves the session unchanged.
        /// </summary>
        public void SetWebServiceTokens(SilverUserSession userSession, SilverWebServiceToken webServiceToken)
        {
            if (webServiceToken == null) return;
            if (userSession.WebServiceTokensDictionary == null) userSession.WebServiceTokensDictionary = new Dictionary<Guid, List<SilverWebServiceToken>>();
            if (userSession.WebServiceTokensDictionary.ContainsKey(userSession.CurrentUser)) return;
            userSession.WebServiceTokensDictionary.Add(userSession.CurrentUser, new List<SilverWebServiceToken>());
            // Appends to CurrentWebServiceTokens right after creating the CurrentUser slot, so
            // that property must resolve to the list just added.
            userSession.CurrentWebServiceTokens.Add(webServiceToken);
        }

        /// <summary>
        /// Gives the current user an empty basement call cache list the first time only. Later
        /// calls find the key and return.
        /// </summary>
        public void SetBasementCallCacheItems(SilverUserSession userSession) 
        {
            if (userSession.BasementCallCacheItemsDictionary == null) userSession.BasementCallCacheItemsDictionary = new Dictionary<Guid, List<SilverBasementCallCacheItem>>();
            if (userSession.BasementCallCacheItemsDictionary.ContainsKey(userSession.CurrentUser)) return;
            userSession.BasementCallCacheItemsDictionary.Add(userSession.CurrentUser, new List<SilverBasementCallCacheItem>());
        }

        /// <summary>
        /// Loads the current user's role links once per user. A link counts when its end date is
        /// null, or is a DateTime on or after today's date. An end date of any other type skips the
        /// link.
        /// </summary>
        public void SetUserRoles(SilverUserSession userSession)
        {
            if (userSession.UserRolesDictionary == null) userSession.UserRolesDictionary = new Dictionary<Guid, List<Guid>>();
            if (userSession.UserRolesDictionary.ContainsKey(userSession.CurrentUser)) return;
            userSession.UserRolesDictionary.Add(userSession.CurrentUser, new List<Guid>());
            // The slot is added before the roles are fetched, so a repeat call for the same user
            // returns early even if this fetch threw or found nothing.
            SilverBusinessEntityList userRoleLinks = GetUserRoles(userSession);
            foreach (SilverBusinessEntity userRoleLink in userRoleLinks)
            {
                var userRoleLinkEndDate = userRoleLink.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ROLELINKS_ENDDATE).Value;
                // The claims list is created inside the loop, so a user with no role links leaves
                // UserClaims as it was, possibly null.
                if (userSession.UserClaims == null) userSession.UserClaims = new List<Claim>();
                // DateTime.Now.Date is midnight today. An end date of today at any time is kept,
                // and one of yesterday is dropped.
                if (userRoleLinkEndDate == null || (userRoleLinkEndDate.GetType().ToString() == "System.DateTime" && (DateTime)userRoleLinkEndDate >= DateTime.Now.Date))
                {
                    string roleCode = userRoleLink.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ROLELINKS_CODE).ValueToString;
                    // roleName is null when the role type has no lookup value, and then only the
                    // code is added as a role claim; the role type Guid goes to CurrentUserRoles.
                    string roleName = userRoleLink.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ROLELINKS_ROLETYPEID).LookUpValue?.ToString();
                    if (roleName != null) userSession.UserClaims.Add(new Claim(ClaimTypes.Role, roleName, "SilverRoles"));
                    userSession.UserClaims.Add(new Claim(ClaimTypes.Role, roleCode, "SilverRoles"));
                    // The cast throws if the role type value is not a Guid, which stops adding
                    // roles for the remaining links.
                    userSession.CurrentUserRoles.Add((Guid)userRoleLink.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ROLELINKS_ROLETYPEID).Value);
                }
            }
        }

        /// <summary>
        /// Partner roles are keyed by CurrentPartner, but the role links are fetched for the
        /// session's CurrentUser. The slot is added before the fetch, so each partner is loaded
        /// only once.
        /// </summary>
        public void SetPartnerRoles(SilverPartnerSession partnerSession)
        {
            if (partnerSession.PartnerRolesDictionary == null) partnerSession.PartnerRolesDictionary = new Dictionary<Guid, List<Guid>>();
            if (partnerSession.PartnerRolesDictionary.ContainsKey(partnerSession.CurrentPartner)) return;
            partnerSession.PartnerRolesDictionary.Add(partnerSession.CurrentPartner, new List<Guid>());
            SilverBusinessEntityList userRoleLinks = GetUserRoles(partnerSession.CurrentUser);
            foreach (SilverBusinessEntity userRoleLink in userRoleLinks)
            {
                var userRoleLinkEndDate = userRoleLink.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ROLELINKS_ENDDATE).Value;
                if (userRoleLinkEndDate == null || (userRoleLinkEndDate.GetType().ToString() == "System.DateTime" && (DateTime)userRoleLinkEndDate >= DateTime.Now.Date))
                {
                    // Like user roles, this stores the role type Guid, but adds no claims. The cast
                    // throws if the role type value is not a Guid.
                    partnerSession.CurrentPartnerRoles.Add((Guid)userRoleLink.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ROLELINKS_ROLETYPEID).Value);
                }
            }
        }

        /// <summary>
        /// Fills the main partner solutions first and then the co-partner solutions for the same
        /// session.
        /// </summary>
        public void SetPartnerSolutions(SilverPartnerSession partnerSession)
        {
            SetMainPartnerSolutions(partnerSession);
            SetCoPartnerSolutions(partnerSession);
        }

        /// <summary>
        /// Caches the names of the solutions found for the current partner. The search runs only
        /// the first time for each partner.
        /// </summary>
        public void SetMainPartnerSolutions(SilverPartnerSession partnerSession)
        {
            if (partnerSession.MainPartnerSolutionsDictionary == null) partnerSession.MainPartnerSolutionsDictionary = new Dictionary<Guid, List<string>>();
            if (partnerSession.MainPartnerSolutionsDictionary.ContainsKey(partnerSession.CurrentPartner)) return;
            SilverSolutionController solutionController = new SilverSolutionController(this);
            // The search takes the current partner and passes null as its second argument. Each
            // returned entity is reduced to its solution name column.
            SilverBusinessEntityList solutions = solutionController.SearchEntities(partnerSession.CurrentPartner, null);
            List<string> solutionNames = solutions.ConvertAll(e => e.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONNAME).ValueToString);
            partnerSession.MainPartnerSolutionsDictionary.Add(partnerSession.CurrentPartner, solutionNames);
        }

        #endregion

        #endregion

    }
}
