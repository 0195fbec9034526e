/*
 * Maintains solution records and routes entity create, search, retrieve, update and delete either
 * through a web service when the central database is remote, or through the business controller
 * locally after marking the action privileged. Each solution updater follows one pattern. It turns
 * the solution controller's main entity into a search entity keyed on solution name and fetches at
 * most one row with SearchEntities. It then puts that row's data into the main entity in editing
 * mode, changes fields and saves with UpdateEntity. Every access method clears the shared errors
 * list first and then copies in the errors from the web service or controller, so callers read
 * errors right after the call that filled them. The synthesized user controller builder looks up
 * an access controller record and grafts the business entity it names, with its lookup
 * configuration, onto a cached user controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Configuration.OleDB;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.WebServices;
namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants,
            IWebClientExceptionHandler
   {
        /// <summary>
        /// Sets the named solution's mismatch date to now or clears it, writing only when the
        /// stored state differs from the request. Returns false when no solution matched, true when
        /// nothing needed changing, and otherwise the result of UpdateEntity.
        /// </summary>
        public bool UpdateSolutionMismatchDate(string solutionName, bool setMismatchDate)
        {
            bool ok = false;
            //We search and then update, reason is that we have the possibility
            //to account for the editing process.
            SilverBusinessController controller = GetSilverSolutionController();
            // Turning the main entity into a search entity makes the property values set next act
            // as filter criteria for SearchEntities.
            controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName ==
                  COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
            // Start row 0 with page size 1 yields at most the first match, so only one solution
            // per name is ever considered.
            SilverBusinessEntityList list = SearchEntities(controller, 0, 1);
            if (list.Count > 0)
            {
                BusinessEntityProperty mismatchDateProperty =
                    list[0].Data.Properties.Find(p =>
                         p.Mapping.PropertyName == COLUMNNAME_SOLUTIONS_MISMATCHDATE);
                // Example: setMismatchDate true with a null stored date writes the current time;
                // true with a date already stored writes nothing and returns true, so the first
                // mismatch moment is kept rather than refreshed.
                if ((setMismatchDate && mismatchDateProperty.Value == null) ||
                     (!setMismatchDate && mismatchDateProperty.Value != null))
                {
                    //When the data is set, that also applies to the business entity
                    //so the update will succeed.
                    controller.MainBusinessEntity.Data = list[0].Data;
                    // Editing mode is set before the values change so the following UpdateEntity
                    // saves the row as an edit of the fetched record.
                    controller.MainBusinessEntity.Data.EditMode = EditModes.Editing;
                    if (setMismatchDate)
                    {
                        mismatchDateProperty.Value = DateTime.Now;
                    }
                    else
                    {
                        mismatchDateProperty.Value = null;
                    }
                    // Triggers and calledFromMethod are both off; in remote mode these two flags
                    // are not sent at all.
                    ok = UpdateEntity(controller, false, false);
                }
                else
                {
                    // A solution already in the requested state counts as success even though no
                    // update is made.
                    ok = true;
                }
            }
            return ok;
        }
        /// <summary>
        /// Overwrites the description, IP address, domain, subdomain and secure connection of the
        /// named solution with exactly the strings given, nulls included, so callers must pass
        /// current values for fields they want kept. Returns false if no solution matched or the
        /// update failed.
        /// </summary>
        public bool UpdateSolutionServerAddressing(string solutionName, string description, string ipAddress,
                                                    string domain, string subDomain, string secureConnection)
        {
            bool ok = false;
            //We search and then update, reason is that we have the possibility
            //to account for the editing process.
            SilverBusinessController controller = GetSilverSolutionController();
            controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName ==
                  COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
            SilverBusinessEntityList list = SearchEntities(controller, 0, 1);
            if (list.Count > 0)
            {
                //When the data is set, that also applies to the business entity
                //so the update will succeed.
                BusinessEntityProperties properties = list[0].Data.Properties;
                controller.MainBusinessEntity.Data = list[0].Data;
                // The property collection was taken from the fetched row before this, and the
                // values below are set through it after the row becomes the main entity's data.
                controller.MainBusinessEntity.Data.EditMode = EditModes.Editing;
                properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_DESCRIPTION).Value = description;
                properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_IPADDRESS).Value = ipAddress;
                properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_DOMAIN).Value = domain;
                properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_SUBDOMAIN).Value = subDomain;
                properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_SECURECONNECTION).Value = secureConnection;
                // Every field is written in one update, so a failed save leaves all five unchanged
                // in storage.
                ok = UpdateEntity(controller, false, false);
            }
            return ok;
        }

        /// <summary>
        /// Records the partner, publisher and configuration hash for the named solution and sets
        /// its in-edit-mode flag to 0 in the same save. Returns false if no solution matched or the
        /// update failed.
        /// </summary>
        public bool UpdateSolutionPartnerTransfer(string solutionName, Guid partnerID, Guid publisherID, string configHash)
        {
            bool ok = false;
            //We search and then update, reason is that we have the possibility
            //to account for the editing process.
            SilverBusinessController controller = GetSilverSolutionController();
            controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName ==
                  COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
            SilverBusinessEntityList list = SearchEntities(controller, 0, 1);
            if (list.Count > 0)
            {
                //When the data is set, that also applies to the business entity
                //so the update will succeed.
                controller.MainBusinessEntity.Data = list[0].Data;
                controller.MainBusinessEntity.Data.EditMode = EditModes.Editing;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_PARTNERID).Value = partnerID;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_PUBLISHERID).Value = publisherID;
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_CONFIGHASH).Value = configHash;
                // This clears the flag without comparing the last editor, unlike the release
                // branch of UpdateSolutionLastEditor, so a transfer ends the lock held by whoever
                // had it.
                controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_INEDITMODE).Value = 0;
                ok = UpdateEntity(controller, false, false);
            }
            return ok;
        }
        /// <summary>
        /// Acquires, refreshes or releases an edit lock on a named solution. The lock is the
        /// in-edit-mode flag, compared as the strings "0" and "1", together with the last editor ID
        /// and the last action time. Returns true only when an update was attempted and succeeded,
        /// so a refused lock or release returns false.
        /// </summary>
        public bool UpdateSolutionLastEditor(string solutionName, string lastEditorID, bool lockSolution)
        {
            bool ok = false;
            //We search and then update, reason is that we have the possibility
            //to account for the editing process.
            SilverBusinessController controller = GetSilverSolutionController();
            controller.MainBusinessEntity.MakeSearchEntity();
            controller.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName ==
                  COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = solutionName;
            SilverBusinessEntityList list = SearchEntities(controller, 0, 1);
            if (list.Count > 0)
            {
                //When the data is set, that also applies to the business entity
                //so the update will succeed.
                controller.MainBusinessEntity.Data = list[0].Data;
                controller.MainBusinessEntity.Data.EditMode = EditModes.Editing;
                // All three properties are read from the main entity's data after the fetched row
                // has been assigned to it, so the checks below see the stored lock state.
                BusinessEntityProperties properties = controller.MainBusinessEntity.Data.Properties;
                var lastEditorProperty = properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_LASTEDITOR);
                var inEditModeProperty = properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_INEDITMODE);
                var lastEditorActionProperty = properties.Find(p => p.Mapping.PropertyName ==
                                      COLUMNNAME_SOLUTIONS_LASTEDITORACTION);
                // Lock cases: a flag of "0" takes the lock for lastEditorID; a set flag held by
                // the same editor only refreshes the action time; a flag held by another editor
                // writes nothing and returns false.
                if (lockSolution)
                {
                    // The test is on the string form, so a flag whose text is neither "0" nor "1",
                    // such as an empty value, is not treated as free and falls through to the
                    // same-editor check.
                    if (inEditModeProperty.ValueToString == "0")
                    {
                        //Aquire lock
                        lastEditorProperty.Value = lastEditorID;
                        // Editor, flag and action time are saved together in one update, so the
                        // lock is either taken fully or not at all.
                        inEditModeProperty.Value = 1;
                        lastEditorActionProperty.Value = DateTime.Now;
                        ok = UpdateEntity(controller, false, false);
                    }
                    else if (lastEditorProperty.ValueToString == lastEditorID)
                    {
                        //Let it slide, just update the last action
                        lastEditorActionProperty.Value = DateTime.Now;
                        // Only the action time changes here, which keeps the lock with the same
                        // editor while showing recent activity.
                        ok = UpdateEntity(controller, false, false);
                    }
                }
                else
                {
                    //Only release the lock if it's done so by the person having aquired the lock.
                    if (inEditModeProperty.ValueToString == "1" &&
                         lastEditorProperty.ValueToString == lastEditorID)
                    {
                        //Release lock
                        inEditModeProperty.Value = 0;
                        // Release clears only the flag; the last editor and action time stay, so
                        // the record still shows who edited last. Example: editor A holds the lock
                        // and B asks to release, the check fails, nothing is written and false is
                        // returned.
                        ok = UpdateEntity(controller, false, false);
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Delegates to the access controller cache, adding this facade's application document to
        /// the caller's solution configuration and security properties.
        /// </summary>
        public SilverBusinessController GetSilverController(string silverUserControllerName,
                                      SilverSolutionConfiguration solutionConfig,
                                        BusinessEntityProperties securityProps)
        {
            return accessControllerCache.GetSilverController(
                   silverUserControllerName, applicationDocument, solutionConfig, securityProps);
        }
        /// <summary>
        /// Returns the cached user controller, extended for internal, external or consumer user
        /// configurations with the business entity named by the solution's access controller
        /// record. User records can then refer to that entity through the user controller ID
        /// lookup. Any other configuration name returns the cached controller unchanged.
        /// </summary>
        public SilverBusinessController GetSynthesizedSilverUserController
            (SilverBusinessControllerCache businessControllerCache,
              SilverTranslationsCache translationCache,
               string silverUserControllerName, XmlDocument configurationDocument,
               SilverSolutionConfiguration solutionConfig, BusinessEntityProperties securityProps)
        {
            SilverBusinessController controller = accessControllerCache.GetSilverUserController(
                silverUserControllerName, applicationDocument, solutionConfig, securityProps);
            SilverBusinessController accessController = GetSilverAccessController(solutionConfig);
            // Search criteria are the solution name plus an access controller type derived from
            // the user configuration name, so each user kind finds its own access controller
            // record.
            accessController.MainBusinessEntity.MakeSearchEntity();
            accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                     COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionConfig.Name;
            if (silverUserControllerName == CONFIGURATIONNAME_INTERNALUSER)
            {
                accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                         COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value = ACCESSCONTROLLERTYPE_INTERNALUSER;
            }
            else if (silverUserControllerName == CONFIGURATIONNAME_EXTERNALUSER)
            {
                accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                         COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value = ACCESSCONTROLLERTYPE_EXTERNALUSER;
            }
            else if (silverUserControllerName == CONFIGURATIONNAME_CONSUMERUSER)
            {
                accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                        COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value = ACCESSCONTROLLERTYPE_CONSUMERUSER;
            }
            else
            {
                // Unrecognised names, the basic user configuration among them, skip the search
                // entirely.
                return controller;
            }
            accessController.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                     COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionConfig.Name;

            // Only the first matching access controller record is used; with no match the plain
            // user controller is returned.
            SilverBusinessEntityList list = SearchEntities(accessController, 0, 1);
            if (0 < list.Count)
            {
                // The business controller name stored in the record selects which controller
                // configuration the cache builds next from the configuration document.
                string businessControllerName = list[0].Data.Properties.Find(p => p.Mapping.PropertyName ==
                      COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).ValueToString;
                //Fetch the businesscontroller (entity)
                // => In the situation where we hardcode the configuration for an access controller (as we do for user
                //     controllers), which controllername do we use for the businesscontroller? We do it this way
                //     (for now) => via the synthesized internal user controller (accesscontroller name e.g. BCIPUP), but 
                //     only if the original businesscontroller is "sqlSilverAccessControllers".
                SilverBusinessController entityController = businessControllerCache.Controller(
                    businessControllerName, configurationDocument, applicationDocument,
                                securityProps, translationCache, solutionConfig,
                                accessControllerCache, currentUser, null);
                // A null controller from the cache leaves the user controller without the extra
                // entity, and it is still returned.
                if (entityController != null)
                {
                    SilverBusinessEntity businessEntity = entityController.MainBusinessEntity;
                    // Only entities whose behaviour is main are switched to the ExtendedListSearch
                    // instance behaviour.
                    if (businessEntity.BehaviourIsMain)
                        businessEntity.InstanceBehavior = "ExtendedListSearch";
                    // The reference map is added only when the first linked list has at least one
                    // where-clause append. It maps the entity's primary key property name to the
                    // user controller ID column: a key property named K gives the single entry K
                    // to that column.
                    if (0 < businessEntity.LinkedLists.Count &&
                        0 < businessEntity.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions.Where.Appends.Count)
                    {
                        //Default link to main is the entity's primary key
                        Dictionary<string, string> referenceToMain = new Dictionary<string, string>();
                        // Find with PrimaryKey takes the first key property, and the dictionary is
                        // new, so exactly one entry is added.
                        referenceToMain.Add(businessEntity.Data.Properties.Find(p => p.PrimaryKey).Name,
                                COLUMNNAME_USERS_USERCONTROLLERID);
                        businessEntity.FakeTable.Add("ReferenceToMain", referenceToMain);
                    }
                    // The entity is appended after the user controller's own entities and its
                    // business objects follow, so local operations on the user controller also
                    // cover them.
                    controller.BusinessEntities.Add(businessEntity);
                    controller.BusinessObjects.AddRange(entityController.BusinessObjects);
                    string businessControllerLookUpName = list[0].Data.Properties.Find(p => p.Mapping.PropertyName ==
                                            COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME).ValueToString;
                    // The lookup is taken from the configuration document's LookUps section by the
                    // name stored in the access controller record. The same name is appended to
                    // the control type strings below so the input and label controls refer to that
                    // lookup.
                    XmlNode node = configurationDocument.DocumentElement.SelectSingleNode(
                                            "LookUps/LookUp[@name='" + businessControllerLookUpName + "']");
                    LookUpConfiguration config = new LookUpConfiguration(node);
                    BusinessEntityProperty userControllerIDProperty =
                           controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                                                           COLUMNNAME_USERS_USERCONTROLLERID);
                    // Mapping and base mapping, input and label alike, all receive the same
                    // configuration so every way the user controller ID is shown or entered
                    // resolves through the new lookup; the label text becomes the entity's name.
                    userControllerIDProperty.Mapping.Input.LookUp = config;
                    userControllerIDProperty.Mapping.Input.ControlType = "CSSilverBrowserInput:" + businessControllerLookUpName;
                    userControllerIDProperty.Mapping.Label.LookUp = config;
                    userControllerIDProperty.Mapping.Label.ControlType = "CSSilverLookUpLabel:" + businessControllerLookUpName;
                    userControllerIDProperty.Mapping.Label.LabelText = businessEntity.Name;
                    userControllerIDProperty.Base.Mapping.LabelControl.LookUp = config;
                    userControllerIDProperty.Base.Mapping.InputControl.LookUp = config;
                    BusinessEntityProperty accessIDProperty =
                            controller.MainBusinessEntity.Data.Properties.Find(p => p.Mapping.PropertyName ==
                                                            COLUMNNAME_USERS_ACCESSCONTROLLERID);
                    // An empty connection string on the access controller ID lookup is filled from
                    // the base lookup configuration, checked separately for the input side and the
                    // label side.
                    if (accessIDProperty.Mapping.Input.LookUp.Domains.OleDB.ConnectionString.Length == 0)
                        accessIDProperty.Mapping.Input.LookUp.Domains.OleDB.ConnectionString =
                            accessIDProperty.Base.InputLookUp.Configuration.Domains.OleDB.ConnectionString;
                    if (accessIDProperty.Mapping.Label.LookUp.Domains.OleDB.ConnectionString.Length == 0)
                        accessIDProperty.Mapping.Label.LookUp.Domains.OleDB.ConnectionString =
                            accessIDProperty.Base.LabelLookUp.Configuration.Domains.OleDB.ConnectionString;
                    // The user controller takes over the entity controller's solution instance
                    // name.
                    controller.InstanceSolutionName = entityController.InstanceSolutionName;
                }
            }
            return controller;
        }
        /// <summary>
        /// True for the five configuration names whose user controllers are synthesized; the inner
        /// parentheses do not change the result of the OR chain.
        /// </summary>
        public bool IsSynthesizedSilverUserController(string controllerName)
        {
            return
               (controllerName == CONFIGURATIONNAME_USER ||
                    controllerName == CONFIGURATIONNAME_INTERNALUSER ||
                    controllerName == CONFIGURATIONNAME_EXTERNALUSER ||
                    controllerName == CONFIGURATIONNAME_CONSUMERUSER) ||
               controllerName == CONFIGURATIONNAME_BASICUSER;
        }
        public bool IsSilverCentralController(string controllerName)
        {
            return accessControllerCache.IsSilverCentralController(controllerName);
        }
        /// <summary>
        /// Reverse of the type mapping used in GetSynthesizedSilverUserController; any other type,
        /// null included, maps to the basic user configuration.
        /// </summary>
        public string GetUserControllerName(string accessControllerType)
        {
            if (accessControllerType == ACCESSCONTROLLERTYPE_INTERNALUSER)
            {
                return CONFIGURATIONNAME_INTERNALUSER;
            }
            else if (accessControllerType == ACCESSCONTROLLERTYPE_EXTERNALUSER)
            {
                return CONFIGURATIONNAME_EXTERNALUSER;
            }
            else if (accessControllerType == ACCESSCONTROLLERTYPE_CONSUMERUSER)
            {
                return CONFIGURATIONNAME_CONSUMERUSER;
            }
            return CONFIGURATIONNAME_BASICUSER;
        }
        /// <summary>
        /// Builds a list from the controller's main list configuration and fills one page of
        /// pageSize rows from startRowIndex, using the main entity's current values as search
        /// criteria. The list is returned even when fetching fails, so callers check the facade's
        /// errors as well as the count.
        /// </summary>
        public SilverBusinessEntityList SearchEntities(SilverBusinessController controller, int startRowIndex, int pageSize)
        {
            errors.Clear();
            SilverBusinessEntityList list = controller.InstantiateSilverBusinessEntityList(
                 controller.MainList.Configuration);
            // Remote mode needs both the web service and its token; without either an error is
            // recorded and the list stays unfilled.
            if (usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    // The current web request context is handed to the service before each call.
                    webService.WebrequestContext = WebRequestContext;
                    webService.GetEntities(list, controller, startRowIndex, pageSize);
                    // Service errors were cleared before the call, so only this call's errors are
                    // copied into the facade.
                    errors.AddRange(webService.Errors);
                }
                else
                {
                    errors.Add(new Error("AccessControllerFacade.GetEntities: Can not get listdata for businessentity '" +
                                          controller.MainBusinessEntity.Configuration.Name + "'"));
                }
            }
            else
            {
                // Local fetches mark the list as a privileged action before reading.
                SetPrivilegedAction(list);
                list.GetEntities(controller.MainBusinessEntity, controller.BusinessObjects,
                    startRowIndex, pageSize);
            }
            return list;
        }

        /// <summary>
        /// Creates createEntity remotely by sending its key property and new-property collection,
        /// or locally through controller.Create. Success means no errors were collected from either
        /// path.
        /// </summary>
        public bool CreateEntity(SilverBusinessController controller, IBusinessEntity createEntity)
        {
            errors.Clear();
            if (this.usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    webService.CreateEntity(controller, createEntity.KeyProperty, createEntity.CreateNewProperties);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.CreateEntity: Can not create businessentity '" +
                                         controller.MainBusinessEntity.Configuration.Name + "'"));
            }
            else
            {
                SetPrivilegedAction(createEntity);
                controller.Errors.Clear();
                controller.Create(createEntity);
                errors.AddRange(controller.Errors);
            }
            // Success here is judged only by the error count, whereas update and delete return the
            // boolean from the service or controller.
            return errors.Count == 0;
        }
        /// <summary>
        /// Retrieves with EditModes.None.
        /// </summary>
        public bool RetrieveEntity(SilverBusinessController controller, object primaryKeyValue)
        {
            return RetrieveEntity(controller, primaryKeyValue, EditModes.None);
        }
        /// <summary>
        /// Loads the row with the given key into the controller's main entity and applies editMode
        /// only when the load succeeded.
        /// </summary>
        public bool RetrieveEntity(SilverBusinessController controller, object primaryKeyValue, EditModes editMode)
        {
            bool retrieveOk = false;
            errors.Clear();
            if (usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    retrieveOk = webService.RetrieveEntity(controller, primaryKeyValue);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.RetrieveEntity: Can not retrieve businessentity '" +
                                          controller.MainBusinessEntity.Configuration.Name + "'"));
            }
            else
            {
                SetPrivilegedAction(controller.MainBusinessEntity.Data);
                controller.Errors.Clear();
                //Call Fetch, as the Load method on the entity may cause interference,
                //because it uses the current key in edit mode to try to fetch the entity
                //under edit.
                controller.MainBusinessEntity.Data.Fetch(primaryKeyValue.ToString(), controller.BusinessObjects, null, false, false);
                errors.AddRange(controller.MainBusinessEntity.Data.Errors);
                // A fetch that finds no row leaves the key empty: that is no success either.
                retrieveOk = errors.Count == 0 && controller.MainBusinessEntity.Data.KeyProperty.Value != null;
            }
            // A failed retrieve leaves the entity's previous edit mode untouched.
            if (retrieveOk) controller.MainBusinessEntity.Data.EditMode = editMode;
            return retrieveOk;
        }
        /// <summary>
        /// Saves the main entity's current data as it stands, so callers retrieve or search and
        /// assign data first. The trigger and calledFromMethod flags reach only the local
        /// controller.Update.
        /// </summary>
        public bool UpdateEntity(SilverBusinessController controller, bool performTriggers, bool calledFromMethod)
        {
            bool saveOk = false;
            errors.Clear();
            if (usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    saveOk = webService.UpdateEntity(controller);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.UpdateEntity: Can not update businessentity '" +
                                          controller.MainBusinessEntity.Configuration.Name + "'"));
            }
            else
            {
                SetPrivilegedAction(controller.MainBusinessEntity.Data);
                controller.Errors.Clear();
                saveOk = controller.Update(controller.MainBusinessEntity.Data, performTriggers, calledFromMethod);
                errors.AddRange(controller.Errors);
            }
            return saveOk;
        }
        /// <summary>
        /// Deletes the row currently held in the main entity's data, so that data must be loaded
        /// before the call.
        /// </summary>
        public bool DeleteEntity(SilverBusinessController controller)
        {
            bool deleteOk = false;
            errors.Clear();
            if (usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    deleteOk = webService.DeleteEntity(controller);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.DeleteEntity: Can not delete businessentity '" +
                                          controller.MainBusinessEntity.Configuration.Name + "'"));
            }
            else
            {
                SetPrivilegedAction(controller.MainBusinessEntity.Data);
                controller.Errors.Clear();
                deleteOk = controller.Delete(controller.MainBusinessEntity.Data);
                errors.AddRange(controller.Errors);
            }
            return deleteOk;
        }
        /// <summary>
        /// Starts a password reset for a user name, optionally narrowed to one solution. Every out
        /// value is first set to empty or Guid.Empty so it is defined when the call fails or no
        /// service is available; ipAddress is passed only to the web service.
        /// </summary>
        public bool ResetUserPasswordByName(string username, string filterSolutionName, string ipAddress,
                                out Guid passwordReset, out string userID, out string userName, out string emailAddress, out string solutionName)
        {
            bool result = false;
            errors.Clear();
            passwordReset = Guid.Empty;
            userID = "";
            userName = "";
            emailAddress = "";
            solutionName = "";
            if (usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    result = webService.ResetUserPasswordByName(username, filterSolutionName, ipAddress, out passwordReset, out userID, out userName, out emailAddress, out solutionName);
                    errors.AddRange(webService.Errors);
                }
                else
                {
                    errors.Add(new Error("AccessControllerFacade.ResetUserPasswordByName: No webservice or webserviceToken"));
                }
            }
            else
            {
                // Locally a new SilverUserController is built on this facade for each call, and
                // its main entity data is marked privileged before the reset.
                SilverUserController userController = new SilverUserController(this);
                SetPrivilegedAction(userController.Controller.MainBusinessEntity.Data);
                result = userController.ResetPasswordByUsername(username, filterSolutionName, out passwordReset, out userID, out userName, out emailAddress, out solutionName);
                errors.AddRange(userController.Errors);
            }
            return result;
        }
        /// <summary>
        /// Same flow as ResetUserPasswordByName but keyed on an email address, with an extra user
        /// name filter passed to both paths.
        /// </summary>
        public bool ResetUserPasswordByEmail(string email, string filterSolutionName, string filterUserName, string ipAddress, out Guid passwordReset, out string userID, out string userName, out string emailAddress, out string solutionName)
        {
            bool result = false;
            errors.Clear();
            passwordReset = Guid.Empty;
            userID = "";
            userName = "";
            emailAddress = "";
            solutionName = "";
            if (usesRemoteCentralDatabase)
            {
                if (webService != null && webService.WebServiceToken != null)
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    result = webService.ResetUserPasswordByEmail(email, filterSolutionName, filterUserName, ipAddress, out passwordReset, out userID, out userName, out emailAddress, out solutionName);
                    errors.AddRange(webService.Errors);
                }
                else
                {
                    errors.Add(new Error("AccessControllerFacade.ResetUserPasswordByName: No webservice or webserviceToken"));
                }
            }
            else
            {
                // The local reset returns its errors through the user controller, copied into the
                // facade after the call.
                SilverUserController userController = new SilverUserController(this);
                SetPrivilegedAction(userController.Controller.MainBusinessEntity.Data);
                result = userController.ResetPasswordByEmail(email, filterSolutionName, filterUserName, out passwordReset, out userID, out userName, out emailAddress, out solutionName);
                errors.AddRange(userController.Errors);
            }
            return result;
        }
    }
}
