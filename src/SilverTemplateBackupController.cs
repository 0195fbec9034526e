using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Core.Exceptions;
using Silver.BusinessEntities.PaginationStructures;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD-ish operations (no Delete) for Silver.BusinessEntities.TemplateBackup,
  /// always operating under the System Administrator role.
  /// </summary>
  public class SilverTemplateBackupController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the template backup configuration used by every inherited call.
    /// </summary>
    public SilverTemplateBackupController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATEBACKUP)
    {

    }

    /// <summary>
    /// Searches for Silver.BusinessEntities.TemplateBackups against a designated TemplateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID)
    {

      // Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEBACKUP_TEMPLATEID).Value = templateID;

      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Specialty method to save a backup of a template.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="packageName"></param>
    /// <param name="packageData"></param>
    /// <returns></returns>
    public bool MakeBackup(Guid templateID, string packageName, byte[] packageData)
    {

      // Check to see if there are any existing backups of this template and instantiate appropriate business entity.
      SilverBusinessEntityList backups = SearchEntities(templateID);
      // Keeps at most one backup per template: create when none exists, otherwise overwrite the
      // first one found.
      bool success = false;

      // With several existing backups only the first is updated and the rest stay untouched.
      if (backups.Count == 0)
      {
      
        //Instantiate a new backup entity.
        IBusinessEntity newPackageEntity = base.InstantiateEntity(true);
        newPackageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEBACKUP_TEMPLATEID).Value = templateID;
        newPackageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEBACKUP_PACKAGENAME).Value = packageName;
        newPackageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEBACKUP_PACKAGEDATA).Value = packageData;

        success = base.CreateEntity(newPackageEntity);

      }
      else
      {

        //Retrieve the existing backup entity.
        IBusinessEntity existingPackageEntity = backups[0].Data;

        //Update the existing entity with the new data.
        existingPackageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEBACKUP_PACKAGENAME).Value = packageName;
        // The earlier name and data are replaced, so no previous backup content is kept.
        existingPackageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEBACKUP_PACKAGEDATA).Value = packageData;

        // The entity being updated came from the search result and is passed in explicitly rather
        // than relying on a current entity.
        success = base.UpdateEntity(existingPackageEntity);

      }

      return success;

    }//MakeBackup-a

  }//SilverTemplateBackupController
}
