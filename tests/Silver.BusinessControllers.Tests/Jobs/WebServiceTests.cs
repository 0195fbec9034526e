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
        private const string Password = "pw-ann-1";

        private AppFolder app;
        private WebApplication service;
        private XmlDocument remoteDocument;
        private AccessControllerCache remoteCache;
        private Guid annID;

        public async Task InitializeAsync()
        {
            app = new AppFolder();
            service = SilverServiceProgram.Build(new[] { "--urls", "http://127.0.0.1:0", "--AppFolder", app.Directory });
            await service.StartAsync();

            AccessControllerNewFacade local = new AccessControllerNewFacade(new AccessControllerCache(new SilverApplicationConfiguration(app.ApplicationDocument, app.Directory), app.Directory), app.ApplicationDocument, app.Directory);
            local.CreateSilverUser("ann", Password, "ann@example.com", 0, "Sample", 30);
            using (var c = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(app.DataDirectory, "central.db"))) { c.Open(); var cmd = c.CreateCommand(); cmd.CommandText = "UPDATE SilverUser SET Active = 1, Expired = 0"; cmd.ExecuteNonQuery(); } // TEMP until jsign
            annID = (Guid)local.GetSilverUserByUsername("ann")[0].Data.KeyProperty.Value;

            remoteDocument = app.ApplicationDocument;
            remoteDocument.DocumentElement.SetAttribute("useSilverCentralWebService", "true");
            remoteDocument.DocumentElement.SetAttribute("silverCentralWebserviceURL", service.Urls.First());
            remoteCache = new AccessControllerCache(new SilverApplicationConfiguration(remoteDocument, app.Directory), app.Directory);
        }

        public async Task DisposeAsync()
        {
            await service.StopAsync();
            await service.DisposeAsync();
            app.Dispose();
        }

        private AccessControllerNewFacade Remote(SilverUserSession session = null)
        {
            return session == null ? new AccessControllerNewFacade(remoteCache, remoteDocument, app.Directory) : new AccessControllerNewFacade(remoteCache, remoteDocument, app.Directory, session);
        }

        private SilverUserSession SignIn()
        {
            AccessControllerNewFacade facade = Remote();
            SilverUserSession session = facade.GetUserCredentials("ann", Password, "127.0.0.1", "xunit", "http://127.0.0.1");
            Assert.True(session != null, string.Join("; ", facade.Errors.Select(e => e.Message)));
            return session;
        }

        private static string Messages(AccessControllerNewFacade facade)
        {
            return string.Join("; ", facade.Errors.Select(e => e.Message));
        }

        [Fact]
        public void SignInRemotelyGivesTheUsersSessionWithTheServicesToken()
        {
            SilverUserSession session = SignIn();
            Assert.Equal(annID, session.CurrentUser);
            Assert.NotEmpty(session.UserManagementWebServiceToken.SessionToken);
            Assert.True(Remote(session).Authenticate(session, true));
        }
    }
}
