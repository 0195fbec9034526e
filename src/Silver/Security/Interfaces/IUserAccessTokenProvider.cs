namespace Silver.Security.Interfaces
{
    /// <summary>
    /// Gives the current user's access token for a data domain and identifier, or null.
    /// </summary>
    public interface IUserAccessTokenProvider
    {
        SilverUserAccessToken GetUserAccessToken(string domain, string identifier);
    }

    /// <summary>
    /// Gives the cached copy of a stored access token by its ID, or null.
    /// </summary>
    public interface ICachedUserAccessTokenProvider
    {
        SilverUserAccessToken GetUserAccessToken(string userAccessTokenID);
    }

    /// <summary>
    /// Gives the session's web service tokens. Its members return SilverWebServiceToken and join
    /// with that type.
    /// </summary>
    public interface IWebServiceTokenProvider
    {
    }
}
