/*
 * Searches publisher links, always restricted to rows whose active column is 1. Each method sets
 * criteria on the entity from MakeSearchEntity and then calls a parameterless base search that
 * relies on those criteria, so the two calls must stay in that order.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverPublisherLinkController : SilverCentralController
{
	public SilverPublisherLinkController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PUBLISHERLINK)
	{
	}

	/// <summary>
	/// Both nullable IDs are written as criteria even when null. How a null criterion is treated is
	/// up to the base search.
	/// </summary>
	public SilverBusinessEntityList SearchEntities(Guid? publisherID, Guid? partnerID)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_PUBLISHERID).Value = publisherID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_PARTNERID).Value = partnerID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_ACTIVE).Value = 1;

		return base.SearchEntities();
	}

	/// <summary>
	/// A call with a single non-nullable Guid binds to this overload. It filters by the link's user
	/// column instead of publisher and partner.
	/// </summary>
	public SilverBusinessEntityList SearchEntities(Guid partnerUserID)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_USERID).Value = partnerUserID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_ACTIVE).Value = 1;

		return base.SearchEntities();
	}

	public SilverBusinessEntity SearchMainEntity(Guid partnerUserID)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_USERID).Value = partnerUserID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_ACTIVE).Value = 1;
		// Adds the main-publisher flag to the user and active criteria, and returns one entity
		// instead of a list.
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PUBLISHERLINK_ISMAINPUBLISHER).Value = 1;

		return base.SearchEntity();
	}
}
