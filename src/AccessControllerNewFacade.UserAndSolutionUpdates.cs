/*
 * Updates single records in the access-control store: users, access controllers, templates and
 * solutions. Each method gets a business controller, turns its main entity into a search entity,
 * fills one or more lookup properties and calls SearchEntities with 0 and 1, using only the first
 * result. When a record is found, its Data replaces the main entity's data, EditMode is set to
 * emEdit, the target properties are overwritten, and UpdateEntity writes the change and its result
 * is returned. When nothing is found, most methods return false, or an empty string for the key
 * generator. The controller's main entity is state that each step reads and then overwrites in
 * turn.
 */
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using System;
using Silver.Core;
using System.Security;
using System.Xml.Serialization;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, Silver.Security.Interfaces.IWebClientExceptionHandler
    {
        #region new accesscontroller format members

        public bool ChangeUserControllerID(string userID, string userControllerID, string accessControllerType,
            Silver.Configuration.SilverSolutionConfiguration solutionConfig, Silver.BusinessEntities.BusinessEntityProperties securityProps)
        {
            // Access controllers are loaded for the solution by its name; when the list is empty
            // the method falls straight through to false.
            Silver.BusinessEntities.SilverBusinessEntityList accessControllerList = GetSilverAccessControllers(solutionConfig.Name);
            if (accessControllerList.Count > 0)
            {
                // Picks the first entity whose access-controller-type column text equals
                // accessControllerType with ordinary case-sensitive string equality; Find gives
                // null when none matches, which the next check catches.
                Silver.BusinessEntities.SilverBusinessEntity accessControllerEntity = accessControllerList.Find(be => be.Data.Properties.Find(p => p.Mapping.PropertyName ==
                    COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).ValueToString == accessControllerType);

                if (accessControllerEntity != null)
                {
                    // The key value of the matched access controller is what gets written into the
                    // user's access-controller id column below, linking the user to that
                    // controller row.
                    string dbAccessControllerID = accessControllerEntity.Data.KeyProperty.ValueToString;

                    // The user controller comes from the cache under a name derived from
                    // accessControllerType, so the controller used depends on the requested type.
                    SilverBusinessController userController = accessControllerCache.GetSilverController(GetUserControllerName(accessControllerType), applicationDocument,
                        solutionConfig, securityProps);

                    userController.MainBusinessEntity = userController.MainBusinessEntity.MakeSearchEntity();

                    // The user is matched on both user id and solution name, so the same user id
                    // in another solution is not touched.
                    userController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).Value = userID;
                    userController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionConfig.Name;

                    Silver.BusinessEntities.SilverBusinessEntityList foundUsers = SearchEntities(userController, 0, 1);
                    // No matching user means no write, and the method returns false.
                    if (0 < foundUsers.Count)
                    {
                        // Replacing the search criteria with the found record's data and marking
                        // it emEdit makes the property changes below apply to that existing record
                        // when UpdateEntity runs.
                        userController.MainBusinessEntity.Data = foundUsers[0].Data;
                        userController.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                        userController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERID).Value = dbAccessControllerID;
                        userController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;

                        // UpdateEntity's result is returned directly, so false here means the user
                        // was found but the write did not succeed.
                        return UpdateEntity(userController, false, false);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns a new eight-character user key to the user named userName in solutionName and
        /// returns it, or returns an empty string when the user is not found or the update fails.
        /// </summary>
        public string ChangeUserGenerateUserKey(string solutionName, string userName)
        {
            // The empty string serves both as the loop's "not done yet" marker and as the failure
            // result.
            string retVal = "";

            SilverBusinessController controller = GetSilverUserController();
            controller.MainBusinessEntity = controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERNAME).Value = userName;
            // The user record found here is held in users and written back later, after the main
            // entity has been reused for the key search.
            Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(controller, 0, 1);
            if (0 < users.Count)
            {
                while (retVal.Length == 0) //generare key loop
                {
                    // Guid.ToString() uses the hyphenated form, so the first eight characters are
                    // the first group of hex digits, e.g. "3f2a9c1b" from "3f2a9c1b-…"; that gives
                    // 16^8 = 4,294,967,296 possible keys, so a clash with an existing key can
                    // happen.
                    string userKey = System.Guid.NewGuid().ToString().Substring(0, 8);

                    // The main entity becomes a search entity again, this time with the key
                    // property set to the candidate, to find any user already holding that key.
                    controller.MainBusinessEntity = controller.MainBusinessEntity.MakeSearchEntity();
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERKEY).Value = userKey;
                    Silver.BusinessEntities.SilverBusinessEntityList usersByKey = SearchEntities(controller, 0, 1);
                    if (usersByKey.Count == 0) //key is available
                    {
                        // The user's data from the first search is put back into the main entity
                        // before the key is written, so the update lands on that user and not on
                        // the key search.
                        controller.MainBusinessEntity.Data = users[0].Data;
                        controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                        controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_USERKEY).Value = userKey;

                        // The availability search and this update are separate calls, so the key
                        // is checked before it is written rather than in the same step.
                        if (UpdateEntity(controller, false, false)) retVal = userKey;
                        else break; //update failure, stop
                    }//else => generate new key
                }
            }

            return retVal;
        }

        /// <summary>
        /// Updates language, user group, user level and the in-app notification flag of the user
        /// matched by solution and user name; returns false when no user matches.
        /// </summary>
        public bool ChangeUserGeneralSettings(string solutionName, string userName,
            string languageCode, System.Guid userGroupID, System.Guid userLevelID, int inAppNotifications)
        {
            SilverBusinessController controller = GetSilverUserController();
            controller.MainBusinessEntity = controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).Value = userName;
            Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(controller, 0, 1);
            if (0 < users.Count)
            {
                controller.MainBusinessEntity.Data = users[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                // The language code is always written with whatever value was passed, while the
                // group and level below keep their stored values when Guid.Empty is passed.
                controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERS_LANGUAGECODE).Value = languageCode;
                if (userGroupID != System.Guid.Empty) controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERGROUPID).Value = userGroupID;
                if (userLevelID != System.Guid.Empty) controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERLEVELID).Value = userLevelID;
                // Any value other than 1 is stored as 0, so 2 or -1 both turn notifications off.
                if (inAppNotifications == 1) controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_INAPPNOTIFICATIONS).Value = 1;
                else controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_INAPPNOTIFICATIONS).Value = 0;

                return UpdateEntity(controller, false, false);
            }
            else return false;
        }

        ///<summary>MakePartnerByUserName</summary>
        public bool MakePartnerByUserName(string userName, string partnerID, string solutionName)
        {
            // Looks the user up by user name and solution, then writes partnerID into the partner
            // id column; returns false when no user matches.
            SilverBusinessController controller = GetSilverUserController();
            controller.MainBusinessEntity = controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).Value = userName;
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(controller, 0, 1);

            if (0 < users.Count)
            {
                controller.MainBusinessEntity.Data = users[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PARTNERID).Value = partnerID;

                return UpdateEntity(controller, false, false);
            }//else not found
            return false;
        }
        #endregion new accesscontroller format members

        #region new accesscontroller format members

        ///<summary>UpdateAccessController</summary>
        public bool UpdateAccessController(string accessControllerID, string businessController, string businessControllerLookupName)
        {
            // Finds the access controller by its id and stores the business controller name and
            // lookup name on it; retVal stays false when the id is not found.
            bool retVal = false;

            SilverBusinessController controller = GetSilverAccessController();

            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity = controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).Value = accessControllerID;
            Silver.BusinessEntities.SilverBusinessEntityList accessControllers = SearchEntities(controller, 0, 1);

            if (accessControllers.Count > 0)
            {
                controller.MainBusinessEntity.Data = accessControllers[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).Value = businessController;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME).Value = businessControllerLookupName;

                retVal = UpdateEntity(controller, false, false);
            }//else not found

            return retVal;
        }

        ///<summary>UpdateUserPasswordReset</summary>
        public bool UpdateUserPasswordReset(string emailAddress, string solutionName, string ipAddress, out System.Guid resetGuid, out string userId)
        {
            // Starts a password reset for the user found by email address and solution, storing a
            // new reset Guid and the current time on that user.
            bool retVal = false;
            // The reset Guid is created before the search, so the out value is a fresh Guid even
            // when no user is found and the method returns false; the return value tells whether
            // it was stored.
            resetGuid = System.Guid.NewGuid();
            userId = "";
            SilverBusinessController controller = GetSilverUserController();
            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL).Value = emailAddress;
            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(controller, 0, 1);

            if (users.Count > 0)
            {
                // The user id is read from the found record before its data is moved into the main
                // entity, and stays "" when no user matches.
                userId = users[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).ValueToString;

                controller.MainBusinessEntity.Data = users[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET).Value = resetGuid;
                // The reset date is local server time from DateTime.Now, stored next to the reset
                // Guid written above.
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESETDATE).Value = System.DateTime.Now;

                retVal = UpdateEntity(controller, false, false);
            }//else not found

            return retVal;
        }

        ///<summary>UpdateUserPasswordReset</summary>
        public bool UpdateUserPasswordReset(string username, string ipAddress, out System.Guid resetGuid, out string emailAddress, out string userId)
        {
            // Same reset flow as the overload above, but the user is found by user name alone,
            // with no solution filter, and the email address is returned as well.
            bool retVal = false;
            resetGuid = System.Guid.NewGuid();
            emailAddress = "";
            userId = "";
            SilverBusinessController controller = GetSilverUserController();
            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).Value = username;
            Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(controller, 0, 1);

            if (users.Count > 0)
            {
                // Email and user id are taken from the first match; both stay "" when no user is
                // found.
                emailAddress = users[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL).ValueToString;
                userId = users[0].Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).ValueToString;

                controller.MainBusinessEntity.Data = users[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET).Value = resetGuid;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESETDATE).Value = System.DateTime.Now;

                retVal = UpdateEntity(controller, false, false);
            }//else not found

            return retVal;
        }

        ///<summary>UpdateUserPassword</summary>
        public bool UpdateUserPassword(System.Guid userId, string password)
        {
            // Sets the password of the user with the given id to the value passed and clears the
            // pending reset token.
            bool retVal = false;

            SilverBusinessController controller = GetSilverUserController();
            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).Value = userId;
            Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(controller, 0, 1);

            if (users.Count > 0)
            {
                controller.MainBusinessEntity.Data = users[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                // The password value is stored exactly as passed; this method does no
                // transformation of it.
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORD).Value = password;
                // Setting the reset column to null removes the Guid that UpdateUserPasswordReset
                // stored on this user.
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET).Value = null;

                retVal = UpdateEntity(controller, false, false);
            }//else not found

            return retVal;
        }

        ///<summary>UpdateTemplateHash</summary>
        public bool UpdateTemplateHash(string templateID, string configHash)
        {
            // Finds a template by id and stores configHash on it; returns false when the template
            // is not found or the update fails.
            bool retVal = false;

            SilverBusinessController controller = GetSilverTemplateController();
            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_TEMPLATES_TEMPLATEID).Value = templateID;
            Silver.BusinessEntities.SilverBusinessEntityList dbTemplates = SearchEntities(controller, 0, 1);

            if (dbTemplates.Count > 0)
            {
                controller.MainBusinessEntity.Data = dbTemplates[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_TEMPLATES_CONFIGHASH).Value = configHash;

                retVal = UpdateEntity(controller, false, false);
            }//else not found

            return retVal;
        }

        ///<summary>UpdateSolutionDeployment</summary>
        public bool UpdateSolutionDeployment(string solutionID, string partnerID, string templateID, string configHash, int active)
        {
            // Finds a solution by id and writes partner, template, config hash and active flag in
            // a single update.
            bool retVal = false;

            SilverBusinessController controller = GetSilverSolutionController();
            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONID).Value = solutionID;
            Silver.BusinessEntities.SilverBusinessEntityList dbSolutions = SearchEntities(controller, 0, 1);

            if (dbSolutions.Count > 0)
            {
                controller.MainBusinessEntity.Data = dbSolutions[0].Data;
                controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_PARTNERID).Value = partnerID;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_TEMPLATEID).Value = templateID;
                // The same templateID is written to both the template id and the source template
                // id columns.
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOURCETEMPLATEID).Value = templateID;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_CONFIGHASH).Value = configHash;
                // active is written as the int passed, with no mapping to 0 or 1 as
                // ChangeUserGeneralSettings does for its flag.
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_ACTIVE).Value = active;

                retVal = UpdateEntity(controller, false, false);
            }//else not found

            return retVal;
        }

        ///<summary>UpdateSolutionMaintenance</summary>
        public bool UpdateSolutionMaintenance(string solutionName, string oldConfigHash, string newConfigHash, bool checkOnly)
        {
            // Finds a solution by name, and optionally by its current hash, then either only
            // reports whether it exists or stamps the last-editor-action time and optionally
            // stores a new hash.
            bool retVal = false;

            SilverBusinessController controller = GetSilverSolutionController();
            controller.MainBusinessEntity.MakeSearchEntity();

            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
            // With a non-empty oldConfigHash the search also requires the stored hash to match, so
            // a solution whose hash differs gives no result and false; with null or "" only the
            // name is matched.
            if (oldConfigHash != null && oldConfigHash.Length > 0)
            {
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_CONFIGHASH).Value = oldConfigHash;
            }
            Silver.BusinessEntities.SilverBusinessEntityList dbSolutions = SearchEntities(controller, 0, 1);

            if (dbSolutions.Count > 0)
            {
                // When checkOnly is true, a found solution yields true and nothing is written.
                if (!checkOnly)
                {
                    controller.MainBusinessEntity.Data = dbSolutions[0].Data;
                    controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                    // The last-editor-action time is written on every non-check call, even when
                    // newConfigHash is null or empty.
                    controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_LASTEDITORACTION).Value = System.DateTime.Now;
                    if (newConfigHash != null && newConfigHash.Length > 0)
                    {
                        // A new hash replaces the stored one and the mismatch date is cleared with
                        // it, so both columns change in the same update.
                        controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_CONFIGHASH).Value = newConfigHash;
                        controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_MISMATCHDATE).Value = null;
                    }

                    retVal = UpdateEntity(controller, false, false);
                }
                else //skip checkOnly = just need to return yes or no
                {
                    retVal = true; 
                }
            }//else not found

            return retVal;
        }

        ///<summary>UpdateSolutionConfigHash</summary>
        public bool UpdateSolutionConfigHash(string solutionName, string newConfigHash)
        {
            // Stores a new config hash on the solution named solutionName and clears its mismatch
            // date.
            bool retVal = false;

            // A null or empty newConfigHash leaves the solution untouched, and the method returns
            // false without searching.
            if (newConfigHash != null && newConfigHash.Length > 0)
            {
                SilverBusinessController controller = GetSilverSolutionController();
                controller.MainBusinessEntity.MakeSearchEntity();

                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
                Silver.BusinessEntities.SilverBusinessEntityList dbSolutions = SearchEntities(controller, 0, 1);

                if (dbSolutions.Count > 0)
                {
                    controller.MainBusinessEntity.Data = dbSolutions[0].Data;
                    controller.MainBusinessEntity.Data.EditMode = Silver.BusinessEntities.EditModes.emEdit;

                    controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_CONFIGHASH).Value = newConfigHash;
                    controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_MISMATCHDATE).Value = null;

                    retVal = UpdateEntity(controller, false, false);
                }
                else
                {
                    retVal = true;
                }
            }//else no change to hash

            return retVal;
        }
        #endregion new accesscontroller format members

    }
}
