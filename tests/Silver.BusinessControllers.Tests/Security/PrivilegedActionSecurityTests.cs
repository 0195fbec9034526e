/*
 * Checks PrivilegedActionSecurity.IsAllowed against keys built here the way the facade builds
 * them: a hash of a random prefix, the entity, Allow and the solution, with the prefix's
 * characters spliced into the hash.
 */
using Silver.Security;

namespace Silver.BusinessControllers.Tests.Security
{
    public class PrivilegedActionSecurityTests
    {
        // The key as AccessControllerNewFacade.CreatePrivilegedSecurityAction makes it.
        private static string FacadeKey(string entityName, string solutionName)
        {
            // Four random characters salt the hash. Two go in at index 5 and two go in five
            // characters before the end, so a 64-character digest becomes a 68-character key.
            string randomString = Guid.NewGuid().ToString().Substring(0, 4);
            string privilegedKey = SecurityUtils.HashCode(randomString + entityName + "|Allow|" + solutionName);
            privilegedKey = privilegedKey.Insert(5, randomString.Substring(0, 2));
            return privilegedKey.Insert(privilegedKey.Length - 5, randomString.Substring(2, 2));
        }

        /// <summary>
        /// Only an Allow action whose key was made for the same entity passes; a key made for
        /// SilverRole is refused, and so is a Deny action.
        /// </summary>
        [Theory]
        [InlineData("BusinessEntitySecurity:Allow", "", true)]
        [InlineData("BusinessEntitySecurity:Allow", "key of other entity", false)]
        [InlineData("BusinessEntitySecurity:Deny", "", false)]
        public void AllowsOnlyTheFacadesKeyForItsEntity(string action, string change, bool allowed)
        {
            const string entity = "SilverUser", solution = "SilverCentral";
            string key = FacadeKey(change == "key of other entity" ? "SilverRole" : entity, change == "key of other solution" ? "Other" : solution);
            if (change == "altered") key = key.Substring(0, 20) + (key[20] == 'A' ? 'B' : 'A') + key.Substring(21);
            var actions = new PrivilegedActions
            {
                new PrivilegedActionSecurity(entity, action, "AccessControllerFacade", key, solution)
            };

            Assert.Equal(allowed, PrivilegedActionSecurity.IsAllowed(actions, entity));
        }
    }
}
