using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Checks constraints on an entity: each compares the property PropertyName names with a
    /// value, by Operator: EQ (also "" and =), NE (&lt;&gt;, !=), GT (&gt;), GE (&gt;=), LT (&lt;), LE (&lt;=),
    /// IN and NOTIN (the value a comma-separated list), ISNULL and ISNOTNULL (no value). The value
    /// comes from PropertyValueBasementCall, else from PropertyValue evaluated (as a function,
    /// an entity property, a security property or a constant; see ValueEvaluator), else it is
    /// PropertyValue's text; it is compared as the property's data type. Constraints without a
    /// property name or with an unknown operator are reported in Errors on construction.
    /// </summary>
    public class ConstraintEvaluator
    {
        private static readonly string[] Operators = { "EQ", "NE", "GT", "GE", "LT", "LE", "IN", "NOTIN", "ISNULL", "ISNOTNULL" };

        private readonly List<SilverExportConstraint> constraints;

        public ConstraintEvaluator(List<SilverExportConstraint> constraints)
        {
            this.constraints = constraints ?? new List<SilverExportConstraint>();
            foreach (SilverExportConstraint constraint in this.constraints)
            {
                if (string.IsNullOrEmpty(constraint.PropertyName)) Errors.Add(new Error("Constraint without propertyName"));
                if (!Operators.Contains(OperatorText(constraint))) Errors.Add(new Error("Constraint on [" + constraint.PropertyName + "]: unknown operator [" + constraint.Operator + "]"));
            }
        }

        public Errors Errors { get; } = new Errors();

        /// <summary>
        /// True when every constraint holds; a property not found or a value that cannot be
        /// evaluated fails its constraint and is reported in Errors.
        /// </summary>
        public bool Evaluate(IBusinessEntity businessEntity)
        {
            if (Errors.Count > 0) return false;
            ValueEvaluatorContext context = new ValueEvaluatorContext(businessEntity);
            bool holds = true;
            foreach (SilverExportConstraint constraint in constraints)
            {
                BusinessEntityProperty property = businessEntity.FindBusinessEntityProperty(constraint.PropertyName);
                if (property == null)
                {
                    Errors.Add(new Error("Constraint: property [" + constraint.PropertyName + "] not found"));
                    holds = false;
                    continue;
                }
                ValueEvaluator evaluator = new ValueEvaluator(context, "Constraint on [" + constraint.PropertyName + "]: ");
                object expected = constraint.PropertyValue;
                if (evaluator.EvaluateBasementCall(constraint.PropertyValueBasementCall, constraint.BasementDomain, constraint.BasementDomainIdentifier)
                    || evaluator.EvaluateBasementCall(constraint.PropertyValue, constraint.BasementDomain, constraint.BasementDomainIdentifier)
                    || evaluator.EvaluateBusinessEntityProperty(constraint.PropertyValue)
                    || evaluator.EvaluateSecurityProperty(constraint.PropertyValue)
                    || evaluator.EvaluateConstant(constraint.PropertyValue))
                {
                    expected = evaluator.Value;
                }
                if (evaluator.Errors.Count > 0)
                {
                    Errors.AddRange(evaluator.Errors);
                    holds = false;
                }
                else if (!Holds(OperatorText(constraint), property.Value, expected, property.Mapping != null ? property.Mapping.DataType : null))
                {
                    holds = false;
                }
            }
            return holds;
        }

        private static string OperatorText(SilverExportConstraint constraint)
        {
            string op = BusinessEntitySearchCondition.OperatorName(constraint.Operator);
            return op.Length == 0 ? "EQ" : op;
        }

        private static bool Holds(string op, object actual, object expected, string dataType)
        {
            switch (op)
            {
                case "ISNULL": return BaseEntityProperty.ToText(actual).Length == 0;
                case "ISNOTNULL": return BaseEntityProperty.ToText(actual).Length > 0;
                case "IN":
                case "NOTIN":
                    bool found = BaseEntityProperty.ToText(expected).Split(',').Any(v => Equal(actual, BaseEntityProperty.ConvertValue(v.Trim(), dataType)));
                    return found == (op == "IN");
            }
            expected = BaseEntityProperty.ConvertValue(expected, dataType);
            if (op == "EQ") return Equal(actual, expected);
            if (op == "NE") return !Equal(actual, expected);
            if (actual == null || expected == null) return false;
            int order = actual.GetType() == expected.GetType() && actual is IComparable comparable
                ? comparable.CompareTo(expected)
                : string.CompareOrdinal(BaseEntityProperty.ToText(actual), BaseEntityProperty.ToText(expected));
            return op == "GT" ? order > 0 : op == "GE" ? order >= 0 : op == "LT" ? order < 0 : order <= 0;
        }

        private static bool Equal(object actual, object expected)
        {
            return Equals(actual, expected) || BaseEntityProperty.ToText(actual) == BaseEntityProperty.ToText(expected);
        }
    }
}
