/*
 * Stores one user log record. It copies a SilverUserLog onto a new entity of the user log
 * configuration and inserts it through the base class. As in the page log controller, an empty
 * user, user type or impersonation ID is written as null. The address, instance and version fields
 * pass through unchanged.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.General;

namespace Silver.BusinessControllers;

public class SilverUserLogController : SilverCentralController
{
    public SilverUserLogController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USERLOG)
    {
    }

    public bool CreateLog(SilverUserLog silverUserLog)
    {
        IBusinessEntity entity = InstantiateEntity(true);

        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_LOGID).Value = silverUserLog.LogID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_LOGDATE).Value = silverUserLog.LogDate;
        // Guid.Empty for UserID here, and for UserTypeID on the next assignment, becomes null, so
        // a missing user is stored as null rather than as an empty GUID.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_USERID).Value =
            silverUserLog.UserID != Guid.Empty ? silverUserLog.UserID : null;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_USERTYPEID).Value =
            (silverUserLog.UserTypeID != Guid.Empty) ? silverUserLog.UserTypeID : null;
        // ImpersonateID is tested for null first. Both null and Guid.Empty store null, and any
        // other value is stored as given.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_IMPERSONATEID).Value =
            (silverUserLog.ImpersonateID != null && silverUserLog.ImpersonateID != Guid.Empty)
                ? silverUserLog.ImpersonateID
                : null;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_CLIENTADDRESS).Value =
            silverUserLog.ClientAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_SERVERADDRESS).Value =
            silverUserLog.ServerAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_INSTANCEID).Value = silverUserLog.InstanceID;
        // The framework version, portal version and dispatcher values are copied as given, with no
        // checks.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_FRAMEWORKVERSION).Value =
            silverUserLog.FrameworkVersion;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_PORTALVERSION).Value =
            silverUserLog.PortalVersion;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERLOG_DISPATCHERUSED).Value =
            silverUserLog.DispatcherUsed;

        // Returns the base insert's success flag.
        return CreateEntity(entity);
    }
}
