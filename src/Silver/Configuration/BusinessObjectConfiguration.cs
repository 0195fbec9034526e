using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A BusinessObject element of the document's BusinessObjects: name, domain ("OleDB",
    /// "OData", "ESERepository" or "ESCRepository"), and the settings of its domain:
    /// serviceRootURL and resourcePath (OData), oleDBConnectionString (the repositories). Base
    /// entities name their business object by name and domain.
    /// </summary>
    public class BusinessObjectConfiguration
    {
        public BusinessObjectConfiguration(XmlNode node)
        {
            Name = ConfigXml.Text(node, "name");
            Domain = ConfigXml.Text(node, "domain");
            Domains.OData.ServiceRootURL = ConfigXml.Text(node, "serviceRootURL");
            Domains.OData.ResourcePath = ConfigXml.Text(node, "resourcePath");
            string repositoryConnectionString = ConfigXml.Text(node, "oleDBConnectionString");
            Domains.ESERepository.OleDBConnectionString = repositoryConnectionString;
            Domains.ESCRepository.OleDBConnectionString = repositoryConnectionString;
        }

        public string Name { get; set; }

        public string Domain { get; set; }

        public BusinessObjectDomains Domains { get; } = new BusinessObjectDomains();
    }

    public class BusinessObjectDomains
    {
        public BusinessObjectDomainOData OData { get; } = new BusinessObjectDomainOData();

        public BusinessObjectDomainRepository ESERepository { get; } = new BusinessObjectDomainRepository();

        public BusinessObjectDomainRepository ESCRepository { get; } = new BusinessObjectDomainRepository();
    }

    public class BusinessObjectDomainOData
    {
        public string ServiceRootURL { get; set; }

        public string ResourcePath { get; set; }
    }

    public class BusinessObjectDomainRepository
    {
        public string OleDBConnectionString { get; set; }
    }
}
