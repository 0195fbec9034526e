namespace Silver.Security
{
    /// <summary>
    /// Where a Silver web service lives and, once signed in, the session it gave: shared by
    /// reference between the web service client and the session that keeps it.
    /// </summary>
    public class SilverWebServiceToken
    {
        public SilverWebServiceToken(string solution, string webserviceURL, string endpoint)
        {
            Solution = solution;
            WebserviceURL = webserviceURL;
            Endpoint = endpoint;
        }

        /// <summary>
        /// Solution the session is opened for; sent with each request that names none itself.
        /// </summary>
        public string Solution { get; set; }

        /// <summary>
        /// Kind of user signed in (User, Partner, Profile, ...); sent with each request that names none.
        /// </summary>
        public string UserType { get; set; }

        public string WebserviceURL { get; }

        public string Endpoint { get; }

        /// <summary>
        /// Session token the service answers on sign-in; sent with every later request so that
        /// the service knows the session. Empty until signed in.
        /// </summary>
        public string SessionToken { get; set; } = "";
    }
}
