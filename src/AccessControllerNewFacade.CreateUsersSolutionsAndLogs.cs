/*
 * Creates, looks up and updates user-management records: solutions, access controllers, users and
 * user access tokens. Reads and updates follow one pattern. The code gets a business controller
 * for a table, makes its main entity a search entity, sets property values as filters, and calls
 * SearchEntities with a start index and a maximum count. It then either uses the result count, or
 * copies a found row into the main entity, switches it to Edit, changes fields and calls
 * UpdateEntity. Creation fills a fresh entity, built from the controller's configuration, and
 * passes it to CreateEntity. Log, backup and transfer requests go to dedicated controllers built
 * around this facade.
 */
using System;
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Models;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        /// <summary>
        /// Finds one token row by its id and rewrites its two sharing flags. Returns false when no
        /// row matches; otherwise returns what UpdateEntity reports.
        /// </summary>
        public bool UpdateUserAccessToken(string userAccessTokenID, bool shareInternalUsers, bool shareExternalUsers)
        {
            var success = false;

            var silverBusinessController = GetSilverUserAccessTokenController();
            silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            // The search entity returned here replaces MainBusinessEntity, so the id filter set
            // next is on the entity the search reads.
            silverBusinessController.MainBusinessEntity = silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_USERACCESSTOKENID).Value = userAccessTokenID;

            // Start 0 and maximum 1, so only the first matching row is ever used.
            var silverBusinessEntityList = SearchEntities(silverBusinessController, 0, 1);

            if (silverBusinessEntityList.Count > 0)
            {
                // The found row's data is moved into the main entity and marked Edit, so the save
                // below writes to that existing row.
                silverBusinessController.MainBusinessEntity.Data = silverBusinessEntityList[0].Data;
                silverBusinessController.MainBusinessEntity.Data.EditMode = EditModes.Edit;
                var businessEntityProperty = silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_SHAREINTERNALUSERS);

                // A column mapped with TreatAsBoolean receives the mapping's own true or false
                // value instead of a bool. For example, true stores whatever BooleanTrueValue
                // holds. Other columns receive the bool itself.
                if (businessEntityProperty.Mapping.Base.TreatAsBoolean)
                    businessEntityProperty.Value = shareInternalUsers
                        ? businessEntityProperty.Mapping.Base.BooleanTrueValue
                        : businessEntityProperty.Mapping.Base.BooleanFalseValue;
                else businessEntityProperty.Value = shareInternalUsers;

                // The same conversion is applied to the external sharing flag, with its own
                // mapping.
                businessEntityProperty = silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_USERACCESSTOKENS_SHAREEXTERNALUSERS);

                if (businessEntityProperty.Mapping.Base.TreatAsBoolean)
                    businessEntityProperty.Value = shareExternalUsers
                        ? businessEntityProperty.Mapping.Base.BooleanTrueValue
                        : businessEntityProperty.Mapping.Base.BooleanFalseValue;
                else businessEntityProperty.Value = shareExternalUsers;

                success = UpdateEntity(silverBusinessController, false, false);
            }

            return success;
        }

        /// <summary>
        /// Resolves, through the controller cache, the business controller whose name is stored in
        /// the current user's credentials. It passes along this facade's application document,
        /// session proxy, access controller cache and current user. If the credentials lack that
        /// column, Find returns null and reading ValueToString throws.
        /// </summary>
        public SilverBusinessController GetUserController(SilverUserSession userSession,
            SilverBusinessControllerCache businessControllerCache, SilverTranslationsCache translationCache,
            XmlDocument configurationDocument, Silver.Configuration.SilverSolutionConfiguration solutionConfig)
        {
            return businessControllerCache.Controller(userSession.CurrentUserCredentials.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).ValueToString,
                configurationDocument, applicationDocument, userSessionProxy, translationCache, solutionConfig,
                accessControllerCache, currentUser, null);
        }

        /// <summary>
        /// A solution is valid when it exists and either has no mismatch date or its mismatch date
        /// is no more than 14 days old. An unknown name yields false.
        /// </summary>
        public bool ValidateSolution(string solutionName)
        {
            var success = false;

            var silverBusinessController = GetSilverSolutionController();
            silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
            var silverBusinessEntityList = SearchEntities(silverBusinessController, 0, 1);

            if (silverBusinessEntityList.Count > 0)
            {
                var businessEntityProperty = silverBusinessEntityList[0].Data.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_MISMATCHDATE);

                if (businessEntityProperty.Value != null)
                    success = (DateTime)businessEntityProperty.Value >= DateTime.Now.AddDays(-14);
                else success = true;
            }

            return success;
        }

        /// <summary>
        /// Counts by fetching up to MAXIMUM_NUMBER_OF_RECORDS matching users and returning the list
        /// size. The result can therefore never exceed that constant.
        /// </summary>
        public int CountSilverUsersPerAccessControllerID(string solutionName, string accessControllerID)
        {
            var silverBusinessController = GetSilverUserController();
            silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERID).Value = accessControllerID;
            var silverBusinessEntityList =
                SearchEntities(silverBusinessController, 0, MAXIMUM_NUMBER_OF_RECORDS);

            return silverBusinessEntityList.Count;
        }

        /// <summary>
        /// Same count as above, but filtered on access controller type instead of access controller
        /// id.
        /// </summary>
        public int CountSilverUsersPerAccessControllerType(string solutionName, string accessControllerType)
        {
            var silverBusinessController = GetSilverUserController();
            silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).Value = accessControllerType;
            var silverBusinessEntityList =
                SearchEntities(silverBusinessController, 0, MAXIMUM_NUMBER_OF_RECORDS);

            return silverBusinessEntityList.Count;
        }

        /// <summary>
        /// Clears UserControllerID on every user of the solution that is linked to the given access
        /// controller. It always returns true, whatever each UpdateEntity reports.
        /// </summary>
        public bool UnlinkUserControllerFromSilverUser(string solutionName, string accessControllerID)
        {
            var silverBusinessController = GetSilverUserController();
            silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERID).Value = accessControllerID;
            // ISNOTNULL limits the search to users that have a user controller id. The length
            // check below also skips rows holding an empty string.
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID).SearchOperator = "ISNOTNULL";

            var silverBusinessEntityList =
                SearchEntities(silverBusinessController, 0, MAXIMUM_NUMBER_OF_RECORDS);

            foreach (var silverUser in silverBusinessEntityList)
            {
                var businessEntityProperty = silverUser.Data.Properties.Find(p =>
                    p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID);

                if (businessEntityProperty.ValueToString.Length > 0)
                {
                    // Each match is loaded into the same main entity and saved in turn, so after
                    // the loop the main entity holds the last row updated.
                    silverBusinessController.MainBusinessEntity.Data = silverUser.Data;
                    silverBusinessController.MainBusinessEntity.Data.EditMode = EditModes.Edit;
                    businessEntityProperty.Value = null;
                    UpdateEntity(silverBusinessController, false, false);
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the solution with a newly generated id and marks it active.
        /// </summary>
        public void CreateSilverSolution(string solutionName, string realm)
        {
            CreateSilverSolution(Guid.NewGuid(), solutionName, realm, true);
        }

        public void CreateSilverSolution(Guid solutionID, string solutionName, string realm, bool active)
        {
            var silverBusinessController = GetSilverSolutionController();
            var businessEntity = silverBusinessController.InstantiateBusinessEntity(
                silverBusinessController.MainBusinessEntity.Configuration.Base, true);

            // The Active property is fetched first only to read its mapping's boolean values,
            // which decide what the active flag stores.
            var businessEntityProperty = businessEntity.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_ACTIVE);
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONID).Value =
                solutionID;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value =
                solutionName;
            // The description is filled with the solution name as well.
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_DESCRIPTION).Value =
                solutionName;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_REALM).Value = realm;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_ACTIVE).Value =
                active ? businessEntityProperty.Mapping.Base.BooleanTrueValue : businessEntityProperty.Mapping.Base.BooleanFalseValue;

            CreateEntity(silverBusinessController, businessEntity);
        }

        /// <summary>
        /// Active is always stored as 1. Created and Modified come from two separate DateTime.Now
        /// reads, so they can differ by a few ticks. useAsDefault is stored as given;
        /// CreateSilverUser later looks for the value 1.
        /// </summary>
        public void CreateSilverAccessController(string solutionName, string accessControllerType,
            string businessController, string businessControllerLookupName, int useAsDefault)
        {
            var silverBusinessController = GetSilverAccessController();
            var businessEntity = silverBusinessController.InstantiateBusinessEntity(
                silverBusinessController.MainBusinessEntity.Configuration.Base, true);

            businessEntity.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).Value =
                Guid.NewGuid();
            businessEntity.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value =
                accessControllerType;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_SOLUTION)
                .Value = solutionName;
            businessEntity.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).Value =
                businessController;
            businessEntity.Properties.Find(p =>
                p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME).Value =
                businessControllerLookupName;
            businessEntity.Properties.Find(p =>
                p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT).Value = useAsDefault;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACTIVE).Value =
                1;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_CREATED)
                .Value = DateTime.Now;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_MODIFIED)
                .Value = DateTime.Now;

            CreateEntity(silverBusinessController, businessEntity);
        }

        /// <summary>
        /// Links the new user to the solution's default access controller, taken as the first row
        /// with UseAsDefault = 1. With no such controller, the user is created with a null access
        /// controller id. The user controller id is always null here.
        /// </summary>
        public void CreateSilverUser(string username, string password, string email, int blocked, string solution,
            int durationDays)
        {
            var silverBusinessController = GetSilverAccessController();
            silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(p =>
                    p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT)
                .Value = 1;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_SOLUTION)
                .Value = solution;
            var silverBusinessEntityList =
                SearchEntities(silverBusinessController, 0, 1);
            object accessControllerID = null;

            if (silverBusinessEntityList.Count > 0)
                accessControllerID = (Guid)silverBusinessEntityList[0].Data.Properties.Find(p =>
                    p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).Value;

            CreateSilverUser(Guid.NewGuid(), username, password, email, blocked, solution, durationDays,
                accessControllerID, null);
        }

        /// <summary>
        /// Builds and stores a user row. The password is stored exactly as passed in.
        /// </summary>
        public void CreateSilverUser(Guid userID, string username, string password, string email, int blocked,
            string solution, int durationDays, object accessControllerID, object userControllerID)
        {
            var silverBusinessController = GetSilverUserController();
            var businessEntity = silverBusinessController.InstantiateBusinessEntity(
                silverBusinessController.MainBusinessEntity.Configuration.Base, true);

            // Passing Guid.Empty asks for a generated id.
            if (userID == Guid.Empty) userID = Guid.NewGuid();

            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).Value = userID;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).Value = username;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORD).Value = password;
            // Each new user gets its own random PasswordReset value.
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORDRESET).Value =
                Guid.NewGuid();
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_EMAIL).Value = email;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_CREATED).Value =
                DateTime.Now;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_BLOCKED).Value = blocked;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_MODIFIED).Value =
                DateTime.Now;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value =
                solution;
            // Expiry is counted from the moment of creation. Example: durationDays 30 expires 30
            // days from now, 0 expires immediately, and a negative value gives a date in the past.
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_EXPIRATIONDATE).Value =
                DateTime.Now.AddDays(durationDays);
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERID)
                .Value = accessControllerID;
            businessEntity.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID).Value =
                userControllerID;
            CreateEntity(silverBusinessController, businessEntity);
        }

        /// <summary>
        /// Each log call builds a new controller bound to this facade and hands it the log object
        /// unchanged.
        /// </summary>
        public void CreateSilverUserLog(SilverUserLog silverUserLog)
        {
            var controller = new SilverUserLogController(this);
            controller.CreateLog(silverUserLog);
        }

        public void CreateSilverPageLog(SilverPageLog silverPageLog)
        {
            var controller = new SilverPageLogController(this);
            controller.CreateLog(silverPageLog);
        }

        public void CreateWebserviceUserLog(SilverWebserviceLog silverWebserviceLog)
        {
            var controller = new SilverWebserviceLogController(this);
            controller.CreateLog(silverWebserviceLog);
        }

        /// <summary>
        /// Passes the three file names and byte arrays through to the backup controller as given.
        /// </summary>
        public void CreateSilverSolutionBackup(string solution, string partnerID, string solutionFileName, byte[] solutionFileData, string buildingFileName, byte[] buildingFileData, string circlesFileName, byte[] circlesFileData)
        {
            var controller = new SilverSolutionBackupController(this);
            controller.CreateSolutionBackup(solution, partnerID, solutionFileName, solutionFileData, buildingFileName, buildingFileData, circlesFileName, circlesFileData);
        }

        public void CreateSilverSolutionTransfer(string solution, Guid oldPartnerID, Guid newPartnerID, DateTime transferDate, bool approved)
        {
            var controller = new SilverSolutionTransferController(this);
            controller.CreateSolutionTransfer(solution, oldPartnerID, newPartnerID, transferDate, approved);
        }

        /// <summary>
        /// The search matches user name, the configured solution name and the current password
        /// together. A wrong current password therefore finds no row and the method returns false.
        /// On a match, the new password is stored and the ChangePassword flag is reset to 0.
        /// </summary>
        public bool ChangePassword(string userName, string password, string passwordNew,
            Silver.Configuration.SilverSolutionConfiguration solutionConfig)
        {
            var silverBusinessController = GetSilverUserController(solutionConfig);
            silverBusinessController.MainBusinessEntity = silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).Value = userName;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionConfig.Name;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORD).Value = password;

            var silverUserList =
                SearchEntities(silverBusinessController, 0, 1);

            if (0 < silverUserList.Count)
            {
                silverBusinessController.MainBusinessEntity.Data = silverUserList[0].Data;
                silverBusinessController.MainBusinessEntity.Data.EditMode = EditModes.Edit;
                silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                    p => p.Mapping.PropertyName == COLUMNNAME_USERS_PASSWORD).Value = passwordNew;
                silverBusinessController.MainBusinessEntity.Data.Properties.Find(p =>
                    p.Mapping.PropertyName == COLUMNNAME_USERS_CHANGEPASSWORD).Value = 0;

                return UpdateEntity(silverBusinessController, false, false);
            }

            return false;
        }

        /// <summary>
        /// Finds the user by solution and user name and stores the given user controller id.
        /// Returns false when no user matches.
        /// </summary>
        public bool ChangeUserControllerID(string solutionName, string userName, string userControllerID)
        {
            var silverBusinessController = GetSilverUserController();
            silverBusinessController.MainBusinessEntity = silverBusinessController.MainBusinessEntity.MakeSearchEntity();
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_SOLUTION).Value = solutionName;
            silverBusinessController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).Value = userName;
            var silverUserList =
                SearchEntities(silverBusinessController, 0, 1);

            if (0 < silverUserList.Count)
            {
                silverBusinessController.MainBusinessEntity.Data = silverUserList[0].Data;
                silverBusinessController.MainBusinessEntity.Data.EditMode = EditModes.Edit;
                silverBusinessController.MainBusinessEntity.Data.Properties.Find(p =>
                    p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;

                return UpdateEntity(silverBusinessController, false, false);
            }

            return false;
        }
    }
}
