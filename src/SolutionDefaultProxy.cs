/*
 * Read-only view over a solution's defaults: name, realm, password length and the IDs of its
 * access controllers and default user type, group and level. Two helpers build on these: one picks
 * an access controller ID from a one-letter type code, the other prefixes a user name with the
 * realm.
 */
using System;
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SolutionDefaultProxy
	//
	//*****************************************************************************
	public class SolutionDefaultProxy: SilverCentralProxy
	{
		public Guid SolutionID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_SOLUTIONID).Value; } }
		public string SolutionName { get { return Property(COLUMNNAME_SOLUTIONDEFAULT_SOLUTIONNAME).ValueToString; } }
		public string Realm
		{
			get
			{
				// Falls back to the solution name when the realm column is empty.
				string realm = Property(COLUMNNAME_SOLUTIONDEFAULT_REALM).ValueToString;
				if (realm.Length == 0)
					realm = Property(COLUMNNAME_SOLUTIONDEFAULT_SOLUTIONNAME).ValueToString;

				return realm;
			}
		}
		public int MinPasswordLength
		{
			get
			{
				int minPasswordLength = Convert.ToInt32(Property(COLUMNNAME_SOLUTIONDEFAULT_MINPASSWORDLENGTH).Value);
				// Non-positive or null gives 8; 6 stays 6.
				return minPasswordLength > 0 ? minPasswordLength : 8;
			}
		}
		public Guid InternalAccessControllerID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_INTERNALACCESSCONTROLLERID).Value; } }
		public Guid ExternalAccessControllerID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_EXTERNALACCESSCONTROLLERID).Value; } }
		public Guid ConsumerAccessControllerID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_CONSUMERACCESSCONTROLLERID).Value; } }
		public Guid DefaultUserTypeID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_DEFAULTUSERTYPEID).Value; } }
		public Guid DefaultUserGroupID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_DEFAULTUSERGROUPID).Value; } }
		public Guid DefaultUserLevelID { get { return (Guid)Property(COLUMNNAME_SOLUTIONDEFAULT_DEFAULTUSERLEVELID).Value; } }

		public Guid? GetAccessControllerID(string accessControllerType)
		{
			// Case-sensitive: I, E and C match, while lowercase, any other code or null falls
			// through to return null.
			switch (accessControllerType)
			{
				case "I": return InternalAccessControllerID;
				case "E": return ExternalAccessControllerID;
				case "C": return ConsumerAccessControllerID;
			}

			return null;
		}

		public string GetQualifiedUserName(string userName)
		{
			// Empty names and names already starting with the realm and a backslash are returned
			// as they are.
			if (userName.Length > 0 && !userName.StartsWith(Realm + "\\"))
			{
				// With Realm North, bob and \bob both become North\bob; the check avoids doubling
				// the backslash.
				userName = Realm + (userName.StartsWith("\\") ? "" : "\\") + userName;
			}
			return userName;
		}

		public SolutionDefaultProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SolutionDefaultProxy(IBusinessEntity businessEntity) : base(businessEntity) { }
	}
}
