/*
 * Exposes the business controller's state and builds its object graph from configuration. Setting
 * Configuration creates the extended methods, the translations connection, the main list, one
 * business object per configured domain and the business entities, and gives the business objects
 * to each entity and linked list. Later setters for session security properties, the settings
 * document, the solution configuration, the user session proxy and the token provider push their
 * value only into entities or business objects that already exist, so Configuration has to be set
 * before them. Setup problems are appended to the errors collection rather than thrown. The rest
 * provides translation lookups, show-in-service filtering through value evaluators, debug messages
 * and CRUD logging.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Data.OleDb;
using System.Security.Claims;
using HtmlAgilityPack;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Core.Interfaces;
using Silver.Models;
using Silver.Models.UMS;
using Silver.Rules.Interfaces;
using Silver.WebServices;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : IRuleBusinessController, IControllerMethods
    {
        #region Properties

        /// <summary>
        /// Setting this rebuilds most of the controller from the given configuration. A null value
        /// is stored and recorded as an error, and the setter returns at once, so extended methods,
        /// business objects and entities from an earlier configuration stay in place.
        /// </summary>
        [XmlIgnore]
        public BusinessControllerConfiguration Configuration
        {
            get { return this.configuration; }
            set
            {
                this.configuration = value;

                if (this.configuration == null)
                {
                    errors.Add(new Error("Configuration null reference in BusinessControllerConfiguration"));
                    return;
                }

                //ExtendedMethods
                this.methods = new BusinessControllerExtendedMethods();

                // Each configured extended method is wrapped in a runtime extended method. A null
                // list leaves the freshly created collection empty.
                if (this.configuration.ExtendedMethods != null)
                {
                    foreach (Silver.Configuration.BusinessControllerExtendedMethod bcem in this.configuration.ExtendedMethods)
                    {
                        BusinessControllerExtendedMethod extendedMethod = new BusinessControllerExtendedMethod();
                        extendedMethod.Configuration = bcem;
                        this.methods.Add(extendedMethod);
                    }
                }

                //Silver Translations
                if (this.configuration.SilverTranslationsConnectionString != null)
                {
                    try
                    {
                        // Only the connection object is created here; it is opened and closed per
                        // query by the database-backed GetTranslation overload. A constructor
                        // failure is recorded and setup carries on without a translations
                        // connection.
                        this.silverTranslationsOleDBConnection = new OleDbConnection(this.configuration.SilverTranslationsConnectionString);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Error("Error initializing Translations database" + ex.Message));
                    }
                }

                // One try block covers the remaining steps, so the first exception ends setup and
                // is recorded. Entities and business objects added before the failure are kept.
                try
                {
                    //BusinessController
                    this.name = this.configuration.Name;
                    // A new entity collection replaces any earlier one, so entities from a
                    // previous configuration are dropped.
                    this.businessEntities = new SilverBusinessEntities();

                    //BusinessObjects
                    this.businessObjects = new SilverBusinessObjects();

                    // MainList
                    this.MainList = this.InstantiateSilverBusinessEntityList(this.configuration.MainListConfiguration);

                    // The domain string decides which business object type is created for each
                    // configured entry.
                    foreach (BusinessObjectConfiguration boc in this.Configuration.BusinessObjects)
                    {
                        switch (boc.Domain)
                        {
                            // The configuration used is the first entry in the list with the same
                            // name and domain, which can be this entry itself or an earlier one
                            // with the same values.
                            case "ESERepository":
                                {
                                    //Find a referential business object
                                    List<BusinessObjectConfiguration> overrideBusinessObjects = this.configuration.BusinessObjects.FindAll(p => p.Name == boc.Name);

                                    SilverESERepositoryBusinessObject businessObject = null;

                                    if (overrideBusinessObjects.Count > 0)
                                    {
                                        BusinessObjectConfiguration existingBoc = overrideBusinessObjects.Find(p => p.Domain == boc.Domain);
                                        if (existingBoc != null)
                                        {
                                            businessObject = new SilverESERepositoryBusinessObject(existingBoc);
                                        }
                                    }

                                    if (businessObject != null)
                                    {
                                        businessObjects.Add(businessObject);
                                    }
                                    else
                                    {
                                        errors.Add(new Error("Referenced BusinessObject configuration missing [" + boc.Name + "] in ESERepository"));
                                    }
                                    break;
                                }
                            case "ESCRepository":
                                {
                                    //Find a referential business object
                                    List<BusinessObjectConfiguration> overrideBusinessObjects = this.configuration.BusinessObjects.FindAll(p => p.Name == boc.Name);

                                    SilverESCRepositoryBusinessObject businessObject = null;

                                    if (overrideBusinessObjects.Count > 0)
                                    {
                                        BusinessObjectConfiguration existingBoc = overrideBusinessObjects.Find(p => p.Domain == boc.Domain);
                                        if (existingBoc != null)
                                        {
                                            businessObject = new SilverESCRepositoryBusinessObject(existingBoc);
                                        }
                                    }
                                    if (businessObject != null)
                                    {
                                        businessObjects.Add(businessObject);
                                    }
                                    else
                                    {
                                        errors.Add(new Error("Referenced BusinessObject configuration missing [" + boc.Name + "] in [ESCRepository]"));
                                    }
                                    break;
                                }
                            // Panoramio entries are accepted but create no business object and
                            // record no error.
                            case "Panoramio":
                                {
                                    break;
                                }
                            case "OData":
                                {
                                    // The cache controller, a token provider from the
                                    // UserAccessTokenProvider getter and the access controller
                                    // facade are passed with the values they have right now. Set
                                    // them before Configuration if these objects need them at
                                    // construction.
                                    businessObjects.Add(new SilverODataBusinessObject(boc, this.dataObjectCacheController, this.UserAccessTokenProvider, accessControllerFacade));

                                    break;
                                }
                            case "OleDB":
                                {
                                    businessObjects.Add(new SilverOleDBBusinessObject(boc, this.dataObjectCacheController, this.UserAccessTokenProvider));

                                    break;
                                }
                            // An unknown domain is only recorded, and the loop goes on with the
                            // next entry.
                            default:
                                {
                                    errors.Add(new Error("Invalid domain [" + boc.Domain + "] specified for BusinessObject"));
                                    break;
                                }
                        }
                    }

                    // Entities
                    int index = 0;
                    // Only mappings whose entity configuration has a Base become entities, and
                    // Index counts only those. For example, mappings A (with Base), B (without)
                    // and C (with Base) give A index 0 and C index 1, which matches their
                    // positions in BusinessEntities.
                    foreach (SilverBusinessEntityConfigurationMapping sbecm in this.configuration.Entities)
                    {
                        if (sbecm.SilverBusinessEntityConfiguration.Base != null)
                        {
                            SilverBusinessEntity silverBusinessEntity = InstantiateSilverBusinessEntity(sbecm);

                            silverBusinessEntity.Index = index;

                            this.BusinessEntities.Add(silverBusinessEntity);

                            index += 1;
                        }
                    }

                    // Every entity, and the base of each of its linked lists, is given the
                    // business objects collection built above.
                    foreach (SilverBusinessEntity sbe in this.BusinessEntities)
                    {
                        sbe.BusinessObjects = businessObjects;
                        
                        foreach (SilverBusinessEntityList sbel in sbe.LinkedLists)
                        {
                           sbel.Base.BusinessObjects = businessObjects;

                        }

                    }
                }
                catch (Exception ex)
                {
                    errors.Add(new Error("Error adding BusinessEntityConfiguration to BusinessController's entityList: " + ex.Message));
                    return;
                }
            }
        }

        /// <summary>
        /// Propery serialization wrapper
        /// </summary>
        IRuleBusinessControllerConfiguration IRuleBusinessController.Configuration
        {
            get { return this.Configuration; }
        }

        /// <summary>
        /// Setup and runtime problems are appended here, and no code in this file clears the list.
        /// </summary>
        public Errors Errors
        {
            get { return errors; }
        }

        [XmlIgnore]
        public SilverBusinessObjects BusinessObjects
        {
            get
            {
                return businessObjects;
            }
            set
            {
                businessObjects = value;
            }
        }

        /// <summary>
        /// Propery serialization wrapper
        /// </summary>
        IRuleBusinessObjects IRuleBusinessController.BusinessObjects
        {
            get { return this.BusinessObjects; }
        }

        /// <summary>
        /// Returns the first entity flagged BehaviourIsMain, or null when there is none or no
        /// entity collection exists.
        /// </summary>
        [XmlIgnore]
        public SilverBusinessEntity MainBusinessEntity
        {
            get
            {
                if (this.BusinessEntities != null)
                {
                    return this.BusinessEntities.Find(p => p.BehaviourIsMain);
                }
                return null;
            }
            // The setter replaces the entity at the main entity's position. If no entity is main,
            // the value is dropped. The new value is not checked for the main flag, so a later get
            // can return another entity or null.
            set
            {
                if (this.BusinessEntities != null)
                {
                    int mainIndex = this.BusinessEntities.FindIndex(p => p.BehaviourIsMain);
                    if (mainIndex >= 0) this.BusinessEntities[mainIndex] = value;
                }
            }
        }

        /// <summary>
        /// Propery serialization wrapper
        /// </summary>
        IRuleSilverBusinessEntity IRuleBusinessController.MainBusinessEntity
        {
            get { return this.MainBusinessEntity; }
        }

        [XmlIgnore]
        public SilverBusinessEntities BusinessEntities
        {
            get
            {
                return businessEntities;
            }
            set
            {
                businessEntities = value;
            }
        }

        /// <summary>
        /// Returns the first entity whose configuration name matches, or null when none matches.
        /// BusinessEntities must exist, which the Configuration setter ensures.
        /// </summary>
        public SilverBusinessEntity GetBusinessEntityByName(string silverBusinessEntityName)
        {
            return this.BusinessEntities.Find(p => p.Configuration.Name == silverBusinessEntityName);
        }

        /// <summary>
        /// The setter accepts the name of an entity, or the entity-configuration name of any
        /// entity's linked list. Any other value falls back to the main entity's name, so an
        /// unknown name such as "X" becomes the main entity's name. That fallback needs a main
        /// entity to exist.
        /// </summary>
        public string SelectedBusinessEntity
        {
            get
            {
                return selectedBusinessEntity;
            }
            set
            {
                if (this.BusinessEntities.Exists(p => p.Configuration.Name == value)) // it can be the main..
                {
                    this.selectedBusinessEntity = value;
                }
                else if (this.BusinessEntities.Exists(be => be.LinkedLists.Exists(ll => ll.EntityConfiguration.Name == value))) // or it can also be a list
                    this.selectedBusinessEntity = value;
                else
                {
                    this.selectedBusinessEntity = this.MainBusinessEntity.Configuration.Name;
                }
            }
        }
        public SilverBusinessEntityList MainList
        {
            get
            {
                return mainList;
            }
            set
            {
                mainList = value;
            }
        }

        /// <summary>
        /// Propery serialization wrapper
        /// </summary>
        IRuleSilverBusinessEntityList IRuleBusinessController.MainList
        {
            get { return this.MainList; }
        }

        public string SelectedTranslationLanguageCode
        {
            get
            {
                return selectedTranslationLanguageCode;
            }
            set
            {
                selectedTranslationLanguageCode = value;
            }
        }

        /// <summary>
        /// Created by the Configuration setter from the translations connection string, and used by
        /// the database-backed GetTranslation overload.
        /// </summary>
        [XmlIgnore]
        public OleDbConnection SilverTranslationsOleDBConnection
        {
            get { return this.silverTranslationsOleDBConnection; }
            set { this.silverTranslationsOleDBConnection = value; }
        }

        [XmlIgnore]
        public ITranslation Translation
        {
            get { return this.translation; }
            set { this.translation = value; }
        }

        /// <summary>
        /// Rebuilt each time a non-null Configuration is set; it has no setter.
        /// </summary>
        public BusinessControllerExtendedMethods ExtendedMethods
        {
            get { return this.methods; }
        }

        /// <summary>
        /// The setter pushes the value into each existing entity's Data and into the base of every
        /// linked list. Entities created later by a new Configuration do not receive it from here.
        /// </summary>
        [XmlIgnore]
        public BusinessEntityProperties SessionSecurityProperties
        {
            get { return this.sessionSecurityProperties; }
            set 
            {
                this.sessionSecurityProperties = value;
                if (this.businessEntities != null)
                {
                    foreach (SilverBusinessEntity sbe in this.businessEntities)
                    {
                        sbe.Data.SessionSecurityProperties = this.sessionSecurityProperties;
                        foreach (SilverBusinessEntityList sbel in sbe.LinkedLists)
                        {
                            sbel.Base.SecurityProperties = this.sessionSecurityProperties;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Propery serialization wrapper
        /// </summary>
        List<IRuleBusinessEntityProperty> IRuleBusinessController.SessionSecurityProperties
        {
            // Returns null when no session security properties are set. The setter converts the
            // rule properties and goes through the public setter, so the propagation to entities
            // still happens.
            get 
            {
                if (this.SessionSecurityProperties != null)
                    return this.SessionSecurityProperties.GetRuleProperties();
                return null;
            }
            set 
            {
                this.SessionSecurityProperties = BusinessEntityProperties.GetProperties(value);
            }
        }

        [XmlIgnore]
        public AccessControllerNewFacade AccessControllerFacade
        {
            get { return this.accessControllerFacade; }
            set { this.accessControllerFacade = value; }
        }

        /// <summary>
        /// Only each entity's Data receives the document. Linked lists are not updated here.
        /// </summary>
        [XmlIgnore]
        public XmlDocument SettingsDocument
        {
            get { return this.settingsDocument; }
            set 
            {
                this.settingsDocument = value;
                if (this.businessEntities != null)
                {
                    foreach (SilverBusinessEntity sbe in this.businessEntities)
                    {
                        sbe.Data.SettingsDocument = this.settingsDocument;
                    }
                }
            }
        }

        public ConfigurationStore ConfigurationStore
        {
            get { return this.configurationStore; }
            set { this.configurationStore = value; }
        }

        public List<SilverBusinessControllerMessage> DebugMessages
        {
            get { return this.debugMessages; }
        }

        /// <summary>
        /// Only the main entity's Data receives the solution configuration. If there is no main
        /// entity or it has no Data, the value is only stored.
        /// </summary>
        [XmlIgnore]
        public SilverSolutionConfiguration SolutionConfiguration
        {
            get
            {
                return this.solutionConfiguration;
            }
            set
            {
                this.solutionConfiguration = value;

                if (this.MainBusinessEntity != null)
                {
                    if (this.MainBusinessEntity.Data != null)
                    {
                        this.MainBusinessEntity.Data.SolutionConfiguration = this.solutionConfiguration;
                    }
                }
            }
        }

        [XmlIgnore]
        public SilverBusinessControllerFactory BusinessControllerFactory
        {
            get { return this.businessControllerFactory; }
            set { this.businessControllerFactory = value; }
        }

        public Errors TriggerErrors
        {
            get { return this.triggerErrors; }
            set { this.triggerErrors = value; }
        }

        public Errors TriggerNotifications
        {
            get { return this.triggerNotifications; }
            set { this.triggerNotifications = value; }
        }

        public string ApplicationPath
        {
            get { return this.applicationPath; }
            set { this.applicationPath = value; }
        }

        /// <summary>
        /// Write-only. GetTranslation reads this cache, and while it is null every term is returned
        /// unchanged.
        /// </summary>
        [XmlIgnore]
        public SilverTranslationsCache TranslationCache
        {
            set { this.translationCache = value; }
        }

        [XmlIgnore]
        public SilverBasementCallCache BasementCallCache
        {
            get { return this.basementCallCache; }
            set { this.basementCallCache = value; }
        }

        [XmlIgnore]
        public SilverDataObjectCacheController DataObjectCacheController
        {
            get { return this.dataObjectCacheController; }
            set { this.dataObjectCacheController = value; }
        }

        /// <summary>
        /// After the proxy is stored, each business object gets a new provider from the
        /// UserAccessTokenProvider getter, which now wraps the proxy.
        /// </summary>
        [XmlIgnore]
        public ISilverUserSessionProxy UserSessionProxy
        {
            get { return this.userSessionProxy; }
            set 
            { 
                this.userSessionProxy = value;

                if (this.businessObjects != null)
                {
                    foreach (ISilverBusinessObject bo in this.businessObjects)
                    {
                        bo.UserAccessTokenProvider = UserAccessTokenProvider;
                    }
                }

            }
        }

        /// <summary>
        /// The getter builds a new ODataProfileTokenProvider on each call, so the value read back
        /// is never the instance assigned. It needs Configuration, because it uses SolutionName.
        /// </summary>
        [XmlIgnore]
        public IUserAccessTokenProvider UserAccessTokenProvider
        {
            get
            {
                // The session proxy takes precedence. If both a proxy and a provider are set, the
                // proxy is wrapped and the stored provider is ignored.
                var tokenProvider = this.userSessionProxy != null ? this.userSessionProxy : this.userAccessTokenProvider;
                return new ODataProfileTokenProvider(this.SolutionName, tokenProvider);
            }
            set 
            { 
                // The stored provider only takes effect while no session proxy is set. Each
                // business object is then refreshed with a newly wrapped provider.
                this.userAccessTokenProvider = value;

                if (this.businessObjects != null)
                {
                    foreach (ISilverBusinessObject bo in this.businessObjects)
                    {
                        bo.UserAccessTokenProvider = UserAccessTokenProvider;
                    }
                }
            }
        }

        [XmlIgnore]
        public PrivilegedActions PrivilegedActions
        {
            get { return privilegedActions; }
            set { privilegedActions = value; }
        }

        public string SolutionName
        {
            // Reads through Configuration and its SolutionSettings, so both must be set.
            get { return this.Configuration.SolutionSettings.SolutionName; }
        }

        public string InstanceSolutionName
        {
            // Falls back to SolutionName when the instance name is null or empty. For example,
            // setting "" makes the getter return SolutionName.
            get { return (instanceSolutionName != null && 0 < instanceSolutionName.Length) ? instanceSolutionName : this.SolutionName; }
            set { instanceSolutionName = value; }
        }

        public int RetrievePer
        {
            get { return this.retrievePer; }
            set { this.retrievePer = value; }
        }

        #endregion //Properties
        #region Methods

        public string BusinessEntityListName { get; set; }

        /// <summary>
        /// Numbers are one-based and follow the list size, so the first message gets 1 and the
        /// third gets 3.
        /// </summary>
        public void AddDebugMessage(string message, string category)
        {
            var debugMessage = new SilverBusinessControllerMessage();
            debugMessage.Message = message;
            debugMessage.Category = category;
            debugMessage.Number = this.debugMessages.Count + 1;
            this.debugMessages.Add(debugMessage);
        }

        /// <summary>
        /// Applies only to the five user configuration names. The entity must have a property
        /// mapped to the users-solution column, because the result of Find is used directly. The
        /// raw instanceSolutionName field is written, without the SolutionName fallback of the
        /// InstanceSolutionName property.
        /// </summary>
        private void InjectFakeCondition(SilverBusinessEntity searchEntity) 
        {
            // Support faking of a condition on the instance of the entity in the list/search
            // so when creating your search screen(list) you decide what type of user it should be
            if (searchEntity.Configuration.Name == AccessControllerFacadeConstants.CONFIGURATIONNAME_INTERNALUSER ||
                searchEntity.Configuration.Name == AccessControllerFacadeConstants.CONFIGURATIONNAME_EXTERNALUSER ||
                searchEntity.Configuration.Name == AccessControllerFacadeConstants.CONFIGURATIONNAME_CONSUMERUSER ||
                searchEntity.Configuration.Name == AccessControllerFacadeConstants.CONFIGURATIONNAME_BASICUSER || 
                searchEntity.Configuration.Name == AccessControllerFacadeConstants.CONFIGURATIONNAME_USER)
            {
                searchEntity.Data.Properties.Find(p =>
                    p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value =
                    this.instanceSolutionName;
            }
        }

        /// <summary>
        /// Counts only properties that have an input control. It returns false when every such
        /// property is read-only or a primary key, and also when none has an input control (0
        /// equals 0). Example: three controls, one primary key and two read-only gives false;
        /// making one editable gives true.
        /// </summary>
        private bool CheckIfUpdateNeeded(IBaseEntity entity)
        {
            bool ret = true;

            int allColumns = 0;
            int disabledColumns = 0;

            foreach (BaseEntityProperty bep in entity.Properties)
            {
                if (bep.Mapping.InputControl != null)
                {
                    allColumns++;

                    if (bep.Mapping.InputControl.ReadOnly || bep.Mapping.PrimaryKey)
                    {
                        disabledColumns++;
                    }
                }
            }

            if (allColumns == disabledColumns) ret = false;

            return ret;
        }

        /// <summary>
        /// Does nothing when the translations database setting is blank. Otherwise it overwrites UI
        /// names and labels in place in the configuration objects, so the English text is replaced
        /// by whatever GetTranslation returns.
        /// </summary>
        public void SetSilverTranslations()
        {
            if (configuration.SilverTranslationsDatabase.Trim().Length == 0)
            {
                return;
            }

            // BusinessController
            this.Configuration.UiName = GetTranslation(this.Configuration.UiName);
            this.Configuration.MainListConfiguration.UiName = GetTranslation(this.Configuration.MainListConfiguration.UiName);

            foreach(Silver.Configuration.BusinessControllerExtendedMethod bcem in this.Configuration.ExtendedMethods)
            {
                bcem.UiName = GetTranslation(bcem.UiName);
            }

            foreach (SilverBusinessEntity sbe in this.BusinessEntities)
            {
                foreach (BusinessEntityProperty bep in sbe.Data.Properties)
                {
                    // Each property label is translated first and then copied onto the base label
                    // control, so both show the same text.
                    bep.Mapping.Label.LabelText = GetTranslation(bep.Mapping.Label.LabelText);
                    bep.Mapping.Base.LabelControl.LabelText = bep.Mapping.Label.LabelText;
                }

                sbe.Configuration.UiName = GetTranslation(sbe.Configuration.UiName);

                if (sbe.Configuration.MatrixLists != null)
                {
                    foreach (SilverBusinessEntityMatrixList matrixList in sbe.Configuration.MatrixLists)
                    {
                        matrixList.UiName = GetTranslation(matrixList.UiName);
                    }
                }

                sbe.Data.Configuration.UiName = GetTranslation(sbe.Data.Configuration.UiName);

                foreach (BusinessEntityMethod bem in sbe.Data.Configuration.Methods)
                {
                    bem.UiName = GetTranslation(bem.UiName);
                }


                foreach (SilverCopyAction sca in sbe.Configuration.CopyActions)
                {
                    sca.UiName = GetTranslation(sca.UiName);
                }

                foreach (SilverBusinessEntityList linkedList in sbe.LinkedLists)
                {
                    linkedList.Configuration.UiName = GetTranslation(linkedList.Configuration.UiName);

                    foreach (SilverCopyAction sca in linkedList.Configuration.CopyActions)
                    {
                        sca.UiName = GetTranslation(sca.UiName);
                    }
                }
            }

        }

        public string GetTranslation(string englishTerm)
        {
            // Null or blank terms are returned unchanged and no provider is created for them, as
            // are all terms of a controller without a translations cache (a central controller).
            if (englishTerm == null || this.translationCache == null) return englishTerm;
            if (englishTerm.Trim() == "") return englishTerm;

            // The provider is created once, on the first non-blank term, using the language code
            // and configuration store current at that moment. Changing
            // SelectedTranslationLanguageCode later has no effect unless Translation is reset to
            // null.
            if (this.translation == null) translation = new TranslationProvider(this.translationCache, this.selectedTranslationLanguageCode, this.configurationStore);

            return this.translation.GetTranslation(englishTerm, false, false);
        }

        /// <summary>
        /// Looks up one term by id in the translations database. It returns the default when the
        /// connection string is blank, and also when zero or more than one row match.
        /// </summary>
        public string GetTranslation(string languageID, int termID, string defaultValue)
        {
            if (configuration.SilverTranslationsConnectionString.Trim().Length == 0)
            {
                return defaultValue;
            }

            string sql = "/* Hidden */ " +
                "SELECT DefaultLabel, CustomLabel FROM Terms WHERE LanguageCode = ? AND TermID = " + termID.ToString();

            OleDbCommand cmd = new OleDbCommand(sql, this.silverTranslationsOleDBConnection);
            // The language code is bound as a parameter, with null sent as an empty string. The
            // term id is an int, so only digits are added to the SQL text.
            cmd.Parameters.AddWithValue("@LanguageCode", languageID ?? "");
            this.silverTranslationsOleDBConnection.Open();
            System.Data.DataSet ds = new System.Data.DataSet();
            System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(cmd);
            // The connection is closed in finally, so a failing Fill still releases it before the
            // exception propagates.
            try
            {
                da.Fill(ds);
            }
            finally
            {
                this.silverTranslationsOleDBConnection.Close();
            }

            // With exactly one row, CustomLabel is returned as a string. A DBNull value converts
            // to an empty string, not to the default.
            if (ds.Tables[0].Rows.Count == 1)
            {
                return ds.Tables[0].Rows[0]["CustomLabel"].ToString();
            }

            return defaultValue;
        }

        /// <summary>
        /// Looks for a business object matching both name and domain. Because the loop does not
        /// stop, the last match wins when several match. The result is null when none matches or no
        /// collection exists.
        /// </summary>
        protected ISilverBusinessObject GetBusinessObject(string name, string domain)
        {
            ISilverBusinessObject silverBusinessObject = null;

            if (this.businessObjects != null)
            {
                foreach (ISilverBusinessObject bo in this.businessObjects)
                {
                    if (bo.Name == name && bo.Configuration.Domain == domain)
                    {
                        silverBusinessObject = bo;
                    }
                }
            }

            return silverBusinessObject;
        }

        #region Misc

        /// <summary>
        /// Appends every error in order, without checking for duplicates.
        /// </summary>
        private void CopySilverErrorLists(Errors listFrom, Errors listTo)
        {
            foreach (Error e in listFrom)
            {
                listTo.Add(e);
            }
        }

        /// <summary>
        /// Serializes the object with XmlSerializer into memory, decodes the bytes as UTF-8 and
        /// parses them. The parent node's content is then replaced by the children of the
        /// serialized root element, so the root element and its attributes are not carried over.
        /// </summary>
        private void SerializeToXmlNode(Object theObject, string elementName, XmlNode parentNode)
        {
            XmlDocument document = new XmlDocument();
            XmlSerializer serializer = new XmlSerializer(theObject.GetType());
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, theObject);
            Byte[] buffer = stream.ToArray();
            UTF8Encoding encoding = new UTF8Encoding();
            string xml = encoding.GetString(buffer);
            document.LoadXml(xml);
            parentNode.InnerXml = document.DocumentElement.InnerXml;
        }

        #endregion

        #region ExtendedMethods

        /// <summary>
        /// Builds one evaluator context from the list's base domain and identifier and uses it for
        /// every mapping. The result keeps the passing mappings in their original order. The raw
        /// token provider field is passed, not the proxy-aware UserAccessTokenProvider wrapper.
        /// </summary>
        private BusinessEntityPropertyMappings ShowInServicePropertyMappings(SilverBusinessEntityList sbel)
        {
            BusinessEntityPropertyMappings ret = new BusinessEntityPropertyMappings();

            ValueEvaluatorContext context = new ValueEvaluatorContext(
                this.settingsDocument, 
                this.SolutionName, 
                sbel.Configuration.Base.Domain, 
                sbel.Configuration.Base.Identifier, 
                this.sessionSecurityProperties, 
                this.userAccessTokenProvider,
                this.dataObjectCacheController);

            foreach (BusinessEntityPropertyMapping propertyMapping in sbel.EntityConfiguration.Base.PropertyMappings)
            {
                if (IsShowInServiceProperty(propertyMapping, context))
                {
                    ret.Add(propertyMapping);
                }       
            }
            
            return ret;
        }

        /// <summary>
        /// Needs a base entity whose Behaviour is "Main"; its domain and identifier set the
        /// evaluation context for all properties, which are returned in order.
        /// </summary>
        private List<BusinessEntityProperty> ShowInServiceProperties(SilverBusinessEntity silverBusinessEntity)
        {
            List<BusinessEntityProperty> ret = new List<BusinessEntityProperty>();

            IBaseEntity baseEntity = silverBusinessEntity.Data.BaseEntities.Find(p => p.Behaviour == "Main");

            ValueEvaluatorContext context = new ValueEvaluatorContext(
                this.settingsDocument,
                this.SolutionName,
                baseEntity.Configuration.BaseEntity.Domain,
                baseEntity.Configuration.BaseEntity.DomainIdentifier, 
                this.sessionSecurityProperties, 
                userAccessTokenProvider,
                this.dataObjectCacheController);

            foreach (BusinessEntityProperty bep in silverBusinessEntity.Data.Properties)
            {
                if (IsShowInServiceProperty(bep.Mapping, context))
                {
                    ret.Add(bep);
                }
            }

            return ret;
        }

        /// <summary>
        /// A mapping without List settings is never shown. An explicitly set ShowInService flag
        /// decides on its own. Otherwise the result is listField &amp;&amp; !hideFromUI, and each
        /// flag may first be replaced by an evaluated value.
        /// </summary>
        private bool IsShowInServiceProperty(BusinessEntityPropertyMapping propertyMapping, ValueEvaluatorContext context)
        {
            ValueEvaluator evaluator;
            bool ret = false;

            if (propertyMapping.List != null)
            {
                if (propertyMapping.List.ShowInServiceSet)
                {
                    ret = propertyMapping.List.ShowInService;
                }
                else
                {
                    bool listField = propertyMapping.List.ListColumnField;
                    bool hideFromUI = propertyMapping.HideFromUI;

                    // Only a false ListColumnField is re-evaluated; true is final. The basement
                    // call is evaluated only when the function evaluation returns false, and its
                    // value is used only when there are no evaluator errors. Example: flag false,
                    // function yields true, HideFromUI false, so the mapping is shown.
                    if (!listField && (propertyMapping.List.ListColumnFieldFunction.Length > 0 || propertyMapping.List.ListColumnFieldBasementCall != null))
                    {
                        evaluator = new ValueEvaluator(context);
                        if (evaluator.EvaluateBasementCall(propertyMapping.List.ListColumnFieldFunction, propertyMapping.List.Domain, propertyMapping.List.Identifier) ||
                            evaluator.EvaluateBasementCall(propertyMapping.List.ListColumnFieldBasementCall, propertyMapping.List.Domain, propertyMapping.List.Identifier))
                        {
                            if (evaluator.Errors.Count == 0)
                                listField = (Boolean)evaluator.Value;
                        }
                    }

                    // The same rule applies to HideFromUI, evaluated against the mapping's own
                    // domain and identifier rather than the list's. A static true hides the
                    // property without any evaluation.
                    if (!hideFromUI && (propertyMapping.HideFromUIFunction.Length > 0 || propertyMapping.HideFromUIBasementCall != null))
                    {
                        evaluator = new ValueEvaluator(context);
                        if (evaluator.EvaluateBasementCall(propertyMapping.HideFromUIFunction, propertyMapping.Domain, propertyMapping.Identifier) ||
                            evaluator.EvaluateBasementCall(propertyMapping.HideFromUIBasementCall, propertyMapping.Domain, propertyMapping.Identifier))
                        {
                            if (evaluator.Errors.Count == 0)
                                hideFromUI = (Boolean)evaluator.Value;
                        }
                    }

                    ret = (listField && !hideFromUI);
                }
            }
            return ret;
        }

        /// <summary>
        /// Logs only when the entity's security settings enable logging and its solution name is
        /// non-empty. Each call creates its own log controller with the current access controller
        /// facade and records the controller's configured name.
        /// </summary>
        private void LogCrudAction(IBusinessEntity businessEntity, string crudAction, string message)
        {
            // check if we trace events
            if (businessEntity.Configuration.Security.UseLog)
            {
                if (businessEntity.Configuration.SolutionName.Length > 0)
                {
                    SilverBusinessEntityAction action = new SilverBusinessEntityAction(businessEntity, this.configuration.Name, crudAction, message);
                    SilverBusinessEntityActionController logController = new SilverBusinessEntityActionController(this.accessControllerFacade);

                    logController.CreateLog(action);
                }
            }
        }


        #endregion

        #endregion Methods
    }
}
