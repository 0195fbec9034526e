namespace Silver.Security
{
    /// <summary>
    /// What identifies a stored user access token: its row, its owner and the data domain it is for.
    /// </summary>
    [Serializable]
    public class SilverUserAccessTokenBase
    {
        public SilverUserAccessTokenBase(string userAccessTokenID, string userID, string domain, string identifier)
        {
            UserAccessTokenID = userAccessTokenID;
            UserID = userID;
            Domain = domain;
            Identifier = identifier;
        }

        public SilverUserAccessTokenBase(SilverUserAccessTokenBase source)
            : this(source.UserAccessTokenID, source.UserID, source.Domain, source.Identifier)
        {
        }

        public string UserAccessTokenID { get; set; }

        public string UserID { get; set; }

        public string Domain { get; set; }

        public string Identifier { get; set; }
    }

    /// <summary>
    /// A user's OData (OAuth) token for one domain of a solution: where the service is, the client
    /// credentials, the stored refresh token and the access token got with it.
    /// </summary>
    [Serializable]
    public class SilverUserAccessToken : SilverUserAccessTokenBase
    {
        /// <summary>
        /// An access token counts as almost expired this long before it expires.
        /// </summary>
        public static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(5);

        public SilverUserAccessToken(string userAccessTokenID, string userID, string domain, string identifier, string oDataType, string baseURL,
                                     string hostURL, string clientID, string clientSecret, string refreshToken, string solutionName, bool trace)
            : base(userAccessTokenID, userID, domain, identifier)
        {
            BaseURL = baseURL;
            HostURL = hostURL;
            ClientID = clientID;
            ClientSecret = clientSecret;
            RefreshToken = refreshToken;
            SolutionName = solutionName;
        }

        /// <summary>
        /// A copy; a full token is copied whole, with its own property list.
        /// </summary>
        public SilverUserAccessToken(SilverUserAccessTokenBase source) : base(source)
        {
            if (source is SilverUserAccessToken token)
            {
                BaseURL = token.BaseURL;
                HostURL = token.HostURL;
                ClientID = token.ClientID;
                ClientSecret = token.ClientSecret;
                RefreshToken = token.RefreshToken;
                NewRefreshToken = token.NewRefreshToken;
                AccessToken = token.AccessToken;
                AccessTokenExpiresUtc = token.AccessTokenExpiresUtc;
                SolutionName = token.SolutionName;
                SolutionId = token.SolutionId;
                AuthorizationProfileId = token.AuthorizationProfileId;
                Properties = new Dictionary<string, string>(token.Properties);
            }
        }

        public string BaseURL { get; set; }

        public string HostURL { get; set; }

        public string ClientID { get; set; }

        public string ClientSecret { get; set; }

        public string SolutionName { get; set; }

        public string SolutionId { get; set; }

        public string AuthorizationProfileId { get; set; }

        /// <summary>
        /// The domain's extended properties.
        /// </summary>
        public Dictionary<string, string> Properties { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// The refresh token as stored.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// A refresh token the service handed out that is not stored yet.
        /// </summary>
        public string NewRefreshToken { get; set; }

        public bool RefreshTokenIsUpdated => NewRefreshToken != null && NewRefreshToken != RefreshToken;

        /// <summary>
        /// Makes the new refresh token the one to store.
        /// </summary>
        public void UpdateRefreshToken()
        {
            if (NewRefreshToken != null) RefreshToken = NewRefreshToken;
            NewRefreshToken = null;
        }

        public string AccessToken { get; set; }

        public DateTime? AccessTokenExpiresUtc { get; set; }

        /// <summary>
        /// True without an access token, or when it expires within <see cref="ExpiryMargin"/>.
        /// </summary>
        public bool AccessTokenAlmostExpired =>
            string.IsNullOrEmpty(AccessToken) || !AccessTokenExpiresUtc.HasValue || AccessTokenExpiresUtc.Value - ExpiryMargin <= DateTime.UtcNow;
    }
}
