/*
 * Finds consumer users, access controllers, roles, partner and template solutions, user
 * preferences and templates by driving search-mode business controllers. Most lookups take a
 * controller, switch its MainBusinessEntity into a search entity, set filter values on named
 * properties, and call SearchEntities with a start and a row limit. The user lookups share a
 * refresh-token rule: when the stored expiration is missing or past, a new token GUID and an
 * expiration one year ahead are written before the record is returned. Each call on a controller's
 * MainBusinessEntity overwrites the filters left by the previous search, so filters must be set
 * after MakeSearchEntity and before SearchEntities.
 */
using System;
using System.Xml;
using Silver;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Configuration;
using Silver.Rules;
using Silver.Security.Interfaces;
using Silver.BusinessControllers;
using Silver.Cache;
using Silver.Models;
using Silver.Security;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// This facade exposes the methods related with the core solution.
    /// </summary>
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        /// <summary>
        /// Returns a consumer user for a username and consumer key, or null when the key is
        /// Guid.Empty or nothing matches. One specific hard-coded key takes a direct path: the user
        /// is searched by consumer name and returned only if its solution column reads exactly
        /// "SilverCentral". Any other key is first resolved to a consumer-key record. That record
        /// supplies the consumer user ID and name, which are then used to look the user up together
        /// with refreshToken.
        /// </summary>
        public SilverBusinessEntity GetSilverConsumerUser(string username, Guid consumerKey, string refreshToken)
        {
            if (consumerKey != Guid.Empty)
            {
                if (consumerKey == new Guid("561CDDA1-84E6-47FA-A2BD-834E1FD6E5E1"))
                {
                    SilverUserController silverUserController = new SilverUserController(this);
                    SilverBusinessEntity data = silverUserController.SearchByConsumerName(username);

                    // Both checks are needed: a null result skips the comparison, and a user whose
                    // solution differs falls through to the final null.
                    if (data != null && data.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString == "SilverCentral")
                        return data;
                }
                else
                {
                    SilverConsumerKeyController consumerKeyController = new SilverConsumerKeyController(this);
                    SilverBusinessEntity data = consumerKeyController.SearchByConsumerUserName(consumerKey, username);

                    if (data != null)
                    {
                        // The cast assumes the consumer-key record always carries a GUID consumer
                        // user ID; a null value here would throw.
                        Guid consumerUserID = (Guid)data.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_CONSUMERKEY_CONSUMERUSERID).Value;
                        string consumerUserName = data.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_CONSUMERKEY_CONSUMERUSERNAME).ValueToString;


                        SilverUserController silverUserController = new SilverUserController(this);
                        // The search uses the consumer user name stored on the key record, not the
                        // username argument, so the two may differ in case or form.
                        data = silverUserController.SearchByRefreshToken(consumerUserName, refreshToken);

                        if (data != null)
                        {
                            object refreshTokenExpiration = data.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value;
                            // Example: an expiration of yesterday, or no expiration at all, renews
                            // the token; an expiration of tomorrow returns the record unchanged.
                            if (refreshTokenExpiration == null || (DateTime)refreshTokenExpiration < DateTime.Now) // refresh token expirou
                            {
                                // Requisita um novo refresh token
                                silverUserController.UpdateEntity(consumerUserID, Guid.NewGuid(), DateTime.Now.AddYears(1));
                                // The entity is read again after UpdateEntity so the caller
                                // receives the new token and expiration rather than the values
                                // from the earlier search.
                                data = silverUserController.RetrieveEntity(consumerUserID);
                            }

                            return data;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a user by email in two stages and returns the first match or null. refreshToken
        /// must not be null because its Length is read. When it is non-empty, the first stage needs
        /// email, token and an expiration no earlier than now. If that finds nothing and email is
        /// non-empty, the second stage matches email and the password-reset value. It then renews
        /// an expired token before returning.
        /// </summary>
        public SilverBusinessEntity GetSilverConsumerUserByEmail(string email, Guid passwordReset, string refreshToken)
        {
            SilverBusinessController silverUserController = GetSilverUserController();

            // The list starts from the main list configuration so Count can be read at the
            // fallback check even when the first stage is skipped.
            SilverBusinessEntityList resultList = silverUserController.InstantiateSilverBusinessEntityList(silverUserController.MainList.Configuration);
            if (refreshToken.Length > 0)
            {
                silverUserController.MainBusinessEntity.MakeSearchEntity();

                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL; }).Value = email;
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN; }).Value = refreshToken;
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).Value = DateTime.Now;
                // The GE operator turns the expiration filter from an equality into "expiration >=
                // now". A token that expired one second ago therefore fails this stage and drops
                // to the fallback.
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).SearchOperator = "GE";
                // The 0 and 1 arguments bound this search to one record, unlike the
                // MAXIMUM_NUMBER_OF_RECORDS limit used by the list lookups.
                resultList = SearchEntities(silverUserController, 0, 1);
            }
            if (resultList.Count == 0 && email.Length > 0)
            {
                object prset = null;
                // A Guid.Empty reset argument is passed to the filter as null rather than as the
                // empty GUID value.
                if (passwordReset != Guid.Empty) prset = passwordReset;
                silverUserController.MainBusinessEntity.MakeSearchEntity();
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL; }).Value = email;
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET; }).Value = prset;
                resultList = SearchEntities(silverUserController, 0, 1);
                if (resultList.Count > 0)
                {
                    object refreshTokenExpiration = resultList[0].Data.Properties.Find(delegate (BusinessEntityProperty p)
                    { return p.Mapping.PropertyName.Equals(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE); }).Value;
                    if (refreshTokenExpiration == null || (DateTime)refreshTokenExpiration < DateTime.Now) // refresh token expirou
                    {
                        // Requisita um novo refresh token
                        silverUserController.MainBusinessEntity.Data = resultList[0].Data;
                        silverUserController.MainBusinessEntity.Data.EditMode = EditModes.Edition;

                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN; }).Value = Guid.NewGuid();
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).Value = DateTime.Now.AddYears(1);
                        // After the update the search is run again, this time with a null
                        // password-reset filter. The returned entity therefore comes from this new
                        // search and carries the renewed token.
                        silverUserController.Update(silverUserController.MainBusinessEntity.Data, false, false);
                        silverUserController.MainBusinessEntity.MakeSearchEntity();
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL; }).Value = email;
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET; }).Value = null;
                        resultList = SearchEntities(silverUserController, 0, 1);
                    }
                }
            }
            if (resultList.Count > 0) return resultList[0];
            else return null;
        }

        /// <summary>
        /// Follows the same two-stage search and renewal as the email lookup, with the user ID as
        /// the key. The fallback stage runs only for a non-empty user ID, and refreshToken must not
        /// be null.
        /// </summary>
        public SilverBusinessEntity GetSilverConsumerUserByUserID(Guid userID, Guid passwordReset, string refreshToken)
        {
            SilverBusinessController silverUserController = GetSilverUserController();
            
            SilverBusinessEntityList resultList = silverUserController.InstantiateSilverBusinessEntityList(silverUserController.MainList.Configuration);
            if (refreshToken.Length > 0)
            {
                silverUserController.MainBusinessEntity.MakeSearchEntity();

                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERID; }).Value = userID;
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN; }).Value = refreshToken;
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).Value = DateTime.Now;
                silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).SearchOperator = "GE";
                resultList = SearchEntities(silverUserController, 0, 1);
            }
            if (resultList.Count == 0 && userID != Guid.Empty)
            {
                object prset = null;
                if (passwordReset != Guid.Empty) prset = passwordReset;
                silverUserController.MainBusinessEntity.MakeSearchEntity();
                // This stage sets filters through Data.Property by column name, while the other
                // stages locate properties with Properties.Find on the mapping name.
                silverUserController.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERID).Value = userID;
                silverUserController.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_PASSWORDRESET).Value = prset;
                resultList = SearchEntities(silverUserController, 0, 1);
                if (resultList.Count > 0)
                {
                    object refreshTokenExpiration = resultList[0].Data.Properties.Find(delegate (BusinessEntityProperty p)
                    { return p.Mapping.PropertyName.Equals(COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE); }).Value;
                    if (refreshTokenExpiration == null || (DateTime)refreshTokenExpiration < DateTime.Now) // refresh token expirou
                    {
                        // Requisita um novo refresh token
                        silverUserController.MainBusinessEntity.Data = resultList[0].Data;
                        silverUserController.MainBusinessEntity.Data.EditMode = EditModes.Edition;

                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN; }).Value = Guid.NewGuid();
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE; }).Value = DateTime.Now.AddYears(1);
                        silverUserController.Update(silverUserController.MainBusinessEntity.Data, false, false);
                        silverUserController.MainBusinessEntity.MakeSearchEntity();
                        // The re-search after renewal filters by user ID with a null password
                        // reset, and its result replaces resultList.
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERID; }).Value = userID;
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET; }).Value = null;
                        resultList = SearchEntities(silverUserController, 0, 1);
                    }
                }
            }
            if (resultList.Count > 0) return resultList[0];
            else return null;
        }

        /// <summary>
        /// Resolves a user through a log entry with no refresh token, then returns the profile from
        /// GetProfileByUserID. That happens only when the user record has a non-empty profile ID. A
        /// user without a profile yields null even when the log check passes.
        /// </summary>
        public SilverBusinessEntity GetSilverConsumerUserByLogID(Guid userID, Guid logID, DateTime? logDate)
        {
            SilverBusinessEntity silverUser = GetSilverConsumerUserByLogID(userID, logID, logDate, "");
            if (silverUser != null)
            {
                BusinessEntityProperty profileProperty = silverUser.Data.Property(COLUMNNAME_USERS_PROFILEID);
                if (profileProperty != null && profileProperty.ValueToString.Length > 0)
                {
                    SilverProfileController silverUserProfileController = new SilverProfileController(this);
                    // The returned entity is the user's profile, not the user record.
                    return silverUserProfileController.GetProfileByUserID(userID);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the user only when the log entry exists, belongs to userID, and was written
        /// within ten seconds before logDate, or before now when logDate is null.
        /// </summary>
        public SilverBusinessEntity GetSilverConsumerUserByLogID(Guid userID, Guid logID, DateTime? logDate, string refreshToken)
        {
            SilverBusinessController silverUserController = GetSilverUserController();
            SilverBusinessEntityList resultList = silverUserController.InstantiateSilverBusinessEntityList(silverUserController.MainList.Configuration);
            SilverUserLog log = GetSilverUserLog(logID);
            if (log != null)
            {
                if (log.UserID.Equals(userID))
                {
                    double interval = 0;
                    if (logDate != null)
                        interval = ((DateTime)logDate).Subtract(log.LogDate).TotalSeconds;
                    else
                        interval = DateTime.Now.Subtract(log.LogDate).TotalSeconds;

                    // Example: a log written at 12:00:00 with logDate 12:00:07 gives 7 and passes.
                    // A logDate of 12:00:11 gives 11 and fails, and a logDate before the log time
                    // gives a negative interval and fails.
                    if (interval >= 0 && interval <= 10)
                    {
                        silverUserController.MainBusinessEntity.MakeSearchEntity();
                        silverUserController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERS_USERID; }).Value = userID;
                        resultList = SearchEntities(silverUserController, 0, 1);
                        if (resultList.Count > 0) return resultList[0];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches one record by ID through a controller taken from businessControllerCache for the
        /// given controller name. It returns null when the ID is null, empty or whitespace, or when
        /// the fetch reports any error.
        /// </summary>
        private SilverBusinessEntity GetUserControllerData(string userControllerName, object userControllerID, SilverBusinessControllerCache businessControllerCache, XmlDocument configurationDocument, SilverSolutionConfiguration solutionConfig, SilverTranslationsCache translationCache)
        {
            // The ID is converted with ToString, so any object type is accepted as long as its
            // text form is the record key.
            if (userControllerID != null && userControllerID.ToString().Trim().Length > 0)
            {
                SilverBusinessController silverUserController = businessControllerCache.Controller(userControllerName, configurationDocument, this.applicationDocument, this.userSessionProxy, translationCache, solutionConfig, this.accessControllerCache, this.currentUser, null);
                SilverBusinessEntity silverUser = silverUserController.InstantiateSilverBusinessEntity(silverUserController.MainBusinessEntity.Configuration);
                silverUser.Data.Fetch(userControllerID.ToString(), silverUserController.BusinessObjects, null, true, true);
                if (silverUser.Errors.Count == 0)
                    return silverUser;
            }
            return null;
        }

        /// <summary>
        /// Lists access controllers whose solution column matches the argument, up to
        /// MAXIMUM_NUMBER_OF_RECORDS rows.
        /// </summary>
        public SilverBusinessEntityList GetSilverAccessControllers(string solution)
        {
            SilverBusinessController silverAccessController = GetSilverAccessController();

            silverAccessController.MainBusinessEntity.MakeSearchEntity();
            silverAccessController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_SOLUTION; }).Value = solution;
            SilverBusinessEntityList accessList = SearchEntities(silverAccessController, 0, MAXIMUM_NUMBER_OF_RECORDS);

            return accessList;
        }

        public SilverBusinessEntityList GetUserRoles(SilverUserSession userSession)
        {
            // userSession must not be null; its CurrentUser is passed on to the GUID overload.
            return GetUserRoles(userSession.CurrentUser);
        }

        public SilverBusinessEntityList GetUserRoles(Guid currentUser)
        {
            SilverRoleLinkController silverRoleLinkController = new SilverRoleLinkController(this);
            return silverRoleLinkController.SearchEntities(currentUser);
        }

        public SilverBusinessEntityList GetPartnerSolutions(Guid currentPartner)
        {
            // Passes a null template ID, so the template filter gets null and deleted solutions
            // are excluded as in the two-argument overload.
            return GetPartnerSolutions(currentPartner, null);
        }

        public SilverBusinessEntityList GetPartnerSolutions(Guid currentPartner, string templateID)
        {
            SilverBusinessController silverSolutionController = GetSilverSolutionController();
            silverSolutionController.MainBusinessEntity = silverSolutionController.MainBusinessEntity.MakeSearchEntity();
            silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_PARTNERID; }).Value = currentPartner;
            silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_TEMPLATEID; }).Value = templateID;
            // This overload always sets the deleted flag filter to 0; callers who need deleted
            // solutions use the overload with includeDeleted.
            silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_DELETED; }).Value = 0;
            SilverBusinessEntityList solutionList = SearchEntities(silverSolutionController, 0, MAXIMUM_NUMBER_OF_RECORDS);
            return solutionList;
        }

        /// <summary>
        /// Returns a list of solutions set up for a partner
        /// </summary>
        public SilverBusinessEntityList GetPartnerSolutions(Guid currentPartner, string templateID, bool includeDeleted)
        {
            SilverBusinessController silverSolutionController = GetSilverSolutionController();
            silverSolutionController.MainBusinessEntity = silverSolutionController.MainBusinessEntity.MakeSearchEntity();
            silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_PARTNERID; }).Value = currentPartner;
            silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_TEMPLATEID; }).Value = templateID;
            // When includeDeleted is true the deleted filter is left unset after MakeSearchEntity,
            // so deleted and live solutions are both returned.
            if (!includeDeleted)
                silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_DELETED; }).Value = 0;
            SilverBusinessEntityList solutionList = SearchEntities(silverSolutionController, 0, MAXIMUM_NUMBER_OF_RECORDS);
            return solutionList;
        }

        /// <summary>
        /// Returns a list of solutions of a template
        /// </summary>
        public SilverBusinessEntityList GetTemplateSolutions(string templateID, bool includeDeleted)
        {
            SilverBusinessController silverSolutionController = GetSilverSolutionController();
            silverSolutionController.MainBusinessEntity = silverSolutionController.MainBusinessEntity.MakeSearchEntity();
            silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_TEMPLATEID; }).Value = templateID;
            if (!includeDeleted)
                silverSolutionController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_DELETED; }).Value = 0;
            SilverBusinessEntityList solutionList = SearchEntities(silverSolutionController, 0, MAXIMUM_NUMBER_OF_RECORDS);
            return solutionList;
        }

        /// <summary>
        /// Builds a map from each given user ID to that user's preferences, and every ID gets a
        /// list even when it has no preferences. A repeated ID in userIDs makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        private System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<SilverUserPreference>> GetUserPreferences(Guid[] userIDs)
        {
            System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<SilverUserPreference>> result = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<SilverUserPreference>>();
            SilverBusinessController silverUserPreferenceController = GetSilverUserPreferenceController();
            // MakeSearchEntity runs once before the loop, and only the user ID filter is
            // overwritten on each pass. Any other filter values therefore carry over between
            // iterations.
            silverUserPreferenceController.MainBusinessEntity.MakeSearchEntity();
            foreach (Guid userID in userIDs)
            {
                result.Add(userID, new System.Collections.Generic.List<SilverUserPreference>());
                // This lookup matches on the property Name, while the reads below match on
                // Mapping.PropertyName.
                silverUserPreferenceController.MainBusinessEntity.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Name == COLUMNNAME_USERPREFERENCES_USERID; }).Value = userID;
                SilverBusinessEntityList preferenceList = SearchEntities(silverUserPreferenceController, 0, MAXIMUM_NUMBER_OF_RECORDS);
                foreach (SilverBusinessEntity preferenceItem in preferenceList)
                {
                    // The boolean is true only when the stored text equals the mapping's
                    // BooleanTrueValue, and an absent boolean property reads as false. Absent
                    // string, code and description properties become empty strings. The two ID
                    // properties are cast directly, so they must be present and hold GUIDs.
                    result[userID].Add(new SilverUserPreference(
                        (Guid)preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERPREFERENCES_USERPREFERENCEID; }).Value,
                        preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERPREFERENCES_BOOLEANVALUE; }) != null ? preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERPREFERENCES_BOOLEANVALUE; }).ValueToString == preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERPREFERENCES_BOOLEANVALUE; }).Mapping.Base.BooleanTrueValue : false,
                        preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERPREFERENCES_STRINGVALUE; }) != null ? (string)preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_USERPREFERENCES_STRINGVALUE; }).Value : string.Empty,
                        (Guid)preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_PREFERENCES_PREFERENCEID; }).Value,
                        preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_PREFERENCES_CODE; }) != null ? (string)preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_PREFERENCES_CODE; }).Value : string.Empty,
                        preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_PREFERENCES_DESCRIPTION; }) != null ? (string)preferenceItem.Data.Properties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == COLUMNNAME_PREFERENCES_DESCRIPTION; }).Value : string.Empty));
                }
            }
            return result;
        }

        public SilverBusinessEntityList GetSilverSolution(string solutionName, string realm)
        {
            SilverSolutionController silverSolutionController = new SilverSolutionController(this);
            // Searching by solution name and realm is delegated to SilverSolutionController, which
            // is created around this facade.
            return silverSolutionController.SearchEntities(solutionName, realm);
        }

        public SilverBusinessEntityList GetSilverTemplates(string templateID, string partnerID)
        {
            // Passes a null template name, leaving only the template ID and partner ID as search
            // values.
            return GetSilverTemplates(templateID, null, partnerID);
        }

        public SilverBusinessEntityList GetSilverTemplates(string templateID, string templateName, string partnerID)
        {
            SilverTemplateController silverTemplateController = new SilverTemplateController(this);
            return silverTemplateController.SearchEntities(templateID, templateName, partnerID);
        }

    }
}
