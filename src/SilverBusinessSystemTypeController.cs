/*
 * Binds the base controller to the business-system-type configuration and adds nothing more, so
 * all reads and writes use inherited members.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverBusinessSystemTypeController : SilverCentralController
{
	public SilverBusinessSystemTypeController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_BUSINESSSYSTEMTYPE)
	{
	}
}
