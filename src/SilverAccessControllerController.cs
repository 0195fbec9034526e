using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Core.Exceptions;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD-ish (no delete) operations for Silver.BusinessEntities.AccessController,
  /// always operating under System Administrator role.
  /// </summary>
  public class SilverAccessControllerController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the access controller configuration used by every inherited call.
    /// </summary>
    public SilverAccessControllerController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_ACCESSCONTROLLER)
    {
      
    }

    /// <summary>
    /// Searches for all accessControllers designated by the solutionName.
    /// </summary>
    /// <param name="solutionName"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(string solutionName)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      // The solution name is the only filter, so every controller type in that solution is
      // returned.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionName;

      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Searches for the accessController designated by the solution name and controller type.
    /// </summary>
    /// <param name="solutionName"></param>
    /// <param name="accessControllerType"></param>
    /// <returns></returns>
    public SilverBusinessEntity SearchEntity(string solutionName, string accessControllerType)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionName;
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value = accessControllerType;

      // Returns a single entity, so solution and type together are expected to identify one access
      // controller.
      return base.SearchEntity();

    }//SearchEntity-a

    /// <summary>
    /// Locates the access controller which is marked for default rights for the designated solutionName.
    /// </summary>
    /// <param name="solutionName"></param>
    /// <returns></returns>
    public SilverBusinessEntity SearchDefault(string solutionName)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionName;
      // Finds the entity flagged use-as-default; if several are flagged, which one returns depends
      // on the base SearchEntity.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT).Value = 1;

      return base.SearchEntity();

    }//SearchDefault-a

    /// <summary>
    /// Creates an access controller entity with the designated properties.
    /// </summary>
    /// <param name="accessControllerID"></param>
    /// <param name="solutionName"></param>
    /// <param name="accessControllerType"></param>
    /// <param name="businessController"></param>
    /// <param name="businessControllerLookUpName"></param>
    /// <param name="useAsDefault"></param>
    /// <returns></returns>
    public bool CreateEntity(Guid accessControllerID, string solutionName, string accessControllerType, string businessController, string businessControllerLookUpName, bool useAsDefault)
    {

      //Instantiate a new entity.
      IBusinessEntity accessControllerEntity = InstantiateEntity(true);
      // The ID is supplied by the caller rather than generated here.
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).Value = accessControllerID;
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).Value = solutionName;
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).Value = accessControllerType;
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).Value = businessController;
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME).Value = businessControllerLookUpName;
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT).Value = useAsDefault ? 1 : 0;
      // New access controllers always start active; the update method never changes this column.
      accessControllerEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACTIVE).Value = 1;

      //Set the created by and modified by properties.
      SetCreatedModified(accessControllerEntity);

      // Nothing here clears the default flag on other controllers in the same solution when
      // useAsDefault is true.
      return CreateEntity(accessControllerEntity);

    }//CreateEntity-a

    /// <summary>
    /// Updates the entity with the designated solution and controller type.
    /// </summary>
    /// <param name="solutionName"></param>
    /// <param name="accessControllerType"></param>
    /// <param name="businessController"></param>
    /// <param name="businessControllerLookupName"></param>
    /// <param name="useAsDefault"></param>
    /// <returns></returns>
    public bool UpdateEntity(string solutionName, string accessControllerType, string businessController, string businessControllerLookupName, bool useAsDefault)
    {

      //Try to retrieve the entity.
      SilverBusinessEntity accessController = SearchEntity(solutionName, accessControllerType);
      // The solution name and type serve as the key and are never changed by the update.
      if (accessController != null)
      {
        //Update the values
        accessController.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).Value = businessController;
        accessController.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME).Value = businessControllerLookupName;
        // Setting useAsDefault does not clear the flag on other controllers in the same solution.
        accessController.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_USEASDEFAULT).Value = useAsDefault ? 1 : 0;

        //Save the result.
        return UpdateEntity(accessController.Data);
      }
      else
      {
        // False covers both a missing entity and a failed update, so callers cannot tell them
        // apart.
        return false;
      }

    }//UpdateEntity-a

  }//SilverAccessControllerController
}
