using Silver.BusinessControllers.Tests.Controllers;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// The shipped application folder in local mode (useSilverCentralWebService="false"): a page's
    /// facade over its AccessControllerCache, whose central store is App_Data/central.db.
    /// </summary>
    public sealed class CentralStore : IDisposable
    {
        public CentralStore()
        {
            Sample = new SampleSolution();
            Facade = NewFacade();
        }

        public SampleSolution Sample { get; }

        public AccessControllerNewFacade Facade { get; }

        /// <summary>
        /// Another page's facade over the same cache (a new request).
        /// </summary>
        public AccessControllerNewFacade NewFacade()
        {
            return new AccessControllerNewFacade(Sample.AccessControllerCache, Sample.ApplicationDocument, Sample.App.Directory);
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
