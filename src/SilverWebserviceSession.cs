using System;
using Silver.BusinessEntities;
using Silver.Security;
using Silver.Security.Interfaces;
using System.Collections.Generic;
using Silver.Core.OS;
using Silver.Core.OS.Stores;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Base class for items that are stored in the Silver Basement
    /// </summary>
    public abstract class SilverWebServiceSessionBase 
    {
        private string solutionName;
        private DateTime timeStamp;
        private string consumerUserName;
        private string consumerUserType;
        private string consumerToken;
        private string consumerRefreshToken;

        private string impersonatedUserName;
        private string impersonatedUserToken;
        private Guid? instanceID = null;

        /// <summary>
        /// Create new web service session
        /// </summary>
        /// <param name="consumerUserType">Consumer user type e.g. "User", or "Anonymous"</param>
        public SilverWebServiceSessionBase(string consumerUserType) : this(consumerUserType, AccessControllerFacadeConstants.SOLUTIONNAME_SILVERCENTRAL) { }

        /// <summary>
        /// Create new web service session
        /// </summary>
        /// <param name="consumerUserType">Consumer user type e.g. "User", or "Anonymous"</param>
        /// <param name="solutionName">Name of webservice session has been created for</param>
        public SilverWebServiceSessionBase(string consumerUserType, string solutionName)
        {
            this.solutionName = solutionName;
            // Local time, so ResetTimeStamp and any age check on TimeStamp must also use local
            // time.
            timeStamp = DateTime.Now;
            // Each session gets a fresh random impersonated user token that never changes
            // afterwards.
            impersonatedUserToken = Guid.NewGuid().ToString();
            this.consumerUserType = consumerUserType;
        }

        /// <summary>
        /// Reset item timestamp
        /// </summary>
        public void ResetTimeStamp()
        {
            timeStamp = DateTime.Now;
        }

        public Guid? InstanceID
        {
            get { return instanceID; }
            set { instanceID = value; }
        }
        /// <summary>
        /// Consumer Key GUID.  Only populated if webservice consumer
        /// </summary>
        public virtual Guid? ConsumerKeyID { get { return null; } }

        /// <summary>
        /// Silver SolutionName
        /// </summary>
        public string WebServiceSolution
        {
            get { return solutionName; }
        }

        /// <summary>
        /// DateTime that this item was created
        /// </summary>
        public DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        /// <summary>
        /// The GUID of the impersonated user should they exist User => the userID, Partner => Currently Selected partnerID, Consumer => Consumer UserID, Profile => current profileID etc etc
        /// </summary>
        public virtual Guid ConsumerID { get { return Guid.Empty; } }

        /// <summary>
        /// Consumer User Name
        /// </summary>
        public string ConsumerUserName
        {
            get { return consumerUserName; }
            // Clearing the cached hash makes ConsumerToken recompute it from the new name on next
            // read.
            set { consumerUserName = value;  consumerToken = null; }
        }

        /// <summary>
        /// Hashed Consumer User Name
        /// </summary>
        public string ConsumerToken
        {
            // Computed lazily and cached; stays null while the user name is null or empty.
            get
            {
                if (consumerToken == null && consumerUserName != null && consumerUserName.Length> 0)
                    consumerToken = HashConsumerName(solutionName, consumerUserType, consumerUserName);
                return consumerToken;
            }
        }

        /// <summary>
        /// Consumer refresh token
        /// </summary>
        public string ConsumerRefreshToken
        {
            get { return consumerRefreshToken; }
            set { consumerRefreshToken = value; }
             
        }

        /// <summary>
        /// The GUID of the impersonated user should they exist User => the userID, Partner => Currently Selected partnerID, Consumer => Consumer UserID, Profile => current profileID etc etc
        /// </summary>
        public virtual Guid ImpersonatedUserID {  get { return Guid.Empty; } }

        /// <summary>
        /// Impersonated User Name
        /// </summary>
        public string ImpersonatedUserName
        {
            get { return impersonatedUserName; }
            set { impersonatedUserName = value; }
        }

        /// <summary>
        /// Impersonated User Token
        /// </summary>
        public string ImpersonatedUserToken
        {
            get { return impersonatedUserToken; }
        }

        /// <summary>
        /// User properties for the current authenticated web service user (only populated if user has been authenticated)
        /// </summary>
        public virtual BusinessEntityProperties SecurityProperties { get { return null; } }

        /// <summary>
        /// User Access Tokens for the current authenticated web service user (only populated if user has been authenticated)
        /// </summary>
        public virtual List<SilverUserAccessToken> UserAccessTokens { get { return null; } }

        /// <summary>
        /// Builds "solution#type#name" before hashing, leaving out any empty part, e.g. solution
        /// "A", type "User", name "bob" hashes "A#User#bob". Solution and type must not be null,
        /// since Length is read on them.
        /// </summary>
        protected string HashConsumerName(string solutionName, string userType, string consumerName)
        {
            string name = ""; 
            if (solutionName.Length > 0) name = name + solutionName + "#";
            if (userType.Length > 0) name = name + userType + "#";
            return SecurityUtils.HashCode(name + consumerName);
        }
    }

    /// <summary>
    /// Base for all user web service sessions
    /// </summary>
    public class SilverWebServiceUserSessionBase : SilverWebServiceSessionBase
    {
        public SilverWebServiceUserSessionBase(string consumerUserType) :
            base(consumerUserType) { }
        public SilverWebServiceUserSessionBase(string consumerUserType, string solutionName) :
            base(consumerUserType, solutionName) { }
    }

    /// <summary>
    /// Web service silver user session
    /// </summary>
    public class SilverWebServiceUserSession : SilverWebServiceUserSessionBase
    {
        private Guid consumerUserID;
        private BusinessEntityProperties consumerKeyProperties = null;
        protected SilverUserSession userSession = null;

        /// <summary>
        /// Create new webservice user session
        /// </summary>
        /// <param name="userSession">Silver User Session</param>
        public SilverWebServiceUserSession(SilverUserSession userSession) : 
            base("User")
        {
            this.userSession = userSession;
        }

        /// <summary>
        /// Create new webservice user session
        /// </summary>
        /// <param name="userSession">Silver User Session</param>
        public SilverWebServiceUserSession(SilverUserSession userSession, string solutionName) :
            base("User", solutionName)
        {
            this.userSession = userSession;
        }

        /// <summary>
        /// Returns the GUID of the currently authenticated user (if user is impersonated returns logged in user guid not impersonated user guid)
        /// </summary>
        public override Guid ConsumerID
        {
            // Stays Guid.Empty until ConsumerUserID is assigned.
            get { return consumerUserID; }
        }

        public override Guid ImpersonatedUserID
        {
            // Comes from the wrapped session's current user, which may differ from ConsumerID when
            // impersonating.
            get { return userSession.CurrentUser; }
        }

        /// <summary>
        /// Returns the GUID of the authenticated user (if user is impersonated returns the impersonated users guid)
        /// </summary>
        public Guid ConsumerUserID
        {
            get { return consumerUserID; }
            set { consumerUserID = value; }
        }

        public override Guid? ConsumerKeyID
        {
            get
            {
                // The cast throws when the key properties lack the consumer key ID column or hold
                // a non-Guid value.
                if (consumerKeyProperties != null)
                    return (Guid)consumerKeyProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_CONSUMERKEY_CONSUMERKEYID).Value;
                else
                    return base.ConsumerKeyID;
            }
        }

        public Guid ConsumerKey
        {
            get
            {
                if (consumerKeyProperties != null)
                    return (Guid)consumerKeyProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_CONSUMERKEY_CONSUMERKEY).Value;
                else
                    return Guid.Empty;
            }
        }

        public override BusinessEntityProperties SecurityProperties
        {
            get 
            {
                return userSession.GetSecurityProperties();
            }
        }

        public override List<SilverUserAccessToken> UserAccessTokens
        {
            get 
            {
                return userSession.CurrentUserAccessTokens;
            }
        }

        /// <summary>
        /// Properties of Consumer Key used to authenticate (if used)
        /// </summary>
        public BusinessEntityProperties ConsumerKeyProperties
        {
            get { return consumerKeyProperties; }
            set { consumerKeyProperties = value; }
        }

        /// <summary>
        /// Returns the Silver User Session
        /// </summary>
        public SilverUserSession SilverUserSession { get => userSession; }
    }

    /// <summary>
    /// Web service partner session
    /// </summary>
    public class SilverWebServicePartnerSession : SilverWebServiceUserSessionBase
    {
        private SilverPartnerSession partnerSession = null;

        /// <summary>
        /// Create new webservice partner session
        /// </summary>
        /// <param name="partnerSession">Silver partner session</param>
        public SilverWebServicePartnerSession(SilverPartnerSession partnerSession) : 
            base("Partner")
        {
            this.partnerSession = partnerSession;
        }

        /// <summary>
        /// Create new webservice partner session
        /// </summary>
        /// <param name="partnerSession">Silver partner session</param>
        public SilverWebServicePartnerSession(SilverPartnerSession partnerSession, string solutionName) :
            base("Partner", solutionName)
        {
            this.partnerSession = partnerSession;
        }

        public override BusinessEntityProperties SecurityProperties
        {
            get
            {
                return partnerSession.CurrentPartnerCredentials;
            }
        }

        /// <summary>
        /// Silver partner session
        /// </summary>
        public SilverPartnerSession SilverPartnerSession
        {
            get { return partnerSession; }
        }
    }

    /// <summary>
    /// Web service profile session
    /// </summary>
    public class SilverWebServiceProfileSession : SilverWebServiceSessionBase
    {
        private SilverProfileSession profileSession = null;

        /// <summary>
        /// Create new webservice profile session
        /// </summary>
        /// <param name="profileSession">Silver profile session</param>
        public SilverWebServiceProfileSession(SilverProfileSession profileSession) :
            base("Profile")
        {
            this.profileSession = profileSession;
        }


        public override Guid ConsumerID
        {
            get { return profileSession.CurrentProfileID; }
        }

        public override Guid ImpersonatedUserID
        {
            get { return profileSession.CurrentProfileID; }
        }

        public override BusinessEntityProperties SecurityProperties
        {
            get
            {
                return profileSession.CurrentProfileCredentials;
            }
        }

        public override List<SilverUserAccessToken> UserAccessTokens
        {
            get
            {
                // Profile sessions never carry user access tokens; a new empty list is returned on
                // every read.
                return new List<SilverUserAccessToken>();
            }
        }

        /// <summary>
        /// Silver profile session
        /// </summary>
        public SilverProfileSession SilverProfileSession
        {
            get { return profileSession; }
        }
    }

    /// <summary>
    /// Web service consumer session for third party apps running on a consumer key
    /// </summary>
    public class SilverWebServiceConsumerSession : SilverWebServiceSessionBase
    {
        private BusinessEntityProperties consumerKeyProperties = null;
        private SilverConsumerSession consumerSession = null;

        /// <summary>
        /// Create new webservice consumer session
        /// </summary>
        /// <param name="consumerSession">Silver consumer session</param>
        public SilverWebServiceConsumerSession(SilverConsumerSession consumerSession) :
            base("Consumer")
        {
            this.consumerSession = consumerSession;
            // The key properties are copied at construction; later changes to the consumer
            // session's key properties are not picked up.
            consumerKeyProperties = consumerSession.ConsumerKeyProperties;
        }

        /// <summary>
        /// Create new webservice consumer session
        /// </summary>
        /// <param name="consumerSession">Silver consumer session</param>
        public SilverWebServiceConsumerSession(SilverConsumerSession consumerSession, string solutionName) :
            base("Consumer", solutionName)
        {
            this.consumerSession = consumerSession;
            consumerKeyProperties = consumerSession.ConsumerKeyProperties;
        }

        /// <summary>
        /// Returns the GUID of the currently authenticated Consumer Key (if user is impersonated returns impersonated user guid else logged in consumer key guid)
        /// </summary>
        public override Guid ConsumerID
        {
            get { return consumerSession.ConsumerUserID; }
        }

        public override Guid ImpersonatedUserID
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Consumer Key GUID has been authenticated with
        /// </summary>
        public override Guid? ConsumerKeyID
        {
            get
            {
                if (consumerKeyProperties != null)
                    return (Guid)consumerKeyProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_CONSUMERKEY_CONSUMERKEYID).Value;
                else
                    return base.ConsumerKeyID;
            }
        }

        public Guid ConsumerKey
        {
            get
            {
                if (consumerKeyProperties != null)
                    return (Guid)consumerKeyProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_CONSUMERKEY_CONSUMERKEY).Value;
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// returns Silver User Properties for the currently logged in user (or impersonated user) if a user is logged in
        /// </summary>
        public override BusinessEntityProperties SecurityProperties
        {
            get
            {
                return consumerSession.ConsumerUserCredentials;
            }
        }

        public override List<SilverUserAccessToken> UserAccessTokens
        {
            get
            {
                return consumerSession.ConsumerUserAccessTokens;
            }
        }

        /// <summary>
        /// Properties of Consumer Key used to authenticate on this webservice
        /// </summary>
        public BusinessEntityProperties ConsumerKeyProperties
        {
            get { return consumerKeyProperties; }
            set { consumerKeyProperties = value; }
        }

        /// <summary>
        /// Silver consumer session
        /// </summary>
        public SilverConsumerSession SilverConsumerSession
        {
            get { return consumerSession; }
        }
    }

    /// <summary>
    /// Web service Anonymous Session
    /// </summary>
    public class SilverWebserviceAnonymousSession : SilverWebServiceSessionBase
    {
        /// <summary>
        /// Create new webservice anonymous session
        /// </summary>
        public SilverWebserviceAnonymousSession() :
            base("Anonymous")
        {

         }

        public override Guid ConsumerID
        {
            get { return SilverUserSession.ANONYMOUS_USER; }
        }

        public override Guid ImpersonatedUserID
        {
            get { return SilverUserSession.ANONYMOUS_USER; }
        }

        public override BusinessEntityProperties SecurityProperties
        {
            get
            {
                // A new empty set on every read, so changes made to it are not kept.
                return new BusinessEntityProperties();
            }
        }

        public override List<SilverUserAccessToken> UserAccessTokens
        {
            get
            {
                return new List<SilverUserAccessToken>();
            }
        }
    }
}
