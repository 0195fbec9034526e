/*
 * Typed view over a template language record, linking a template and a language with an active
 * flag; properties read and write columns of the wrapped entity.
 */
using System;
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SilverTemplateLanguageProxy
	//
	//*****************************************************************************
	public class SilverTemplateLanguageProxy: SilverCentralProxy
	{
		public SilverTemplateLanguageProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SilverTemplateLanguageProxy(IBusinessEntity businessEntity) : base(businessEntity) { }

		public Guid TemplateLanguageID
		{
			// The three Guid getters unbox directly, so a null column throws rather than yielding
			// Guid.Empty.
			get { return (Guid)Property(COLUMNNAME_TEMPLATELANGUAGE_TEMPLATELANGUAGEID).Value; }
			set { Property(COLUMNNAME_TEMPLATELANGUAGE_TEMPLATELANGUAGEID).Value = value; }
		}

		public Guid TemplateID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATELANGUAGE_TEMPLATEID).Value; }
			set { Property(COLUMNNAME_TEMPLATELANGUAGE_TEMPLATEID).Value = value; }
		}

		public Guid LanguageID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATELANGUAGE_LANGUAGEID).Value; }
			set { Property(COLUMNNAME_TEMPLATELANGUAGE_LANGUAGEID).Value = value; }
		}

		public bool Active
		{
			// Active is stored as the mapping's own true and false values, and anything else reads
			// as false.
			get { return GetBoolean(COLUMNNAME_TEMPLATELANGUAGE_ACTIVE); }
			set { SetBoolean(COLUMNNAME_TEMPLATELANGUAGE_ACTIVE, value); }
		}
	}
}
