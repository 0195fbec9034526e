/*
 * Maps user lookups and edits onto the generic search, retrieve, create and update calls of
 * SilverCentralController. Most searches follow one pattern: MakeSearchEntity yields an entity
 * whose property values act as criteria, optional SearchOperator settings change how a column is
 * compared, and a parameterless SearchEntity or SearchEntities call then runs the query. That call
 * takes no argument, so it relies on the base controller keeping that entity as its current
 * criteria, and MakeSearchEntity must come before the criteria are set. Edits follow a second
 * pattern: RetrieveEntity loads a user by ID, properties change on its Data, and a parameterless
 * UpdateEntity saves it, again relying on state held by the base. The password reset methods add
 * to the inherited errors collection and return copies of user fields encrypted with a key derived
 * from a fresh reset GUID.
 */
namespace Silver.BusinessControllers
{
	public class SilverUserController : SilverCentralController
	{
		/// <summary>
		/// Hands the facade and the user configuration name to the base controller; the inherited
		/// search, retrieve and update calls below work against that configuration.
		/// </summary>
		public SilverUserController(AccessControllerNewFacade accessControllerFacade) : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USER)
		{
		}

		/// <summary>
		/// The cast to object makes the call bind to the inherited overload; passing the Guid
		/// directly would select this same method again and recurse without end.
		/// </summary>
		public BusinessEntities.SilverBusinessEntity RetrieveEntity(System.Guid userID)
		{
			return RetrieveEntity((object) userID);
		}

		public BusinessEntities.SilverBusinessEntityList SearchEntities()
		{
			// The base qualifier is needed because an unqualified call would pick this same
			// parameterless method and recurse; the unqualified SearchEntities() calls elsewhere
			// in this class reach the base through this wrapper.
			return base.SearchEntities();
		}

		public BusinessEntities.SilverBusinessEntity AnonymousUser()
		{
			// No query runs: the returned entity is only the search template filled with the fixed
			// anonymous ID and name from SilverUserSession, so callers get a user object with no
			// stored record behind it.
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = SilverUserSession.ANONYMOUS_USER;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = SilverUserSession.ANONYMOUS_USERNAME;

			return user;
		}

		public BusinessEntities.SilverBusinessEntity SearchByConsumerName(string consumerName)
		{
			// Works like a username lookup but is restricted to the consumer user type, so a
			// record of another type with the same name is not matched.
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = consumerName;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).Value = AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_CONSUMERUSER;
			return SearchEntity();
		}
		public BusinessEntities.SilverBusinessEntity SearchByUsername(string userName)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			return SearchEntity();
		}
		public BusinessEntities.SilverBusinessEntity SearchByUsername(string userName, System.Guid excludeUserID)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			// The ID filter uses NE, so a record whose ID equals excludeUserID is never returned
			// even when its name matches.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = excludeUserID;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).SearchOperator = "NE";
			return SearchEntity();
		}

		public BusinessEntities.SilverBusinessEntity SearchByUsername(string userName, string password)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			// The password is matched exactly as passed; no hashing happens here, whereas
			// CreateEntity stores SecurityUtils.HashCode of the password.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD).Value = password;
			return SearchEntity();
		}
		public BusinessEntities.SilverBusinessEntity SearchByEmail(string eMail, string solutionName, string userName)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).Value = eMail;

			// solutionName and userName must both be non-null because Length is read directly; an
			// empty string leaves that column out of the criteria.
			if (solutionName.Length > 0)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			}

			if (userName.Length > 0)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
				// A name containing a backslash is matched exactly and any other name as a
				// substring: for DOM\abc the operator is EQ, while for abc it is CONTAINS and
				// would also match xabcx.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).SearchOperator = (userName.Contains("\\") ? ("EQ") : ("CONTAINS"));
			}
			return SearchEntity();
		}

		public BusinessEntities.SilverBusinessEntityList SessionUsersByUsernamePassword(string userName, string password)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD).Value = password;
			// SessionUsers adds the active and non-consumer filters and may widen the result to
			// every user sharing the first match's profile.
			return SessionUsers(user);
		}

		public BusinessEntities.SilverBusinessEntityList SessionUsersByEmail(string email)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).Value = email;
			return SessionUsers(user);
		}
		public BusinessEntities.SilverBusinessEntityList SessionUsersByUserID(System.Guid userID)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = userID;
			return SessionUsers(user);
		}

		public BusinessEntities.SilverBusinessEntityList SessionUsersByUserKey(string userKey)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERKEY).Value = userKey;
			return SessionUsers(user);
		}

		/// <summary>
		/// Returns the prepared consumer criteria entity itself; no search is run here.
		/// </summary>
		public BusinessEntities.SilverBusinessEntity SessionConsumer(string consumerName, System.Guid consumerKey)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = consumerName;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).Value = AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_CONSUMERUSER;
			return user;
		}

		public BusinessEntities.SilverBusinessEntityList SearchByProfileID(System.Guid profileID)
		{
			// An empty profile ID returns null rather than an empty list, so callers must test for
			// null before iterating.
			if (profileID == System.Guid.Empty)
				return null;
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID).Value = profileID;
			return SearchEntities();
		}

		public BusinessEntities.SilverBusinessEntity SearchByPartnerID(System.Guid partnerID)
		{
			// An empty partner ID returns null before any criteria are built.
			if (partnerID == System.Guid.Empty)
				return null;
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PARTNERID).Value = partnerID;
			return SearchEntity();
		}

		public BusinessEntities.SilverBusinessEntity SearchByPasswordReset(System.Guid userId, System.Guid passwordReset)
		{
			// Either ID being Guid.Empty returns null before searching, so an empty reset token
			// never matches a record through this method.
			if (userId == System.Guid.Empty || passwordReset == System.Guid.Empty)
				return null;

			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = userId;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESET).Value = passwordReset;
			return SearchEntity();
		}

		public BusinessEntities.SilverBusinessEntityList SearchBySolution(string solutionName, System.Guid? userTypeID, System.Guid? userGroupID, System.Guid? userLevelID, string userName, int? blocked, int startRowIndex, int pageSize)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID).Value = userTypeID;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERGROUPID).Value = userGroupID;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERLEVELID).Value = userLevelID;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			// Substring matching applies only when a name is given; with a null name the operator
			// is set to empty text.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).SearchOperator = (userName != null) ? "Contains" : "";
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_BLOCKED).Value = blocked;
			// Expired is fixed to 0, and paging goes to the base: startRowIndex 20 with pageSize
			// 10 requests ten rows beginning at row index 20.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRED).Value = 0;
			return SearchEntities(startRowIndex, pageSize);
		}

		public BusinessEntities.SilverBusinessEntityList SearchBySolution(string solutionName, string accessControllerType)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).Value = accessControllerType;
			return SearchEntities();
		}

		public BusinessEntities.SilverBusinessEntityList SearchBySolution(string solutionName)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			return SearchEntities();
		}

		public void DelinkSolutionsUsers(string solutionName)
		{
			// Each user of the solution is saved with its solution column set to null, one
			// UpdateEntity call per user; the boolean results are not checked, so one failed save
			// does not stop the loop.
			BusinessEntities.SilverBusinessEntityList users = SearchBySolution(solutionName);
			foreach (BusinessEntities.SilverBusinessEntity user in users)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = null;
				UpdateEntity(user.Data);
			}
		}

		public BusinessEntities.SilverBusinessEntityList SearchByPartners(string excludingUserID, string partOfName)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PARTNERID).Value = null;
			// ISNOTNULL limits the results to users that have a partner ID.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PARTNERID).SearchOperator = "ISNOTNULL";
			// Both strings must be non-null; an empty excludingUserID adds no exclusion and an
			// empty partOfName adds no name filter.
			if (excludingUserID.Length > 0)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = excludingUserID;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).SearchOperator = "NE";
			}

			if (partOfName.Length > 0)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = partOfName;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).SearchOperator = "CONTAINS";
			}
			return SearchEntities();
		}

		public BusinessEntities.SilverBusinessEntityList SearchByUserControllerID(string solutionName, string userControllerID, string accessControllerType)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).Value = accessControllerType;
			// Only rows whose expired column is 0 are returned, matching the paged solution search
			// above.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRED).Value = 0;
			return SearchEntities();
		}
		public BusinessEntities.SilverBusinessEntity SearchByRefreshToken(string refreshToken)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();
			// Matches on the token value alone, with no expiry or active check; the two-argument
			// overload adds those.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKEN).Value = refreshToken;
			return SearchEntity();

		}

		public BusinessEntities.SilverBusinessEntity SearchByRefreshToken(string username, string refreshToken)
		{
			BusinessEntities.SilverBusinessEntity user = MakeSearchEntity();

			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = username;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKEN).Value = refreshToken;
			// The expiry filter compares with GE against the current local time, so a token
			// expiring at 10:00 is found at 09:59 but not at 10:01; the user must also be active.
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value = System.DateTime.Now;
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).SearchOperator = "GE";
			user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACTIVE).Value = 1;
			return SearchEntity();
		}

		public bool ResetPassword(System.Guid userID, out System.Guid passwordReset)
		{
			// When no user has userID, passwordReset is Guid.Empty and the result is false;
			// otherwise the new GUID is stored and the result is whatever the parameterless
			// UpdateEntity reports for the entity just retrieved.
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				passwordReset = System.Guid.NewGuid();
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESET).Value = passwordReset;
				return UpdateEntity();
			}
			else
			{
				passwordReset = System.Guid.Empty;
				return false;
			}
		}
		public bool ActivateVerification(System.Guid userID, string mobile)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				// Turns two-step verification on and stores the mobile number in one save; returns
				// false when the user does not exist.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USETWOSTEPVERIFICATION).Value = 1;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_MOBILE).Value = mobile;
				return UpdateEntity();

			}
			else
				return false;

		}
		public bool ResetVerification(System.Guid userID)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				// Clears only the two-step flag; the stored mobile number is left as it was.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USETWOSTEPVERIFICATION).Value = 0;
				return UpdateEntity();
			}
			else
				return false;
		}
		public bool LinkUserControllerID(System.Guid userID, string userControllerID)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				// Returns false when no user has userID; otherwise the result of saving the new
				// controller ID.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;
				return UpdateEntity();
			}
			else
				return false;
		}

		public bool LinkProfileID(System.Guid userID, System.Guid profileID)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				// The stored profile ID is what SessionUsers uses to gather every user sharing
				// this profile into one session list.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID).Value = profileID;
				return UpdateEntity();
			}
			else
				return false;
		}

		public bool CreateEntity(System.Guid userID, string solutionName, string userName, string password, string email, System.Guid accessControllerID, string languageCode, System.Guid? userTypeID, System.Guid? userGroupID, System.Guid? userLevelID, System.DateTime? expirationDate, string userControllerID)
		{
			// InstantiateEntity(true) yields a fresh entity to fill; the password column receives
			// SecurityUtils.HashCode of the plain text, not the text itself.
			BusinessEntities.IBusinessEntity user = InstantiateEntity(true);
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = userID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD).Value = Silver.Security.SecurityUtils.HashCode(password);
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).Value = email;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERID).Value = accessControllerID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_LANGUAGECODE).Value = languageCode;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID).Value = userTypeID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERGROUPID).Value = userGroupID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERLEVELID).Value = userLevelID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRATIONDATE).Value = expirationDate;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;

			// SetCreatedModified runs before CreateEntity so the record carries those values when
			// it is inserted; the boolean from CreateEntity is returned as is.
			SetCreatedModified(user);

			return CreateEntity(user);
		}

		public bool CreateEntity(System.Guid userID, string solutionName, string userName, string password, string email, System.Guid accessControllerID, bool blocked)
		{
			// Unlike the longer overload, the expiration date is set to null and blocked is stored
			// as 1 or 0, while language, type, group, level and controller ID are not set.
			BusinessEntities.IBusinessEntity user = InstantiateEntity(true);
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value = userID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD).Value = Silver.Security.SecurityUtils.HashCode(password);
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).Value = email;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERID).Value = accessControllerID;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRATIONDATE).Value = null;
			user.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_BLOCKED).Value = (blocked) ? 1 : 0;

			SetCreatedModified(user);

			return CreateEntity(user);
		}

		public void UpdateEntity(System.Guid userID, System.Guid userTypeID, string userName, string email, bool blocked, bool changePassword, string userControllerID, System.DateTime? expirationDate)
		{
			// Nothing is reported to the caller: a missing user is skipped without an error and
			// the UpdateEntity result is discarded.
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID).Value = userTypeID;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).Value = email;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_BLOCKED).Value = (blocked) ? 1 : 0;
				// Booleans are stored as 1 or 0 in the blocked and change password columns.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_CHANGEPASSWORD).Value = (changePassword) ? 1 : 0;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID).Value = userControllerID;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRATIONDATE).Value = expirationDate;
				UpdateEntity();
			}

		}

		public void UpdateEntity(System.Guid userID, string userName, string password, string email, bool blocked, System.DateTime? expirationDate)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).Value = userName;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).Value = email;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_BLOCKED).Value = (blocked) ? 1 : 0;
				// A null or empty password keeps the stored hash; any other value is hashed with
				// HashCode before saving.
				if (password != null && password.Length > 0)
					user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD).Value = Silver.Security.SecurityUtils.HashCode(password);
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EXPIRATIONDATE).Value = expirationDate;
				UpdateEntity();
			}

		}

		public void UpdateEntity(System.Guid userID, System.Guid refreshToken, System.DateTime refreshTokenExpirationDate)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				// The token and expiry written here are what SearchByRefreshToken with a username
				// later matches, and only until this expiry date.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKEN).Value = refreshToken;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_REFRESHTOKENEXPIRATIONDATE).Value = refreshTokenExpirationDate;
				UpdateEntity();
			}

		}

		public void UpdateEntity(System.Guid userID, System.Guid? userTypeID, System.Guid? userGroupID, System.Guid? userLevelID)
		{
			BusinessEntities.SilverBusinessEntity user = RetrieveEntity(userID);
			if (user != null)
			{
				// Null arguments are written as-is, so a null type, group or level puts null into
				// that column instead of keeping its old value.
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERTYPEID).Value = userTypeID;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERGROUPID).Value = userGroupID;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERLEVELID).Value = userLevelID;
				UpdateEntity();
			}

		}

		public bool ResetPasswordByUsername(string username, string filterSolutionName, out System.Guid passwordReset, out string userID, out string userName, out string emailAddress, out string solutionName)
		{
			// Every out value starts empty, so callers get Guid.Empty and empty strings whenever
			// success stays false.
			passwordReset = System.Guid.Empty;
			userID = "";
			userName = "";
			emailAddress = "";
			solutionName = "";

			bool success = false;

			BusinessEntities.SilverBusinessEntity user = SearchByUsername(username);

			if (user != null)
			{
				// With a solution filter, a user found under a different solution gets an error
				// and is left unchanged; an empty filter accepts any solution. filterSolutionName
				// must not be null.
				if (filterSolutionName.Length > 0 && user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString != filterSolutionName)
				{
					errors.Add(new Core.Error(string.Format("Can not find user {0} in solution {1}", username, filterSolutionName)));
				}
				else
				{
					System.Guid newPasswordReset = System.Guid.NewGuid();

					user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESET).Value = newPasswordReset;
					// The reset GUID and the local time it was issued are saved together; the out
					// values are filled only after that save succeeds.
					user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESETDATE).Value = System.DateTime.Now;

					if (UpdateEntity(user.Data))
					{
						// GenerateKey derives the encryption key from the new reset GUID with 1 as
						// its second argument; ID, name, email and solution are each encrypted
						// with that key, so decrypting them needs the same key rebuilt from
						// passwordReset.
						string key = Silver.Security.SecurityUtils.GenerateKey(newPasswordReset, 1);
						passwordReset = newPasswordReset;
						userID = Silver.Security.SecurityUtils.Encrypt(user.Data.KeyProperty.ValueToString, key);
						userName = Silver.Security.SecurityUtils.Encrypt(user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).ValueToString, key);
						emailAddress = Silver.Security.SecurityUtils.Encrypt(user.Data.Property((AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL)).ValueToString, key);
						solutionName = Silver.Security.SecurityUtils.Encrypt(user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString, key);
						success = true;
					}
				}
			}
			else
			{
				// A missing user adds an error naming the username and leaves success false.
				errors.Add(new Core.Error(string.Format("Can not find user {0}", username)));
			}

			return success;
		}

		public bool ResetPasswordByEmail(string email, string filterSolutionName, string filterUserName, out System.Guid passwordReset, out string userID, out string userName, out string emailAddress, out string solutionName)
		{
			passwordReset = System.Guid.Empty;
			userID = "";
			userName = "";
			emailAddress = "";
			solutionName = "";

			bool success = false;

			// The solution and name filters are part of the email search itself, so no separate
			// solution check is needed here; see SearchByEmail for the EQ versus CONTAINS rule on
			// names.
			BusinessEntities.SilverBusinessEntity user = SearchByEmail(email, filterSolutionName, filterUserName);

			if (user != null)
			{
				System.Guid newPasswordReset = System.Guid.NewGuid();

				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESET).Value = newPasswordReset;
				user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORDRESETDATE).Value = System.DateTime.Now;

				// Same scheme as ResetPasswordByUsername: the out values are set only after the
				// save succeeds, each field encrypted with the key derived from the new GUID.
				if (UpdateEntity(user.Data))
				{
					string key = Silver.Security.SecurityUtils.GenerateKey(newPasswordReset, 1);
					passwordReset = newPasswordReset;
					userID = Silver.Security.SecurityUtils.Encrypt(user.Data.KeyProperty.ValueToString, key);
					userName = Silver.Security.SecurityUtils.Encrypt(user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME).ValueToString, key);
					emailAddress = Silver.Security.SecurityUtils.Encrypt(user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL).ValueToString, key);
					solutionName = Silver.Security.SecurityUtils.Encrypt(user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString, key);
					success = true;
				}
			}
			else
			{
				// A missing user adds an error naming the email address and leaves every out value
				// empty.
				errors.Add(new Core.Error(string.Format("Can not reset password for user having email address {0}", email)));
			}

			return success;

		}

		private BusinessEntities.SilverBusinessEntityList SessionUsers(BusinessEntities.SilverBusinessEntity searchEntity)
		{
			// The passed criteria are changed in place: active must be 1 and the type must not be
			// consumer, replacing any value a caller set for those two columns.
			searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACTIVE).Value = 1;

			searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).Value = AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_CONSUMERUSER;
			searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).SearchOperator = "NE";

			// Only the first row is fetched, starting at index 0 with a page size of 1.
			Silver.BusinessEntities.SilverBusinessEntityList users = SearchEntities(0, 1);
			if (users.Count > 0)
			{
				var pivot = users[0];
				object profileID = pivot.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID).Value;
				// A non-empty profile ID starts a new search on that profile alone, so the result
				// holds every user sharing it, without the active and type filters of the first
				// search; without a profile the list has zero or one entry.
				if (profileID != null && profileID.ToString().Length > 0)
				{
					searchEntity = MakeSearchEntity();
					searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID).Value = profileID;
					users = SearchEntities();
				}
			}

			return users;
		}
	}
}
