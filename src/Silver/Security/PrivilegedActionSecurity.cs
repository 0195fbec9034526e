namespace Silver.Security
{
    /// <summary>
    /// A grant stamped on a controller, list or entity by the access controller facade. Its key is
    /// HashCode(four random characters + entity name + "|Allow|" + solution), with the first two
    /// random characters inserted at index 5 and the other two at length minus 5.
    /// </summary>
    public class PrivilegedActionSecurity
    {
        public const string AllowAction = "BusinessEntitySecurity:Allow";

        public PrivilegedActionSecurity(string entityName, string action, string grantedBy, string privilegedKey, string solutionName)
        {
            EntityName = entityName;
            Action = action;
            PrivilegedKey = privilegedKey;
            SolutionName = solutionName;
        }

        public string EntityName { get; }

        public string Action { get; }

        public string PrivilegedKey { get; }

        public string SolutionName { get; }

        /// <summary>
        /// True when the actions hold an allow action for the entity whose key rebuilds from its
        /// entity and solution names.
        /// </summary>
        public static bool IsAllowed(IEnumerable<PrivilegedActionSecurity> privilegedActions, string entityName)
        {
            if (privilegedActions == null || entityName == null) return false;
            return privilegedActions.Any(p => p != null && p.EntityName == entityName && p.Action == AllowAction
                                              && KeyMatches(p.PrivilegedKey, p.EntityName, p.SolutionName));
        }

        /// <summary>
        /// Takes the four random characters out of the key and compares the rest with the hash
        /// rebuilt from them, the entity name and the solution.
        /// </summary>
        public static bool KeyMatches(string privilegedKey, string entityName, string solutionName)
        {
            if (privilegedKey == null || entityName == null || solutionName == null || privilegedKey.Length < 14) return false;
            // The last two random characters went in at length minus 5 of the key that already
            // held the first two, which is length minus 7 of the whole key.
            int second = privilegedKey.Length - 7;
            string random = privilegedKey.Substring(5, 2) + privilegedKey.Substring(second, 2);
            string hash = privilegedKey.Remove(second, 2).Remove(5, 2);
            return hash == SecurityUtils.HashCode(random + entityName + "|Allow|" + solutionName);
        }
    }

    /// <summary>
    /// The privileged actions granted to a controller and handed on to its entities.
    /// </summary>
    public class PrivilegedActions : List<PrivilegedActionSecurity>
    {
    }
}
