/*
 * Manages role links between users and role types. It can create an open-ended active link
 * starting today, list a user's active links that have started, or check whether a user holds a
 * given role today. Searches set criteria on the entity from MakeSearchEntity and then run a
 * parameterless base search, so criteria and search must be issued together, in that order.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.BusinessSolution;

namespace Silver.BusinessControllers;

public class SilverRoleLinkController : SilverCentralController
{
    public SilverRoleLinkController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_ROLELINK)
    {
    }

    /// <summary>
    /// Overloads the inherited CreateEntity. The call at the end passes an entity, so it resolves
    /// to the base insert rather than back to this method.
    /// </summary>
    public bool CreateEntity(Guid userID, Guid roleTypeID)
    {
        IBusinessEntity entity = InstantiateEntity(true);

        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_SILVERUSERID).Value = userID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ROLETYPEID).Value = roleTypeID;
        // The start date is today's local date with no time part, and the end date is null, so the
        // new link has no expiry.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_STARTDATE).Value = DateTime.Now.Date;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ENDDATE).Value = null;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ACTIVE).Value = 1;

        SetCreatedModified(entity);
        return CreateEntity(entity);
    }


    public SilverBusinessEntityList SearchEntities(Guid currentUser)
    {
        var entity = MakeSearchEntity();
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_SILVERUSERID).Value = currentUser;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ACTIVE).Value = 1;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_STARTDATE).Value = DateTime.Now.Date;
        // LE on the start date, compared with today, keeps links that began today or earlier.
        // Unlike ValidRole, this search does not look at the end date.
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_STARTDATE).SearchOperator = "LE";
        return base.SearchEntities();
    }


    public bool ValidRole(Guid userID, Guid roleTypeID)
    {
        bool retval = false;

        var entity = MakeSearchEntity();
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_SILVERUSERID).Value = userID;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ROLETYPEID).Value = roleTypeID;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ACTIVE).Value = 1;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_STARTDATE).Value = DateTime.Now.Date;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_STARTDATE).SearchOperator = "LE";
        // Only the single entity returned by the search is checked. When none is found, retval
        // stays false.
        SilverBusinessEntity searchEntity = SearchEntity();
        if (searchEntity != null)
        {
            var endDate = searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_ROLELINKS_ENDDATE);
            // A null end date means the link never ends, so the role counts as valid.
            if (endDate.Value != null)
            {
                // Only the date parts are compared. A link ending today still passes, while one
                // that ended yesterday does not.
                retval = ((DateTime) endDate.Value).Date >= DateTime.Now.Date;
            }
            else
            {
                retval = true;
            }
        }

        return retval;
    }
}
