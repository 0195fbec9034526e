/*
 * Runs the special functions that SilverRequestHandler.SpecialFunction picks by name, each on the
 * central store through the facade or a controller built on it. Every function reads XML-encoded
 * strings from the input dictionary through Value, which decodes them by data type, and returns
 * true only on success. Encoded answers are written to output only once the work has succeeded,
 * except in RegisterDomains, which answers every key. Errors from the controllers and the facade
 * are copied into the caller's list, and a function fails when that list is not empty at its
 * check.
 */
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Core;

namespace Silver.Service
{
    /// <summary>
    /// The special functions, on the central store's controllers. Input values come encoded as
    /// the requests write them (Utils.XmlEncode), and output values go back the same way.
    /// </summary>
    public static class SilverCentralFunctions
    {
        /// <summary>
        /// A user of the solution under its default access controller; answers SilverUserID,
        /// UserHID and AccessControllerType of the stored record.
        /// </summary>
        public static bool CreateUser(AccessControllerNewFacade facade, Dictionary<string, string> input, Dictionary<string, string> output, Errors errors)
        {
            string solution = Value<string>(input, "Solution", "string");
            // The default access controller is the first one in the solution's list whose
            // use-as-default column reads "1"; if several carry that flag, the earlier one wins.
            SilverBusinessEntity accessController = facade.GetSilverAccessControllers(solution).Find(a => a.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT).ValueToString == "1");
            if (accessController == null)
            {
                errors.Add(new Error("Solution '" + solution + "' has no default access controller."));
                return false;
            }

            // A missing or empty SilverUserID gets a fresh GUID, so callers may leave it out and
            // learn it from the SilverUserID output.
            Guid userID = Value<Guid?>(input, "SilverUserID", "guid") ?? Guid.Empty;
            if (userID == Guid.Empty) userID = Guid.NewGuid();
            SilverUserController users = new SilverUserController(facade);
            // The access controller's key property is cast straight to Guid; the remaining
            // optional inputs decode to null when absent.
            bool result = users.CreateEntity(userID, solution, Value<string>(input, "UserName", "string"), Value<string>(input, "Password", "string"), Value<string>(input, "Email", "string"),
                (Guid)accessController.Data.KeyProperty.Value, null, Value<Guid?>(input, "UserTypeID", "guid"), null, null, Value<DateTime?>(input, "ExpirationDate", "date"),
                Value<string>(input, "UserControllerID", "string"));
            // The record is read back only after a successful create, so UserHID and
            // AccessControllerType come from the stored record, not from the input.
            SilverBusinessEntity user = result ? users.RetrieveEntity(userID) : null;
            errors.AddRange(users.Errors);
            // Any error in the list fails the call, including controller errors reported alongside
            // a successful create, and nothing is written to output then.
            if (user == null || errors.Count > 0) return false;

            output.Add("SilverUserID", Utils.XmlEncode(userID, "guid"));
            output.Add("UserHID", user.Data.Property("UserHID").ValueToString);
            output.Add("AccessControllerType", user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString);
            return true;
        }

        /// <summary>
        /// Sets the expiration date of the user named by UserID and writes no output; an absent
        /// ExpirationDate decodes to null, so the date is set to null.
        /// </summary>
        public static bool ExpireUser(AccessControllerNewFacade facade, Dictionary<string, string> input, Errors errors)
        {
            // A missing UserID becomes Guid.Empty and is looked up as such.
            Guid userID = Value<Guid?>(input, "UserID", "guid") ?? Guid.Empty;
            SilverUserController users = new SilverUserController(facade);
            SilverBusinessEntity user = users.RetrieveEntity(userID);
            // A user counts as found only when a record came back and its key property holds a
            // value.
            bool result = user != null && user.Data.KeyProperty.Value != null;
            if (result)
            {
                user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRATIONDATE).Value = Value<DateTime?>(input, "ExpirationDate", "date");
                result = users.UpdateEntity(user.Data);
            }
            else if (users.Errors.Count == 0)
            {
                // This message is added only when the controller reported nothing itself, so one
                // missing user does not give two errors.
                errors.Add(new Error("No user " + userID + "."));
            }
            errors.AddRange(users.Errors);
            // Success needs the update to succeed and no errors at all, the controller's included.
            return result && errors.Count == 0;
        }

        /// <summary>
        /// Each domain sent ("solution|domain|identifier", see DomainRegistration) becomes a
        /// domain record of its solution, unless the solution already holds it; the answer for
        /// each is "true", or why it is not registered.
        /// </summary>
        public static bool RegisterDomains(AccessControllerNewFacade facade, SilverWebServiceSessionBase session, Dictionary<string, string> input, Dictionary<string, string> output)
        {
            // Only the keys are read, and their input values are ignored; every key gets exactly
            // one output entry under the same key, and the function itself always returns true.
            foreach (string key in input.Keys)
            {
                string[] parts = key.Split('|');
                // A key that does not split into exactly three parts skips the solution search;
                // "S|d|i", for example, gives solution name S, domain d and identifier i.
                SilverBusinessEntity solution = parts.Length == 3 ? new SilverSolutionController(facade).SearchEntity(parts[0]) : null;
                if (solution == null)
                {
                    output.Add(key, "unknown solution or no domain key");
                    continue;
                }
                SilverSolutionDomainController domains = new SilverSolutionDomainController(facade);
                // The search entity's properties act as criteria for the facade search below:
                // solution key, domain and identifier must all match.
                IBusinessEntity held = domains.MakeSearchEntity().Data;
                held.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONID).Value = solution.Data.KeyProperty.Value;
                held.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_DOMAIN).Value = parts[1];
                held.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_IDENTIFIER).Value = parts[2];
                // The || short-circuits: when one match already exists, nothing is created and the
                // key still answers "true".
                bool registered = facade.SearchEntities(domains.Controller, 0, 1).Count > 0 || domains.CreateEntity((Guid)solution.Data.KeyProperty.Value, parts[1], parts[2], session.InstanceID, null);
                // A failed create answers the controller's error messages joined with "; ".
                output.Add(key, registered ? "true" : string.Join("; ", domains.Errors.Select(e => e.Message)));
            }
            return true;
        }

        /// <summary>
        /// A new password-reset key for the user found by e-mail address (or by name without
        /// one), within the solution when one is named.
        /// </summary>
        public static bool ResetUserPassword(AccessControllerNewFacade facade, Dictionary<string, string> input, Dictionary<string, string> output, Errors errors)
        {
            // Absent inputs become "" so that the length tests below can choose the lookup path.
            string email = Value<string>(input, "EmailAddress", "string") ?? "";
            string userName = Value<string>(input, "UserName", "string") ?? "";
            string solution = Value<string>(input, "SolutionName", "string") ?? "";
            Guid passwordReset;
            string userID, foundName, foundEmail, foundSolution;
            // A non-empty e-mail address selects the e-mail path, which also receives the user
            // name; otherwise the user name alone is used.
            bool result = email.Length > 0
                ? facade.ResetUserPasswordByEmail(email, solution, userName, "", out passwordReset, out userID, out foundName, out foundEmail, out foundSolution)
                : facade.ResetUserPasswordByName(userName, solution, "", out passwordReset, out userID, out foundName, out foundEmail, out foundSolution);
            // Facade errors are copied whether or not the reset succeeded.
            errors.AddRange(facade.Errors);
            if (!result) return false;

            output.Add("PasswordReset", Utils.XmlEncode(passwordReset, "guid"));
            output.Add("UserID", userID);
            output.Add("UserName", foundName);
            output.Add("EmailAddress", foundEmail);
            output.Add("SolutionName", foundSolution);
            return true;
        }

        /// <summary>
        /// A new password-reset key for the profile found by e-mail address (or by profile name
        /// without one); answers ProfileID, PasswordReset and EmailAddress.
        /// </summary>
        public static bool ResetProfilePassword(AccessControllerNewFacade facade, Dictionary<string, string> input, Dictionary<string, string> output, Errors errors)
        {
            string email = Value<string>(input, "EmailAddress", "string") ?? "";
            // ?? binds tighter than ?:, so with an e-mail address the name is "" and the search
            // uses the address alone.
            string name = email.Length > 0 ? "" : Value<string>(input, "ProfileName", "string") ?? "";
            SilverProfileController profiles = new SilverProfileController(facade);
            SilverBusinessEntity search = profiles.MakeSearchEntity();
            search.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL).Value = email;
            search.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PROFILENAME).Value = name;
            // With both criteria empty there is no search, and profile stays null; otherwise only
            // the first row of a one-row page is used.
            SilverBusinessEntity profile = email.Length + name.Length > 0 ? facade.SearchEntities(profiles.Controller, 0, 1).FirstOrDefault() : null;
            errors.AddRange(facade.Errors);
            if (profile == null)
            {
                // Only one of e-mail and name is non-empty here, so the message names whichever
                // was given.
                errors.Add(new Error("Can not reset password for profile " + email + name + "."));
                return false;
            }

            // A new reset key and the local time of the reset are stored on the profile before the
            // update.
            Guid passwordReset = Guid.NewGuid();
            profile.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORDRESET).Value = passwordReset;
            profile.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORDRESETDATE).Value = DateTime.Now;
            // Profile errors are copied only when the update fails; the check below also counts
            // any errors from the facade search.
            if (!profiles.UpdateEntity(profile.Data)) errors.AddRange(profiles.Errors);
            if (errors.Count > 0) return false;

            output.Add("ProfileID", Utils.XmlEncode(profile.Data.KeyProperty.Value, "guid"));
            output.Add("PasswordReset", Utils.XmlEncode(passwordReset, "guid"));
            output.Add("EmailAddress", profile.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL).ValueToString);
            return true;
        }

        /// <summary>
        /// Returns default(T), which is null for the nullable and reference types used here, when
        /// the key is absent; otherwise the decoded object is cast to T, so the data type name must
        /// match T.
        /// </summary>
        private static T Value<T>(Dictionary<string, string> input, string name, string dataType)
        {
            return input.TryGetValue(name, out string text) ? (T)Utils.XmlDecode(text, dataType) : default(T);
        }
    }
}
