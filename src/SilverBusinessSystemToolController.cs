/*
 * Looks up business system tools, either a single one by ID or all those flagged for reporting.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverBusinessSystemToolController : SilverCentralController
{
	public SilverBusinessSystemToolController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_BUSINESSSYSTEMTOOL)
	{
	}

	/// <summary>
	/// Passes the ID straight to the base retrieve.
	/// </summary>
	public SilverBusinessEntity RetrieveEntity(Guid businessSystemToolID)
	{
		return base.RetrieveEntity(businessSystemToolID);
	}

	public SilverBusinessEntityList SearchEntitiesForReporting()
	{
		// The reporting flag set here is read by the parameterless search on the next line, so
		// these two calls must stay in this order.
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSSYSTEMTOOL_USEFORREPORTING).Value = 1;
		return base.SearchEntities();
	}
}
