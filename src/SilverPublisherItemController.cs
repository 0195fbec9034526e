/*
 * Retrieves a single publisher item by its ID through the base controller.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverPublisherItemController : SilverCentralController
{
	public SilverPublisherItemController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PUBLISHERITEM)
	{
	}

	/// <summary>
	/// Passes the ID straight to the base retrieve.
	/// </summary>
	public SilverBusinessEntity RetrieveEntity(Guid publisherItemID)
	{
		return base.RetrieveEntity(publisherItemID);
	}
}
