using System.Data;
using System.Data.OleDb;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Reads the rows of a look-up (LookUpConfiguration, OleDB domain): its value field and text
    /// field, ordered by the text, restricted by filters.
    /// </summary>
    public class SilverLookUpDataObject
    {
        private readonly BusinessEntityProperties securityProperties;
        private readonly SilverSolutionConfiguration solutionConfiguration;
        private readonly SilverDataObjectCacheController dataObjectCacheController;

        /// <param name="securityProperties">The session's; a filter value "SilverSession.{property}" takes its value.</param>
        /// <param name="solutionConfiguration">Whose OleDB domains a look-up without a connection string reads; without it, the application's central database.</param>
        /// <param name="dataObjectCacheController">Keeps the data sets read; null reads each time.</param>
        public SilverLookUpDataObject(BusinessEntityProperties securityProperties, SilverSolutionConfiguration solutionConfiguration, SilverDataObjectCacheController dataObjectCacheController, IWebClientExceptionHandler webClientExceptionHandler)
        {
            this.securityProperties = securityProperties;
            this.solutionConfiguration = solutionConfiguration;
            this.dataObjectCacheController = dataObjectCacheController;
        }

        public Errors Errors { get; } = new Errors();

        /// <summary>
        /// A data set with one table, named after the look-up, of its value and text fields. Each
        /// filter compares its field with its value (EQ when no operator; NE, GT, GE, LT, LE,
        /// LIKE, NOTLIKE, the signs, ISNULL, ISNOTNULL, and IN/NOTIN with comma-separated
        /// values), the value passed as a parameter. On failure the set is empty and Errors says why.
        /// </summary>
        public DataSet RetrieveDataSet(LookUpConfiguration lookUp, SilverLookUpFilters filters)
        {
            DataSet dataSet = new DataSet();
            LookUpDomainOleDB domain = lookUp.Domains.OleDB;
            List<string> fields = new[] { domain.ValueField, domain.TextField }.Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList();
            if (!string.Equals(lookUp.Domain, "OleDB", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(domain.Table) || fields.Count == 0)
            {
                Errors.Add(new Error("LookUp [" + lookUp.Name + "]: an OleDB table with a value or text field expected"));
                return dataSet;
            }
            string connectionString = ConnectionString(lookUp);
            if (connectionString.Length == 0)
            {
                Errors.Add(new Error("LookUp [" + lookUp.Name + "]: no connection for domain [" + lookUp.DomainIdentifier + "]"));
                return dataSet;
            }

            List<object> values = new List<object>();
            List<string> conditions = new List<string>();
            foreach (SilverLookUpFilter filter in filters ?? new SilverLookUpFilters())
            {
                string condition = Condition(filter, values);
                if (condition == null)
                {
                    Errors.Add(new Error("LookUp [" + lookUp.Name + "]: unknown filter operator [" + filter.Operator + "]"));
                    return dataSet;
                }
                conditions.Add(condition);
            }
            string sql = "SELECT " + string.Join(", ", fields.Select(Quote)) + " FROM " + Quote(domain.Table)
                         + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "")
                         + " ORDER BY " + Quote(string.IsNullOrEmpty(domain.TextField) ? domain.ValueField : domain.TextField);

            string key = "LookUp|" + lookUp.Name + "|" + connectionString + "|" + sql + "|" + string.Join("|", values.Select(BaseEntityProperty.ToText));
            DataSet cached = dataObjectCacheController != null ? dataObjectCacheController.Get(key) as DataSet : null;
            if (cached != null) return cached.Copy();
            try
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    OleDbCommand command = SilverOleDBBusinessObject.Command(connection, sql, values);
                    DataTable table = new DataTable(lookUp.Name);
                    new OleDbDataAdapter(command).Fill(table);
                    dataSet.Tables.Add(table);
                }
            }
            catch (Exception e)
            {
                Errors.Add(new Error("LookUp [" + lookUp.Name + "]: " + e.Message));
                return new DataSet();
            }
            if (dataObjectCacheController != null) dataObjectCacheController.Set(key, dataSet.Copy());
            return dataSet;
        }

        /// <summary>
        /// The SQL condition of a filter, its values added; null for an unknown operator.
        /// </summary>
        private string Condition(SilverLookUpFilter filter, List<object> values)
        {
            string op = BusinessEntitySearchCondition.OperatorName(filter.Operator);
            return SilverOleDBBusinessObject.Comparison(Quote(filter.PropertyName), op.Length == 0 ? "EQ" : op, () => Value(filter.PropertyValue),
                                                        () => (filter.PropertyValue ?? "").Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).Select(Value).ToList(), values);
        }

        /// <summary>
        /// A session or constant expression's value (see ValueEvaluator); a Guid for Guid text;
        /// else the text.
        /// </summary>
        private object Value(string text)
        {
            ValueEvaluatorContext context = new ValueEvaluatorContext(null, "", "", "", securityProperties, null, dataObjectCacheController);
            ValueEvaluator evaluator = new ValueEvaluator(context, "LookUp filter: ");
            if (evaluator.EvaluateSecurityProperty(text) || evaluator.EvaluateConstant(text))
            {
                Errors.AddRange(evaluator.Errors);
                return evaluator.Value;
            }
            return Guid.TryParse(text, out Guid guid) ? guid : (object)text;
        }

        /// <summary>
        /// The look-up's connection string, else its domain's in the solution, else (without a
        /// solution) the central database's when the identifier is the central one's or empty.
        /// </summary>
        private string ConnectionString(LookUpConfiguration lookUp)
        {
            if (!string.IsNullOrEmpty(lookUp.Domains.OleDB.ConnectionString)) return lookUp.Domains.OleDB.ConnectionString;
            string identifier = lookUp.DomainIdentifier ?? "";
            if (solutionConfiguration != null) return SilverOleDBConnections.ConnectionString(solutionConfiguration, identifier);
            SilverApplicationConfiguration application = SilverApplicationConfiguration.StaticApplicationConfiguration;
            if (application != null && (identifier.Length == 0 || identifier == application.UserDatabaseIdentifier)) return application.UserDatabaseConnectionString ?? "";
            return "";
        }

        private static string Quote(string name)
        {
            return string.Join(".", (name ?? "").Split('.').Select(part => "[" + part.Replace("]", "]]") + "]"));
        }
    }
}
