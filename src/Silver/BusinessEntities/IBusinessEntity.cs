using System.Xml;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Rules.Interfaces;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// A business record: properties over one or more base entities (stored records), read and
    /// written through the business objects, with its session context and caches.
    /// </summary>
    public interface IBusinessEntity : IRuleBusinessEntity
    {
        BusinessEntityConfiguration Configuration { get; set; }

        SilverSolutionConfiguration SolutionConfiguration { get; set; }

        BusinessEntityProperties Properties { get; set; }

        /// <summary>
        /// The main base entity's fields that no property shows.
        /// </summary>
        BusinessEntityProperties SystemProperties { get; }

        /// <summary>
        /// The properties shown to the user (not hidden).
        /// </summary>
        BusinessEntityProperties UiProperties { get; }

        /// <summary>
        /// The properties a create sends: those with a value and the required ones.
        /// </summary>
        BusinessEntityProperties CreateNewProperties { get; }

        BaseEntities BaseEntities { get; }

        List<BusinessEntityRuntimeMethod> Methods { get; }

        /// <summary>
        /// The primary key property of the main base entity.
        /// </summary>
        BusinessEntityProperty KeyProperty { get; }

        string EntityIdentifier { get; }

        EditModes EditMode { get; set; }

        Errors Errors { get; }

        Errors TriggerErrors { get; }

        Errors TriggerNotifications { get; }

        BusinessEntityProperties SessionSecurityProperties { get; set; }

        XmlDocument SettingsDocument { get; set; }

        SilverBasementCallCache GlobalBasementCallCache { get; set; }

        /// <summary>
        /// Basement-call results of this entity only.
        /// </summary>
        SilverBasementCallCache EntityBasementCallCache { get; }

        SilverDataObjectCacheController DataObjectCacheController { get; set; }

        IUserAccessTokenProvider UserAccessTokenProvider { get; set; }

        ISilverUserSessionProxy UserSessionProxy { get; set; }

        IWebClientExceptionHandler WebClientExceptionHandler { get; set; }

        PrivilegedActions PrivilegedActions { get; set; }

        /// <summary>
        /// The business objects of the last fetch.
        /// </summary>
        SilverBusinessObjects BusinessObjects { get; set; }

        BusinessEntityProperty Property(string propertyName);

        BusinessEntityProperty FindBusinessEntityProperty(string propertyName);

        BusinessEntityProperty FindBusinessEntityProperty(string baseEntityName, string baseEntityPropertyName);

        void Fetch(string primaryKeyValue, SilverBusinessObjects businessObjects);

        void Fetch(string primaryKeyValue, SilverBusinessObjects businessObjects, BaseEntityProperties keyProperties, bool refresh, bool prepareLookUps);

        void EnforceSettings(bool enforceUserSettings, bool update);

        void EnforceSearchSettings(BaseEntity baseEntity);

        void EnforceSearchSettings(BaseEntity baseEntity, bool calledFromMethod);

        bool ReadPermission();

        bool CreatePermission();

        bool UpdatePermission();

        bool DeletePermission();

        bool ExecuteMethod(string methodName);

        void PreValidateMethods();

        void PrepareLookUps();

        void ConstructNavigateUrls();
    }

    /// <summary>
    /// What an entity list calls back on the controller that made it: building its entities the
    /// way the controller builds them.
    /// </summary>
    public interface IControllerMethods
    {
        SilverBusinessEntity InstantiateSilverBusinessEntity(SilverBusinessEntityConfiguration configuration);

        IBusinessEntity InstantiateBusinessEntity(BusinessEntityConfiguration businessEntityConfig, bool addNew);
    }

    /// <summary>
    /// The session as a controller sees it: its security properties, kind and language, and the
    /// tokens and basement-call results it keeps.
    /// </summary>
    public interface ISilverUserSessionProxy : IUserAccessTokenProvider, IWebServiceTokenProvider, IPersistentBasementCallCache, ISecurityProperties
    {
        BusinessEntityProperties SecurityProperties { get; }

        SessionTypes SessionType { get; }

        string LanguageCode { get; }
    }
}
