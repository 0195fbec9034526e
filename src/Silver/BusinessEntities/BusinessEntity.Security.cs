using Silver.Configuration;
using Silver.Core;
using Silver.Security;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Entity security and entity methods. Each CRUD operation is allowed when the entity holds a
    /// valid privileged action for its configuration name (PrivilegedActionSecurity), else when
    /// the configuration's Security has no check for that operation, else by that check: its
    /// Method or MethodBasementCall, which must evaluate to true.
    /// </summary>
    public partial class BusinessEntity
    {
        public bool ReadPermission()
        {
            return HasPermission("Read");
        }

        public bool CreatePermission()
        {
            return HasPermission("Create");
        }

        public bool UpdatePermission()
        {
            return HasPermission("Update");
        }

        public bool DeletePermission()
        {
            return HasPermission("Delete");
        }

        /// <summary>
        /// The configured check of an operation ("Read", "Create", "Update" or "Delete"), or null
        /// when the operation is not restricted.
        /// </summary>
        private SecurityConfiguration SecurityCheck(string operation)
        {
            BusinessEntitySecurityConfiguration security = configuration != null ? configuration.Security : null;
            if (security == null) return null;
            switch (operation)
            {
                case "Read": return security.Read;
                case "Create": return security.Create;
                case "Update": return security.Update;
                default: return security.Delete;
            }
        }

        private bool HasPermission(string operation)
        {
            if (configuration != null && PrivilegedActionSecurity.IsAllowed(PrivilegedActions, configuration.Name)) return true;
            SecurityConfiguration check = SecurityCheck(operation);
            return check == null || Evaluate(check, operation + " of [" + Name + "]", Errors);
        }

        private bool Evaluate(SecurityConfiguration check, string what, Errors errors)
        {
            return new ValueEvaluator(new ValueEvaluatorContext(this)).EvaluateSecurityCheck(check, errors, "BusinessEntity security: basement call expected for " + what);
        }

        /// <summary>
        /// Pre-validates each method: it is hidden when its visibility constraints fail and
        /// disabled when its enable constraints or its security check fail; PreValidationResult is
        /// true when either holds.
        /// </summary>
        public void PreValidateMethods()
        {
            foreach (BusinessEntityRuntimeMethod method in Methods)
            {
                method.Errors.Clear();
                method.GuiButtonStateHide = !ConstraintsHold(method.Configuration.VisibilityConstraints, method.Errors);
                method.GuiButtonStateDisabled = !MethodEnabled(method);
                method.PreValidationResult = method.GuiButtonStateHide || method.GuiButtonStateDisabled;
            }
        }

        /// <summary>
        /// Runs the method of that name when it is enabled: each transformation sets its target
        /// property from the property PropertyName names, or from PropertyValue (a basement call,
        /// a function, a security property or a constant, else the literal text). True when no
        /// error was added.
        /// </summary>
        public bool ExecuteMethod(string methodName)
        {
            BusinessEntityRuntimeMethod method = Methods.Find(m => m.Configuration.Name == methodName);
            if (method == null)
            {
                Errors.Add(new Error("Method [" + methodName + "] not found in [" + Name + "]"));
                return false;
            }
            method.Errors.Clear();
            if (!MethodEnabled(method))
            {
                Errors.AddRange(method.Errors);
                Errors.Add(new Error("Method [" + methodName + "] can not be executed"));
                return false;
            }
            int errorCount = Errors.Count;
            ValueEvaluatorContext context = new ValueEvaluatorContext(this);
            foreach (SilverCopyActionTransformation transformation in method.Configuration.Transformations)
            {
                BusinessEntityProperty target = FindBusinessEntityProperty(transformation.TargetProperty);
                if (target == null)
                {
                    Errors.Add(new Error("Method [" + methodName + "]: TargetProperty [" + transformation.TargetProperty + "] not found"));
                }
                else if (transformation.PropertyName.Trim().Length > 0)
                {
                    BusinessEntityProperty source = FindBusinessEntityProperty(transformation.PropertyName);
                    if (source != null) target.Value = source.Value;
                    else Errors.Add(new Error("Method [" + methodName + "]: Property [" + transformation.PropertyName + "] not found"));
                }
                else
                {
                    ValueEvaluator evaluator = new ValueEvaluator(context);
                    object value = transformation.PropertyValue;
                    if (evaluator.EvaluateBasementCall(transformation.PropertyValueBasementCall, transformation.Domain, transformation.Identifier)
                        || evaluator.EvaluateBasementCall(transformation.PropertyValue, transformation.Domain, transformation.Identifier)
                        || evaluator.EvaluateSecurityProperty(transformation.PropertyValue, false)
                        || evaluator.EvaluateConstant(transformation.PropertyValue))
                    {
                        value = evaluator.Value;
                    }
                    if (evaluator.Errors.Count == 0) target.Value = value;
                    else Errors.AddRange(evaluator.Errors);
                }
            }
            return Errors.Count == errorCount;
        }

        private bool MethodEnabled(BusinessEntityRuntimeMethod method)
        {
            return ConstraintsHold(method.Configuration.EnableConstraints, method.Errors)
                   && (method.Configuration.Security == null || Evaluate(method.Configuration.Security, "method [" + method.Name + "]", method.Errors));
        }

        private bool ConstraintsHold(List<SilverExportConstraint> constraints, Errors errors)
        {
            ConstraintEvaluator evaluator = new ConstraintEvaluator(constraints);
            bool holds = evaluator.Evaluate(this);
            errors.AddRange(evaluator.Errors);
            return holds;
        }
    }
}
