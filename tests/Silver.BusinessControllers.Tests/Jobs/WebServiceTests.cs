/*
 * Tests the remote jobs. For every test the Silver service is started over a fresh AppFolder, and
 * a local facade puts user ann directly into the central store. A second application document,
 * flagged for the central web service and carrying the service's address, provides the remote
 * cache and facades that reach the store over HTTP. Tests sign ann in remotely and drive either
 * the facade or an AccessControllerWebServiceFacade built from the session's service token. They
 * then check results through the replies, or through Local() or app.Rows reading the central store
 * directly. DisposeAsync stops the service before the folder is removed.
 */
using System.Data;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;
using Silver.Service;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// The remote jobs: the Silver web service (service/) started in process on a free loopback
    /// port over a copy of the application folder, and the library's client side in remote mode
    /// (useSilverCentralWebService with the service's address) calling it.
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class WebServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// Ann's password, used both when she is created and when SignIn signs her in, and reused
        /// for the partner user pat.
        /// </summary>
        private const string Password = "pw-ann-1";

        /// <summary>
        /// Per-test state set up by InitializeAsync: the folder copy, the running service, the
        /// remote-mode document with its cache, and ann's key as stored locally.
        /// </summary>
        private AppFolder app;
        private WebApplication service;
        private XmlDocument remoteDocument;
        private AccessControllerCache remoteCache;
        private Guid annID;

        /// <summary>
        /// Order matters: the service must be running before its bound address can be written into
        /// the remote document, and ann must exist before any remote sign-in.
        /// </summary>
        public async Task InitializeAsync()
        {
            app = new AppFolder();
            // Port 0 gives a free port, and --AppFolder points the service at this test's folder
            // copy, so the service and Local() share one central store.
            service = SilverServiceProgram.Build(new[] { "--urls", "http://127.0.0.1:0", "--AppFolder", app.Directory });
            await service.StartAsync();

            AccessControllerNewFacade local = Local();
            local.CreateSilverUser("ann", Password, "ann@example.com", 0, "Sample", 30);
            // Ann's key is read from the local store so that remote sessions and records can be
            // compared against it.
            annID = (Guid)local.GetSilverUserByUsername("ann")[0].Data.KeyProperty.Value;

            remoteDocument = app.ApplicationDocument;
            remoteDocument.DocumentElement.SetAttribute("useSilverCentralWebService", "true");
            // The address comes from service.Urls, which is only known after StartAsync.
            remoteDocument.DocumentElement.SetAttribute("silverCentralWebserviceURL", service.Urls.First());
            remoteCache = new AccessControllerCache(new SilverApplicationConfiguration(remoteDocument, app.Directory), app.Directory);
        }

        public async Task DisposeAsync()
        {
            // The service is stopped and disposed before the folder it reads is deleted.
            await service.StopAsync();
            await service.DisposeAsync();
            app.Dispose();
        }

        /// <summary>
        /// A facade on the service's own central store (this machine's database).
        /// </summary>
        private AccessControllerNewFacade Local()
        {
            return new AccessControllerNewFacade(new AccessControllerCache(new SilverApplicationConfiguration(app.ApplicationDocument, app.Directory), app.Directory), app.ApplicationDocument, app.Directory);
        }

        /// <summary>
        /// Without a session the facade serves sign-in calls; with one it acts under that signed-in
        /// session.
        /// </summary>
        private AccessControllerNewFacade Remote(SilverUserSession session = null)
        {
            return session == null ? new AccessControllerNewFacade(remoteCache, remoteDocument, app.Directory) : new AccessControllerNewFacade(remoteCache, remoteDocument, app.Directory, session);
        }

        /// <summary>
        /// Signs ann in through the service; if that fails, the facade's errors become the assert
        /// message.
        /// </summary>
        private SilverUserSession SignIn()
        {
            AccessControllerNewFacade facade = Remote();
            SilverUserSession session = facade.GetUserCredentials("ann", Password, "127.0.0.1", "xunit", "http://127.0.0.1");
            Assert.True(session != null, Messages(facade));
            return session;
        }

        /// <summary>
        /// Joins all facade error messages with "; " for use as assert messages and for substring
        /// checks.
        /// </summary>
        private static string Messages(AccessControllerNewFacade facade)
        {
            return string.Join("; ", facade.Errors.Select(e => e.Message));
        }

        [Fact]
        public void SignInRemotelyGivesTheUsersSessionWithTheServicesToken()
        {
            // The remote session belongs to ann's locally stored key, carries a session token
            // issued by the service, and passes Authenticate.
            SilverUserSession session = SignIn();
            Assert.Equal(annID, session.CurrentUser);
            Assert.NotEmpty(session.UserManagementWebServiceToken.SessionToken);
            Assert.True(Remote(session).Authenticate(session, true));
        }

        [Fact]
        public void TheFacadeCreatesRetrievesUpdatesSearchesAndDeletesCentralRecordsRemotely()
        {
            // Round trip of one message record: create, retrieve, update, search, delete, each
            // done remotely.
            AccessControllerNewFacade facade = Remote(SignIn());
            SilverBusinessController messages = facade.GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGE);
            // The caller sets the key itself, and CreateEntity keeps it, as the following asserts
            // show.
            IBusinessEntity message = messages.InstantiateBusinessEntity(messages.MainBusinessEntity.Configuration.Base, true);
            Guid id = Guid.NewGuid();
            message.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MESSAGEID).Value = id;
            message.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SUBJECT).Value = "Hello";
            Assert.True(facade.CreateEntity(messages, message), Messages(facade));
            Assert.Equal(id, message.KeyProperty.Value);

            // A fresh controller is used so that the retrieve really reads the record from the
            // service.
            messages = facade.GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGE);
            Assert.True(facade.RetrieveEntity(messages, id, EditModes.Update), Messages(facade));
            Assert.Equal("Hello", messages.MainBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SUBJECT).Value);
            messages.MainBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SUBJECT).Value = "Hello again";
            Assert.True(facade.UpdateEntity(messages, false, false), Messages(facade));

            // MakeSearchEntity returns the search entity, whose subject filter is set to the
            // updated text; finding exactly one record proves the update reached the store.
            messages.MainBusinessEntity.MakeSearchEntity().Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SUBJECT).Value = "Hello again";
            SilverBusinessEntityList found = facade.SearchEntities(messages, 0, 10);
            Assert.True(found.Count == 1, Messages(facade));
            Assert.Equal(id, found[0].Data.KeyProperty.Value);

            // The found record becomes the main entity so DeleteEntity knows which record to
            // remove.
            messages.MainBusinessEntity.Data = found[0].Data;
            Assert.True(facade.DeleteEntity(messages), Messages(facade));
            // A fresh unfiltered search afterwards finds no message at all.
            messages.MainBusinessEntity.MakeSearchEntity();
            Assert.Empty(facade.SearchEntities(messages, 0, 10));
            // The service logs each call in SilverWebserviceLog. Ordered by operation name, this
            // controller's rows are one create, one delete, one retrieve, two searches and one
            // update.
            Assert.Equal(new object[] { "Create", "Delete", "Retrieve", "Search", "Search", "Update" },
                app.Rows("central", "SELECT BusinessController, Operation FROM SilverWebserviceLog ORDER BY Operation").Where(r => messages.Name.Equals(r[0])).Select(r => r[1]));
        }

        [Fact]
        public void LookUpRetrieveSetReadsTheCentralLookUpRemotely()
        {
            AccessControllerNewFacade facade = Remote(SignIn());
            // Filters on Description only, with no operator set, and gets one table named after
            // the look-up holding a single row of id and description.
            DataSet set = facade.LookUpRetrieveSet(new LookUpConfiguration(remoteCache.GetLookUpNode("SilverUserTypes")), new SilverLookUpFilters { new SilverLookUpFilter { PropertyName = "Description", PropertyValue = "Employee" } });
            DataTable table = Assert.Single(set.Tables.Cast<DataTable>());
            Assert.Equal("SilverUserTypes", table.TableName);
            Assert.Equal(new object[] { "f3a8c9d9-b744-4022-998e-3d1971eb53c0", "Employee" }, Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
        }

        [Fact]
        public void CreateUserAndExpireUserRunOnTheCentralStore()
        {
            AccessControllerNewFacade facade = Remote(SignIn());
            // The same id the look-up test reads back for Employee.
            Guid userType = Guid.Parse("f3a8c9d9-b744-4022-998e-3d1971eb53c0");
            // CreateUser returns the new user's id and a non-empty second identifier through its
            // out parameters.
            Assert.True(facade.CreateUser(Guid.Empty, "Sample", "bob", "pw-bob-1", "bob@example.com", userType, DateTime.Today.AddYears(1), "", out Guid bobID, out string bobHID), Messages(facade));
            Assert.NotEqual(Guid.Empty, bobID);
            Assert.NotEmpty(bobHID);

            // Expires bob as of yesterday, then reads him back through a user controller on the
            // remote facade to check both the type and the expiry date stored.
            Assert.True(facade.ExpireUser(bobID, DateTime.Today.AddDays(-1)), Messages(facade));
            SilverBusinessEntity bob = new SilverUserController(facade).RetrieveEntity(bobID);
            Assert.Equal(userType, bob.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID).Value);
            Assert.Equal(DateTime.Today.AddDays(-1), bob.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRATIONDATE).Value);
        }

        [Fact]
        public void RegisterDomainsRecordsTheSolutionsDomainsCentrally()
        {
            // Counts the unregistered domains first. After the first registration none remain, and
            // a second registration with a fresh DomainRegistration still succeeds. Searching the
            // solution domains by the fixed solution id then yields the first count, so the repeat
            // added no duplicates.
            AccessControllerNewFacade facade = Remote(SignIn());
            DomainRegistration registration = new DomainRegistration(new SilverApplicationConfiguration(remoteDocument, app.Directory).Solutions);
            int domains = registration.GetUnregisteredDomains("Sample").Count;
            Assert.True(facade.RegisterDomains(registration, "Sample"), Messages(facade));
            Assert.Empty(registration.GetUnregisteredDomains("Sample"));
            Assert.True(facade.RegisterDomains(new DomainRegistration(new SilverApplicationConfiguration(remoteDocument, app.Directory).Solutions), "Sample"), Messages(facade));
            SilverBusinessController solutionDomains = facade.GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONDOMAIN);
            solutionDomains.MainBusinessEntity.MakeSearchEntity().Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONID).Value = Guid.Parse("de7fc6a3-e71d-4c73-9588-998d67bf38a2");
            Assert.Equal(domains, facade.SearchEntities(solutionDomains, 0, 100).Count);
        }

        [Fact]
        public void ResetUserPasswordRunsOnTheCentralStore()
        {
            AccessControllerNewFacade facade = Remote(SignIn());
            // Resetting by email returns the reset Guid together with the user id, user name and
            // solution, each one encrypted.
            Assert.True(facade.ResetUserPasswordByEmail("ann@example.com", "Sample", "", "127.0.0.1", out Guid reset, out string userID, out string userName, out string email, out string solution), Messages(facade));
            // The key is derived from the reset Guid, and decrypting the three values with it
            // gives ann's id, name and solution.
            string key = SecurityUtils.GenerateKey(reset, 1);
            Assert.Equal(new[] { annID.ToString(), "ann", "Sample" }, new[] { userID, userName, solution }.Select(v => new Decryptor(key).Decrypt(v)));
        }

        [Fact]
        public void ResetProfilePasswordRunsOnTheCentralStore()
        {
            // The profile is created locally, and the client then resets it remotely using the
            // signed-in session's service token.
            Guid profileID = Guid.NewGuid();
            Assert.True(new SilverProfileController(Local()).CreateEntity(profileID, "pro@example.com", "pw-pro-1", "pro"));
            AccessControllerWebServiceFacade client = new AccessControllerWebServiceFacade(SignIn().UserManagementWebServiceToken);
            Assert.True(client.ResetProfilePasswordByEmail("pro@example.com", out Guid reset), string.Join("; ", client.Errors.Select(e => e.Message)));
            // The returned reset Guid matches the one stored on the profile, and an unknown email
            // makes the call return false.
            Assert.Equal(reset, new SilverProfileController(Local()).RetrieveEntity(profileID).Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORDRESET).Value);
            Assert.False(client.ResetProfilePasswordByEmail("nobody@example.com", out _));
        }

        [Fact]
        public void TheServicesRefusalsReachTheCaller()
        {
            AccessControllerNewFacade facade = Remote();
            // A wrong password gives a null session, and the service's refusal text reaches the
            // facade's errors.
            Assert.Null(facade.GetUserCredentials("ann", "wrong", "127.0.0.1", "xunit", "http://127.0.0.1"));
            Assert.Contains("Wrong username or password", Messages(facade));

            AccessControllerNewFacade local = Local();
            local.CreateSilverUser("pat", Password, "pat@example.com", 0, "Silver", 30);
            // Makes pat a partner with a random id; pat has no editor license, so both partner
            // sign-ins below are refused.
            Assert.True(local.MakePartnerByUserName("pat", Guid.NewGuid().ToString(), "Silver"), Messages(local));
            Assert.Null(facade.GetPartnerCredentials("pat", Password, "127.0.0.1", "xunit"));
            // Equal rather than Contains on the same facade shows that each call starts with a
            // fresh error list, since the wrong-password error is gone.
            Assert.Equal("Partner has no valid editor license.", Messages(facade));
            Guid partnerID = (Guid)new SilverUserController(local).SearchByUsername("pat").Data.KeyProperty.Value;
            Assert.Null(facade.GetPartnerCredentialsByUserLog(partnerID, Guid.NewGuid(), "127.0.0.1", "xunit", "http://127.0.0.1"));
            Assert.Equal("Partner has no valid editor license.", Messages(facade));

            SilverUserSession session = SignIn();
            AccessControllerWebServiceFacade client = new AccessControllerWebServiceFacade(session.UserManagementWebServiceToken);
            // A random key for a controller name the service does not know; the refusal names that
            // controller.
            BusinessEntityProperty key = new BusinessEntityProperty(new BusinessEntityPropertyMapping { PropertyName = "ID", DataType = "guid" }) { Value = Guid.NewGuid() };
            Assert.False(client.RetrieveEntity("NoSuchController", "NoSuchEntity", key, new List<BusinessEntityProperty>()));
            Assert.Contains("Unknown controller 'NoSuchController'", string.Join("; ", client.Errors.Select(e => e.Message)));

            // Replacing the session token with a random Guid makes Authenticate fail and the
            // search come back empty. The error gives only the token refusal and says nothing
            // about MainList.
            session.UserManagementWebServiceToken.SessionToken = Guid.NewGuid().ToString();
            facade = Remote(session);
            Assert.False(facade.Authenticate());
            SilverBusinessController users = facade.GetSilverUserController();
            users.MainBusinessEntity.MakeSearchEntity();
            Assert.Empty(facade.SearchEntities(users, 0, 10));
            Assert.Contains("session token is not valid", Messages(facade));
            Assert.DoesNotContain("MainList", Messages(facade));
        }

        [Theory]
        [InlineData("anonymous")]
        [InlineData("userID")]
        [InlineData("email")]
        public void TheOtherSignInsRunThroughTheService(string kind)
        {
            // Ann's password reset value, read locally, is the second credential for the user-id
            // and email sign-ins.
            Guid reset = (Guid)Local().GetSilverUserByUsername("ann")[0].Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESET).Value;
            AccessControllerNewFacade facade = Remote();
            SilverUserSession session = kind == "anonymous" ? facade.GetAnonymousCredentials("127.0.0.1", "xunit", "http://127.0.0.1")
                : kind == "userID" ? facade.GetUserCredentialsByUserID(annID, reset, "127.0.0.1", "xunit", "http://127.0.0.1")
                : facade.GetUserCredentialsByEmail("ann@example.com", reset, "127.0.0.1", "xunit", "http://127.0.0.1");
            Assert.True(session != null, Messages(facade));
            // An anonymous sign-in yields ANONYMOUS_USER, and the other two yield ann's key.
            Assert.Equal(kind == "anonymous" ? SilverUserSession.ANONYMOUS_USER : annID, session.CurrentUser);
            Assert.True(Remote(session).Authenticate(session, false));
        }

        [Fact]
        public void ASolutionsControllerServesTheClientBaseUnderTheSession()
        {
            // With Solution set to Sample, the service serves that solution's controllers to this
            // client.
            SilverUserSession session = SignIn();
            SilverWebServiceToken token = session.UserManagementWebServiceToken;
            token.Solution = "Sample";
            AccessControllerWebServiceFacade client = new AccessControllerWebServiceFacade(token);
            SilverApplicationConfiguration configuration = new SilverApplicationConfiguration(remoteDocument, app.Directory);
            // The Customer controller is built locally from Sample.xml with no session and only
            // gives the entity structure, while the data calls go through the token client.
            SilverBusinessController customers = new SilverBusinessControllerCache(app.Directory).Controller("Customer", app.ConfigurationDocument("Sample.xml"), remoteDocument, session.GetSecurityProperties(),
                new SilverTranslationsCache(remoteDocument.DocumentElement.GetAttribute("silverTranslationsConnectionString")), configuration.Solutions.Single(s => s.Name == "Sample"), remoteCache, null);
            IBusinessEntity customer = customers.InstantiateBusinessEntity(customers.MainBusinessEntity.Configuration.Base, true);
            customers.MainBusinessEntity.Data = customer;
            customer.Property("Name").Value = "Ann";
            customer.Property("Email").Value = "ann@example.com";
            // CreateEntity fills a Guid key into the customer.
            Assert.True(client.CreateEntity(customers), string.Join("; ", client.Errors.Select(e => e.Message)));
            object key = Assert.IsType<Guid>(customer.KeyProperty.Value);

            SilverBusinessEntityList list = customers.InstantiateSilverBusinessEntityList(customers.MainList.Configuration);
            customers.MainBusinessEntity.MakeSearchEntity().Data.Property("Name").Value = "Ann";
            // A search on Name "Ann" returns exactly the customer just created.
            Assert.True(client.GetEntities(list, customers, 0, 10), string.Join("; ", client.Errors.Select(e => e.Message)));
            Assert.Equal(key, Assert.Single(list).Data.KeyProperty.Value);

            BusinessEntityProperty missing = new BusinessEntityProperty(new BusinessEntityPropertyMapping { PropertyName = "CustomerID", DataType = "guid" }) { Value = Guid.NewGuid() };
            // Retrieving a random CustomerID returns false.
            Assert.False(client.RetrieveEntity("Customer", "Customer", missing, new List<BusinessEntityProperty>()));

            // An anonymous token for Sample can list the same customer too.
            SilverWebServiceToken anonymous = Remote().GetAnonymousCredentials("127.0.0.1", "xunit", "http://127.0.0.1").UserManagementWebServiceToken;
            anonymous.Solution = "Sample";
            client = new AccessControllerWebServiceFacade(anonymous);
            list = customers.InstantiateSilverBusinessEntityList(customers.MainList.Configuration);
            Assert.True(client.GetEntities(list, customers, 0, 10), string.Join("; ", client.Errors.Select(e => e.Message)));
            Assert.Equal(key, Assert.Single(list).Data.KeyProperty.Value);
        }
    }
}
