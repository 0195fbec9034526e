using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// A LookUps/LookUp element: name, domain (default "OleDB"), domainIdentifier (the solution
    /// domain it reads), and for OleDB connectionString (default "": the domain's), table,
    /// valueField (the stored value) and textField (the shown text).
    /// </summary>
    public class LookUpConfiguration
    {
        private LookUpConfiguration()
        {
        }

        public LookUpConfiguration(XmlNode node)
        {
            Name = ConfigXml.Text(node, "name");
            Domain = ConfigXml.Text(node, "domain", "OleDB");
            DomainIdentifier = ConfigXml.Text(node, "domainIdentifier");
            Domains.OleDB.ConnectionString = ConfigXml.Text(node, "connectionString");
            Domains.OleDB.Table = ConfigXml.Text(node, "table");
            Domains.OleDB.ValueField = ConfigXml.Text(node, "valueField");
            Domains.OleDB.TextField = ConfigXml.Text(node, "textField");
        }

        public string Name { get; set; }

        public string Domain { get; set; }

        public string DomainIdentifier { get; set; }

        public LookUpDomains Domains { get; } = new LookUpDomains();
    }

    public class LookUpDomains
    {
        public LookUpDomainOleDB OleDB { get; } = new LookUpDomainOleDB();
    }

    public class LookUpDomainOleDB
    {
        public string ConnectionString { get; set; }

        public string Table { get; set; }

        public string ValueField { get; set; }

        public string TextField { get; set; }
    }
}
