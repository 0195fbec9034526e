/*
 * Drives the central facade's sign-in paths against a CentralStoreForSignIn store in local mode.
 * It covers interactive, anonymous, user-key, token, profile, partner and consumer-key sign-ins,
 * builds session state, and checks the refused cases. Tests seed users and links through the
 * store, through controller CreateEntity and UpdateEntity calls or through raw SQL, and then ask
 * an AccessControllerNewFacade for credentials. The returned session, or the facade's single error
 * message, is then checked. Passwords always go to the facade as SecurityUtils.HashCode hashes,
 * and service sessions go through WebServiceSessions.Instance.
 */
using Silver.BusinessEntities;
using Silver.Security;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// J17 interactive sign-in, J18 service-consumer sign-in with WebServiceSessions, J26 session
    /// state; local mode (the app folder's central.db).
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class SignInSessionTests
    {
        /// <summary>
        /// The facade compares hashed passwords, so every sign-in passes this hash of the password
        /// that CreateUser is given.
        /// </summary>
        private static readonly string Secret = SecurityUtils.HashCode("secret");

        private static object Value(BusinessEntityProperties properties, string name)
        {
            // Returns the first property with that mapping name, or null when none matches.
            return properties.Find(p => p.Mapping.PropertyName == name)?.Value;
        }

        [Fact]
        public void UserSignInBuildsTheSessionWithRolesAndPreferences()
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            Guid userID = store.CreateUser("ann", "secret");
            AccessControllerNewFacade facade = store.Facade();
            // Linking the user-manager role type to the user is what makes IsUserManager true
            // below.
            Assert.True(new SilverRoleLinkController(facade).CreateEntity(userID, AccessControllerFacadeConstants.SILVERROLETYPEID_USERMANAGER));
            // The THEME preference row is inserted directly; the later reads with "theme" and
            // "THEME" both find it.
            store.Sql("central.db", "INSERT INTO SilverUserPreference (UserPreferenceID, BooleanValue, StringValue, SilverUserID, PreferenceID, Code) VALUES (?, 1, 'dark', ?, ?, 'THEME')", Guid.NewGuid(), userID, Guid.NewGuid());

            // The user was created as "ann" and signs in as "ANN", so the user-name match ignores
            // case.
            SilverUserSession session = facade.GetUserCredentials("ANN", Secret, "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1/");

            Assert.Equal(userID, session.CurrentUser);
            Assert.Equal("Sample", session.CurrentSolution);
            Assert.True(BusinessControllerUtils.IsUserManager(session));
            Assert.True(session.GetCurrentUserPreferenceBooleanValue("theme"));
            Assert.Equal("dark", session.GetCurrentUserPreferenceStringValue("THEME"));
            Assert.Equal(userID, facade.ReloadUserCredentials(session, "127.0.0.1", "Mozilla/5.0").CurrentUser);
            SilverUserSession anonymous = facade.GetAnonymousCredentials("127.0.0.1", "Mozilla/5.0", "http://127.0.0.1/");
            Assert.True(anonymous.IsAnonymous);
            Assert.Equal("E", anonymous.GetUserAccessControllerType());
            // The generated key later signs Ann in without a password.
            string key = facade.ChangeUserGenerateUserKey("Sample", "ann");
            // A wrong password on the service route gives null rather than a session.
            Assert.Null(facade.GetUserCredentialsForServiceConsumer(WebServiceSessions.Instance, "ann", "wrong", "User", "", "", ""));
            Assert.Equal(userID, facade.GetUserCredentialsByUserKey(key, "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1/")?.CurrentUser);
        }

        [Fact]
        public void ServiceConsumerSignInRegistersASessionThatTheNextSignInFinds()
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            store.CreateUser("ann", "secret");
            AccessControllerNewFacade facade = store.Facade();
            WebServiceSessions sessions = WebServiceSessions.Instance;

            // A first sign-in by name and hashed password with type "User" and no tokens registers
            // a new session.
            SilverWebServiceUserSessionBase session = facade.GetUserCredentialsForServiceConsumer(sessions, "ann", Secret, "User", "", "", "");

            Assert.Same(session, sessions.GetSession(session.ImpersonatedUserToken));
            Assert.True(sessions.ConsumerAlreadyLoggedIn(session.ConsumerToken));
            // With empty name and password, the token triple alone finds the registered session
            // and returns the same object.
            Assert.Same(session, facade.GetUserCredentialsForServiceConsumer(sessions, "", "", "User", session.ConsumerToken, session.ConsumerRefreshToken, session.ImpersonatedUserToken));
            SilverWebServiceUserSession anonymous = facade.GetAnonymousCredentialsForServiceConsumer(sessions, SilverUserSession.ANONYMOUS_USER, "", "", "");
            // An anonymous session is likewise found again from its consumer and impersonated-user
            // tokens.
            Assert.Same(anonymous, facade.GetAnonymousCredentialsForServiceConsumer(sessions, SilverUserSession.ANONYMOUS_USER, anonymous.ConsumerToken, "", anonymous.ImpersonatedUserToken));
            Guid bob = store.CreateUser("bob", "secret"), refresh = Guid.NewGuid();
            // Gives Bob a refresh token that is valid for one day, for the token-only sign-ins
            // that follow.
            new SilverUserController(facade).UpdateEntity(bob, refresh, DateTime.Now.AddDays(1));
            // The consumer token is the hash of a fixed string that ends in the user name;
            // together with the refresh token it resolves Bob without a password.
            Assert.Equal(bob, facade.GetUserCredentialsForServiceConsumer(sessions, null, null, "User", SecurityUtils.HashCode("SilverCentral#User#bob"), refresh.ToString(), "")?.ImpersonatedUserID);
            // The overload taking Guid values, given empty IDs and no type, also resolves Bob from
            // the same token pair.
            Assert.Equal(bob, facade.GetUserCredentialsForServiceConsumer(sessions, Guid.Empty, Guid.Empty, null, SecurityUtils.HashCode("SilverCentral#User#bob"), refresh.ToString(), "")?.ImpersonatedUserID);
        }

        [Fact]
        public void RedirectedServiceSignInOfAProfileTakesTheUsersProfile()
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            Guid userID = store.CreateUser("ann", "secret");
            AccessControllerNewFacade facade = store.Facade();
            Guid profileID = Guid.NewGuid();
            Assert.True(new SilverProfileController(facade).CreateEntity(profileID, "ann@example.com", Secret, "Ann"));
            Assert.True(new SilverUserController(facade).LinkProfileID(userID, profileID));
            Guid refresh = Guid.NewGuid();
            // Activates the profile and gives it a refresh token valid for one day; the update has
            // no WHERE clause, so it applies to every profile row.
            store.Sql("central.db", "UPDATE SilverProfile SET Active = 1, RefreshToken = ?, RefreshTokenExpirationDate = ?", refresh, DateTime.Now.AddDays(1));
            SilverUserLog log = new SilverUserLog("127.0.0.1", "127.0.0.1") { UserID = userID };
            // CreateSilverUserLog fills log.LogID, which the redirected sign-ins below pass back.
            facade.CreateSilverUserLog(log);
            // The profile is also found by the hashed profile-name token plus its refresh token.
            Assert.Equal(profileID, facade.GetProfileCredentialsForServiceConsumer(WebServiceSessions.Instance, null, null, SecurityUtils.HashCode("SilverCentral#Profile#Ann"), refresh.ToString(), "")?.ConsumerID);

            // A redirected sign-in passes only the user ID and that user's log ID; it yields the
            // profile linked to the user.
            SilverWebServiceProfileSession session = facade.GetProfileCredentialsForServiceConsumer(WebServiceSessions.Instance, userID, log.LogID, null, "", "", "");

            Assert.Equal(profileID, session.ConsumerID);
            Assert.Equal("Ann", session.ConsumerUserName);
            // A wrong password on a profile sign-in gives null.
            Assert.Null(facade.GetProfileCredentialsForServiceConsumer(WebServiceSessions.Instance, "ann@example.com", "wrong", "", "", ""));
            Assert.Equal(profileID, facade.GetProfileCredentialsByUserLog(userID, log.LogID, "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1/")?.CurrentProfileID);
        }

        [Fact]
        public void SessionStateJoinsCredentialsUserControllerDataAndSolutionData()
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            Guid employeeID = Guid.NewGuid();
            store.Sql("sample.db", "INSERT INTO Employees (EmployeeID, Name, Email) VALUES (?, 'Ann', 'ann@example.com')", employeeID);
            store.Sql("eserepository.db", "INSERT INTO EmployeeProfiles (EmployeeID, Skills) VALUES (?, 'C#')", employeeID);
            // EmployeeID links the Employees row in sample.db, the EmployeeProfiles row in
            // eserepository.db and the user's UserControllerID.
            store.CreateUser("ann", "secret", userControllerID: employeeID.ToString());
            SilverUserSession session = store.Facade().GetUserCredentials("ann", Secret, "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1/");
            // The session comes from a plain facade; a second facade bound to that session then
            // fills in its state.
            AccessControllerNewFacade facade = store.Facade(session);

            // Both setters must run before the security properties are read: one joins the
            // employee data, the other adds the solution data.
            facade.SetUserControllerData(session, store.Sample.Cache, store.Sample.Translations, store.Sample.ConfigurationDocument, store.Solution);
            facade.SetSolutionData(session, store.Solution);

            Assert.Equal(employeeID, session.CurrentUserControllerID);
            BusinessEntityProperties security = session.GetUserSessionProxy().SecurityProperties;
            Assert.Equal("ann", Value(security, AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME));
            Assert.Equal("C#", Value(security, "Skills"));
            Assert.Equal(CentralStoreForSignIn.InternalAccessControllerID, Value(security, AccessControllerFacadeConstants.PROPERTYNAME_USERSESSION_INTERNALACCESSCONTROLLERID));
            // The solution ID is stored as a string in the configuration, so it is parsed to
            // compare it with the Guid property.
            Assert.Equal(Guid.Parse(store.Solution.ID), Value(security, AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONID));
        }

        [Fact]
        public void PartnerSolutionsLeaveTheStoredMainSolutionsAsTheyAre()
        {
            Guid partnerID = Guid.NewGuid();
            SilverPartnerSession session = new SilverPartnerSession
            {
                CurrentPartner = partnerID,
                MainPartnerSolutionsDictionary = new Dictionary<Guid, List<string>> { [partnerID] = new List<string> { "Sample" } },
                CoPartnerSolutionsDictionary = new Dictionary<Guid, List<string>> { [partnerID] = new List<string> { "Other" } },
            };

            // Read twice, because the getter must not add co-partner solutions into the stored
            // main list; the third assert shows that list still holds only "Sample".
            Assert.Equal(new[] { "Sample", "Other" }, session.CurrentPartnerSolutions);
            Assert.Equal(new[] { "Sample", "Other" }, session.CurrentPartnerSolutions);
            Assert.Equal(new[] { "Sample" }, session.CurrentMainPartnerSolutions);
        }

        [Theory]
        [InlineData("ann", "wrong")]
        [InlineData("old", "secret")]
        [InlineData("gone", "secret")]
        [InlineData("later", "secret")]
        [InlineData("lapsed", "secret")]
        public void WrongPasswordUnknownExpiredOrBlockedUserIsRefused(string userName, string password)
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            store.CreateUser("ann", "secret");
            // "old" is stored with a date one day in the past.
            store.CreateUser("old", "secret", DateTime.Now.AddDays(-1));
            AccessControllerNewFacade facade = store.Facade();
            SilverUserController users = new SilverUserController(facade);
            // "gone" is made through the controller's CreateEntity with the internal access
            // controller and its last flag set to true.
            Assert.True(users.CreateEntity(Guid.NewGuid(), "Sample", "gone", "secret", "gone@example.com", CentralStoreForSignIn.InternalAccessControllerID, true));
            // Blocked, and expired by its date, after they were stored.
            users.UpdateEntity(store.CreateUser("later", "secret"), "later", null, "later@example.com", true, null);
            users.UpdateEntity(store.CreateUser("lapsed", "secret", DateTime.Now.AddDays(1)), "lapsed", null, "lapsed@example.com", false, DateTime.Now.AddSeconds(-1));
            // Every case hashes its password the same way as Secret.
            string hashed = SecurityUtils.HashCode(password);

            Assert.Null(facade.GetUserCredentials(userName, hashed, "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1/"));
            Assert.Null(facade.GetUserCredentialsForServiceConsumer(WebServiceSessions.Instance, userName, hashed, "User", "", "", ""));
            // After both refused calls, Errors holds exactly one message, and its text is the same
            // for every case.
            Assert.Equal("Wrong username or password", facade.Errors.Single().Message);
        }

        [Fact]
        public void PartnerWithoutEditorLicenseIsRefused()
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            store.CreateUser("pat", "secret", solution: "Silver");
            AccessControllerNewFacade facade = store.Facade();
            // The partner is made for a user of the "Silver" solution with a new ID, and no editor
            // license is ever stored.
            Assert.True(facade.MakePartnerByUserName("pat", Guid.NewGuid().ToString(), "Silver"));

            Assert.Null(facade.GetPartnerCredentials("pat", Secret, "127.0.0.1", "Mozilla/5.0"));
            Assert.Equal("Partner has no valid editor license.", facade.Errors.Single().Message);
            // The service route with type "Partner" refuses the partner too, and Errors again
            // holds one message.
            Assert.Null(facade.GetUserCredentialsForServiceConsumer(WebServiceSessions.Instance, "pat", Secret, "Partner", "", "", ""));
            Assert.Equal("Partner has no valid editor license.", facade.Errors.Single().Message);
        }

        [Fact]
        public void ConsumerKeySignsInAsItsImpersonatedUserAndRefusesAnotherConsumerName()
        {
            using CentralStoreForSignIn store = new CentralStoreForSignIn();
            Guid userID = store.CreateUser("ann", "secret");
            AccessControllerNewFacade facade = store.Facade();
            // Creates the "C" access controller on Employee/Employees; its key becomes the
            // consumer user's access controller.
            facade.CreateSilverAccessController("Sample", "C", "Employee", "Employees", 0);
            Guid consumerID = store.CreateUser("app", "apppw", accessControllerID: (Guid)facade.GetSilverAccessControllerByType("Sample", "C").Data.KeyProperty.Value);
            Guid key = Guid.NewGuid();
            // The active consumer-key row links the consumer user "app" to the impersonated user
            // "ann" in the Sample solution.
            store.Sql("central.db", "INSERT INTO SilverConsumerKey (ConsumerKeyID, SolutionID, ConsumerUserID, ImpersonateUserID, ConsumerKey, Active, SolutionName, ConsumerUserName, ImpersonateUserName) VALUES (?, ?, ?, ?, ?, 1, 'Sample', 'app', 'ann')", Guid.NewGuid(), Guid.Parse(store.Solution.ID), consumerID, userID, key);

            SilverConsumerSession consumer = facade.GetConsumerCredentials("app", key);
            // The consumer session's security properties carry the impersonated user's name, not
            // the consumer's.
            Assert.Equal("ann", Value(new SilverConsumerSessionProxy(consumer).SecurityProperties, AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME));
            // The consumer key goes in the password position, along with the solution and a fresh
            // access-token cache.
            SilverWebServiceUserSession session = facade.GetUserCredentialsForServiceConsumer(WebServiceSessions.Instance, "app", key, "", "", "", "", "", store.Solution, new SilverUserAccessTokenCache());
            Assert.Equal(userID, session.ImpersonatedUserID);
            Guid refresh = Guid.NewGuid();
            new SilverUserController(facade).UpdateEntity(consumerID, refresh, DateTime.Now.AddDays(1));
            // With the consumer's own refresh token and its hashed name token, this method returns
            // the consumer itself as the impersonated user.
            Assert.Equal(consumerID, facade.GetConsumerUserCredentialsForServiceConsumer(WebServiceSessions.Instance, null, key, SecurityUtils.HashCode("SilverCentral#User#app"), refresh.ToString(), "")?.ImpersonatedUserID);

            // The same key with a different consumer name is refused.
            Assert.Null(facade.GetUserCredentialsForServiceConsumer(WebServiceSessions.Instance, "other", key, "", "", "", "", "", store.Solution, new SilverUserAccessTokenCache()));
            Assert.Equal("Consumer user name does not match the consumer user linked to the consumerkey.", facade.Errors.Single().Message);
        }
    }
}
