/*
 * Collects the fixed names and identifiers of the business controllers into public static readonly
 * fields of one class: three lookup names, configuration names, column names grouped by entity,
 * access controller type codes, token names, a solution name, a record limit and a set of Guid
 * identifiers. The class holds no logic and no instance state. Every field is assigned once during
 * the type's static initialization, in source order, and can't be reassigned after that. Because
 * the fields are readonly rather than const, code in other assemblies reads their current values
 * at run time instead of copying them in at compile time. For the same reason, the fields can't
 * serve as case labels, attribute arguments or default parameter values.
 */
using System;

namespace Silver.BusinessControllers
{
    #region AccessControllerFacadeConstants

    /// <summary>
    /// Declared as an ordinary public class with no constructor, so C# supplies a public
    /// parameterless one and the class can be instantiated or derived from. An instance carries
    /// nothing, because every member is static and is reached through the class name. The regions
    /// below only group the fields. Like any region directive, they have no effect on compilation
    /// or on initialization order, which follows the source order.
    /// </summary>
    public class AccessControllerFacadeConstants
    {
        #region Lookup Names

        /// <summary>
        /// The three lookup names are one general name and two variants whose values differ from it
        /// only by a leading 'Internal' or 'External'. Unlike the configuration names and the
        /// access controller type codes further down, they have no consumer variant.
        /// </summary>
        public static readonly String LOOKUPNAME_SILVERUSERSBYSOLUTION = "SilverUsersBySolution";
        public static readonly String LOOKUPNAME_INTERNALSILVERUSERSBYSOLUTION = "InternalSilverUsersBySolution";
        public static readonly String LOOKUPNAME_EXTERNALSILVERUSERSBYSOLUTION = "ExternalSilverUsersBySolution";

        #endregion

        #region Configuration Names

        /// <summary>
        /// Configuration names compare like any C# string: == and string.Equals without options are
        /// ordinal and case-sensitive, so 'silversolution' does not equal this value. All but two
        /// values in this region contain the word 'Silver'. The partner indicator name and the
        /// solution default name do not, so code that filters names by that word would miss them.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_SOLUTION = "SilverSolution";
        /// <summary>
        /// Its column names begin at the access controller block below, and the access controller
        /// check name follows further down in this region. The type codes I, E and C are declared
        /// in the constants region at the end of the class.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_ACCESSCONTROLLER = "SilverAccessController";
        /// <summary>
        /// Five user names sit together: a general one, a basic one, and internal, external and
        /// consumer ones. The leading words of the last three match the names of the three access
        /// controller type constants. Column names for the general and basic names are in the users
        /// and basic user blocks below.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_USER = "SilverUser";
        public static readonly String CONFIGURATIONNAME_BASICUSER = "BasicSilverUser";
        public static readonly String CONFIGURATIONNAME_INTERNALUSER = "InternalSilverUser";
        public static readonly String CONFIGURATIONNAME_EXTERNALUSER = "ExternalSilverUser";
        public static readonly String CONFIGURATIONNAME_CONSUMERUSER = "ConsumerSilverUser";
        /// <summary>
        /// The user preference and preference names pair with the two preference column blocks.
        /// There, a user preference has both a BooleanValue and a StringValue column next to the
        /// user's 'SilverUserID'.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_USERPREFERENCE = "SilverUserPreference";
        public static readonly String CONFIGURATIONNAME_PREFERENCE = "SilverPreference";
        /// <summary>
        /// The role link column block refers to a role type as 'RoleTypeID'. Five fixed role type
        /// Guids are declared separately in the RoleType constants region.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_ROLETYPE = "SilverRoleType";
        public static readonly String CONFIGURATIONNAME_ROLELINK = "SilverRoleLink";
        public static readonly String CONFIGURATIONNAME_ACCESSCONTROLLERCHECK = "SilverAccessControllerCheck";
        public static readonly String CONFIGURATIONNAME_SELECTIONVALUE = "SilverSelectionValue";

        /// <summary>
        /// These four log and action names don't echo their constant names word for word: the user
        /// log constant holds 'SilverUserLogin' and the page log constant holds 'SilverLogEntry'.
        /// When tracing a stored name back to its constant, search by value rather than by constant
        /// name. Their columns are in the USERLOG, PAGELOG, WEBSERVICELOG and BUSINESSENTITYACTION
        /// blocks.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_USERLOG = "SilverUserLogin";
        public static readonly String CONFIGURATIONNAME_PAGELOG = "SilverLogEntry";
        public static readonly String CONFIGURATIONNAME_WEBSERVICELOG = "SilverWebserviceLog";
        public static readonly String CONFIGURATIONNAME_BUSINESSENTITYACTION = "SilverBusinessEntityAction";

        /// <summary>
        /// Template names share the 'SilverTemplate' stem. The template language name sits with the
        /// language name further down rather than in this group, so a search of this group alone
        /// would miss it.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_TEMPLATE = "SilverTemplate";
        public static readonly String CONFIGURATIONNAME_TEMPLATEBACKUP = "SilverTemplateBackup";
        public static readonly String CONFIGURATIONNAME_TEMPLATEDETAIL = "SilverTemplateDetail";
        public static readonly String CONFIGURATIONNAME_TEMPLATEPRICE = "SilverTemplatePrice";
        public static readonly String CONFIGURATIONNAME_TEMPLATEPUBLISHERITEM = "SilverTemplatePublisherItem";

        /// <summary>
        /// The user access token name pairs with the USERACCESSTOKENS column block. The token names
        /// 'RefreshToken' and 'AccessToken' in the UserAccessToken constants region are separate
        /// fields from these column names.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_USERACCESSTOKEN = "SilverUserAccessToken";

        /// <summary>
        /// Each of these five solution names has its own column block below: SOLUTIONBACKUP,
        /// SOLUTIONPARTNER, SOLUTIONTRANSFERS, SOLUTIONELIMINATOR and SOLUTIONDOMAIN. Note that the
        /// transfer block's word is plural where this constant's is singular.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_SOLUTIONBACKUP = "SilverSolutionBackup";
        public static readonly String CONFIGURATIONNAME_SOLUTIONPARTNER = "SilverSolutionPartner";
        public static readonly String CONFIGURATIONNAME_SOLUTIONTRANSFER = "SilverSolutionTransfer";
        public static readonly String CONFIGURATIONNAME_SOLUTIONELIMINATOR = "SilverSolutionEliminator";
        public static readonly String CONFIGURATIONNAME_SOLUTIONDOMAIN = "SilverSolutionDomain";

        /// <summary>
        /// The user type, group and level names pair with blocks whose own key columns are
        /// 'SilverUserTypeID', 'SilverUserGroupID' and 'SilverUserLevelID'. The users and message
        /// recipient blocks refer to them as 'UserTypeID', 'UserGroupID' and 'UserLevelID'. The
        /// user session region adds property names for their codes.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_USERREMARK = "SilverUserRemark";
        public static readonly String CONFIGURATIONNAME_USERTYPE = "SilverUserType";
        public static readonly String CONFIGURATIONNAME_USERGROUP = "SilverUserGroup";
        public static readonly String CONFIGURATIONNAME_USERLEVEL = "SilverUserLevel";

        /// <summary>
        /// Each of the five message names has a matching column block below. The notification block
        /// repeats many of the message columns by value, so for those columns the message and
        /// notification constants hold equal strings.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_MESSAGETYPE = "SilverMessageType";
        public static readonly String CONFIGURATIONNAME_MESSAGE = "SilverMessage";
        public static readonly String CONFIGURATIONNAME_MESSAGERECIPIENT = "SilverMessageRecipient";
        public static readonly String CONFIGURATIONNAME_MESSAGENOTIFICATION = "SilverMessageNotification";
        public static readonly String CONFIGURATIONNAME_MESSAGEREPLY = "SilverMessageReply";

        /// <summary>
        /// The profile name pairs with the PROFILE block, which has its own Password, PasswordReset
        /// and RefreshToken columns with the same values as the users block.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_PROFILE = "SilverProfile";

        /// <summary>
        /// The store template block refers to a store as 'SilverStoreID', the store block's own key
        /// value. It refers to a template as 'SilverTemplateID', which differs from the templates
        /// block's key 'TemplateID'.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_STORELOG = "SilverStoreLog";
        public static readonly String CONFIGURATIONNAME_STORE = "SilverStore";
        public static readonly String CONFIGURATIONNAME_STORETEMPLATE = "SilverStoreTemplate";

        /// <summary>
        /// Each of these five business system names (systems, tools, types, variants and lines of
        /// business) has a column block further down. Two tool Guids are declared in the
        /// BusinessSystemTool constants region.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_BUSINESSSYSTEM = "SilverBusinessSystem";
        public static readonly String CONFIGURATIONNAME_BUSINESSSYSTEMTOOL = "SilverBusinessSystemTool";
        public static readonly String CONFIGURATIONNAME_BUSINESSSYSTEMTYPE = "SilverBusinessSystemType";
        public static readonly String CONFIGURATIONNAME_BUSINESSSYSTEMVARIANT = "SilverBusinessSystemVariant";
        public static readonly String CONFIGURATIONNAME_LINEOFBUSINESS = "SilverLineOfBusiness";

        /// <summary>
        /// Two fixed instance type Guids are declared in the Instance constants region. The
        /// instance block's InstanceTypeID column shares its value with the instance type block's
        /// key.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_INSTANCE = "SilverInstance";
        public static readonly String CONFIGURATIONNAME_INSTANCETYPE = "SilverInstanceType";

        /// <summary>
        /// Its column block has IsMainPublisher and MainActive as columns separate from the plain
        /// Active column.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_PUBLISHERLINK = "SilverPublisherLink";

        /// <summary>
        /// The webservice log refers to a consumer key as 'ConsumerKeyID', the same value as the
        /// consumer key block's own key. That block also lists SolutionName, ConsumerUserName and
        /// ImpersonateUserName after its stored columns.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_CONSUMERKEY = "SilverConsumerKey";

        /// <summary>
        /// The language and template language names pair with the LANGUAGE and TEMPLATELANGUAGE
        /// column blocks. Both blocks refer to a language by 'LanguageID'.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_LANGUAGE = "SilverLanguage";
        public static readonly String CONFIGURATIONNAME_TEMPLATELANGUAGE = "SilverTemplateLanguage";
        /// <summary>
        /// Unlike its neighbours, this value has no 'Silver' in it. Its column block names one
        /// column per partner indicator, such as active users, logins per month and message totals.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_PARTNERINDICATOR = "PartnerIndicator";

        /// <summary>
        /// The publisher block's key is 'SilverPublisherID', and the publisher item block refers to
        /// it with that same value. The store, message, templates and instance blocks use
        /// 'PublisherID' instead, so the two forms are not interchangeable.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_PUBLISHER = "SilverPublisher";
        public static readonly String CONFIGURATIONNAME_PUBLISHERITEM = "SilverPublisherItem";

        /// <summary>
        /// The recoder name pairs with the RECODERS block. Its processing date column holds
        /// 'ProcessDate', unlike the 'ProcessedDate' of the transfer, eliminator and recipient
        /// blocks.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_RECODER = "SilverRecoder";

        /// <summary>
        /// This is the only configuration value here that starts lowercase and has no 'Silver'. Its
        /// SOLUTIONDEFAULT column block holds a solution's ID, name, realm and password length,
        /// plus default IDs for the three access controllers and for the user type, group and
        /// level.
        /// </summary>
        public static readonly String CONFIGURATIONNAME_SOLUTIONDEFAULT = "vwSolutionDefault";

        #endregion

        #region Column Names

        /// <summary>
        /// Column constants follow COLUMNNAME_&lt;block&gt;_&lt;column&gt;, and the block word is
        /// not always the configuration word: solutions use SOLUTIONS, users use USERS. Values
        /// repeat widely across blocks ('Created', 'CreatedBy', 'Modified', 'ModifiedBy', 'Active',
        /// 'Code', 'Description'), so two constants can hold equal strings and be swapped with no
        /// run-time difference. Only the block word says which entity a constant was declared for.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_SOLUTIONID = "SolutionID";
        /// <summary>
        /// SolutionHID sits next to the SolutionID key. The same pairing of an ID column with an
        /// HID column recurs in many blocks below, for example messages, profiles, stores and
        /// publishers.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_SOLUTIONHID = "SolutionHID";
        public static readonly String COLUMNNAME_SOLUTIONS_SOLUTIONNAME = "SolutionName";
        public static readonly String COLUMNNAME_SOLUTIONS_DESCRIPTION = "Description";
        /// <summary>
        /// The solution domain block further down has its own Domain column with the same value
        /// 'Domain'. The users, solution partner and instance blocks each have a 'BaseURL' column
        /// equal to this block's.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_IPADDRESS = "IPAddress";
        public static readonly String COLUMNNAME_SOLUTIONS_DOMAIN = "Domain";
        public static readonly String COLUMNNAME_SOLUTIONS_SUBDOMAIN = "SubDomain";
        public static readonly String COLUMNNAME_SOLUTIONS_SECURECONNECTION = "SecureConnection";
        public static readonly String COLUMNNAME_SOLUTIONS_BASEURL = "BaseURL";
        /// <summary>
        /// StartDate and EndDate appear with these exact values in the user type, role link,
        /// solution partner, solution domain, store, publisher link, template price, consumer key
        /// and publisher blocks. The strings alone therefore don't identify a table.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_SOLUTIONS_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_SOLUTIONS_REALM = "Realm";
        /// <summary>
        /// PartnerID has the same value in the basic user, users, templates, solution backup,
        /// solution partner, recoders, eliminator, instance, publisher link and partner indicator
        /// blocks. The transfer block instead splits it into OldPartnerID and NewPartnerID.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_OWNERID = "OwnerID";
        public static readonly String COLUMNNAME_SOLUTIONS_COUNTRYID = "CountryID";
        public static readonly String COLUMNNAME_SOLUTIONS_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_SOLUTIONS_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_SOLUTIONS_USERFOREDITOR = "UserForEditor";
        /// <summary>
        /// TemplateID is also the templates block's key value. A solution has a separate
        /// SourceTemplateID column as well, and ConfigHash has the same value in the templates
        /// block.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_SOLUTIONS_CONFIGHASH = "ConfigHash";
        public static readonly String COLUMNNAME_SOLUTIONS_LASTEDITORACTION = "LastEditorAction";
        public static readonly String COLUMNNAME_SOLUTIONS_LASTEDITOR = "LastEditor";
        public static readonly String COLUMNNAME_SOLUTIONS_INEDITMODE = "InEditMode";
        public static readonly String COLUMNNAME_SOLUTIONS_MISMATCHDATE = "MismatchDate";
        public static readonly String COLUMNNAME_SOLUTIONS_ACTIVATIONDATE = "ActivationDate";
        public static readonly String COLUMNNAME_SOLUTIONS_ACTIVE = "Active";
        public static readonly String COLUMNNAME_SOLUTIONS_DELETED = "Deleted";
        public static readonly String COLUMNNAME_SOLUTIONS_SOURCETEMPLATEID = "SourceTemplateID";
        /// <summary>
        /// MaxExternalUsers, the three trial columns and MinPasswordLength close the solutions
        /// block. MinPasswordLength has the same value in the solution default block, so either
        /// constant names that column.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONS_MAXEXTERNALUSERS = "MaxExternalUsers";
        public static readonly String COLUMNNAME_SOLUTIONS_TRIALCONTACTPERSON = "TrialContactperson";
        public static readonly String COLUMNNAME_SOLUTIONS_TRIALEMAIL = "TrialEmail";
        public static readonly String COLUMNNAME_SOLUTIONS_TRIALPHONE = "TrialPhone";
        public static readonly String COLUMNNAME_SOLUTIONS_MINPASSWORDLENGTH = "MinPasswordLength";


        /// <summary>
        /// AccessControllerID is the key value here and the same string in the check, basic user
        /// and users blocks. The solution default block instead has three columns,
        /// InternalAccessControllerID, ExternalAccessControllerID and ConsumerAccessControllerID.
        /// Their values equal the first three user session property names at the end of the class.
        /// </summary>
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID = "AccessControllerID";
        /// <summary>
        /// The type column shares its value with the users and user type blocks. The single-letter
        /// codes 'I', 'E' and 'C' are in the AccessController constants region.
        /// </summary>
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE = "AccessControllerType";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_SOLUTION = "Solution";
        /// <summary>
        /// BusinessController and BusinessControllerLookupName are separate columns.
        /// 'BusinessController' recurs with the same value in the users, page log, business entity
        /// action, webservice log and consumer key blocks.
        /// </summary>
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER = "BusinessController";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME = "BusinessControllerLookupName";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_PROPERTYNAME_NAME = "PropertyNameName";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_PROPERTYNAME_EMAIL = "PropertyNameEmail";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_ACTIVE = "Active";
        /// <summary>
        /// Active and UseAsDefault are separate columns. The audit columns Created, CreatedBy,
        /// Modified and ModifiedBy that follow use the same four values as most other blocks.
        /// </summary>
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT = "UseAsDefault";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_CREATED = "Created";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_ACCESSCONTROLLER_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The check block repeats the access controller key under the same value
        /// 'AccessControllerID'. Its System column has the same value as the role links block's
        /// System column.
        /// </summary>
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKID = "CheckID";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_ACCESSCONTROLLERID = "AccessControllerID";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_CHECKPROPERTY = "CheckProperty";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_SYSTEM = "System";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_CREATED = "Created";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_ACCESSCONTROLLERCHECK_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// All sixteen basic user values also appear among the users constants, so a column named
        /// by a basic user constant has the same name in the users block. The users block adds
        /// columns such as Mobile, ChangePassword, ProfileID and the user type, group and level
        /// IDs.
        /// </summary>
        public static readonly String COLUMNNAME_BASICUSER_USERID = "SilverUserID";
        public static readonly String COLUMNNAME_BASICUSER_SOLUTION = "Solution";
        public static readonly String COLUMNNAME_BASICUSER_USERNAME = "UserName";
        public static readonly String COLUMNNAME_BASICUSER_PASSWORD = "Password";
        public static readonly String COLUMNNAME_BASICUSER_EMAIL = "Email";
        public static readonly String COLUMNNAME_BASICUSER_ACCESSCONTROLLERID = "AccessControllerID";
        public static readonly String COLUMNNAME_BASICUSER_USERCONTROLLERID = "UserControllerID";
        public static readonly String COLUMNNAME_BASICUSER_EXPIRATIONDATE = "ExpirationDate";
        public static readonly String COLUMNNAME_BASICUSER_BLOCKED = "Blocked";
        public static readonly String COLUMNNAME_BASICUSER_CREATED = "Created";
        public static readonly String COLUMNNAME_BASICUSER_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_BASICUSER_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_BASICUSER_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_BASICUSER_REFRESHTOKEN = "RefreshToken";
        public static readonly String COLUMNNAME_BASICUSER_REFRESHTOKENEXPIRATIONDATE = "RefreshTokenExpirationDate";
        public static readonly String COLUMNNAME_BASICUSER_PARTNERID = "PartnerID";

        /// <summary>
        /// The user key column is 'SilverUserID', the same value the basic user, user preference
        /// and role link blocks use. The log, token, remark, solution partner and publisher link
        /// blocks call a user 'UserID' instead.
        /// </summary>
        public static readonly String COLUMNNAME_USERS_USERID = "SilverUserID";
        public static readonly String COLUMNNAME_USERS_SOLUTION = "Solution";
        public static readonly String COLUMNNAME_USERS_ACCESSCONTROLLERID = "AccessControllerID";
        public static readonly String COLUMNNAME_USERS_USERNAME = "UserName";
        public static readonly String COLUMNNAME_USERS_PASSWORD = "Password";
        public static readonly String COLUMNNAME_USERS_EMAIL = "Email";
        public static readonly String COLUMNNAME_USERS_MOBILE = "Mobile";
        public static readonly String COLUMNNAME_USERS_BLOCKED = "Blocked";
        /// <summary>
        /// ChangePassword, PasswordReset and PasswordResetDate are three separate columns. The
        /// profile block has PasswordReset and PasswordResetDate with the same values.
        /// </summary>
        public static readonly String COLUMNNAME_USERS_CHANGEPASSWORD = "ChangePassword";
        public static readonly String COLUMNNAME_USERS_PASSWORDRESET = "PasswordReset";
        public static readonly String COLUMNNAME_USERS_PASSWORDRESETDATE = "PasswordResetDate";
        public static readonly String COLUMNNAME_USERS_EXPIRATIONDATE = "ExpirationDate";
        public static readonly String COLUMNNAME_USERS_USERCONTROLLERID = "UserControllerID";
        /// <summary>
        /// RefreshToken has the same value as the refresh token name in the UserAccessToken region.
        /// The two are separate fields, so changing one does not change the other.
        /// </summary>
        public static readonly String COLUMNNAME_USERS_REFRESHTOKEN = "RefreshToken";
        public static readonly String COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE = "RefreshTokenExpirationDate";
        public static readonly String COLUMNNAME_USERS_PARTNERID = "PartnerID";
        /// <summary>
        /// These reference other blocks under names that differ from those blocks' own keys. The
        /// user type, group and level blocks call their keys 'SilverUserTypeID',
        /// 'SilverUserGroupID' and 'SilverUserLevelID', while here they are 'UserTypeID',
        /// 'UserGroupID' and 'UserLevelID'. ProfileID does match the profile block's key value.
        /// </summary>
        public static readonly String COLUMNNAME_USERS_PROFILEID = "ProfileID";
        public static readonly String COLUMNNAME_USERS_USERTYPEID = "UserTypeID";
        public static readonly String COLUMNNAME_USERS_USERGROUPID = "UserGroupID";
        public static readonly String COLUMNNAME_USERS_USERLEVELID = "UserLevelID";
        /// <summary>
        /// UseTwoStepVerification here and TwoStepVerificationMethod at the end of this block are
        /// two separate columns, declared apart from each other.
        /// </summary>
        public static readonly String COLUMNNAME_USERS_INAPPNOTIFICATIONS = "InAppNotifications";
        public static readonly String COLUMNNAME_USERS_LANGUAGECODE = "LanguageCode";
        public static readonly String COLUMNNAME_USERS_USERKEY = "UserKey";
        public static readonly String COLUMNNAME_USERS_USETWOSTEPVERIFICATION = "UseTwoStepVerification";
        public static readonly String COLUMNNAME_USERS_CREATED = "Created";
        public static readonly String COLUMNNAME_USERS_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_USERS_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_USERS_MODIFIEDBY = "ModifiedBy";
        /// <summary>
        /// The constants after the audit columns repeat values from other blocks.
        /// AccessControllerType and BusinessController come from the access controller block,
        /// BaseURL from solutions, and IsPartner, BusinessSystemID and LineOfBusinessID from the
        /// profile block. Expired, HasEditorLicense and TwoStepVerificationMethod appear only here.
        /// </summary>
        public static readonly String COLUMNNAME_USERS_ACCESSCONTROLLERTYPE = "AccessControllerType";
        public static readonly String COLUMNNAME_USERS_BUSINESSCONTROLLER = "BusinessController";
        public static readonly String COLUMNNAME_USERS_ACTIVE = "Active";
        public static readonly String COLUMNNAME_USERS_EXPIRED = "Expired";
        public static readonly String COLUMNNAME_USERS_BASEURL = "BaseURL";
        public static readonly String COLUMNNAME_USERS_ISPARTNER = "IsPartner";
        public static readonly String COLUMNNAME_USERS_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_USERS_LINEOFBUSINESSID = "LineOfBusinessID";
        public static readonly String COLUMNNAME_USERS_HASEDITORLICENSE = "HasEditorLicense";
        public static readonly String COLUMNNAME_USERS_TWOSTEPVERIFICATIONMETHOD = "TwoStepVerificationMethod";

        /// <summary>
        /// The user type block's key is 'SilverUserTypeID'. It also carries a TemplateID, the
        /// access controller type, and the user group and level IDs under the short names the users
        /// block uses.
        /// </summary>
        public static readonly String COLUMNNAME_USERTYPE_USERTYPEID = "SilverUserTypeID";
        public static readonly String COLUMNNAME_USERTYPE_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_USERTYPE_CODE = "Code";
        public static readonly String COLUMNNAME_USERTYPE_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_USERTYPE_ACCESSCONTROLLERTYPE = "AccessControllerType";
        public static readonly String COLUMNNAME_USERTYPE_USERGROUPID = "UserGroupID";
        public static readonly String COLUMNNAME_USERTYPE_USERLEVELID = "UserLevelID";
        public static readonly String COLUMNNAME_USERTYPE_SHORTTEXT = "ShortText";
        public static readonly String COLUMNNAME_USERTYPE_LONGTEXT = "LongText";
        public static readonly String COLUMNNAME_USERTYPE_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_USERTYPE_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_USERTYPE_CREATED = "Created";
        public static readonly String COLUMNNAME_USERTYPE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_USERTYPE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_USERTYPE_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_USERTYPE_ACTIVE = "Active";
        /// <summary>
        /// IsDefault, HasActiveTemplatePrice, ActiveUsers and Users follow the audit and Active
        /// columns. The solution default and templates blocks each have a 'DefaultUserTypeID'
        /// column, and the template price block refers to a user type as 'UserTypeID'.
        /// </summary>
        public static readonly String COLUMNNAME_USERTYPE_ISDEFAULT = "IsDefault";
        public static readonly String COLUMNNAME_USERTYPE_HASACTIVETEMPLATEPRICE = "HasActiveTemplatePrice";
        public static readonly String COLUMNNAME_USERTYPE_ACTIVEUSERS = "ActiveUsers";
        public static readonly String COLUMNNAME_USERTYPE_USERS = "Users";

        /// <summary>
        /// The user group and user level blocks have the same shape, seven constants each: a
        /// Silver-prefixed key, Code, Description and the four audit columns. Only the key value
        /// differs between them.
        /// </summary>
        public static readonly String COLUMNNAME_USERGROUP_USERGROUPID = "SilverUserGroupID";
        public static readonly String COLUMNNAME_USERGROUP_CODE = "Code";
        public static readonly String COLUMNNAME_USERGROUP_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_USERGROUP_CREATED = "Created";
        public static readonly String COLUMNNAME_USERGROUP_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_USERGROUP_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_USERGROUP_MODIFIEDBY = "ModifiedBy";

        public static readonly String COLUMNNAME_USERLEVEL_USERLEVELID = "SilverUserLevelID";
        public static readonly String COLUMNNAME_USERLEVEL_CODE = "Code";
        public static readonly String COLUMNNAME_USERLEVEL_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_USERLEVEL_CREATED = "Created";
        public static readonly String COLUMNNAME_USERLEVEL_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_USERLEVEL_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_USERLEVEL_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The preference block's Solution column has the value 'Solution', as in the access
        /// controller, basic user, users, token, transfer and webservice log blocks. The solutions,
        /// business entity action and message recipient blocks use 'SolutionID' instead.
        /// </summary>
        public static readonly String COLUMNNAME_PREFERENCES_PREFERENCEID = "PreferenceID";
        public static readonly String COLUMNNAME_PREFERENCES_SOLUTION = "Solution";
        public static readonly String COLUMNNAME_PREFERENCES_CODE = "Code";
        public static readonly String COLUMNNAME_PREFERENCES_DESCRIPTION = "Description";

        /// <summary>
        /// A user preference has both a BooleanValue and a StringValue column next to its own key
        /// and the user's 'SilverUserID'.
        /// </summary>
        public static readonly String COLUMNNAME_USERPREFERENCES_USERPREFERENCEID = "UserPreferenceID";
        public static readonly String COLUMNNAME_USERPREFERENCES_BOOLEANVALUE = "BooleanValue";
        public static readonly String COLUMNNAME_USERPREFERENCES_STRINGVALUE = "StringValue";
        public static readonly String COLUMNNAME_USERPREFERENCES_USERID = "SilverUserID";

        /// <summary>
        /// The solution default block reuses the solutions block's values for SolutionID,
        /// SolutionName, Realm and MinPasswordLength. It then adds the three access controller IDs
        /// and the default user type, group and level IDs.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_SOLUTIONNAME = "SolutionName";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_REALM = "Realm";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_MINPASSWORDLENGTH = "MinPasswordLength";
        /// <summary>
        /// These three values equal the user session property names at the end of the class,
        /// character for character. They are separate fields, so renaming one side leaves the other
        /// unchanged.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_INTERNALACCESSCONTROLLERID = "InternalAccessControllerID";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_EXTERNALACCESSCONTROLLERID = "ExternalAccessControllerID";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_CONSUMERACCESSCONTROLLERID = "ConsumerAccessControllerID";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_DEFAULTUSERTYPEID = "DefaultUserTypeID";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_DEFAULTUSERGROUPID = "DefaultUserGroupID";
        public static readonly String COLUMNNAME_SOLUTIONDEFAULT_DEFAULTUSERLEVELID = "DefaultUserLevelID";

        /// <summary>
        /// A role link refers to a role type as 'RoleTypeID' and to a user as 'SilverUserID'. It
        /// also has a date range, separate Active and System columns, and a Code.
        /// </summary>
        public static readonly String COLUMNNAME_ROLELINKS_LINKID = "LinkID";
        public static readonly String COLUMNNAME_ROLELINKS_ROLETYPEID = "RoleTypeID";
        public static readonly String COLUMNNAME_ROLELINKS_SILVERUSERID = "SilverUserID";
        public static readonly String COLUMNNAME_ROLELINKS_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_ROLELINKS_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_ROLELINKS_ACTIVE = "Active";
        public static readonly String COLUMNNAME_ROLELINKS_SYSTEM = "System";
        public static readonly String COLUMNNAME_ROLELINKS_CODE = "Code";

        /// <summary>
        /// The token block refers to its user as 'UserID' rather than 'SilverUserID'. Identifier
        /// and HostURL sit beside TokenName, TokenValue and PreviousValue, and ShareInternalUsers
        /// and ShareExternalUsers are two separate columns.
        /// </summary>
        public static readonly String COLUMNNAME_USERACCESSTOKENS_USERACCESSTOKENID = "UserAccessTokenID";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_USERID = "UserID";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_IDENTIFIER = "Identifier";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_HOSTURL = "HostURL";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_TOKENNAME = "TokenName";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_TOKENVALUE = "TokenValue";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_PREVIOUSVALUE = "PreviousValue";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_SHAREINTERNALUSERS = "ShareInternalUsers";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_SHAREEXTERNALUSERS = "ShareExternalUsers";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_CREATED = "Created";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_USERACCESSTOKENS_SOLUTION = "Solution";

        /// <summary>
        /// The user log, page log and webservice log blocks share LogID, LogDate, InstanceID,
        /// ImpersonateID, ClientAddress and ServerAddress by value. The store log shares all of
        /// these except ImpersonateID.
        /// </summary>
        public static readonly String COLUMNNAME_USERLOG_LOGID = "LogID";
        public static readonly String COLUMNNAME_USERLOG_LOGDATE = "LogDate";
        public static readonly String COLUMNNAME_USERLOG_USERID = "UserID";
        public static readonly String COLUMNNAME_USERLOG_USERTYPEID = "UserTypeID";
        /// <summary>
        /// ImpersonateID here and in the page and webservice logs differs from the consumer key
        /// block's 'ImpersonateUserID', so the two names are not interchangeable.
        /// </summary>
        public static readonly String COLUMNNAME_USERLOG_IMPERSONATEID = "ImpersonateID";
        public static readonly String COLUMNNAME_USERLOG_CLIENTADDRESS = "ClientAddress";
        public static readonly String COLUMNNAME_USERLOG_SERVERADDRESS = "ServerAddress";
        public static readonly String COLUMNNAME_USERLOG_INSTANCEID = "InstanceID";
        /// <summary>
        /// FrameworkVersion, PortalVersion and DispatcherUsed appear only in the user log block.
        /// </summary>
        public static readonly String COLUMNNAME_USERLOG_FRAMEWORKVERSION = "FrameworkVersion";
        public static readonly String COLUMNNAME_USERLOG_PORTALVERSION = "PortalVersion";
        public static readonly String COLUMNNAME_USERLOG_DISPATCHERUSED = "DispatcherUsed";

        /// <summary>
        /// The page log adds RawURL and PageRequest, which the store log declares with equal
        /// values. It also has BusinessController and BusinessControllerID, which the webservice
        /// log has too.
        /// </summary>
        public static readonly String COLUMNNAME_PAGELOG_LOGID = "LogID";
        public static readonly String COLUMNNAME_PAGELOG_LOGDATE = "LogDate";
        public static readonly String COLUMNNAME_PAGELOG_INSTANCEID = "InstanceID";
        public static readonly String COLUMNNAME_PAGELOG_USERID = "UserID";
        public static readonly String COLUMNNAME_PAGELOG_USERTYPEID = "UserTypeID";
        public static readonly String COLUMNNAME_PAGELOG_IMPERSONATEID = "ImpersonateID";
        public static readonly String COLUMNNAME_PAGELOG_RAWURL = "RawURL";
        public static readonly String COLUMNNAME_PAGELOG_PAGEREQUEST = "PageRequest";
        public static readonly String COLUMNNAME_PAGELOG_BUSINESSCONTROLLER = "BusinessController";
        public static readonly String COLUMNNAME_PAGELOG_BUSINESSCONTROLLERID = "BusinessControllerID";
        public static readonly String COLUMNNAME_PAGELOG_CLIENTADDRESS = "ClientAddress";
        public static readonly String COLUMNNAME_PAGELOG_SERVERADDRESS = "ServerAddress";

        /// <summary>
        /// The action block's ID column has the bare value 'ID', so by value alone it can't be told
        /// apart from any other column named 'ID'. CrudAction and Message are columns found only in
        /// this block.
        /// </summary>
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_ACTIONID = "ActionID";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_ACTIONHID = "ActionHID";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_ACTIONDATE = "ActionDate";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_USERID = "UserID";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_BUSINESSCONTROLLER = "BusinessController";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_BUSINESSENTITY = "BusinessEntity";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_ID = "ID";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_MESSAGE = "Message";
        public static readonly String COLUMNNAME_BUSINESSENTITYACTION_CRUDACTION = "CrudAction";

        /// <summary>
        /// The templates block's business system, variant and line of business columns have the
        /// same values as the columns of those names in the store log, store template, profile and
        /// users blocks. DefaultUserTypeID and DefaultLanguageID are its two default columns.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATES_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_TEMPLATES_TEMPLATENAME = "TemplateName";
        public static readonly String COLUMNNAME_TEMPLATES_TEMPLATEHID = "TemplateHID";
        public static readonly String COLUMNNAME_TEMPLATES_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_TEMPLATES_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_TEMPLATES_AUTOTRANSFER = "AutoTransfer";
        public static readonly String COLUMNNAME_TEMPLATES_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_TEMPLATES_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_TEMPLATES_BUSINESSSYTEMVARIANTID = "BusinessSystemVariantID";
        public static readonly String COLUMNNAME_TEMPLATES_LINEOFBUSINESSID = "LineOfBusinessID";
        public static readonly String COLUMNNAME_TEMPLATES_CONFIGHASH = "ConfigHash";
        public static readonly String COLUMNNAME_TEMPLATES_DEFAULTUSERTYPEID = "DefaultUserTypeID";
        public static readonly String COLUMNNAME_TEMPLATES_DEFAULTLANGUAGEID = "DefaultLanguageID";
        public static readonly String COLUMNNAME_TEMPLATES_CREATED = "Created";
        public static readonly String COLUMNNAME_TEMPLATES_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_TEMPLATES_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_TEMPLATES_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// A second block, with the singular word TEMPLATE, adds more template column names beside
        /// the TEMPLATES block. Its 'ActiveUsers' has the same value as the user type block's
        /// constant, and its 'Solutions' the same as the eliminator block's.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATE_PARTNEREMAIL = "PartnerEmail";
        public static readonly String COLUMNNAME_TEMPLATE_PARTNERPROFILEID = "PartnerProfileID";
        public static readonly String COLUMNNAME_TEMPLATE_SOLUTIONS = "Solutions";
        public static readonly String COLUMNNAME_TEMPLATE_ACTIVEUSERS = "ActiveUsers";
        public static readonly String COLUMNNAME_TEMPLATE_INSTORES = "InStores";
        public static readonly String COLUMNNAME_TEMPLATE_RELATEDITEMS = "RelatedItems";

        public static readonly String COLUMNNAME_TEMPLATEBACKUP_TEMPLATELANGUAGEID = "TemplateBackupID";
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_TEMPLATEID = "TemplateID";
        /// <summary>
        /// The backup block stores a package as a PackageName and PackageData pair, next to the
        /// shared TemplateID and audit columns.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_PACKAGENAME = "PackageName";
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_PACKAGEDATA = "PackageData";
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_CREATED = "Created";
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_TEMPLATEBACKUP_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The LANGUAGECODE and LANGUAGEDESCRIPTION constants at the end of this block hold the
        /// bare 'Code' and 'Description', the same strings as the language block's own Code and
        /// Description constants.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_TEMPLATELANGUAGEID = "TemplateLanguageID";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_TEMPLATELANGUAGEHID = "TemplateLanguageHID";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_LANGUAGEID = "LanguageID";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_CREATED = "Created";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_LANGUAGECODE = "Code";
        public static readonly String COLUMNNAME_TEMPLATELANGUAGE_LANGUAGEDESCRIPTION = "Description";

        /// <summary>
        /// The language key 'LanguageID' is the same value the template language and template
        /// detail blocks use. The users block stores a 'LanguageCode' and the templates block a
        /// 'DefaultLanguageID' instead.
        /// </summary>
        public static readonly String COLUMNNAME_LANGUAGE_LANGUAGEID = "LanguageID";
        public static readonly String COLUMNNAME_LANGUAGE_CODE = "Code";
        public static readonly String COLUMNNAME_LANGUAGE_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_LANGUAGE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_LANGUAGE_CREATED = "Created";
        public static readonly String COLUMNNAME_LANGUAGE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_LANGUAGE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_LANGUAGE_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The backup block keys on 'SilverSolutionBackupID'. It pairs a FileName column with a
        /// File column three times, for the solution, building and circles files, with BackupDate
        /// and PartnerID beside them.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_BACKUPID = "SilverSolutionBackupID";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_BACKUPDATE = "BackupDate";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_SOLUTIONFILENAME = "SolutionFileName";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_SOLUTIONFILE = "SolutionFile";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_BUILDINGFILENAME = "BuildingFileName";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_BUILDINGFILE = "BuildingFile";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_CIRCLESFILENAME = "CirclesFileName";
        public static readonly String COLUMNNAME_SOLUTIONBACKUP_CIRCLESFILE = "CirclesFile";


        /// <summary>
        /// The solution partner block has three separate editor columns (portal, solution,
        /// database) and the partner's UserID and UserName. Its SolutionName and BaseURL have the
        /// same values as in the solutions block.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_SOLUTIONPARTNERID = "SilverSolutionPartnerID";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_ISPORTALEDITOR = "IsPortalEditor";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_ISSOLUTIONEDITOR = "IsSolutionEditor";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_ISDATABASEEDITOR = "IsDatabaseEditor";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_USERID = "UserID";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_USERNAME = "UserName";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_ACTIVE = "Active";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_BLOCKED = "Blocked";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_SOLUTIONNAME = "SolutionName";
        public static readonly String COLUMNNAME_SOLUTIONPARTNER_BASEURL = "BaseURL";

        /// <summary>
        /// A transfer names its solution under 'Solution', not 'SolutionID'. It records
        /// OldPartnerID and NewPartnerID, with TransferDate, ProcessedDate and Approved as separate
        /// columns.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_TRANSFERID = "SolutionTransferID";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_SOLUTION = "Solution";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_OLDPARTNERID = "OldPartnerID";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_NEWPARTNERID = "NewPartnerID";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_TRANSFERDATE = "TransferDate";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_PROCESSEDDATE = "ProcessedDate";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_APPROVED = "Approved";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_CREATED = "Created";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_SOLUTIONTRANSFERS_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The recoder block's key is 'RecodeID' and its solution reference is 'SolutionID'.
        /// OldName and NewName are two separate columns, followed by Processed and ProcessDate.
        /// </summary>
        public static readonly String COLUMNNAME_RECODERS_RECODEID = "RecodeID";
        public static readonly String COLUMNNAME_RECODERS_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_RECODERS_OLDNAME = "OldName";
        public static readonly String COLUMNNAME_RECODERS_NEWNAME = "NewName";
        public static readonly String COLUMNNAME_RECODERS_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_RECODERS_RECODEDATE = "RecodeDate";
        public static readonly String COLUMNNAME_RECODERS_PROCESSED = "Processed";
        public static readonly String COLUMNNAME_RECODERS_PROCESSDATE = "ProcessDate";
        public static readonly String COLUMNNAME_RECODERS_CREATED = "Created";
        public static readonly String COLUMNNAME_RECODERS_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_RECODERS_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_RECODERS_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The eliminator block holds its own key and HID, a Reason, the solution's ID and name,
        /// and publisher, partner and owner IDs. It then has three stages: Warning with
        /// WarningDate, Approved with ApprovedDate and ApprovedBy, and Processed with
        /// ProcessedDate.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_SOLUTIONELIMINATORID = "SolutionEliminatorID";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_SOLUTIONELIMINATORHID = "SolutionEliminatorHID";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_REASON = "Reason";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_SOLUTIONNAME = "SolutionName";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_OWNERID = "OwnerID";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_WARNING = "Warning";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_WARNINGDATE = "WarningDate";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_APPROVED = "Approved";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_APPROVEDDATE = "ApprovedDate";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_APPROVEDBY = "ApprovedBy";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_PROCESSED = "Processed";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_PROCESSEDDATE = "ProcessedDate";
        /// <summary>
        /// FirstUserName through Solutions are further columns of the same block. 'Users' has the
        /// same value as the user type block's constant, and 'Solutions' the same as the singular
        /// template block's.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_FIRSTUSERNAME = "FirstUserName";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_FIRSTUSEREMAIL = "FirstUserEmail";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_USERS = "Users";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_LOGINS = "Logins";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_LASTLOGIN = "LastLogin";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_USAGEFEE = "UsageFee";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_ISTEMPLATE = "IsTemplate";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_SOLUTIONS = "Solutions";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_CREATED = "Created";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_SOLUTIONELIMINATOR_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// A solution domain has its own Domain, an Identifier, InstanceID, ServerAddress and a
        /// date range. Its SolutionName has the same value as in the solutions block.
        /// </summary>
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONDOMAINID = "SolutionDomainID";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_DOMAIN = "Domain";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_IDENTIFIER = "Identifier";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_INSTANCEID = "InstanceID";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_SERVERADDRESS = "ServerAddress";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_CREATED = "Created";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONNAME = "SolutionName";

        /// <summary>
        /// The user remark block keys on UserRemarkID and UserRemarkHID. It holds Remarks and
        /// Response as two separate columns for a SolutionID and a UserID.
        /// </summary>
        public static readonly String COLUMNNAME_USERREMARK_USERREMARKID = "UserRemarkID";
        public static readonly String COLUMNNAME_USERREMARK_USERREMARKHID = "UserRemarkHID";
        public static readonly String COLUMNNAME_USERREMARK_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_USERREMARK_USERID = "UserID";
        public static readonly String COLUMNNAME_USERREMARK_REMARKS = "Remarks";
        public static readonly String COLUMNNAME_USERREMARK_RESPONSE = "Response";

        /// <summary>
        /// The webservice log refers to a consumer key as 'ConsumerKeyID' and to a consumer user as
        /// 'ConsumerUserID', the same values the consumer key block uses. It adds Operation,
        /// RequestSize, ResponseSize and ErrorCount.
        /// </summary>
        public static readonly String COLUMNNAME_WEBSERVICELOG_LOGID = "LogID";
        public static readonly String COLUMNNAME_WEBSERVICELOG_LOGDATE = "LogDate";
        public static readonly String COLUMNNAME_WEBSERVICELOG_INSTANCEID = "InstanceID";
        public static readonly String COLUMNNAME_WEBSERVICELOG_CONSUMERKEYID = "ConsumerKeyID";
        public static readonly String COLUMNNAME_WEBSERVICELOG_SOLUTION = "Solution";
        public static readonly String COLUMNNAME_WEBSERVICELOG_CONSUMERUSERID = "ConsumerUserID";
        public static readonly String COLUMNNAME_WEBSERVICELOG_IMPERSONATEID = "ImpersonateID";
        public static readonly String COLUMNNAME_WEBSERVICELOG_BUSINESSCONTROLLER = "BusinessController";
        public static readonly String COLUMNNAME_WEBSERVICELOG_BUSINESSCONTROLLERID = "BusinessControllerID";
        public static readonly String COLUMNNAME_WEBSERVICELOG_CLIENTADDRESS = "ClientAddress";
        public static readonly String COLUMNNAME_WEBSERVICELOG_SERVERADDRESS = "ServerAddress";
        public static readonly String COLUMNNAME_WEBSERVICELOG_OPERATION = "Operation";
        public static readonly String COLUMNNAME_WEBSERVICELOG_REQUESTSIZE = "RequestSize";
        public static readonly String COLUMNNAME_WEBSERVICELOG_RESPONSESIZE = "ResponseSize";
        public static readonly String COLUMNNAME_WEBSERVICELOG_ERRORCOUNT = "ErrorCount";

        /// <summary>
        /// Message types have four separate columns: AllowOptOut, AllowIgnoreOptOut,
        /// PartnerCanCreate and UserCanCreate. The message, notification and recipient blocks refer
        /// to a type as 'MessageTypeID', the same value as this key.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGETYPE_MESSAGETYPEID = "MessageTypeID";
        public static readonly String COLUMNNAME_MESSAGETYPE_CODE = "Code";
        public static readonly String COLUMNNAME_MESSAGETYPE_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_MESSAGETYPE_ALLOWOPTOUT = "AllowOptOut";
        public static readonly String COLUMNNAME_MESSAGETYPE_ALLOWIGNOREOPTOUT = "AllowIgnoreOptOut";
        public static readonly String COLUMNNAME_MESSAGETYPE_PARTNERCANCREATE = "PartnerCanCreate";
        public static readonly String COLUMNNAME_MESSAGETYPE_USERCANCREATE = "UserCanCreate";
        public static readonly String COLUMNNAME_MESSAGETYPE_CREATED = "Created";
        public static readonly String COLUMNNAME_MESSAGETYPE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_MESSAGETYPE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_MESSAGETYPE_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The message block's SenderID, Subject, MessageText and the three URL columns are
        /// repeated by value in the notification block.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGE_MESSAGEID = "MessageID";
        public static readonly String COLUMNNAME_MESSAGE_MESSAGEHID = "MessageHID";
        public static readonly String COLUMNNAME_MESSAGE_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_MESSAGE_MESSAGETYPEID = "MessageTypeID";
        public static readonly String COLUMNNAME_MESSAGE_SENDERID = "SenderID";
        public static readonly String COLUMNNAME_MESSAGE_SUBJECT = "Subject";
        public static readonly String COLUMNNAME_MESSAGE_MESSAGETEXT = "MessageText";
        public static readonly String COLUMNNAME_MESSAGE_MOREINFOURL = "MoreInfoURL";
        public static readonly String COLUMNNAME_MESSAGE_SOCIALURL = "SocialURL";
        public static readonly String COLUMNNAME_MESSAGE_VIDEOURL = "VideoURL";
        /// <summary>
        /// IgnoreOptOut, AllowReplies and AllowShare are separate columns. 'ExpirationDate' has the
        /// same value as the users and basic user columns of that name.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGE_IGNOREOPTOUT = "IgnoreOptOut";
        public static readonly String COLUMNNAME_MESSAGE_ALLOWREPLIES = "AllowReplies";
        public static readonly String COLUMNNAME_MESSAGE_ALLOWSHARE = "AllowShare";
        public static readonly String COLUMNNAME_MESSAGE_PUBLISHDATE = "PublishDate";
        public static readonly String COLUMNNAME_MESSAGE_EXPIRATIONDATE = "ExpirationDate";
        public static readonly String COLUMNNAME_MESSAGE_CREATED = "Created";
        public static readonly String COLUMNNAME_MESSAGE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_MESSAGE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_MESSAGE_MODIFIEDBY = "ModifiedBy";
        /// <summary>
        /// ProcessStatus and Deletable follow the audit columns. Unlike the columns before them,
        /// they do not appear in the notification block.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGE_PROCESSSTATUS = "ProcessStatus";
        public static readonly String COLUMNNAME_MESSAGE_DELETABLE = "Deletable";

        /// <summary>
        /// The notification block has its own key and HID. It points at a recipient row by
        /// 'MessageRecipientID' and at a message by 'MessageID', names a RecipientID, and has
        /// ManualShare, MarkedAsRead and MarkedAsReadDate columns.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_NOTIFICATIONID = "NotificationID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_NOTIFICATIONHID = "NotificationHID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MESSAGERECIPIENTID = "MessageRecipientID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MESSAGEID = "MessageID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_RECIPIENTID = "RecipientID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MANUALSHARE = "ManualShare";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREAD = "MarkedAsRead";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREADDATE = "MarkedAsReadDate";
        /// <summary>
        /// From PublisherID through ExpirationDate, each value equals the message block's constant
        /// for the same column. ProfileName, Introduction and Email equal the reply and profile
        /// blocks' constants.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MESSAGETYPEID = "MessageTypeID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_SENDERID = "SenderID";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_SUBJECT = "Subject";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MESSAGETEXT = "MessageText";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_MOREINFOURL = "MoreInfoURL";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_SOCIALURL = "SocialURL";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_VIDEOURL = "VideoURL";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_IGNOREOPTOUT = "IgnoreOptOut";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_ALLOWREPLIES = "AllowReplies";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_ALLOWSHARE = "AllowShare";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_PUBLISHDATE = "PublishDate";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_EXPIRATIONDATE = "ExpirationDate";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_PROFILENAME = "ProfileName";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_INTRODUCTION = "Introduction";
        public static readonly String COLUMNNAME_MESSAGENOTIFICATION_EMAIL = "Email";

        /// <summary>
        /// A recipient row refers to a message type, message, publisher, template and solution. It
        /// also has InternalUsers and ExternalUsers columns, plus user type, group, level and user
        /// IDs under their short names.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_MESSAGERECIPIENTID = "MessageRecipientID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_MESSAGERECIPIENTHID = "MessageRecipientHID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_MESSAGETYPEID = "MessageTypeID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_MESSAGEID = "MessageID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_INTERNALUSERS = "InternalUsers";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_EXTERNALUSERS = "ExternalUsers";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_USERTYPEID = "UserTypeID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_USERGROUPID = "UserGroupID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_USERLEVELID = "UserLevelID";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_USERID = "UserID";
        /// <summary>
        /// Four flag columns follow: Approved, Revoked, Generated and Processed. Each has a
        /// matching date column, and the first two also have a By column. The processed date is
        /// 'ProcessedDate', as in the transfer and eliminator blocks.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_APPROVED = "Approved";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_APPROVEDDATE = "ApprovedDate";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_APPROVEDBY = "ApprovedBy";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_REVOKED = "Revoked";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_REVOKEDDATE = "RevokedDate";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_REVOKEDBY = "RevokedBy";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_GENERATED = "Generated";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_GENERATEDDATE = "GeneratedDate";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_PROCESSED = "Processed";
        public static readonly String COLUMNNAME_MESSAGERECIPIENT_PROCESSEDDATE = "ProcessedDate";

        /// <summary>
        /// A reply has its own key and HID, the MessageID, ReplyText, ReplyBy and two separate
        /// columns, Private and Suspended. ProfileName, Introduction and Email share their values
        /// with the notification and profile blocks.
        /// </summary>
        public static readonly String COLUMNNAME_MESSAGEREPLY_MESSAGEREPLYID = "MessageReplyID";
        public static readonly String COLUMNNAME_MESSAGEREPLY_MESSAGEREPLYHID = "MessageReplyHID";
        public static readonly String COLUMNNAME_MESSAGEREPLY_MESSAGEID = "MessageID";
        public static readonly String COLUMNNAME_MESSAGEREPLY_REPLYTEXT = "ReplyText";
        public static readonly String COLUMNNAME_MESSAGEREPLY_REPLYBY = "ReplyBy";
        public static readonly String COLUMNNAME_MESSAGEREPLY_PRIVATE = "Private";
        public static readonly String COLUMNNAME_MESSAGEREPLY_SUSPENDED = "Suspended";
        public static readonly String COLUMNNAME_MESSAGEREPLY_PROFILENAME = "ProfileName";
        public static readonly String COLUMNNAME_MESSAGEREPLY_INTRODUCTION = "Introduction";
        public static readonly String COLUMNNAME_MESSAGEREPLY_EMAIL = "Email";

        /// <summary>
        /// The profile key 'ProfileID' is the same value the users, store log and partner indicator
        /// blocks use. The singular template block refers to a profile as 'PartnerProfileID'
        /// instead.
        /// </summary>
        public static readonly String COLUMNNAME_PROFILE_PROFILEID = "ProfileID";
        public static readonly String COLUMNNAME_PROFILE_PROFILEHID = "ProfileHID";
        public static readonly String COLUMNNAME_PROFILE_PROFILENAME = "ProfileName";
        public static readonly String COLUMNNAME_PROFILE_PASSWORD = "Password";
        public static readonly String COLUMNNAME_PROFILE_EMAIL = "Email";
        public static readonly String COLUMNNAME_PROFILE_INTRODUCTION = "Introduction";
        public static readonly String COLUMNNAME_PROFILE_ABOUTME = "AboutMe";
        public static readonly String COLUMNNAME_PROFILE_PROFILEURL = "ProfileURL";
        public static readonly String COLUMNNAME_PROFILE_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_PROFILE_LINEOFBUSINESSID = "LineOfBusinessID";
        /// <summary>
        /// Active, PasswordReset, PasswordResetDate, RefreshToken, RefreshTokenExpirationDate and
        /// IsPartner have the same values as the users block's columns of those names.
        /// IsProfileComplete appears only here.
        /// </summary>
        public static readonly String COLUMNNAME_PROFILE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_PROFILE_PASSWORDRESET = "PasswordReset";
        public static readonly String COLUMNNAME_PROFILE_PASSWORDRESETDATE = "PasswordResetDate";
        public static readonly String COLUMNNAME_PROFILE_REFRESHTOKEN = "RefreshToken";
        public static readonly String COLUMNNAME_PROFILE_REFRESHTOKENEXPIRATIONDATE = "RefreshTokenExpirationDate";
        public static readonly String COLUMNNAME_PROFILE_ISPARTNER = "IsPartner";
        public static readonly String COLUMNNAME_PROFILE_ISPROFILECOMPLETE = "IsProfileComplete";

        /// <summary>
        /// The store log shares LogID, LogDate, InstanceID, ClientAddress and ServerAddress with
        /// the other log blocks. It refers to a profile, user, store, template, item, business
        /// system, variant, line of business, category and option, each by ID.
        /// </summary>
        public static readonly String COLUMNNAME_STORELOG_LOGID = "LogID";
        public static readonly String COLUMNNAME_STORELOG_LOGDATE = "LogDate";
        public static readonly String COLUMNNAME_STORELOG_INSTANCEID = "InstanceID";
        public static readonly String COLUMNNAME_STORELOG_PROFILEID = "ProfileID";
        public static readonly String COLUMNNAME_STORELOG_USERID = "UserID";
        public static readonly String COLUMNNAME_STORELOG_STOREID = "StoreID";
        public static readonly String COLUMNNAME_STORELOG_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_STORELOG_ITEMID = "ItemID";
        public static readonly String COLUMNNAME_STORELOG_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_STORELOG_BUSINESSSSYTEMVARIANTID = "BusinessSystemVariantID";
        public static readonly String COLUMNNAME_STORELOG_LINEOFBUSINESSID = "LineOfBusinessID";
        public static readonly String COLUMNNAME_STORELOG_CATEGORYID = "CategoryID";
        public static readonly String COLUMNNAME_STORELOG_OPTIONID = "OptionID";
        /// <summary>
        /// These four fields use the lowercase string keyword, which is the same type as String, so
        /// they behave exactly like the fields above. RawURL and PageRequest equal the page log
        /// values.
        /// </summary>
        public static readonly string COLUMNNAME_STORELOG_RAWURL = "RawURL";
        public static readonly string COLUMNNAME_STORELOG_PAGEREQUEST = "PageRequest";
        public static readonly string COLUMNNAME_STORELOG_CLIENTADDRESS = "ClientAddress";
        public static readonly string COLUMNNAME_STORELOG_SERVERADDRESS = "ServerAddress";

        /// <summary>
        /// The tool block refers to a ToolCategoryID and an OrganizationID, with UseForReporting as
        /// a separate column. The two tool Guids in the BusinessSystemTool constants region are
        /// declared apart from these column names.
        /// </summary>
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_BUSINESSSYSTEMTOOLID = "BusinessSystemToolID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_TOOLCATEGORYID = "ToolCategoryID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_CODE = "Code";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_ORGANIZATIONID = "OrganizationID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_USEFORREPORTING = "UseForReporting";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_CREATED = "Created";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTOOL_MODIFIEDBY = "ModifiedBy";
        /// <summary>
        /// The type block follows the tool block with no blank line between them. Its key
        /// 'BusinessSystemTypeID' is the same value the business system block uses to refer to a
        /// type.
        /// </summary>
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_BUSINESSSYSTEMTYPEID = "BusinessSystemTypeID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_CODE = "Code";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_CREATED = "Created";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMTYPE_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// A business system refers to its type by 'BusinessSystemTypeID' and has Code, Description
        /// and Active. Its key 'BusinessSystemID' is the value the variant, templates, profile,
        /// users, store log and store template blocks use.
        /// </summary>
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_BUSINESSSYSTEMTYPEID = "BusinessSystemTypeID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_CODE = "Code";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_ACTIVE = "Active";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_CREATED = "Created";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_BUSINESSSYSTEM_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// A variant refers to its business system by 'BusinessSystemID' and has a CountryID.
        /// 'CountryID' has the same value in the solutions, template price and publisher blocks.
        /// </summary>
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_BUSINESSSYSTEMVARIANTID = "BusinessSystemVariantID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_CODE = "Code";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_COUNTRYID = "CountryID";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_ACTIVE = "Active";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_CREATED = "Created";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_BUSINESSSYSTEMVARIANT_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The line of business block has the plain key, Code, Description, Active and audit shape.
        /// Its key 'LineOfBusinessID' matches the values in the templates, profile, users, store
        /// log and store template blocks.
        /// </summary>
        public static readonly String COLUMNNAME_LINEOFBUSINESS_LINEOFBUSINESSID = "LineOfBusinessID";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_CODE = "Code";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_ACTIVE = "Active";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_CREATED = "Created";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_LINEOFBUSINESS_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The store block keys on 'SilverStoreID', which the store template block uses with the
        /// same value. The store log refers to a store as 'StoreID', so that constant is not
        /// interchangeable with this one. Templates and Items follow the stored columns.
        /// </summary>
        public static readonly String COLUMNNAME_STORE_STOREID = "SilverStoreID";
        public static readonly String COLUMNNAME_STORE_STOREHID = "SilverStoreHID";
        public static readonly String COLUMNNAME_STORE_NAME = "Name";
        public static readonly String COLUMNNAME_STORE_EXTERNALURL = "ExternalURL";
        public static readonly String COLUMNNAME_STORE_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_STORE_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_STORE_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_STORE_CREATED = "Created";
        public static readonly String COLUMNNAME_STORE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_STORE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_STORE_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_STORE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_STORE_TEMPLATES = "Templates";
        public static readonly String COLUMNNAME_STORE_ITEMS = "Items";

        /// <summary>
        /// The store template block refers to a template as 'SilverTemplateID'. That differs from
        /// the templates block's key 'TemplateID', so the two constants are not interchangeable.
        /// </summary>
        public static readonly String COLUMNNAME_STORETEMPLATE_SILVERSTORETEMPLATEID = "SilverStoreTemplateID";
        public static readonly String COLUMNNAME_STORETEMPLATE_SILVERSTORETEMPLATEHID = "SilverStoreTemplateHID";
        public static readonly String COLUMNNAME_STORETEMPLATE_SILVERSTOREID = "SilverStoreID";
        public static readonly String COLUMNNAME_STORETEMPLATE_SILVERTEMPLATEID = "SilverTemplateID";
        public static readonly String COLUMNNAME_STORETEMPLATE_DEPLOYURL = "DeployURL";
        public static readonly String COLUMNNAME_STORETEMPLATE_TITLE = "Title";
        public static readonly String COLUMNNAME_STORETEMPLATE_INTRODUCTION = "Introduction";
        /// <summary>
        /// USPHeader, USPText and five numbered columns, USP01 to USP05, are separate columns,
        /// followed by DetailsHeader and FunctionalitiesHeader.
        /// </summary>
        public static readonly String COLUMNNAME_STORETEMPLATE_USPHEADER = "USPHeader";
        public static readonly String COLUMNNAME_STORETEMPLATE_USPTEXT = "USPText";
        public static readonly String COLUMNNAME_STORETEMPLATE_USP01 = "USP01";
        public static readonly String COLUMNNAME_STORETEMPLATE_USP02 = "USP02";
        public static readonly String COLUMNNAME_STORETEMPLATE_USP03 = "USP03";
        public static readonly String COLUMNNAME_STORETEMPLATE_USP04 = "USP04";
        public static readonly String COLUMNNAME_STORETEMPLATE_USP05 = "USP05";
        public static readonly String COLUMNNAME_STORETEMPLATE_DETAILSHEADER = "DetailsHeader";
        public static readonly String COLUMNNAME_STORETEMPLATE_FUNCTIONALITIESHEADER = "FunctionalitiesHeader";
        /// <summary>
        /// There are two approvals, one for the store publisher and one for the template publisher,
        /// each with a flag and a date. AvailableFrom and AvailableTo have the same values as the
        /// publisher item block's columns.
        /// </summary>
        public static readonly String COLUMNNAME_STORETEMPLATE_STOREPUBLISHERAPPROVED = "StorePublisherApproved";
        public static readonly String COLUMNNAME_STORETEMPLATE_STOREPUBLISHERAPPROVEDDATE = "StorePublisherApprovedDate";
        public static readonly String COLUMNNAME_STORETEMPLATE_TEMPLATEPUBLISHERAPPROVED = "TemplatePublisherApproved";
        public static readonly String COLUMNNAME_STORETEMPLATE_TEMPLATEPUBLISHERAPPROVEDDATE = "TemplatePublisherApprovedDate";
        public static readonly String COLUMNNAME_STORETEMPLATE_AVAILABLEFROM = "AvailableFrom";
        public static readonly String COLUMNNAME_STORETEMPLATE_AVAILABLETO = "AvailableTo";
        /// <summary>
        /// HighLighted keeps its capital L. Since string comparison is case-sensitive by default,
        /// 'Highlighted' would not match this value.
        /// </summary>
        public static readonly String COLUMNNAME_STORETEMPLATE_HIGHLIGHTED = "HighLighted";
        public static readonly String COLUMNNAME_STORETEMPLATE_CREATED = "Created";
        public static readonly String COLUMNNAME_STORETEMPLATE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_STORETEMPLATE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_STORETEMPLATE_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_STORETEMPLATE_BUSINESSSYSTEMID = "BusinessSystemID";
        public static readonly String COLUMNNAME_STORETEMPLATE_BUSINESSSYSTEMVARIANTID = "BusinessSystemVariantID";
        public static readonly String COLUMNNAME_STORETEMPLATE_LINEOFBUSINESSID = "LineOfBusinessID";
        public static readonly String COLUMNNAME_STORETEMPLATE_PUBLISHERID = "PublisherID";

        /// <summary>
        /// The publisher link block relates a PublisherID to a UserID. It has an IsMainPublisher
        /// column, a date range, Active and MainActive as separate columns, and a PartnerID.
        /// </summary>
        public static readonly String COLUMNNAME_PUBLISHERLINK_SILVERPUBLISHERLINKID = "SilverPublisherLinkID";
        public static readonly String COLUMNNAME_PUBLISHERLINK_SILVERPUBLISHERLINKHID = "SilverPublisherLinkHID";
        public static readonly String COLUMNNAME_PUBLISHERLINK_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_PUBLISHERLINK_ISMAINPUBLISHER = "IsMainPublisher";
        public static readonly String COLUMNNAME_PUBLISHERLINK_USERID = "UserID";
        public static readonly String COLUMNNAME_PUBLISHERLINK_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_PUBLISHERLINK_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_PUBLISHERLINK_CREATED = "Created";
        public static readonly String COLUMNNAME_PUBLISHERLINK_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_PUBLISHERLINK_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_PUBLISHERLINK_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_PUBLISHERLINK_ACTIVE = "Active";
        public static readonly String COLUMNNAME_PUBLISHERLINK_MAINACTIVE = "MainActive";
        public static readonly String COLUMNNAME_PUBLISHERLINK_PARTNERID = "PartnerID";

        /// <summary>
        /// The template price block refers to a template, country, currency and user type.
        /// SalesPrice, LoginPrice, StartUpPrice, PricePerMonth and TerminationPrice are separate
        /// columns. The publisher item block uses the same values for SalesPrice, StartUpPrice,
        /// PricePerMonth and PricingText.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATEPRICE_TEMPLATEPRICEID = "TemplatePriceID";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_COUNTRYID = "CountryID";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_CURRENCYID = "CurrencyID";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_USERTYPEID = "UserTypeID";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_SALESPRICE = "SalesPrice";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_LOGINPRICE = "LoginPrice";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_STARTUPPRICE = "StartUpPrice";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_PRICEPERMONTH = "PricePerMonth";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_TERMINATIONPRICE = "TerminationPrice";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_CONTRACTPERIOD = "ContractPeriod";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_PROLONGATIONPERIOD = "ProlongationPeriod";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_DISPLAYPRICE = "DisplayPrice";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_PRICINGTEXT = "PricingText";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_CREATED = "Created";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_TEMPLATEPRICE_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// An instance has InstanceNumber, InstanceTypeID and InstanceKey, an IssueDate and
        /// GeneratedBy, server and URL columns, and PublisherID and PartnerID. 'InstanceID' is the
        /// same value the log blocks and the solution domain block use.
        /// </summary>
        public static readonly String COLUMNNAME_INSTANCE_INSTANCEID = "InstanceID";
        public static readonly String COLUMNNAME_INSTANCE_INSTANCENUMBER = "InstanceNumber";
        public static readonly String COLUMNNAME_INSTANCE_INSTANCETYPEID = "InstanceTypeID";
        public static readonly String COLUMNNAME_INSTANCE_INSTANCEKEY = "InstanceKey";
        public static readonly String COLUMNNAME_INSTANCE_ISSUEDATE = "IssueDate";
        public static readonly String COLUMNNAME_INSTANCE_GENERATEDBY = "GeneratedBy";
        public static readonly String COLUMNNAME_INSTANCE_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_INSTANCE_SERVERNAME = "ServerName";
        public static readonly String COLUMNNAME_INSTANCE_VIRTUALDIRECTORY = "VirtualDirectory";
        public static readonly String COLUMNNAME_INSTANCE_BASEURL = "BaseURL";
        public static readonly String COLUMNNAME_INSTANCE_MEMOTEXT = "MemoText";
        public static readonly String COLUMNNAME_INSTANCE_RECEIVERURL = "ReceiverURL";
        public static readonly String COLUMNNAME_INSTANCE_PUBLISHERID = "PublisherID";
        public static readonly String COLUMNNAME_INSTANCE_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_INSTANCE_ACTIVE = "Active";
        public static readonly String COLUMNNAME_INSTANCE_CREATED = "Created";
        public static readonly String COLUMNNAME_INSTANCE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_INSTANCE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_INSTANCE_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The instance type block has only a key, Code, Description and audit columns. Its key
        /// value 'InstanceTypeID' is the one the instance block uses.
        /// </summary>
        public static readonly String COLUMNNAME_INSTANCETYPE_INSTANCETYPEID = "InstanceTypeID";
        public static readonly String COLUMNNAME_INSTANCETYPE_CODE = "Code";
        public static readonly String COLUMNNAME_INSTANCETYPE_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_INSTANCETYPE_CREATED = "Created";
        public static readonly String COLUMNNAME_INSTANCETYPE_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_INSTANCETYPE_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_INSTANCETYPE_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The consumer key block refers to a solution by 'SolutionID', a consumer user by
        /// 'ConsumerUserID' and an impersonated user by 'ImpersonateUserID'. AllowRead and
        /// AllowWrite are two separate columns.
        /// </summary>
        public static readonly String COLUMNNAME_CONSUMERKEY_CONSUMERKEYID = "ConsumerKeyID";
        public static readonly String COLUMNNAME_CONSUMERKEY_CONSUMERKEYHID = "ConsumerKeyHID";
        public static readonly String COLUMNNAME_CONSUMERKEY_SOLUTIONID = "SolutionID";
        public static readonly String COLUMNNAME_CONSUMERKEY_CONSUMERUSERID = "ConsumerUserID";
        public static readonly String COLUMNNAME_CONSUMERKEY_IMPERSONATEUSERID = "ImpersonateUserID";
        public static readonly String COLUMNNAME_CONSUMERKEY_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_CONSUMERKEY_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_CONSUMERKEY_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_CONSUMERKEY_BUSINESSCONTROLLER = "BusinessController";
        public static readonly String COLUMNNAME_CONSUMERKEY_ALLOWREAD = "AllowRead";
        public static readonly String COLUMNNAME_CONSUMERKEY_ALLOWWRITE = "AllowWrite";
        /// <summary>
        /// The value 'ConsumerKey' is a column name and is distinct from the configuration name
        /// 'SilverConsumerKey'.
        /// </summary>
        public static readonly String COLUMNNAME_CONSUMERKEY_CONSUMERKEY = "ConsumerKey";
        public static readonly String COLUMNNAME_CONSUMERKEY_NOTES = "Notes";
        public static readonly String COLUMNNAME_CONSUMERKEY_CREATED = "Created";
        public static readonly String COLUMNNAME_CONSUMERKEY_CREATEDBY = "CreaetedBy";
        public static readonly String COLUMNNAME_CONSUMERKEY_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_CONSUMERKEY_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_CONSUMERKEY_ACTIVE = "Active";
        /// <summary>
        /// SolutionName, ConsumerUserName and ImpersonateUserName follow Active. SolutionName has
        /// the same value as in the solutions block.
        /// </summary>
        public static readonly String COLUMNNAME_CONSUMERKEY_SOLUTIONNAME = "SolutionName";
        public static readonly String COLUMNNAME_CONSUMERKEY_CONSUMERUSERNAME = "ConsumerUserName";
        public static readonly String COLUMNNAME_CONSUMERKEY_IMPERSONATEUSERNAME = "ImpersonateUserName";

        /// <summary>
        /// The partner indicator block refers to a partner, user and profile, then names one column
        /// per indicator: portals, active users per access controller kind, logins and webservice
        /// data per month, business cases, trial and inactive portals, messages and threads.
        /// </summary>
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PARTNERID = "PartnerID";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_USERID = "UserID";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PROFILEID = "ProfileID";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_USERNAME = "UserName";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PORTALTEMPLATES = "PortalTemplates";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PORTALSDIRECT = "PortalsDirect";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PORTALSINDIRECT = "PortalsIndirect";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_INTERNALUSERSACTIVE = "InternalUsersActive";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_EXTERNALUSERSACTIVE = "ExternalUsersActive";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_CONSUMERUSERSACTIVE = "ConsumerUsersActive";
        /// <summary>
        /// Logins are split four ways, by month and by internal or external. Webservice data is
        /// split only by month. The active-user columns above split three ways: internal, external
        /// and consumer.
        /// </summary>
        public static readonly String COLUMNNAME_PARTNERINDICATOR_TOTALLOGINSLASTMONTHINTERNAL = "TotalLoginsLastMonthInternal";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_TOTALLOGINSLASTMONTHEXTERNAL = "TotalLoginsLastMonthExternal";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_TOTALLOGINSTHISMONTHINTERNAL = "TotalLoginsThisMonthInternal";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_TOTALLOGINSTHISMONTHEXTERNAL = "TotalLoginsThisMonthExternal";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_WEBSERVICEDATALASTMONTH = "WebserviceDataLastMonth";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_WEBSERVICEDATATHISMONTH = "WebserviceDataThisMonth";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_BUSINESSCASES = "BusinessCases";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_OPPORTUNITYFOLLOWUP = "OpportunityFollowUp";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PORTALSINTRIALPERIOD = "PortalsInTrialPeriod";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_PORTALSNOACTIVITY = "PortalsNoActivity";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_SCHEDULEDMESSAGES = "ScheduledMessages";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_INBOXMESSAGES = "InboxMessages";
        public static readonly String COLUMNNAME_PARTNERINDICATOR_ACTIVETHREADS = "ActiveThreads";


        /// <summary>
        /// The publisher block keys on 'SilverPublisherID' and 'SilverPublisherHID'. It has an
        /// OrganizationID, a PublisherName, a CountryID and a date range.
        /// </summary>
        public static readonly String COLUMNNAME_PUBLISHER_SILVERPUBLISHERID = "SilverPublisherID";
        public static readonly String COLUMNNAME_PUBLISHER_SILVERPUBLISHERHID = "SilverPublisherHID";
        public static readonly String COLUMNNAME_PUBLISHER_ORGANIZATIONID = "OrganizationID";
        public static readonly String COLUMNNAME_PUBLISHER_PUBLISHERNAME = "PublisherName";
        public static readonly String COLUMNNAME_PUBLISHER_COUNTRYID = "CountryID";
        public static readonly String COLUMNNAME_PUBLISHER_STARTDATE = "StartDate";
        public static readonly String COLUMNNAME_PUBLISHER_ENDDATE = "EndDate";
        public static readonly String COLUMNNAME_PUBLISHER_CREATED = "Created";
        public static readonly String COLUMNNAME_PUBLISHER_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_PUBLISHER_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_PUBLISHER_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The publisher item block refers to its publisher by 'SilverPublisherID', the same value
        /// as the publisher block's key. It has an ItemTypeID, ItemCode, ItemTitle, prices and an
        /// availability range.
        /// </summary>
        public static readonly String COLUMNNAME_PUBLISHERITEM_SILVERPUBLISHERITEMID = "SilverPublisherItemID";
        public static readonly String COLUMNNAME_PUBLISHERITEM_SILVERPUBLISHERITEMHID = "SilverPublisherItemHID";
        public static readonly String COLUMNNAME_PUBLISHERITEM_SILVERPUBLISHERID = "SilverPublisherID";
        public static readonly String COLUMNNAME_PUBLISHERITEM_ITEMTYPEID = "ItemTypeID";
        public static readonly String COLUMNNAME_PUBLISHERITEM_ITEMCODE = "ItemCode";
        public static readonly String COLUMNNAME_PUBLISHERITEM_ITEMTITLE = "ItemTitle";
        public static readonly String COLUMNNAME_PUBLISHERITEM_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_PUBLISHERITEM_PRICINGTEXT = "PricingText";
        public static readonly String COLUMNNAME_PUBLISHERITEM_SALESPRICE = "SalesPrice";
        public static readonly String COLUMNNAME_PUBLISHERITEM_STARTUPPRICE = "StartUpPrice";
        public static readonly String COLUMNNAME_PUBLISHERITEM_PRICEPERMONTH = "PricePerMonth";
        public static readonly String COLUMNNAME_PUBLISHERITEM_AVAILABLEFROM = "AvailableFrom";
        public static readonly String COLUMNNAME_PUBLISHERITEM_AVAILABLETO = "AvailableTo";
        /// <summary>
        /// ItemUrl is written with 'Url', while other blocks write 'URL' (BaseURL, MoreInfoURL,
        /// RawURL). Under case-sensitive comparison the two spellings are different strings.
        /// </summary>
        public static readonly String COLUMNNAME_PUBLISHERITEM_ITEMURL = "ItemUrl";
        public static readonly String COLUMNNAME_PUBLISHERITEM_MEMOFIELD = "MemoField";
        public static readonly String COLUMNNAME_PUBLISHERITEM_CREATED = "Created";
        public static readonly String COLUMNNAME_PUBLISHERITEM_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_PUBLISHERITEM_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_PUBLISHERITEM_MODIFIEDBY = "ModifiedBy";

        /// <summary>
        /// The template publisher item block refers to a publisher item as 'PublisherItemID'. That
        /// differs from the publisher item block's key 'SilverPublisherItemID', so the two
        /// constants are not interchangeable.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEPUBLISHERITEMID = "TemplatePublisherItemID";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEPUBLISHERITEMHID = "TemplatePublisherItemHID";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_PUBLISHERITEMID = "PublisherItemID";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_CREATED = "Created";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_CREATEDBY = "CreatedBy";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_MODIFIED = "Modified";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_MODIFIEDBY = "ModifiedBy";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_DESCRIPTION = "Description";
        public static readonly String COLUMNNAME_TEMPLATEPUBLISHERITEM_ACTIVE = "Active";

        /// <summary>
        /// A template detail refers to a template and a language by 'TemplateID' and 'LanguageID'.
        /// It holds Condensed, Position, Title, Header, DetailText and ButtonText as separate
        /// columns.
        /// </summary>
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_TEMPLATEDETAILID = "TemplateDetailID";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_TEMPLATEDETAILHID = "TemplateDetailHID";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_TEMPLATEID = "TemplateID";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_LANGUAGEID = "LanguageID";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_CONDENSED = "Condensed";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_POSITION = "Position";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_TITLE = "Title";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_HEADER = "Header";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_DETAILTEXT = "DetailText";
        public static readonly String COLUMNNAME_TEMPLATEDETAIL_BUTTONTEXT = "ButtonText";

        #endregion

        #region Constants


        #region AccessController Constants

        /// <summary>
        /// The three access controller types are one-letter strings, not chars or an enum, so any
        /// comparison must be against a string. With ordinal comparison, 'i', or 'I' with a
        /// trailing space, does not equal 'I'. The order internal, external, consumer matches the
        /// order of the three access controller ID columns in the solution default block and of the
        /// user session property names.
        /// </summary>
        public static readonly string ACCESSCONTROLLERTYPE_INTERNALUSER = "I";
        public static readonly string ACCESSCONTROLLERTYPE_EXTERNALUSER = "E";
        public static readonly string ACCESSCONTROLLERTYPE_CONSUMERUSER = "C";

        #endregion

        #region UserAccessToken Constants

        /// <summary>
        /// The two token names are plain strings. 'RefreshToken' equals the refresh token column
        /// values in the basic user, users and profile blocks, but these are separate fields.
        /// </summary>
        public static readonly string USERACCESSTOKENNAME_REFRESHTOKEN = "RefreshToken";
        public static readonly string USERACCESSTOKENNAME_ACCESSTOKEN = "AccessToken";

        #endregion


        #region Solution Constants

        /// <summary>
        /// 'SilverCentral' is the only field in this class whose value is a solution's name rather
        /// than a column, configuration or lookup name.
        /// </summary>
        public static readonly string SOLUTIONNAME_SILVERCENTRAL = "SilverCentral";
        /// <summary>
        /// This is the only int field in the class. As static readonly rather than const, it is
        /// read at run time and can't appear where C# requires a constant expression, such as a
        /// case label or an attribute argument.
        /// </summary>
        public static readonly int MAXIMUM_NUMBER_OF_RECORDS = 1000;

        #endregion

        #region BusinessSystemTool Constants

        /// <summary>
        /// Each Guid field is parsed from its string by the Guid constructor while the class
        /// initializes. A malformed string would throw there, and the failure would surface as a
        /// TypeInitializationException on the first access to any field of this class, strings
        /// included, since all fields share one static initializer.
        /// </summary>
        public static readonly Guid BUSINESSSYSTEMTOOLS_SUMATRASOFTWARE = new Guid("AADE46BC-7A3B-4C3B-9D61-29D7C8B95C78");
        public static readonly Guid BUSINESSSYSTEMTOOLS_MICROSOFTREPORTING = new Guid("D3F4B146-78BC-4378-AA5A-2C213BE08D96");

        #endregion

        #region AccessControllerFacade Constants

        /// <summary>
        /// This is the only Guid under the AccessControllerFacade heading. As a readonly field of a
        /// struct type it can't be reassigned, and == on Guid compares values, not references.
        /// </summary>
        public static readonly Guid WEBSERVICE_PASSWORDRESET_AUTHENTICATE = new Guid("D2AFC177-FA89-4EEF-A174-07A5B07D160E");

        #endregion

        #region Constants for UserSession

        /// <summary>
        /// These six property names are plain strings. The first three equal the solution default
        /// column values exactly. The last three name the user type, group and level codes, while
        /// the users block stores the corresponding IDs.
        /// </summary>
        public static readonly String PROPERTYNAME_USERSESSION_INTERNALACCESSCONTROLLERID = "InternalAccessControllerID";
        public static readonly String PROPERTYNAME_USERSESSION_EXTERNALACCESSCONTROLLERID = "ExternalAccessControllerID";
        public static readonly String PROPERTYNAME_USERSESSION_CONSUMERACCESSCONTROLLERID = "ConsumerAccessControllerID";
        public static readonly String PROPERTYNAME_USERSESSION_USERTYPECODE = "UserTypeCode";
        public static readonly String PROPERTYNAME_USERSESSION_USERGROUPCODE = "UserGroupCode";
        public static readonly String PROPERTYNAME_USERSESSION_USERLEVELCODE = "UserLevelCode";

        #endregion

        #region RoleType Constants

        /// <summary>
        /// Guid parsing ignores the letter case of the hex digits, so the uppercase text here
        /// yields the same value a lowercase copy would. These five role type Guids are therefore
        /// equal to any Guid parsed from the same digits in either case.
        /// </summary>
        public static readonly Guid SILVERROLETYPEID_EDITOR = new Guid("DE881E4F-927A-45B0-BD8C-DD8802275C21");
        public static readonly Guid SILVERROLETYPEID_IMPERSONATE = new Guid("62C85BD4-E77C-451E-B33C-37FE0E6515E5");
        public static readonly Guid SILVERROLETYPEID_WEBSERVICE_NL = new Guid("585C9BA7-2C74-48D1-BA9B-205F5DD52FB5");
        public static readonly Guid SILVERROLETYPEID_ROLEMANAGER = new Guid("5D8ECE89-920F-49D7-9CC5-572E05484853");
        public static readonly Guid SILVERROLETYPEID_USERMANAGER = new Guid("0749D02F-5F95-4D18-AFDF-B552D060ACE3");

        #endregion

        #region Instance Constants

        /// <summary>
        /// Like the other Guid fields, these two are parsed once during type initialization. A Guid
        /// built elsewhere from the same digits, in upper or lower case, compares equal to them
        /// with ==.
        /// </summary>
        public static readonly Guid SILVERINSTANCETYPEID_ESSENCELOCALINSTALL = new Guid("A209A363-9245-4B35-8FA7-3FDF406C4CE8");
        public static readonly Guid SILVERINSTANCETYPEID_STOREFRONTLOCALINSTALL = new Guid("1BD36A6E-DE62-4DA0-B484-BA36C8B02A31");


        #endregion


        #endregion
    }

    #endregion

}
