/*
 * Typed view over a template detail record: each property reads or writes one column of the
 * wrapped entity, with no state kept in the proxy. Guid properties unbox directly, text comes from
 * the column's string form, Condensed goes through the mapping's boolean values, and Position is
 * converted to an int.
 */
using System;
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SilverTemplateDetailProxy
	//
	//*****************************************************************************
	public class SilverTemplateDetailProxy: SilverCentralProxy
	{
		/// <summary>
		/// Both constructors wrap an IBusinessEntity; this one takes it from the given entity's
		/// Data.
		/// </summary>
		public SilverTemplateDetailProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SilverTemplateDetailProxy(IBusinessEntity businessEntity) : base(businessEntity) { }

		public Guid TemplateDetailID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATEDETAIL_TEMPLATEDETAILID).Value; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_TEMPLATEDETAILID).Value = value; }
		}

		public Guid TemplateID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATEDETAIL_TEMPLATEID).Value; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_TEMPLATEID).Value = value; }
		}

		public Guid LanguageID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATEDETAIL_LANGUAGEID).Value; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_LANGUAGEID).Value = value; }
		}

		public string Title
		{
			get { return Property(COLUMNNAME_TEMPLATEDETAIL_TITLE).ValueToString; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_TITLE).Value = value; }
		}

		public string Header
		{
			get { return Property(COLUMNNAME_TEMPLATEDETAIL_HEADER).ValueToString; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_HEADER).Value = value; }
		}

		public string ButtonText
		{
			get { return Property(COLUMNNAME_TEMPLATEDETAIL_BUTTONTEXT).ValueToString; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_BUTTONTEXT).Value = value; }
		}

		public string DetailText
		{
			get { return Property(COLUMNNAME_TEMPLATEDETAIL_DETAILTEXT).ValueToString; }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_DETAILTEXT).Value = value; }
		}

		public bool Condensed
		{
			// Reads true only when the stored value matches the mapping's true value; setting
			// writes the mapping's true or false value, not a bool.
			get { return GetBoolean(COLUMNNAME_TEMPLATEDETAIL_CONDENSED); }
			set { SetBoolean(COLUMNNAME_TEMPLATEDETAIL_CONDENSED, value); }
		}

		public int Position
		{
			// A null position converts to 0; Convert.ToInt32 throws on text that is not a number.
			get { return Convert.ToInt32(Property(COLUMNNAME_TEMPLATEDETAIL_POSITION).Value); }
			set { Property(COLUMNNAME_TEMPLATEDETAIL_POSITION).Value = value; }
		}
	}
}
