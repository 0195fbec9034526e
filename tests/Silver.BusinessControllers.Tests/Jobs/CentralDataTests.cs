/*
 * Exercises central data reached from signed-in users' facades: messages with their recipients,
 * notifications and replies; reference and identity look-ups; activity and CRUD logs; and stored
 * access tokens shared between sessions. Each test builds its own CentralStore and signs users in.
 * It takes a facade per session, so the stored rows record who acted. Rows that no create call in
 * these tests writes are seeded through Seed. Results are read back through controllers, proxies,
 * fresh sessions from GetUserCredentials or the store's Rows.
 */
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// J22 to J25 in local mode: messages, reference look-ups, activity logs and user access
    /// tokens, run from the facade of a signed-in user's page.
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class CentralDataTests
    {
        /// <summary>
        /// Key of the sample solution. It serves as a message recipient and as a remark's solution.
        /// </summary>
        private static readonly Guid Sample = Guid.Parse("de7fc6a3-e71d-4c73-9588-998d67bf38a2");
        /// <summary>
        /// Key of the sample template. It serves as a message recipient and as the filter for its
        /// user types.
        /// </summary>
        private static readonly Guid Template = Guid.Parse("cb6a5f93-74f2-4785-a03c-c0ff34c6b46a");
        /// <summary>
        /// Key of the template's employee user type. J22 gives it to a user so that a template
        /// recipient reaches that user.
        /// </summary>
        private static readonly Guid EmployeeType = Guid.Parse("f3a8c9d9-b744-4022-998e-3d1971eb53c0");

        private static string S(IBusinessEntity entity, string property)
        {
            return entity.Property(property).ValueToString;
        }

        [Fact]
        public void J22_MessagesAndNotifications()
        {
            using CentralStore store = new CentralStore();
            SilverUserSession alice = store.SignIn("alice"), bob = store.SignIn("bob");
            AccessControllerNewFacade aliceFacade = store.FacadeOf(alice), bobFacade = store.FacadeOf(bob);
            Guid type = Guid.NewGuid(), message = Guid.NewGuid();
            // Two message types are seeded, one that users may create and one that they may not.
            // Both lists return both, while UserMessageTypes keeps only the one users may create.
            store.Seed(new SilverMessageTypeController(store.Facade), ("MessageTypeID", type), ("Code", "NEWS"), ("UserCanCreate", 1));
            store.Seed(new SilverMessageTypeController(store.Facade), ("MessageTypeID", Guid.NewGuid()), ("Code", "SYSTEM"), ("UserCanCreate", 0));
            Assert.Equal((2, 2), (new SilverMessageTypeController(aliceFacade).AllMessageTypes().Count, aliceFacade.GetSilverMessageTypes().Count));
            Assert.Equal("NEWS", S(Assert.Single(new SilverMessageTypeController(aliceFacade).UserMessageTypes()).Data, "Code"));
            // The message is created through the first user's facade, which makes that user the
            // sender, as the notification's SenderID shows.
            new SilverMessageController(aliceFacade).CreateMessage(message, type, "Hello", "Welcome", null, null, null, DateTime.Now);
            // The recipient is the sample solution, given by its key.
            new SilverMessageRecipientController(aliceFacade).CreateMessageRecipient(type, message, Sample, true, false);
            Assert.Single(new SilverMessageController(aliceFacade).GetMyMessages(type));

            // Every internal user of the solution is notified; bob reads and marks his.
            SilverMessageNotificationController notifications = new SilverMessageNotificationController(bobFacade);
            // The second user finds one unread notification for the message type under the
            // Inbox.Unread filter.
            SilverBusinessEntity notification = Assert.Single(notifications.GetNotifications(bob.CurrentUser, type, "Inbox.Unread"));
            Assert.Equal(("Hello", alice.CurrentUser.ToString()), (S(notification.Data, "Subject"), S(notification.Data, "SenderID")));
            // Marking with true moves the notification from Inbox.Unread to Inbox.Read. A null
            // type filter covers all types.
            notifications.MarkNotification((Guid)notification.Data.KeyProperty.Value, true);
            Assert.Empty(notifications.GetNotifications(bob.CurrentUser, null, "Inbox.Unread"));
            Assert.Single(notifications.GetNotifications(bob.CurrentUser, null, "Inbox.Read"));
            // The Outbox filter gives null for a receiver, not an empty list.
            Assert.Null(notifications.GetNotifications(bob.CurrentUser, null, "Outbox"));
            // The sender's own list holds 2, matching the two signed-in users that the solution
            // recipient reached.
            Assert.Equal(2, new SilverMessageNotificationController(aliceFacade).GetMyNotifications().Count);

            // A template recipient reaches the users of that type in the template's solutions.
            Guid bobID = bob.CurrentUser;
            // The user is given the employee type, so the template recipient below reaches them.
            // Their Inbox then holds two notifications for the same message.
            new SilverUserController(store.Facade).UpdateEntity(bobID, EmployeeType, null, null);
            new SilverMessageRecipientController(aliceFacade).CreateMessageRecipient(type, message, Template, EmployeeType);
            Assert.Equal(2, notifications.GetNotifications(bobID, null, "Inbox").Count);

            SilverMessageReplyController replies = new SilverMessageReplyController(bobFacade);
            // A reply with false is visible to others, while the sender's reply with true is not.
            // The other user sees one reply, the sender sees both.
            Assert.True(replies.CreateMessageReply(message, bobID, "Thanks", false));
            Assert.True(new SilverMessageReplyController(aliceFacade).CreateMessageReply(message, alice.CurrentUser, "Note to self", true));
            Assert.Single(replies.GetMessageReplies(message, alice.CurrentUser));
            Assert.Equal(2, new SilverMessageReplyController(aliceFacade).GetMessageReplies(message, alice.CurrentUser).Count);

            // After the delete, the sender's messages with a null type filter come back empty.
            new SilverMessageController(aliceFacade).DeleteMessage(message);
            Assert.Empty(new SilverMessageController(aliceFacade).GetMyMessages(null));
        }

        [Fact]
        public void J23_ReferenceDataAndIdentityLookUps()
        {
            using CentralStore store = new CentralStore();
            SilverUserSession alice = store.SignIn("alice");
            AccessControllerNewFacade facade = store.FacadeOf(alice);
            Guid role = Guid.NewGuid(), partner = Guid.NewGuid(), publisher = Guid.NewGuid(), key = Guid.NewGuid();

            Assert.Equal("Employee", S(facade.GetSilverAccessController("Sample", "Employee").Data, "BusinessController"));
            Assert.True(new SilverAccessControllerController(facade).CreateEntity(Guid.NewGuid(), "Sample", "E", "Customer", "Customers", false));
            Assert.Equal(2, facade.GetSilverAccessControllers("Sample").Count);
            Assert.Equal("I", S(new SilverAccessControllerController(facade).SearchDefault("Sample").Data, "AccessControllerType"));

            SilverRoleLinkController roles = new SilverRoleLinkController(facade);
            // ValidRole is true only for a role linked to the user; a random role key gives false.
            Assert.True(roles.CreateEntity(alice.CurrentUser, role));
            Assert.Equal((true, false), (roles.ValidRole(alice.CurrentUser, role), roles.ValidRole(alice.CurrentUser, Guid.NewGuid())));
            Assert.Single(facade.GetUserRoles(alice.CurrentUser));

            // The template has exactly one user type, the default of type I. Its user group must
            // be the only group in the store.
            SilverUserTypeProxy userType = new SilverUserTypeProxy(Assert.Single(facade.GetSilverUserTypes(Template.ToString())));
            Assert.Equal(("EMPLOYEE", true, "I"), (userType.Code, userType.IsDefault, userType.AccessControllerType));
            Assert.Equal(userType.UserGroupID, (Guid)Assert.Single(facade.GetSilverUserGroups()).Data.KeyProperty.Value);
            Assert.Single(facade.GetSilverUserLevels());

            SilverUserRemarkController remarks = new SilverUserRemarkController(facade);
            // The remark is found by user to answer it, then by solution to read the response.
            Assert.True(remarks.CreateEntity(Sample, alice.CurrentUser, "Please call"));
            Assert.True(remarks.UpdateEntityResponse((Guid)remarks.SearchEntity(alice.CurrentUser).Data.KeyProperty.Value, "Called"));
            Assert.Equal("Called", S(Assert.Single(remarks.SearchEntities(Sample)).Data, "Response"));

            SilverProfileController profiles = new SilverProfileController(facade);
            // A profile is found only when both email and password match; a wrong password gives
            // null.
            Assert.True(profiles.CreateEntity(Guid.NewGuid(), "pat@example.com", "ppw", "Pat"));
            Assert.Equal("Pat", S(profiles.SearchEntity("pat@example.com", "ppw").Data, "ProfileName"));
            Assert.Null(profiles.SearchEntity("pat@example.com", "wrong"));

            // Seeded rows take column names with values. The look-up by consumer key returns the
            // user who owns that key.
            store.Seed(new SilverConsumerKeyController(facade), ("ConsumerKeyID", Guid.NewGuid()), ("ConsumerKey", key), ("ConsumerUserID", alice.CurrentUser), ("Active", 1));
            Assert.Equal(alice.CurrentUser.ToString(), S(new SilverConsumerKeyController(facade).SearchByConsumerKey(key).Data, "ConsumerUserID"));
            // Partner indicators and instances are found by instance number as text, and the
            // publisher by its key.
            store.Seed(new SilverPartnerIndicatorController(facade), ("PartnerID", partner), ("InstanceNumber", "1"), ("InboxMessages", 3));
            Assert.Equal("3", S(new SilverPartnerIndicatorController(facade).SearchEntity("1").Data, "InboxMessages"));
            store.Seed(new SilverPublisherController(facade), ("SilverPublisherID", publisher), ("PublisherName", "Acme"));
            Assert.Equal("Acme", S(new SilverPublisherController(facade).RetrieveEntity(publisher).Data, "PublisherName"));
            store.Seed(new SilverInstanceController(facade), ("InstanceID", Guid.NewGuid()), ("InstanceNumber", "7"), ("PartnerID", partner), ("BaseURL", "http://127.0.0.1"));
            Assert.Equal(partner.ToString(), S(new SilverInstanceController(facade).SearchEntity("7").Data, "PartnerID"));
            // Only the active business system of the two is returned.
            store.Seed(new SilverBusinessSystemController(facade), ("BusinessSystemID", Guid.NewGuid()), ("Code", "ERP"), ("Active", 1));
            store.Seed(new SilverBusinessSystemController(facade), ("BusinessSystemID", Guid.NewGuid()), ("Code", "OLD"), ("Active", 0));
            Assert.Equal("ERP", S(Assert.Single(new SilverBusinessSystemController(facade).ActiveBusinessSystems()).Data, "Code"));
            store.Seed(new SilverLineOfBusinessController(facade), ("LineOfBusinessID", Guid.NewGuid()), ("Code", "RETAIL"), ("Active", 1));
            Assert.Single(new SilverLineOfBusinessController(facade).ActiveLinesOfBusiness());
            Guid preference = Guid.NewGuid();
            store.Seed(new SilverPreferenceController(facade), ("PreferenceID", preference), ("Solution", "Sample"), ("Code", "DARK"));
            Assert.Single(new SilverPreferenceController(facade).SearchEntities("Sample"));
            // A central controller named by table seeds the user preference row that links the
            // user to the DARK preference.
            store.Seed(new SilverCentralController(facade, "SilverUserPreference"), ("UserPreferenceID", Guid.NewGuid()), ("SilverUserID", alice.CurrentUser), ("PreferenceID", preference), ("BooleanValue", 1));
            // A fresh session is fetched after the row is seeded. Asking for the lower-case code
            // still finds the DARK preference set to true.
            SilverUserSession again = store.Facade.GetUserCredentials("alice", "pw", "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1");
            Assert.True(again.GetCurrentUserPreferenceBooleanValue("dark"));
        }

        [Fact]
        public void J24_ActivityLogs()
        {
            using CentralStore store = new CentralStore();
            SilverUserSession alice = store.SignIn("alice");
            AccessControllerNewFacade facade = store.FacadeOf(alice);
            // The log is built from the session and two addresses, and its LogID is used to read
            // the stored row back.
            SilverUserLog userLog = new SilverUserLog(alice, "127.0.0.1", "127.0.0.1");
            facade.CreateSilverUserLog(userLog);
            Assert.Equal(alice.CurrentUser, facade.GetSilverUserLog(userLog.LogID).UserID);
            // The page log stores only the page name, without the folder or query, together with
            // the user ID as text.
            facade.CreateSilverPageLog(new SilverPageLog(alice, "/site/Orders.aspx", "/Orders.aspx?id=1", "127.0.0.1", "127.0.0.1"));
            Assert.Equal(("Orders.aspx", alice.CurrentUser.ToString()), (S(store.Rows("SilverLogEntry").Single(), "PageRequest"), S(store.Rows("SilverLogEntry").Single(), "UserID")));
            // The web service log takes a web service session built from the user session.
            facade.CreateWebserviceUserLog(new SilverWebserviceLog(new SilverWebServiceUserSession(alice), "127.0.0.1", "127.0.0.1"));
            Assert.Single(store.Rows("SilverWebserviceLog"));
            Assert.True(new SilverStoreLogController(facade).CreateLog(new SilverStoreLog(alice, "/site/Store.aspx", "/Store.aspx", "127.0.0.1", "127.0.0.1")));
            Assert.Equal(alice.CurrentUser.ToString(), S(store.Rows("SilverStoreLog").Single(), "UserID"));

            // The CRUD log of an entity with Security useLog="true".
            IBusinessEntity customer = store.Sample.Create(store.Sample.Controller("Customer"), ("Name", "Acme"));
            IBusinessEntity action = store.Rows("SilverBusinessEntityAction").First(a => S(a, "CrudAction") == "C");
            Assert.Equal((customer.KeyProperty.ValueToString, store.Sample.UserID.ToString()), (S(action, "ID"), S(action, "UserID")));
        }

        [Fact]
        public void J25_UserAccessTokens()
        {
            using CentralStore store = new CentralStore();
            // The sample solution's OData domain (Crm) gives each session one token.
            SilverSolutionConfiguration solution = store.Sample.Solution;

            SilverUserSession alice = store.SignIn("alice");
            AccessControllerNewFacade facade = store.FacadeOf(alice);
            // Set, Load and LoadShared run in this order for each session. Afterwards the session
            // holds one token, with no refresh token yet.
            Assert.True(facade.SetUserAccessTokens(alice, solution));
            facade.LoadUserAccessTokens(alice);
            facade.LoadSharedUserAccessTokens(alice);
            SilverUserAccessToken token = Assert.Single(alice.CurrentUserAccessTokens);
            Assert.Null(token.RefreshToken);
            // Each save with a new refresh token moves the stored value to PreviousValue. After r1
            // and then r2, the row holds r2 with r1 as the previous value, and the Solution is
            // Sample.
            token.NewRefreshToken = "r1";
            facade.SaveUserAccessToken(token);
            token.NewRefreshToken = "r2";
            facade.SaveUserAccessToken(token);
            SilverUserAccessTokenController tokens = new SilverUserAccessTokenController(facade);
            Guid tokenID = Guid.Parse(token.UserAccessTokenID);
            Assert.Equal(("r2", "r1", "Sample"), (S(tokens.RetrieveEntity(tokenID).Data, "TokenValue"), S(tokens.RetrieveEntity(tokenID).Data, "PreviousValue"), S(tokens.RetrieveEntity(tokenID).Data, "Solution")));
            // Restore brings the previous value back, so TokenValue is r1 again.
            facade.RestoreUserAccessToken(token);
            Assert.Equal("r1", S(tokens.RetrieveEntity(tokenID).Data, "TokenValue"));

            // Shared with internal users, the stored token is loaded for another user's session.
            SilverUserSession bob = store.SignIn("bob");
            AccessControllerNewFacade bobFacade = store.FacadeOf(bob);
            // Before the token is shared, the second user's session gets its own token with no
            // refresh token.
            bobFacade.SetUserAccessTokens(bob, solution);
            bobFacade.LoadUserAccessTokens(bob);
            bobFacade.LoadSharedUserAccessTokens(bob);
            Assert.Null(bob.CurrentUserAccessTokens[0].RefreshToken);
            // With these flags the owner's token is shared with internal users. The second user's
            // fresh session then loads r1 together with the owner's user ID, and a cache built
            // from that session returns it.
            Assert.True(facade.UpdateUserAccessToken(token.UserAccessTokenID, true, false));
            bob = store.Facade.GetUserCredentials("bob", "pw", "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1");
            bobFacade.SetUserAccessTokens(bob, solution);
            bobFacade.LoadUserAccessTokens(bob);
            bobFacade.LoadSharedUserAccessTokens(bob);
            Assert.Equal(("r1", alice.CurrentUser.ToString()), (bob.CurrentUserAccessTokens[0].RefreshToken, bob.CurrentUserAccessTokens[0].UserID));
            SilverUserAccessTokenCache cache = new SilverUserAccessTokenCache();
            cache.AddRange(bob);
            Assert.Equal("r1", Assert.Single(cache.UserAccessTokens(bob)).RefreshToken);

            // A new session of the owner loads its own token.
            SilverUserSession again = store.Facade.GetUserCredentials("alice", "pw", "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1");
            // A new session of the owner gets the stored token ID rather than a new one.
            facade.SetUserAccessTokens(again, solution);
            facade.LoadUserAccessTokens(again);
            Assert.Equal(token.UserAccessTokenID, again.CurrentUserAccessTokens[0].UserAccessTokenID);

            // A consumer session of the solution loads the stored token too.
            SilverConsumerSession consumer = new SilverConsumerSession { HostBaseURL = "http://127.0.0.1" };
            // A consumer session with only a host URL set is accepted and loads the stored r1.
            Assert.True(facade.SetUserAccessTokens(consumer, solution));
            facade.LoadUserAccessTokens(consumer);
            Assert.Equal("r1", consumer.ConsumerUserAccessTokens[0].RefreshToken);

            // Once its row is gone, a save stores the token anew.
            tokens.DeleteEntity(tokenID);
            Assert.Null(tokens.RetrieveEntity(tokenID));
            token.NewRefreshToken = "r3";
            facade.SaveUserAccessToken(token);
            Assert.Equal("r3", S(tokens.RetrieveEntity(Guid.Parse(token.UserAccessTokenID)).Data, "TokenValue"));
        }
    }
}
