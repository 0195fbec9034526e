/*
 * Signs in a web service consumer by consumer key, and finds user records by single fields for
 * other sign-in paths. GetUserCredentialsForServiceConsumer checks the key and its linked consumer
 * and impersonated users. It then reuses a stored session for the impersonation token when one
 * fits, or else builds a new user session, registers it, and fills in its roles, caches, tokens
 * and solution data. The search helpers all reset the user controller's main entity to a search
 * entity, set the wanted properties and run SearchEntities with a row limit. The
 * GetSilverConsumerUser overloads try a still-valid refresh token first, then fall back to
 * credentials or user key, issuing a fresh year-long refresh token when the stored one is missing
 * or expired.
 */
using System;
using System.Collections.Generic;

using Silver.Core;
using Silver.Core.BaseControllerLogic;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Cache;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        /// <summary>
        /// Returns the session for the impersonated user, or null when any check fails, with the
        /// reasons left in the facade's errors. When the consumer token already belongs to a
        /// logged-in consumer, all key checks are skipped and only the session look-up below can
        /// produce a result.
        /// </summary>
        public SilverWebServiceUserSession GetUserCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, string username, Guid consumerKey,
                                                                                 string consumerToken, string consumerRefreshToken, string impersonationToken,
                                                                                 string impersonationUserName, string impersonationPassword, SilverSolutionConfiguration solutionConfig,
                                                                                 SilverUserAccessTokenCache userAccessTokenCache)
        {
            SilverWebServiceToken token = null;
            SilverWebServiceUserSession silverWebServiceUserSession = null;
            SilverBusinessEntity consumerKeyBusinessEntity = null;
            SilverBusinessEntity consumerUserBusinessEntity = null;
            SilverBusinessEntity impersonatedUserBusinessEntity = null;
            // The user look-ups below clear the facade's errors, so these checks collect apart.
            Errors keyErrors = new Errors();

            // Starts from no errors, because every return below is decided by the error count.
            errors.Clear();

            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken))
            {
                // With a remote central database, the consumer first authenticates against the
                // remote service; the returned token is kept for the new session further down.
                if (UsesRemoteCentralDatabase)
                {
                    webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                    
                    token = webService.Authenticate(username, consumerKey, "", "");

                    // Errors from the remote call are copied over and the token is dropped, so the
                    // web service facade ends up holding a null token.
                    if (webService.Errors.Count > 0)
                    {
                        foreach (Error err in webService.Errors) Errors.Add(err);
                        token = null;
                    }
                    else
                    {
                        // A null token with no reported errors still counts as a failure.
                        if (token == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                    }
                    webService.WebServiceToken = token;
                }

                // Stops before the key look-up if any error has been recorded so far.
                if (errors.Count > 0) return null;

                SilverConsumerKeyController consumerKeyController = new SilverConsumerKeyController(this);
                
                consumerKeyBusinessEntity = consumerKeyController.SearchByConsumerKey(consumerKey);

                if (consumerKeyBusinessEntity != null)
                {
                    // The key must be marked active with the value "1"; any other value gives the
                    // expired-or-deactivated error.
                    if (consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_ACTIVE).ValueToString == "1")
                    {
                        Guid consumerUserID = (Guid)consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERUSERID).Value;

                        // The key may name no impersonated user; in that case the user is searched
                        // by the passed impersonation name further down.
                        Guid? impersonateUserID = (Guid?)consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_IMPERSONATEUSERID).Value;

                        // An empty username skips this check; otherwise the comparison ignores
                        // case, so "Abc" and "abc" match.
                        if (username.Length > 0 && String.Compare(username, consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERUSERNAME).ValueToString, true) != 0)
                        {
                            keyErrors.Add(new Error("Consumer user name does not match the consumer user linked to the consumerkey."));
                        }

                        // Checked only when the key names an impersonated user and a name was
                        // passed.
                        if (impersonationUserName.Length > 0 && impersonateUserID.HasValue && String.Compare(impersonationUserName, consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_IMPERSONATEUSERNAME).ValueToString, true) != 0)
                        {
                            keyErrors.Add(new Error("Impersonate user name does not match the user linked to the consumerkey."));
                        }

                        SilverUserController sucController = new SilverUserController(this);

                        // The consumer user linked to the key must exist and be active.
                        consumerUserBusinessEntity = sucController.RetrieveEntity(consumerUserID);

                        if (consumerUserBusinessEntity != null)
                        {
                            if (consumerUserBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                            {
                                keyErrors.Add(new Error("Consumeruser is not active."));
                            }
                        }
                        else
                        {
                            keyErrors.Add(new Error("Consumeruser not found"));
                        }

                        // The impersonated user is found in one of three ways: the user fixed on
                        // the key, else a search by the passed name, else an error.
                        if (impersonateUserID.HasValue)
                        {
                            impersonatedUserBusinessEntity = sucController.RetrieveEntity(impersonateUserID.Value);

                            if (impersonatedUserBusinessEntity != null)
                            {
                                // For a user fixed on the key, the password is optional: an empty
                                // one skips the comparison, and the active check runs only when no
                                // password mismatch was found.
                                if (impersonationPassword.Length > 0 && impersonationPassword != impersonatedUserBusinessEntity.Data.Property(COLUMNNAME_USERS_PASSWORD).ValueToString)
                                {
                                    errors.Add(new Error("Impersonate user or password invalid."));
                                }
                                else
                                    if (impersonatedUserBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                                    {
                                        errors.Add(new Error("Impersonate user is not active."));
                                    }
                            }
                            else
                            {
                                errors.Add(new Error("Impersonate user can not be found."));
                            }
                        }
                        else if (impersonationUserName.Length > 0)
                        {
                            // Without a password the user is found by name alone; a failed search
                            // of either form gives the same combined message.
                            if (impersonationPassword.Length > 0)
                                impersonatedUserBusinessEntity = sucController.SearchByUsername(impersonationUserName, impersonationPassword);
                            else
                                impersonatedUserBusinessEntity = sucController.SearchByUsername(impersonationUserName);

                            if (impersonatedUserBusinessEntity != null)
                            {
                                // A found user must be an internal or external user, belong to the
                                // configured solution and be active; all three checks run, so up
                                // to three errors can be added.
                                if (impersonatedUserBusinessEntity.Data.Property(COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString != ACCESSCONTROLLERTYPE_INTERNALUSER &&
                                    impersonatedUserBusinessEntity.Data.Property(COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString != ACCESSCONTROLLERTYPE_EXTERNALUSER)
                                    errors.Add(new Error("Impersonated user is not an internal or external user"));

                                if (impersonatedUserBusinessEntity.Data.Property(COLUMNNAME_USERS_SOLUTION).ValueToString != solutionConfig.Name)
                                    errors.Add(new Error("Impersonated user can not be found in this solution"));

                                if (impersonatedUserBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                                    errors.Add(new Error("Impersonated user is not active."));
                            }
                            else
                            {
                                errors.Add(new Error("Impersonated user can not be found or password is invalid."));
                            }
                        }
                        else
                        {
                            errors.Add(new Error("No impersonate user assigned"));
                        }
                    }
                    else
                    {
                        errors.Add(new Error("ConsumerKey is expired or users are deactivated."));
                    }
                }
                else
                {
                    errors.Add(new Error("Invalid consumerKey"));
                }
            }

            // Key errors are merged only now, after every user look-up has run.
            errors.AddRange(keyErrors);
            if (errors.Count > 0) return null;

            // A session already stored under the impersonation token is reused if it is a user
            // session for this solution.
            SilverWebServiceSessionBase foundSession = webServiceSessions.GetSession(impersonationToken);

            if (foundSession != null)
            {
                if (foundSession is SilverWebServiceUserSession)
                {
                    silverWebServiceUserSession = (SilverWebServiceUserSession)foundSession;

                    // A solution mismatch adds an error, which makes the method return null below
                    // instead of building a new session.
                    if (silverWebServiceUserSession.SilverUserSession.CurrentSolution != solutionConfig.Name)
                        errors.Add(new Error("The session of the webservice is set up for another solution"));

                    // Runs only when the key was loaded in this call; for an already logged-in
                    // consumer this comparison is skipped.
                    if (consumerKeyBusinessEntity != null)
                    {
                        if (silverWebServiceUserSession.SilverUserSession.CurrentSolution != consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_SOLUTIONNAME).ValueToString)
                        {
                            errors.Add(new Error("The solution of the webservicesession does not match the solution of the consumerkey"));
                        }
                    }

                    // A request for a different impersonation name discards the stored session so
                    // that a new one is built; an empty or null name keeps the stored one.
                    if (impersonationUserName != null && impersonationUserName.Length > 0 && silverWebServiceUserSession.ImpersonatedUserName != impersonationUserName)
                    {
                        silverWebServiceUserSession = null;
                    }
                }
            }

            // A new session is built only when none was reused and no check failed; for an already
            // logged-in consumer no entities were loaded, so nothing is built and null is
            // returned.
            if (silverWebServiceUserSession == null && errors.Count == 0)
            {
                string consumerUserName = username;

                // When the consumer user record is loaded, its stored name replaces the passed
                // username.
                if (consumerUserBusinessEntity != null) consumerUserName = consumerUserBusinessEntity.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;

                if (errors.Count == 0 && consumerUserBusinessEntity != null && impersonatedUserBusinessEntity != null)
                {
                    // The user ID and name come from the impersonated user's property list; the
                    // cast to Guid requires the ID to be set.
                    Guid impersonatedUserID = (Guid)impersonatedUserBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERID; }).Value;
                    string impersonatedUserName = impersonatedUserBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME; }).ValueToString;

                    Guid consumerUserID = (Guid)consumerKeyBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERUSERID).Value;
                    // The session carries the refresh token stored on the consumer user record.
                    string consumerRefreshToken0 = consumerUserBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN; }).ValueToString;

                    SilverUserSession silverUserSession = new SilverUserSession();

                    // The credentials dictionary holds only the impersonated user, keyed by its
                    // ID, which also becomes the session's current user.
                    silverUserSession.UserCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                    silverUserSession.UserCredentialsDictionary.Add(impersonatedUserID, impersonatedUserBusinessEntity.Data.Properties);

                    silverUserSession.InstanceID = InstanceID;
                    silverUserSession.CurrentUser = impersonatedUserID;
                    silverUserSession.UserManagementWebServiceToken = token;

                    // The web service session wraps the user session and carries the consumer-side
                    // details: key properties, consumer user ID, name and refresh token.
                    silverWebServiceUserSession = new SilverWebServiceUserSession(silverUserSession, silverUserSession.CurrentSolution);
                    silverWebServiceUserSession.ConsumerKeyProperties = consumerKeyBusinessEntity.Data.Properties;
                    silverWebServiceUserSession.ConsumerUserID = consumerUserID;
                    silverWebServiceUserSession.ConsumerUserName = consumerUserName;
                    silverWebServiceUserSession.ConsumerRefreshToken = consumerRefreshToken0;
                    // The requested impersonation name is stored so that a later call with another
                    // name builds a new session instead of reusing this one.
                    silverWebServiceUserSession.ImpersonatedUserName = impersonationUserName;

                    // Registered under its impersonated-user token, the same kind of key that
                    // GetSession reads above.
                    webServiceSessions.AddSession(silverWebServiceUserSession.ImpersonatedUserToken, silverWebServiceUserSession);

                    SetUserRoles(silverUserSession);
                    SetBasementCallCacheItems(silverUserSession);

                    // Access tokens are loaded and cached only when SetUserAccessTokens returns
                    // true; the cache provider is set before the user's own and shared tokens are
                    // loaded, and the cache takes the session's tokens last.
                    if (SetUserAccessTokens(silverUserSession, solutionConfig))
                    {
                        silverUserSession.CachedUserAccessTokenProvider = userAccessTokenCache;

                        LoadUserAccessTokens(silverUserSession);
                        LoadSharedUserAccessTokens(silverUserSession);

                        userAccessTokenCache.AddRange(silverUserSession);
                    }

                    SetWebServiceTokens(silverUserSession, solutionConfig);
                    SetSolutionData(silverUserSession, solutionConfig);
                }
            }

            // Errors from the session checks turn even a found session into a null result.
            if (errors.Count > 0) return null;

            return silverWebServiceUserSession;
        }

        /// <summary>
        /// E-mail can match many users, so up to MAXIMUM_NUMBER_OF_RECORDS are returned; the name,
        /// key and controller ID searches below return at most one. Each search resets the main
        /// entity to a search entity before setting its single value.
        /// </summary>
        public SilverBusinessEntityList GetSilverUsersByEmail(string emailAddress)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = null;
            sbc.MainBusinessEntity.MakeSearchEntity();
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL; }).Value = emailAddress;
            sbel = SearchEntities(sbc, 0, MAXIMUM_NUMBER_OF_RECORDS);
            return sbel;
        }

        public SilverBusinessEntityList GetSilverUserByUsername(string username)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = null;
            sbc.MainBusinessEntity.MakeSearchEntity();
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME; }).Value = username;
            // A list of at most one entry; an empty list means no user has that name.
            sbel = SearchEntities(sbc, 0, 1);
            return sbel;
        }

        public SilverBusinessEntityList GetSilverUserByUserKey(string userKey)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = null;
            sbc.MainBusinessEntity.MakeSearchEntity();
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERKEY; }).Value = userKey;
            sbel = SearchEntities(sbc, 0, 1);
            return sbel;
        }

        public SilverBusinessEntityList GetSilverUserByUserControllerID(string userControllerID)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = null;
            sbc.MainBusinessEntity.MakeSearchEntity();
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID; }).Value = userControllerID;
            sbel = SearchEntities(sbc, 0, 1);
            return sbel;
        }

        /// <summary>
        /// Finds users of one solution that have no user controller ID but do have an e-mail; type
        /// and name narrow the search only when non-empty, so null or empty values leave them open.
        /// </summary>
        public SilverBusinessEntityList GetSilverUsersForMatching(string solutionName, string accessControllerType, string userName)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = null;
            sbc.MainBusinessEntity.MakeSearchEntity();
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION; }).Value = solutionName;
            // These two columns are filtered by search operator alone, with no value set.
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID; }).SearchOperator = "ISNULL";
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL; }).SearchOperator = "ISNOTNULL";
            if (accessControllerType != null && accessControllerType.Length > 0)
            {
                sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERTYPE; }).Value = accessControllerType;
            }
            if (userName != null && userName.Length > 0)
            {
                sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME; }).Value = userName;
            }
            sbel = SearchEntities(sbc, 0, MAXIMUM_NUMBER_OF_RECORDS);
            return sbel;
        }

        /// <summary>
        /// Finds a user by name and password that has a partner ID; returns the first match or
        /// null, never an empty list.
        /// </summary>
        public SilverBusinessEntity GetSilverPartnersByUserName(string username, string password)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = null;

            sbc.MainBusinessEntity.MakeSearchEntity();

            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME; }).Value = username;
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORD; }).Value = password;
            sbc.MainBusinessEntity.Data.Properties.Find(delegate(BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PARTNERID; }).SearchOperator = "ISNOTNULL";

            sbel = SearchEntities(sbc, 0, 1);

            if (sbel.Count > 0)
                return sbel[0];
            else
                return null;
        }

        /// <summary>
        /// Tries the refresh token first, but only when no password is given. If that finds nothing
        /// and either a password was given or the user is named storefront (in any case), it
        /// searches by name and password instead. Otherwise an empty list is returned.
        /// </summary>
        public SilverBusinessEntityList GetSilverConsumerUser(string username, string password, string usertype, string refreshToken)
        {
            SilverBusinessController sbc = GetSilverUserController();
            SilverBusinessEntityList sbel = sbc.InstantiateSilverBusinessEntityList(sbc.MainList.Configuration);

            if (refreshToken.Length > 0 && password.Length == 0)
            {
                sbc.MainBusinessEntity.MakeSearchEntity();

                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERNAME).Value = username;
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).Value = refreshToken;
                // The expiration date must be on or after now, so an expired refresh token finds
                // nothing and falls through to the password search.
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value = DateTime.Now;
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).SearchOperator = "GE";
                // Only active users match, in every search of this method.
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).Value = 1;
                // A usertype of "partner", in any case, adds the requirement of a partner ID.
                if (usertype != null && usertype.Length > 0 && usertype.ToLower() == "partner")
                {
                    sbc.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PARTNERID; }).SearchOperator = "ISNOTNULL";
                }

                sbel = SearchEntities(sbc, 0, 1);
            }

            // sbel starts as an empty list, so this runs both when the token search was skipped
            // and when it found no user.
            if (sbel.Count == 0 && (username.ToLower() == "storefront" || password.Length > 0))
            {
                sbc.MainBusinessEntity.MakeSearchEntity();

                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERNAME).Value = username;
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_PASSWORD).Value = password;
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).Value = 1;
                if (usertype != null && usertype.Length > 0 && usertype.ToLower() == "partner")
                {
                    sbc.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PARTNERID; }).SearchOperator = "ISNOTNULL";
                }

                sbel = SearchEntities(sbc, 0, 1);

                if (sbel.Count > 0)
                {
                    object o = sbel[0].Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).Value;
                    // A missing or past expiration date gets a new random refresh token valid for
                    // one year from now, saved with Update.
                    if (o == null || (DateTime)o < DateTime.Now)
                    {
                        sbc.MainBusinessEntity.Data = sbel[0].Data;
                        sbc.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.Update;
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).Value = Guid.NewGuid();
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value = DateTime.Now.AddYears(1);
                        sbc.Update(sbc.MainBusinessEntity.Data, false, false);
                        // The main entity now holds the saved record, so it is reset to a search
                        // entity and searched again; the returned entity then carries the renewed
                        // token and date.
                        sbc.MainBusinessEntity.MakeSearchEntity();
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERNAME).Value = username;
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_PASSWORD).Value = password;
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).Value = 1;
                        sbel = SearchEntities(sbc, 0, 1);
                    }
                }
            }

            return sbel;
        }

        public SilverBusinessEntity GetSilverConsumerUserByToken(string userType, string consumerToken, string refreshToken)
        {
            // The default solution name SilverCentral becomes the prefix of the hashed key.
            return GetSilverConsumerUserByToken("SilverCentral", userType, consumerToken, refreshToken);
        }

        /// <summary>
        /// Returns the entity only when consumerToken equals SecurityUtils.HashCode of
        /// "solution#type#name". The name is the profile name for Profile and the user name
        /// otherwise. For example, solution "Shop", type "Partner" and user "p1" hash
        /// "Shop#Partner#p1". An empty solution name drops the prefix and its #. Either token being
        /// empty, an unknown userType or a hash mismatch gives null.
        /// </summary>
        public SilverBusinessEntity GetSilverConsumerUserByToken(string solutionName, string userType, string consumerToken, string refreshToken)
        {
            SilverBusinessEntity sbe = null;

            if(consumerToken.Length > 0 && refreshToken.Length > 0)
            {
                string password = "";
                string keyPrefix = (solutionName.Length > 0 ? solutionName + "#" : "");

                if (userType == "Profile")
                {
                    SilverProfileController sp = new SilverProfileController(this);
                    // For profiles, refreshToken is the value passed to the profile controller's
                    // SearchEntity.
                    SilverBusinessEntity sbe_Profile = sp.SearchEntity(refreshToken);
                    if (sbe_Profile != null)
                    {
                        password = sbe_Profile.Data.Property(COLUMNNAME_PROFILE_PROFILENAME).ValueToString;
                        if (SecurityUtils.HashCode(keyPrefix + userType + "#" + password) == consumerToken)
                        {
                            sbe = sbe_Profile;
                        }
                    }
                }
                else if (userType == "Partner")
                {
                    SilverUserController su = new SilverUserController(this);
                    SilverBusinessEntity sbe_Partner = su.SearchByRefreshToken(refreshToken);
                    // A partner is a user found by refresh token whose partner ID is not empty.
                    if (sbe_Partner != null && sbe_Partner.Data.Property(COLUMNNAME_USERS_PARTNERID).ValueToString.Length > 0)
                    {
                        password = sbe_Partner.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                        if (SecurityUtils.HashCode(keyPrefix + userType + "#" + password) == consumerToken)
                        {
                            sbe = sbe_Partner;
                        }
                    }
                }
                else if (userType == "Anonymous")
                {
                    SilverUserController su = new SilverUserController(this);
                    // The anonymous user is taken without using refreshToken, although both tokens
                    // must still be non-empty to reach this point.
                    SilverBusinessEntity sbe_Anonymous = su.AnonymousUser();
                    if (sbe_Anonymous != null)
                    {
                        password = sbe_Anonymous.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                        if (SecurityUtils.HashCode(keyPrefix+userType + "#" + password) == consumerToken)
                        {
                            sbe = sbe_Anonymous;
                        }
                    }
                }
                else if (userType == "User" || userType == "")
                {
                    SilverUserController su = new SilverUserController(this);
                    SilverBusinessEntity sbe_User = su.SearchByRefreshToken(refreshToken);
                    if (sbe_User != null)
                    {
                        password = sbe_User.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                        if (SecurityUtils.HashCode(keyPrefix + "User" + "#" + password) == consumerToken)
                        {
                            sbe = sbe_User;
                        }
                    }
                }
            }

            return sbe;
        }

        /// <summary>
        /// This method tries to find a SilverConsumerUser having a set of the given properies
        /// </summary>
        public SilverBusinessEntityList GetSilverConsumerUser(string userKey, string refreshToken)
        {
            SilverBusinessController sbc = GetSilverUserController();
            // Starts as an empty list in the main list's configuration, so callers get a list, not
            // null, when no search runs.
            SilverBusinessEntityList sbel = sbc.InstantiateSilverBusinessEntityList(sbc.MainList.Configuration);

            if(refreshToken.Length > 0 && userKey.Length == 0)
            {
                sbc.MainBusinessEntity.MakeSearchEntity();
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).Value = refreshToken;
                // Only a refresh token that has not yet expired matches.
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value = DateTime.Now;
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).SearchOperator = "GE";
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).Value = 1;

                sbel = SearchEntities(sbc, 0, 1);
            }

            if(sbel.Count == 0 && userKey.Length > 0)
            {
                sbc.MainBusinessEntity.MakeSearchEntity();

                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERKEY).Value = userKey;
                sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).Value = 1;

                sbel = SearchEntities(sbc, 0, 1);

                if(sbel.Count > 0)
                {
                    object o = sbel[0].Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).Value;
                    // A missing or past expiration date is renewed with a new random token valid
                    // for one year from now.
                    if(o == null || (DateTime)o < DateTime.Now)
                    {
                        // The found record becomes the main entity's data in update mode, and
                        // Update saves the new token and date for it.
                        sbc.MainBusinessEntity.Data = sbel[0].Data;
                        sbc.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.Update;
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).Value = Guid.NewGuid();
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value = DateTime.Now.AddYears(1);
                        sbc.Update(sbc.MainBusinessEntity.Data, false, false);
                        // Reset to a search entity and searched again by user key, so the returned
                        // list holds the renewed values.
                        sbc.MainBusinessEntity.MakeSearchEntity();
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERKEY).Value = userKey;
                        sbc.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_ACTIVE).Value = 1;
                        sbel = SearchEntities(sbc, 0, 1);
                    }
                }
            }
            return sbel;
        }
    }
}
