using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Handles messages; the sender is always the authenticated user taken from the security
  /// properties.
  /// </summary>
  public class SilverMessageController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the message configuration used by every inherited call.
    /// </summary>
    public SilverMessageController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGE)
    {
      
    }

    /// <summary>
    /// Creates a message.
    /// </summary>
    /// <param name="messageID"></param>
    /// <param name="messageTypeID"></param>
    /// <param name="subject"></param>
    /// <param name="messageText"></param>
    /// <param name="moreInfoURL"></param>
    /// <param name="socialURL"></param>
    /// <param name="videoURL"></param>
    /// <param name="publishDate"></param>
    public void CreateMessage(Guid messageID, Guid messageTypeID, string subject, string messageText, string moreInfoURL, string socialURL, string videoURL, DateTime publishDate)
    {

      //Instantiate new entity.
      IBusinessEntity messageEntity = base.InstantiateEntity(true);
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MESSAGEID).Value = messageID;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MESSAGETYPEID).Value = messageTypeID;
      // The sender comes from the security context rather than a parameter, so callers cannot
      // create a message in another user's name.
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SENDERID).Value = SecurityProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SUBJECT).Value = subject;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MESSAGETEXT).Value = messageText;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MOREINFOURL).Value = moreInfoURL;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SOCIALURL).Value = socialURL;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_VIDEOURL).Value = videoURL;
      messageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_PUBLISHDATE).Value = publishDate;

      //Save the entity.
      CreateEntity(messageEntity);

    }//CreateMessage-a

    /// <summary>
    /// Deletes a designated message.
    /// </summary>
    /// <param name="messageID"></param>
    public void DeleteMessage(Guid messageID)
    {

      // DeleteEntity takes no argument and acts on the entity just retrieved, so this check must
      // stay in front of it; an unknown ID deletes nothing.
      if( RetrieveEntity(messageID) != null)
        DeleteEntity();

    }//DeleteMessage

    /// <summary>
    /// Finds all of the messages which were sent by the authenticated user.
    /// </summary>
    /// <returns></returns>
    public SilverBusinessEntityList GetMyMessages(Guid? messageTypeID)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      // Restricts results to messages sent by the current user; messageTypeID is assigned even
      // when null.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_SENDERID).Value = SecurityProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value;
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MESSAGETYPEID).Value = messageTypeID;

      return base.SearchEntities();

    }//GetMyMessages-a

  }//SilverMessageController
}
