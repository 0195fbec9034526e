using System.Net;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The URL a UrlConstruction describes: BasePath, then "?name=value&amp;..." for its parameters.
    /// A parameter value is an expression of the entity (see ValueEvaluator:
    /// "BusinessEntity:{base entity}.{field}", "BusinessEntityProperty:{property}",
    /// "SilverSession.{property}", "Constant:{name}"), whose value is URL-encoded, or literal text.
    /// ApplyBusinessEntity evaluates them on the entity the URL starts from; a value prefixed
    /// "TargetEntity:" is evaluated by ApplyTargetEntity instead, on the record made from it
    /// (e.g. its new key), and is empty until then.
    /// </summary>
    public class NavigateURL
    {
        private const string TargetPrefix = "TargetEntity:";

        private readonly string[] values;

        public NavigateURL(UrlConstruction configuration)
        {
            Configuration = configuration;
            values = new string[configuration.Parameters.Count];
        }

        public UrlConstruction Configuration { get; }

        public Errors Errors { get; } = new Errors();

        public string Url
        {
            get
            {
                List<UrlConstructionParameter> parameters = Configuration.Parameters;
                IEnumerable<string> pairs = parameters.Select((p, i) => p.Name + "=" + (values[i] ?? ""));
                return Configuration.BasePath + (parameters.Count > 0 ? "?" + string.Join("&", pairs) : "");
            }
        }

        public void ApplyBusinessEntity(IBusinessEntity businessEntity)
        {
            Apply(businessEntity, false);
        }

        public void ApplyTargetEntity(IBusinessEntity businessEntity)
        {
            Apply(businessEntity, true);
        }

        public override string ToString()
        {
            return Url;
        }

        private void Apply(IBusinessEntity businessEntity, bool target)
        {
            ValueEvaluatorContext context = new ValueEvaluatorContext(businessEntity);
            for (int i = 0; i < values.Length; i++)
            {
                string value = Configuration.Parameters[i].Value ?? "";
                if (value.StartsWith(TargetPrefix, StringComparison.Ordinal) != target) continue;
                if (target) value = value.Substring(TargetPrefix.Length);
                ValueEvaluator evaluator = new ValueEvaluator(context, "NavigateURL: ");
                if (evaluator.EvaluateBusinessEntityProperty(value) || evaluator.EvaluateSecurityProperty(value) || evaluator.EvaluateConstant(value))
                {
                    Errors.AddRange(evaluator.Errors);
                    value = WebUtility.UrlEncode(evaluator.ValueToString);
                }
                values[i] = value;
            }
        }
    }
}
