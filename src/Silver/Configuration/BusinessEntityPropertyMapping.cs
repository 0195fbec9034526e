using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A property of a business entity. It is read from the same Property element as its base
    /// property (BaseEntityPropertyMapping), so one element carries both; the label, input and
    /// look-up settings of the base property are copied. Its own attributes (text defaults to "",
    /// flags to false): propertyName (default the element's name), type ("PROPERTY", or
    /// "Injection" for a property of no base entity), ordinalPosition (0: after the ordered ones),
    /// identifierPart (default primaryKey), required, hideFromUI, hideFromUIFunction, domain,
    /// identifier, listColumnField, showInService, listColumnFieldFunction, listDomain,
    /// listIdentifier, searchField, orderField, orderDirection (OrderDirectionEnum), isSignature,
    /// isForeignKeySegment, synchMasterPropertyName, dataStorage, serverValidation,
    /// serverValidationFunction, serverValidationDomain, serverValidationDomainIdentifier,
    /// serverValidationErrorMessage.
    /// </summary>
    public class BusinessEntityPropertyMapping
    {
        public BusinessEntityPropertyMapping()
        {
        }

        /// <summary>
        /// A mapping that shows the base property as it is.
        /// </summary>
        public BusinessEntityPropertyMapping(BaseEntityPropertyMapping baseMapping)
        {
            Base = baseMapping;
            PropertyName = baseMapping.BaseEntityPropertyName;
            DataType = baseMapping.DataType;
            IdentifierPart = baseMapping.PrimaryKey;
            Type = baseMapping.BaseEntityName.Length > 0 ? "PROPERTY" : "Injection";
            Source.Identifier = baseMapping.BaseEntityName.Length > 0 ? "BaseEntity:" + baseMapping.BaseEntityName + "." + baseMapping.BaseEntityPropertyName : "";
            Label.LabelText = baseMapping.LabelControl.LabelText;
            Label.LookUp = baseMapping.LabelControl.LookUp;
            Input.ReadOnly = baseMapping.InputControl.ReadOnly;
            Input.MaxLength = baseMapping.InputControl.MaxLength;
            Input.EntryHelper = baseMapping.InputControl.EntryHelper;
            Input.LookUp = baseMapping.InputControl.LookUp;
        }

        internal BusinessEntityPropertyMapping(BaseEntityPropertyMapping baseMapping, XmlNode node) : this(baseMapping)
        {
            PropertyName = ConfigXml.Text(node, "propertyName", PropertyName);
            Type = ConfigXml.Text(node, "type", Type);
            OrdinalPosition = ConfigXml.Int(node, "ordinalPosition");
            IdentifierPart = ConfigXml.Bool(node, "identifierPart", IdentifierPart);
            Input.Required = ConfigXml.Bool(node, "required");
            HideFromUI = ConfigXml.Bool(node, "hideFromUI");
            HideFromUIFunction = ConfigXml.Text(node, "hideFromUIFunction");
            HideFromUIBasementCall = BasementCallConfiguration.Parse(node, "HideFromUIBasementCall");
            List.ListColumnFieldBasementCall = BasementCallConfiguration.Parse(node, "ListColumnFieldBasementCall");
            Validators.ServerValidationBasementCall = BasementCallConfiguration.Parse(node, "ServerValidationBasementCall");
            Domain = ConfigXml.Text(node, "domain");
            Identifier = ConfigXml.Text(node, "identifier");
            List.ListColumnField = ConfigXml.Bool(node, "listColumnField");
            List.ShowInServiceSet = node.Attributes["showInService"] != null;
            List.ShowInService = ConfigXml.Bool(node, "showInService");
            List.ListColumnFieldFunction = ConfigXml.Text(node, "listColumnFieldFunction");
            List.Domain = ConfigXml.Text(node, "listDomain");
            List.Identifier = ConfigXml.Text(node, "listIdentifier");
            Search.SearchField = ConfigXml.Bool(node, "searchField");
            Order.OrderField = ConfigXml.Bool(node, "orderField");
            Order.OrderDirection = ConfigXml.Enum(node, "orderDirection", OrderDirectionEnum.None);
            Source.IsSignature = ConfigXml.Bool(node, "isSignature");
            IsForeignKeySegment = ConfigXml.Bool(node, "isForeignKeySegment");
            SynchMasterPropertyName = ConfigXml.Text(node, "synchMasterPropertyName");
            DataStorage = ConfigXml.Text(node, "dataStorage");
            Validators.ServerValidation = ConfigXml.Bool(node, "serverValidation");
            Validators.ServerValidationFunction = ConfigXml.Text(node, "serverValidationFunction");
            Validators.ServerValidationDomain = ConfigXml.Text(node, "serverValidationDomain");
            Validators.ServerValidationDomainIdentifier = ConfigXml.Text(node, "serverValidationDomainIdentifier");
            Validators.ServerValidationErrorMessage = ConfigXml.Text(node, "serverValidationErrorMessage");
        }

        public string PropertyName { get; set; } = "";

        public string Type { get; set; } = "PROPERTY";

        public string DataType { get; set; } = "string";

        public int OrdinalPosition { get; set; }

        /// <summary>
        /// Whether the property's value is part of the entity's identifier.
        /// </summary>
        public bool IdentifierPart { get; set; }

        public BaseEntityPropertyMapping Base { get; set; }

        public PropertyLabelConfiguration Label { get; } = new PropertyLabelConfiguration();

        public PropertyInputConfiguration Input { get; } = new PropertyInputConfiguration();

        public bool HideFromUI { get; set; }

        public string HideFromUIFunction { get; set; } = "";

        public BasementCallConfiguration HideFromUIBasementCall { get; set; }

        /// <summary>
        /// The domain and identifier HideFromUIFunction is evaluated in.
        /// </summary>
        public string Domain { get; set; } = "";

        public string Identifier { get; set; } = "";

        public PropertyListConfiguration List { get; } = new PropertyListConfiguration();

        public PropertySearchConfiguration Search { get; } = new PropertySearchConfiguration();

        public PropertyOrderConfiguration Order { get; } = new PropertyOrderConfiguration();

        public PropertySourceConfiguration Source { get; } = new PropertySourceConfiguration();

        public PropertyValidatorsConfiguration Validators { get; } = new PropertyValidatorsConfiguration();

        /// <summary>
        /// A key segment that links a synched base entity to its master.
        /// </summary>
        public bool IsForeignKeySegment { get; set; }

        /// <summary>
        /// The property of the master whose value a foreign key segment takes.
        /// </summary>
        public string SynchMasterPropertyName { get; set; } = "";

        /// <summary>
        /// For a file property: the name of the property that stores the file.
        /// </summary>
        public string DataStorage { get; set; } = "";
    }

    public class BusinessEntityPropertyMappings : List<BusinessEntityPropertyMapping>
    {
    }

    /// <summary>
    /// A Property element of a BaseEntity: name (the stored field), dataType (default "string"),
    /// primaryKey, keepUnique, treatAsBoolean, booleanTrueValue (default "1"), booleanFalseValue
    /// (default "0"), readOnly, maxLength (default 0), entryHelper, labelText and lookUp (the name
    /// of a LookUps/LookUp of the document, for both the input and the label).
    /// </summary>
    public class BaseEntityPropertyMapping
    {
        public BaseEntityPropertyMapping()
        {
        }

        internal BaseEntityPropertyMapping(XmlNode node, string baseEntityName)
        {
            BaseEntityName = baseEntityName;
            BaseEntityPropertyName = ConfigXml.Text(node, "name");
            DataType = ConfigXml.Text(node, "dataType", "string");
            PrimaryKey = ConfigXml.Bool(node, "primaryKey");
            KeepUnique = ConfigXml.Bool(node, "keepUnique");
            TreatAsBoolean = ConfigXml.Bool(node, "treatAsBoolean");
            BooleanTrueValue = ConfigXml.Text(node, "booleanTrueValue", "1");
            BooleanFalseValue = ConfigXml.Text(node, "booleanFalseValue", "0");
            InputControl.ReadOnly = ConfigXml.Bool(node, "readOnly");
            InputControl.MaxLength = ConfigXml.Int(node, "maxLength");
            InputControl.EntryHelper = ConfigXml.Text(node, "entryHelper");
            LabelControl.LabelText = ConfigXml.Text(node, "labelText");
            XmlNode lookUpNode = ConfigXml.Named(node.OwnerDocument, "LookUps/LookUp", ConfigXml.Text(node, "lookUp", null));
            if (lookUpNode != null)
            {
                InputControl.LookUp = new LookUpConfiguration(lookUpNode);
                LabelControl.LookUp = InputControl.LookUp;
            }
        }

        public string BaseEntityName { get; set; } = "";

        public string BaseEntityPropertyName { get; set; } = "";

        public string DataType { get; set; } = "string";

        public bool PrimaryKey { get; set; }

        /// <summary>
        /// No two records may hold the same value.
        /// </summary>
        public bool KeepUnique { get; set; }

        /// <summary>
        /// Stored as BooleanTrueValue or BooleanFalseValue, shown as a boolean.
        /// </summary>
        public bool TreatAsBoolean { get; set; }

        public string BooleanTrueValue { get; set; } = "1";

        public string BooleanFalseValue { get; set; } = "0";

        public PropertyInputConfiguration InputControl { get; } = new PropertyInputConfiguration();

        public PropertyLabelConfiguration LabelControl { get; } = new PropertyLabelConfiguration();
    }

    public class PropertyInputConfiguration
    {
        public bool Required { get; set; }

        public bool ReadOnly { get; set; }

        public int MaxLength { get; set; }

        public string EntryHelper { get; set; } = "";

        public string ControlType { get; set; } = "";

        public LookUpConfiguration LookUp { get; set; }
    }

    public class PropertyLabelConfiguration
    {
        public string LabelText { get; set; } = "";

        public string ControlType { get; set; } = "";

        public LookUpConfiguration LookUp { get; set; }
    }

    public class PropertyListConfiguration
    {
        public bool ListColumnField { get; set; }

        /// <summary>
        /// ShowInService holds only when ShowInServiceSet; otherwise list columns not hidden from
        /// the UI are shown.
        /// </summary>
        public bool ShowInServiceSet { get; set; }

        public bool ShowInService { get; set; }

        public string ListColumnFieldFunction { get; set; } = "";

        public BasementCallConfiguration ListColumnFieldBasementCall { get; set; }

        public string Domain { get; set; } = "";

        public string Identifier { get; set; } = "";
    }

    public class PropertySearchConfiguration
    {
        public bool SearchField { get; set; }
    }

    public class PropertyOrderConfiguration
    {
        public bool OrderField { get; set; }

        public OrderDirectionEnum OrderDirection { get; set; }
    }

    public class PropertySourceConfiguration
    {
        /// <summary>
        /// "BaseEntity:{base entity}.{property}", or "" for a property of no base entity.
        /// </summary>
        public string Identifier { get; set; } = "";

        public bool IsSignature { get; set; }
    }

    public class PropertyValidatorsConfiguration
    {
        public bool ServerValidation { get; set; }

        public string ServerValidationFunction { get; set; } = "";

        public string ServerValidationDomain { get; set; } = "";

        public string ServerValidationDomainIdentifier { get; set; } = "";

        public string ServerValidationErrorMessage { get; set; } = "";

        public BasementCallConfiguration ServerValidationBasementCall { get; set; }
    }
}
