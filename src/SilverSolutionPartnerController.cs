/*
 * Searches the records that link solutions to partners, returning either a filtered list or the
 * single record for one solution and partner pair.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverSolutionPartnerController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade,
		AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONPARTNER)
{
	public SilverBusinessEntityList SearchEntities(Guid? solutionID, Guid? partnerID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		if (solutionID.HasValue)
		{
			// A null or Guid.Empty id adds no criterion, so calling with both ids empty searches
			// without any filter from this method.
			if (solutionID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONPARTNER_SOLUTIONID)
					.Value = solutionID;
			}
		}

		if (partnerID.HasValue)
		{
			if (partnerID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONPARTNER_PARTNERID)
					.Value = partnerID;
			}
		}

		return SearchEntities();
	}

	public SilverBusinessEntity SearchEntity(Guid solutionID, Guid partnerID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		// Here both ids are set unconditionally, so Guid.Empty is searched as a value instead of
		// being skipped as in the list search.
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONPARTNER_SOLUTIONID)
			.Value = solutionID;
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONPARTNER_PARTNERID).Value =
			partnerID;
		return SearchEntity();
	}
}
