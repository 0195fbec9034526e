/*
 * Binds the base controller to the store configuration and adds nothing more, so only inherited
 * members are available.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverStoreController : SilverCentralController
{
	public SilverStoreController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_STORE)
	{
	}
}
