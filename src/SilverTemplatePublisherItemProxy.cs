/*
 * Typed view over a record linking a template to a publisher item, holding three Guid columns read
 * and written through the wrapped entity.
 */
using System;
using Silver.BusinessEntities;
using Silver.BusinessControllers;

namespace Silver.BusinessControllers
{
	//*****************************************************************************
	//
	// SilverTemplatePublisherItemProxy
	//
	//*****************************************************************************
	public class SilverTemplatePublisherItemProxy: SilverCentralProxy
	{
		/// <summary>
		/// Takes the entity's Data; the other constructor accepts an IBusinessEntity directly, and
		/// both store it in the base field.
		/// </summary>
		public SilverTemplatePublisherItemProxy(SilverBusinessEntity silverBusinessEntity) : base(silverBusinessEntity.Data) { }

		public SilverTemplatePublisherItemProxy(IBusinessEntity businessEntity) : base(businessEntity) { }

		public Guid TemplatePublisherItemID
		{
			// All three getters unbox directly, so each column must hold a Guid; null throws.
			get { return (Guid)Property(COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEPUBLISHERITEMID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEPUBLISHERITEMID).Value = value; }
		}

		public Guid TemplateID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEID).Value = value; }
		}

		public Guid PublisherItemID
		{
			get { return (Guid)Property(COLUMNNAME_TEMPLATEPUBLISHERITEM_PUBLISHERITEMID).Value; }
			set { Property(COLUMNNAME_TEMPLATEPUBLISHERITEM_PUBLISHERITEMID).Value = value; }
		}
	}
}
