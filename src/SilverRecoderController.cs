/*
 * Writes one recoder record that pairs an old and a new name for a solution and partner. The
 * record is stamped with the current time and starts in the unprocessed state.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverRecoderController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_RECODER)
{
	public void CreateRecoder(Guid solutionID, string oldName, string newName, Guid partnerID)
	{
		var iBusinessEntity = InstantiateEntity(true);
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_SOLUTIONID).Value = solutionID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_OLDNAME).Value = oldName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_NEWNAME).Value = newName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_PARTNERID).Value = partnerID;
		// DateTime.Now is local server time, not UTC.
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_RECODEDATE).Value = DateTime.Now;
		// Whatever the caller passes, a new record always starts with the processed flag at 0 and
		// no process date.
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_PROCESSED).Value = 0;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_RECODERS_PROCESSDATE).Value = null;
		CreateEntity(iBusinessEntity);
	}
}
