/*
 * Binds the base controller to the business-system-variant configuration and adds nothing more, so
 * only inherited members are available.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverBusinessSystemVariantController : SilverCentralController
{
	public SilverBusinessSystemVariantController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_BUSINESSSYSTEMVARIANT)
	{
	}
}
