using System.Data.OleDb;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// One stored record of a business entity (a row of one table or resource), with its
    /// configuration (BaseEntityConfigurationMapping), its fields and the domain data its business
    /// object reaches it with.
    /// </summary>
    public interface IBaseEntity
    {
        BaseEntityConfigurationMapping Configuration { get; }

        /// <summary>
        /// "Main", "Linked", "Link" or "Synched".
        /// </summary>
        string Behaviour { get; }

        bool BehaviourIsSynced { get; }

        BaseEntityProperties Properties { get; }

        /// <summary>
        /// Fields that no property of the business entity shows.
        /// </summary>
        BaseEntityProperties SystemProperties { get; }

        BaseEntityDomainSet Domains { get; }
    }

    public class BaseEntity : IBaseEntity
    {
        /// <summary>
        /// One property a field of the mapping's base entity.
        /// </summary>
        public BaseEntity(BaseEntityConfigurationMapping configuration)
        {
            Configuration = configuration;
            if (configuration != null && configuration.BaseEntity != null)
            {
                foreach (BaseEntityPropertyMapping mapping in configuration.BaseEntity.PropertyMappings)
                {
                    Properties.Add(new BaseEntityProperty(mapping));
                }
            }
        }

        public BaseEntityConfigurationMapping Configuration { get; }

        public string Behaviour
        {
            get { return Configuration != null ? Configuration.Behaviour : ""; }
        }

        public bool BehaviourIsSynced
        {
            get { return Configuration != null && Configuration.BehaviourIsSynced; }
        }

        public BaseEntityProperties Properties { get; } = new BaseEntityProperties();

        public BaseEntityProperties SystemProperties { get; internal set; } = new BaseEntityProperties();

        public BaseEntityDomainSet Domains { get; } = new BaseEntityDomainSet();

        /// <summary>
        /// The business entity this record belongs to, when it belongs to one.
        /// </summary>
        public IBusinessEntity BusinessEntity { get; internal set; }

        /// <summary>
        /// A base entity goes by its mapping's name and by its stored record's name (the
        /// BaseEntityName of its property mappings).
        /// </summary>
        public static bool IsNamed(IBaseEntity baseEntity, string name)
        {
            if (baseEntity == null || baseEntity.Configuration == null || string.IsNullOrEmpty(name)) return false;
            return baseEntity.Configuration.Name == name || (baseEntity.Configuration.BaseEntity != null && baseEntity.Configuration.BaseEntity.Name == name);
        }

        /// <summary>
        /// The field "{base entity}.{field}" of one of the base entities, or null.
        /// </summary>
        internal static BaseEntityProperty FindField(BaseEntities baseEntities, string path)
        {
            int dot = path.IndexOf('.');
            IBaseEntity baseEntity = dot > 0 ? baseEntities.Find(b => IsNamed(b, path.Substring(0, dot))) : null;
            return baseEntity == null ? null : baseEntity.Properties.Find(p => p.Name == path.Substring(dot + 1));
        }
    }

    public class BaseEntities : List<IBaseEntity>
    {
        /// <summary>
        /// The base entity whose Behaviour is "Main", else the first; null when there is none.
        /// </summary>
        public IBaseEntity Main
        {
            get { return Find(b => b.Behaviour == "Main") ?? this.FirstOrDefault(); }
        }
    }

    /// <summary>
    /// The domain data of a base entity: the OleDB connection or the OData service it is stored
    /// in (each null when not used).
    /// </summary>
    public class BaseEntityDomainSet
    {
        public BaseEntityDomainOleDB OleDB { get; set; }

        public BaseEntityDomainOData OData { get; set; }
    }

    public class BaseEntityDomainOleDB
    {
        /// <summary>
        /// Set for the repository domains; null means the business object's own connection.
        /// </summary>
        public OleDbConnection Connection { get; set; }
    }

    public class BaseEntityDomainOData
    {
        public string ServiceRootURL { get; set; } = "";

        public string ResourcePath { get; set; } = "";
    }
}
