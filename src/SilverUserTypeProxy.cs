/*
 * Typed view over a user type record belonging to a template. Most properties read and write one
 * column of the wrapped entity; IsDefault, Users and ActiveUsers have getters only, so they cannot
 * be changed through this proxy.
 */
using System;
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SilverUserTypeProxy
	//
	//*****************************************************************************
	public class SilverUserTypeProxy: SilverCentralProxy
	{
		public SilverUserTypeProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SilverUserTypeProxy(IBusinessEntity businessEntity) : base(businessEntity) { }

		public Guid UserTypeID
		{
			get { return (Guid)Property(COLUMNNAME_USERTYPE_USERTYPEID).Value; }
			set { Property(COLUMNNAME_USERTYPE_USERTYPEID).Value = value; }
		}

		public Guid TemplateID
		{
			get { return (Guid)Property(COLUMNNAME_USERTYPE_TEMPLATEID).Value; }
			set { Property(COLUMNNAME_USERTYPE_TEMPLATEID).Value = value; }
		}

		public string Code
		{
			get { return Property(COLUMNNAME_USERTYPE_CODE).ValueToString; }
			set { Property(COLUMNNAME_USERTYPE_CODE).Value = value; }
		}

		public String Description
		{
			get { return Property(COLUMNNAME_USERTYPE_DESCRIPTION).ValueToString; }
			set { Property(COLUMNNAME_USERTYPE_DESCRIPTION).Value = value; }
		}

		public String AccessControllerType
		{
			// Held as text; SolutionDefaultProxy.GetAccessControllerID maps the codes I, E and C
			// to controller IDs, so a value in this form can be passed there.
			get { return Property(COLUMNNAME_USERTYPE_ACCESSCONTROLLERTYPE).ValueToString; }
			set { Property(COLUMNNAME_USERTYPE_ACCESSCONTROLLERTYPE).Value = value; }
		}

		public Guid? UserGroupID
		{
			// Group and level are nullable: a null column gives null instead of throwing.
			get { return (Guid?)Property(COLUMNNAME_USERTYPE_USERGROUPID).Value; }
			set { Property(COLUMNNAME_USERTYPE_USERGROUPID).Value = value; }
		}

		public Guid? UserLevelID
		{
			get { return (Guid?)Property(COLUMNNAME_USERTYPE_USERLEVELID).Value; }
			set { Property(COLUMNNAME_USERTYPE_USERLEVELID).Value = value; }
		}
		public String ShortText
		{
			get { return Property(COLUMNNAME_USERTYPE_SHORTTEXT).ValueToString; }
			set { Property(COLUMNNAME_USERTYPE_SHORTTEXT).Value = value; }
		}

		public String LongText
		{
			get { return Property(COLUMNNAME_USERTYPE_LONGTEXT).ValueToString; }
			set { Property(COLUMNNAME_USERTYPE_LONGTEXT).Value = value; }
		}

		public DateTime? StartDate
		{
			// Null gives null for both dates.
			get { return (DateTime?)Property(COLUMNNAME_USERTYPE_STARTDATE).Value; }
			set { Property(COLUMNNAME_USERTYPE_STARTDATE).Value = value; }
		}

		public DateTime? EndDate
		{
			get { return (DateTime?)Property(COLUMNNAME_USERTYPE_ENDDATE).Value; }
			set { Property(COLUMNNAME_USERTYPE_ENDDATE).Value = value; }
		}

		/// <summary>
		/// Read through GetBoolean, so only the mapping's true value reads as true.
		/// </summary>
		public bool IsDefault { get { return GetBoolean(COLUMNNAME_USERTYPE_ISDEFAULT); } }

		/// <summary>
		/// Unboxes straight to int, so the column must hold a boxed int; null or a long would
		/// throw, unlike the Convert-based getters elsewhere.
		/// </summary>
		public int Users { get { return (int)Property(COLUMNNAME_USERTYPE_USERS).Value; } }
		public int ActiveUsers { get { return (int)Property(COLUMNNAME_USERTYPE_ACTIVEUSERS).Value; } }
	}
}
