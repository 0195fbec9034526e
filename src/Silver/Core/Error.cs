namespace Silver.Core
{
    /// <summary>
    /// Kind of a recorded error; its name is the title of the notification that reports it.
    /// </summary>
    public enum ErrorTypes
    {
        Error
    }

    /// <summary>
    /// One error message, as the controllers, facades and web service responses collect them.
    /// </summary>
    public class Error
    {
        private Error()
        {
        }

        public Error(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public ErrorTypes ErrorType { get; set; } = ErrorTypes.Error;

        public override string ToString() => Message;
    }

    /// <summary>
    /// A list of errors; an operation succeeded when it added none.
    /// </summary>
    public class Errors : List<Error>
    {
    }
}
