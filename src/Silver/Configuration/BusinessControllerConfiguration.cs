using Silver.Rules.Interfaces;
using System.Xml;

// A configuration document (App_Data/EssenceCore.xml, or xml/<file> named by the solution), any
// root element; each class's summary names its attributes:
//   SolutionSettings                                   SilverSolutionSettings
//   BusinessObjects/BusinessObject                     BusinessObjectConfiguration
//   LookUps/LookUp                                     LookUpConfiguration
//   BusinessEntities/BusinessEntity                    BusinessEntityConfiguration
//     BaseEntity, with Property children               BaseEntityConfigurationMapping, BaseEntityConfiguration,
//                                                      BaseEntityPropertyMapping and BusinessEntityPropertyMapping
//     Property, Identifier                             an injected property, IdentifierInfo
//   BusinessEntityLists/BusinessEntityList             BusinessEntityListConfiguration
//     OleDB|OData|ESE|ESERepository/Where              the list's filters (BusinessEntityListDomains)
//   BusinessControllers/BusinessController             BusinessControllerConfiguration
//     MainList, Entity/LinkedList                      SilverBusinessEntityListConfiguration
//     Entity                                           SilverBusinessEntityConfigurationMapping
//     Role                                             BusinessControllerRole

namespace Silver.Configuration
{
    /// <summary>
    /// One controller of a configuration document, the element
    /// BusinessControllers/BusinessController whose name attribute is the controller's name.
    /// Attributes: name, uiName, description, isPublic (default false). Children: MainList (the
    /// controller's list, a SilverBusinessEntityListConfiguration), Entity (each a
    /// SilverBusinessEntityConfigurationMapping, in document order) and Role (the role claims read
    /// at sign-in). Business objects are those of the document (BusinessObjects/BusinessObject);
    /// the translations settings come from the application document.
    /// </summary>
    public class BusinessControllerConfiguration : IRuleBusinessControllerConfiguration
    {
        /// <summary>
        /// When the document has no such controller, Name stays null and the lists stay empty.
        /// A listName replaces the main list named by the document.
        /// </summary>
        public BusinessControllerConfiguration(string name, string applicationDirectory, XmlDocument configurationDocument, string solutionName, XmlDocument applicationDocument, string listName)
        {
            SolutionSettings = new SilverSolutionSettings(configurationDocument.DocumentElement.SelectSingleNode("SolutionSettings"));
            SolutionSettings.SolutionName = solutionName ?? "";
            XmlNode application = applicationDocument?.SelectSingleNode("SilverApplication");
            SilverTranslationsDatabase = ConfigXml.Text(application, "silverTranslationsDatabase");
            SilverTranslationsConnectionString = ConfigXml.Text(application, "silverTranslationsConnectionString");

            XmlNode node = ConfigXml.Named(configurationDocument, "BusinessControllers/BusinessController", name);
            if (node == null) return;
            Name = name;
            UiName = ConfigXml.Text(node, "uiName");
            Description = ConfigXml.Text(node, "description");
            IsPublic = ConfigXml.Bool(node, "isPublic");
            MainListConfiguration = new SilverBusinessEntityListConfiguration(node.SelectSingleNode("MainList"), configurationDocument, listName);
            Entities = ConfigXml.List(node, "Entity", n => new SilverBusinessEntityConfigurationMapping(n, configurationDocument));
            BusinessObjects = ConfigXml.List(configurationDocument.DocumentElement, "BusinessObjects/BusinessObject", n => new BusinessObjectConfiguration(n));
            Roles.Roles = ConfigXml.List(node, "Role", n => new BusinessControllerRole(n));
            ExtendedMethods = BusinessControllerExtendedMethod.ParseAll(node);
        }

        public string Name { get; set; }

        public string UiName { get; set; } = "";

        public string Description { get; set; } = "";

        public bool IsPublic { get; set; }

        /// <summary>
        /// The document's SolutionSettings, with SolutionName the solution name the controller
        /// was built for ("" for the central controllers).
        /// </summary>
        public SilverSolutionSettings SolutionSettings { get; set; }

        public SilverBusinessEntityListConfiguration MainListConfiguration { get; set; }

        public List<SilverBusinessEntityConfigurationMapping> Entities { get; set; } = new List<SilverBusinessEntityConfigurationMapping>();

        public List<BusinessObjectConfiguration> BusinessObjects { get; set; } = new List<BusinessObjectConfiguration>();

        public BusinessControllerRoles Roles { get; } = new BusinessControllerRoles();

        public List<BusinessControllerExtendedMethod> ExtendedMethods { get; set; } = new List<BusinessControllerExtendedMethod>();

        /// <summary>
        /// The translations database of the application (SilverApplication/@silverTranslationsDatabase);
        /// blank turns translation off.
        /// </summary>
        public string SilverTranslationsDatabase { get; set; }

        public string SilverTranslationsConnectionString { get; set; }
    }

    /// <summary>
    /// The parsed controllers kept by the caches.
    /// </summary>
    public class BusinessControllerConfigurations : List<BusinessControllerConfiguration>
    {
    }

    public class BusinessControllerRoles
    {
        public List<BusinessControllerRole> Roles { get; set; } = new List<BusinessControllerRole>();
    }

    /// <summary>
    /// A Role element: controllerName, the controller whose rows give the user's roles; Mapping
    /// children (controllerProperty of the user's controller, subControllerProperty it is matched
    /// on); RoleProperty children (name), the properties whose values become role claims.
    /// </summary>
    public class BusinessControllerRole
    {
        public BusinessControllerRole(XmlNode node)
        {
            ControllerName = ConfigXml.Text(node, "controllerName");
            Mappings = ConfigXml.List(node, "Mapping", n => new BusinessControllerRoleMapping
            {
                ControllerProperty = ConfigXml.Text(n, "controllerProperty"),
                SubControllerProperty = ConfigXml.Text(n, "subControllerProperty")
            });
            RoleProperties = ConfigXml.List(node, "RoleProperty", n => ConfigXml.Text(n, "name"));
        }

        public string ControllerName { get; set; }

        public List<BusinessControllerRoleMapping> Mappings { get; set; }

        public List<string> RoleProperties { get; set; }
    }

    public class BusinessControllerRoleMapping
    {
        public string ControllerProperty { get; set; }

        public string SubControllerProperty { get; set; }
    }
}
