/*
 * Log records that take their values from session objects and request data when they are
 * constructed and afterwards only carry them as properties. SilverLogBase stamps a record with an
 * ID, a date and the client and server addresses. SilverPageLogBase adds the raw URL and the
 * requested file name. The derived logs copy user, profile, instance and impersonation IDs out of
 * whichever session is passed to their constructor. SilverWebserviceLog builds on SilverUserLog's
 * web service constructor and then fills its own fields.
 */
using System;
using System.IO;
using Silver.Core;
using Silver.Security;
namespace Silver.BusinessControllers
{
    public abstract class SilverLogBase
    {
        /// <summary>
        /// Leaves LogID as Guid.Empty, LogDate at its default value and both addresses null.
        /// </summary>
        public SilverLogBase()
        { }
        /// <summary>
        /// Gives each record built through this constructor a fresh random LogID and a LogDate in
        /// local time from DateTime.Now, not UTC. The addresses are stored as passed.
        /// </summary>
        public SilverLogBase(string remoteAddress, string localAddress)
        {
            LogID = Guid.NewGuid();
            LogDate = DateTime.Now;
            ClientAddress = remoteAddress;
            ServerAddress = localAddress;
        }

        public Guid LogID { get; set; }
        public DateTime LogDate { get; set; }
        public string ClientAddress { get; set; }
        public string ServerAddress { get; set; }
    }
    public abstract class SilverPageLogBase : SilverLogBase
    {
        private string rawURL;
        public SilverPageLogBase()
        {
        }
        public SilverPageLogBase(string physicalPath, string rawUrl, string remoteAddress, string localAddress) : base(remoteAddress, localAddress)
        {
            RawURL = rawUrl;
            // Only the last path segment is kept, so a physical path of
            // /site/SilverSolutionPage.aspx gives a PageRequest of SilverSolutionPage.aspx.
            // SilverPageLog later matches on this value.
            PageRequest = Path.GetFileName(physicalPath);
        }
        /// <summary>
        /// column RawURL in SILVER_PAGELOG has a length of 512.
        /// The same restriction is enforced here, to prevent SqlException:  
        /// "String or binary data would be truncated.  
        /// The statement has been terminated."
        /// If the rawURL exceeds this length constraint it is 
        /// truncated down to length 512.  
        /// </summary>
        public string RawURL
        {
            get => rawURL;
            // The range 0..512 excludes its end, so characters 0 to 511 are kept. A 600-character
            // URL becomes its first 512 characters, and a URL of exactly 512 passes unchanged.
            set => rawURL = value.Length > 512 ? value[0..512] : value;
        }
        public string PageRequest { get; set; }
    }

    public class SilverUserLog : SilverLogBase
    {
        public SilverUserLog()
        {
        }
        public SilverUserLog(string remoteAddress, string localAddress) : base(remoteAddress, localAddress)
        {
        }
        /// <summary>
        /// Copies the logged-in user, user type, impersonated user and instance from the session,
        /// and sets ProfileID explicitly to null.
        /// </summary>
        public SilverUserLog(SilverUserSession silverUserSession, string? remoteAddress, string localAddress) : base(remoteAddress, localAddress)
        {
            UserID = silverUserSession.LoggedInUserID;
            UserTypeID = silverUserSession.LoggedInUserTypeID;
            ProfileID = null;
            ImpersonateID = silverUserSession.ImpersonateUserID;
            InstanceID = silverUserSession.InstanceID;
        }
        public SilverUserLog(SilverPartnerSession silverPartnerSession, string remoteAddress, string localAddress) : base(remoteAddress, localAddress)
        {
            // The user ID is read from the partner's current property for the users' user ID
            // column and cast to Guid, so that property must hold a Guid. ImpersonateID repeats
            // the same ID, and InstanceID stays null.
            UserID = (Guid)silverPartnerSession.CurrentPartnerProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value;
            UserTypeID = null;
            ProfileID = null;
            ImpersonateID = UserID;
        }
        public SilverUserLog(SilverProfileSession silverProfileSession, string remoteAddress, string localAddress) : base(remoteAddress, localAddress)
        {
            // Records only the profile. UserID and ImpersonateID are null, and UserTypeID and
            // InstanceID are left unset.
            UserID = null;
            ProfileID = silverProfileSession.CurrentProfileID;
            ImpersonateID = null;
        }
        /// <summary>
        /// Does not chain to the addressed base constructor, so it assigns LogID and LogDate itself
        /// and leaves ClientAddress and ServerAddress null.
        /// </summary>
        public SilverUserLog(SilverWebServiceUserSession silverWebserviceUserSession)
        {
            LogID = Guid.NewGuid();
            LogDate = DateTime.Now;
            UserID = silverWebserviceUserSession.ConsumerID;
            ImpersonateID = silverWebserviceUserSession.ImpersonatedUserID;
            InstanceID = silverWebserviceUserSession.InstanceID;
        }
        public SilverUserLog(SilverWebServiceSessionBase silverWebserviceSession, string? remoteAddress, string localAddress) : base(remoteAddress, localAddress)
        {
            UserID = silverWebserviceSession.ConsumerID;
            ImpersonateID = silverWebserviceSession.ImpersonatedUserID;
            InstanceID = silverWebserviceSession.InstanceID;
        }

        public Guid? UserID { get; set; }
        public Guid? UserTypeID { get; set; }
        public Guid? ProfileID { get; set; }
        public Guid? ImpersonateID { get; set; }
        public Guid? InstanceID { get; set; }
        /// <summary>
        /// FrameworkVersion and PortalVersion are fixed strings with no setter, so every record
        /// reports the same values.
        /// </summary>
        public string FrameworkVersion => "201850";
        public string PortalVersion => "3147";
        public int DispatcherUsed { get; set; }
    }

    public class SilverPageLog : SilverPageLogBase
    {
        /// <summary>
        /// The base constructor runs first and sets PageRequest from physicalPath, which the switch
        /// below reads.
        /// </summary>
        public SilverPageLog(SilverUserSession silverUserSession, string? physicalPath, string? rawUrl, string? remoteAddress, string? localAddress) : base(physicalPath, rawUrl, remoteAddress, localAddress)
        {
            InstanceID = silverUserSession.InstanceID;
            UserID = silverUserSession.LoggedInUserID;
            UserTypeID = silverUserSession.LoggedInUserTypeID;
            ImpersonateID = silverUserSession.ImpersonateUserID;
            // The file name is lowercased before matching, so SilverSolutionPage.aspx and
            // silversolutionpage.aspx both match, and both cases take the same values from the
            // global configuration. Any other page leaves BusinessController and
            // BusinessControllerID null.
            switch (PageRequest.ToLower())
            {
                case "silversolutionpage.aspx":
                    BusinessController = GlobalConfiguration.Instance.Controller;
                    BusinessControllerID = GlobalConfiguration.Instance.ControllerID;
                    break;
                case "silverbusinessentityeditor.aspx":
                    BusinessController = GlobalConfiguration.Instance.Controller;
                    BusinessControllerID = GlobalConfiguration.Instance.ControllerID;
                    break;
            }
        }
        /// <summary>
        /// Chains to the parameterless base, so LogID, LogDate, the addresses, RawURL and
        /// PageRequest keep their defaults. InstanceID is a fixed constant rather than a session
        /// value.
        /// </summary>
        public SilverPageLog(SilverPartnerSession silverPartnerSession)
        {
            InstanceID = new Guid("0dad5b12-8eb4-4a3a-ab7d-d353fa390a12");
            UserID = silverPartnerSession.CurrentUser;
        }
        public Guid? InstanceID { get; set; }
        public Guid? UserID { get; set; }
        public Guid? UserTypeID { get; set; }
        public Guid? ImpersonateID { get; set; }
        public string BusinessController { get; set; }
        public string BusinessControllerID { get; set; }
    }

    public class SilverStoreLog : SilverPageLogBase
    {
        public SilverStoreLog(string physicalPath, string rawUrl, string remoteAddress, string localAddress) : base(physicalPath, rawUrl, remoteAddress, localAddress)
        {

        }
        public SilverStoreLog(SilverUserSession userSession, string physicalPath, string rawUrl, string remoteAddress, string localAddress) : base(physicalPath, rawUrl, remoteAddress, localAddress)
        {
            InstanceID = userSession.InstanceID;
            UserID = userSession.CurrentUser;
            ProfileID = userSession.CurrentProfileID;
        }
        public SilverStoreLog(SilverProfileSession profileSession, string physicalPath, string rawUrl, string remoteAddress, string localAddress) : base(physicalPath, rawUrl, remoteAddress, localAddress)
        {
            // A profile session supplies only the instance and profile, so UserID stays null.
            InstanceID = profileSession.InstanceID;
            ProfileID = profileSession.CurrentProfileID;
        }

        public Guid? InstanceID { get; set; }
        public Guid? UserID { get; set; }
        public Guid? ProfileID { get; set; }
        /// <summary>
        /// No constructor sets StoreID through OptionID; they are assigned after construction.
        /// </summary>
        public Guid? StoreID { get; set; }
        public Guid? TemplateID { get; set; }
        public Guid? ItemID { get; set; }
        public Guid? BusinessSystemID { get; set; }
        public Guid? BusinessSystemVariantID { get; set; }
        public Guid? LineOfBusinessID { get; set; }
        public Guid? CategoryID { get; set; }
        public Guid? OptionID { get; set; }
    }

    public class SilverWebserviceLog : SilverUserLog
    {
        /// <summary>
        /// The base constructor sets the inherited UserID, ImpersonateID and InstanceID. This body
        /// then sets the InstanceID declared in this class, which is a separate property from the
        /// inherited one, to the same session value, and copies ConsumerID again into
        /// ConsumerUserID.
        /// </summary>
        public SilverWebserviceLog(SilverWebServiceSessionBase webserviceUserSession, string? remoteAddress, string localAddress) : base(webserviceUserSession, remoteAddress, localAddress)
        {
            InstanceID = webserviceUserSession.InstanceID;
            ConsumerKeyID = webserviceUserSession.ConsumerKeyID;
            ConsumerUserID = webserviceUserSession.ConsumerID;
            Solution = webserviceUserSession.WebServiceSolution;
        }
        public Guid? InstanceID { get; set; }
        public Guid? ConsumerKeyID { get; set; }
        public Guid ConsumerUserID { get; set; }
        public string Solution { get; set; }
        /// <summary>
        /// BusinessController through ErrorCount are not set by the constructor.
        /// </summary>
        public string BusinessController { get; set; }
        public string BusinessControllerID { get; set; }
        public string Operation { get; set; }
        public int RequestSize { get; set; }
        public int ResponseSize { get; set; }
        public int ErrorCount { get; set; }
    }
}
