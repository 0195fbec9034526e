using Silver.Configuration;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// One property of a business entity. With a Base (the stored field it shows) its value and
    /// look-up values are those of the base property, so what a business object stores or reads
    /// is what the entity shows; without one (injection and session properties) it keeps them
    /// itself. A search entity also carries a search operator per property.
    /// </summary>
    public class BusinessEntityProperty : IRuleBusinessEntityProperty
    {
        private object value;
        private object lookUpValue;
        private object lookUpCodeValue;
        private object searchRangeEndValue;
        private string name;

        public BusinessEntityProperty()
        {
        }

        public BusinessEntityProperty(BusinessEntityPropertyMapping mapping)
        {
            Mapping = mapping;
            HideFromUI = mapping.HideFromUI;
            Required = mapping.Input.Required;
            ReadOnly = mapping.Input.ReadOnly;
        }

        public BusinessEntityPropertyMapping Mapping { get; set; }

        public BaseEntityProperty Base { get; set; }

        /// <summary>
        /// The entity the property belongs to, set by that entity.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IBusinessEntity BusinessEntity { get; internal set; }

        /// <summary>
        /// The mapping's property name unless set otherwise.
        /// </summary>
        public string Name
        {
            get { return name ?? (Mapping != null ? Mapping.PropertyName : ""); }
            set { name = value; }
        }

        /// <summary>
        /// Text is turned into the mapping's data type when it parses (BaseEntityProperty.ConvertValue).
        /// </summary>
        public object Value
        {
            get { return Base != null ? Base.Value : value; }
            set
            {
                object converted = BaseEntityProperty.ConvertValue(value, DataType);
                if (Base != null) Base.Value = converted; else this.value = converted;
            }
        }

        /// <summary>
        /// The value as invariant text; "" for null.
        /// </summary>
        public string ValueToString
        {
            get { return BaseEntityProperty.ToText(Value); }
        }

        public object LookUpValue
        {
            get { return Base != null ? Base.LookUpValue : lookUpValue; }
            set { if (Base != null) Base.LookUpValue = value; else lookUpValue = value; }
        }

        public object LookUpCodeValue
        {
            get { return Base != null ? Base.LookUpCodeValue : lookUpCodeValue; }
            set { if (Base != null) Base.LookUpCodeValue = value; else lookUpCodeValue = value; }
        }

        public bool PrimaryKey
        {
            get { return Mapping != null && Mapping.Base != null && Mapping.Base.PrimaryKey; }
        }

        /// <summary>
        /// How a search compares the value: EQ, NE, GT, GE, LT, LE, LIKE, NOTLIKE, ISNULL,
        /// ISNOTNULL, IN, NOTIN or BETWEEN; "" compares for equality (see BusinessEntitySearchCondition).
        /// </summary>
        public string SearchOperator { get; set; } = "";

        /// <summary>
        /// The comma-separated values an IN or NOTIN search compares with.
        /// </summary>
        public string SearchOperatorInValues { get; set; } = "";

        /// <summary>
        /// The look-up whose values an IN or NOTIN search compares with.
        /// </summary>
        public string SearchOperatorInLookUp { get; set; } = "";

        /// <summary>
        /// The upper bound of a range search; the value is the lower one.
        /// </summary>
        public object SearchRangeEndValue
        {
            get { return searchRangeEndValue; }
            set { searchRangeEndValue = BaseEntityProperty.ConvertValue(value, DataType); }
        }

        public string NavigateUrl { get; set; } = "";

        public string ValidationErrorMessage { get; set; } = "";

        public bool HideFromUI { get; set; }

        public bool Required { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// The property a list is ordered on.
        /// </summary>
        public bool RuntimeOrderFieldActive { get; set; }

        /// <summary>
        /// The value of the property's source ("BaseEntity:{base entity}.{property}") in its
        /// entity, which a signature property must hold; the value itself when there is no such
        /// source.
        /// </summary>
        public object SourceCalculatedValue
        {
            get
            {
                string identifier = Mapping != null ? Mapping.Source.Identifier : "";
                BaseEntityProperty source = BusinessEntity != null && identifier.StartsWith("BaseEntity:") ? BaseEntity.FindField(BusinessEntity.BaseEntities, identifier.Substring("BaseEntity:".Length)) : null;
                return source != null ? source.Value : Value;
            }
        }

        /// <summary>
        /// True when a search on this property restricts the rows: it has a value, an operator or
        /// IN values.
        /// </summary>
        public bool IsSearchCondition
        {
            get { return ValueToString.Length > 0 || SearchOperator.Length > 0 || SearchOperatorInValues.Length > 0; }
        }

        /// <summary>
        /// Clears the value and every search setting.
        /// </summary>
        public void ClearValue()
        {
            Value = null;
            LookUpValue = null;
            LookUpCodeValue = null;
            SearchOperator = "";
            SearchOperatorInValues = "";
            SearchOperatorInLookUp = "";
            SearchRangeEndValue = null;
            NavigateUrl = "";
            ValidationErrorMessage = "";
        }

        private string DataType
        {
            get { return Mapping != null ? Mapping.DataType : (Base != null && Base.Mapping != null ? Base.Mapping.DataType : null); }
        }
    }

    public class BusinessEntityProperties : List<BusinessEntityProperty>
    {
        /// <summary>
        /// The first primary key property, or null.
        /// </summary>
        public BusinessEntityProperty KeyProperty
        {
            get { return Find(p => p.PrimaryKey); }
        }

        /// <summary>
        /// The values of the identifier-part properties joined by spaces; the key when none is
        /// one.
        /// </summary>
        public string EntityIdentifier
        {
            get
            {
                List<string> parts = FindAll(p => p.Mapping != null && p.Mapping.IdentifierPart).ConvertAll(p => p.ValueToString);
                if (parts.Count > 0) return string.Join(" ", parts);
                return KeyProperty != null ? KeyProperty.ValueToString : "";
            }
        }

        public List<IRuleBusinessEntityProperty> GetRuleProperties()
        {
            return ConvertAll<IRuleBusinessEntityProperty>(p => p);
        }

        /// <summary>
        /// The properties that the rules engine holds as IRuleBusinessEntityProperty; null for
        /// null.
        /// </summary>
        public static BusinessEntityProperties GetProperties(List<IRuleBusinessEntityProperty> ruleProperties)
        {
            if (ruleProperties == null) return null;
            BusinessEntityProperties properties = new BusinessEntityProperties();
            properties.AddRange(ruleProperties.Cast<BusinessEntityProperty>());
            return properties;
        }
    }
}
