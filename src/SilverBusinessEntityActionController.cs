/*
 * Writes one business-entity action record. CreateLog copies each field of a
 * SilverBusinessEntityAction onto a new entity of the business-entity-action configuration chosen
 * in the constructor, then hands it to the base class to insert. The controller keeps no fields of
 * its own, so every call works only on its argument and the inherited members.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.General;

namespace Silver.BusinessControllers;

public class SilverBusinessEntityActionController : SilverCentralController
{
    public SilverBusinessEntityActionController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_BUSINESSENTITYACTION)
    {
    }

    /// <summary>
    /// Every field is copied as it comes, with no null, empty or range checks, so ID, Message and
    /// CrudAction are stored exactly as the caller set them.
    /// </summary>
    public bool CreateLog(SilverBusinessEntityAction businessEntityAction)
    {
        IBusinessEntity entity = InstantiateEntity(true);

        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_ACTIONID).Value =
            businessEntityAction.ActionID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_ACTIONDATE).Value =
            businessEntityAction.ActionDate;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_SOLUTIONID).Value =
            businessEntityAction.SolutionID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_USERID).Value =
            businessEntityAction.UserID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_BUSINESSCONTROLLER).Value =
            businessEntityAction.BusinessController;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_BUSINESSENTITY).Value =
            businessEntityAction.BusinessEntity;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_ID).Value =
            businessEntityAction.ID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_MESSAGE).Value =
            businessEntityAction.Message;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_BUSINESSENTITYACTION_CRUDACTION).Value =
            businessEntityAction.CrudAction;

        // Returns the base insert's success flag, and nothing else runs after it.
        return CreateEntity(entity);
    }
}
