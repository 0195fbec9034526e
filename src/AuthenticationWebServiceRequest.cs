/*
 * Builds the XML body of an authentication web-service call. The base class supplies a template
 * document, and RequestDocument writes each credential field that holds a value into its node
 * under Request/Authentication/Consumer, or under Request/Authentication/ConsumerUser for the
 * impersonated name. Fields left at their defaults (empty string, Guid.Empty or null) are skipped,
 * so the template's content for those nodes stays as it was. The subclasses differ only in which
 * fields their constructors fill, and partner and profile requests also fix the user type. Callers
 * set fields through a constructor or the properties before calling RequestDocument.
 */
using System;
using System.Xml;
using Silver.WebServices;
using Silver.Security;
using Silver.Core;
using Silver.Core.OS;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// AuthenticationWebServiceRequest
    /// </summary>
    public class AuthenticationWebServiceRequest : WebServiceRequestBase
    {
        /// <summary>
        /// Each field starts at a value that RequestDocument treats as "not supplied": an empty
        /// string, Guid.Empty or null.
        /// </summary>
        protected string solution = "";
        protected string username = "";
        protected string password = "";
        protected string usertype = "";
        protected string userKey = "";
        protected string impersonateUsername = "";
        protected string email = "";
        protected string clientIPAddress = "";
        protected string serverIPAddress = "";
        protected bool addPartnerCheck = false;
        protected Guid passwordReset = Guid.Empty;
        protected Guid userID = Guid.Empty;
        protected Guid logID = Guid.Empty;
        /// <summary>
        /// Nullable so that "no consumer key" can be told apart from any Guid value;
        /// RequestDocument writes it only when it has a value.
        /// </summary>
        protected Guid? consumerKey = null;
        protected DateTime? logDate = null;

        /// <summary>
        /// AuthenticationWebServiceRequest
        /// </summary>
        public AuthenticationWebServiceRequest() 
        { 

        }

        /// <summary>
        /// Takes the base template and fills the matching Consumer node for each populated field,
        /// checking the fields one by one and independently of each other. For example, a request
        /// built from an email, a reset Guid and an IP writes only the Email, PasswordReset and
        /// ClientIPAddress nodes and leaves Username and Password as the template has them.
        /// </summary>
        public override XmlDocument RequestDocument()
        {
            XmlDocument xDoc = base.RequestDocument();
            if (username.Length > 0)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/Username");
                xNode.InnerText = username;
            }
            if (password.Length > 0)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/Password");
                xNode.InnerText = password;
            }
            // usertype, clientIPAddress and impersonateUsername can be set to null by the
            // constructors below, so these three are tested with IsNullOrEmpty while the other
            // strings are tested with Length.
            if (!string.IsNullOrEmpty(usertype))
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/UserType");
                xNode.InnerText = usertype;
            }
            if (userID != Guid.Empty)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/UserID");
                xNode.InnerText = userID.ToString();
            }
            if (passwordReset != Guid.Empty)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/PasswordReset");
                xNode.InnerText = passwordReset.ToString();
            }
            if (email.Length > 0)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/Email");
                xNode.InnerText = email;
            }
            // The log date is written only together with a log ID; a logDate without a logID
            // produces nothing.
            if (logID != Guid.Empty)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/LogID");
                xNode.InnerText = logID.ToString();
                if (logDate != null)
                {
                    // Reuses the logDate attribute if the template already carries one, and adds
                    // it otherwise, so the node ends up with exactly one such attribute.
                    XmlAttribute attribute = xNode.Attributes["logDate"];
                    if (attribute == null)
                    {
                        attribute = xDoc.CreateAttribute("logDate");
                        xNode.Attributes.Append(attribute);
                    }
                    // The timestamp text is produced by Utils.XmlEncode with the "datetime"
                    // format.
                    attribute.Value = Utils.XmlEncode(logDate, "datetime");
                }
            }
            if (consumerKey != null)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/ConsumerKey");
                // On a Guid? that has a value, ToString gives the plain Guid text, the same as the
                // Guid fields above.
                xNode.InnerText = consumerKey.ToString();
            }
            if (userKey.Length > 0)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/UserKey");
                xNode.InnerText = userKey;
            }
            if (!string.IsNullOrEmpty(clientIPAddress))
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/ClientIPAddress");
                xNode.InnerText = clientIPAddress;
            }
            if (serverIPAddress.Length > 0)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/ServerIPAddress");
                xNode.InnerText = serverIPAddress;
            }
            if (solution.Length > 0)
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/Solution");
                xNode.InnerText = solution;
            }
            // The impersonated name goes into the separate ConsumerUser section, not into
            // Consumer.
            if (!string.IsNullOrEmpty(impersonateUsername))
            {
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("Request/Authentication/ConsumerUser/Username");
                xNode.InnerText = impersonateUsername;
            }
            return xDoc;
        }

        /// <summary>
        /// Name of solution being accessed
        /// </summary>
        public string Solution
        {
            get
            {
                return solution;
            }
            set
            {
                solution = value;
            }
        }

        /// <summary>
        /// username or email address of user trying to logon
        /// </summary>
        public string UserName
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        /// <summary>
        /// password of user trying to logon
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// Type of User - User, Partner, Consumer or Profile
        /// </summary>
        public string UserType
        {
            get
            {
                return usertype;
            }
            set
            {
                usertype = value;
            }
        }

        public string UserKey
        {
            get
            {
                return userKey;
            }
            set
            {
                userKey = value;
            }
        }

        /// <summary>
        /// optional username that would like to be impersonated by the logged in user (must be authorised against)
        /// </summary>
        public string ImpersonateUsername
        {
            get
            {
                return impersonateUsername;
            }
            set
            {
                impersonateUsername = value;
            }
        }

        /// <summary>
        /// optional email address of the user trying to logon
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        /// <summary>
        /// the client IP address of the authenticated user.
        /// </summary>
        public string ClientIPAddress
        {
            get
            {
                return clientIPAddress;
            }
            set
            {
                clientIPAddress = value;
            }
        }

        public string ServerIPAddress
        {
            get
            {
                return serverIPAddress;
            }
            set
            {
                serverIPAddress = value;
            }
        }

        public bool AddPartnerCheck
        {
            get
            {
                return addPartnerCheck;
            }
            set
            {
                addPartnerCheck = value;
            }
        }

        /// <summary>
        /// optional password reset token to use rather than a password for authentication
        /// </summary>
        public Guid PasswordReset
        {
            get
            {
                return passwordReset;
            }
            set
            {
                passwordReset = value;
            }
        }

        public Guid UserID
        {
            get
            {
                return userID;
            }
            set
            {
                userID = value;
            }
        }

        public Guid LogID
        {
            get
            {
                return logID;
            }
            set
            {
                logID = value;
            }
        }

        /// <summary>
        /// Set to the local DateTime.Now by the constructors that take withLogDate = true.
        /// </summary>
        public DateTime? LogDate
        {
            get
            {
                return logDate;
            }
            set
            {
                logDate = value;
            }
        }

        /// <summary>
        /// required consumerKey for Consumer user type
        /// </summary>
        public Guid? ConsumerKey
        {
            get
            {
                return consumerKey;
            }
            set
            {
                consumerKey = value;
            }
        }
    }

    /// <summary>
    /// User-type request; it sets no user type by itself, and only the five-argument
    /// username/password constructor fills one.
    /// </summary>
    public class UserAuthenticationWebServiceRequest : AuthenticationWebServiceRequest
    {
        public UserAuthenticationWebServiceRequest() {

        }

        /// <summary>
        /// Username and password login, with an optional impersonated user and client IP.
        /// </summary>
        public UserAuthenticationWebServiceRequest(string username, string password, string? impersonateUsername, string? ipAddress) : this()
        {
            this.username = username;
            this.password = password;
            this.impersonateUsername = impersonateUsername;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Logs in with a username and a consumer key instead of a password. Unlike most of the
        /// other constructors it does not chain to this(), which is empty in this class.
        /// </summary>
        public UserAuthenticationWebServiceRequest(string username, Guid consumerKey, string? impersonateUsername, string? ipAddress)
        {
            this.username = username;
            this.consumerKey = consumerKey;
            this.impersonateUsername = impersonateUsername;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Authenticates with a user key and nothing else besides the client IP.
        /// </summary>
        public UserAuthenticationWebServiceRequest(string userKey, string? ipAddress)
        {
            this.userKey = userKey;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Uses a password-reset Guid in place of a password, with the user identified by email.
        /// </summary>
        public UserAuthenticationWebServiceRequest(string email, Guid passwordReset, string? ipAddress) : this()
        {
            this.email = email;
            this.passwordReset = passwordReset;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Same as the password-reset form above, with the user identified by Guid instead of
        /// email.
        /// </summary>
        public UserAuthenticationWebServiceRequest(Guid userID, Guid passwordReset, string? ipAddress) : this()
        {
            this.userID = userID;
            this.passwordReset = passwordReset;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Identifies the user by ID plus a log ID; when withLogDate is true, the current local
        /// time is sent as the logDate attribute on the LogID node.
        /// </summary>
        public UserAuthenticationWebServiceRequest(Guid userID, Guid logID, bool withLogDate, string? ipAddress) : this()
        {
            this.userID = userID;
            this.logID = logID;
            if (withLogDate) this.logDate = DateTime.Now;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Same as the four-argument username/password form, plus an explicit user type that
        /// RequestDocument writes to the UserType node.
        /// </summary>
        public UserAuthenticationWebServiceRequest(string username, string password, string? impersonateUsername, string? usertype, string? ipAddress) : this()
        {
            this.username = username;
            this.password = password;
            this.impersonateUsername = impersonateUsername;
            this.usertype = usertype;
            this.clientIPAddress = ipAddress;
        }
    }

    public class PartnerAuthenticationWebServiceRequest : AuthenticationWebServiceRequest
    {
        /// <summary>
        /// Fixes the user type to "Partner"; every other constructor chains here first, so every
        /// partner request writes this UserType.
        /// </summary>
        public PartnerAuthenticationWebServiceRequest()
        {
            this.usertype = "Partner";
        }

        /// <summary>
        /// Partner login by username and password; the user type comes from the chained
        /// constructor.
        /// </summary>
        public PartnerAuthenticationWebServiceRequest(string username, string password, string? impersonateUsername, string? ipAddress) : this()
        {
            this.username = username;
            this.password = password;
            this.impersonateUsername = impersonateUsername;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Partner counterpart of the user-ID plus log-ID form; logDate is set to the current local
        /// time only when requested.
        /// </summary>
        public PartnerAuthenticationWebServiceRequest(Guid userID, Guid logID, bool withLogDate, string? ipAddress) : this()
        {
            this.userID = userID;
            this.logID = logID;
            if (withLogDate) this.logDate = DateTime.Now;
            this.clientIPAddress = ipAddress;
        }
    }

    public class ProfileAuthenticationWebServiceRequest : AuthenticationWebServiceRequest
    {
        /// <summary>
        /// Fixes the user type to "Profile" for every constructor that chains here.
        /// </summary>
        public ProfileAuthenticationWebServiceRequest()
        {
            this.usertype = "Profile";
        }

        /// <summary>
        /// Profiles log in with an email and a password, not a username.
        /// </summary>
        public ProfileAuthenticationWebServiceRequest(string email, string password, string? ipAddress) : this()
        {
            this.email = email;
            this.password = password;
            this.clientIPAddress = ipAddress;
        }

        /// <summary>
        /// Profile counterpart of the user-ID plus log-ID form.
        /// </summary>
        public ProfileAuthenticationWebServiceRequest(Guid userID, Guid logID, bool withLogDate, string? ipAddress) : this()
        {
            this.userID = userID;
            this.logID = logID;
            if (withLogDate) this.logDate = DateTime.Now;
            this.clientIPAddress = ipAddress;
        }
    }
}
