/*
 * Builds XML descriptions of the business entities and entity lists named in a configuration file,
 * and creates SilverBusinessEntity and SilverBusinessEntityList objects tied to this controller's
 * session and cache state. Each XML helper starts from a fixed response skeleton and stamps
 * Response with a local timeStamp. It then loads the configuration document, which is
 * App_Data/EssenceCore.xml when the solution is named EssenceCore and the file from
 * getConfigurationFilePath otherwise, and copies selected attributes into the response. Every
 * entity and list this part creates is handed the same basementCallCache,
 * dataObjectCacheController, security properties and session proxy, so they share cached results.
 * Creating a list always ends with ExcelExportPermission, which decides whether the list may be
 * exported.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Core.Interfaces;
using Silver.Rules.Interfaces;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers {
	[Serializable()]
	[XmlType( "SilverBusinessController" )]
	public partial class SilverBusinessController : Silver.Rules.Interfaces.IRuleBusinessController, Silver.BusinessEntities.IControllerMethods {
	#region Fields

		private string name;
		private System.Xml.XmlDocument settingsDocument;
		private Silver.BusinessEntities.SilverBusinessEntities businessEntities;
		private Silver.BusinessEntities.SilverBusinessEntityList mainList;
		private BusinessControllerExtendedMethods methods;
		private OleDbConnection silverTranslationsOleDBConnection;
		private SilverTranslationsCache translationCache;
		/// <summary>
		/// When null, ExcelExportPermission returns at once and leaves each new list's
		/// AllowExcelExport untouched; it is also copied into each list's Base and each entity's
		/// Data.
		/// </summary>
		private BusinessEntityProperties sessionSecurityProperties;
		private IUserAccessTokenProvider userAccessTokenProvider;

		/// <summary>
		/// Kept out of binary serialization along with businessObjects below, so a deserialized
		/// controller has neither until they are assigned again.
		/// </summary>
		[System.NonSerialized]
		private Silver.Configuration.BusinessControllerConfiguration configuration;

		/// <summary>
		/// Handed as-is to every SilverBusinessEntity created here, so all entities share one
		/// object set.
		/// </summary>
		[System.NonSerialized]
		protected SilverBusinessObjects businessObjects;

		private string instanceSolutionName;

		private bool signatureCollision = false;

		private string selectedBusinessEntity = "";
		/// <summary>
		/// Used when no language code is passed in; constructors that take languageCode replace it.
		/// </summary>
		private string selectedTranslationLanguageCode = "EN";
		private string applicationPath = "";


		/// <summary>
		/// Problems are collected here rather than thrown in several paths: the caught exception in
		/// GetAvailableBusinessEntities, evaluator errors from ExcelExportPermission, and a null
		/// configuration in InstantiateSilverBusinessEntity.
		/// </summary>
		private Silver.Core.Errors errors = new Silver.Core.Errors();
		private Silver.Core.Errors triggerErrors = new Silver.Core.Errors();
		private Silver.Core.Errors triggerNotifications = new Silver.Core.Errors();
		private List<SilverBusinessControllerMessage> debugMessages = new List<SilverBusinessControllerMessage>();
		private BusinessControllerGeneratedKeySets generatedKeySets = new BusinessControllerGeneratedKeySets();
		private ITranslation translation = null;
		/// <summary>
		/// One cache instance shared by every list and entity this controller creates, so results
		/// cached by one are visible to the others.
		/// </summary>
		private SilverBasementCallCache basementCallCache = new SilverBasementCallCache();
		private ISilverUserSessionProxy userSessionProxy = null;
		private ConfigurationStore configurationStore = default( ConfigurationStore );
		private SilverSolutionConfiguration solutionConfiguration = null;
		private AccessControllerNewFacade accessControllerFacade = null;

		private SilverBusinessControllerFactory businessControllerFactory = null;

		/// <summary>
		/// Shared the same way as basementCallCache, and also passed into the ValueEvaluatorContext
		/// used for export permission.
		/// </summary>
		private SilverDataObjectCacheController dataObjectCacheController = new SilverDataObjectCacheController();
		private Silver.Security.PrivilegedActions privilegedActions = new Silver.Security.PrivilegedActions();

		int retrievePer = 10;

		#endregion

	#region Constructors

		/// <summary>
		/// Public parameterless constructor as required by XmlSerializer; all fields keep their
		/// initializer values and solutionConfiguration stays null.
		/// </summary>
		public SilverBusinessController() {
		}

		/// <summary>
		/// In every constructor that takes a config, Configuration is assigned last, after the
		/// solution, language, settings and security values are in place.
		/// </summary>
		public SilverBusinessController( BusinessControllerConfiguration config, SilverSolutionConfiguration solutionConfig ) {
			this.SolutionConfiguration = solutionConfig;
			this.Configuration = config;
		}

		public SilverBusinessController( BusinessControllerConfiguration config, string languageCode, SilverSolutionConfiguration solutionConfig ) {
			SolutionConfiguration = solutionConfig;
			selectedTranslationLanguageCode = languageCode;
			this.Configuration = config;
		}

		public SilverBusinessController( BusinessControllerConfiguration config, string languageCode, System.Xml.XmlDocument settingsDocument, SilverSolutionConfiguration solutionConfig ) {
			SolutionConfiguration = solutionConfig;
			this.settingsDocument = settingsDocument;
			selectedTranslationLanguageCode = languageCode;
			this.Configuration = config;
		}

		/// <summary>
		/// Security properties passed here are what ExcelExportPermission needs to evaluate export
		/// rules; without them it does nothing.
		/// </summary>
		public SilverBusinessController(BusinessControllerConfiguration config, string languageCode, System.Xml.XmlDocument settingsDocument, BusinessEntityProperties securityProps, SilverSolutionConfiguration solutionConfig)
		{
			SolutionConfiguration = solutionConfig;
			this.settingsDocument = settingsDocument;
			selectedTranslationLanguageCode = languageCode;
			this.sessionSecurityProperties = securityProps;
			this.Configuration = config;
		}

		/// <summary>
		/// The token provider is used by ExcelExportPermission's evaluator context only when no
		/// session proxy is set, which this constructor never sets.
		/// </summary>
		public SilverBusinessController(BusinessControllerConfiguration config, string languageCode, System.Xml.XmlDocument settingsDocument, BusinessEntityProperties securityProps, IUserAccessTokenProvider userAccessTokenProvider, SilverSolutionConfiguration solutionConfig)
		{
			SolutionConfiguration = solutionConfig;
			this.settingsDocument = settingsDocument;
			selectedTranslationLanguageCode = languageCode;
			this.sessionSecurityProperties = securityProps;
			this.userAccessTokenProvider = userAccessTokenProvider;
			this.Configuration = config;
		}

		/// <summary>
		/// The session proxy supplies both the security properties and the token provider; a null
		/// proxy leaves all three null, so lists get no security properties and export permission
		/// is not evaluated.
		/// </summary>
		public SilverBusinessController( BusinessControllerConfiguration config, string languageCode, System.Xml.XmlDocument settingsDocument, ISilverUserSessionProxy userSessionProxy, SilverSolutionConfiguration solutionConfig ) {
			SolutionConfiguration = solutionConfig;
			this.settingsDocument = settingsDocument;
			selectedTranslationLanguageCode = languageCode;
			if (userSessionProxy != null) {
				this.sessionSecurityProperties = userSessionProxy.SecurityProperties;
				this.userAccessTokenProvider = userSessionProxy;
				this.UserSessionProxy = userSessionProxy;
			}
			this.Configuration = config;
		}

		#endregion

	#region Methods

	#region XML Repsonse helpers

		/// <summary>
		/// The whole body is inside try, so a missing file, bad XML or a BusinessEntity node
		/// without name or version does not throw. Instead the message goes to errors and the
		/// partly built response is returned.
		/// </summary>
		public System.Xml.XmlDocument GetAvailableBusinessEntities( string applicationPath ) {

			System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
			string xmlString = "<?xml version='1.0' encoding='UTF-8'?><SilverBusinessController xsi:noNamespaceSchemaLocation='SilverBusinessController.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Response><QueryString><AvailableBusinessEntities /></QueryString></Response></SilverBusinessController>";
			try {
				xmlResponse.LoadXml( xmlString );

				System.Xml.XmlDocument configurationDocument = new System.Xml.XmlDocument();
				System.Xml.XmlAttribute xmlAttTimeStamp = xmlResponse.CreateAttribute( "timeStamp" );
				// Local time in a sortable format with no zone offset; the same format is used by
				// every helper here.
				xmlAttTimeStamp.Value = DateTime.Now.ToString( "yyyy-MM-ddTHH:mm:ss" );

				xmlResponse.DocumentElement.SelectSingleNode( "Response" ).Attributes.Append( xmlAttTimeStamp );
				// EssenceCore is the only solution name that reads from App_Data; every other name
				// reads from the xml folder via getConfigurationFilePath.
				if ( solutionConfiguration.Name == "EssenceCore" ) { configurationDocument.Load( Path.Combine( applicationPath, "App_Data", "EssenceCore.xml" ) ); } else { configurationDocument.Load( getConfigurationFilePath( applicationPath ) ); }

				System.Xml.XmlNodeList configurationNodes = configurationDocument.DocumentElement.SelectNodes( "BusinessEntities/BusinessEntity" );
				// CreateAttribute returns a new attribute, so reusing this variable does not
				// disturb the timeStamp already appended to Response; count is the number of
				// BusinessEntity nodes, e.g. three nodes give count="3".
				xmlAttTimeStamp = xmlResponse.CreateAttribute( "count" );
				xmlAttTimeStamp.Value = configurationNodes.Count.ToString();
				xmlResponse.DocumentElement.SelectSingleNode( "Response/QueryString/AvailableBusinessEntities" ).Attributes.Append( xmlAttTimeStamp );

				foreach ( System.Xml.XmlNode configurationNode in configurationNodes ) {
					System.Xml.XmlNode availableBusinessEntityNode = xmlResponse.CreateElement( "BusinessEntity" );
					
					System.Xml.XmlAttribute xmlAttName = xmlResponse.CreateAttribute("name");
					// name and version must be present on every configured entity; a missing one
					// throws NullReferenceException, which the catch turns into an error entry.
					xmlAttName.Value = configurationNode.Attributes[ "name" ].Value;
					availableBusinessEntityNode.Attributes.Append( xmlAttName );
					
					System.Xml.XmlAttribute xmlAttVersion = xmlResponse.CreateAttribute("version");
					xmlAttVersion.Value = configurationNode.Attributes[ "version" ].Value;
					availableBusinessEntityNode.Attributes.Append( xmlAttVersion );

					// uiName is optional and only copied when the configuration has it.
					if ( configurationNode.Attributes[ "uiName" ] != null ) {
						System.Xml.XmlAttribute xmlAttUIName = xmlResponse.CreateAttribute( "uiName" );
						xmlAttUIName.Value = configurationNode.Attributes[ "uiName" ].Value;
						availableBusinessEntityNode.Attributes.Append( xmlAttUIName );
					}						
					xmlResponse.DocumentElement.SelectSingleNode( "Response/QueryString/AvailableBusinessEntities" ).AppendChild( availableBusinessEntityNode );
				}
			} catch ( Exception e) {
				this.errors.Add(new Error(e.Message));
			}
			return xmlResponse;
		}

		/// <summary>
		/// Same shape as GetAvailableBusinessEntities but with no try block, so a load failure or a
		/// missing name, version or businessEntityName attribute throws to the caller instead of
		/// landing in errors.
		/// </summary>
		public System.Xml.XmlDocument GetAvailableBusinessEntityLists(string applicationPath)
		{
			System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
			string xmlString = "<?xml version='1.0' encoding='UTF-8'?><SilverBusinessController xsi:noNamespaceSchemaLocation='SilverBusinessController.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Response><QueryString><AvailableBusinessEntityLists /></QueryString></Response></SilverBusinessController>";
			xmlResponse.LoadXml(xmlString);

			System.Xml.XmlDocument configurationDocument = new System.Xml.XmlDocument();
			System.Xml.XmlAttribute xmlAttTimeStamp = xmlResponse.CreateAttribute("timeStamp");
			xmlAttTimeStamp.Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
			xmlResponse.DocumentElement.SelectSingleNode("Response").Attributes.Append(xmlAttTimeStamp);
			if ( solutionConfiguration.Name == "EssenceCore" ) { configurationDocument.Load( Path.Combine( applicationPath, "App_Data", "EssenceCore.xml" ) ); } else { configurationDocument.Load( getConfigurationFilePath( applicationPath ) ); }

			System.Xml.XmlNodeList configurationNodes = configurationDocument.DocumentElement.SelectNodes("BusinessEntityLists/BusinessEntityList");
			xmlAttTimeStamp = xmlResponse.CreateAttribute("count");
			xmlAttTimeStamp.Value = configurationNodes.Count.ToString();
			xmlResponse.DocumentElement.SelectSingleNode("Response/QueryString/AvailableBusinessEntityLists").Attributes.Append(xmlAttTimeStamp);

			foreach (System.Xml.XmlNode configurationNode in configurationNodes)
			{
				System.Xml.XmlNode availableBusinessEntityListNode = xmlResponse.CreateElement("BusinessEntityList");
				
				System.Xml.XmlAttribute xmlAttName = xmlResponse.CreateAttribute("name");
				xmlAttName.Value = configurationNode.Attributes["name"].Value;
				availableBusinessEntityListNode.Attributes.Append(xmlAttName);
				
				System.Xml.XmlAttribute xmlAttVersion = xmlResponse.CreateAttribute("version");
				xmlAttVersion.Value = configurationNode.Attributes["version"].Value;
				availableBusinessEntityListNode.Attributes.Append(xmlAttVersion);

				System.Xml.XmlAttribute xmlAttBusEntityName = xmlResponse.CreateAttribute("businessEntityName");
				// businessEntityName is required here, linking each list to the entity it shows.
				xmlAttBusEntityName.Value = configurationNode.Attributes["businessEntityName"].Value;
				availableBusinessEntityListNode.Attributes.Append(xmlAttBusEntityName);
				if (configurationNode.Attributes["uiName"] != null)
				{
					System.Xml.XmlAttribute xmlAttUIName = xmlResponse.CreateAttribute("uiName");
					xmlAttUIName.Value = configurationNode.Attributes["uiName"].Value;
					availableBusinessEntityListNode.Attributes.Append(xmlAttUIName);
				}
				xmlResponse.DocumentElement.SelectSingleNode("Response/QueryString/AvailableBusinessEntityLists").AppendChild(availableBusinessEntityListNode);
			}
			return xmlResponse;
		}

		/// <summary>
		/// Returns found='false' with no further content when no entity has the given name;
		/// otherwise it fills in the entity's attributes and one Property element per property
		/// mapping.
		/// </summary>
		public System.Xml.XmlDocument GetBusinessEntityConfiguration( string applicationPath, string businessEntityName ) {
			System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
			string xmlString = "<?xml version='1.0' encoding='UTF-8'?><SilverBusinessController xsi:noNamespaceSchemaLocation='SilverBusinessController.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Response><QueryString><BusinessEntityConfiguration found='false' /></QueryString></Response></SilverBusinessController>";
			xmlResponse.LoadXml( xmlString );

			System.Xml.XmlDocument configurationDocument = new System.Xml.XmlDocument();
			System.Xml.XmlAttribute xmlAttTimeStamp = xmlResponse.CreateAttribute( "timeStamp" );
			xmlAttTimeStamp.Value = DateTime.Now.ToString( "yyyy-MM-ddTHH:mm:ss" );

			xmlResponse.DocumentElement.SelectSingleNode( "Response" ).Attributes.Append( xmlAttTimeStamp );
			if ( solutionConfiguration.Name == "EssenceCore" ) { configurationDocument.Load( Path.Combine( applicationPath, "App_Data", "EssenceCore.xml" ) ); } else { configurationDocument.Load( getConfigurationFilePath( applicationPath ) ); }
			// The name is quoted through toXPathLiteral so a name containing quotes still forms a
			// valid XPath; the first matching node wins.
			System.Xml.XmlNode busEntityNode = configurationDocument.DocumentElement.SelectSingleNode( "BusinessEntities/BusinessEntity[@name=" + toXPathLiteral( businessEntityName ) + "]" );
			System.Xml.XmlNode entityNode = xmlResponse.DocumentElement.SelectSingleNode( "Response/QueryString/BusinessEntityConfiguration" );

			if ( busEntityNode != null ) {
				// The found attribute already exists in the skeleton, so only its value is changed
				// here.
				entityNode.Attributes[ "found" ].Value = "true";

				System.Xml.XmlAttribute xmlAttName = xmlResponse.CreateAttribute( "name" );
				xmlAttName.Value = busEntityNode.Attributes[ "name" ].Value;
				entityNode.Attributes.Append( xmlAttName );

				System.Xml.XmlAttribute xmlAttVersion = xmlResponse.CreateAttribute( "version" );
				xmlAttVersion.Value = busEntityNode.Attributes[ "version" ].Value;
				entityNode.Attributes.Append( xmlAttVersion );

				if ( busEntityNode.Attributes[ "uiName" ] != null ) {
					System.Xml.XmlAttribute xmlAttUIName = xmlResponse.CreateAttribute( "uiName" );
					xmlAttUIName.Value = busEntityNode.Attributes[ "uiName" ].Value;
					entityNode.Attributes.Append( xmlAttUIName );
				}

				if ( busEntityNode.Attributes[ "description" ] != null ) {
					System.Xml.XmlAttribute xmlAttDescription = xmlResponse.CreateAttribute( "description" );
					xmlAttDescription.Value = busEntityNode.Attributes[ "description" ].Value;
					entityNode.Attributes.Append( xmlAttDescription );
				}

				if ( busEntityNode.Attributes[ "isPublic" ] != null ) {
					System.Xml.XmlAttribute xmlAttIsPublic = xmlResponse.CreateAttribute( "isPublic" );
					xmlAttIsPublic.Value = busEntityNode.Attributes[ "isPublic" ].Value;
					entityNode.Attributes.Append( xmlAttIsPublic );
				}
				// The parsed configuration, not the raw node, supplies the property list, so
				// Properties reflects whatever mappings the configuration class builds from the
				// node.
				Silver.Configuration.BusinessEntityConfiguration businessEntityConfiguration = Silver.Configuration.BusinessEntityConfiguration.GetBusinessEntityConfiguration( busEntityNode );

				System.Xml.XmlNode propertiesNode = xmlResponse.CreateElement( "Properties" );
				entityNode.AppendChild( propertiesNode );

				foreach ( Silver.Configuration.BusinessEntityPropertyMapping propertyMapping in businessEntityConfiguration.PropertyMappings ) {
					System.Xml.XmlNode propertyNode = xmlResponse.CreateElement( "Property" );

					System.Xml.XmlAttribute xmlAttPropertyName = xmlResponse.CreateAttribute( "name" );
					xmlAttPropertyName.Value = propertyMapping.PropertyName;
					propertyNode.Attributes.Append( xmlAttPropertyName );

					// primaryKey is written only for key properties; a missing attribute means
					// false.
					if ( propertyMapping.Base.PrimaryKey ) {
						System.Xml.XmlAttribute xmlAttPrimaryKey = xmlResponse.CreateAttribute( "primaryKey" );
						xmlAttPrimaryKey.Value = "true";
						propertyNode.Attributes.Append( xmlAttPrimaryKey );
					}

					System.Xml.XmlAttribute xmlAttDataType = xmlResponse.CreateAttribute( "dataType" );
					// TreatAsBoolean overrides the mapped data type, so a flagged property reports
					// boolean whatever its stored type is.
					if ( propertyMapping.Base.TreatAsBoolean ) { xmlAttDataType.Value = "boolean"; } else { xmlAttDataType.Value = propertyMapping.DataType; }
					propertyNode.Attributes.Append( xmlAttDataType );

					if ( propertyMapping.Base.InputControl != null ) {
						// maxLength and entryHelper are written only when they carry a value: a
						// positive length or a non-empty helper.
						if ( propertyMapping.Base.InputControl.MaxLength > 0 ) {
							System.Xml.XmlAttribute xmlAttMaxLength = xmlResponse.CreateAttribute( "maxLength" );
							xmlAttMaxLength.Value = propertyMapping.Base.InputControl.MaxLength.ToString();
							propertyNode.Attributes.Append( xmlAttMaxLength );
						}

						if ( propertyMapping.Base.InputControl.EntryHelper.Length > 0 ) {
							System.Xml.XmlAttribute xmlAttEntryHelper = xmlResponse.CreateAttribute( "entryHelper" );
							xmlAttEntryHelper.Value = propertyMapping.Base.InputControl.EntryHelper;
							propertyNode.Attributes.Append( xmlAttEntryHelper );
						}
					}

					if ( propertyMapping.HideFromUI ) {
						System.Xml.XmlAttribute xmlAttHideFromUI = xmlResponse.CreateAttribute( "hideFromUI" );
						// bool.ToString gives "True", so it is lowercased to match XML boolean
						// form; since the branch runs only when the flag is set, the value is
						// always "true".
						xmlAttHideFromUI.Value = propertyMapping.HideFromUI.ToString().ToLower();
						propertyNode.Attributes.Append( xmlAttHideFromUI );
					}

					// labelText is skipped when there is no label or its text is empty.
					if ( propertyMapping.Label != null ) {
						if ( propertyMapping.Label.LabelText.Length > 0 ) {
							System.Xml.XmlAttribute xmlAttLabelText = xmlResponse.CreateAttribute( "labelText" );
							xmlAttLabelText.Value = propertyMapping.Label.LabelText;
							propertyNode.Attributes.Append( xmlAttLabelText );
						}
					}

					if ( propertyMapping.Input != null ) {
						// required and readOnly follow the same rule as hideFromUI: present only
						// when true, written as lowercase "true".
						if ( propertyMapping.Input.Required ) {
							System.Xml.XmlAttribute xmlAttRequired = xmlResponse.CreateAttribute( "required" );
							xmlAttRequired.Value = propertyMapping.Input.Required.ToString().ToLower();
							propertyNode.Attributes.Append( xmlAttRequired );
						}

						if ( propertyMapping.Input.ReadOnly ) {
							System.Xml.XmlAttribute xmlAttReadonly = xmlResponse.CreateAttribute( "readOnly" );
							xmlAttReadonly.Value = propertyMapping.Input.ReadOnly.ToString().ToLower();
							propertyNode.Attributes.Append( xmlAttReadonly );
						}
					}

					propertiesNode.AppendChild( propertyNode );
				}
			}
			return xmlResponse;
		}

		/// <summary>
		/// Mirrors GetBusinessEntityConfiguration for lists: found='false' when the list name is
		/// unknown, otherwise list attributes plus a ListColumns element built from the list's
		/// entity property mappings.
		/// </summary>
		public System.Xml.XmlDocument GetBusinessEntityListConfiguration( string applicationPath, string businessEntityListName ) {
			System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
			string xmlString = "<?xml version='1.0' encoding='UTF-8'?><SilverBusinessController xsi:noNamespaceSchemaLocation='SilverBusinessController.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Response><QueryString><BusinessEntityListConfiguration found='false' /></QueryString></Response></SilverBusinessController>";
			xmlResponse.LoadXml( xmlString );

			System.Xml.XmlAttribute xmlAttTimeStamp = xmlResponse.CreateAttribute( "timeStamp" );
			xmlAttTimeStamp.Value = DateTime.Now.ToString( "yyyy-MM-ddTHH:mm:ss" );
			xmlResponse.DocumentElement.SelectSingleNode( "Response" ).Attributes.Append( xmlAttTimeStamp );

			System.Xml.XmlDocument configurationDocument = new System.Xml.XmlDocument();
			if ( solutionConfiguration.Name == "EssenceCore" ) { configurationDocument.Load( Path.Combine( applicationPath, "App_Data", "EssenceCore.xml" ) ); } else { configurationDocument.Load( getConfigurationFilePath( applicationPath ) ); }

			// Lookup is by the list's own name, quoted the same way as entity names.
			System.Xml.XmlNode busEntityListNode = configurationDocument.DocumentElement.SelectSingleNode( "BusinessEntityLists/BusinessEntityList[@name=" + toXPathLiteral( businessEntityListName ) + "]" );
			System.Xml.XmlNode entityListNode = xmlResponse.DocumentElement.SelectSingleNode( "Response/QueryString/BusinessEntityListConfiguration" );

			if ( busEntityListNode != null ) {
				entityListNode.Attributes[ "found" ].Value = "true";

				System.Xml.XmlAttribute xmlAttName = xmlResponse.CreateAttribute( "name" );
				xmlAttName.Value = busEntityListNode.Attributes[ "name" ].Value;
				entityListNode.Attributes.Append( xmlAttName );

				System.Xml.XmlAttribute xmlAttVersion = xmlResponse.CreateAttribute( "version" );
				xmlAttVersion.Value = busEntityListNode.Attributes[ "version" ].Value;
				entityListNode.Attributes.Append( xmlAttVersion );

				System.Xml.XmlAttribute xmlAttBusEntityName = xmlResponse.CreateAttribute( "businessEntityName" );
				xmlAttBusEntityName.Value = busEntityListNode.Attributes[ "businessEntityName" ].Value;
				entityListNode.Attributes.Append( xmlAttBusEntityName );

				if ( busEntityListNode.Attributes[ "uiName" ] != null ) {
					System.Xml.XmlAttribute xmlAttUIName = xmlResponse.CreateAttribute( "uiName" );
					xmlAttUIName.Value = busEntityListNode.Attributes[ "uiName" ].Value;
					entityListNode.Attributes.Append( xmlAttUIName );
				}

				if ( busEntityListNode.Attributes[ "description" ] != null ) {
					System.Xml.XmlAttribute xmlAttDescription = xmlResponse.CreateAttribute( "description" );
					xmlAttDescription.Value = busEntityListNode.Attributes[ "description" ].Value;
					entityListNode.Attributes.Append( xmlAttDescription );
				}

				if ( busEntityListNode.Attributes[ "isPublic" ] != null ) {
					System.Xml.XmlAttribute xmlAttIsPublic = xmlResponse.CreateAttribute( "isPublic" );
					xmlAttIsPublic.Value = busEntityListNode.Attributes[ "isPublic" ].Value;
					entityListNode.Attributes.Append( xmlAttIsPublic );
				}

				// The list configuration is built directly from the matched node, and its
				// EntityConfiguration supplies the property mappings walked below.
				Silver.Configuration.BusinessEntityListConfiguration businessEntityListConfiguration = new Silver.Configuration.BusinessEntityListConfiguration( busEntityListNode );

				System.Xml.XmlNode listColumnsNode = xmlResponse.CreateElement( "ListColumns" );
				entityListNode.AppendChild( listColumnsNode );

				foreach ( Silver.Configuration.BusinessEntityPropertyMapping propertyMapping in businessEntityListConfiguration.EntityConfiguration.PropertyMappings ) {
					// Mappings without a List section never become columns, even primary keys.
					if ( propertyMapping.List != null ) {
						// A column is emitted for a visible list-column field, or for any primary
						// key whether hidden or not. For example, a hidden key property is listed,
						// while a hidden non-key list field is not.
						if ( ( propertyMapping.List.ListColumnField && propertyMapping.HideFromUI == false ) || propertyMapping.Base.PrimaryKey ) {
							System.Xml.XmlNode columnNode = xmlResponse.CreateElement( "Column" );
							listColumnsNode.AppendChild( columnNode );

							System.Xml.XmlAttribute xmlAttPropertyName = xmlResponse.CreateAttribute( "name" );
							xmlAttPropertyName.Value = propertyMapping.PropertyName;
							columnNode.Attributes.Append( xmlAttPropertyName );

							// Unlike the entity helper, labelText is written for every column,
							// read straight from the mapping's Label.
							System.Xml.XmlAttribute xmlAttLabelText = xmlResponse.CreateAttribute( "labelText" );
							xmlAttLabelText.Value = propertyMapping.Label.LabelText;
							columnNode.Attributes.Append( xmlAttLabelText );

							System.Xml.XmlAttribute xmlAttDataType = xmlResponse.CreateAttribute( "dataType" );
							if ( propertyMapping.Base.TreatAsBoolean ) { xmlAttDataType.Value = "boolean"; } else { xmlAttDataType.Value = propertyMapping.DataType; }
							columnNode.Attributes.Append( xmlAttDataType );

							// searchField and orderField appear only when the mapping has that
							// section and the flag is set.
							if ( propertyMapping.Search != null ) {
								if ( propertyMapping.Search.SearchField ) {
									System.Xml.XmlAttribute xmlAttSearchField = xmlResponse.CreateAttribute( "searchField" );
									xmlAttSearchField.Value = "true";
									columnNode.Attributes.Append( xmlAttSearchField );
								}
							}

							if ( propertyMapping.Order != null ) {
								if ( propertyMapping.Order.OrderField ) {
									System.Xml.XmlAttribute xmlAttOrderField = xmlResponse.CreateAttribute( "orderField" );
									xmlAttOrderField.Value = "true";
									columnNode.Attributes.Append( xmlAttOrderField );
								}
							}
						}
					}
				}
			}
			return xmlResponse;
		}

		/// <summary>
		/// XPath 1.0 string literals have no escape character, so the quote style is chosen by
		/// content. null or an empty value gives ''. O'Brien has no double quote, so it gives
		/// "O'Brien". For a'b"c, each single quote is split out and the parts are joined with
		/// concat, giving concat('a',"'",'b"c').
		/// </summary>
		private static string toXPathLiteral( string value ) {
			if ( value == null ) return "''";
			if ( value.IndexOf( '\'' ) < 0 ) return "'" + value + "'";
			if ( value.IndexOf( '"' ) < 0 ) return "\"" + value + "\"";
			return "concat('" + value.Replace( "'", "',\"'\",'" ) + "')";
		}

		#endregion

		#region SilverBusinessEntityList methods

		/// <summary>
		/// Instantiates the silver business entitiy list using configuration.
		/// </summary>
		/// <returns>The silver business entitiy list.</returns>
		/// <param name="configuration">Configuration.</param>
		public SilverBusinessEntityList InstantiateSilverBusinessEntityList( Silver.Configuration.SilverBusinessEntityListConfiguration configuration ) {
			Silver.BusinessEntities.SilverBusinessEntityList silverBusinessEntityList = new SilverBusinessEntityList();
			silverBusinessEntityList.Configuration = configuration;
			silverBusinessEntityList.Configuration.Name = configuration.Name;
			silverBusinessEntityList.EntityConfiguration = configuration.EntityConfiguration;
			// Base must exist before ExcelExportPermission runs, because that method writes
			// AllowExcelExport onto it.
			silverBusinessEntityList.Base = new BusinessEntityList( configuration.Base.EntityConfiguration );
			silverBusinessEntityList.Base.ListConfiguration = configuration.Base;
			silverBusinessEntityList.Base.SecurityProperties = sessionSecurityProperties;
			silverBusinessEntityList.Base.BasementCallCache = basementCallCache;
			silverBusinessEntityList.Base.DataObjectCacheController = dataObjectCacheController;
			silverBusinessEntityList.Base.UserAccessTokenProvider = UserAccessTokenProvider;
			silverBusinessEntityList.Base.UserSessionProxy = UserSessionProxy;
			silverBusinessEntityList.Base.WebClientExceptionHandler = accessControllerFacade;
			silverBusinessEntityList.Base.ControllerMethods = this;

			ExcelExportPermission( silverBusinessEntityList );
			return silverBusinessEntityList;
		}

		/// <summary>
		/// Explicit interface version for rule code; the cast throws InvalidCastException if the
		/// configuration passed in is not a SilverBusinessEntityListConfiguration.
		/// </summary>
		Silver.Rules.Interfaces.IRuleSilverBusinessEntityList Silver.Rules.Interfaces.IRuleBusinessController.InstantiateSilverBusinessEntityList(Silver.Rules.Interfaces.IRuleSilverBusinessEntityListConfiguration configuration) {
			return InstantiateSilverBusinessEntityList( (Silver.Configuration.SilverBusinessEntityListConfiguration)configuration );
		}

		/// <summary>
		/// Combines the application path, an xml folder and the configured file name; for example,
		/// a path of C:\app and a file Controllers.xml give C:\app\xml\Controllers.xml.
		/// </summary>
		private string getConfigurationFilePath( string applicationPath ) {
			return Path.Combine( applicationPath, "xml", SolutionConfiguration.BusinessControllersConfigurationFile );
		}

		/// <summary>
		/// Sets sbel.Base.AllowExcelExport from a configured basement call or function when one
		/// applies, and from the static AllowExportExcel flag otherwise.
		/// </summary>
		private void ExcelExportPermission( SilverBusinessEntityList sbel ) {
			if( this.sessionSecurityProperties == null ) return;

			string domain = sbel.Configuration.Base.Domain;
			string domainIdentifier = sbel.Configuration.Base.Identifier;
			// The fallback applies only when both domain and identifier are empty. It then takes
			// them from the Main base-entity mapping, looking first in the entity configuration
			// and, when that is null, in the list base's own entity configuration. If either value
			// is set, neither is replaced.
			if ( domain.Length == 0 && domainIdentifier.Length == 0 ) {
				BaseEntityConfigurationMapping bcm = null;
				if ( sbel.Configuration.EntityConfiguration != null ) {
					bcm = sbel.Configuration.EntityConfiguration.Base.BaseEntityMappings.Find( p => p.Behaviour == "Main" );
					if ( bcm != null && bcm.BaseEntity != null ) {
						domain = bcm.BaseEntity.Domain;
						domainIdentifier = bcm.BaseEntity.DomainIdentifier;
					}
				} else {
					bcm = sbel.Configuration.Base.EntityConfiguration.BaseEntityMappings.Find( p => p.Behaviour == "Main" );
					if ( bcm != null && bcm.BaseEntity != null ) {
						domain = bcm.BaseEntity.Domain;
						domainIdentifier = bcm.BaseEntity.DomainIdentifier;
					}
				}
			}

			ValueEvaluatorContext valueEvaluatorContext;
			// A session proxy takes precedence; without one, the context is built from the stored
			// security properties and token provider.
			if ( this.userSessionProxy != null ) {
				valueEvaluatorContext = new ValueEvaluatorContext( this.settingsDocument, this.SolutionName, domain, domainIdentifier, this.userSessionProxy, this.dataObjectCacheController );
			} else {
				valueEvaluatorContext = new ValueEvaluatorContext( this.settingsDocument, this.SolutionName, domain, domainIdentifier, sessionSecurityProperties, this.userAccessTokenProvider, this.dataObjectCacheController );
			}
			ValueEvaluator ve = new ValueEvaluator( valueEvaluatorContext );
			// The basement call is tried first, and because of || the function is evaluated only
			// when that first call returns false. The fallback domain reaches the evaluator only
			// through its context; the call arguments are the list's configured domain and
			// identifier.
			if ( ve.EvaluateBasementCall( sbel.Configuration.Base.AllowExportExcelBasementCall, sbel.Configuration.Base.Domain, sbel.Configuration.Base.Identifier ) || ve.EvaluateBasementCall( sbel.Configuration.Base.AllowExportExcelFunction, sbel.Configuration.Base.Domain, sbel.Configuration.Base.Identifier ) ) {
				if ( ve.Errors.Count == 0 ) {
					// The evaluated Value is cast to bool, so a rule that yields a non-boolean
					// value throws InvalidCastException here.
					sbel.Base.AllowExcelExport = (bool)ve.Value;
				} else {
					// On evaluator errors the flag is left as it was and the errors are passed on
					// to the controller's collection.
					this.errors.AddRange( ve.Errors );
				}
			} else { sbel.Base.AllowExcelExport = sbel.Configuration.Base.AllowExportExcel; }

		}

		#endregion

		#region SilverBusinessEntity methods

		/// <summary>
		/// Instantiates the silver business entity.
		/// </summary>
		/// <returns>The silver business entity.</returns>
		/// <param name="configurationMapping">Configuration.</param>
		public SilverBusinessEntity InstantiateSilverBusinessEntity( SilverBusinessEntityConfigurationMapping configurationMapping ) {
			SilverBusinessEntity businessEntity = InstantiateSilverBusinessEntity( configurationMapping.SilverBusinessEntityConfiguration );
			businessEntity.ConfigurationMapping = configurationMapping;
			businessEntity.ConfiguredBehavior = configurationMapping.Behaviour;
			businessEntity.SilverUserControlName = configurationMapping.SilverUserControlName;
			businessEntity.EntityNotFoundMessage = configurationMapping.EntityNotFoundMessage;
			return businessEntity;
		}

		/// <summary>
		/// Instantiates the silver business entity.
		/// </summary>
		/// <returns>The silver business entity.</returns>
		/// <param name="configuration">Configuration.</param>
		public SilverBusinessEntity InstantiateSilverBusinessEntity( SilverBusinessEntityConfiguration configuration ) {
			// Passing null makes the three-argument overload build Data from configuration.Base.
			return InstantiateSilverBusinessEntity( configuration, null );
		}

		/// <summary>
		/// Instantiates the silver business entity.
		/// </summary>
		/// <returns>The silver business entity.</returns>
		/// <param name="configuration">Configuration.</param>
		/// <param name="businessEntityConfig">BusinessEntityConfiguration.</param>
		public SilverBusinessEntity InstantiateSilverBusinessEntity( SilverBusinessEntityConfiguration configuration, BusinessEntityConfiguration businessEntityConfig ) {
			SilverBusinessEntity silverBusinessEntity = new SilverBusinessEntity();
			silverBusinessEntity.Configuration = configuration;
			silverBusinessEntity.BusinessObjects = this.businessObjects;

			if ( configuration != null ) {
				// An explicit BusinessEntityConfiguration takes precedence over the one inside
				// configuration.Base.
				if ( businessEntityConfig != null ) {
					silverBusinessEntity.Data = InstantiateBusinessEntity( businessEntityConfig, false);
				} else {
					silverBusinessEntity.Data = InstantiateBusinessEntity( configuration.Base, false);
				}

				// These assignments follow creation of Data so the new entity shares this
				// controller's security, settings, caches and session.
				silverBusinessEntity.Data.SessionSecurityProperties = SessionSecurityProperties;
				silverBusinessEntity.Data.SettingsDocument = SettingsDocument;
				silverBusinessEntity.Data.GlobalBasementCallCache = this.basementCallCache;
				silverBusinessEntity.Data.DataObjectCacheController = dataObjectCacheController;
				silverBusinessEntity.Data.UserSessionProxy = this.userSessionProxy;

				silverBusinessEntity.LinkedLists = new SilverBusinessEntityLists();
				// Each configured linked list gets its own new list object, and each one goes
				// through ExcelExportPermission as it is created.
				foreach ( Silver.Configuration.SilverBusinessEntityListConfiguration listConfiguration in configuration.LinkedLists ) {
					Silver.BusinessEntities.SilverBusinessEntityList list = InstantiateSilverBusinessEntityList( listConfiguration );
					silverBusinessEntity.LinkedLists.Add( list );
				}
			} else { errors.Add( new Error( "Configuration contains nullreference [SilverBusinessEntity.InstantiateSilverBusinessEntity.Set]"  ) ); }

			return silverBusinessEntity;
		}

		/// <summary>
		/// Throws away the main entity's current linked lists and any state loaded into them,
		/// rebuilding empty ones from its configuration; MainBusinessEntity must be set before
		/// calling.
		/// </summary>
		public void ClearLinkedLists() {
			this.MainBusinessEntity.LinkedLists = new SilverBusinessEntityLists();
			foreach ( Silver.Configuration.SilverBusinessEntityListConfiguration listConfiguration in this.MainBusinessEntity.Configuration.LinkedLists ) {
				Silver.BusinessEntities.SilverBusinessEntityList list = InstantiateSilverBusinessEntityList( listConfiguration );
				this.MainBusinessEntity.LinkedLists.Add( list );
			}
		}

		#endregion

	#endregion
 	}
}
