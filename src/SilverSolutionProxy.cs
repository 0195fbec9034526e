/*
 * Typed view over a solution record, reading and writing each column on the wrapped entity through
 * the base proxy. Two getters return derived values: Realm falls back to the solution name, and
 * MinPasswordLength falls back to 8.
 */
using Silver.BusinessEntities;
using Silver.BusinessControllers;
using System;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SilverSolutionProxy
	//
	//*****************************************************************************
	public class SilverSolutionProxy : SilverCentralProxy
	{
		public SilverSolutionProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SilverSolutionProxy(IBusinessEntity businessEntity) : base(businessEntity) { }

		public Guid SolutionID
		{
			// Unboxes directly, so the column must hold a Guid; a null value throws instead of
			// giving Guid.Empty.
			get { return (Guid)Property(COLUMNNAME_SOLUTIONS_SOLUTIONID).Value; }
			set { Property(COLUMNNAME_SOLUTIONS_SOLUTIONID).Value = value; }
		}

		public int SolutionHID
		{
			get { return Convert.ToInt32(Property(COLUMNNAME_SOLUTIONS_SOLUTIONHID).Value); }
			set { Property(COLUMNNAME_SOLUTIONS_SOLUTIONHID).Value = value; }
		}

		public string SolutionName
		{
			get { return Property(COLUMNNAME_SOLUTIONS_SOLUTIONNAME).ValueToString; }
			set { Property(COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value = value; }
		}

		public string Realm
		{
			get
			{
				string realm = Property(COLUMNNAME_SOLUTIONS_REALM).ValueToString;
				// An empty realm falls back to the name: with Realm empty and SolutionName North,
				// the getter returns North. The setter still writes only the realm column.
				if (realm.Length == 0)
					realm = Property(COLUMNNAME_SOLUTIONS_SOLUTIONNAME).ValueToString;

				return realm;
			}

			set { Property(COLUMNNAME_SOLUTIONS_REALM).Value = value; }
		}

		public Guid TemplateID
		{
			get { return (Guid)Property(COLUMNNAME_SOLUTIONS_TEMPLATEID).Value; }
			set { Property(COLUMNNAME_SOLUTIONS_TEMPLATEID).Value = value; }
		}

		public Guid PartnerID
		{
			get { return (Guid)Property(COLUMNNAME_SOLUTIONS_PARTNERID).Value; }
			set { Property(COLUMNNAME_SOLUTIONS_PARTNERID).Value = value; }
		}

		public int MinPasswordLength
		{
			get
			{
				int minPasswordLength = Convert.ToInt32(Property(COLUMNNAME_SOLUTIONS_MINPASSWORDLENGTH).Value);
				// Zero or below gives 8: stored 0 returns 8, stored 12 returns 12.
				return minPasswordLength > 0 ? minPasswordLength : 8;
			}

			set { Property(COLUMNNAME_SOLUTIONS_MINPASSWORDLENGTH).Value = value; }
		}
	}
}
