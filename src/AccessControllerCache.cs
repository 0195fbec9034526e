/*
 * Builds and caches business controller configurations from an EssenceCore.xml definition document
 * found under the application directory. The constructor copies web service, database and instance
 * settings from the application configuration. It then loads the first EssenceCore.xml it finds,
 * builds a primary solution configuration and records the name of every BusinessController node in
 * that document. The GetSilverController overloads find a configuration by name in a shared list,
 * or create and add it on first use, and wrap it in a new SilverBusinessController on each call.
 * The GetSilverUserController overloads pass through them for user controller names, and the
 * lookup methods read LookUp nodes from the same loaded document.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;

using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core.Cache;
using Silver.Rules.Interfaces;

namespace Silver.BusinessControllers
{
	/// <summary>
	/// A single instance holds one loaded definition document and a list of controller
	/// configurations to which this class only adds entries.
	/// </summary>
	public class AccessControllerCache : IRuleAccessControllerCache
	{
        #region Fields
        /// <summary>
        /// Application root, with a trailing directory separator added by the constructor when it
        /// is non-empty; every new BusinessControllerConfiguration receives it.
        /// </summary>
        string applicationDirectory = null;
        /// <summary>
        /// Filled from the name attribute of each BusinessController node under the document root;
        /// IsSilverCentralController checks names against this list.
        /// </summary>
        List<string> silverCentralControllers = null;
        SilverSolutionConfiguration primarySolutionConfiguration = null;
        BusinessControllerConfigurations primaryControllerConfigurations = null;
        /// <summary>
        /// Loaded once in the constructor and shared by configuration creation and by both lookup
        /// methods.
        /// </summary>
        System.Xml.XmlDocument docAccessControllers = null;
        bool useSilverCentralWebservice = false;
        string silverCentralWebserviceURL = "";
        string silverCentralWebserviceHost = "";
        bool useSilverCentralDatabase = false;
        string silverCentralDatabaseConnectionString = "";
        string silverCentralDatabaseOleDBType = "";
        string silverCentralDatabaseIdentifier = "";
        string instanceID = "";
        string instanceNumber = "";
        string instanceKey = "";
        #endregion

        #region Ctor
        /// <summary>
        /// The steps run in a fixed order: settings are copied first, then the document is loaded,
        /// and only then are the primary solution and controller names built, because both of those
        /// read from the loaded state. For example, "C:\app" on Windows becomes "C:\app\", while an
        /// empty directory stays empty.
        /// </summary>
        public AccessControllerCache(SilverApplicationConfiguration applicationConfig, string applicationDirectory)
		{
            // Directory
            if(0 < applicationDirectory.Length && !applicationDirectory.EndsWith(Path.DirectorySeparatorChar))
                this.applicationDirectory = applicationDirectory + Path.DirectorySeparatorChar;
            else
                this.applicationDirectory = applicationDirectory;

            // Service
            useSilverCentralWebservice = applicationConfig.UseSilverCentralWebService;
            silverCentralWebserviceURL = applicationConfig.SilverCentralWebserviceURL;
            silverCentralWebserviceHost = applicationConfig.SilverCentralWebserviceHost;

            // Database
            useSilverCentralDatabase = applicationConfig.UseSilverCentralConnectionString;
            silverCentralDatabaseConnectionString = applicationConfig.UserDatabaseConnectionString;
            silverCentralDatabaseOleDBType = applicationConfig.UserDatabaseOleDBType;
            silverCentralDatabaseIdentifier = applicationConfig.UserDatabaseIdentifier;

            instanceID = applicationConfig.InstanceID;
            instanceNumber = applicationConfig.InstanceNumber;
            instanceKey = applicationConfig.InstanceKey;
            
            #region Controller Configuration
            docAccessControllers = new System.Xml.XmlDocument();
            // Candidates are tried in priority order: App_Data first, then the xml subfolder, then
            // the root itself.
            string[] essenceCorePaths = new string[3]{
                System.IO.Path.Combine(this.applicationDirectory, "App_Data", "EssenceCore.xml"),
                System.IO.Path.Combine(applicationDirectory, "xml", "EssenceCore.xml"),
                System.IO.Path.Combine(applicationDirectory, "EssenceCore.xml")
            };
            foreach (string path in essenceCorePaths)
            {
                // The first existing file wins and the break stops the search, so a file in a
                // later location is ignored when an earlier one exists.
                if (System.IO.File.Exists(path))
                {
                    docAccessControllers.Load(path);
                    break;
                }
            }
            // This reads the database settings directly from applicationConfig, not from the
            // fields copied above.
            SynthesizePrimarySolutionConfiguration(applicationConfig, docAccessControllers);
            primaryControllerConfigurations = new BusinessControllerConfigurations();
            silverCentralControllers = new List<string>();
            // The XPath is relative to the document element, so only BusinessController nodes
            // directly inside a BusinessControllers child of the root are counted.
            XmlNodeList controllerNodes = docAccessControllers.DocumentElement.SelectNodes("BusinessControllers/BusinessController");
            foreach (XmlNode controllerNode in controllerNodes)
            {
                silverCentralControllers.Add(controllerNode.Attributes["name"].Value);
            }
            #endregion
        }
        #endregion

        public SilverBusinessController GetSilverUserController(string controllerName, System.Xml.XmlDocument applicationDocument, SilverSolutionConfiguration solutionConfig)
        {
            // Forwards with null security properties to the four-argument overload, which checks
            // the name.
            return this.GetSilverUserController(controllerName, applicationDocument, solutionConfig, null);
        }
        public SilverBusinessController GetSilverUserController(System.Xml.XmlDocument applicationDocument, SilverSolutionConfiguration solutionConfig)
        {
            // Uses the generic user configuration name and goes through the same name check and
            // property clearing as the full overload.
            return this.GetSilverUserController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USER, applicationDocument, solutionConfig, null);
        }
        public SilverBusinessController GetSilverUserController(string userControllerName, System.Xml.XmlDocument applicationDocument, SilverSolutionConfiguration solutionConfig, BusinessEntityProperties securityProps)
        {
            // Only the five user configuration names are accepted; any other name throws before
            // any configuration is created or cached.
            if (
                userControllerName != AccessControllerFacadeConstants.CONFIGURATIONNAME_INTERNALUSER
                && userControllerName != AccessControllerFacadeConstants.CONFIGURATIONNAME_EXTERNALUSER
                && userControllerName != AccessControllerFacadeConstants.CONFIGURATIONNAME_CONSUMERUSER
                && userControllerName != AccessControllerFacadeConstants.CONFIGURATIONNAME_USER
                && userControllerName != AccessControllerFacadeConstants.CONFIGURATIONNAME_BASICUSER
            )
            {
                throw new Exception("Wrong use of GetSIlverUserController method");
            }
            // Uses the caller's solution configuration rather than the primary one.
            SilverBusinessController userController = this.GetSilverController(userControllerName, applicationDocument, solutionConfig, securityProps);
            // comme on prend t'objet directement dans le skin on supprime les éléments génrant des erreurs
            BusinessEntityProperty userControllerProperty = userController.MainBusinessEntity.Data.Properties.Find(
                p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID);
            // The change touches only the property whose mapping PropertyName equals the user
            // controller id column. Lookups are cleared on both its Mapping and its Base.Mapping,
            // and control types are cleared on Mapping only.
            userControllerProperty.Mapping.Input.LookUp = null;
            userControllerProperty.Mapping.Input.ControlType = null;
            userControllerProperty.Mapping.Label.LookUp = null;
            userControllerProperty.Mapping.Label.ControlType = null;
            userControllerProperty.Base.Mapping.LabelControl.LookUp = null;
            userControllerProperty.Base.Mapping.InputControl.LookUp = null;
            return userController;
        }
        public SilverBusinessController GetSilverUserController(XmlDocument applicationDocument)
        {
            // Unlike the other user overloads, this one skips the name check and the property
            // clearing, and it uses the primary solution configuration.
            return this.GetSilverController(AccessControllerFacadeConstants.CONFIGURATIONNAME_USER, applicationDocument, null);
        }
        public SilverBusinessController GetSilverController(string controllerName, XmlDocument applicationDocument, BusinessEntityProperties securityProps)
        {
            // Find-or-create by exact name: the cached configuration keeps the applicationDocument
            // from the first call for this name. Later calls pass their document only to the new
            // SilverBusinessController.
            BusinessControllerConfiguration businessControllerConfiguration = this.primaryControllerConfigurations.Find(p => p.Name == controllerName);
            if (businessControllerConfiguration == null)
            {
                businessControllerConfiguration = new BusinessControllerConfiguration(controllerName, this.applicationDirectory, this.docAccessControllers, string.Empty, applicationDocument, null);
                this.primaryControllerConfigurations.Add(businessControllerConfiguration);
            }
            // Set Instantiate
            return new SilverBusinessController(businessControllerConfiguration, null, applicationDocument, securityProps, this.primarySolutionConfiguration);
        }
        /// <summary>
        /// Shares the configuration cache with the three-argument overload but builds the
        /// controller with the caller's solution configuration instead of the primary one.
        /// </summary>
        public SilverBusinessController GetSilverController(string controllerName, XmlDocument applicationDocument, SilverSolutionConfiguration solutionConfig, BusinessEntityProperties securityProps)
        {
            BusinessControllerConfiguration businessControllerConfiguration = this.primaryControllerConfigurations.Find(p => p.Name == controllerName);
            if (businessControllerConfiguration == null)
            {
                businessControllerConfiguration = new BusinessControllerConfiguration(controllerName, this.applicationDirectory, this.docAccessControllers, string.Empty, applicationDocument, null);
                this.primaryControllerConfigurations.Add(businessControllerConfiguration);
            }
            // Set Instantiate
            return new SilverBusinessController(businessControllerConfiguration, null, applicationDocument, securityProps, solutionConfig);
        }

        /// <summary>
        /// Returns a copy, so callers can change the result without altering the shared document;
        /// null when no LookUp has that name.
        /// </summary>
        public XmlNode GetLookupNodeClone(string lookupName)
        {
            XmlNode node = docAccessControllers.DocumentElement.SelectSingleNode("LookUps/LookUp[@name=" + ToXPathLiteral(lookupName) + "]");
            if (node != null)
                return node.Clone();
            else
                return null;
        }

        public XmlNode GetLookUpNode(string lookupName)
        {
            // Returns the live node inside the shared document, so any change to it affects every
            // later lookup and configuration built from that document.
            return docAccessControllers.DocumentElement.SelectSingleNode("LookUps/LookUp[@name=" + ToXPathLiteral(lookupName) + "]");
        }

        /// <summary>
        /// Builds an XPath string literal that can hold any quote mix. For example, null or ""
        /// gives '', O'Brien gives "O'Brien", and a'b"c gives concat('a', "'", 'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
                value = "";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // When both quote kinds appear, each single quote becomes a closing literal, a
            // double-quoted "'" piece and a new opening literal, and concat joins the pieces back
            // together.
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

		// Give a controller name, and you'll find out if this SilverBusinessController is developped by SilverCentral or not
		public bool IsSilverCentralController(string controllerName)
		{
			// List.Contains compares names exactly and is case-sensitive, so the name must match
			// the document's name attribute character for character.
			return silverCentralControllers.Contains(controllerName);
		}
		private void SynthesizePrimarySolutionConfiguration(SilverApplicationConfiguration applicationConfig, XmlDocument docAccessControllers)
		{
			// Builds one solution named EssenceCore with a single OleDB domain taken from the user
			// database settings.
			SilverSolutionConfiguration silverSolutionConfiguration = new SilverSolutionConfiguration();
			SilverSolutionDomainOleDB solutionDomain = new SilverSolutionDomainOleDB();
			silverSolutionConfiguration.Name = "EssenceCore";
			solutionDomain.Identifier = applicationConfig.UserDatabaseIdentifier;
			solutionDomain.OleDBType = applicationConfig.UserDatabaseOleDBType;
			solutionDomain.ConnectionString = applicationConfig.UserDatabaseConnectionString;
			// When UseSilverCentralConnectionString is false, the domain keeps its identifier and
			// OleDB type but gets an empty connection string.
			if (!applicationConfig.UseSilverCentralConnectionString)
			{
				solutionDomain.ConnectionString = "";
			}
			silverSolutionConfiguration.Domains.OleDB.Add(solutionDomain);
			// The three-argument GetSilverController and GetSilverUserController(XmlDocument) hand
			// this configuration to every controller they create.
			this.primarySolutionConfiguration = silverSolutionConfiguration;
		}

        #region Properties
        public bool UseSilverCentralWebservice
        {
            get
            {
                return this.useSilverCentralWebservice;
            }
        }
        public string SilverCentralWebserviceURL
        {
            get
            {
                return this.silverCentralWebserviceURL;
            }
        }
        public string SilverCentralWebserviceHost
        {
            get
            {
                return this.silverCentralWebserviceHost;
            }
        }

        /// <summary>
        /// Returns the raw configured value even when UseSilverCentralConnectionString is false,
        /// unlike the primary solution domain, whose connection string is emptied in that case.
        /// </summary>
        public string SilverCentralDatabaseConnectionString
        {
            get
            {
                return this.silverCentralDatabaseConnectionString;
            }
        }
        public string SilverCentralDatabaseOleDBType
        {
            get
            {
                return this.silverCentralDatabaseOleDBType;
            }
        }
        public string SilverCentralDatabaseIdentifier
        {
            get
            {
                return this.silverCentralDatabaseIdentifier;
            }
        }

        public string InstanceNumber
        {
            get
            {
                return this.instanceNumber;
            }
        }
        public string InstanceKey
        {
            get
            {
                return this.instanceKey;
            }
        }
        public string InstanceID
        {
            get
            {
                return this.instanceID;
            }
        }

        /// <summary>
        /// Set once by the constructor through SynthesizePrimarySolutionConfiguration.
        /// </summary>
        public SilverSolutionConfiguration PrimarySolutionConfiguration
        {
            get
            {
                return primarySolutionConfiguration;
            }
        }
        /// <summary>
        /// The same list the GetSilverController overloads search and add to, so changes made
        /// through this reference change which configurations later calls reuse.
        /// </summary>
        public BusinessControllerConfigurations PrimaryControllerConfigurations
        {
            get
            {
                return primaryControllerConfigurations;
            }
        }
        #endregion
    }
}
