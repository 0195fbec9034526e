using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.Controllers
{
    /// <summary>
    /// The shipped application folder with its sample solution, and its controllers made the way
    /// the host makes them: through SilverBusinessControllerCache.
    /// </summary>
    public sealed class SampleSolution : IDisposable
    {
        public SampleSolution()
        {
            App = new AppFolder();
            ApplicationDocument = App.ApplicationDocument;
            Application = new SilverApplicationConfiguration(ApplicationDocument, App.Directory);
            SilverApplicationConfiguration.StaticApplicationConfiguration = Application;
            Solution = Application.Solutions.Single(s => s.Name == "Sample");
            AccessControllerCache = new AccessControllerCache(Application, App.Directory);
            Translations = new SilverTranslationsCache(ApplicationDocument.DocumentElement.GetAttribute("silverTranslationsConnectionString"));
            Cache = new SilverBusinessControllerCache(App.Directory);
            ConfigurationDocument = App.ConfigurationDocument(Solution.BusinessControllersConfigurationFile);
        }

        public AppFolder App { get; }
        public XmlDocument ApplicationDocument { get; }
        public SilverApplicationConfiguration Application { get; }
        public SilverSolutionConfiguration Solution { get; }
        public AccessControllerCache AccessControllerCache { get; }
        public SilverTranslationsCache Translations { get; }
        public SilverBusinessControllerCache Cache { get; }
        public XmlDocument ConfigurationDocument { get; }

        public static readonly Guid SolutionID = Guid.Parse("de7fc6a3-e71d-4c73-9588-998d67bf38a2");

        public Guid UserID { get; } = Guid.NewGuid();

        /// <summary>
        /// The session of a user of the sample solution: the security properties that sign-in
        /// gives and the controllers read (solution and user).
        /// </summary>
        public BusinessEntityProperties SecurityProperties
        {
            get
            {
                BusinessEntityProperties properties = new BusinessEntityProperties();
                properties.Add(new BusinessEntityProperty(new BusinessEntityPropertyMapping { PropertyName = AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONID, DataType = "guid" }) { Value = SolutionID });
                properties.Add(new BusinessEntityProperty(new BusinessEntityPropertyMapping { PropertyName = AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID, DataType = "guid" }) { Value = UserID });
                properties.Add(new BusinessEntityProperty(new BusinessEntityPropertyMapping { PropertyName = AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION }) { Value = "Sample" });
                return properties;
            }
        }

        public SilverBusinessController Controller(string name)
        {
            return Cache.Controller(name, ConfigurationDocument, ApplicationDocument, SecurityProperties, Translations, Solution, AccessControllerCache, null);
        }

        /// <summary>
        /// A page's facade on the solution's central store, with the signed-in user's session or none.
        /// </summary>
        public AccessControllerNewFacade Facade(SilverUserSession session = null)
        {
            return new AccessControllerNewFacade(AccessControllerCache, ApplicationDocument, App.Directory, session);
        }

        /// <summary>
        /// A new record of the controller's main entity with the given values, bound to the
        /// controller as a page binds it.
        /// </summary>
        public static IBusinessEntity New(SilverBusinessController controller, params (string Name, object Value)[] values)
        {
            IBusinessEntity entity = controller.InstantiateBusinessEntity(controller.MainBusinessEntity.Configuration.Base, true);
            controller.MainBusinessEntity.Data = entity;
            foreach ((string name, object value) in values) entity.Property(name).Value = value;
            return entity;
        }

        /// <summary>
        /// A new record (see New) stored through Create.
        /// </summary>
        public IBusinessEntity Create(SilverBusinessController controller, params (string Name, object Value)[] values)
        {
            IBusinessEntity entity = New(controller, values);
            Assert.True(controller.Create(entity), Messages(controller, entity));
            return entity;
        }

        public static string Messages(SilverBusinessController controller, IBusinessEntity entity = null)
        {
            return string.Join("; ", controller.Errors.Concat(entity?.Errors ?? new Silver.Core.Errors()).Select(e => e.Message));
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }
}
