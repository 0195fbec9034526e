/*
 * Reads solution default records, either by solution id through the inherited key lookup or as a
 * single search match on the solution name.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SolutionDefaultController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONDEFAULT)
{
	public SilverBusinessEntity RetrieveEntity(Guid solutionID)
	{
		// The cast to object makes the inherited overload run instead of this one.
		return RetrieveEntity((object)solutionID);
	}

	public SilverBusinessEntity SearchEntity(string solutionName)
	{
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDEFAULT_SOLUTIONNAME)
			.Value = solutionName;
		return SearchEntity();
	}
}
