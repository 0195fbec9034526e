using Silver.Rules.Interfaces;
using System.Collections.Specialized;
using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// One Solution element of the application document. Attributes (text defaults to ""): name,
    /// id, businessControllersConfigurationFile (a file under the application's xml folder),
    /// smtpServerAddress, smtpServerPort (default 25), enableSSL (default false),
    /// smtpServerUsername, smtpServerPassword, smtpServerUserDomain, mailFromAddress and defaultUI
    /// (the theme's UI folder). Its data domains are the child elements OleDB, OData and Twilio.
    /// </summary>
    public class SilverSolutionConfiguration : IRuleSilverSolutionConfiguration
    {
        public SilverSolutionConfiguration()
        {
        }

        public SilverSolutionConfiguration(XmlNode node, string applicationDirectory)
        {
            ApplicationDirectory = applicationDirectory ?? "";
            Name = ConfigXml.Text(node, "name");
            ID = ConfigXml.Text(node, "id");
            BusinessControllersConfigurationFile = ConfigXml.Text(node, "businessControllersConfigurationFile");
            SmtpServerAddress = ConfigXml.Text(node, "smtpServerAddress");
            SmtpServerPort = ConfigXml.Int(node, "smtpServerPort", 25);
            EnableSSL = ConfigXml.Bool(node, "enableSSL");
            SmtpServerUsername = ConfigXml.Text(node, "smtpServerUsername");
            SmtpServerPassword = ConfigXml.Text(node, "smtpServerPassword");
            SmtpServerUserDomain = ConfigXml.Text(node, "smtpServerUserDomain");
            MailFromAddress = ConfigXml.Text(node, "mailFromAddress");
            SilverTheme.DefaultUI = ConfigXml.Text(node, "defaultUI");
            Domains.OleDB = ConfigXml.List(node, "OleDB", n => new SilverSolutionDomainOleDB(n));
            Domains.OData = ConfigXml.List(node, "OData", n => new SilverSolutionDomainOData(n));
            Domains.Twilio = ConfigXml.List(node, "Twilio", n => new SilverSolutionDomainTwilio(n));
        }

        public string Name { get; set; } = "";

        /// <summary>
        /// The solution's GUID as text.
        /// </summary>
        public string ID { get; set; } = "";

        public string ApplicationDirectory { get; set; } = "";

        public string BusinessControllersConfigurationFile { get; set; } = "";

        public SilverSolutionDomains Domains { get; } = new SilverSolutionDomains();

        public string SmtpServerAddress { get; set; } = "";

        public int SmtpServerPort { get; set; } = 25;

        public bool EnableSSL { get; set; }

        public string SmtpServerUsername { get; set; } = "";

        public string SmtpServerPassword { get; set; } = "";

        public string SmtpServerUserDomain { get; set; } = "";

        public string MailFromAddress { get; set; } = "";

        public SilverTheme SilverTheme { get; } = new SilverTheme();
    }

    public class SilverTheme
    {
        public string DefaultUI { get; set; } = "";
    }

    /// <summary>
    /// The data domains of a solution, by kind; base entities and look-ups name one by its
    /// identifier.
    /// </summary>
    public class SilverSolutionDomains
    {
        public List<SilverSolutionDomainOleDB> OleDB { get; set; } = new List<SilverSolutionDomainOleDB>();

        public List<SilverSolutionDomainOData> OData { get; set; } = new List<SilverSolutionDomainOData>();

        public List<SilverSolutionDomainTwilio> Twilio { get; set; } = new List<SilverSolutionDomainTwilio>();
    }

    /// <summary>
    /// An OleDB element: identifier, connectionString.
    /// </summary>
    public class SilverSolutionDomainOleDB
    {
        public SilverSolutionDomainOleDB()
        {
        }

        public SilverSolutionDomainOleDB(XmlNode node)
        {
            Identifier = ConfigXml.Text(node, "identifier");
            ConnectionString = ConfigXml.Text(node, "connectionString");
        }

        public string Identifier { get; set; } = "";

        public string OleDBType { get; set; } = "";

        public string ConnectionString { get; set; } = "";
    }

    /// <summary>
    /// An OData element: domain (default "OData"), identifier, oDataType ("OData" or
    /// "ExactOnline", default "OData"), baseURL, clientID, clientSecret, authorizationProfileId
    /// (null when absent), and Property children (name, value) for the extended properties.
    /// </summary>
    public class SilverSolutionDomainOData
    {
        public SilverSolutionDomainOData(XmlNode node)
        {
            Domain = ConfigXml.Text(node, "domain", "OData");
            Identifier = ConfigXml.Text(node, "identifier");
            ODataType = ConfigXml.Text(node, "oDataType", "OData");
            BaseURL = ConfigXml.Text(node, "baseURL");
            ClientID = ConfigXml.Text(node, "clientID");
            ClientSecret = ConfigXml.Text(node, "clientSecret");
            AuthorizationProfileId = ConfigXml.Text(node, "authorizationProfileId", null);
            foreach (XmlNode property in ConfigXml.Nodes(node, "Property"))
            {
                ExtendedProperties.Add(ConfigXml.Text(property, "name"), ConfigXml.Text(property, "value"));
            }
        }

        public string Domain { get; set; }

        public string Identifier { get; set; }

        public string ODataType { get; set; }

        public string BaseURL { get; set; }

        public string ClientID { get; set; }

        public string ClientSecret { get; set; }

        public string AuthorizationProfileId { get; set; }

        public NameValueCollection ExtendedProperties { get; } = new NameValueCollection();
    }

    /// <summary>
    /// A Twilio element: main (default false; a solution verifies users only when one
    /// of its Twilio domains is main).
    /// </summary>
    public class SilverSolutionDomainTwilio
    {
        public SilverSolutionDomainTwilio(XmlNode node)
        {
            Main = ConfigXml.Bool(node, "main");
        }

        public bool Main { get; set; }
    }
}
