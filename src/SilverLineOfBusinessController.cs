/*
 * Reads lines of business through the base controller. Its one query returns only rows whose
 * active column equals 1.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverLineOfBusinessController : SilverCentralController
{
	public SilverLineOfBusinessController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_LINEOFBUSINESS)
	{
	}

	public SilverBusinessEntityList ActiveLinesOfBusiness()
	{
		// The parameterless search below has no criteria argument, so the active flag must be set
		// here first.
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_LINEOFBUSINESS_ACTIVE).Value = 1;

		return base.SearchEntities();
	}
}
