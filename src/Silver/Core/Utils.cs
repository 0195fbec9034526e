/*
 * Converts values to and from XML text by data type, after Token folds database type names such as
 * bit, money, uniqueidentifier or varbinary onto the canonical tokens. XmlEncode accepts either
 * the typed value or anything whose text parses to it, while XmlDecode returns the typed value. An
 * unknown token passes through both directions as invariant-culture text.
 */
using System.Globalization;
using System.Xml;

namespace Silver.Core
{
    /// <summary>
    /// Turns values into the text that XML documents carry and back, by data-type token
    /// ("guid", "string", "date", "datetime", "int", "boolean", "decimal", "binary" as base64, ...).
    /// A null value is written as empty text, and empty text reads back as null.
    /// </summary>
    public static class Utils
    {
        public static string XmlEncode(object value, string dataType)
        {
            if (value == null) return "";
            switch (Token(dataType))
            {
                case "guid": return (value is Guid guid ? guid : Guid.Parse(value.ToString())).ToString();
                case "date": return XmlConvert.ToString(ToDateTime(value), "yyyy-MM-dd");
                case "datetime": return XmlConvert.ToString(ToDateTime(value), "yyyy-MM-ddTHH:mm:ss.fff");
                // Goes through Int64 with invariant culture, so both the string "42" and a long
                // encode, and a double 42.7 is rounded by Convert.ToInt64 to 43.
                case "int": return XmlConvert.ToString(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                // A value that is not a bool goes through its lowercased text, so "True" from
                // bool.ToString or an int 1 from a bit column both encode as true; other text
                // throws FormatException.
                case "boolean": return XmlConvert.ToString(value is bool b ? b : XmlConvert.ToBoolean(value.ToString().ToLowerInvariant()));
                case "decimal": return XmlConvert.ToString(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                case "double": return XmlConvert.ToString(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                case "binary": return Convert.ToBase64String((byte[])value);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static object XmlDecode(string value, string dataType)
        {
            string token = Token(dataType);
            // Only the string token keeps the input as given, so null stays null and empty text
            // stays empty; every other token gives null.
            if (string.IsNullOrEmpty(value)) return token == "string" ? value : null;
            switch (token)
            {
                case "guid": return Guid.Parse(value);
                // Drops any time part, matching the date encoder, which writes none.
                case "date": return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Unspecified).Date;
                case "datetime": return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Unspecified);
                case "int": return XmlConvert.ToInt32(value);
                case "boolean": return XmlConvert.ToBoolean(value.ToLowerInvariant());
                case "decimal": return XmlConvert.ToDecimal(value);
                case "double": return XmlConvert.ToDouble(value);
                case "binary": return Convert.FromBase64String(value);
                default: return value;
            }
        }

        private static DateTime ToDateTime(object value)
        {
            return value is DateTime dateTime ? dateTime : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        private static string Token(string dataType)
        {
            // A null data type counts as string, and surrounding spaces and case are ignored, so "
            // Bit " becomes "bit" and then "boolean".
            string token = (dataType ?? "string").Trim().ToLowerInvariant();
            switch (token)
            {
                case "uniqueidentifier": return "guid";
                case "bool": case "bit": return "boolean";
                case "integer": case "int32": case "int64": case "long": case "smallint": return "int";
                case "money": case "numeric": return "decimal";
                case "float": case "real": return "double";
                case "varbinary": case "image": return "binary";
                case "smalldatetime": case "datetime2": return "datetime";
                default: return token;
            }
        }
    }
}
