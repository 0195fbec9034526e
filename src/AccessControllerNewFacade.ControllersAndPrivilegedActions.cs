using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Net.Mail;
using System.Xml;

using Silver.Core;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        #region API

        #region Actions

        /// <summary>
        /// Execute a special functions.
        /// </summary>
        /// <param name="controller"></param>
        /// <returns></returns>
        public bool ExecuteSpecialFunction(SilverBusinessController controller)
        {
            bool result = false;
            // In remote mode, the work needs a web service with a token. Without one, only an
            // error naming the entity configuration is recorded, and the result stays false.
            if (usesRemoteCentralDatabase)
            {
                // use the webservice
                if ((webService != null) && (webService.WebServiceToken != null))
                {
                    // The service's own errors are cleared first, so only this call's errors are
                    // copied into this facade's error list. The facade's list itself keeps
                    // accumulating across calls.
                    webService.Errors.Clear();
                    // Each call sends a freshly encrypted request context, so the remote side can
                    // identify this instance.
                    webService.WebrequestContext = WebRequestContext;

                    // execute special function
                    result = webService.DeleteEntity(controller);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error(string.Format("AccessControllerFacade.ExecuteSpecialFunction: Can not execute '{0}'", controller.MainBusinessEntity.Configuration.Name)));
            }
            else
            {
                // set privileged action
                SetPrivilegedAction(controller.MainBusinessEntity.Data);

                // clear errors silverbusinesscontroller
                controller.Errors.Clear();

                errors.AddRange(controller.Errors);
            }

            return result;
        }
        #endregion
        #region Registration

        /// <summary>
        /// Registers the domains.
        /// </summary>
        /// <param name="domainRegistration">The domain registration.</param>
        /// <returns></returns>
        public bool RegisterDomains(DomainRegistration domainRegistration)
        {
            bool result = false;
            // There is no local path here: without a remote central database, the method returns
            // false and records no error.
            if (usesRemoteCentralDatabase) {
                // use the webservice
                if (webService != null && webService.WebServiceToken != null) {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    // register remote
                    result = webService.RegisterDomains(domainRegistration);
                    errors.AddRange(webService.Errors);
                } else {
                    // no remote accesscontroller webservice available, and use for remote domains not possible
                    errors.Add(new Error("AccessControllerFacade.RegisterDomains: Can not register domains."));
                }
            }
            return result;

        }

        /// <summary>
        /// Registers the domains.
        /// </summary>
        /// <param name="domainRegistration">The domain registration.</param>
        /// <param name="solutionName">The name of the solution.</param>
        /// <returns></returns>
        public bool RegisterDomains(DomainRegistration domainRegistration, string solutionName) 
        {
            bool result = false;
            // Like the overload above, this does nothing locally; it returns false with no error
            // unless the central database is remote.
            if (usesRemoteCentralDatabase) {
                // use the webservice
                if (webService != null && webService.WebServiceToken != null) {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;
                    // register remote
                    result = webService.RegisterDomains(domainRegistration, solutionName);
                    errors.AddRange(webService.Errors);
                } else {
                    // no remote accesscontroller webservice available, and use for remote domains not possible
                    errors.Add(new Error("AccessControllerFacade.RegisterDomains: Can not register domains."));
                }
            }
            return result;
        }
        /// <summary>
        /// Registration of users
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="email"></param>
        /// <param name="solution"></param>
        /// <param name="userControllerID"></param>
        /// <returns></returns>
        public bool CreateUser(Guid userID, string solution, string userName, string password, string email, Guid userTypeID, DateTime expirationDate, string userControllerID, out Guid newUserID, out string newUserHID)
        {
            bool result = false;
            // The out values are set to Guid.Empty and an empty string up front. Callers therefore
            // receive defined values on the local path and when the service is unavailable.
            newUserID = Guid.Empty;
            newUserHID = "";
            // Users are only created remotely. In local mode, the method returns false and records
            // nothing.
            if (usesRemoteCentralDatabase)
            {
                // use the webservice
                if ((webService != null) && (webService.WebServiceToken != null))
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;

                    // CREATE USER
                    result = webService.CreateUser(userID, solution, userName, password, email, userTypeID, expirationDate, userControllerID, out newUserID, out newUserHID);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.CreateUser: Can not create user."));
            }
            return result;
        }


        /// <summary>
        /// Expire user
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="expirationDate"></param>
        /// <returns></returns>
        public bool ExpireUser(Guid userID, DateTime expirationDate)
        {
            bool result = false;
            // Expiry is only carried out remotely. In local mode, the method returns false with no
            // error.
            if (usesRemoteCentralDatabase)
            {
                // use the webservice
                if ((webService != null) && (webService.WebServiceToken != null))
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;

                    // EXPIRE USER
                    result = webService.ExpireUser(userID, expirationDate);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.ExpireUser: Can not expire user."));
            }
            return result;
        }
        #endregion
        #region LookUp


        public DataSet LookUpRetrieveSet(LookUpConfiguration config, SilverLookUpFilters filters)
        {
            // Starts as an empty set, so callers get an empty DataSet rather than null when the
            // remote service is unavailable.
            DataSet datasetSilverLookUpValues = new DataSet();

            bool result = false;
            if (usesRemoteCentralDatabase)
            {
                // use the webservice
                if ((webService != null) && (webService.WebServiceToken != null))
                {
                    webService.Errors.Clear();
                    webService.WebrequestContext = WebRequestContext;

                    // The service fills the passed-in set by configuration name. Only the name of
                    // the configuration is sent, not the whole configuration.
                    result = webService.LookUpRetrieveSet(config.Name, filters, datasetSilverLookUpValues);
                    errors.AddRange(webService.Errors);
                }
                else
                    errors.Add(new Error("AccessControllerFacade.LookUpRetrieveSet: Can not retrieve lookup dataset for '" + config.Name + "'"));
            }
            else
            {
                // Locally, the lookup data is read directly. This facade is passed as the last
                // argument.
                SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(securityProperties, null, null, this);

                // RETRIEVE THE DATASET
                datasetSilverLookUpValues = lookUpDataObject.RetrieveDataSet(config, filters);
                // Errors from the lookup object are added to this facade's errors. The returned
                // set is used even if errors occurred.
                errors.AddRange(lookUpDataObject.Errors);
            }

            return datasetSilverLookUpValues;
        }
        #endregion
        #region Controllers

        /// <summary>
        /// Gets the silver solution controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverSolutionController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTION);
        }

        /// <summary>
        /// Gets the silver user controller.
        /// </summary>
        /// <returns></returns>
        public SilverBusinessController GetSilverUserController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USER);
        }

        /// <summary>
        /// Gets the silver user controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserController(SilverSolutionConfiguration solutionConfig)
        {
            // The solution-specific user controller comes straight from the cache and gets no
            // privileged action added here.
            return accessControllerCache.GetSilverUserController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USER, applicationDocument, solutionConfig, securityProperties);
        }

        /// <summary>
        /// Gets the silver basic user controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverBasicUserController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_BASICUSER);
        }

        /// <summary>
        /// Gets the silver internal user controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverInternalUserController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_INTERNALUSER);
        }

        /// <summary>
        /// Gets the silver external user controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverExternalUserController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_EXTERNALUSER);
        }

        /// <summary>
        /// Gets the silver access controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverAccessController(SilverSolutionConfiguration solutionConfig)
        {
            return GetSilverController(
                AccessControllerFacadeConstants.CONFIGURATIONNAME_ACCESSCONTROLLER,
                solutionConfig);
        }

        /// <summary>
        /// Gets the silver access controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverAccessController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_ACCESSCONTROLLER);
        }

        /// <summary>
        /// Gets the silver access controller check.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverAccessControllerCheck()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_ACCESSCONTROLLERCHECK);
        }

        /// <summary>
        /// Gets the silver preference controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverPreferenceController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_PREFERENCE);
        }

        /// <summary>
        /// Gets the silver user preference controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserPreferenceController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USERPREFERENCE);
        }

        /// <summary>
        /// Gets the silver role controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverRoleLinksController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_ROLELINK);
        }

        /// <summary>
        /// Gets the silver UserLog controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserLogController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USERLOG);
        }

        /// <summary>
        /// Gets the silver page controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverPageLogController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_PAGELOG);
        }

        /// <summary>
        /// Gets the silver webservice controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverWebserviceLogController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_WEBSERVICELOG);
        }

        /// <summary>
        /// Gets the silver template controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverTemplateController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATE);
        }

        /// <summary>
        /// Gets the silver UserAccessToken controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserAccessTokenController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USERACCESSTOKEN);
        }

        /// <summary>
        /// Gets the silver SolutionBackup controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverSolutionBackupController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONBACKUP);
        }

        /// <summary>
        /// Gets the silver SolutionPartner controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverSolutionPartnerController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONPARTNER);
        }

        /// <summary>
        /// Gets the silver SolutionTransfer controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverSolutionTransferController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONTRANSFER);
        }

        /// <summary>
        /// Gets the silver usertype controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserTypeController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USERTYPE);
        }

        /// <summary>
        /// Gets the silver usergroup controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserGroupController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USERGROUP);
        }

        /// <summary>
        /// Gets the silver userlevel controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverUserLevelController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USERLEVEL);
        }

        /// <summary>
        /// Gets the silver messagetype controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverMessageTypeController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGETYPE);
        }

        /// <summary>
        /// Gets the silver message controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverMessageController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGE);
        }

        /// <summary>
        /// Gets the silver message recipient controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverMessageRecipientController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGERECIPIENT);
        }

        /// <summary>
        /// Gets the silver message notification controller.
        /// </summary>
        /// <returns></returns>
        private SilverBusinessController GetSilverMessageNotificationController()
        {
            return GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGENOTIFICATION);
        }

        /// <summary>
        /// Gets the silver controller.
        /// </summary>
        /// <param name="controllerName">Name of the controller.</param>
        /// <returns></returns>
        public SilverBusinessController GetSilverController(string controllerName)
        {
            // The privileged action is keyed on the base configuration name rather than the
            // entity's own name. A generic type created from a base carries its own configuration,
            // and only the base one is granted here.
            SilverBusinessController controller = accessControllerCache.GetSilverController(controllerName, applicationDocument, securityProperties);

            // Set base privileged action
            // base because when generic type is created this has it's own configuration and privilegedactions if exist should be deleted 
            string baseConfigurationName = controller.MainBusinessEntity.Configuration.Base.Name;

            // Create random part of privileged key, and calculate key based on entityName, privilegedAction, hidden random number, and SilverCentral
            string randomString = Guid.NewGuid().ToString().Substring(0, 4);
            // The key hashes four random characters together with the base configuration name and
            // the fixed "|Allow|SilverCentral" suffix. The random characters are then hidden
            // inside the hash, so the receiving side can rebuild the same input and check it.
            string privilegedKey = Silver.Security.SecurityUtils.HashCode(randomString + baseConfigurationName + "|Allow|SilverCentral");
            // insert random hidden code in privileged key
            privilegedKey = privilegedKey.Insert(5, randomString.Substring(0, 2));
            privilegedKey = privilegedKey.Insert(privilegedKey.Length - 5, randomString.Substring(2, 2));

            // Create privileged action for the base configuration
            controller.PrivilegedActions.Add(new PrivilegedActionSecurity(baseConfigurationName, "BusinessEntitySecurity:Allow", "AccessControllerFacade", privilegedKey, "SilverCentral"));

            return controller;
        }

        /// <summary>
        /// Gets the silver controller.
        /// </summary>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="solutionConfig">The solution config.</param>
        /// <returns></returns>
        private SilverBusinessController GetSilverController(string controllerName, SilverSolutionConfiguration solutionConfig)
        {
            // Unlike the single-argument overload, this returns the cached controller without
            // adding a privileged action.
            return accessControllerCache.GetSilverController(controllerName, applicationDocument, solutionConfig, securityProperties);
        }
        #endregion
        #region Privileged actions
        /// <summary>
        /// An empty solution name falls back to SOLUTIONNAME_SILVERCENTRAL, so the same name goes
        /// into both the hash and the action. Changing either one alone would make the key fail to
        /// match.
        /// </summary>
        private PrivilegedActionSecurity CreatePrivilegedSecurityAction(string businessEntityName, string solutionName)
        {
            if (solutionName == "") solutionName = SOLUTIONNAME_SILVERCENTRAL;

            string randomString = Guid.NewGuid().ToString().Substring(0, 4);
            // Uses the same layout as GetSilverController: four random characters plus the entity
            // name, then "|Allow|" and the solution name. The random characters are then spliced
            // in at index 5 and at length minus 5.
            string privilegedKey = Silver.Security.SecurityUtils.HashCode(randomString + businessEntityName + "|Allow|" + solutionName);
            // insert random hidden code in privileged key
            privilegedKey = privilegedKey.Insert(5, randomString.Substring(0, 2));
            privilegedKey = privilegedKey.Insert(privilegedKey.Length - 5, randomString.Substring(2, 2));

            return new PrivilegedActionSecurity(businessEntityName, "BusinessEntitySecurity:Allow", "AccessControllerFacade", privilegedKey, solutionName);
        }
        /// <summary>
        /// Lists are signed with the base entity configuration's name and solution. Single entities
        /// below are signed with their own configuration.
        /// </summary>
        private void SetPrivilegedAction(SilverBusinessEntityList sbel)
        {
            sbel.PrivilegedActions.Add(
                CreatePrivilegedSecurityAction(sbel.Configuration.EntityConfiguration.Base.Name, sbel.Configuration.EntityConfiguration.Base.SolutionName));
        }

        private void SetPrivilegedAction(IBusinessEntity businessEntity)
        {
            businessEntity.PrivilegedActions.Add(
                CreatePrivilegedSecurityAction(businessEntity.Configuration.Name, businessEntity.Configuration.SolutionName));
        }
        #endregion

        #region Properties
        private WebrequestContext WebRequestContext
        {
            get
            {
                // A new context is built and encrypted on every read, so each web service call
                // gets a fresh copy. No encrypted state is shared between calls.
                WebrequestContext requestContext = new WebrequestContext(
                    accessControllerCache.InstanceNumber,
                    accessControllerCache.InstanceKey);
                // The encryption key is one hash round over the upper-cased instance ID.
                // Upper-casing makes the key the same whatever case the ID is stored in.
                IEncryptor encryptor = new Encryptor(GenerateKey(accessControllerCache.InstanceID.ToUpper(), 1));
                requestContext.Encrypt(encryptor);
                return requestContext;
            }
        }

        /// <summary>
        /// Gets the instance ID.
        /// </summary>
        /// <value>The instance ID.</value>
        private Guid? InstanceID
        {
            get
            {
                // A found ID is cached in instanceID. A failed lookup leaves it null, so every
                // later read tries all the sources again.
                if (!instanceID.HasValue)
                {
                    // instanceID already requested once from accesscontacheroller
                    if (accessControllerCache != null && accessControllerCache.InstanceID != null)
                    {
                        Guid hostID;
                        if (Guid.TryParse(accessControllerCache.InstanceID, out hostID))
                            instanceID = hostID;
                    }

                    // take instanceID from applicationDocument
                    if (!instanceID.HasValue && applicationDocument != null)
                    {
                        Guid hostID;
                        XmlNode appNode = applicationDocument.SelectSingleNode("SilverApplication");
                        if ((appNode != null) && (appNode.Attributes["instanceID"] != null))
                        {
                            // A value that parses directly as a GUID is taken as-is. Anything else
                            // is treated as encrypted text.
                            if (Guid.TryParse(appNode.Attributes["instanceID"].Value, out hostID))
                                instanceID = hostID;
                            else
                            {
                                try
                                {
                                    // decrypt the instanceID
                                    string key = "INSTANCE_ID_KEY_PLACEHOLDER";
                                    IDecryptor decryptor = new Decryptor(GenerateKey(key, 1));
                                    if (Guid.TryParse(decryptor.Decrypt(appNode.Attributes["instanceID"].Value), out hostID))
                                        instanceID = hostID;
                                }
                                catch (Exception ex)
                                {
                                    // A decryption failure is recorded as an error rather than
                                    // thrown, and the property then returns null.
                                    errors.Add(new Error("SilverApplication.DecryptApplication(), message = " + ex.Message));
                                }
                            }
                        }
                    }
                }

                return instanceID;
            }
        }

        /// <summary>
        /// Gets or sets the silver action result.
        /// </summary>
        /// <value>The silver action result.</value>
        public SilverActionResult ActionResult
        {
            get;
            set;
        }

        /// <summary>
        /// Generates the key.
        /// </summary>
        /// <param name="seed">The seed.</param>
        /// <param name="iterations">The iterations.</param>
        /// <returns></returns>
        private string GenerateKey(string seed, int iterations)
        {
            string key = "";
            // An empty seed returns an empty key without hashing. With zero iterations, the seed
            // itself is returned unchanged.
            if (seed.Length > 0)
            {
                key = seed;
                // Each iteration hashes the previous result. Two iterations would give
                // HashCode(HashCode(seed)).
                for (int i = 0; i < iterations; i++)
                    key = SecurityUtils.HashCode(key);
            }

            return key;
        }
        #endregion
        #endregion

        #region Helper

        /// <summary>
        /// Logs the text.
        /// </summary>
        /// <param name="text">The text.</param>
        private void LogDebugText(string text)
        {
            // Logging silently does nothing when no root directory is set or it does not exist.
            if (rootDirectory != null && Directory.Exists(rootDirectory))
            {
                string logFile = Path.Combine(rootDirectory, "AccessControllerFacade.txt");

                // Appends to an existing log file, otherwise creates it. Each call writes one line
                // and closes the file again.
                if (File.Exists(logFile))
                {
                    using (StreamWriter streamWriter = File.AppendText(logFile))
                    {
                        streamWriter.WriteLine(text);
                    }
                }
                else
                {
                    using (StreamWriter streamWriter = File.CreateText(logFile))
                    {
                        streamWriter.WriteLine(text);
                    }
                }
            }
        }
        #endregion
    }
}
