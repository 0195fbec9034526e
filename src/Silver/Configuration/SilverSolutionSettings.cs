using System.Xml;

namespace Silver.Configuration
{
    /// <summary>
    /// The SolutionSettings element of a configuration document: solutionName, solutionLanguage
    /// (default "EN") and silverPartnerID (default ""). A document without one gives the defaults.
    /// </summary>
    public class SilverSolutionSettings
    {
        public SilverSolutionSettings(XmlNode node)
        {
            SolutionName = ConfigXml.Text(node, "solutionName");
            SolutionLanguage = ConfigXml.Text(node, "solutionLanguage", "EN");
            SilverPartnerID = ConfigXml.Text(node, "silverPartnerID");
        }

        public string SolutionName { get; set; }

        public string SolutionLanguage { get; set; }

        public string SilverPartnerID { get; set; }
    }
}
