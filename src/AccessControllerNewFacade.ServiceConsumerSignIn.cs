/*
 * Builds the session objects used after sign-in: anonymous and full user sessions, partner,
 * profile and consumer sessions. For web-service consumers, it looks up or registers sessions in a
 * WebServiceSessions store. The service-consumer methods share one flow over the errors field.
 * They clear it, then verify the supplied credentials when the consumer token is not already
 * logged in. Next they reuse the session behind consumerUserToken if it belongs to the same
 * caller. Otherwise they load the record, by credentials or by consumer token and refresh token,
 * and register a new session under its ImpersonatedUserToken. Any recorded error makes the method
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Silver.Configuration;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        /// <summary>
        /// When the central database is remote, first authenticates anonymously against the central
        /// web service. Its errors are copied into Errors and the token is discarded. A null token
        /// without errors is also recorded as a failure. The anonymous session is still built in
        /// both cases, just without a token.
        /// </summary>
        public SilverUserSession GetAnonymousCredentials(string clientIPAddress, string userAgent, string hostBaseURL)
        {
            SilverWebServiceToken webserviceToken = null;

            if (UsesRemoteCentralDatabase)
            {
                // The facade's webService field is replaced on every call, so later calls that use
                // it talk to this new instance.
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);

                webserviceToken = webService.AuthenticateAnonymous(clientIPAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error error in webService.Errors)
                        Errors.Add(error);
                    webserviceToken = null;
                }
                else
                {
                    if (webserviceToken == null)
                        Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                // This is assigned on both paths, so a failed attempt leaves the web service with
                // a null token.
                webService.WebServiceToken = webserviceToken;
            }

            SilverUserController userController = new SilverUserController(this);
            // The anonymous user record is always loaded locally, whether or not the central
            // database is remote.
            SilverBusinessEntity BE_Users = userController.AnonymousUser();

            return CreateAnonymousUserSession(BE_Users, webserviceToken, userAgent, hostBaseURL);
        }

        /// <summary>
        /// The credentials dictionary holds a single entry keyed by the anonymous user's id, which
        /// also becomes CurrentUser. InitialUser is left unset. A token, if present, is tagged
        /// "Anonymous". The Guid cast throws when the user id is missing or not a Guid.
        /// </summary>
        private SilverUserSession CreateAnonymousUserSession(SilverBusinessEntity silverUser, SilverWebServiceToken webServiceToken, string userAgent, string hostBaseURL)
        {
            SilverUserSession silverUserSession = null;

            try
            {
                Guid anonymousUserID = (Guid)silverUser.Data.Property(COLUMNNAME_USERS_USERID).Value;

                silverUserSession = new SilverUserSession();
                silverUserSession.UserCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                silverUserSession.UserCredentialsDictionary.Add(anonymousUserID, silverUser.Data.Properties);
                silverUserSession.InstanceID = InstanceID;
                silverUserSession.CurrentUser = anonymousUserID;
                silverUserSession.UiSetting = new UiSetting(userAgent);
                silverUserSession.HostBaseURL = hostBaseURL;
                if (webServiceToken != null)
                {
                    webServiceToken.UserType = "Anonymous";
                    silverUserSession.UserManagementWebServiceToken = webServiceToken;
                }

                SetBasementCallCacheItems(silverUserSession);
            }
            catch (Exception exc)
            {
                throw;
            }
            return silverUserSession;
        }

        /// <summary>
        /// Every supplied user record is keyed by its user id, so ToDictionary throws on duplicate
        /// ids. InitialUser and CurrentUser both start at currentUserID, which is not checked
        /// against those keys. Preferences are loaded for all keys. Roles and basement call cache
        /// items are set last, once the session is filled in.
        /// </summary>
        private SilverUserSession CreateSilverUserSession(SilverBusinessEntityList silverUsers, Guid currentUserID, SilverWebServiceToken webServiceToken, string userAgent, string hostBaseURL)
        {
            SilverUserSession silverUserSession = null;

            try
            {
                silverUserSession = new SilverUserSession();
                silverUserSession.UserCredentialsDictionary = silverUsers.ToDictionary(u => (Guid)u.Data.Property(COLUMNNAME_USERS_USERID).Value, u => u.Data.Properties);
                silverUserSession.InstanceID = InstanceID;
                silverUserSession.InitialUser = currentUserID;
                silverUserSession.CurrentUser = currentUserID;
                silverUserSession.UiSetting = new UiSetting(userAgent);
                silverUserSession.HostBaseURL = hostBaseURL;
                if (webServiceToken != null)
                {
                    webServiceToken.UserType = "User";
                    silverUserSession.UserManagementWebServiceToken = webServiceToken;
                }
                // Verifications start empty for every user in the session.
                silverUserSession.UserVerificationsDictionary = new Dictionary<Guid, List<IVerificationFactor>>();
                silverUserSession.UserPreferencesDictionary = GetUserPreferences(silverUserSession.UserCredentialsDictionary.Keys.ToArray());

                SetUserRoles(silverUserSession);

                SetBasementCallCacheItems(silverUserSession);
            }
            catch (Exception exc)
            {
                throw;
            }

            return silverUserSession;
        }

        /// <summary>
        /// Returns null when the record has no PartnerID. The nullable cast accepts a null value,
        /// so that case does not throw. Otherwise it builds a one-partner session and loads roles,
        /// solutions, publishers and editor settings, in that order.
        /// </summary>
        private SilverPartnerSession CreateSilverPartnerSession(SilverBusinessEntity silverPartner, SilverWebServiceToken webServiceToken, string userAgent)
        {
            SilverPartnerSession silverPartnerSession = null;

            Nullable<Guid> partnerID = (Nullable<Guid>)silverPartner.Data.Property(COLUMNNAME_USERS_PARTNERID).Value;
            if (partnerID.HasValue)
            {
                silverPartnerSession = new SilverPartnerSession();
                silverPartnerSession.PartnerCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                silverPartnerSession.PartnerCredentialsDictionary.Add(partnerID.Value, silverPartner.Data.Properties);
                silverPartnerSession.CurrentPartner = partnerID.Value;
                if (webServiceToken != null)
                {
                    webServiceToken.UserType = "Partner";
                    silverPartnerSession.UserManagementWebServiceToken = webServiceToken;
                }

                SetPartnerRoles(silverPartnerSession);
                SetPartnerSolutions(silverPartnerSession);
                SetPartnerPublishers(silverPartnerSession);
                SetPartnerEditorSettings(silverPartnerSession);
            }
            return silverPartnerSession;
        }

        /// <summary>
        /// The profile's key property serves as both the dictionary key and CurrentProfileID. A
        /// token, if present, is tagged "Profile".
        /// </summary>
        private SilverProfileSession CreateSilverProfileSession(SilverBusinessEntity silverProfile, SilverWebServiceToken webServiceToken, string userAgent)
        {
            SilverProfileSession silverProfileSession = new SilverProfileSession();
            Guid profileID = (Guid)silverProfile.Data.KeyProperty.Value;

            silverProfileSession.ProfileCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
            silverProfileSession.ProfileCredentialsDictionary.Add(profileID, silverProfile.Data.Properties);
            silverProfileSession.InstanceID = InstanceID;
            silverProfileSession.CurrentProfileID = (Guid)silverProfile.Data.KeyProperty.Value;
            if (webServiceToken != null)
            {
                webServiceToken.UserType = "Profile";
                silverProfileSession.UserManagementWebServiceToken = webServiceToken;
            }

            return silverProfileSession;
        }

        /// <summary>
        /// Unlike the other builders, this one assigns the token as-is, even when null, and does
        /// not set its UserType.
        /// </summary>
        private SilverConsumerSession CreateSilverConsumerSession(SilverBusinessEntity silverConsumer, SilverWebServiceToken webServiceToken, string userAgent)
        {
            SilverConsumerSession silverConsumerSession = new SilverConsumerSession();
            silverConsumerSession.ConsumerUserCredentials = silverConsumer.Data.Properties;
            silverConsumerSession.ConsumerUserID = (Guid)silverConsumer.Data.KeyProperty.Value;
            silverConsumerSession.ConsumerUserName = silverConsumer.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
            silverConsumerSession.InstanceID = InstanceID;
            silverConsumerSession.UserManagementWebServiceToken = webServiceToken;
            return silverConsumerSession;
        }

        /// <summary>
        /// Reuses the session behind consumerUserToken only if it is a user session whose
        /// ConsumerID is the anonymous consumer constant. A user session of another consumer is
        /// dropped and replaced. A session of any other type is an error, and the method returns
        /// null.
        /// </summary>
        public SilverWebServiceUserSession GetAnonymousCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, Guid anonymousUserID, String consumerToken, String consumerRefreshToken, String consumerUserToken)
        {
            SilverWebServiceUserSession session = null;
            errors.Clear();

            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken))
            {
            }

            SilverWebServiceSessionBase sessionBase = webServiceSessions.GetSession(consumerUserToken);
            if (sessionBase != null)
            {
                if (sessionBase is SilverWebServiceUserSession)
                {
                    session = (SilverWebServiceUserSession)sessionBase;
                    //Check of het ook een Gebruiker is waarvan de sessie gelezen wordt.
                    if (session.ConsumerID != SilverUserSession.ANONYMOUS_CONSUMERUSER)
                        session = null;
                }
                else
                {
                    errors.Add(new Error("ConsumerUserToken refers to non-Anonymous User based session."));
                }
            }
            if (session == null && errors.Count == 0)
            {
                // A new anonymous session is keyed under the ANONYMOUS_CONSUMERUSER constant.
                // anonymousUserID appears only inside the credentials as SilverUserID.
                Guid consumerUserID = SilverUserSession.ANONYMOUS_CONSUMERUSER;
                String consumerUserName = "Anonymous";
                String consumerRefreshTokenGUID = Guid.NewGuid().ToString();

                SilverUserSession silverUserSession = new SilverUserSession();
                BusinessEntityProperties properties = new BusinessEntityProperties();
                // The credentials are built in memory, not loaded from the store. The session
                // carries only these three properties: UserHID -1, the anonymous user id, and
                // access controller type "E".
                properties.Add(CreateSecurityProperty("UserHID", "SilverUser", "int", -1));
                properties.Add(CreateSecurityProperty("SilverUserID", "SilverUser", "guid", anonymousUserID));
                properties.Add(CreateSecurityProperty("AccessControllerType", "SilverUser", "string", "E"));
                silverUserSession.UserCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                silverUserSession.UserCredentialsDictionary.Add(consumerUserID, properties);
                silverUserSession.InstanceID = InstanceID;
                silverUserSession.CurrentUser = consumerUserID;
                silverUserSession.UserManagementWebServiceToken = null;
                session = new SilverWebServiceUserSession(silverUserSession);
                session.ConsumerUserID = consumerUserID;
                session.ConsumerUserName = consumerUserName;
                session.ImpersonatedUserName = consumerUserName;
                session.ConsumerRefreshToken = consumerRefreshTokenGUID;
                // Registering under ImpersonatedUserToken lets a later call that passes that token
                // as consumerUserToken find this session through GetSession.
                webServiceSessions.AddSession(session.ImpersonatedUserToken, session);
            }
            if (errors.Count > 0)
                return null;
            else
                return session;
        }

        /// <summary>
        /// Builds a standalone property whose mapping and base mapping both carry the given name,
        /// so lookups by either name match. Base.Mapping is set to the very object held in
        /// Mapping.Base.
        /// </summary>
        private BusinessEntityProperty CreateSecurityProperty(String propertyName, String baseEntityName, String dataType, Object value)
        {
            BusinessEntityProperty property = new BusinessEntityProperty();
            property.Mapping = new BusinessEntityPropertyMapping();
            property.Mapping.PropertyName = propertyName;
            property.Mapping.DataType = dataType;
            property.Mapping.Base = new BaseEntityPropertyMapping();
            property.Mapping.Base.BaseEntityName = baseEntityName;
            property.Base = new BaseEntityProperty();
            property.Base.Mapping = property.Mapping.Base;
            property.Base.Mapping.BaseEntityPropertyName = propertyName;
            property.Name = propertyName;
            property.Value = value;
            return property;
        }

        /// <summary>
        /// The first step runs only when the consumer is not yet logged in and both email and
        /// password are non-empty. It then requires a matching profile whose Active value is
        /// exactly "1".
        /// </summary>
        public SilverWebServiceProfileSession GetProfileCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, String email, String password, String consumerToken, String consumerRefreshToken, String consumerUserToken)
        {
            SilverWebServiceProfileSession session = null;

            SilverBusinessEntity BE_ProfileUser = null;
            errors.Clear();
            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken) && email != null && email.Length > 0 && password != null && password.Length > 0)
            {
                SilverProfileController profileController = new SilverProfileController(this);
                BE_ProfileUser = profileController.GetSilverConsumerUser(email, password, consumerRefreshToken);
                if (BE_ProfileUser != null)
                {
                    if (BE_ProfileUser.Data.Property(COLUMNNAME_PROFILE_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Error("Profile user is not active."));
                    }
                }
                else
                {
                    errors.Add(new Error("Wrong email or password for this profile user."));
                }
            }
            if (errors.Count == 0)
            {
                // An existing profile session is reused when its current email equals the given
                // email. With no email given, any profile session behind the token is reused.
                SilverWebServiceSessionBase sessionBase = webServiceSessions.GetSession(consumerUserToken);
                if (sessionBase != null)
                {
                    if (sessionBase is SilverWebServiceProfileSession)
                    {
                        session = (SilverWebServiceProfileSession)sessionBase;
                        if (email != null && email.Length > 0 && session.SilverProfileSession.CurrentEmailAddress != email)
                            session = null;
                    }
                    else
                    {
                        errors.Add(new Error("ConsumerUserToken refers to non-Profile based session."));
                    }
                }
            }
            if (session == null && errors.Count == 0)
            {
                // This runs only if the first step loaded nothing. It tries email and password
                // first, then the consumer token and refresh token pair. With neither, the result
                // is "can not be found".
                if (BE_ProfileUser == null)
                {
                    SilverProfileController profileController = new SilverProfileController(this);

                    if (email != null && email.Length > 0 && password != null && password.Length > 0)
                    {
                        BE_ProfileUser = profileController.GetSilverConsumerUser(email, password, consumerRefreshToken);
                    }
                    else if (consumerToken != null && consumerToken.Length > 0 && consumerRefreshToken != null && consumerRefreshToken.Length > 0)
                    {
                        BE_ProfileUser = GetSilverConsumerUserByToken("Profile", consumerToken, consumerRefreshToken);
                    }

                    if (BE_ProfileUser != null)
                    {
                        if (BE_ProfileUser.Data.Property(COLUMNNAME_PROFILE_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Error("Silver profile is not active."));
                        }
                    }
                    else
                    {
                        errors.Add(new Error("Silver profile can not be found."));
                    }
                }
                if (BE_ProfileUser != null && errors.Count == 0)
                {
                    // The new session is keyed by the profile id, and its refresh token is read
                    // from the profile record.
                    Guid profileID = (Guid)BE_ProfileUser.Data.Property(COLUMNNAME_PROFILE_PROFILEID).Value;
                    String profileUserName = BE_ProfileUser.Data.Property(COLUMNNAME_PROFILE_PROFILENAME).ValueToString;
                    String refreshToken = BE_ProfileUser.Data.Property(COLUMNNAME_PROFILE_REFRESHTOKEN).ValueToString;

                    SilverProfileSession silverProfileSession = new SilverProfileSession();
                    silverProfileSession.ProfileCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                    silverProfileSession.ProfileCredentialsDictionary.Add(profileID, BE_ProfileUser.Data.Properties);
                    silverProfileSession.InstanceID = InstanceID;
                    silverProfileSession.CurrentProfileID = profileID;
                    silverProfileSession.UserManagementWebServiceToken = null;
                    session = new SilverWebServiceProfileSession(silverProfileSession);
                    session.ConsumerUserName = profileUserName;
                    session.ImpersonatedUserName = profileUserName;
                    session.ConsumerRefreshToken = refreshToken;
                    webServiceSessions.AddSession(session.ImpersonatedUserToken, session);
                }
            }
            if (errors.Count > 0)
                return null;
            else
                return session;
        }

        /// <summary>
        /// Verifies the caller through a log entry when userID and logID are both non-empty. An
        /// existing profile session is reused only when the profile linked to userID has the same
        /// id as the session's current profile.
        /// </summary>
        public SilverWebServiceProfileSession GetProfileCredentialsForServiceConsumer(WebServiceSessions sessions, Guid userID, Guid logID, Nullable<DateTime> logDate, String consumerToken, String consumerRefreshToken, String consumerUserToken)
        {
            SilverWebServiceProfileSession session = null;

            SilverBusinessEntity BE_ConsumerUser = null;
            errors.Clear();
            if (!sessions.ConsumerAlreadyLoggedIn(consumerToken) && userID != Guid.Empty && logID != Guid.Empty)
            {
                BE_ConsumerUser = GetSilverConsumerUserByLogID(userID, logID, logDate);
                if (BE_ConsumerUser != null)
                {
                    if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Error("Solution user is not active."));
                    }
                }
                else
                {
                    errors.Add(new Error("Solution user can not be redirected"));
                }
            }

            if (errors.Count == 0)
            {
                SilverWebServiceSessionBase sessionBase = sessions.GetSession(consumerUserToken);
                if (sessionBase != null)
                {
                    if (sessionBase is SilverWebServiceProfileSession)
                    {
                        // lookup profile..
                        SilverProfileController profileController = new SilverProfileController(this);
                        SilverBusinessEntity BE_ProfileUser = profileController.GetProfileByUserID(userID);
                        if (BE_ProfileUser != null)
                        {
                            session = (SilverWebServiceProfileSession)sessionBase;
                            // A mismatch drops the session so that a new one is built below. The
                            // active check that follows still runs, even after the session is
                            // dropped.
                            if (session.SilverProfileSession.CurrentProfileID != (Guid)BE_ProfileUser.Data.KeyProperty.Value)
                                session = null;

                            //check on active
                            if (BE_ProfileUser.Data.Property(COLUMNNAME_PROFILE_ACTIVE).ValueToString != "1")
                                errors.Add(new Error("Profile user is not active."));
                        }
                        else
                        {
                            errors.Add(new Error("No profile defined for this solution user."));
                        }
                    }
                    else
                    {
                        errors.Add(new Error("ConsumerUserToken refers to non-Profile based session."));
                    }
                }
            }
            if (session == null && errors.Count == 0)
            {
                if (BE_ConsumerUser == null)
                {
                    if (userID != Guid.Empty && logID != Guid.Empty)
                    {
                        BE_ConsumerUser = GetSilverConsumerUserByLogID(userID, logID, logDate);
                    }
                    else if (consumerToken != null && consumerToken.Length > 0 && consumerRefreshToken != null && consumerRefreshToken.Length > 0)
                    {
                        BE_ConsumerUser = GetSilverConsumerUserByToken("User", consumerToken, consumerRefreshToken);
                    }

                    if (BE_ConsumerUser != null)
                    {
                        if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Error("User is not active"));
                        }
                    }
                    else
                    {
                        errors.Add(new Error("Silver user can not be found."));
                    }
                }

                if (BE_ConsumerUser != null && errors.Count == 0)
                {
                    Guid userName = (Guid)BE_ConsumerUser.Data.KeyProperty.Value;
                    // Uses the record's ProfileName when Property yields one; otherwise falls back
                    // to UserName.
                    String profileUserName = (BE_ConsumerUser.Data.Property(COLUMNNAME_PROFILE_PROFILENAME) ?? BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_USERNAME)).ValueToString;
                    String refreshToken = BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    SilverProfileSession silverProfileSession = new SilverProfileSession();
                    silverProfileSession.ProfileCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                    // Here the session is keyed by the user record's key property, not by a
                    // profile id.
                    silverProfileSession.ProfileCredentialsDictionary.Add(userName, BE_ConsumerUser.Data.Properties);
                    silverProfileSession.InstanceID = InstanceID;
                    silverProfileSession.CurrentProfileID = userName;
                    silverProfileSession.UserManagementWebServiceToken = null;
                    session = new SilverWebServiceProfileSession(silverProfileSession);
                    session.ConsumerUserName = profileUserName;
                    session.ImpersonatedUserName = profileUserName;
                    session.ConsumerRefreshToken = refreshToken;
                    sessions.AddSession(session.ImpersonatedUserToken, session);
                }
            }
            if (errors.Count > 0)
                return null;
            else
                return session;
        }

        /// <summary>
        /// usertype defaults to "User" and is compared to "partner" case-insensitively. Partners
        /// must also belong to solution "Silver" and have editor license "1". An existing user or
        /// partner session is reused when its user name matches. Profile sessions behind the token
        /// are rejected.
        /// </summary>
        public SilverWebServiceUserSessionBase GetUserCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, String username, String password, String usertype, String consumerToken, String consumerRefreshToken, String consumerUserToken)
        {
            SilverWebServiceUserSessionBase session = null;

            SilverBusinessEntity BE_ConsumerUser = null;
            errors.Clear();

            if (usertype == null || usertype.Length == 0)
                usertype = "User";

            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken) && username != null && username.Length > 0 && password != null && password.Length > 0)
            {
                SilverUserController userController = new SilverUserController(this);

                SilverBusinessEntityList users = GetSilverConsumerUser(username, password, usertype, consumerRefreshToken);
                if (users.Count > 0)
                {
                    // Only the first matching record is used.
                    BE_ConsumerUser = users[0];

                    if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Error("Solution user is not active."));
                    }
                    else if (usertype.ToLower() == "partner")
                    {
                        if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_SOLUTION).ValueToString != "Silver")
                        {
                            errors.Add(new Error("Partner is not of solution Silver."));
                        }
                        else if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_HASEDITORLICENSE).ValueToString != "1")
                        {
                            errors.Add(new Error("Partner has no valid editor license."));
                        }
                    }
                }
                else
                {
                    errors.Add(new Error("Wrong username or password"));
                }
            }
            if (errors.Count == 0)
            {
                SilverWebServiceSessionBase sessionBase = webServiceSessions.GetSession(consumerUserToken);
                if (sessionBase != null)
                {
                    if (sessionBase is SilverWebServiceUserSession)
                    {
                        session = (SilverWebServiceUserSession)sessionBase;
                        // Both names are lower-cased before comparing. If the session lacks a
                        // UserName property, Find returns null and this line throws.
                        if (username != null && username.Length > 0 && session.SecurityProperties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).ValueToString.ToLower() != username.ToLower())
                            session = null;
                    }
                    else if (sessionBase is SilverWebServicePartnerSession)
                    {
                        session = (SilverWebServicePartnerSession)sessionBase;
                        if (username != null && username.Length > 0 && session.SecurityProperties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).ValueToString.ToLower() != username.ToLower())
                            session = null;
                    }
                    else
                    {
                        errors.Add(new Error("ConsumerUserToken refers to non-User based session."));
                    }
                }
            }
            if (session == null && errors.Count == 0)
            {
                if (BE_ConsumerUser == null)
                {
                    if (username != null && username.Length > 0 && password != null && password.Length > 0)
                    {
                        // On this retry a missing user is reported below, not here, so both
                        // lookups lead to the same error messages.
                        SilverBusinessEntityList users = GetSilverConsumerUser(username, password, usertype, consumerRefreshToken);
                        if (users.Count > 0)
                        {
                            BE_ConsumerUser = users[0];
                        }
                    }
                    else if (consumerToken != null && consumerToken.Length > 0 && consumerRefreshToken != null && consumerRefreshToken.Length > 0)
                    {
                        BE_ConsumerUser = GetSilverConsumerUserByToken(usertype, consumerToken, consumerRefreshToken);
                    }

                    if (BE_ConsumerUser != null)
                    {
                        if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Error("Solution user is not active."));
                        }
                        else if (usertype.ToLower() == "partner")
                        {
                            if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_SOLUTION).ValueToString != "Silver")
                            {
                                errors.Add(new Error("Partner is not of solution Silver."));
                            }
                            else if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_HASEDITORLICENSE).ValueToString != "1")
                            {
                                errors.Add(new Error("Partner has no valid editor license."));
                            }
                        }
                    }
                    else
                    {
                        // The not-found message depends on the requested user type.
                        if (usertype.ToLower() == "partner")
                            errors.Add(new Error("Partner can not be found."));
                        else
                            errors.Add(new Error("Solution user can not be found."));
                    }
                }
                if (BE_ConsumerUser != null && errors.Count == 0)
                {
                    // Despite its name, userName holds the user id Guid. It is used as the
                    // dictionary key and the current user or partner.
                    Guid userName = (Guid)BE_ConsumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).Value;
                    String profileUserName = BE_ConsumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).ValueToString;
                    String refreshToken = BE_ConsumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    if (usertype.ToLower() == "partner")
                    {
                        SilverPartnerSession silverPartnerSession = new SilverPartnerSession();
                        silverPartnerSession.PartnerCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                        silverPartnerSession.PartnerCredentialsDictionary.Add(userName, BE_ConsumerUser.Data.Properties);
                        silverPartnerSession.CurrentPartner = userName;
                        silverPartnerSession.UserManagementWebServiceToken = null;
                        session = new SilverWebServicePartnerSession(silverPartnerSession);
                    }
                    else
                    {
                        SilverUserSession silverUserSession = new SilverUserSession();
                        silverUserSession.UserCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                        silverUserSession.UserCredentialsDictionary.Add(userName, BE_ConsumerUser.Data.Properties);
                        silverUserSession.CurrentUser = userName;
                        silverUserSession.UserManagementWebServiceToken = null;
                        session = new SilverWebServiceUserSession(silverUserSession);
                        // Only the user branch sets roles and basement call cache items; partner
                        // sessions get neither here.
                        SetUserRoles(silverUserSession);
                        SetBasementCallCacheItems(silverUserSession);
                    }
                    session.ConsumerUserName = profileUserName;
                    session.ImpersonatedUserName = profileUserName;
                    session.ConsumerRefreshToken = refreshToken;
                    webServiceSessions.AddSession(session.ImpersonatedUserToken, session);
                }
            }
            if (errors.Count > 0)
                session = null;

            return session;
        }

        /// <summary>
        /// Signs in with a consumer name and key, or with a token pair. An existing user session is
        /// reused only if it matches every non-empty name and key supplied. A new session needs a
        /// consumer key record belonging to the user, except when consumerKey equals the fixed
        /// all-ones Guid. In that case no key lookup happens and no key properties are attached.
        /// </summary>
        public SilverWebServiceUserSession GetConsumerUserCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, String consumerName, Guid consumerKey, String consumerToken, String consumerRefreshToken, String consumerUserToken)
        {
            SilverWebServiceUserSession session = null;

            SilverBusinessEntity BE_ConsumerUser = null;
            SilverBusinessEntity BE_ConsumerKey = null;
            errors.Clear();
            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken) && consumerName != null && consumerName.Length > 0 && consumerKey != Guid.Empty)
            {
                BE_ConsumerUser = GetSilverConsumerUser(consumerName, consumerKey, consumerRefreshToken);
                if (BE_ConsumerUser != null)
                {
                    if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Error("Consumer user is not active."));
                    }
                }
                else
                {
                    errors.Add(new Error("Wrong consumer username or consumerKey."));
                }
            }
            if (errors.Count == 0)
            {
                SilverWebServiceSessionBase sessionBase = webServiceSessions.GetSession(consumerUserToken);
                if (sessionBase != null)
                {
                    if (sessionBase is SilverWebServiceUserSession)
                    {
                        session = (SilverWebServiceUserSession)sessionBase;
                        if ((consumerName != null && consumerName.Length > 0 && session.ConsumerUserName != consumerName) || (consumerKey != Guid.Empty && session.ConsumerKey != consumerKey))
                        {
                            session = null;
                        }
                    }
                    else
                    {
                        errors.Add(new Error("ConsumerUserToken refers to non-User based session."));
                        session = null;
                    }
                }
            }
            if (session == null && errors.Count == 0)
            {
                if (BE_ConsumerUser == null)
                {
                    if (consumerName != null && consumerName.Length > 0 && consumerKey != Guid.Empty)
                    {
                        BE_ConsumerUser = GetSilverConsumerUser(consumerName, consumerKey, consumerRefreshToken);
                    }
                    else if (consumerToken != null && consumerToken.Length > 0 && consumerRefreshToken != null && consumerRefreshToken.Length > 0)
                    {
                        BE_ConsumerUser = GetSilverConsumerUserByToken("User", consumerToken, consumerRefreshToken);
                    }

                    if (BE_ConsumerUser != null)
                    {
                        if (BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Error("Consumer user is not active."));
                        }
                    }
                    else
                    {
                        errors.Add(new Error("Wrong consumer username or consumerKey."));
                    }
                }
                // BE_ConsumerKey is always null at this point, since nothing earlier assigns it.
                if (errors.Count == 0 && BE_ConsumerKey == null && consumerKey != Guid.Empty && consumerKey != new Guid("11111111-1111-1111-1111-111111111111") && BE_ConsumerUser != null)
                {
                    SilverConsumerKeyController KeyController = new SilverConsumerKeyController(this);
                    BE_ConsumerKey = KeyController.SearchByConsumerUserID(consumerKey, (Guid)BE_ConsumerUser.Data.KeyProperty.Value);
                    if (BE_ConsumerKey == null)
                    {
                        errors.Add(new Error("ConsumerKey is not found or not valid"));
                    }
                }
                // Example: a token sign-in with consumerKey Guid.Empty skips the key lookup above
                // and fails this test. No session is built and no error is recorded, so the method
                // returns null with errors empty.
                if (BE_ConsumerUser != null && (BE_ConsumerKey != null || consumerKey == new Guid("11111111-1111-1111-1111-111111111111")) && errors.Count == 0)
                {
                    Guid userID = (Guid)BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_USERID).Value;
                    String profileUserName = BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                    String refreshToken = BE_ConsumerUser.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    SilverUserSession silverUserSession = new SilverUserSession();
                    silverUserSession.UserCredentialsDictionary = new Dictionary<Guid, BusinessEntityProperties>();
                    silverUserSession.UserCredentialsDictionary.Add(userID, BE_ConsumerUser.Data.Properties);
                    silverUserSession.CurrentUser = userID;
                    silverUserSession.UserManagementWebServiceToken = null;
                    session = new SilverWebServiceUserSession(silverUserSession);
                    session.ConsumerUserName = profileUserName;
                    session.ImpersonatedUserName = profileUserName;
                    session.ConsumerRefreshToken = refreshToken;
                    if (BE_ConsumerKey != null)
                    {
                        session.ConsumerKeyProperties = BE_ConsumerKey.Data.Properties;
                    }

                    // Here the session is registered before roles and cache items are set, the
                    // reverse of the order used in the user branch of the previous method.
                    webServiceSessions.AddSession(session.ImpersonatedUserToken, session);
                    SetUserRoles(silverUserSession);
                    SetBasementCallCacheItems(silverUserSession);
                }
            }
            if (errors.Count > 0)
                session = null;

            return session;
        }
    }
}
