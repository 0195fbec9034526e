using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Stores who a message targets, either a solution with internal and external flags or a template
  /// with a user type.
  /// </summary>
  public class SilverMessageRecipientController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the message recipient configuration used by every inherited call.
    /// </summary>
    public SilverMessageRecipientController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_MESSAGERECIPIENT)
    {
      
    }

    /// <summary>
    /// Creates a message recipient to target a solution.
    /// </summary>
    /// <param name="messageTypeID"></param>
    /// <param name="messageID"></param>
    /// <param name="solutionID"></param>
    /// <param name="internalUsers"></param>
    /// <param name="externalUsers"></param>
    public void CreateMessageRecipient(Guid messageTypeID, Guid messageID, Guid solutionID, bool internalUsers, bool externalUsers)
    {

      //Instantiate new entity.
      IBusinessEntity messageRecipientEntity = base.InstantiateEntity(true);
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_MESSAGETYPEID).Value = messageTypeID;
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_MESSAGEID).Value = messageID;
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_SOLUTIONID).Value = solutionID;
      // Both audience flags are stored as 1 or 0.
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_INTERNALUSERS).Value = internalUsers ? 1 : 0;
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_EXTERNALUSERS).Value = externalUsers ? 1 : 0;

      //Save the entity.
      CreateEntity(messageRecipientEntity);

    }//CreateMessageRecipient-a

    /// <summary>
    /// Creates a message recipient to target a template and user type.
    /// </summary>
    /// <param name="messageTypeID"></param>
    /// <param name="messageID"></param>
    /// <param name="templateID"></param>
    /// <param name="userTypeID"></param>
    public void CreateMessageRecipient(Guid messageTypeID, Guid messageID, Guid templateID, Guid userTypeID)
    {

      //Instantiate new entity.
      IBusinessEntity messageRecipientEntity = base.InstantiateEntity(true);
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_MESSAGETYPEID).Value = messageTypeID;
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_MESSAGEID).Value = messageID;
      // The solution and audience flags are left unset on this variant, and the template and user
      // type are left unset on the other.
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_TEMPLATEID).Value = templateID;
      messageRecipientEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_MESSAGERECIPIENT_USERTYPEID).Value = userTypeID;

      //Save the entity.
      CreateEntity(messageRecipientEntity);

    }//CreateMessageRecipient-a

  }//SilverMessageRecipientController
}
