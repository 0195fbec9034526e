using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Reads notification rows per recipient and keeps their read status and read date.
  /// </summary>
  public class SilverMessageNotificationController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the message notification configuration used by every inherited
    /// call.
    /// </summary>
    public SilverMessageNotificationController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGENOTIFICATION)
    {
      
    }

    /// <summary>
    /// Returns a set of messages to the recipient.
    /// </summary>
    /// <param name="recipientID"></param>
    /// <param name="messageTypeID"></param>
    /// <param name="messageFolder"></param>
    /// <returns></returns>
    public SilverBusinessEntityList GetNotifications(Guid recipientID, Guid? messageTypeID, string messageFolder)
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_RECIPIENTID).Value = recipientID;
      // A null or empty type means no type filter; this filter uses the message column constant
      // rather than a notification one.
      if (messageTypeID != null && messageTypeID != Guid.Empty)
        searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGE_MESSAGETYPEID).Value = messageTypeID;

      //Valid values are: Inbox, Inbox.Read and Inbox.Unread.
      switch (messageFolder.ToLower())
      {
        // The folder match ignores case; a null messageFolder throws before the switch runs.
        case "inbox.read":
          // The read flag is matched here as the string "1", while MarkNotification writes it as
          // an integer.
          searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREAD).Value = "1";
          break;

        case "inbox.unread":
          searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREAD).Value = "0";
          break;

        case "inbox":
          //no action as we want to return both read and unread items.
          break;

        default:
          // Any other folder name returns null instead of an empty list, so callers must check for
          // null.
          return null; //Incorrect parameters were specified.

      };//switch-case: messageFolder

      return base.SearchEntities();

    }//GetNotifications-a

    /// <summary>
    /// Retrieves a list of my own notifications.
    /// </summary>
    /// <returns></returns>
    public SilverBusinessEntityList GetMyNotifications()
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      // Filters on the sender, so these are notifications for messages the current user sent, not
      // ones received.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_SENDERID).Value = SecurityProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value;

      return base.SearchEntities();

    }//GetMyNotifications-a

    /// <summary>
    /// Retrieves a single message notification.
    /// </summary>
    /// <param name="notificationID"></param>
    /// <returns></returns>
    public SilverBusinessEntity RetrieveEntity(Guid notificationID)
    {

      return base.RetrieveEntity(notificationID);

    }//RetrieveEntity-a

    /// <summary>
    /// Marks a notification as read, or unread.
    /// </summary>
    /// <param name="notificationID"></param>
    /// <param name="markAsRead"></param>
    public void MarkNotification(Guid notificationID, bool markAsRead)
    {

      //Retrieve the entity.
      SilverBusinessEntity notificationEntity = RetrieveEntity(notificationID);
      if(notificationEntity != null)
      {

        // The flag is set even when it already has that value, so UpdateEntity always runs for an
        // existing notification.
        notificationEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREAD).Value = markAsRead?1:0;
        // The read date is set only the first time; marking unread keeps the old date, and marking
        // read again does not overwrite it.
        if( markAsRead &&
            notificationEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREADDATE).ValueToString == "")
        {

          // Uses local server time, not UTC.
          notificationEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGENOTIFICATION_MARKEDASREADDATE).Value = DateTime.Now;

        }//Mark as read date not set start-a

        // UpdateEntity saves the entity retrieved above; a missing notification is ignored without
        // error.
        UpdateEntity();
      }
      
    }//MarkNotification-a

  }//SilverMessageNotificationController
}
