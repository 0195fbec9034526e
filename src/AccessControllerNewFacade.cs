/*
 * Builds authenticated sessions for users, consumers, partners and profiles by combining a central
 * user-management web service with local entity lookups. The constructors read the cache to decide
 * whether the central service is used, and a session-specific constructor can then bind the
 * web-service facade to that session's token. Every credential method follows the same path. It
 * resets the error list and, when the central service is used, obtains a token from a fresh
 * facade. If any error was collected it returns null; otherwise it loads the matching entities
 * through a controller built on this facade and hands them to a session-building helper. The
 * webService, errors and currentUser fields are rewritten by each call, so they always describe
 * the latest call only.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using System;
using System.IO;
using System.Xml.Serialization;
using Silver.Models;
using Silver.Models.Standard;
using System.Linq;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Access Controller for SillEssence3. Concentrates and centralizes the access controller logic for locating application resources (data structure, field-to-column mapping, table schema) and control methods.
    /// </summary>
    [Serializable()]
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {

        /// <summary>
        /// Shared cache that supplies the central web-service URL, the connection string, the
        /// remote flag and the primary solution configuration. Every constructor reads it, so it
        /// must not be null.
        /// </summary>
        AccessControllerCache accessControllerCache = null;
        XmlDocument applicationDocument = null;
        /// <summary>
        /// Base directory in which the constructor looks for the Xml subfolder. The two-argument
        /// constructor fills it from the configured solution name.
        /// </summary>
        string rootDirectory = null;

        /// <summary>
        /// Session proxy this facade was created for. Only the proxy, user, consumer and partner
        /// constructors set it; it stays null otherwise.
        /// </summary>
        ISilverUserSessionProxy userSessionProxy = null;
        /// <summary>
        /// Credential properties of the current session. They come from the proxy, except for
        /// partner sessions, where they come from the partner's credentials. The SecurityProperties
        /// property can replace them.
        /// </summary>
        BusinessEntityProperties securityProperties = null;
        IUserAccessTokenProvider userAccessTokenProvider = null;
        /// <summary>
        /// Holds the session built by the last GetUserCredentials call. It is cleared at the start
        /// of that call, so a failed attempt leaves it null.
        /// </summary>
        IUserAccessTokenProvider currentUser = null;
        /// <summary>
        /// Facade to the central web service. Credential methods and Authenticate with a main token
        /// replace it, so it reflects the most recent call. Only remote branches create it, so it
        /// stays null when the cache disables the central service.
        /// </summary>
        AccessControllerWebServiceFacade webService = null;

        /// <summary>
        /// Stays None unless a session constructor receives a non-null session.
        /// </summary>
        private SessionTypes sessionType = SessionTypes.None;
        private Guid? instanceID = null;
        /// <summary>
        /// The constructor overwrites this initial value with the cache's flag.
        /// </summary>
        private bool usesRemoteCentralDatabase = true;
        /// <summary>
        /// Collects the failures of the latest credential call. Each call swaps in a new instance,
        /// so a reference to Errors taken before a call keeps the old list.
        /// </summary>
        private Errors errors = new Errors();

        /// <summary>
        /// Consumer Access Controller Sill Engine application. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument) : this(accessControllerCache, applicationDocument, GlobalConfiguration.Instance.SolutionName)
        {
        }

        /// <summary>
        /// Consumer Access Controller Sill Engine application for Console Applications. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        /// <param name="rootDirectory">Console Application directory.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string rootDirectory)
        {
            this.accessControllerCache = accessControllerCache;
            this.applicationDocument = applicationDocument;
            this.rootDirectory = rootDirectory;

            // The cache flag alone sets the mode. Constructors chained after this one read the
            // flag to decide whether to build a token-bound facade.
            usesRemoteCentralDatabase = accessControllerCache.UseSilverCentralWebservice;
            if (usesRemoteCentralDatabase)
            {
                // The facade here is bound only to the service URL. The session constructors that
                // chain to this one replace it with a facade bound to the session's token.
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
            }
            else
            {
                if (accessControllerCache.SilverCentralDatabaseConnectionString.Length > 0 && File.Exists(Path.Combine(rootDirectory, "Xml", "EssenceCore.lic")))
                {
                    usesRemoteCentralDatabase = false;
                }
            }
        }

        /// <summary>
        /// Consumer Access Controller Sill Engine application for Console Applications. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        /// <param name="rootDirectory">Console Application directory.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string rootDirectory, ISilverUserSessionProxy userSessionProxy) : this(accessControllerCache, applicationDocument, rootDirectory)
        {
            // A null proxy leaves the state set by the chained constructor: no session type, no
            // security properties, and a URL-only facade in remote mode.
            if (userSessionProxy != null)
            {
                this.userSessionProxy = userSessionProxy;
                sessionType = userSessionProxy.SessionType;
                securityProperties = userSessionProxy.SecurityProperties;
                // The proxy itself serves as the token provider, so UserAccessTokenProvider
                // exposes the same object.
                userAccessTokenProvider = userSessionProxy;

                if (usesRemoteCentralDatabase)
                {
                    // Replaces the URL-only facade so that calls to the central service carry this
                    // session's token.
                    webService = new AccessControllerWebServiceFacade(userSessionProxy.GetSilverCentralWebServiceToken());
                }
            }
        }

        /// <summary>
        /// Consumer Access Controller Sill Engine application. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        /// <param name="rootDirectory">Application directory.</param>
        /// <param name="userSession">Current session to the remote database.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string rootDirectory, SilverUserSession userSession) : this(accessControllerCache, applicationDocument, rootDirectory)
        {
            if (userSession != null)
            {
                // Wraps the user session in a proxy; the remaining steps then match the proxy
                // constructor.
                userSessionProxy = new SilverUserSessionProxy(userSession);
                sessionType = userSessionProxy.SessionType;
                securityProperties = userSessionProxy.SecurityProperties;
                userAccessTokenProvider = userSessionProxy;

                if (usesRemoteCentralDatabase)
                {
                    webService = new AccessControllerWebServiceFacade(userSessionProxy.GetSilverCentralWebServiceToken());
                }
            }
        }

        /// <summary>
        /// Console Access Controller Sill Engine application. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        /// <param name="rootDirectory">Application directory.</param>
        /// <param name="consumerSession">Current session to the remote database.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string rootDirectory, SilverConsumerSession consumerSession) : this(accessControllerCache, applicationDocument, rootDirectory)
        {
            if (consumerSession != null)
            {
                // Wraps the consumer session in a proxy; session type, security properties and
                // token provider are all read from that proxy.
                userSessionProxy = new SilverConsumerSessionProxy(consumerSession);
                sessionType = userSessionProxy.SessionType;
                securityProperties = userSessionProxy.SecurityProperties;
                userAccessTokenProvider = userSessionProxy;

                if (usesRemoteCentralDatabase)
                {
                    webService = new AccessControllerWebServiceFacade(userSessionProxy.GetSilverCentralWebServiceToken());
                }
            }
        }

        /// <summary>
        /// Console Access Controller Sill Engine application. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        /// <param name="rootDirectory">Application directory.</param>
        /// <param name="partnerSession">Current session to the remote database.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string rootDirectory, SilverPartnerSession partnerSession) : this(accessControllerCache, applicationDocument, rootDirectory)
        {
            if (partnerSession != null)
            {
                userSessionProxy = new SilverPartnerSessionProxy(partnerSession);
                sessionType = userSessionProxy.SessionType;
                // Partner sessions take security properties from the partner's current credentials
                // rather than from the proxy. They set no token provider, so
                // UserAccessTokenProvider returns null for them.
                securityProperties = partnerSession.CurrentPartnerCredentials;
                userAccessTokenProvider = null;

                if (usesRemoteCentralDatabase)
                {
                    webService = new AccessControllerWebServiceFacade(userSessionProxy.GetSilverCentralWebServiceToken());
                }
            }
        }

        /// <summary>
        /// Console Access Controller Sill Engine application. Concentrates and centralizes the access controller logic for locating application resources (field-to-column mapping, data structure and table schema) and control methods.
        /// </summary>
        /// <param name="accessControllerCache">Common access controller cache.</param>
        /// <param name="applicationDocument">Xml document corresponding to the base entity.</param>
        /// <param name="rootDirectory">Application directory.</param>
        /// <param name="profileSession">Current session to the remote database.</param>
        public AccessControllerNewFacade(AccessControllerCache accessControllerCache, XmlDocument applicationDocument, string rootDirectory, SilverProfileSession profileSession) : this(accessControllerCache, applicationDocument, rootDirectory)
        {
            if (profileSession != null)
            {
                // Profile sessions get a fixed session type and no proxy. SecurityProperties and
                // UserAccessTokenProvider stay null unless assigned later.
                sessionType = SessionTypes.ProfileManager;

                if (usesRemoteCentralDatabase)
                {
                    // The facade uses the profile session's user-management token directly, since
                    // no proxy is built for profiles.
                    webService = new AccessControllerWebServiceFacade(profileSession.UserManagementWebServiceToken);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Indicate whether to the user whether Access Control Flow is needed
        /// </summary>
        public bool AuthenticationNeeded
        {
            // Returns the same flag as UsesRemoteCentralDatabase, so authentication is needed
            // exactly when the central service is in use.
            get { return usesRemoteCentralDatabase; }
        }

        /// <summary>
        /// Indicates whether the application uses the remote central database.
        /// </summary>
        public bool UsesRemoteCentralDatabase
        {
            get
            {
                return usesRemoteCentralDatabase;
            }
            set
            {
                // Changing the flag after construction neither creates nor drops the facade. The
                // credential methods create their own facade, while the parameterless Authenticate
                // checks for null.
                usesRemoteCentralDatabase = value;
            }
        }

        /// <summary>
        /// Central solution configuration
        /// </summary>
        public SilverSolutionConfiguration SilverCentralSolutionConfiguration
        {
            get
            {
                // Reads through to the cache on every access, so it always reflects the cache's
                // current configuration.
                return accessControllerCache.PrimarySolutionConfiguration;
            }
        }

        /// <summary>
        /// Type of session with which to instantiate this instance of AccessControllerFacade.
        /// Possible Values: SessionTypes.ConsumerSession, SessionTypes.PartnerSession, SessionTypes.UserSession
        /// </summary>
        public SessionTypes SessionType
        {
            get
            {
                return sessionType;
            }
        }

        public BusinessEntityProperties SecurityProperties
        {
            get { return securityProperties; }
            // Lets callers replace the credential properties chosen by the constructor.
            set { securityProperties = value; }
        }

        /// <summary>
        /// Default access token provider for remote database sessions.
        /// </summary>
        public IUserAccessTokenProvider UserAccessTokenProvider
        {
            get { return userAccessTokenProvider; }
            // Lets callers replace the provider set by the constructor, for example to supply one
            // for a partner or profile session, where none is set.
            set { userAccessTokenProvider = value; }
        }

        /// <summary>
        /// Errors
        /// </summary>
        public Errors Errors { get { return errors; } }

        #region Authenticators Headers

        /// <summary>
        /// Validates the current facade only. It returns true without any call when the central
        /// service is off or no facade exists, for instance after the flag was switched on for an
        /// instance built in local mode.
        /// </summary>
        public bool Authenticate()
        {
            if (UsesRemoteCentralDatabase && webService != null)
            {
                return webService.Authenticate();
            }
            return true;
        }

        /// <summary>
        /// Delegates with the session's user-management token; the session must not be null.
        /// </summary>
        public bool Authenticate(SilverUserSession userSession, bool mainSession)
        {
            return Authenticate(userSession.UserManagementWebServiceToken, mainSession);
        }

        public bool Authenticate(SilverPartnerSession partnerSession, bool mainSession)
        {
            return Authenticate(partnerSession.UserManagementWebServiceToken, mainSession);
        }

        public bool Authenticate(SilverProfileSession profileSession, bool mainSession)
        {
            return Authenticate(profileSession.UserManagementWebServiceToken, mainSession);
        }

        /// <summary>
        /// Returns true in local mode without creating anything. With mainWebServiceToken true, the
        /// new token-bound facade replaces the field, so later calls on this instance use that
        /// token even if validation fails. With false, the token is checked on a throwaway facade
        /// and the field is left as it was.
        /// </summary>
        public bool Authenticate(SilverWebServiceToken silverCentralWebServiceToken, bool mainWebServiceToken)
        {
            bool flag = true;
            if (UsesRemoteCentralDatabase)
            {
                if (mainWebServiceToken)
                {
                    webService = new AccessControllerWebServiceFacade(silverCentralWebServiceToken);
                    flag = webService.Authenticate();
                }
                else
                {
                    AccessControllerWebServiceFacade webService2 = new AccessControllerWebServiceFacade(silverCentralWebServiceToken);
                    flag = webService2.Authenticate();
                }
            }
            return flag;
        }

        #endregion
        #endregion

        /// <summary>
        /// Try to authenticate a Partner by its username and password
        /// </summary>
        public SilverPartnerSession GetPartnerCredentials(string username, string password, string clientIPAddress, string userAgent)
        {
            // Starts an empty error list so Errors reports only this attempt.
            errors = new Errors();

            SilverPartnerSession partnerSession = null;
            SilverWebServiceToken partnerToken = null;

            if (UsesRemoteCentralDatabase)
            {
                // The login call goes through a URL-only facade; the returned token is attached to
                // it afterwards.
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                partnerToken = webService.AuthenticatePartner(username, password, clientIPAddress);

                // Web-service errors are copied into this facade's list and any token is
                // discarded. A call that reports no error but returns a null token still counts as
                // a failure, with its own message.
                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    partnerToken = null;
                }
                else
                {
                    if (partnerToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                // Stores the token on the facade, or null on failure, so later calls through it
                // act for this partner.
                webService.WebServiceToken = partnerToken;
            }

            // Any error stops here, before the local lookup, so a failed remote login never reads
            // the partner records.
            if (Errors.Count > 0) return null;

            // The lookup by name and password runs in both modes. The checks below apply only in
            // local mode, where no central service has verified the password.
            SilverBusinessEntity partners = GetSilverPartnersByUserName(username, password);

            // Local validation runs in order: missing record, inactive flag, then editor license.
            // Each flag is compared as text to "1", and only the first failing check is reported.
            // For example, active "1" with license "0" yields only "Partner has no valid editor
            // license."
            if (!UsesRemoteCentralDatabase)
            {
                // Validates User
                if (partners == null) // if the recordset is empty
                {
                    errors.Add(new Error("Partner name or password invalid."));
                }
                else
                {
                    if (partners.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Error("Partner is not active."));
                    }
                    else if (partners.Data.Property(COLUMNNAME_USERS_HASEDITORLICENSE).ValueToString != "1")
                    {
                        errors.Add(new Error("Partner has no valid editor license."));
                    }
                }
            }

            if (errors.Count == 0)
            {
                // In remote mode no local check runs, so the session is built from the lookup
                // result together with the token obtained above.
                partnerSession = CreateSilverPartnerSession(partners, partnerToken, userAgent);
            }
            return partnerSession;
        }

        /// <summary>
        /// Try to authenticate a Partner by its user ID and log ID
        /// </summary>
        public SilverPartnerSession GetPartnerCredentialsByUserLog(Guid silverUserID, Guid silverLogID, string ipAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();

            SilverPartnerSession partnerSession = null;
            SilverWebServiceToken partnerToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // This login identifies the partner by user ID and log ID instead of a password.
                partnerToken = webService.AuthenticatePartnerRedirect(silverUserID, silverLogID, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    partnerToken = null;
                }
                else
                {
                    if (partnerToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = partnerToken;
            }

            if (Errors.Count > 0) return null;

            // The controller receives this facade and loads the user by ID.
            SilverUserController silverUserController = new SilverUserController(this);
            SilverBusinessEntity user = silverUserController.RetrieveEntity(silverUserID);

            // If no user is found, the method returns null without adding an error, so an empty
            // Errors list does not by itself mean success.
            if (user != null)
            {
                partnerSession = CreateSilverPartnerSession(user, partnerToken, userAgent);
            }
            return partnerSession;
        }

        /// <summary>
        /// Try to authenticate a Profile by its emailaddress and password
        /// </summary>
        public SilverProfileSession GetProfileCredentials(string emailAddress, string password, string clientIPAddress, string userAgent)
        {
            errors = new Errors();

            SilverProfileSession profileSession = null;
            SilverWebServiceToken profileToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // Profiles sign in with an e-mail address instead of a user name; the error
                // handling matches the partner flow.
                profileToken = webService.AuthenticateProfile(emailAddress, password, clientIPAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    profileToken = null;
                }
                else
                {
                    if (profileToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = profileToken;
            }

            if (Errors.Count > 0) return null;

            SilverProfileController silverProfileController = new SilverProfileController(this);
            // Searches by e-mail and password in both modes. Unlike partners, profiles get no
            // active or license check.
            SilverBusinessEntity profiles = silverProfileController.SearchEntity(emailAddress, password);

            if (profiles != null)
            {
                profileSession = CreateSilverProfileSession(profiles, profileToken, userAgent);
            }
            return profileSession;
        }

        /// <summary>
        /// Try to authenticate a Profile by its user ID and log ID
        /// </summary>
        public SilverProfileSession GetProfileCredentialsByUserLog(Guid silverUserID, Guid silverLogID, string ipAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            SilverProfileSession profileSession = null;
            SilverWebServiceToken profileToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // The redirect login checks the user ID and log ID against the central service.
                profileToken = webService.AuthenticateProfileRedirect(silverUserID, silverLogID, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    profileToken = null;
                }
                else
                {
                    if (profileToken == null) Errors.Add(new Error("Can not authenticate Profile to usermanagement server."));
                }
                webService.WebServiceToken = profileToken;
            }

            if (Errors.Count > 0) return null;

            SilverProfileController silverProfileController = new SilverProfileController(this);
            // Looks up the profile by user ID alone; the log ID is used only in the remote
            // redirect check.
            SilverBusinessEntity profiles = silverProfileController.GetProfileByUserID(silverUserID);

            if (profiles != null)
            {
                profileSession = CreateSilverProfileSession(profiles, profileToken, userAgent);
            }
            return profileSession;
        }

        /// <summary>
        /// Try to authenticate an user by using a valid userName and password
        /// </summary>
        public SilverUserSession ReloadUserCredentials(SilverUserSession userSession, string clientIPAddress, string userAgent)
        {
            // Re-runs the password login with the user name and password stored in the session's
            // security properties, plus the session's HostBaseURL. Each Find expects its property
            // to be present; a missing one leaves nothing to read ValueToString from.
            return GetUserCredentials(userSession.GetSecurityProperties().Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).ValueToString, userSession.GetSecurityProperties().Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORD).ValueToString, clientIPAddress, userAgent, userSession.HostBaseURL);
        }

        /// <summary>
        /// Try to authenticate a Consumer
        /// </summary>
        public SilverConsumerSession GetConsumerCredentials(string consumerName, Guid consumerKey)
        {
            // Passes empty strings for the IP address, user agent and host URL.
            return GetConsumerCredentials(consumerName, consumerKey, "", "", "");
        }

        /// <summary>
        /// Try to authenticate a Consumer
        /// </summary>
        public SilverConsumerSession GetConsumerCredentials(string consumerName, Guid consumerKey, string clientIPAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            SilverConsumerSession consumerSession = null;

            SilverWebServiceToken silverCentralToken = null;
            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // Sends the consumer name and key as credentials, with an empty third argument.
                silverCentralToken = webService.Authenticate(consumerName, consumerKey, "", clientIPAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;
            }

            if (Errors.Count > 0) return null;

            SilverConsumerKeyController consumerController = new SilverConsumerKeyController(this);
            // The consumer key record must match both the key and the consumer name. With no
            // match, the method returns null without adding an error.
            SilverBusinessEntity consumerKeys = consumerController.SearchByConsumerUserName(consumerKey, consumerName);

            if (consumerKeys != null)
            {
                SilverUserController silverUserController = new SilverUserController(this);
                // The consumer user ID column must hold a Guid; the unboxing cast throws if the
                // value is null.
                SilverBusinessEntity consumerUser = silverUserController.RetrieveEntity((Guid)consumerKeys.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERUSERID).Value);

                SilverBusinessEntity impersonatedUser = null;
                // Impersonation is optional. Only a non-null impersonate-user ID triggers the
                // second lookup; otherwise ImpersonatedUserCredentials is set to null.
                if (consumerKeys.Data.Property(COLUMNNAME_CONSUMERKEY_IMPERSONATEUSERID).Value != null)
                {
                    SilverUserController silverUserController2 = new SilverUserController(this);
                    impersonatedUser = silverUserController2.RetrieveEntity((Guid)consumerKeys.Data.Property(COLUMNNAME_CONSUMERKEY_IMPERSONATEUSERID).Value);
                }

                // The session is created for the consumer's own user. Key properties, impersonated
                // credentials and host URL are attached after creation.
                consumerSession = CreateSilverConsumerSession(consumerUser, silverCentralToken, userAgent);
                consumerSession.ConsumerKeyProperties = consumerKeys.Data.Properties;
                consumerSession.ImpersonatedUserCredentials = impersonatedUser != null ? impersonatedUser.Data.Properties : null;

                consumerSession.HostBaseURL = hostBaseURL;
            }
            return consumerSession;
        }

        /// <summary>
        /// Not supported; always returns null.
        /// </summary>
        public SilverUserSession GetUserCredentials(string consumerName, Guid consumerKey, string impersonatedUserName, string clientIPAddress, string userAgent, string hostBaseURL)
        {
            return null;
        }

        /// <summary>
        /// Try to authenticate an user by using a valid userName and password
        /// </summary>
        public SilverUserSession GetUserCredentials(string username, string password, string clientIPAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            // Cleared before anything else so a failed attempt returns null rather than an earlier
            // session.
            currentUser = null;

            SilverWebServiceToken silverCentralToken = null;
            errors = new Errors();

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // Sends the user name and password to the central service, with an empty third
                // argument.
                silverCentralToken = webService.Authenticate(username, password, "", clientIPAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;
            }

            if (Errors.Count > 0) return null;

            SilverUserController silverUserController = new SilverUserController(this);
            // The query may return several rows. The one that decides the user ID and type is
            // chosen below by a case-insensitive user-name match.
            SilverBusinessEntityList users = silverUserController.SessionUsersByUsernamePassword(username, password);

            if (users.Count > 0)
            {
                // Example: rows "Alice" and "Bob" with username "ALICE"; both sides are
                // lowercased, so Alice's row supplies the ID. FirstOrDefault yields null when no
                // row matches, and the Guid cast then throws, so at least one matching row is
                // required.
                Guid userId = (Guid)(from u in users.Where(u => u.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString.ToLower() == username.ToLower()) select u.Data.Property(COLUMNNAME_USERS_USERID).Value).FirstOrDefault();
                string accessControllerType = (from u in users.Where(u => u.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString.ToLower() == username.ToLower()) select u.Data.Property(COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString).FirstOrDefault();

                // Only internal or external user types get a session. Any other type leaves
                // currentUser null, and the method returns null with no error added.
                if (accessControllerType == ACCESSCONTROLLERTYPE_INTERNALUSER || accessControllerType == ACCESSCONTROLLERTYPE_EXTERNALUSER)
                {
                    // The helper receives the whole list together with the chosen ID.
                    currentUser = CreateSilverUserSession(users, userId, silverCentralToken, userAgent, hostBaseURL);
                }
            }

            // currentUser is typed as the token-provider interface, so it is cast back to the
            // session type.
            return (currentUser as SilverUserSession);
        }

        public SilverUserSession GetUserCredentialsByEmail(string email, Guid passwordReset, string ipAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            SilverUserSession userSession = null;
            SilverWebServiceToken silverCentralToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // Sends the e-mail address and the passwordReset Guid to the central service.
                silverCentralToken = webService.Authenticate(email, passwordReset, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors)
                        Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null)
                        Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;

            }

            if (Errors.Count > 0)
                return null;

            SilverUserController silverUserController = new SilverUserController(this);
            // All rows for the e-mail are loaded. The user ID comes from the row whose e-mail
            // matches ignoring case, and the cast throws if none matches.
            SilverBusinessEntityList users = silverUserController.SessionUsersByEmail(email);
            Guid userid;
            if (users.Count > 0)
            {
                userid = (Guid)(from u in users.Where(u => u.Data.Property(COLUMNNAME_USERS_EMAIL).ValueToString.ToLower() == email.ToLower()) select u.Data.Property(COLUMNNAME_USERS_USERID).Value).FirstOrDefault();

                userSession = CreateSilverUserSession(users, userid, silverCentralToken, userAgent, hostBaseURL);
            }
            return userSession;
        }
        public SilverUserSession GetUserCredentialsByEmail(string email, string solutionName, Guid passwordReset, string ipAddress, string userAgent, string hostBaseURL)
        {
            // Unlike the other credential methods, this one resolves the user locally first, by
            // e-mail and solution name, and then calls the central service with that user's ID.
            errors = new Errors();
            SilverUserController silverUserController = new SilverUserController(this);
            SilverBusinessEntityList users = silverUserController.Controller.InstantiateSilverBusinessEntityList(silverUserController.Controller.Configuration.MainListConfiguration);
            SilverBusinessEntity searchEntity = silverUserController.Controller.MainBusinessEntity.MakeSearchEntity();
            searchEntity.Data.Property(COLUMNNAME_USERS_EMAIL).Value = email;
            searchEntity.Data.Property(COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            // Fills the list from the search entity with arguments 0 and 15; only the first
            // returned entity is used.
            users.GetEntities(searchEntity, silverUserController.Controller.BusinessObjects, 0, 15);
            SilverBusinessEntity user = users.FirstOrDefault<SilverBusinessEntity>();
            // If no user matches, the method returns null before any web-service call, leaving the
            // error list empty.
            if (user == null)
                return null;
            Guid userid = (Guid)user.Data.Property(COLUMNNAME_USERS_USERID).Value;
            SilverUserSession userSession = null;
            SilverWebServiceToken silverCentralToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // The central service is called with the locally found user ID rather than the
                // e-mail address.
                silverCentralToken = webService.Authenticate(userid, passwordReset, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors)
                        Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null)
                        Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;

            }
            if (Errors.Count > 0)
                return null;
            if (users.Count > 0)
            {
                // The session is built from the same list used to find the user, keyed by that
                // user's ID.
                userSession = CreateSilverUserSession(users, userid, silverCentralToken, userAgent, hostBaseURL);
            }
            return userSession;
        }

        public SilverUserSession GetUserCredentialsByUserID(Guid silverUserID, Guid passwordReset, string ipAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            SilverUserSession userSession = null;
            SilverWebServiceToken silverCentralToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // Sends the given user ID and the passwordReset Guid to the central service.
                silverCentralToken = webService.Authenticate(silverUserID, passwordReset, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors)
                        Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null)
                        Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;

            }

            if (Errors.Count > 0)
                return null;

            SilverUserController silverUserController = new SilverUserController(this);
            // Because the user ID is already known, no row has to be chosen; the ID goes straight
            // to the helper.
            SilverBusinessEntityList users = silverUserController.SessionUsersByUserID(silverUserID);

            if (users.Count > 0)
            {
                userSession = CreateSilverUserSession(users, silverUserID, silverCentralToken, userAgent, hostBaseURL);
            }
            return userSession;
        }

        public SilverUserSession GetUserCredentialsByUserLog(Guid silverUserID, Guid silverLogID, string ipAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            SilverUserSession userSession = null;
            SilverWebServiceToken silverCentralToken = null;

            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // This redirect login validates the user ID and log ID instead of a password or
                // reset Guid.
                silverCentralToken = webService.AuthenticateRedirect(silverUserID, silverLogID, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;
            }

            if (Errors.Count > 0) return null;

            SilverUserController silverUserController = new SilverUserController(this);
            // Loads session rows by user ID, as the ID-based login does; the log ID plays no part
            // in the local lookup.
            SilverBusinessEntityList users = silverUserController.SessionUsersByUserID(silverUserID);

            if (users.Count > 0)
            {
                userSession = CreateSilverUserSession(users, silverUserID, silverCentralToken, userAgent, hostBaseURL);
            }
            return userSession;
        }

        public SilverUserSession GetUserCredentialsByUserKey(string userKey, string ipAddress, string userAgent, string hostBaseURL)
        {
            errors = new Errors();
            SilverUserSession userSession = null;
            SilverWebServiceToken silverCentralToken = null;
            
            if (UsesRemoteCentralDatabase)
            {
                webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                // Sends only the user key and IP address to the central service.
                silverCentralToken = webService.Authenticate(userKey, ipAddress);

                if (webService.Errors.Count > 0)
                {
                    foreach (Error webServiceError in webService.Errors) Errors.Add(webServiceError);
                    silverCentralToken = null;
                }
                else
                {
                    if (silverCentralToken == null) Errors.Add(new Error("Can not authenticate to usermanagement server."));
                }
                webService.WebServiceToken = silverCentralToken;
            }

            if (Errors.Count > 0) return null;

            SilverUserController silverUserController = new SilverUserController(this);
            SilverBusinessEntityList users = silverUserController.SessionUsersByUserKey(userKey);

            if (users.Count > 0)
            {
                Guid userID;
                // With a single row, its key property is taken as the user ID. With several rows,
                // the one whose user key equals userKey exactly is chosen; this match is
                // case-sensitive, unlike the name and e-mail matches. Find returns null when
                // nothing matches, and reading its Data then throws.
                if (users.Count == 1) 
                    userID = (Guid)users[0].Data.KeyProperty.Value;
                else
                    userID = (Guid)users.Find(p => p.Data.Property(COLUMNNAME_USERS_USERKEY).ValueToString == userKey.ToString()).Data.KeyProperty.Value;
                userSession = CreateSilverUserSession(users, userID, silverCentralToken, userAgent, hostBaseURL);
            }
            return userSession;
        }

        public SilverUserSession GetUserCredentialsByPartnerSession(SilverPartnerSession partnerSession, string userAgent, string hostBaseURL)
        {
            // Builds a user session for the partner's current user without calling the central
            // service or resetting Errors. It reuses the partner session's user-management token.
            SilverUserController silverUserController = new SilverUserController(this);
            SilverBusinessEntityList users = silverUserController.SessionUsersByUserID(partnerSession.CurrentUser);

            // The helper receives the list even when it is empty, since no count check is made
            // here.
            return CreateSilverUserSession(users, partnerSession.CurrentUser, partnerSession.UserManagementWebServiceToken, userAgent, hostBaseURL);
        }

    }
}
