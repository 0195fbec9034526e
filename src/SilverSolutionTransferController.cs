/*
 * Writes one transfer record that moves a solution name from an old partner to a new one, with the
 * given transfer date and approval flag. The record is then handed to the inherited create, and no
 * result is returned.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverSolutionTransferController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade,
		AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONTRANSFER)
{
	public void CreateSolutionTransfer(string solutionName, Guid oldPartnerID, Guid newPartnerID, DateTime transferDate,
		bool approved)
	{
		var iBusinessEntity = InstantiateEntity(true);
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_SOLUTION).Value =
			solutionName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_OLDPARTNERID).Value =
			oldPartnerID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_NEWPARTNERID).Value =
			newPartnerID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_TRANSFERDATE).Value =
			transferDate;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_APPROVED).Value =
			approved;
		// Audit columns are filled only when the facade has security properties. Otherwise the
		// created and modified fields and their user fields stay unset on the new record.
		if (accessControllerFacade.SecurityProperties != null)
		{
			// The user id is read once, so both user fields match. DateTime.Now is read twice, so
			// created and modified can differ by a few ticks.
			var userID = SecurityProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID)
				.ValueToString;
			iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_CREATED).Value =
				DateTime.Now;
			iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_CREATEDBY).Value =
				userID;
			iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_MODIFIED).Value =
				DateTime.Now;
			iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONTRANSFERS_MODIFIEDBY).Value =
				userID;
		}

		CreateEntity(iBusinessEntity);
	}
}
