using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Stores replies to messages; private replies are hidden from other viewers.
  /// </summary>
  public class SilverMessageReplyController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the message reply configuration used by every inherited call.
    /// </summary>
    public SilverMessageReplyController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGEREPLY)
    {
      
    }

    /// <summary>
    /// Creates a message reply.
    /// </summary>
    /// <param name="messageID"></param>
    /// <param name="replyBy"></param>
    /// <param name="replyText"></param>
    /// <param name="isPrivate"></param>
    /// <returns></returns>
    public bool CreateMessageReply(Guid messageID, Guid replyBy, string replyText, bool isPrivate)
    {

      //Instantiate the new entity.
      IBusinessEntity replyEntity = base.InstantiateEntity(true);
      replyEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGEREPLY_MESSAGEID).Value = messageID;
      // The replier is taken from the parameter, not from the security context.
      replyEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGEREPLY_REPLYBY).Value = replyBy;
      replyEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGEREPLY_REPLYTEXT).Value = replyText;
      replyEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGEREPLY_PRIVATE).Value = isPrivate ? 1 : 0;

      //Save the entity.
      return CreateEntity(replyEntity);

    }//CreateMessageReply-a

    /// <summary>
    /// Returns all of the replies against a message.
    /// </summary>
    /// <param name="messageID"></param>
    /// <param name="senderID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList GetMessageReplies(Guid messageID, Guid senderID)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGEREPLY_MESSAGEID).Value = messageID;

      // When senderID is set and is not the current user, only public replies are returned; an
      // empty senderID or the sender itself sees private ones too. The cast throws if the user ID
      // is not a Guid.
      if (senderID != Guid.Empty && senderID != (Guid)SecurityProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value)
        searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGEREPLY_PRIVATE).Value = 0;

      return base.SearchEntities();

    }//GetMessageReplies

  }//SilverMessageReplyController
}
