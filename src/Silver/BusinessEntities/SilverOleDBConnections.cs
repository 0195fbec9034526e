using Silver.Configuration;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// The connections of a solution's OleDB data domains (SolutionConfiguration.Domains.OleDB,
    /// found by their identifier), for the business objects, look-ups and basement calls that
    /// read them.
    /// </summary>
    public static class SilverOleDBConnections
    {
        /// <summary>
        /// The connection string of the solution's OleDB domain with that identifier; "" when the
        /// solution has no such domain.
        /// </summary>
        public static string ConnectionString(SilverSolutionConfiguration solution, string identifier)
        {
            SilverSolutionDomainOleDB domain = solution == null ? null : solution.Domains.OleDB.Find(d => d.Identifier == (identifier ?? ""));
            return domain != null && domain.ConnectionString != null ? domain.ConnectionString : "";
        }

    }
}
