using Silver.Configuration;
using Silver.Core;
using Silver.Rules.Interfaces;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The data access of one configured business object (BusinessObjects/BusinessObject: an
    /// OleDB database, an OData service or a repository). It stores and reads base entities: the
    /// stored record is baseEntity.Configuration.BaseEntity.Name (table or resource), its fields
    /// the base entity's Properties (field name Name, type Mapping.DataType, key
    /// Mapping.PrimaryKey). Values are read and written through BaseEntityProperty.Value and
    /// passed to the store as parameters. Every call reports its failures in Errors, which the
    /// caller clears; SecurityProperties are the session's, set by the caller before a call.
    /// SilverBusinessObjectBase implements the entity security part of the contract.
    /// </summary>
    public interface ISilverBusinessObject
    {
        /// <summary>
        /// Configuration.Name.
        /// </summary>
        string Name { get; }

        BusinessObjectConfiguration Configuration { get; }

        Errors Errors { get; }

        BusinessEntityProperties SecurityProperties { get; set; }

        IUserAccessTokenProvider UserAccessTokenProvider { get; set; }

        /// <summary>
        /// Inserts a record with the base entity's field values. A key the store generates is
        /// written back to the base entity's key field. Refused (false, with an error) when the
        /// business entity (else the base entity's owner) has no create permission.
        /// </summary>
        bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity);

        /// <summary>
        /// Updates the record whose key the base entity's key field holds with its other field
        /// values; false when no record has that key. Refused without update permission.
        /// </summary>
        bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool calledFromMethod);

        /// <summary>
        /// Deletes the record whose key the base entity's key field holds. Refused when the base
        /// entity's owner has no delete permission (a base entity with no owner is not checked).
        /// </summary>
        bool Delete(IBaseEntity baseEntity);

        /// <summary>
        /// Finds one record: by keyProperties (those fields of the base entity, equal to their
        /// values) when given, else by the key field. Its values, and the look-up texts of fields
        /// with a look-up, are written into the base entity, which is returned; null when no
        /// record matches.
        /// </summary>
        IBaseEntity Retrieve(IBaseEntity baseEntity, IBusinessEntity businessEntity, BaseEntityProperties keyProperties);

        /// <summary>
        /// The number of records whose fields equal every field of the base entity that has a
        /// value.
        /// </summary>
        int Count(IBaseEntity baseEntity);

        /// <summary>
        /// False when another record holds the same values in all uniqueProperties: any record
        /// for crudMethod "create", a record with another key for "update".
        /// </summary>
        bool Validate(IBaseEntity baseEntity, BaseEntityProperties uniqueProperties, string crudMethod);

        /// <summary>
        /// Reads one page of query.BaseEntity records that meet every query condition, ordered by
        /// query.OrderField (its key when null), rows StartRowIndex on, at most PageSize of them
        /// (all when 0), leaving out the fields named in ExcludeProperties. Adds one new base
        /// entity (same configuration, values and look-up texts set) a row to query.Rows, and sets
        /// query.SelectCount (the matching records, without paging) and query.SqlStatement (the
        /// statement or request sent). False on failure.
        /// </summary>
        bool RetrieveList(BusinessEntityListQuery query);

        /// <summary>
        /// Sets LookUpValue (the look-up's text field) and LookUpCodeValue (its value field) of
        /// every field with an InputLookUp or LabelLookUp, from the look-up's record whose value
        /// field equals the field's value; both null when there is none.
        /// </summary>
        void RetrieveLookUps(IBaseEntity baseEntity);
    }

    public class SilverBusinessObjects : List<ISilverBusinessObject>, IRuleBusinessObjects
    {
    }

    /// <summary>
    /// The part of a business object that is the same in every domain: its configuration,
    /// errors and session, and the entity security check before a create, update or delete. A
    /// business object derives from it and writes the store access.
    /// </summary>
    public abstract class SilverBusinessObjectBase : ISilverBusinessObject
    {
        protected SilverBusinessObjectBase(BusinessObjectConfiguration configuration)
        {
            Configuration = configuration;
        }

        public string Name
        {
            get { return Configuration != null ? Configuration.Name : ""; }
        }

        public BusinessObjectConfiguration Configuration { get; }

        public Errors Errors { get; } = new Errors();

        public BusinessEntityProperties SecurityProperties { get; set; }

        public virtual IUserAccessTokenProvider UserAccessTokenProvider { get; set; }

        public bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            IBusinessEntity owner = businessEntity ?? OwnerOf(baseEntity);
            return Allowed(owner, owner != null && owner.CreatePermission(), "create") && CreateBaseEntity(baseEntity, businessEntity);
        }

        public bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool calledFromMethod)
        {
            IBusinessEntity owner = businessEntity ?? OwnerOf(baseEntity);
            return Allowed(owner, owner != null && owner.UpdatePermission(), "update") && UpdateBaseEntity(baseEntity, businessEntity, calledFromMethod);
        }

        public bool Delete(IBaseEntity baseEntity)
        {
            IBusinessEntity owner = OwnerOf(baseEntity);
            return Allowed(owner, owner != null && owner.DeletePermission(), "delete") && DeleteBaseEntity(baseEntity);
        }

        public abstract IBaseEntity Retrieve(IBaseEntity baseEntity, IBusinessEntity businessEntity, BaseEntityProperties keyProperties);

        public abstract int Count(IBaseEntity baseEntity);

        public abstract bool Validate(IBaseEntity baseEntity, BaseEntityProperties uniqueProperties, string crudMethod);

        public abstract bool RetrieveList(BusinessEntityListQuery query);

        public abstract void RetrieveLookUps(IBaseEntity baseEntity);

        protected abstract bool CreateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity);

        protected abstract bool UpdateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool calledFromMethod);

        protected abstract bool DeleteBaseEntity(IBaseEntity baseEntity);

        private static IBusinessEntity OwnerOf(IBaseEntity baseEntity)
        {
            BaseEntity owned = baseEntity as BaseEntity;
            return owned != null ? owned.BusinessEntity : null;
        }

        private bool Allowed(IBusinessEntity owner, bool permitted, string operation)
        {
            if (owner == null || permitted) return true;
            Errors.Add(new Error("Insufficient rights to " + operation + " [" + (owner.Configuration != null ? owner.Configuration.Name : "") + "]"));
            return false;
        }
    }

    /// <summary>
    /// One page read of a list (ISilverBusinessObject.RetrieveList): what to read, and what the
    /// business object found.
    /// </summary>
    public class BusinessEntityListQuery
    {
        /// <summary>
        /// The base entity of the search entity whose records are read.
        /// </summary>
        public IBaseEntity BaseEntity { get; set; }

        public IBusinessEntity SearchEntity { get; set; }

        public List<BusinessEntitySearchCondition> Conditions { get; } = new List<BusinessEntitySearchCondition>();

        /// <summary>
        /// The field to order on; the key when null.
        /// </summary>
        public BaseEntityProperty OrderField { get; set; }

        public bool OrderDescending { get; set; }

        public int StartRowIndex { get; set; }

        /// <summary>
        /// The most rows to read; 0 reads all.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Names of fields not to read; null reads all.
        /// </summary>
        public SilverBusinessEntityListExcludeProperties ExcludeProperties { get; set; }

        public List<IBaseEntity> Rows { get; } = new List<IBaseEntity>();

        public int SelectCount { get; set; }

        public string SqlStatement { get; set; } = "";
    }

    /// <summary>
    /// One condition of a list read on a field of the base entity read. Operator is one of EQ,
    /// NE, GT, GE, LT, LE (Field compared with Value), LIKE, NOTLIKE (Value a pattern with %),
    /// ISNULL, ISNOTNULL (no value), IN, NOTIN (Field among InValues, or among the value-field
    /// values of the look-up InLookUp when InValues is empty) and BETWEEN (Value to
    /// RangeEndValue, both included).
    /// </summary>
    public class BusinessEntitySearchCondition
    {
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { "=", "EQ" }, { "<>", "NE" }, { "!=", "NE" }, { ">", "GT" }, { ">=", "GE" }, { "<", "LT" }, { "<=", "LE" }
        };

        private static readonly string[] Operators = { "EQ", "NE", "GT", "GE", "LT", "LE", "LIKE", "NOTLIKE", "ISNULL", "ISNOTNULL", "IN", "NOTIN", "BETWEEN" };

        public BaseEntityProperty Field { get; set; }

        public string Operator { get; set; }

        public object Value { get; set; }

        public object RangeEndValue { get; set; }

        public List<object> InValues { get; } = new List<object>();

        public string InLookUp { get; set; } = "";

        /// <summary>
        /// The condition a search property (or a where-append) sets, with its operator made one
        /// of the above: upper case, with =, &lt;&gt;, != and the comparison signs as their names;
        /// no operator is BETWEEN with a range end, LIKE for text with % or *, else EQ; EQ and NE
        /// of null are ISNULL and ISNOTNULL; BETWEEN without a range end is GE; * in a pattern is
        /// %; CONTAINS is LIKE of %text%; IN values are split at commas and typed as the field.
        /// Null for an unknown operator.
        /// </summary>
        public static BusinessEntitySearchCondition Create(BaseEntityProperty field, string searchOperator, object value, object rangeEndValue, string inValues, string inLookUp)
        {
            string op = OperatorName(searchOperator);
            string text = value as string;
            if (op == "CONTAINS" && text != null) { op = "LIKE"; value = text = "%" + text + "%"; }
            if (op.Length == 0) op = rangeEndValue != null ? "BETWEEN" : (text != null && (text.Contains("%") || text.Contains("*")) ? "LIKE" : "EQ");
            if (op == "BETWEEN" && rangeEndValue == null) op = "GE";
            if (op == "EQ" && value == null) op = "ISNULL";
            if (op == "NE" && value == null) op = "ISNOTNULL";
            if (!Operators.Contains(op)) return null;

            BusinessEntitySearchCondition condition = new BusinessEntitySearchCondition { Field = field, Operator = op, InLookUp = inLookUp ?? "" };
            if (op == "IN" || op == "NOTIN")
            {
                string list = string.IsNullOrEmpty(inValues) ? BaseEntityProperty.ToText(value) : inValues;
                string dataType = field != null && field.Mapping != null ? field.Mapping.DataType : null;
                condition.InValues.AddRange(list.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).Select(v => BaseEntityProperty.ConvertValue(v, dataType)));
            }
            else if (op != "ISNULL" && op != "ISNOTNULL")
            {
                condition.Value = (op == "LIKE" || op == "NOTLIKE") && text != null ? text.Replace('*', '%') : value;
                if (op == "BETWEEN") condition.RangeEndValue = rangeEndValue;
            }
            return condition;
        }

        /// <summary>
        /// The operator in upper case, with =, &lt;&gt;, != and the comparison signs as their names.
        /// </summary>
        internal static string OperatorName(string searchOperator)
        {
            string op = (searchOperator ?? "").Trim().ToUpperInvariant();
            return Aliases.ContainsKey(op) ? Aliases[op] : op;
        }
    }
}
