/*
 * Stores a backup record for a solution and partner that holds three files: the solution file, the
 * building file and the circles file, each as a name plus its raw bytes. All fields are set on a
 * newly instantiated entity, which is then handed to the inherited create call; the create result
 * is not returned.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverSolutionBackupController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONBACKUP)
{
	public void CreateSolutionBackup(string solution, string partnerID, string solutionFileName, byte[] solutionFileData,
		string buildingFileName, byte[] buildingFileData, string circlesFileName, byte[] circlesFileData)
	{
		var iBusinessEntity = InstantiateEntity(true);
		// A fresh Guid is drawn on every call, so two calls with identical data produce two
		// records with distinct backup IDs.
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_BACKUPID).Value =
			Guid.NewGuid();
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_SOLUTIONID).Value =
			solution;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_PARTNERID).Value =
			partnerID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_SOLUTIONFILENAME).Value =
			solutionFileName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_SOLUTIONFILE).Value =
			solutionFileData;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_BUILDINGFILENAME).Value =
			buildingFileName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_BUILDINGFILE).Value =
			buildingFileData;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_CIRCLESFILENAME).Value =
			circlesFileName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONBACKUP_CIRCLESFILE).Value =
			circlesFileData;
		CreateEntity(iBusinessEntity);
	}
}
