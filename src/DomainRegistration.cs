using System.Data.Common;

using Silver.Core;
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// The data domains (OleDB and OData identifiers) of an application's solutions, and which of
    /// them the central store has registered. A domain is keyed "solution|domain|identifier"; the
    /// central service answers each key it registered with "true".
    /// </summary>
    public class DomainRegistration
    {
        private List<SilverSolutionConfiguration> solutions;
        private HashSet<string> registeredDomains = new HashSet<string>();
        private Errors errors = new Errors();

        public DomainRegistration(List<SilverSolutionConfiguration> solutions)
        {
            this.solutions = solutions;
        }

        public Errors Errors
        {
            get { return errors; }
        }

        public Dictionary<string, string> GetUnregisteredDomains()
        {
            return GetUnregisteredDomains(null);
        }

        /// <summary>
        /// The domains not registered yet, of one solution, or of all when solutionName is null.
        /// </summary>
        public Dictionary<string, string> GetUnregisteredDomains(string solutionName)
        {
            Dictionary<string, string> domains = new Dictionary<string, string>();
            foreach (SilverSolutionConfiguration solution in solutions.Where(s => solutionName == null || s.Name == solutionName))
            {
                IEnumerable<string> keys = solution.Domains.OleDB.Select(d => solution.Name + "|OleDB|" + d.Identifier)
                    .Concat(solution.Domains.OData.Select(d => solution.Name + "|" + d.Domain + "|" + d.Identifier));
                foreach (string key in keys.Where(k => !registeredDomains.Contains(k)))
                {
                    domains[key] = solution.Name;
                }
            }
            return domains;
        }

        /// <summary>
        /// Records the central service's answer; a domain it did not register is an error.
        /// </summary>
        public bool RegisterDomains(Dictionary<string, string> outputProperties)
        {
            errors.Clear();
            foreach (KeyValuePair<string, string> domain in outputProperties)
            {
                if (domain.Value == "true")
                {
                    registeredDomains.Add(domain.Key);
                }
                else
                {
                    errors.Add(new Error("DomainRegistration.RegisterDomains: Domain [" + domain.Key + "] not registered: " + domain.Value));
                }
            }
            return errors.Count == 0;
        }
    }
}
