using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Rules.Interfaces;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// A list as a controller shows it: the entities of one page, with its configuration, its
    /// Base (the records, the paging figures and the statement of the last read) and the
    /// properties of each row (BusinessEntityPropertiesList, index for index with the entities).
    /// </summary>
    public class SilverBusinessEntityList : List<SilverBusinessEntity>, IRuleSilverBusinessEntityList
    {
        private readonly Errors errors = new Errors();
        private bool? visible;

        public SilverBusinessEntityListConfiguration Configuration { get; set; }

        /// <summary>
        /// The configuration of the list's entities.
        /// </summary>
        public SilverBusinessEntityConfiguration EntityConfiguration { get; set; }

        public BusinessEntityList Base { get; set; }

        public List<BusinessEntityProperties> BusinessEntityPropertiesList { get; } = new List<BusinessEntityProperties>();

        public int Index { get; set; }

        /// <summary>
        /// The configured Visible until set.
        /// </summary>
        public bool Visible
        {
            get { return visible ?? (Configuration == null || Configuration.Visible); }
            set { visible = value; }
        }

        /// <summary>
        /// The errors of Base, or the list's own without one.
        /// </summary>
        public Errors Errors
        {
            get { return Base != null ? Base.Errors : errors; }
        }

        /// <summary>
        /// Privileged actions granted to this list in addition to its search entity's.
        /// </summary>
        public PrivilegedActions PrivilegedActions { get; } = new PrivilegedActions();

        /// <summary>
        /// Names of the properties the read leaves out; null reads all.
        /// </summary>
        public SilverBusinessEntityListExcludeProperties InstanceExcludeProperties { get; set; }

        /// <summary>
        /// One page of the list (see GetEntities(searchEntity, businessObjects, startRowIndex,
        /// pageSize)) of Base.PageSize rows, all rows when Base has no page size.
        /// </summary>
        public void GetEntities(SilverBusinessEntity searchEntity, SilverBusinessObjects businessObjects, BusinessObjectFetchMode fetchMode, SilverBusinessEntityListFetchResultReturnType returnType)
        {
            GetEntities(searchEntity, businessObjects, 0, Base != null ? Base.PageSize : 0);
        }

        /// <summary>
        /// Fills the list with the records of the search entity's main base entity that meet its
        /// search properties (those with a value, an operator or IN values) and the list's own
        /// where-appends for that domain (literal or "SilverSession.X" values, on properties the
        /// search leaves free), ordered on the search entity's active order property: rows
        /// startRowIndex on, pageSize of them (all when 0). Reading needs the Read permission of
        /// the search entity or a privileged action of this list. Failures go to Base.Errors.
        /// </summary>
        public void GetEntities(SilverBusinessEntity searchEntity, SilverBusinessObjects businessObjects, int startRowIndex, int pageSize)
        {
            IBusinessEntity search = searchEntity != null ? searchEntity.Data : null;
            if (Base == null) Base = new BusinessEntityList(search != null ? search.Configuration : null);
            Clear();
            BusinessEntityPropertiesList.Clear();
            Base.Clear();
            Base.Errors.Clear();
            Base.SqlStatement = "";
            Base.SelectCount = Base.PageIndex = Base.PageCount = 0;
            Base.PageSize = Math.Max(0, pageSize);
            if (businessObjects == null) businessObjects = Base.BusinessObjects;
            if (search == null || search.Configuration == null)
            {
                Base.Errors.Add(new Error("SilverBusinessEntityList.GetEntities: no search entity"));
                return;
            }
            string entityName = search.Configuration.Name;
            if (!PrivilegedActionSecurity.IsAllowed(PrivilegedActions, entityName) && !search.ReadPermission())
            {
                Base.Errors.Add(new Error("Insufficient rights to list [" + entityName + "]"));
                return;
            }

            IBaseEntity main = search.BaseEntities.Main;
            ISilverBusinessObject businessObject = main == null ? null : BusinessEntity.FindBusinessObject(businessObjects, main);
            if (businessObject == null)
            {
                Base.Errors.Add(new Error("SilverBusinessEntityList.GetEntities: BusinessObject not found for [" + entityName + "]"));
                return;
            }

            BusinessEntityListQuery query = new BusinessEntityListQuery
            {
                BaseEntity = main,
                SearchEntity = search,
                StartRowIndex = Math.Max(0, startRowIndex),
                PageSize = Base.PageSize,
                ExcludeProperties = InstanceExcludeProperties
            };
            if (!AddConditions(query, search, main) || !AddAppends(query, search, main)) return;
            BusinessEntityProperty order = search.Properties.Find(p => p.RuntimeOrderFieldActive && p.Base != null && main.Properties.Contains(p.Base));
            if (order != null)
            {
                query.OrderField = order.Base;
                query.OrderDescending = order.Mapping != null && order.Mapping.Order.OrderDirection == OrderDirectionEnum.Descending;
            }

            businessObject.Errors.Clear();
            businessObject.SecurityProperties = Base.SecurityProperties ?? search.SessionSecurityProperties;
            bool read = businessObject.RetrieveList(query);
            Base.SqlStatement = query.SqlStatement;
            Base.Errors.AddRange(businessObject.Errors);
            if (!read) return;

            Base.SelectCount = query.SelectCount;
            Base.PageIndex = query.PageSize > 0 ? query.StartRowIndex / query.PageSize : 0;
            Base.PageCount = query.PageSize > 0 ? (query.SelectCount + query.PageSize - 1) / query.PageSize : (query.SelectCount > 0 ? 1 : 0);
            foreach (IBaseEntity row in query.Rows)
            {
                SilverBusinessEntity entity = NewEntity(search);
                BusinessEntity data = entity.Data as BusinessEntity;
                IBaseEntity target = entity.Data.BaseEntities.Find(b => b.Configuration != null && b.Configuration.Name == main.Configuration.Name)
                                     ?? (data != null ? data.MainBaseEntity : null);
                if (target != null) BusinessEntity.CopyValues(row, target);
                entity.BusinessObjects = businessObjects;
                entity.Data.BusinessObjects = businessObjects;
                if (data != null && data.BaseEntities.Count > 1) data.RetrieveRelated();
                entity.Data.EditMode = EditModes.ReadOnly;
                Add(entity);
                Base.Add(entity.Data);
                BusinessEntityPropertiesList.Add(entity.Data.Properties);
            }
        }

        /// <summary>
        /// The where-appends of a domain ("OleDB", "OData", "ESE", "ESERepository"), or of all of
        /// them for a null domain.
        /// </summary>
        public static IEnumerable<BusinessEntityListQueryExtensionsWhereAppendBase> Appends(BusinessEntityListDomains domains, string domain)
        {
            IEnumerable<BusinessEntityListQueryExtensionsWhereAppendBase> none = Enumerable.Empty<BusinessEntityListQueryExtensionsWhereAppendBase>();
            if (domains == null) return none;
            IEnumerable<BusinessEntityListQueryExtensionsWhereAppendBase> oleDB = domains.OleDB.QueryExtensions.Where.Appends;
            IEnumerable<BusinessEntityListQueryExtensionsWhereAppendBase> oData = domains.OData.QueryExtensions.Where.Appends;
            IEnumerable<BusinessEntityListQueryExtensionsWhereAppendBase> ese = domains.ESE.QueryExtensions.Where.Appends;
            IEnumerable<BusinessEntityListQueryExtensionsWhereAppendBase> repository = domains.ESERepository.QueryExtensions.Where.Appends;
            switch (domain)
            {
                case null: return repository.Concat(oleDB).Concat(oData).Concat(ese);
                case "OleDB": return oleDB;
                case "OData": return oData;
                case "ESE": return ese;
                case "ESERepository": return repository;
                default: return none;
            }
        }

        private bool AddConditions(BusinessEntityListQuery query, IBusinessEntity search, IBaseEntity main)
        {
            foreach (BusinessEntityProperty property in search.Properties.Where(p => p.Base != null && main.Properties.Contains(p.Base) && p.IsSearchCondition))
            {
                if (!AddCondition(query, property.Base, property.SearchOperator, property.Value, property.SearchRangeEndValue, property.SearchOperatorInValues, property.SearchOperatorInLookUp)) return false;
            }
            return true;
        }

        private bool AddAppends(BusinessEntityListQuery query, IBusinessEntity search, IBaseEntity main)
        {
            BusinessEntityListDomains domains = Base.ListConfiguration != null ? Base.ListConfiguration.Domains : null;
            foreach (BusinessEntityListQueryExtensionsWhereAppendBase append in Appends(domains, main.Configuration.BaseEntity.Domain))
            {
                BusinessEntityProperty property = search.FindBusinessEntityProperty(append.PropertyName);
                if (property == null || property.Base == null || !main.Properties.Contains(property.Base))
                {
                    Base.Errors.Add(new Error("SilverBusinessEntityList.GetEntities: Property [" + append.PropertyName + "] not found"));
                    return false;
                }
                if (query.Conditions.Exists(c => c.Field == property.Base) || append.PropertyValue.StartsWith("BusinessEntityProperty:")) continue;
                object value = append.PropertyValue;
                if (append.PropertyValue.StartsWith("SilverSession."))
                {
                    BusinessEntityProperties session = Base.SecurityProperties ?? search.SessionSecurityProperties;
                    BusinessEntityProperty sessionProperty = session == null ? null : session.Find(p => p.Mapping != null && p.Mapping.PropertyName == append.PropertyValue.Substring("SilverSession.".Length));
                    if (sessionProperty == null)
                    {
                        Base.Errors.Add(new Error("SilverBusinessEntityList.GetEntities: SessionProperty [" + append.PropertyValue + "] not found"));
                        return false;
                    }
                    value = sessionProperty.Value;
                }
                Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend oleDB = append as Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend;
                Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend ese = append as Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend;
                string inValues = oleDB != null ? oleDB.InValues : (ese != null ? ese.InValues : "");
                string inLookUp = oleDB != null ? oleDB.InLookUp : (ese != null ? ese.InLookUp : "");
                if (!AddCondition(query, property.Base, append.Operator, BaseEntityProperty.ConvertValue(value, property.Base.Mapping.DataType), null, inValues, inLookUp)) return false;
            }
            return true;
        }

        private bool AddCondition(BusinessEntityListQuery query, BaseEntityProperty field, string searchOperator, object value, object rangeEndValue, string inValues, string inLookUp)
        {
            BusinessEntitySearchCondition condition = BusinessEntitySearchCondition.Create(field, searchOperator, value, rangeEndValue, inValues, inLookUp);
            if (condition == null)
            {
                Base.Errors.Add(new Error("SilverBusinessEntityList.GetEntities: unsupported search operator [" + searchOperator + "] on [" + field.Name + "]"));
                return false;
            }
            query.Conditions.Add(condition);
            return true;
        }

        /// <summary>
        /// A row entity built by the controller that made the list, else with the search
        /// entity's session context.
        /// </summary>
        private SilverBusinessEntity NewEntity(IBusinessEntity search)
        {
            SilverBusinessEntityConfiguration configuration = EntityConfiguration ?? (Configuration != null ? Configuration.EntityConfiguration : null);
            if (Base.ControllerMethods != null && configuration != null) return Base.ControllerMethods.InstantiateSilverBusinessEntity(configuration);
            BusinessEntityConfiguration entityConfiguration = configuration != null && configuration.Base != null ? configuration.Base : search.Configuration;
            IBusinessEntity data;
            if (Base.ControllerMethods != null)
            {
                data = Base.ControllerMethods.InstantiateBusinessEntity(entityConfiguration, false);
            }
            else
            {
                data = BusinessEntity.Create(entityConfiguration);
                data.SessionSecurityProperties = search.SessionSecurityProperties;
                data.PrivilegedActions = search.PrivilegedActions;
            }
            return new SilverBusinessEntity { Configuration = configuration, Data = data };
        }
    }

    public class SilverBusinessEntityLists : List<SilverBusinessEntityList>
    {
    }

    /// <summary>
    /// The records of a list and what its controller gives it to read them with.
    /// </summary>
    public class BusinessEntityList : List<IBusinessEntity>
    {
        public BusinessEntityList(BusinessEntityConfiguration configuration)
        {
            Configuration = configuration;
        }

        public BusinessEntityConfiguration Configuration { get; set; }

        public BusinessEntityListConfiguration ListConfiguration { get; set; }

        public BusinessEntityProperties SecurityProperties { get; set; }

        public SilverBasementCallCache BasementCallCache { get; set; }

        public SilverDataObjectCacheController DataObjectCacheController { get; set; }

        public IUserAccessTokenProvider UserAccessTokenProvider { get; set; }

        public ISilverUserSessionProxy UserSessionProxy { get; set; }

        public IWebClientExceptionHandler WebClientExceptionHandler { get; set; }

        public IControllerMethods ControllerMethods { get; set; }

        public SilverBusinessObjects BusinessObjects { get; set; }

        public bool AllowExcelExport { get; set; }

        public Errors Errors { get; } = new Errors();

        /// <summary>
        /// The statement (or request) of the last read.
        /// </summary>
        public string SqlStatement { get; set; } = "";

        public int PageSize { get; set; }

        public int PageIndex { get; set; }

        public int PageCount { get; set; }

        /// <summary>
        /// The records the last read matched, over all pages.
        /// </summary>
        public int SelectCount { get; set; }
    }
}
