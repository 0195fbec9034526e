namespace Silver.Rules
{
    /// <summary>
    /// When a create, update or delete runs its business rules: the context a rule's configuration
    /// names in its context attribute.
    /// </summary>
    public enum RuleExecutionContext
    {
        BeforeCreate,
        Update,
        Delete
    }

    /// <summary>
    /// The outcome of planning or executing the rules of an operation; Message says why it failed.
    /// </summary>
    public class RulesExecutionResult
    {
        public RulesExecutionResult(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public bool IsSuccess { get; }

        public string Message { get; }
    }
}
