using System.Xml;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// A business record over its base entities. Setting the Configuration (after the base
    /// entities are added) builds one property for each non-injection property mapping, linked
    /// to the base property it shows; the entity then reads and writes through the business
    /// objects, checking its configured security first (see BusinessEntity.Security.cs).
    /// </summary>
    public partial class BusinessEntity : IBusinessEntity
    {
        private BusinessEntityConfiguration configuration;
        private BusinessEntityProperties properties = new BusinessEntityProperties();

        public BusinessEntityConfiguration Configuration
        {
            get { return configuration; }
            set
            {
                configuration = value;
                properties = new BusinessEntityProperties();
                Methods.Clear();
                if (configuration == null) return;
                foreach (BusinessEntityPropertyMapping mapping in configuration.PropertyMappings)
                {
                    if (mapping.Type == "Injection") continue;
                    BusinessEntityProperty property = new BusinessEntityProperty(mapping);
                    property.Base = FindBaseProperty(mapping.Base);
                    property.BusinessEntity = this;
                    properties.Add(property);
                }
                foreach (BaseEntity baseEntity in BaseEntities.OfType<BaseEntity>())
                {
                    baseEntity.BusinessEntity = this;
                    baseEntity.SystemProperties = new BaseEntityProperties();
                    baseEntity.SystemProperties.AddRange(baseEntity.Properties.Where(b => !properties.Exists(p => p.Base == b)));
                }
                Methods.AddRange(configuration.Methods.Select(m => new BusinessEntityRuntimeMethod(m)));
            }
        }

        public SilverSolutionConfiguration SolutionConfiguration { get; set; }

        public BusinessEntityProperties Properties
        {
            get { return properties; }
            set
            {
                properties = value ?? new BusinessEntityProperties();
                foreach (BusinessEntityProperty property in properties) property.BusinessEntity = this;
            }
        }

        public BusinessEntityProperties SystemProperties { get; } = new BusinessEntityProperties();

        public BusinessEntityProperties UiProperties
        {
            get { return Select(properties.Where(p => !p.HideFromUI)); }
        }

        public BusinessEntityProperties CreateNewProperties
        {
            get { return Select(properties.Where(p => p.ValueToString.Length > 0 || p.Required)); }
        }

        public BaseEntities BaseEntities { get; } = new BaseEntities();

        public List<BusinessEntityRuntimeMethod> Methods { get; } = new List<BusinessEntityRuntimeMethod>();

        public BusinessEntityProperty KeyProperty
        {
            get
            {
                IBaseEntity main = MainBaseEntity;
                return properties.Find(p => p.PrimaryKey && p.Base != null && main != null && main.Properties.Contains(p.Base)) ?? properties.KeyProperty;
            }
        }

        public string EntityIdentifier
        {
            get { return properties.EntityIdentifier; }
        }

        public EditModes EditMode { get; set; }

        public Errors Errors { get; } = new Errors();

        public Errors TriggerErrors { get; } = new Errors();

        public Errors TriggerNotifications { get; } = new Errors();

        public BusinessEntityProperties SessionSecurityProperties { get; set; }

        public XmlDocument SettingsDocument { get; set; }

        public SilverBasementCallCache GlobalBasementCallCache { get; set; }

        public SilverBasementCallCache EntityBasementCallCache { get; } = new SilverBasementCallCache();

        public SilverDataObjectCacheController DataObjectCacheController { get; set; }

        public IUserAccessTokenProvider UserAccessTokenProvider { get; set; }

        public ISilverUserSessionProxy UserSessionProxy { get; set; }

        public IWebClientExceptionHandler WebClientExceptionHandler { get; set; }

        public PrivilegedActions PrivilegedActions { get; set; } = new PrivilegedActions();

        public SilverBusinessObjects BusinessObjects { get; set; }

        /// <summary>
        /// The base entity whose Behaviour is "Main", else the first.
        /// </summary>
        public IBaseEntity MainBaseEntity
        {
            get { return BaseEntities.Main; }
        }

        /// <summary>
        /// The property with that name, or null.
        /// </summary>
        public BusinessEntityProperty Property(string propertyName)
        {
            return FindBusinessEntityProperty(propertyName);
        }

        public BusinessEntityProperty FindBusinessEntityProperty(string propertyName)
        {
            return properties.Find(p => p.Mapping != null && p.Mapping.PropertyName == propertyName) ?? properties.Find(p => p.Name == propertyName);
        }

        /// <summary>
        /// The property showing that field of that base entity (named by its mapping or stored
        /// record name), or null.
        /// </summary>
        public BusinessEntityProperty FindBusinessEntityProperty(string baseEntityName, string baseEntityPropertyName)
        {
            IBaseEntity baseEntity = BaseEntities.Find(b => BaseEntity.IsNamed(b, baseEntityName));
            return properties.Find(p => p.Base != null && p.Base.Name == baseEntityPropertyName
                                        && (baseEntity != null ? baseEntity.Properties.Contains(p.Base) : p.Base.Mapping.BaseEntityName == baseEntityName));
        }

        /// <summary>
        /// An entity of that configuration with one base entity a mapping, as a controller builds
        /// it without its session context.
        /// </summary>
        public static BusinessEntity Create(BusinessEntityConfiguration configuration)
        {
            BusinessEntity businessEntity = new BusinessEntity();
            foreach (BaseEntityConfigurationMapping mapping in configuration.BaseEntityMappings)
            {
                businessEntity.BaseEntities.Add(new BaseEntity(mapping));
            }
            businessEntity.Configuration = configuration;
            return businessEntity;
        }

        public void Fetch(string primaryKeyValue, SilverBusinessObjects businessObjects)
        {
            Fetch(primaryKeyValue, businessObjects, null, false, true);
        }

        /// <summary>
        /// Reads the record with that key. An empty key makes a new record instead: every field is
        /// emptied, a guid key gets a new Guid and EditMode becomes New. A key that is not found
        /// leaves every field empty (the key null) without an error. keyProperties, when given, are
        /// the main base entity's fields the record is found by instead of its key; refresh clears
        /// the entity's caches first; prepareLookUps fills the look-up texts of the values read.
        /// A record is read only when the entity's Read security allows it (a new one needs none).
        /// </summary>
        public void Fetch(string primaryKeyValue, SilverBusinessObjects businessObjects, BaseEntityProperties keyProperties, bool refresh, bool prepareLookUps)
        {
            Errors.Clear();
            if (businessObjects != null) BusinessObjects = businessObjects;
            if ((!string.IsNullOrEmpty(primaryKeyValue) || keyProperties != null) && !ReadPermission())
            {
                Errors.Add(new Error("Insufficient rights to read [" + Name + "]"));
                return;
            }
            if (refresh)
            {
                EntityBasementCallCache.Clear();
                if (DataObjectCacheController != null) DataObjectCacheController.Clear();
            }
            if (FetchData(primaryKeyValue, keyProperties) && prepareLookUps) PrepareLookUps();
            ConstructNavigateUrls();
        }

        /// <summary>
        /// The read itself, without the security check; true when a record was found.
        /// </summary>
        internal bool FetchData(string primaryKeyValue, BaseEntityProperties keyProperties)
        {
            foreach (IBaseEntity baseEntity in BaseEntities) ClearValues(baseEntity);
            IBaseEntity main = MainBaseEntity;
            BusinessEntityProperty key = KeyProperty;
            if (string.IsNullOrEmpty(primaryKeyValue) && keyProperties == null)
            {
                if (key != null && BaseEntityProperty.Token(key.Mapping != null ? key.Mapping.DataType : null) == "guid") key.Value = Guid.NewGuid();
                EditMode = EditModes.New;
                return false;
            }
            if (main == null || (keyProperties == null && key == null))
            {
                Errors.Add(new Error("BusinessEntity.Fetch: [" + Name + "] has no main base entity with a primary key"));
                return false;
            }
            if (keyProperties == null) key.Value = primaryKeyValue;
            if (!Retrieve(main, keyProperties))
            {
                ClearValues(main);
                return false;
            }
            RetrieveRelated();
            if (EditMode == EditModes.New || EditMode == EditModes.None) EditMode = EditModes.Edit;
            return true;
        }

        /// <summary>
        /// Reads the base entities other than the main one, for the main record already read.
        /// </summary>
        internal void RetrieveRelated()
        {
            IBaseEntity main = MainBaseEntity;
            foreach (IBaseEntity baseEntity in BaseEntities.Where(b => b != main).OrderBy(b => b.Behaviour == "Link" ? 0 : 1))
            {
                RetrieveRelated(baseEntity, main);
            }
        }

        /// <summary>
        /// A Link record has the main key as its key; a Linked record has the key that the Link
        /// record's first other field holds; a synched record is found by its foreign key
        /// segments, which take the values of their synch master properties.
        /// </summary>
        private void RetrieveRelated(IBaseEntity baseEntity, IBaseEntity main)
        {
            BaseEntityProperty ownKey = baseEntity.Properties.KeyProperty;
            BaseEntityProperty mainKey = main.Properties.KeyProperty;
            if (baseEntity.Behaviour == "Link" && ownKey != null && mainKey != null)
            {
                ownKey.Value = mainKey.Value;
                Retrieve(baseEntity, null);
            }
            else if (baseEntity.Behaviour == "Linked" && ownKey != null)
            {
                IBaseEntity link = BaseEntities.Find(b => b.Behaviour == "Link");
                BaseEntityProperty linkedKey = link == null ? null : link.Properties.Find(p => p.Mapping != null && !p.Mapping.PrimaryKey);
                if (linkedKey != null && linkedKey.Value != null)
                {
                    ownKey.Value = linkedKey.Value;
                    Retrieve(baseEntity, null);
                }
            }
            else if (baseEntity.BehaviourIsSynced)
            {
                BaseEntityProperties foreignKey = new BaseEntityProperties();
                foreach (BusinessEntityProperty segment in properties.Where(p => p.Mapping.IsForeignKeySegment && p.Base != null && baseEntity.Properties.Contains(p.Base) && p.Mapping.SynchMasterPropertyName.Length > 0))
                {
                    BusinessEntityProperty master = properties.Find(p => p.Mapping.PropertyName == segment.Mapping.SynchMasterPropertyName && p.Base != null && !baseEntity.Properties.Contains(p.Base));
                    BaseEntityProperty masterField = master != null ? master.Base : main.Properties.Find(p => p.Name == segment.Mapping.SynchMasterPropertyName);
                    if (masterField == null || masterField.Value == null) continue;
                    segment.Base.Value = masterField.Value;
                    foreignKey.Add(segment.Base);
                }
                if (foreignKey.Count > 0) Retrieve(baseEntity, foreignKey);
            }
        }

        private bool Retrieve(IBaseEntity baseEntity, BaseEntityProperties keyProperties)
        {
            ISilverBusinessObject businessObject = FindBusinessObject(baseEntity);
            if (businessObject == null) return false;
            businessObject.Errors.Clear();
            businessObject.SecurityProperties = SessionSecurityProperties;
            IBaseEntity found = businessObject.Retrieve(baseEntity, this, keyProperties);
            Errors.AddRange(businessObject.Errors);
            if (found != null && found != baseEntity) CopyValues(found, baseEntity);
            return found != null;
        }

        /// <summary>
        /// The business object the base entity names (name and domain), or null with an error.
        /// </summary>
        internal ISilverBusinessObject FindBusinessObject(IBaseEntity baseEntity)
        {
            ISilverBusinessObject businessObject = FindBusinessObject(BusinessObjects, baseEntity);
            if (businessObject == null) Errors.Add(new Error("BusinessObject [" + (baseEntity.Configuration?.BaseEntity?.BusinessObjectName ?? "") + "] not found for [" + Name + "]"));
            return businessObject;
        }

        /// <summary>
        /// The business object of that name and domain, else of that name; null when none is.
        /// </summary>
        internal static ISilverBusinessObject FindBusinessObject(SilverBusinessObjects businessObjects, IBaseEntity baseEntity)
        {
            BaseEntityConfiguration stored = baseEntity.Configuration != null ? baseEntity.Configuration.BaseEntity : null;
            if (stored == null || businessObjects == null) return null;
            return businessObjects.Find(b => b.Name == stored.BusinessObjectName && b.Configuration != null && b.Configuration.Domain == stored.Domain)
                   ?? businessObjects.Find(b => b.Name == stored.BusinessObjectName);
        }

        /// <summary>
        /// Sets each property's flags from its mapping (when enforceUserSettings: read-only,
        /// required, hidden, and the key read-only on an update) and cuts text to the input's
        /// maximum length; a bool in a property stored as TreatAsBoolean becomes its true or false
        /// value.
        /// </summary>
        public void EnforceSettings(bool enforceUserSettings, bool update)
        {
            BusinessEntityProperty key = KeyProperty;
            foreach (BusinessEntityProperty property in properties.Where(p => p.Mapping != null))
            {
                if (enforceUserSettings)
                {
                    property.ReadOnly = property.Mapping.Input.ReadOnly || (update && property == key);
                    property.Required = property.Mapping.Input.Required;
                    property.HideFromUI = property.Mapping.HideFromUI;
                    int maxLength = property.Mapping.Input.MaxLength;
                    if (maxLength > 0 && property.Value is string text && text.Length > maxLength) property.Value = text.Substring(0, maxLength);
                }
                object stored = property.Mapping.Base != null ? StoredBoolean(property.Value, property.Mapping.Base) : property.Value;
                if (stored != property.Value) property.Value = stored;
            }
        }

        public void EnforceSearchSettings(BaseEntity baseEntity)
        {
            EnforceSearchSettings(baseEntity, false);
        }

        /// <summary>
        /// Readies a base entity for its business object: it joins this entity and a bool in a
        /// field stored as TreatAsBoolean becomes its true or false value. No setting depends on
        /// calledFromMethod.
        /// </summary>
        public void EnforceSearchSettings(BaseEntity baseEntity, bool calledFromMethod)
        {
            if (baseEntity == null) return;
            baseEntity.BusinessEntity = this;
            foreach (BaseEntityProperty property in baseEntity.Properties.Where(p => p.Mapping != null && p.Value is bool))
            {
                property.Value = StoredBoolean(property.Value, property.Mapping);
            }
        }

        /// <summary>
        /// Fills the look-up texts of the base fields that have an input or label look-up, through
        /// their base entity's business object.
        /// </summary>
        public void PrepareLookUps()
        {
            foreach (IBaseEntity baseEntity in BaseEntities.Where(b => b.Properties.Exists(p => p.InputLookUp != null || p.LabelLookUp != null)))
            {
                ISilverBusinessObject businessObject = FindBusinessObject(baseEntity);
                if (businessObject == null) continue;
                businessObject.Errors.Clear();
                businessObject.RetrieveLookUps(baseEntity);
                Errors.AddRange(businessObject.Errors);
            }
        }

        /// <summary>
        /// No property mapping configures a navigate URL, so every property's NavigateUrl is
        /// reset to "" for the record just read.
        /// </summary>
        public void ConstructNavigateUrls()
        {
            foreach (BusinessEntityProperty property in properties) property.NavigateUrl = "";
        }

        string Rules.Interfaces.IRuleBusinessEntity.ConfigurationName
        {
            get { return Name; }
        }

        string Rules.Interfaces.IRuleBusinessEntity.KeyValue
        {
            get { return KeyProperty != null ? KeyProperty.ValueToString : ""; }
        }

        /// <summary>
        /// Each base entity's stored record name with its key value.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> Rules.Interfaces.IRuleBusinessEntity.BaseEntityKeys
        {
            get
            {
                return BaseEntities.Where(b => b.Configuration != null && b.Configuration.BaseEntity != null).Select(b =>
                {
                    BaseEntityProperty key = b.Properties.KeyProperty;
                    return new KeyValuePair<string, string>(b.Configuration.BaseEntity.Name, key != null ? key.ValueToString : "");
                });
            }
        }

        string Rules.Interfaces.IRuleBusinessEntity.GetPropertyValue(string propertyName)
        {
            BusinessEntityProperty property = FindBusinessEntityProperty(propertyName);
            return property != null ? property.ValueToString : null;
        }

        bool Rules.Interfaces.IRuleBusinessEntity.SetPropertyValue(string propertyName, object value)
        {
            BusinessEntityProperty property = FindBusinessEntityProperty(propertyName);
            if (property != null) property.Value = value;
            return property != null;
        }

        private string Name
        {
            get { return configuration != null ? configuration.Name : ""; }
        }

        private BaseEntityProperty FindBaseProperty(BaseEntityPropertyMapping mapping)
        {
            if (mapping == null) return null;
            foreach (IBaseEntity baseEntity in BaseEntities)
            {
                BaseEntityProperty same = baseEntity.Properties.Find(p => p.Mapping == mapping);
                if (same != null) return same;
            }
            IBaseEntity named = BaseEntities.Find(b => BaseEntity.IsNamed(b, mapping.BaseEntityName));
            return named == null ? null : named.Properties.Find(p => p.Name == mapping.BaseEntityPropertyName);
        }

        private static object StoredBoolean(object value, BaseEntityPropertyMapping mapping)
        {
            if (mapping.TreatAsBoolean && value is bool flag) return flag ? mapping.BooleanTrueValue : mapping.BooleanFalseValue;
            return value;
        }

        private static BusinessEntityProperties Select(IEnumerable<BusinessEntityProperty> selection)
        {
            BusinessEntityProperties result = new BusinessEntityProperties();
            result.AddRange(selection);
            return result;
        }

        internal static void ClearValues(IBaseEntity baseEntity)
        {
            foreach (BaseEntityProperty property in baseEntity.Properties)
            {
                property.Value = null;
                property.LookUpValue = null;
                property.LookUpCodeValue = null;
            }
        }

        /// <summary>
        /// Copies the values of the fields with the same name.
        /// </summary>
        internal static void CopyValues(IBaseEntity from, IBaseEntity to)
        {
            foreach (BaseEntityProperty target in to.Properties)
            {
                BaseEntityProperty source = from.Properties.Find(p => p.Name == target.Name);
                if (source == null) continue;
                target.Value = source.Value;
                target.LookUpValue = source.LookUpValue;
                target.LookUpCodeValue = source.LookUpCodeValue;
            }
        }
    }
}
