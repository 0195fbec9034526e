/*
 * Stores one page request log record. It copies a SilverPageLog onto a new entity of the page log
 * configuration and inserts it through the base class. The user, user type and impersonation IDs
 * are normalised, so an empty one is written as null rather than as Guid.Empty. All other fields
 * pass through unchanged.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.General;

namespace Silver.BusinessControllers;

public class SilverPageLogController : SilverCentralController
{
    public SilverPageLogController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PAGELOG)
    {
    }

    // Page request log
    public bool CreateLog(SilverPageLog silverPageLog)
    {
        IBusinessEntity entity = InstantiateEntity(true);

        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_LOGID).Value = silverPageLog.LogID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_LOGDATE).Value = silverPageLog.LogDate;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_INSTANCEID).Value = silverPageLog.InstanceID;
        // A Guid.Empty user ID becomes null here, and the next assignment does the same for the
        // user type, so a request without a user stores no user value.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_USERID).Value =
            silverPageLog.UserID != Guid.Empty ? silverPageLog.UserID : null;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_USERTYPEID).Value =
            (silverPageLog.UserTypeID != Guid.Empty) ? silverPageLog.UserTypeID : null;
        // ImpersonateID is tested for null as well as Guid.Empty. Either case stores null, and any
        // other value is stored as given.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_IMPERSONATEID).Value =
            (silverPageLog.ImpersonateID != null && silverPageLog.ImpersonateID != Guid.Empty)
                ? silverPageLog.ImpersonateID
                : null;
        // The address, URL, page request and controller fields are copied with no null or length
        // checks.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_CLIENTADDRESS).Value =
            silverPageLog.ClientAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_SERVERADDRESS).Value =
            silverPageLog.ServerAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_RAWURL).Value = silverPageLog.RawURL;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_PAGEREQUEST).Value = silverPageLog.PageRequest;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_BUSINESSCONTROLLER).Value =
            silverPageLog.BusinessController;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_PAGELOG_BUSINESSCONTROLLERID).Value =
            silverPageLog.BusinessControllerID;

        // Returns the base insert's success flag.
        return CreateEntity(entity);
    }
}
