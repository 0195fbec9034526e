using System.Data.OleDb;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Evaluates one configured value in a context. Each Evaluate* method returns false when the
    /// text is not of its kind (the caller then tries the next kind, and finally takes the text
    /// literally), and true when it is, with the result in Value or the reasons in Errors.
    /// The kinds:
    /// - constant: "Constant:Now", "Constant:Today", "Constant:NewGuid", "Constant:True",
    ///   "Constant:False", "Constant:Null", "Constant:Empty";
    /// - business entity property: "BusinessEntityProperty:{property}", or
    ///   "BusinessEntity:{base entity}.{field}" for a stored field;
    /// - security property: "SilverSession.{property}", a property of the session;
    /// - basement call: a BasementCallConfiguration (its query, whose ? markers take the values
    ///   of its parameters in order, read as its DataType), or a function: the text
    ///   "[dataType:]name(argument, ...)", which runs "SELECT name(?, ...)" with the arguments'
    ///   values as parameters (a nested call stays inline) and reads the value as dataType when
    ///   one is given, else as the database returns it.
    /// A parameter or argument is one of the expressions above, a 'quoted' text, NULL, a number,
    /// the name of a property of the entity, or else the text itself. A call runs on the OleDB
    /// domain of its identifier in the context's solution (the context's own domain and
    /// identifier when it names neither); its first column of its first row is the value.
    /// Results are kept as SilverBasementCallCacheItems: those that read the entity in the
    /// entity's cache, the others in the session's persistent cache when there is one, else in
    /// the global cache; a result is reused for the same query, domain, identifier and values.
    /// </summary>
    public class ValueEvaluator
    {
        private const string ConstantPrefix = "Constant:";
        private const string PropertyPrefix = "BusinessEntityProperty:";
        private const string BaseFieldPrefix = "BusinessEntity:";
        private const string SessionPrefix = "SilverSession.";

        private static readonly Regex Function = new Regex(
            @"^\s*(?:(?<type>boolean|bool|bit|int|integer|string|guid|date|datetime|decimal|double)\s*:\s*)?(?<call>[A-Za-z_][\w.]*\(.*\))\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex Call = new Regex(@"^(?<name>[A-Za-z_][\w.]*)\((?<arguments>.*)\)$", RegexOptions.Singleline);

        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            { "guid", typeof(Guid) }, { "int", typeof(int) }, { "datetime", typeof(DateTime) }, { "boolean", typeof(bool) },
            { "decimal", typeof(decimal) }, { "double", typeof(double) }
        };

        private readonly ValueEvaluatorContext context;
        private readonly string errorPrefix;

        public ValueEvaluator(ValueEvaluatorContext context) : this(context, "")
        {
        }

        /// <param name="errorPrefix">Put before each error message.</param>
        public ValueEvaluator(ValueEvaluatorContext context, string errorPrefix)
        {
            this.context = context ?? new ValueEvaluatorContext((IBusinessEntity)null);
            this.errorPrefix = errorPrefix ?? "";
        }

        public Errors Errors { get; } = new Errors();

        public object Value { get; private set; }

        /// <summary>
        /// The value as invariant text; "" for null.
        /// </summary>
        public string ValueToString
        {
            get { return BaseEntityProperty.ToText(Value); }
        }

        /// <summary>
        /// The cache item of the last basement call evaluated.
        /// </summary>
        internal SilverBasementCallCacheItem CacheItem { get; private set; }

        public bool EvaluateConstant(string expression)
        {
            return Evaluate(expression, ConstantPrefix, (text, errors) => Constant(text, errors));
        }

        public bool EvaluateBusinessEntityProperty(string expression)
        {
            return Evaluate(expression, PropertyPrefix, (text, errors) => EntityValue(text, errors))
                   || Evaluate(expression, BaseFieldPrefix, (text, errors) => EntityValue(text, errors));
        }

        public bool EvaluateSecurityProperty(string expression)
        {
            return EvaluateSecurityProperty(expression, true);
        }

        /// <param name="required">When false, a property the session does not have gives null
        /// instead of an error.</param>
        public bool EvaluateSecurityProperty(string expression, bool required)
        {
            return Evaluate(expression, SessionPrefix, (text, errors) => SecurityValue(text, required, errors));
        }

        /// <summary>
        /// False only for a null call.
        /// </summary>
        public bool EvaluateBasementCall(BasementCallConfiguration basementCall, string domain, string identifier)
        {
            if (basementCall == null) return false;
            Errors problems = new Errors();
            List<object> values = new List<object>();
            bool readsEntity = false;
            foreach (string parameter in basementCall.Parameters) values.Add(Resolve(parameter, ref readsEntity, problems));
            Run(basementCall.Name, basementCall.Query, basementCall.Query, values, readsEntity, basementCall.DataType, domain, identifier, problems);
            return true;
        }

        /// <summary>
        /// False when the text is not a function, "[dataType:]name(argument, ...)".
        /// </summary>
        public bool EvaluateBasementCall(string function, string domain, string identifier)
        {
            Match match = Function.Match(function ?? "");
            if (!match.Success) return false;
            Errors problems = new Errors();
            List<object> values = new List<object>();
            bool readsEntity = false;
            string sql = "SELECT " + Render(match.Groups["call"].Value, values, ref readsEntity, problems);
            Run(function, function, sql, values, readsEntity, match.Groups["type"].Success ? match.Groups["type"].Value : null, domain, identifier, problems);
            return true;
        }

        /// <summary>
        /// True when the check's function (Method), else its basement call, evaluates to true.
        /// Evaluation errors deny and go to errors, and so does a check with neither (missing).
        /// </summary>
        internal bool EvaluateSecurityCheck(SecurityConfiguration check, Errors errors, string missing)
        {
            bool applies = EvaluateBasementCall(check.Method, check.Domain, check.Identifier) || EvaluateBasementCall(check.MethodBasementCall, check.Domain, check.Identifier);
            errors.AddRange(Errors);
            if (!applies) errors.Add(new Error(missing));
            return applies && Errors.Count == 0 && Value is bool allowed && allowed;
        }

        private bool Evaluate(string expression, string prefix, Func<string, Errors, object> evaluate)
        {
            string text = (expression ?? "").Trim();
            if (!text.StartsWith(prefix, StringComparison.Ordinal)) return false;
            Errors problems = new Errors();
            Value = evaluate(text, problems);
            Report(problems);
            return true;
        }

        private void Report(IEnumerable<Error> problems)
        {
            foreach (Error error in problems) Errors.Add(new Error(errorPrefix + error.Message));
        }

        private static object Constant(string expression, Errors errors)
        {
            switch (expression.Substring(ConstantPrefix.Length).Trim().ToLowerInvariant())
            {
                case "now": return DateTime.Now;
                case "today": return DateTime.Today;
                case "newguid": return Guid.NewGuid();
                case "true": return true;
                case "false": return false;
                case "null": return null;
                case "empty": return "";
            }
            errors.Add(new Error("Unknown constant [" + expression + "]"));
            return null;
        }

        private object EntityValue(string expression, Errors errors)
        {
            IBusinessEntity entity = context.BusinessEntity;
            if (entity == null)
            {
                errors.Add(new Error("No business entity to read [" + expression + "] from"));
                return null;
            }
            if (expression.StartsWith(PropertyPrefix, StringComparison.Ordinal))
            {
                BusinessEntityProperty property = entity.FindBusinessEntityProperty(expression.Substring(PropertyPrefix.Length).Trim());
                if (property != null) return property.Value;
            }
            else
            {
                BaseEntityProperty field = BaseEntity.FindField(entity.BaseEntities, expression.Substring(BaseFieldPrefix.Length));
                if (field != null) return field.Value;
            }
            errors.Add(new Error("Property [" + expression + "] not found"));
            return null;
        }

        private object SecurityValue(string expression, bool required, Errors errors)
        {
            string name = expression.Substring(SessionPrefix.Length).Trim();
            BusinessEntityProperty property = context.SecurityProperties == null ? null : context.SecurityProperties.Find(p => p.Name == name);
            if (property != null) return property.Value;
            if (required) errors.Add(new Error("Security property [" + name + "] not found"));
            return null;
        }

        /// <summary>
        /// The value of a parameter or argument; readsEntity is set when it comes from the entity.
        /// </summary>
        private object Resolve(string parameter, ref bool readsEntity, Errors errors)
        {
            string text = (parameter ?? "").Trim();
            if (text.StartsWith(PropertyPrefix, StringComparison.Ordinal) || text.StartsWith(BaseFieldPrefix, StringComparison.Ordinal))
            {
                readsEntity = true;
                return EntityValue(text, errors);
            }
            if (text.StartsWith(SessionPrefix, StringComparison.Ordinal)) return SecurityValue(text, true, errors);
            if (text.StartsWith(ConstantPrefix, StringComparison.Ordinal)) return Constant(text, errors);
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'') return text.Substring(1, text.Length - 2).Replace("''", "'");
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long whole)) return whole;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number)) return number;
            BusinessEntityProperty property = context.BusinessEntity == null ? null : context.BusinessEntity.FindBusinessEntityProperty(text);
            if (property == null) return text;
            readsEntity = true;
            return property.Value;
        }

        /// <summary>
        /// The SQL of a call: each argument a ? marker with its value added to values, except a
        /// nested call, which is rendered in place.
        /// </summary>
        private string Render(string call, List<object> values, ref bool readsEntity, Errors errors)
        {
            Match match = Call.Match(call.Trim());
            List<string> arguments = new List<string>();
            foreach (string argument in SplitArguments(match.Groups["arguments"].Value))
            {
                if (Call.IsMatch(argument.Trim()))
                {
                    arguments.Add(Render(argument, values, ref readsEntity, errors));
                    continue;
                }
                values.Add(Resolve(argument, ref readsEntity, errors));
                arguments.Add("?");
            }
            return match.Groups["name"].Value + "(" + string.Join(", ", arguments) + ")";
        }

        /// <summary>
        /// The arguments at the top level: commas inside quotes or parentheses do not split.
        /// </summary>
        private static List<string> SplitArguments(string text)
        {
            List<string> arguments = new List<string>();
            if (text.Trim().Length == 0) return arguments;
            StringBuilder current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    arguments.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            arguments.Add(current.ToString());
            return arguments;
        }

        private void Run(string name, string query, string sql, List<object> values, bool readsEntity, string dataType, string domain, string identifier, Errors problems)
        {
            if (string.IsNullOrEmpty(domain) && string.IsNullOrEmpty(identifier))
            {
                domain = context.Domain;
                identifier = context.Identifier;
            }
            string parameters = domain + "|" + identifier + "|" + string.Join("|", values.Select(v => BaseEntityProperty.ToText(v)));
            List<SilverBasementCallCacheItem> cache = Cache(readsEntity);
            SilverBasementCallCacheItem item = cache.Find(i => i.Valid && i.Query == query && i.Parameters == parameters);
            if (item == null)
            {
                cache.RemoveAll(i => i.Query == query && i.Parameters == parameters);
                item = new SilverBasementCallCacheItem { Name = name ?? "", Query = query, Parameters = parameters };
                item.Errors.AddRange(problems);
                if (problems.Count == 0) Execute(item, sql, values, dataType, domain, identifier);
                cache.Add(item);
            }
            CacheItem = item;
            Value = item.Value;
            Report(item.Errors);
        }

        private List<SilverBasementCallCacheItem> Cache(bool readsEntity)
        {
            if (readsEntity && context.EntityBasementCallCache != null) return context.EntityBasementCallCache;
            List<SilverBasementCallCacheItem> session = !readsEntity && context.PersistentBasementCallCache != null ? context.PersistentBasementCallCache.GetBasementCallCacheItems() : null;
            return session ?? context.GlobalBasementCallCache ?? (context.GlobalBasementCallCache = new SilverBasementCallCache());
        }

        /// <summary>
        /// Runs the call; the item is Valid when the query could be sent (its errors then tell
        /// why it failed), not when there is no OleDB domain to send it to.
        /// </summary>
        private void Execute(SilverBasementCallCacheItem item, string sql, List<object> values, string dataType, string domain, string identifier)
        {
            string label = "Basement call [" + item.Name + "]: ";
            if (!string.IsNullOrEmpty(domain) && !domain.Equals("OleDB", StringComparison.OrdinalIgnoreCase))
            {
                item.Errors.Add(new Error(label + "domain [" + domain + "] has no basement calls"));
                return;
            }
            SilverSolutionConfiguration solution = context.SolutionConfiguration;
            string connectionString = SilverOleDBConnections.ConnectionString(solution, identifier);
            if (connectionString.Length == 0)
            {
                item.Errors.Add(new Error(label + "no OleDB domain [" + identifier + "] in solution [" + (solution != null ? solution.Name : context.SolutionName) + "]"));
                return;
            }
            item.Valid = true;
            try
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    connection.Open();
                    OleDbCommand command = SilverOleDBBusinessObject.Command(connection, sql, values);
                    item.Value = Convert(command.ExecuteScalar(), dataType, label, item.Errors);
                }
            }
            catch (Exception e)
            {
                item.Errors.Add(new Error(label + e.Message));
            }
        }

        /// <summary>
        /// The value read as the data type (BaseEntityProperty.ConvertValue; text for "string");
        /// a value that does not convert, and a missing boolean, is an error.
        /// </summary>
        private static object Convert(object value, string dataType, string label, Errors errors)
        {
            if (value is DBNull) value = null;
            if (dataType == null) return value;
            string token = BaseEntityProperty.Token(dataType);
            if (token == "string") return value == null ? null : BaseEntityProperty.ToText(value);
            object converted = BaseEntityProperty.ConvertValue(value, dataType);
            if ((converted == null && token == "boolean") || (converted != null && converted.GetType() != Types[token]))
            {
                errors.Add(new Error(label + "value [" + BaseEntityProperty.ToText(value) + "] is not of type [" + dataType + "]"));
                return null;
            }
            return converted;
        }
    }
}
