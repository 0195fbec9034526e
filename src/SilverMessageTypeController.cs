using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;
using Silver.BusinessEntities.PaginationStructures;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD-ish operations (no delete) for Silver.BusinessEntities.MessageType,
  /// always operating under System Administrator role.
  /// </summary>
  public class SilverMessageTypeController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the message type configuration used by every inherited call.
    /// </summary>
    public SilverMessageTypeController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGETYPE)
    {
      
    }

    /// <summary>
    /// Searches without criteria and results in returning all of the available messageTypes.
    /// </summary>
    /// <returns></returns>
    public SilverBusinessEntityList AllMessageTypes()
    {
      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();

      // No filter is set, so every message type is returned.
      return base.SearchEntities();

    }//AllMessageTypes-a

    /// <summary>
    /// Searches for Silver.BusinessEntities.MessageTypes that the user is able to create.
    /// </summary>
    /// <returns></returns>
    public SilverBusinessEntityList UserMessageTypes()
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      // Only types whose user-can-create column is 1 are returned.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGETYPE_USERCANCREATE).Value = 1;

      return base.SearchEntities();

    }//UserMessageTypes-a

  }//SilverMessageTypeController
}
