using Silver.BusinessControllers.Tests.Controllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// The shipped application folder in local mode (useSilverCentralWebService="false"): a page's
    /// facade over the AccessControllerCache of the sample solution, whose central store is
    /// App_Data/central.db.
    /// </summary>
    public sealed class CentralStore : IDisposable
    {
        public CentralStore()
        {
            Sample = new SampleSolution();
            Facade = Sample.Facade();
        }

        public SampleSolution Sample { get; }

        public AccessControllerNewFacade Facade { get; }

        /// <summary>
        /// A new user of the solution (password "pw"), signed in: the session a page holds.
        /// </summary>
        public SilverUserSession SignIn(string userName, string solution = "Sample")
        {
            Facade.CreateSilverUser(userName, "pw", userName + "@example.com", 0, solution, 30);
            return Facade.GetUserCredentials(userName, "pw", "127.0.0.1", "Mozilla/5.0", "http://127.0.0.1") ?? throw new InvalidOperationException(Messages);
        }

        /// <summary>
        /// The facade of a page of the signed-in user.
        /// </summary>
        public AccessControllerNewFacade FacadeOf(SilverUserSession session)
        {
            return Sample.Facade(session);
        }

        public IBusinessEntity User(string userName)
        {
            return new SilverUserController(Facade).SearchByUsername(userName)?.Data;
        }

        /// <summary>
        /// The rows of a central controller's table.
        /// </summary>
        public List<IBusinessEntity> Rows(string controller)
        {
            return Facade.SearchEntities(Facade.GetSilverController(controller), 0, 100).Select(e => e.Data).ToList();
        }

        /// <summary>
        /// A row stored through a central controller's own create, as an administration page does.
        /// </summary>
        public void Seed(SilverCentralController controller, params (string Name, object Value)[] values)
        {
            IBusinessEntity entity = controller.InstantiateEntity(true);
            foreach ((string name, object value) in values) entity.Property(name).Value = value;
            Assert.True(controller.CreateEntity(entity), string.Join("; ", controller.Errors.Select(e => e.Message)));
        }

        public string Messages
        {
            get { return string.Join("; ", Facade.Errors.Select(e => e.Message)); }
        }

        public void Dispose()
        {
            Sample.Dispose();
        }
    }
}
