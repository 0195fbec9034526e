using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Configuration;

// What a page of the sample solution does with the library: open the application folder, sign in,
// get a controller for the session, store a record and show the list as XML.
// Usage: dotnet run --project example -- [application folder] (default: app/ of the repository).
string applicationDirectory = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "app"));
string dataDirectory = Path.Combine(applicationDirectory, "App_Data");
AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory + Path.DirectorySeparatorChar);
if (!File.Exists(Path.Combine(dataDirectory, "central.db")))
{
    Console.WriteLine("Make the database files first: see README.md, 'The application folder'.");
    return 1;
}

XmlDocument applicationDocument = new XmlDocument();
applicationDocument.Load(Path.Combine(applicationDirectory, "SilverApplication.xml"));
SilverApplicationConfiguration application = new SilverApplicationConfiguration(applicationDocument, applicationDirectory);
SilverApplicationConfiguration.StaticApplicationConfiguration = application;
SilverSolutionConfiguration solution = application.Solutions.Single(s => s.Name == "Sample");
AccessControllerCache accessControllerCache = new AccessControllerCache(application, applicationDirectory);
SilverTranslationsCache translations = new SilverTranslationsCache(applicationDocument.DocumentElement.GetAttribute("silverTranslationsConnectionString"));
XmlDocument configurationDocument = new XmlDocument();
configurationDocument.Load(Path.Combine(applicationDirectory, "xml", solution.BusinessControllersConfigurationFile));

// The sign-in page: the demo user is registered once (as an internal user of the sample), then signs
// in with the hash of its password, as the page sends it.
AccessControllerNewFacade facade = new AccessControllerNewFacade(accessControllerCache, applicationDocument, applicationDirectory);
string password = Silver.Security.SecurityUtils.HashCode("demo-password");
SilverUserSession session = facade.GetUserCredentials("demo", password, "127.0.0.1", "Mozilla/5.0", "http://localhost/");
if (session == null)
{
    SilverUserController users = new SilverUserController(facade);
    users.CreateEntity(Guid.NewGuid(), solution.Name, "demo", "demo-password", "demo@example.com", Guid.Parse("d67f005e-e282-4778-b3c0-8d203aed2ec0"), "EN", null, null, null, null, null);
    session = facade.GetUserCredentials("demo", password, "127.0.0.1", "Mozilla/5.0", "http://localhost/");
}
if (session == null)
{
    foreach (Silver.Core.Error error in facade.Errors) Console.WriteLine(error.Message);
    return 1;
}
// The solution page: the session takes the solution's data, then gets its controllers.
facade.SetSolutionData(session, solution);
SilverBusinessControllerCache controllers = new SilverBusinessControllerCache(applicationDirectory);
SilverBusinessController customers = controllers.Controller("Customer", configurationDocument, applicationDocument, session.GetUserSessionProxy(), translations, solution, accessControllerCache, session);

// A new record, bound to the controller as the edit page binds it, then stored.
IBusinessEntity customer = customers.InstantiateBusinessEntity(customers.MainBusinessEntity.Configuration.Base, true);
customers.MainBusinessEntity.Data = customer;
customer.Property("Name").Value = "Customer " + DateTime.Now.ToString("HHmmss");
customer.Property("Status").Value = "NEW";
if (!customers.Create(customer))
{
    foreach (Silver.Core.Error error in customers.Errors) Console.WriteLine(error.Message);
    return 1;
}

// The list page: the first page of the main list, serialized for the browser.
customers.MainList.GetEntities(customers.MainBusinessEntity.MakeSearchEntity(), customers.BusinessObjects, 0, 10);
Console.WriteLine(customers.SerializeMainList().OuterXml);
return 0;
