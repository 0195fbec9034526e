/*
 * Lists eliminator records for one partner that are approved and not yet processed. The partner
 * id, approved at 1 and processed at 0 are set as criteria, and then the inherited search runs.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverSolutionEliminatorController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade,
		AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONELIMINATOR)
{
	public SilverBusinessEntityList SearchEntitiesToBeEliminated(Guid partnerID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		// The partner id is set even when it is Guid.Empty.
		silverBusinessEntity.Data.Property(
			AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONELIMINATOR_PARTNERID).Value = partnerID;
		silverBusinessEntity.Data.Property(
			AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONELIMINATOR_APPROVED).Value = 1;
		silverBusinessEntity.Data.Property(
			AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONELIMINATOR_PROCESSED).Value = 0;
		return SearchEntities();
	}
}
