using Silver.BusinessEntities;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Session state for one browser or client, keyed per signed-in user: several users, each for
    /// one solution, can be authenticated at once and CurrentUser selects which entry every
    /// Current* property reads.
    /// </summary>
    [Serializable()]
    public class SilverUserSession : IUserAccessTokenProvider, ISilverNotifications
    {
        public static readonly String USERCREDENTIALS = "UserCredentials";

        /// <summary>
        /// Compared against CurrentUser by IsAnonymous; while it matches, CurrentSolution comes
        /// from SolutionNameForAnonymousUser instead of the credentials.
        /// </summary>
        public static readonly Guid ANONYMOUS_USER = new Guid("4EB13E6C-C412-4B0C-8860-CB155A82B85A");
        public static readonly string ANONYMOUS_USERNAME = "Anonymous";

        public static readonly Guid ANONYMOUS_CONSUMERUSER = new Guid("6AF9BDE2-6016-4F2F-A0E9-FDDCDBDDCABA");
        /// <summary>
        /// Static and settable, so one shared instance per process; nothing here assigns it.
        /// </summary>
        public static SilverUserSession Instance { get; set; }

        /// <summary>
        /// Number of login retries
        /// </summary>
        public int LoginRetries = 0;

        public SilverUserSession()
        {
        }

        /// <summary>
        /// Current instance errors
        /// Use methods to deal with errors
        /// </summary>
        public Errors Errors { get; internal set; }

        /// <summary>
        /// ID of the current logged user
        /// </summary>
        public Guid CurrentUser { get; set; }

        /// <summary>
        /// ID of the user that triggers the user session ID
        /// </summary>
        public Guid InitialUser { get; set; }

        /// <summary>
        /// Current user name
        /// </summary>
        public String CurrentUserName
        {
            get
            {
                // Every credential lookup returns an empty string, Guid.Empty or null when the
                // user has no credentials entry or the property is absent, rather than throwing.
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty userNameProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME);
                    if (userNameProp != null)
                        return userNameProp.ValueToString;
                }

                return "";
            }
        }

        /// <summary>
        /// Gets language code for the current user logged in
        /// </summary>
        public String CurrentLanguageCode
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty languageCodeProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_LANGUAGECODE);
                    if (languageCodeProp != null)
                        return languageCodeProp.ValueToString;
                }

                return "";
            }
        }

        /// <summary>
        /// Current user type code
        /// </summary>
        public String CurrentUserTypeCode
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty userTypeProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID);
                    if (userTypeProp != null)
                    {
                        // The type code comes from the lookup's code value, not from Value, which
                        // holds the type ID read by CurrentUserTypeID.
                        var lookupCodeValue = userTypeProp.LookUpCodeValue;
                        if (lookupCodeValue != null) return (String)lookupCodeValue;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Current user type ID
        /// </summary>
        public Guid CurrentUserTypeID
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty userTypeProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID);
                    if (userTypeProp != null && userTypeProp.Value != null)
                        return (Guid)userTypeProp.Value;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Current User group ID of the current logged in user
        /// </summary>
        public Guid CurrentUserGroupID
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty UserGroupIDProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERGROUPID);
                    if (UserGroupIDProp != null && UserGroupIDProp.Value != null)
                        return (Guid)UserGroupIDProp.Value;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Current User level ID of the current logged in user
        /// </summary>
        public Guid CurrentUserLevelID
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty UserLevelIDProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERLEVELID);
                    if (UserLevelIDProp != null && UserLevelIDProp.Value != null)
                        return (Guid)UserLevelIDProp.Value;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Defaults to true when there are no credentials or the value is null; otherwise only a
        /// stored "1" gives true, so "0", "true" or any other text gives false.
        /// </summary>
        public Boolean CurrentUserInAppNotifications
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty UserInAppNotificationsProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_INAPPNOTIFICATIONS);
                    if (UserInAppNotificationsProp != null && UserInAppNotificationsProp.Value != null)
                    {
                        Boolean returnBool = false;
                        if (UserInAppNotificationsProp.ValueToString == "1")
                            returnBool = true;
                        return returnBool;
                    }
                }
                return true;
            }
        }

        public Guid? CurrentProfileID
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty UserProfileIDProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID);
                    if (UserProfileIDProp != null && UserProfileIDProp.Value != null)
                        return (Guid) UserProfileIDProp.Value;
                }
                return null;
            }
        }

        public bool CurrentUserHasProfile
        {
            get
            {
                return CurrentProfileID.HasValue;
            }
        }

        /// <summary>
        /// Current partner ID that the logged in user is linked to
        /// </summary>
        public Guid CurrentPartnerID
        {
            get
            {
                if (CurrentUserCredentials != null)
                {
                    BusinessEntityProperty UserPartnerIDProp = CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_PARTNERID);
                    if (UserPartnerIDProp != null && UserPartnerIDProp.Value != null)
                        return (Guid)UserPartnerIDProp.Value;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the current user controller ID
        /// </summary>
        public object CurrentUserControllerID
        {
            get
            {
                if (CurrentUserControllerData != null)
                {
                    // The controller ID is the value of the primary-key property in the controller
                    // data. Throws when that key exists but has no value, so a user whose
                    // controller data was never synced fails here instead of getting null.
                    BusinessEntityProperty UserProp = CurrentUserControllerData.Find(p => p.PrimaryKey == true);
                    if (UserProp != null)
                    {
                        if (UserProp.Value == null)
                            throw new KeyNotFoundException("User Data is not synced and the controller data is not found!");

                        return UserProp.Value;
                    }
                }
                return null;
            }
        }

        public string OriginalUserControllerID { get; set; }

        /// <summary>
        /// Original User ID is triggered betwen SilverNotificationProxyController (impersonation)
        /// </summary>
        public Guid OriginalUserTypeID { get; set; }

        /// <summary>
        /// Original User ID is triggered betwen SilverNotificationProxyController (impersonation)
        /// </summary>
        public Guid OriginalUserID { get; set; }

        /// <summary>
        /// When using impersonation this will contain the actual logged in userID
        /// </summary>
        public Guid LoggedInUserID
        {
            // Impersonation is detected only by OriginalUserID being non-empty; CurrentUser then
            // holds the impersonated user, so clearing OriginalUserID ends impersonation for all
            // three properties below.
            get
            {
                if (OriginalUserID != Guid.Empty)
                    return OriginalUserID;

                return CurrentUser;
            }
        }

        /// <summary>
        /// When using impersonation this will contain the actual logged in user type id
        /// </summary>
        public Guid LoggedInUserTypeID
        {
            get
            {
                if (OriginalUserID != Guid.Empty)
                    return OriginalUserTypeID;

                return CurrentUserTypeID;
            }
        }

        /// <summary>
        /// When using impersonation this will contain the impersonated userID
        /// </summary>
        public Guid ImpersonateUserID
        {
            get
            {
                if (OriginalUserID != Guid.Empty)
                    return CurrentUser;

                return Guid.Empty;
            }
        }

        /// <summary>
        /// Set an error for the operation
        /// </summary>
        /// <param name="error">Error object including error type and message</param>
        public void SetError(Error error)
        {
            if (Errors == null)
            {
                Errors = new Errors();
            }

            Errors.Add(error);

            // Every recorded error is also raised as an Error notification, with the error type
            // name as title, to any OnNotification subscriber.
            SetNotification(new Notification() { Message = error.Message, Title = error.ErrorType.ToString(), TypeOfNotification = INotification.NotificationType.Error });
        }

        /// <summary>
        /// Get <c>BusinessEntityProperty</c> collection including user credentials of user that triggered the session
        /// </summary>
        public BusinessEntityProperties InitialUserCredentials
        {
            get
            {
                if (UserCredentialsDictionary != null && UserCredentialsDictionary.ContainsKey(InitialUser))
                    return UserCredentialsDictionary[InitialUser];

                return null;
            }
        }

        /// <summary>
        /// Gets the information of the solution by the solution name
        /// </summary>
        /// <param name="solutionName">solution name</param>
        /// <returns>Returns the <c>BusinessEntityProperty</c> collection of the specified solution name</returns>
        public BusinessEntityProperties GetSolutionData(String solutionName)
        {
            if (SolutionDataDictionary != null && SolutionDataDictionary.ContainsKey(solutionName))
                return SolutionDataDictionary[solutionName];

            return null;
        }

        /// <summary>
        /// Get the information of the current solution
        /// </summary>
        public BusinessEntityProperties CurrentSolutionData
        {
            get
            {
                return GetSolutionData(CurrentSolution);
            }
        }

        /// <summary>
        /// Get the <c>BusinessEntityProperty</c> collection of the logged in user
        /// </summary>
        public BusinessEntityProperties CurrentUserCredentials
        {
            get
            {
                if (UserCredentialsDictionary != null && UserCredentialsDictionary.ContainsKey(CurrentUser))
                    return UserCredentialsDictionary[CurrentUser];

                return null;
            }
        }

        /// <summary>
        /// Get the <c>BusinessEntityProperty</c> collection of the controller data of the logged in user
        /// </summary>
        public BusinessEntityProperties CurrentUserControllerData
        {
            get
            {
                if (UserControllerDataDictionary != null && UserControllerDataDictionary.ContainsKey(CurrentUser))
                    return UserControllerDataDictionary[CurrentUser];

                return null;
            }
        }

        /// <summary>
        /// Get the roles of the logged in user
        /// </summary>
        public List<Guid> CurrentUserRoles
        {
            get
            {
                if (UserRolesDictionary != null && UserRolesDictionary.ContainsKey(CurrentUser))
                    return UserRolesDictionary[CurrentUser];

                return null;
            }
        }

        /// <summary>
        /// Get the access tokens of the logged in user
        /// </summary>
        public List<SilverUserAccessToken> CurrentUserAccessTokens
        {
            get
            {
                if (UserAccessTokensDictionary != null && UserAccessTokensDictionary.ContainsKey(CurrentUser))
                    return UserAccessTokensDictionary[CurrentUser];

                return null;
            }
        }

        /// <summary>
        /// Get the web service tokens of the logged in user
        /// </summary>
        public List<SilverWebServiceToken> CurrentWebServiceTokens
        {
            get
            {
                if (WebServiceTokensDictionary != null && WebServiceTokensDictionary.ContainsKey(CurrentUser))
                    return WebServiceTokensDictionary[CurrentUser];

                return null;
            }
        }

        /// <summary>
        /// Get the SilverBasementCallCache information of logged user
        /// </summary>
        public List<SilverBasementCallCacheItem> CurrentBasementCallCacheItems
        {
            get
            {
                if (BasementCallCacheItemsDictionary!=null && BasementCallCacheItemsDictionary.ContainsKey(CurrentUser))
                    return BasementCallCacheItemsDictionary[CurrentUser];
                
                return null;
            }    
        }

        /// <summary>
        /// Gets the reception security value of the logged in user
        /// </summary>
        public DateTime? CurrentReceptionSecurity
        {
            get
            {
                if (ReceptionSecurityDictionary != null && ReceptionSecurityDictionary.ContainsKey(CurrentUser))
                    return ReceptionSecurityDictionary[CurrentUser];

                return null;
            }
        }

        /// <summary>
        /// List of verifications done for the authentication of this session
        /// </summary>
        public List<IVerificationFactor> CurrentUserVerifications
        {
            get
            {
                if (UserVerificationsDictionary != null && UserVerificationsDictionary.ContainsKey(CurrentUser))
                    return UserVerificationsDictionary[CurrentUser];

                return null;
            }
        }

        private SilverWebServiceToken userManagementWebServiceToken = null;
        public SilverWebServiceToken UserManagementWebServiceToken
        {
            get
            {
                return userManagementWebServiceToken;
            }
            set
            {
                userManagementWebServiceToken = value;
            }
        }

        public List<string> AuthentifiedSolutions
        {
            get
            {
                // Assumes every credentials entry has a solution property; an entry without one
                // throws a NullReferenceException here.
                if (UserCredentialsDictionary != null)
                    return UserCredentialsDictionary.Select((KeyValuePair<Guid, BusinessEntityProperties> u) => u.Value.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString).ToList();

                return null;
            }
        }

        public List<string> AuthentifiedUsers
        {
            get
            {
                // Same assumption for the username property.
                if (UserCredentialsDictionary != null)
                    return UserCredentialsDictionary.Select((KeyValuePair<Guid, BusinessEntityProperties> u) => u.Value.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).ValueToString).ToList();

                return null;
            }
        }


        /// <summary>
        /// Retrieves the current solution from user session
        /// </summary>
        public string CurrentSolution
        {
            get
            {
                // For the anonymous user the credentials are ignored entirely, even if an entry
                // exists for ANONYMOUS_USER.
                if (!IsAnonymous)
                {
                    if (CurrentUserCredentials != null)
                    {
                        BusinessEntityProperty SolutionProp =
                                CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION);
                        if (SolutionProp != null)
                            return SolutionProp.ValueToString;

                        else
                            return null;
                    }
                    else
                        return null;
                }
                else
                {
                    return solutionNameForAnonymousUser;
                }
            }
        }

        /// <summary>
        /// Empty until SolutionNameForAnonymousUser is set, so anonymous lookups by solution find
        /// nothing before that.
        /// </summary>
        private string solutionNameForAnonymousUser = string.Empty;

        /// <summary>
        /// Dictionary that holds the information of each authenticated user and solution
        /// </summary>
        public Dictionary<string, BusinessEntityProperties> SolutionDataDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds the information of each authenticated user
        /// </summary>
        public Dictionary<Guid, BusinessEntityProperties> UserCredentialsDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds the user data of each authenticated user (the information is fetched from the access controller)
        /// </summary>
        public Dictionary<Guid, BusinessEntityProperties> UserControllerDataDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds user preferences
        /// </summary>
        public Dictionary<Guid, List<SilverUserPreference>> UserPreferencesDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds user roles
        /// </summary>
        public Dictionary<Guid, List<Guid>> UserRolesDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds user access tokens
        /// </summary>
        public Dictionary<Guid, List<SilverUserAccessToken>> UserAccessTokensDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds web service tokens
        /// </summary>
        public Dictionary<Guid, List<SilverWebServiceToken>> WebServiceTokensDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds SilverBasementCallCache of each user
        /// </summary>
        public Dictionary<Guid, List<SilverBasementCallCacheItem>> BasementCallCacheItemsDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds the reception security value of each user
        /// </summary>
        public Dictionary<Guid, DateTime> ReceptionSecurityDictionary { get; set; }

        /// <summary>
        /// Dictionary that holds the verifications done per user in this session
        /// </summary>
        public Dictionary<Guid, List<IVerificationFactor>> UserVerificationsDictionary { get; set; }

        public ICachedUserAccessTokenProvider CachedUserAccessTokenProvider { get; set; }

        public Guid? InstanceID { get; set; }

        /// <summary>
        /// Indicates if the current user session is the anonymous user
        /// </summary>
        public bool IsAnonymous
        {
            get
            {
                return CurrentUser == ANONYMOUS_USER;
            }
        }

        public string SolutionNameForAnonymousUser { set { solutionNameForAnonymousUser = value; } }

        /// <summary>
        /// Represents the claims collection on this security token
        /// </summary>
        public List<Claim> UserClaims { get; internal set; }

        /// <summary>
        /// Allow notifications to be sent
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<INotification> OnNotification;

        /// <summary>
        /// Sets the <c>CurrentUser</c> by respecting the logged users and the dictionary of user credentials related to a specified solution
        /// </summary>
        /// <param name="solutionName">solution name</param>
        /// <returns></returns>
        public bool SetCurrentSolution(string solutionName)
        {
            bool foundSolution = false;
            // Throws when UserCredentialsDictionary is null, and when an entry lacks the solution
            // property. With several users in one solution, the first in dictionary order is
            // selected; CurrentUser is left unchanged when none match.
            foreach (KeyValuePair<Guid, BusinessEntityProperties> pair in UserCredentialsDictionary)
            {
                if (pair.Value.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString == solutionName)
                {
                    CurrentUser = pair.Key;
                    foundSolution = true;
                    break;
                }
            }

            return foundSolution;
        }

        /// <summary>
        /// Sets the Current User based on username
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public void SetCurrentSolutionByUsername(string username)
        {
            Guid guid = GetUserGuidByUsername(username);
            if (guid != Guid.Empty)
            {
                CurrentUser = guid;
            }
        }

        /// <summary>
        /// Gets the guid user from username
        /// </summary>
        public Guid GetUserGuidByUsername(string username)
        {
            // No match yields the default pair, whose Key is Guid.Empty; callers treat that as
            // "not found".
            return UserCredentialsDictionary.Where((KeyValuePair<Guid, BusinessEntityProperties> u) =>
                   u.Value.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).ValueToString == username).FirstOrDefault().Key;
        }

        /// <summary>
        /// Sets the <c>CurrentUser</c> based on the specified User ID by paraemter
        /// </summary>
        /// <param name="NewUserID"></param>
        public void SetCurrentSolutionByUserID(Guid NewUserID)
        {
            // A Guid always formats to a non-empty string, so this always assigns, Guid.Empty
            // included.
            if (NewUserID.ToString().Length > 0)
            {
                CurrentUser = NewUserID;
            }
        }

        /// <summary>
        /// Get the boolean value of the specified preference dictionary by user and code
        /// </summary>
        /// <param name="code">the preference code</param>
        public bool GetCurrentUserPreferenceBooleanValue(string code)
        {
            // Codes are matched case-insensitively; a missing dictionary, user or code gives
            // false.
            if (UserPreferencesDictionary != null
                && UserPreferencesDictionary.ContainsKey(CurrentUser))

                if (UserPreferencesDictionary[CurrentUser].Find(up => up.Code.ToLower() == code.ToLower()) != null)
                    return UserPreferencesDictionary[CurrentUser].Find(up => up.Code.ToLower() == code.ToLower()).BooleanValue;

            return false;
        }

        /// <summary>
        /// Get the string value of the specified preference dictionary by user and code
        /// </summary>
        /// <param name="code">the preference code</param>
        public string GetCurrentUserPreferenceStringValue(string code)
        {
            if (UserPreferencesDictionary == null || !UserPreferencesDictionary.ContainsKey(CurrentUser))
                return string.Empty;

            if (UserPreferencesDictionary[CurrentUser].Find(up => up.Code.ToLower() == code.ToLower()) != null)
                return UserPreferencesDictionary[CurrentUser].Find(up => up.Code.ToLower() == code.ToLower()).StringValue;

            return string.Empty;
        }

        // get current user-belt-credentials (userName, email etc)
        public BusinessEntityProperties GetUserCredentials()
        {
            return CurrentUserCredentials;
        }

        //get full user-credentials
        public BusinessEntityProperties GetSecurityProperties()
        {
            // Merges credentials, controller data and solution data in that order into one new
            // collection; duplicate property names are kept, not replaced.
            BusinessEntityProperties beps = new BusinessEntityProperties();

            if (CurrentUserCredentials != null)
                beps.AddRange(CurrentUserCredentials);

            if (CurrentUserControllerData != null)
                beps.AddRange(CurrentUserControllerData);

            if (CurrentSolutionData != null)
                beps.AddRange(CurrentSolutionData);

            return beps;
        }

        //get current user-controller name
        public String GetUserControllerName()
        {
            // These getters assume credentials are present and contain the property, and throw
            // otherwise.
            return CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).ValueToString;
        }

        //get curernt user email
        public string GetUserEmail()
        {
            return CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).ValueToString;
        }

        public string GetUserAccessControllerType()
        {
            if (!IsAnonymous)
                return CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString;

            // The anonymous user always reports access controller type "E", without reading
            // credentials.
            return AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER;
        }

        public string GetUserPartnerID()
        {
            return CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_PARTNERID).ValueToString;
        }

        public bool IsUserInOneRole(Guid RoleTypeID)
        {
            List<Guid> RolesList = CurrentUserRoles;

            if (RolesList == null || RolesList.Count == 0)
                return false;

            return RolesList.Contains(RoleTypeID);
        }

        /// <summary>
        /// Returns the access token of a commercial domain (Solution|Entity|ODataParty) from the fetched tokens from ODataParty
        /// </summary>
        public SilverUserAccessToken GetUserAccessToken(string domain, string identifier)
        {

            // The OData authorization context takes precedence; session tokens are consulted only
            // when it returns null. Anonymous users pass no user ID.
            var accessTokenByAuth = ODataAuthorizationContext.Create(CurrentSolution, domain, identifier, IsAnonymous? null : CurrentUser.ToString());

            if (accessTokenByAuth != null)
            {
                return accessTokenByAuth;
            } 
            else
            {
                // Throws when the current user has no access-token list.
                var accessToken = CurrentUserAccessTokens.FirstOrDefault(p => p.Domain == domain && p.Identifier == identifier);

                // A cache provider, when set, is asked by token ID for the current copy; a token
                // missing from the session list returns null without reaching the cache.
                if (accessToken != null && CachedUserAccessTokenProvider != null)
                    return CachedUserAccessTokenProvider.GetUserAccessToken(accessToken.UserAccessTokenID);
                
                else return accessToken;
            }                

        }

        /// <summary>
        /// Returns the user session proxy
        /// </summary>
        public SilverUserSessionProxy GetUserSessionProxy()
        {
            return new SilverUserSessionProxy(this);
        }

        /// <summary>
        /// Raises a notification for the connections that consume these messages
        /// </summary>
        /// <param name="notification"></param>
        public void SetNotification(INotification notification)
        {
            // No subscribers means the notification is silently dropped.
            OnNotification?.Invoke(this, notification);
        }

        #region UiSetting
        public UiSetting UiSetting { get; set; }

        public string HostBaseURL { get; set; }

        /// <summary>
        /// Menu flags are not serialized, so a deserialized session resets them to false, not to
        /// these true defaults.
        /// </summary>
        [NonSerialized]
        public bool LeftMenu = true;
        [NonSerialized]
        public bool RightMenu = true;
        [NonSerialized]
        public bool ActionMenu = true;

        #endregion
    }
}
