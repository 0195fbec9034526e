namespace Silver.Security
{
    /// <summary>
    /// The domain identifiers granted for a request.
    /// </summary>
    public class DomainAuthorization
    {
        private readonly HashSet<string> identifiers = new HashSet<string>();

        public void Authorize(string identifier)
        {
            if (!string.IsNullOrEmpty(identifier)) identifiers.Add(identifier);
        }
    }
}
