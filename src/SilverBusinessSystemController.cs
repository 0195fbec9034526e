/*
 * Reads business systems through the base controller. Its one query returns only rows whose active
 * column equals 1.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverBusinessSystemController : SilverCentralController
{
	public SilverBusinessSystemController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_BUSINESSSYSTEM)
	{
	}

	public SilverBusinessEntityList ActiveBusinessSystems()
	{
		// The parameterless search below takes no criteria argument, so it relies on the criterion
		// set here on the same controller.
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSSYSTEM_ACTIVE).Value = 1;

		return base.SearchEntities();
	}
}
