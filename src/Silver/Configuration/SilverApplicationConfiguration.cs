using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// The application document, root element SilverApplication. Its attributes, each optional
    /// (text defaults to "", flags to false): useSilverCentralWebService, silverCentralWebserviceURL,
    /// silverCentralWebserviceHost, useSilverCentralConnectionString, userDatabaseConnectionString,
    /// userDatabaseOleDBType, userDatabaseIdentifier, instanceID, instanceNumber, instanceKey, and
    /// silverTranslationsDatabase and silverTranslationsConnectionString (read by
    /// BusinessControllerConfiguration). Each Solution child element is one solution
    /// (SilverSolutionConfiguration).
    /// </summary>
    public class SilverApplicationConfiguration
    {
        /// <summary>
        /// The configuration the host loaded for the whole process; code without a reference to
        /// it (ODataAuthorizationContext) reads it here. Null until the host assigns it.
        /// </summary>
        public static SilverApplicationConfiguration StaticApplicationConfiguration { get; set; }

        public SilverApplicationConfiguration(XmlDocument applicationDocument, string applicationDirectory)
        {
            XmlNode node = applicationDocument.SelectSingleNode("SilverApplication");
            UseSilverCentralWebService = ConfigXml.Bool(node, "useSilverCentralWebService");
            SilverCentralWebserviceURL = ConfigXml.Text(node, "silverCentralWebserviceURL");
            SilverCentralWebserviceHost = ConfigXml.Text(node, "silverCentralWebserviceHost");
            UseSilverCentralConnectionString = ConfigXml.Bool(node, "useSilverCentralConnectionString");
            UserDatabaseConnectionString = ConfigXml.Text(node, "userDatabaseConnectionString");
            UserDatabaseOleDBType = ConfigXml.Text(node, "userDatabaseOleDBType");
            UserDatabaseIdentifier = ConfigXml.Text(node, "userDatabaseIdentifier");
            InstanceID = ConfigXml.Text(node, "instanceID");
            InstanceNumber = ConfigXml.Text(node, "instanceNumber");
            InstanceKey = ConfigXml.Text(node, "instanceKey");
            Solutions = ConfigXml.List(node, "Solution", n => new SilverSolutionConfiguration(n, applicationDirectory));
        }

        public bool UseSilverCentralWebService { get; set; }

        public string SilverCentralWebserviceURL { get; set; } = "";

        public string SilverCentralWebserviceHost { get; set; } = "";

        public bool UseSilverCentralConnectionString { get; set; }

        public string UserDatabaseConnectionString { get; set; } = "";

        public string UserDatabaseOleDBType { get; set; } = "";

        public string UserDatabaseIdentifier { get; set; } = "";

        /// <summary>
        /// As written in the document: a GUID, or its encrypted text (the facade tells them apart).
        /// </summary>
        public string InstanceID { get; set; } = "";

        public string InstanceNumber { get; set; } = "";

        public string InstanceKey { get; set; } = "";

        public List<SilverSolutionConfiguration> Solutions { get; set; } = new List<SilverSolutionConfiguration>();
    }
}
