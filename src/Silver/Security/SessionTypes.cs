namespace Silver.Security
{
    /// <summary>
    /// The kind of session a facade or session proxy works for.
    /// </summary>
    public enum SessionTypes
    {
        None,
        UserSession,
        Partner,
        Consumer,
        ProfileManager,
        Anonymous
    }
}
