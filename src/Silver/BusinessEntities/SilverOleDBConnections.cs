using System.Data.OleDb;
using Silver.Configuration;
using Silver.Core;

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

        /// <summary>
        /// An open connection on the solution's OleDB domain with that identifier, for the caller
        /// to dispose; null, with an error, when there is no such domain or it does not open.
        /// </summary>
        public static OleDbConnection Open(SilverSolutionConfiguration solution, string identifier, Errors errors)
        {
            string connectionString = ConnectionString(solution, identifier);
            if (connectionString.Length > 0) return Open(connectionString, errors);
            errors.Add(new Error("No OleDB domain [" + identifier + "] with a connection string in solution [" + (solution != null ? solution.Name : "") + "]"));
            return null;
        }

        /// <summary>
        /// An open connection on that connection string, for the caller to dispose; null, with an
        /// error, when it does not open.
        /// </summary>
        public static OleDbConnection Open(string connectionString, Errors errors)
        {
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(connectionString);
                connection.Open();
                return connection;
            }
            catch (Exception e)
            {
                if (connection != null) connection.Dispose();
                errors.Add(new Error("OleDB connection failed: " + e.Message));
                return null;
            }
        }
    }
}
