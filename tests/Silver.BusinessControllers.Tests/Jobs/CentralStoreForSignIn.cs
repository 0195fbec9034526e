using System.Data.OleDb;
using System.Xml;
using Silver.BusinessControllers.Tests.Controllers;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// The shipped application folder in local mode (its central.db), the sign-in facade built on
    /// it as the host builds it, and users created through SilverUserController as administration
    /// creates them (the password hashed with SecurityUtils.HashCode).
    /// </summary>
    public sealed class CentralStoreForSignIn : IDisposable
    {
        public static readonly Guid InternalAccessControllerID = Guid.Parse("d67f005e-e282-4778-b3c0-8d203aed2ec0");

        public CentralStoreForSignIn()
        {
            Sample = new SampleSolution();
        }

        public SampleSolution Sample { get; }
        public AppFolder App => Sample.App;
        public XmlDocument ApplicationDocument => Sample.ApplicationDocument;
        public SilverSolutionConfiguration Solution => Sample.Solution;
        public AccessControllerCache Cache => Sample.AccessControllerCache;

        public AccessControllerNewFacade Facade(SilverUserSession session = null)
        {
            return Sample.Facade(session);
        }

        public Guid CreateUser(string userName, string password, DateTime? expirationDate = null, string userControllerID = null, string solution = "Sample", Guid? accessControllerID = null)
        {
            Guid userID = Guid.NewGuid();
            SilverUserController users = new SilverUserController(Facade());
            Assert.True(users.CreateEntity(userID, solution, userName, password, userName + "@example.com", accessControllerID ?? InternalAccessControllerID, "EN", null, null, null, expirationDate, userControllerID), string.Join("; ", users.Errors.Select(e => e.Message)));
            return userID;
        }

        /// <summary>
        /// Rows that no first-commit code writes (preferences, consumer keys, sample records).
        /// </summary>
        public void Sql(string database, string sql, params object[] values)
        {
            using OleDbConnection connection = new OleDbConnection("Data Source=|DataDirectory|" + database);
            connection.Open();
            OleDbCommand command = new OleDbCommand(sql, connection);
            foreach (object value in values) command.Parameters.AddWithValue("p" + command.Parameters.Count, value);
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Sample.Dispose();
        }
    }
}
