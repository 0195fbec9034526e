using System.Globalization;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// One stored field of a base entity (a column of its table or resource). The business
    /// objects read and write these values; a business entity property shows one of them.
    /// </summary>
    public class BaseEntityProperty
    {
        private object value;

        public BaseEntityProperty()
        {
        }

        public BaseEntityProperty(BaseEntityPropertyMapping mapping)
        {
            Mapping = mapping;
        }

        public BaseEntityPropertyMapping Mapping { get; set; }

        /// <summary>
        /// The stored field's name.
        /// </summary>
        public string Name
        {
            get { return Mapping != null ? Mapping.BaseEntityPropertyName : ""; }
        }

        /// <summary>
        /// Text is turned into the mapping's data type when it parses (see ConvertValue), so a
        /// guid column holds a Guid whether a store or a caller set it as text.
        /// </summary>
        public object Value
        {
            get { return value; }
            set { this.value = ConvertValue(value, Mapping != null ? Mapping.DataType : null); }
        }

        public string ValueToString
        {
            get { return ToText(Value); }
        }

        /// <summary>
        /// The text the property's look-up shows for its value.
        /// </summary>
        public object LookUpValue { get; set; }

        /// <summary>
        /// The code the property's look-up gives for its value.
        /// </summary>
        public object LookUpCodeValue { get; set; }

        public BaseEntityPropertyLookUp InputLookUp { get; set; }

        public BaseEntityPropertyLookUp LabelLookUp { get; set; }

        internal static string ToText(object value)
        {
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns a value into the data type a mapping names: DBNull becomes null; for guid, int,
        /// date/datetime, boolean, decimal and double, text that parses becomes that type (blank
        /// text becomes null) and other numbers are converted. Anything that does not convert is
        /// kept as it is, so a search pattern such as "12%" on an int column stays text.
        /// </summary>
        public static object ConvertValue(object value, string dataType)
        {
            if (value == null || value is DBNull) return null;
            string text = value as string;
            if (text != null && text.Trim().Length == 0 && Token(dataType) != "string") return null;
            try
            {
                switch (Token(dataType))
                {
                    case "guid":
                        if (text != null) return Guid.Parse(text);
                        if (value is byte[] bytes && bytes.Length == 16) return new Guid(bytes);
                        break;
                    case "int":
                        if (text != null) return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                        if (value is IConvertible && !(value is bool) && !(value is int) && !(value is DateTime)) return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        break;
                    case "datetime":
                        if (text != null) return DateTime.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "boolean":
                        if (text != null) return text.Trim() == "1" || bool.Parse(text.Trim() == "0" ? "false" : text.Trim());
                        if (value is IConvertible && !(value is bool)) return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
                        break;
                    case "decimal":
                        if (text != null) return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
                        if (value is IConvertible && !(value is decimal)) return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                        break;
                    case "double":
                        if (text != null) return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                        if (value is IConvertible && !(value is double)) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidCastException) { }
            return value;
        }

        internal static string Token(string dataType)
        {
            switch ((dataType ?? "string").Trim().ToLowerInvariant())
            {
                case "guid": case "uniqueidentifier": return "guid";
                case "int": case "integer": case "int32": case "smallint": return "int";
                case "date": case "datetime": case "smalldatetime": case "datetime2": return "datetime";
                case "boolean": case "bool": case "bit": return "boolean";
                case "decimal": case "money": case "numeric": return "decimal";
                case "double": case "float": case "real": return "double";
                default: return "string";
            }
        }
    }

    public class BaseEntityProperties : List<BaseEntityProperty>
    {
        /// <summary>
        /// The primary key field, or null.
        /// </summary>
        public BaseEntityProperty KeyProperty
        {
            get { return Find(p => p.Mapping != null && p.Mapping.PrimaryKey); }
        }
    }

    /// <summary>
    /// The look-up (its configuration) that an input or label of a base property shows values
    /// through.
    /// </summary>
    public class BaseEntityPropertyLookUp
    {
        public LookUpConfiguration Configuration { get; set; }
    }
}
