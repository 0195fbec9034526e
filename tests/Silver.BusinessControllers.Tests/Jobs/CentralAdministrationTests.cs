/*
 * Drives user, solution and template administration through the facade and the central
 * controllers, then reads rows back to check what each call stored. Each test builds and disposes
 * its own CentralStore, signs users in where it needs a session, and seeds rows through Seed where
 * no create call is used. User, Rows and controller searches are called again after every change
 * instead of reusing an entity, so each assert sees the stored row. The collection attribute
 * places the class in the AppFolder collection, so xUnit does not run it in parallel with other
 * classes of that collection.
 */
using Silver.BusinessEntities;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// J20 and J21 in local mode: user, solution and template administration through the facade
    /// and the central controllers, and the error paths they rest on.
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class CentralAdministrationTests
    {
        /// <summary>
        /// Key of the sample solution's internal access controller. J20 expects it as a signed-in
        /// user's AccessControllerID, and J21 as the solution's default internal controller.
        /// </summary>
        private const string Employees = "d67f005e-e282-4778-b3c0-8d203aed2ec0";
        /// <summary>
        /// Key of the sample template, kept as text because the facade takes it that way. It is
        /// also reused as a partner ID and as a deployment template.
        /// </summary>
        private const string Template = "cb6a5f93-74f2-4785-a03c-c0ff34c6b46a";
        /// <summary>
        /// User group and user level keys that J20 assigns to a user and that J21 expects as the
        /// sample solution's defaults.
        /// </summary>
        private static readonly Guid Staff = Guid.Parse("5e442509-0b96-4dca-93a6-3b160d705898");
        private static readonly Guid Basic = Guid.Parse("e1b7260a-122c-4b0c-94ca-9cf37dc494b7");

        /// <summary>
        /// Reads a property through ValueToString, so Guids, numbers and flags compare as text. A
        /// cleared value reads as an empty string.
        /// </summary>
        private static string S(IBusinessEntity entity, string property)
        {
            return entity.Property(property).ValueToString;
        }

        [Fact]
        public void J20_UserAdministration()
        {
            using CentralStore store = new CentralStore();
            AccessControllerNewFacade facade = store.Facade;
            // SignIn must return a session before User can find the account, since no user is
            // created directly in this test.
            Assert.NotNull(store.SignIn("alice"));
            IBusinessEntity alice = store.User("alice");
            // The default access controller of the solution gives the user its type and controller.
            Assert.Equal(("I", "Employee", Employees), (S(alice, "AccessControllerType"), S(alice, "BusinessController"), S(alice, "AccessControllerID")));
            // The key is kept as a Guid because UpdateUserPassword and the controller calls below
            // take the user ID. The string compares use its ToString form.
            Guid id = (Guid)alice.KeyProperty.Value;

            // The old password must match the stored one. store.Messages is passed as the failure
            // text, so a failed assert shows the facade's error.
            Assert.True(facade.ChangePassword("alice", "pw", "pw2", store.Sample.Solution), store.Messages);
            Assert.Equal("pw2", S(store.User("alice"), "Password"));

            // Each reset call hands back a new reset Guid through its out parameter. The stored
            // PasswordReset must equal the latest one, so the second call overwrites the first.
            Assert.True(facade.ResetUserPasswordByName("alice", "Sample", "127.0.0.1", out Guid reset, out _, out _, out _, out _));
            Assert.Equal(reset, store.User("alice").Property("PasswordReset").Value);
            Assert.True(facade.ResetUserPasswordByEmail("alice@example.com", "Sample", "lic", "127.0.0.1", out reset, out _, out _, out _, out _));
            Assert.Equal(reset, store.User("alice").Property("PasswordReset").Value);
            // The one-name overload finds the user by name and returns its email and key as text.
            // The overload with email and solution looks the user up by email within Sample.
            Assert.True(facade.UpdateUserPasswordReset("alice", "127.0.0.1", out reset, out string email, out string userID));
            Assert.Equal(("alice@example.com", id.ToString()), (email, userID));
            Assert.True(facade.UpdateUserPasswordReset("alice@example.com", "Sample", "127.0.0.1", out reset, out _));
            IBusinessEntity user = store.User("alice");
            Assert.Equal(reset, user.Property("PasswordReset").Value);
            // PasswordResetDate must be about the current time. The one-minute window leaves room
            // for the time the test takes to run.
            Assert.True(DateTime.Now - (DateTime)user.Property("PasswordResetDate").Value < TimeSpan.FromMinutes(1));
            // Setting a password by user ID also clears PasswordReset, which then reads as an
            // empty string.
            Assert.True(facade.UpdateUserPassword(id, "pw3"));
            Assert.Equal(("pw3", ""), (S(store.User("alice"), "Password"), S(store.User("alice"), "PasswordReset")));

            // The generated key must be eight lowercase hex characters. It must still be the
            // stored UserKey after the settings changes below.
            string key = facade.ChangeUserGenerateUserKey("Sample", "alice");
            Assert.Matches("^[0-9a-f]{8}$", key);
            // The arguments are language, group, level and 1; the last one is read back as
            // InAppNotifications.
            Assert.True(facade.ChangeUserGeneralSettings("Sample", "alice", "NL", Staff, Basic, 1));
            // The template key passed here is stored as the user's PartnerID.
            Assert.True(facade.MakePartnerByUserName("alice", Template, "Sample"));
            Assert.True(facade.ChangeUserControllerID("Sample", "alice", "42"));
            user = store.User("alice");
            Assert.Equal((key, "NL", Staff.ToString(), Basic.ToString(), "1", Template, "42"),
                (S(user, "UserKey"), S(user, "LanguageCode"), S(user, "UserGroupID"), S(user, "UserLevelID"), S(user, "InAppNotifications"), S(user, "PartnerID"), S(user, "UserControllerID")));
            // This overload finds the user by ID and takes the access controller type, the
            // solution configuration and the security properties. It overwrites the 42 set by the
            // name-based overload.
            Assert.True(facade.ChangeUserControllerID(id.ToString(), "43", "I", store.Sample.Solution, store.Sample.SecurityProperties));
            Assert.Equal("43", S(store.User("alice"), "UserControllerID"));

            // Each lookup path must find the single user: by controller ID and type, by solution
            // with one filter and a page from 0 for 10, and the generic search with the user
            // controller taken from the access controller cache.
            Assert.Single(new SilverUserController(facade).SearchByUserControllerID("Sample", "43", "I"));
            Assert.Single(new SilverUserController(facade).SearchBySolution("Sample", null, null, null, "ALI", null, 0, 10));
            Assert.Single(facade.SearchEntities(store.Sample.AccessControllerCache.GetSilverUserController(store.Sample.ApplicationDocument), 0, 10));
            // Both counts are 1 because only one user has signed in so far; the other users sign
            // in further down.
            Assert.Equal(1, facade.CountSilverUsersPerAccessControllerID("Sample", Employees));
            Assert.Equal(1, facade.CountSilverUsersPerAccessControllerType("Sample", "I"));
            // Unlinking by access controller ID clears UserControllerID on that controller's
            // users. The user row stays, as the later RetrieveEntity by ID still finds it.
            Assert.True(facade.UnlinkUserControllerFromSilverUser("Sample", Employees));
            Assert.Null(store.User("alice").Property("UserControllerID").Value);
            Assert.Equal("alice", S(new SilverUserController(facade).RetrieveEntity(id).Data, "UserName"));

            // A later save by another user names that user as the last modifier.
            SilverUserSession bob = store.SignIn("bob"), carol = store.SignIn("carol");
            // Each save goes through a facade built for a different session, so ModifiedBy must
            // follow the session of the latest save.
            Assert.True(new SilverUserController(store.FacadeOf(bob)).LinkUserControllerID(id, "44"));
            Assert.True(new SilverUserController(store.FacadeOf(carol)).LinkUserControllerID(id, "45"));
            Assert.Equal(carol.CurrentUser.ToString(), S(store.User("alice"), "ModifiedBy"));
        }

        [Fact]
        public void J21_SolutionAdministration()
        {
            using CentralStore store = new CentralStore();
            AccessControllerNewFacade facade = store.Facade;
            // The second solution gets only a type E access controller, so a user created there
            // must take type E.
            facade.CreateSilverSolution("Second", "realm2");
            facade.CreateSilverAccessController("Second", "E", "Customer", "Customers", 1);
            facade.CreateSilverUser("carol", "pw", "carol@example.com", 0, "Second", 30);
            Assert.Equal("E", S(store.User("carol"), "AccessControllerType"));
            Assert.Equal(1, facade.CountSilverUsersPerAccessControllerType("Second", "E"));
            string accessControllerID = S(store.User("carol"), "AccessControllerID");
            // The controller is updated through the ID read from the user row. The renamed lookup
            // name is read back through a search by solution and type.
            Assert.True(facade.UpdateAccessController(accessControllerID, "Customer", "Clients"));
            Assert.Equal("Clients", S(facade.GetSilverAccessControllerByType("Second", "E").Data, "BusinessControllerLookupName"));

            SilverSolutionController solutions = new SilverSolutionController(facade);
            // These updates all target the Sample row. The read after them checks their combined
            // effect.
            Assert.True(facade.UpdateSolutionServerAddressing("Sample", "Sample site", "127.0.0.1", "example.com", "sample", "1"));
            Assert.True(facade.UpdateSolutionPartnerTransfer("Sample", Guid.NewGuid(), Guid.NewGuid(), "hash1"));
            // The first editor to set edit mode gets it. A different editor is refused while edit
            // mode is on, so LastEditor stays editor1.
            Assert.True(facade.UpdateSolutionLastEditor("Sample", "editor1", true));
            Assert.False(facade.UpdateSolutionLastEditor("Sample", "editor2", true));
            // Maintenance needs the current config hash. hash1 was stored by the partner transfer
            // call above, so another value is refused and hash1 swaps in hash2.
            Assert.False(facade.UpdateSolutionMaintenance("Sample", "other", "hash2", true));
            Assert.True(facade.UpdateSolutionMaintenance("Sample", "hash1", "hash2", false));
            // A mismatch date set just now still lets the solution validate.
            Assert.True(facade.UpdateSolutionMismatchDate("Sample", true));
            Assert.True(facade.ValidateSolution("Sample"));
            // Updating the config hash also clears MismatchDate, which the read below expects to
            // be empty; hash3 replaces hash2.
            Assert.True(facade.UpdateSolutionConfigHash("Sample", "hash3"));
            IBusinessEntity sample = solutions.SearchEntity("Sample").Data;
            Assert.Equal(("Sample site", "127.0.0.1", "hash3", "editor1", "1", ""), (S(sample, "Description"), S(sample, "IPAddress"), S(sample, "ConfigHash"), S(sample, "LastEditor"), S(sample, "InEditMode"), S(sample, "MismatchDate")));

            // A mismatch older than 14 days makes the solution invalid.
            sample.Property("MismatchDate").Value = DateTime.Now.AddDays(-15);
            // The aged date is written through UpdateEntity, so ValidateSolution reads it from the
            // stored row.
            Assert.True(solutions.UpdateEntity(sample));
            Assert.False(facade.ValidateSolution("Sample"));

            Guid second = (Guid)solutions.SearchEntity("Second").Data.KeyProperty.Value;
            Guid instance = Guid.NewGuid(), partner = Guid.NewGuid();
            // Deployment stores the template on Second and, with 0, makes it inactive. Sample and
            // Second then both belong to the template, hence the count of 2.
            Assert.True(facade.UpdateSolutionDeployment(second.ToString(), partner.ToString(), Template, "h", 0));
            Assert.Equal((Template, "0"), (S(solutions.RetrieveEntity(second).Data, "TemplateID"), S(solutions.RetrieveEntity(second).Data, "Active")));
            Assert.Equal(2, facade.GetTemplateSolutions(Template, false).Count);
            Assert.Single(facade.GetPartnerSolutions(partner));
            // Second counts as expired for the partner until MarkForDeletion. After that the plain
            // partner lookup drops it, while the overload with the template and true still returns
            // it.
            Assert.Single(solutions.SearchExpired(partner));
            Assert.True(solutions.MarkForDeletion("Second"));
            Assert.Empty(solutions.SearchExpired(partner));
            Assert.Equal((0, 1), (facade.GetPartnerSolutions(partner).Count, facade.GetPartnerSolutions(partner, Template, true).Count));
            // The edit lock can still be taken on a solution marked for deletion.
            Assert.True(facade.UpdateSolutionLastEditor("Second", "editor2", true));
            // Delinking removes the users of Second, so a search by that solution finds none.
            new SilverUserController(facade).DelinkSolutionsUsers("Second");
            Assert.Empty(new SilverUserController(facade).SearchBySolution("Second"));

            // The domain row is created with solution key, domain type, name and instance, and the
            // search filters on the same four values.
            Assert.True(new SilverSolutionDomainController(facade).CreateEntity(second, "OData", "Shop", instance, "127.0.0.1"));
            Assert.Single(new SilverSolutionDomainController(facade).SearchEntities("Second", "OData", "Shop", instance));
            // The partner link row is seeded with its key, solution and partner. It must then be
            // found by the controller search and by the facade lookup, which takes both keys as
            // text.
            store.Seed(new SilverSolutionPartnerController(facade), ("SilverSolutionPartnerID", Guid.NewGuid()), ("SolutionID", second), ("PartnerID", partner));
            Assert.NotNull(new SilverSolutionPartnerController(facade).SearchEntity(second, partner));
            Assert.NotNull(facade.GetSilverSolutionPartner(partner.ToString(), second.ToString()));

            // The backup row must keep the solution file bytes and get a BackupDate filled in by
            // the facade.
            facade.CreateSilverSolutionBackup(second.ToString(), Guid.Empty.ToString(), "Second.xml", new byte[] { 1, 2 }, "b.xml", new byte[] { 3 }, "c.xml", new byte[] { 4 });
            IBusinessEntity backup = store.Rows("SilverSolutionBackup").Single();
            Assert.Equal(new byte[] { 1, 2 }, backup.Property("SolutionFile").Value);
            Assert.IsType<DateTime>(backup.Property("BackupDate").Value);
            // The transfer row stores the solution by name.
            facade.CreateSilverSolutionTransfer("Second", Guid.NewGuid(), Guid.NewGuid(), DateTime.Today, true);
            Assert.Equal("Second", S(store.Rows("SilverSolutionTransfer").Single(), "Solution"));
        }

        [Fact]
        public void J21_TemplateAdministration()
        {
            using CentralStore store = new CentralStore();
            AccessControllerNewFacade facade = store.Facade;
            SilverTemplateController templates = new SilverTemplateController(facade);
            // The hash is set through the facade by template key and must be readable as
            // ConfigHash through the template controller.
            Assert.True(facade.UpdateTemplateHash(Template, "th"));
            // This key is the template's employee user type. The solution defaults checked at the
            // end of the test come from it.
            Assert.True(templates.UpdateDefaultUserType("Sample", Guid.Parse("f3a8c9d9-b744-4022-998e-3d1971eb53c0")));
            Assert.Equal("th", S(templates.RetrieveEntity(Guid.Parse(Template)).Data, "ConfigHash"));
            // A second template makes the list with both filters null return 2.
            Assert.True(templates.CreateEntity(Guid.Empty, "Second", "Second template", Guid.NewGuid(), null, "x"));
            Assert.Equal(2, facade.GetSilverTemplates(null, null).Count);

            Assert.True(new SilverTemplateLanguageController(facade).CreateEntity(Guid.Parse(Template), Guid.NewGuid(), true));
            Assert.Single(new SilverTemplateLanguageController(facade).SearchEntities(Guid.Parse(Template)));
            // The backup file is stored under the template key and found again by it.
            Assert.True(new SilverTemplateBackupController(facade).MakeBackup(Guid.Parse(Template), "Sample.zip", new byte[] { 7 }));
            Assert.Single(new SilverTemplateBackupController(facade).SearchEntities(Guid.Parse(Template)));

            SilverTemplatePriceController prices = new SilverTemplatePriceController(facade);
            // Two prices are seeded for the template, one active and one not. The search with true
            // as the last filter returns only the active one, while the search by template alone
            // returns both.
            store.Seed(prices, ("TemplatePriceID", Guid.NewGuid()), ("TemplateID", Guid.Parse(Template)), ("PricePerMonth", 9.5), ("Active", 1));
            store.Seed(prices, ("TemplatePriceID", Guid.NewGuid()), ("TemplateID", Guid.Parse(Template)), ("PricePerMonth", 12.0), ("Active", 0));
            // The proxy gives typed values, so PricePerMonth compares as a double and the stored
            // Active of 1 reads as true.
            SilverTemplatePriceProxy price = new SilverTemplatePriceProxy(Assert.Single(prices.SearchEntities(Guid.Parse(Template), null, null, null, true)));
            Assert.Equal((9.5, true), (price.PricePerMonth, price.Active));
            Assert.Equal(2, prices.SearchEntities(Guid.Parse(Template)).Count);

            // The solution defaults come from the template's default user type.
            SolutionDefaultProxy defaults = new SolutionDefaultProxy(new SolutionDefaultController(facade).SearchEntity("Sample"));
            Assert.Equal((Guid.Parse(Employees), Staff, Basic), (defaults.InternalAccessControllerID, defaults.DefaultUserGroupID, defaults.DefaultUserLevelID));
            // MinPasswordLength is read as an int through the solution proxy.
            Assert.Equal(8, new SilverSolutionProxy(new SilverSolutionController(facade).SearchEntity("Sample")).MinPasswordLength);
        }

        [Fact]
        public void UserNamesAreUniquePerSolution()
        {
            using CentralStore store = new CentralStore();
            // A second user with the same name in the same solution is refused with a message,
            // even with a different email.
            store.Facade.CreateSilverUser("alice", "pw", "a@example.com", 0, "Sample", 30);
            store.Facade.CreateSilverUser("alice", "pw", "b@example.com", 0, "Sample", 30);
            Assert.Contains("Data already exists: User name", store.Messages);
            // Creating a solution under an existing name fails the same way.
            store.Facade.CreateSilverSolution("Sample", "");
            Assert.Contains("Data already exists: Solution name", store.Messages);
            store.Facade.CreateSilverSolution("Second", "");
            // The same user name in another solution is allowed. Messages is empty here, so it
            // holds only the latest call's errors, not the earlier ones.
            store.Facade.CreateSilverUser("alice", "pw", "c@example.com", 0, "Second", 30);
            Assert.Equal("", store.Messages);
            Assert.Equal(2, store.Rows("SilverUser").Count(u => S(u, "UserName") == "alice"));
        }

        [Fact]
        public void WrongOldPasswordOrUnknownUserChangesNothing()
        {
            using CentralStore store = new CentralStore();
            AccessControllerNewFacade facade = store.Facade;
            facade.CreateSilverUser("alice", "pw", "alice@example.com", 0, "Sample", 30);
            // A wrong old password gives false and leaves the stored password as it was.
            Assert.False(facade.ChangePassword("alice", "wrong", "pw2", store.Sample.Solution));
            Assert.Equal("pw", S(store.User("alice"), "Password"));
            // The lookup by name is scoped to the solution, so the user is not found in Second.
            // The out reset stays Guid.Empty, and Messages states the reason.
            Assert.False(facade.ResetUserPasswordByName("alice", "Second", "127.0.0.1", out Guid reset, out _, out _, out _, out _));
            Assert.Equal((Guid.Empty, "Can not find user alice in solution Second"), (reset, store.Messages));
            // An unknown email, user ID or user name gives false or an empty key instead of an
            // exception.
            Assert.False(facade.ResetUserPasswordByEmail("nobody@example.com", "Sample", "", "127.0.0.1", out _, out _, out _, out _, out _));
            Assert.False(facade.UpdateUserPassword(Guid.NewGuid(), "x"));
            Assert.Equal("", facade.ChangeUserGenerateUserKey("Sample", "nobody"));
            Assert.False(new SilverUserController(facade).ResetPassword(Guid.NewGuid(), out _));
        }

        [Fact]
        public void UnknownSolutionIsNotValidAndNotFound()
        {
            using CentralStore store = new CentralStore();
            // An unknown solution name gives false from validate and update calls, and an unknown
            // key gives null from RetrieveEntity, all without an exception.
            Assert.False(store.Facade.ValidateSolution("Nope"));
            Assert.False(store.Facade.UpdateSolutionMismatchDate("Nope", true));
            Assert.False(store.Facade.UpdateSolutionLastEditor("Nope", "editor", true));
            Assert.Null(new SilverSolutionController(store.Facade).RetrieveEntity(Guid.NewGuid()));
        }
    }
}
