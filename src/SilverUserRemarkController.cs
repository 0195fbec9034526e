/*
 * Reads and writes user remark records. It lists remarks by solution, finds a single record by
 * user, retrieves by remark id, creates records, and updates the remark text and the response text
 * separately. Both updates retrieve by remark id, change one column and save through the
 * parameterless UpdateEntity, returning false when the id is not found.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverUserRemarkController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USERREMARK)
{
	public SilverBusinessEntityList SearchEntities(Guid solutionID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_SOLUTIONID).Value =
			solutionID;
		return SearchEntities();
	}

	public SilverBusinessEntity SearchEntity(Guid userID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_USERID).Value =
			userID;
		return SearchEntity();
	}

	public SilverBusinessEntity RetrieveEntity(Guid userRemarkID)
	{
		// The object cast picks the inherited overload; without it, this method would call itself.
		return RetrieveEntity((object)userRemarkID);
	}

	public bool CreateEntity(Guid solutionID, Guid userID, string remarks)
	{
		var iBusinessEntity = InstantiateEntity(true);
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_SOLUTIONID).Value = solutionID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_USERID).Value = userID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_REMARKS).Value = remarks;
		return CreateEntity(iBusinessEntity);
	}

	public bool UpdateEntityRemark(Guid userRemarkID, string remarks)
	{
		var silverBusinessEntity = RetrieveEntity(userRemarkID);
		if (silverBusinessEntity != null)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_REMARKS).Value =
				remarks;
			// The save takes no entity argument, so it depends on the controller still holding the
			// record that RetrieveEntity loaded just before. Keep the retrieve and the update
			// together and in this order.
			return UpdateEntity();
		}

		return false;
	}

	public bool UpdateEntityResponse(Guid userRemarkID, string response)
	{
		var silverBusinessEntity = RetrieveEntity(userRemarkID);
		if (silverBusinessEntity != null)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERREMARK_RESPONSE).Value =
				response;
			return UpdateEntity();
		}

		return false;
	}
}
