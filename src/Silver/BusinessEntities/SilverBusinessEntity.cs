using Silver.Configuration;
using Silver.Core;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// An entity as a controller shows it: its record (Data), its configuration and linked
    /// lists, and how the controller uses it (behaviour, activity, binding).
    /// </summary>
    public class SilverBusinessEntity : IRuleSilverBusinessEntity
    {
        private readonly Errors errors = new Errors();
        private string instanceBehavior;
        private bool? active;

        [System.Xml.Serialization.XmlIgnore]
        public SilverBusinessEntityConfiguration Configuration { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public SilverBusinessEntityConfigurationMapping ConfigurationMapping { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public IBusinessEntity Data { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public SilverBusinessObjects BusinessObjects { get; set; }

        public SilverBusinessEntityLists LinkedLists { get; set; } = new SilverBusinessEntityLists();

        public string Name
        {
            get { return Configuration != null ? Configuration.Name : ""; }
        }

        /// <summary>
        /// The behaviour the controller configuration gives ("Main", "ExtendedListSearch").
        /// </summary>
        public string ConfiguredBehavior { get; set; }

        /// <summary>
        /// The behaviour the entity has now: the configured one until set otherwise.
        /// </summary>
        public string InstanceBehavior
        {
            get { return instanceBehavior ?? ConfiguredBehavior; }
            set { instanceBehavior = value; }
        }

        public bool BehaviourIsMain
        {
            get { return InstanceBehavior == "Main"; }
        }

        public string SilverUserControlName { get; set; }

        public string EntityNotFoundMessage { get; set; }

        public int Index { get; set; }

        public bool Databound { get; set; }

        /// <summary>
        /// The mapping's Active flag until set.
        /// </summary>
        public bool Active
        {
            get { return active ?? (ConfigurationMapping == null || ConfigurationMapping.Active); }
            set { active = value; }
        }

        /// <summary>
        /// Settings of an entity that stands in for another (a faked entity); "ReferenceToMain"
        /// holds a Dictionary&lt;string, string&gt; from its property names to the main entity's.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, object> FakeTable { get; } = new Dictionary<string, object>();

        public bool IsFaked
        {
            get { return FakeTable.Count > 0; }
        }

        /// <summary>
        /// The record's errors.
        /// </summary>
        public Errors Errors
        {
            get { return Data != null ? Data.Errors : errors; }
        }

        public void Fetch(string primaryKeyValue)
        {
            if (Data == null)
            {
                errors.Add(new Error("SilverBusinessEntity.Fetch: [" + Name + "] has no data"));
                return;
            }
            Data.Fetch(primaryKeyValue, BusinessObjects ?? Data.BusinessObjects);
        }

        /// <summary>
        /// Makes this entity an empty search template: every value, search setting and error is
        /// cleared and it is no longer bound. Returns the entity itself, or null without data.
        /// </summary>
        public SilverBusinessEntity MakeSearchEntity()
        {
            if (Data == null) return null;
            foreach (BusinessEntityProperty property in Data.Properties) property.ClearValue();
            foreach (IBaseEntity baseEntity in Data.BaseEntities) BusinessEntity.ClearValues(baseEntity);
            Data.Errors.Clear();
            Data.EditMode = EditModes.None;
            Databound = false;
            return this;
        }

        /// <summary>
        /// The same template, for a search of that list.
        /// </summary>
        public SilverBusinessEntity MakeSearchEntity(SilverBusinessEntityListConfiguration listConfiguration)
        {
            return MakeSearchEntity();
        }

        public SilverBusinessEntityDataBindStrategy GetDataBindStrategy()
        {
            return new SilverBusinessEntityDataBindStrategy();
        }
    }

    public class SilverBusinessEntities : List<SilverBusinessEntity>
    {
    }

    /// <summary>
    /// How SilverBusinessController.DataBind binds one entity for a key.
    /// </summary>
    public class SilverBusinessEntityDataBindStrategy
    {
        /// <summary>
        /// A "Main" entity reads the record of the key and checks its signature properties (a
        /// mismatch sets signatureCollision and adds an error). An "ExtendedListSearch" entity,
        /// once the main record is read, searches its first linked list with the where-appends of
        /// that list (a "BusinessEntityProperty:X" value is the main record's X, or the property
        /// the faked entity's "ReferenceToMain" maps X to; a "SilverSession.X" value is the
        /// session's X; any other value is literal) and takes the record when exactly one matches.
        /// Errors go to errors; the entity is then bound.
        /// </summary>
        public void Bind(SilverBusinessEntity businessEntity, SilverBusinessEntity mainBusinessEntity, SilverBusinessEntities businessEntities, SilverBusinessObjects businessObjects,
                         string primaryKeyValue, string selectedBusinessEntity, BusinessEntityProperties securityProperties, Errors errors, ConfigurationStore configurationStore,
                         int retrievePer, ref bool signatureCollision, Func<SilverBusinessEntityConfiguration, SilverBusinessEntity> instantiate, Action<string, string> addDebugMessage)
        {
            switch (businessEntity.InstanceBehavior)
            {
                case "Main":
                    businessEntity.Fetch(primaryKeyValue);
                    errors.AddRange(businessEntity.Errors);
                    if (businessEntity.Data.KeyProperty != null && businessEntity.Data.KeyProperty.Value != null
                        && businessEntity.Data.Properties.Exists(p => p.Mapping != null && p.Mapping.Source.IsSignature && !Equals(p.SourceCalculatedValue, p.Value)))
                    {
                        signatureCollision = true;
                        errors.Add(new Error("SilverBusinessEntity.DataBind: SignatureCollision occured"));
                    }
                    addDebugMessage("Main SilverBusinessEntity [" + businessEntity.Name + "] bound", "DataBind");
                    break;
                case "ExtendedListSearch":
                    if (mainBusinessEntity == null || mainBusinessEntity.Data.KeyProperty == null || mainBusinessEntity.Data.KeyProperty.Value == null || businessEntity.LinkedLists.Count == 0) return;
                    SilverBusinessEntityList searchList = businessEntity.LinkedLists[0];
                    SilverBusinessEntity template = instantiate(businessEntity.Configuration).MakeSearchEntity();
                    bool filtered = false;
                    foreach (BusinessEntityListQueryExtensionsWhereAppendBase append in SilverBusinessEntityList.Appends(searchList.Configuration.Domains, null))
                    {
                        BusinessEntityProperty target = template.Data.FindBusinessEntityProperty(append.PropertyName);
                        BusinessEntityProperty source = null;
                        bool reference = append.PropertyValue.StartsWith("BusinessEntityProperty:") || append.PropertyValue.StartsWith("SilverSession.");
                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                        {
                            string name = append.PropertyValue.Substring("BusinessEntityProperty:".Length);
                            Dictionary<string, string> toMain = businessEntity.FakeTable.ContainsKey("ReferenceToMain") ? businessEntity.FakeTable["ReferenceToMain"] as Dictionary<string, string> : null;
                            if (toMain != null && toMain.ContainsKey(name)) name = toMain[name];
                            source = mainBusinessEntity.Data.FindBusinessEntityProperty(name);
                        }
                        else if (append.PropertyValue.StartsWith("SilverSession.") && securityProperties != null)
                        {
                            source = securityProperties.Find(p => p.Mapping != null && p.Mapping.PropertyName == append.PropertyValue.Substring("SilverSession.".Length));
                        }
                        if (target == null || (reference && source == null))
                        {
                            errors.Add(new Error("SilverBusinessEntity.DataBind: Property [" + append.PropertyName + "] not found"));
                            continue;
                        }
                        target.Value = reference ? source.Value : append.PropertyValue;
                        target.SearchOperator = append.Operator;
                        filtered = filtered || target.IsSearchCondition;
                    }
                    if (filtered)
                    {
                        searchList.GetEntities(template, businessObjects, 0, retrievePer);
                        addDebugMessage(searchList.Base.SqlStatement, "DataBind");
                        errors.AddRange(searchList.Base.Errors);
                        if (searchList.Count == 1) businessEntity.Data = searchList[0].Data;
                        else if (searchList.Count > 1) errors.Add(new Error("Record could not be uniquely identified"));
                    }
                    addDebugMessage("ExtendedListSearch SilverBusinessEntity [" + businessEntity.Name + "] bound", "DataBind");
                    break;
                default:
                    errors.Add(new Error("Unsupported behaviour [" + businessEntity.InstanceBehavior + "] specified for SilverBusinessEntity [" + businessEntity.Name + "]"));
                    return;
            }
            businessEntity.Databound = true;
        }
    }
}
