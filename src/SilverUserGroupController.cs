using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// SilverUserGroupController controls access to the UserGroups business entity.
  /// </summary>  
  public class SilverUserGroupController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the user group configuration used by every inherited call.
    /// </summary>
    public SilverUserGroupController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USERGROUP)
    {

    }

    /// <summary>
    /// Searches for user groups.
    /// </summary>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities()
    {
      // No filter is set, so all user groups are returned.
      return base.SearchEntities();
    }//SearchEntities-a

  }//SilverUserGroupController
}
