using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    // PLACEHOLDERS written with the entity model (issue 6, branch be) so that the entity types
    // build; ValueEvaluatorContext, ValueEvaluator and ConstraintEvaluator are written by the
    // helper that owns the evaluators and replace this file. The members are those the first
    // commit calls. They evaluate nothing: every Evaluate* reports that it did not apply, and a
    // constraint list holds only when it is empty.

    public class ValueEvaluatorContext
    {
        public ValueEvaluatorContext(IBusinessEntity businessEntity)
        {
            BusinessEntity = businessEntity;
        }

        public IBusinessEntity BusinessEntity { get; }
    }

    public class ValueEvaluator
    {
        public ValueEvaluator(ValueEvaluatorContext context) : this(context, "")
        {
        }

        public ValueEvaluator(ValueEvaluatorContext context, string errorPrefix)
        {
        }

        public Errors Errors { get; } = new Errors();

        public object Value { get; private set; }

        public bool EvaluateBasementCall(string function, string domain, string identifier) => false;

        public bool EvaluateBasementCall(BasementCallConfiguration basementCall, string domain, string identifier) => false;

        public bool EvaluateSecurityProperty(string expression, bool required = false) => false;

        public bool EvaluateConstant(string expression) => false;
    }

    public class ConstraintEvaluator
    {
        private readonly List<SilverExportConstraint> constraints;

        public ConstraintEvaluator(List<SilverExportConstraint> constraints)
        {
            this.constraints = constraints;
        }

        public Errors Errors { get; } = new Errors();

        public bool Evaluate(IBusinessEntity businessEntity) => constraints == null || constraints.Count == 0;
    }
}
