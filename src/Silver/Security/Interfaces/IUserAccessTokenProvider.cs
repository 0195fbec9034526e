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
    /// Gives the session's web service tokens: one a solution, and the central one.
    /// </summary>
    public interface IWebServiceTokenProvider
    {
        SilverWebServiceToken GetWebServiceToken(string solution);

        SilverWebServiceToken GetSilverCentralWebServiceToken();
    }
}
