using System.Xml;
using Silver.Cache;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// What a ValueEvaluator evaluates against: the business entity whose properties expressions
    /// name (none for a controller-level context), the session's security properties, the
    /// solution whose domains basement calls run on, the domain and identifier a call runs on when
    /// it names none, and the caches that keep basement-call results.
    /// </summary>
    public class ValueEvaluatorContext
    {
        private SilverSolutionConfiguration solutionConfiguration;

        /// <summary>
        /// The entity's context: its session, settings, solution and caches; calls default to its
        /// main base entity's domain and identifier.
        /// </summary>
        public ValueEvaluatorContext(IBusinessEntity businessEntity)
        {
            BusinessEntity = businessEntity;
            if (businessEntity == null) return;
            SettingsDocument = businessEntity.SettingsDocument;
            SolutionName = businessEntity.Configuration != null ? businessEntity.Configuration.SolutionName : "";
            solutionConfiguration = businessEntity.SolutionConfiguration;
            SecurityProperties = businessEntity.SessionSecurityProperties ?? (businessEntity.UserSessionProxy != null ? businessEntity.UserSessionProxy.SecurityProperties : null);
            PersistentBasementCallCache = businessEntity.UserSessionProxy;
            EntityBasementCallCache = businessEntity.EntityBasementCallCache;
            GlobalBasementCallCache = businessEntity.GlobalBasementCallCache ?? EntityBasementCallCache;
            IBaseEntity mainEntity = businessEntity.BaseEntities.Main;
            BaseEntityConfiguration main = mainEntity != null && mainEntity.Configuration != null ? mainEntity.Configuration.BaseEntity : null;
            if (main != null)
            {
                Domain = main.Domain;
                Identifier = main.DomainIdentifier;
            }
        }

        public ValueEvaluatorContext(XmlDocument settingsDocument, string solutionName, string domain, string identifier, BusinessEntityProperties securityProperties, IUserAccessTokenProvider userAccessTokenProvider, SilverDataObjectCacheController dataObjectCacheController)
        {
            SettingsDocument = settingsDocument;
            SolutionName = solutionName ?? "";
            Domain = domain ?? "";
            Identifier = identifier ?? "";
            SecurityProperties = securityProperties;
        }

        /// <summary>
        /// The session proxy gives the security properties, the access tokens and the session's
        /// persistent basement-call results.
        /// </summary>
        public ValueEvaluatorContext(XmlDocument settingsDocument, string solutionName, string domain, string identifier, ISilverUserSessionProxy userSessionProxy, SilverDataObjectCacheController dataObjectCacheController)
            : this(settingsDocument, solutionName, domain, identifier, userSessionProxy != null ? userSessionProxy.SecurityProperties : null, userSessionProxy, dataObjectCacheController)
        {
            PersistentBasementCallCache = userSessionProxy;
        }

        public IBusinessEntity BusinessEntity { get; set; }

        public XmlDocument SettingsDocument { get; }

        public string SolutionName { get; } = "";

        /// <summary>
        /// The domain and identifier of a basement call that names neither.
        /// </summary>
        public string Domain { get; } = "";

        public string Identifier { get; } = "";

        public BusinessEntityProperties SecurityProperties { get; set; }

        /// <summary>
        /// Where a named call that reads nothing of the entity keeps its result for the session;
        /// null when there is no session.
        /// </summary>
        public IPersistentBasementCallCache PersistentBasementCallCache { get; set; }

        /// <summary>
        /// Results of calls that read the entity's properties (cleared when the entity is
        /// refreshed).
        /// </summary>
        public SilverBasementCallCache EntityBasementCallCache { get; set; }

        /// <summary>
        /// Results of calls that read nothing of the entity; a context without an entity keeps
        /// its own.
        /// </summary>
        public SilverBasementCallCache GlobalBasementCallCache { get; set; } = new SilverBasementCallCache();

        /// <summary>
        /// The entity's solution, else the Solution element of the settings (application)
        /// document named SolutionName, else that solution of the application the host loaded;
        /// null when none is there.
        /// </summary>
        public SilverSolutionConfiguration SolutionConfiguration
        {
            get
            {
                if (solutionConfiguration == null && SettingsDocument != null)
                {
                    XmlNode node = ConfigXml.Named(SettingsDocument, "Solution", SolutionName);
                    if (node != null) solutionConfiguration = new SilverSolutionConfiguration(node, "");
                }
                SilverApplicationConfiguration application = SilverApplicationConfiguration.StaticApplicationConfiguration;
                if (solutionConfiguration == null && application != null) solutionConfiguration = application.Solutions.Find(s => s.Name == SolutionName);
                return solutionConfiguration;
            }
            set { solutionConfiguration = value; }
        }
    }
}
