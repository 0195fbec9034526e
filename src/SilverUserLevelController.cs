using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// SilverUserLevelController controls access to the UserLevels business entity.
  /// </summary>  
  public class SilverUserLevelController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the user level configuration used by every inherited call.
    /// </summary>
    public SilverUserLevelController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USERLEVEL)
    {

    }

    /// <summary>
    /// Searches for user levels.
    /// </summary>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities()
    {
      // No filter is set, so all user levels are returned.
      return base.SearchEntities();
    }//SearchEntities-a

  }//SilverUserLevelController
}
