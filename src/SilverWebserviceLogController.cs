/*
 * Stores one web service call log record. CreateLog copies a SilverWebserviceLog onto a new entity
 * of the web service log configuration and inserts it through the base class. Only the
 * impersonation ID is normalised, turning null or Guid.Empty into null. Consumer, instance and
 * controller IDs, the sizes and the error count go in unchanged.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.General;
using System;

namespace Silver.BusinessControllers;

public class SilverWebserviceLogController : SilverCentralController
{
    public SilverWebserviceLogController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_WEBSERVICELOG)
    {
    }


    public bool CreateLog(SilverWebserviceLog silverWebserviceLog)
    {
        IBusinessEntity entity = InstantiateEntity(true);

        // LogID and LogDate come from the argument; nothing in this method generates them.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_LOGID).Value = silverWebserviceLog.LogID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_LOGDATE).Value = silverWebserviceLog.LogDate;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_INSTANCEID).Value = silverWebserviceLog.InstanceID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_CONSUMERKEYID).Value = silverWebserviceLog.ConsumerKeyID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_SOLUTION).Value = silverWebserviceLog.Solution;
        // ConsumerUserID is copied as given, so an empty value is stored as is. This differs from
        // the user IDs in the page and user logs.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_CONSUMERUSERID).Value = silverWebserviceLog.ConsumerUserID;
        // Null and Guid.Empty both become null, and any other impersonation ID is stored.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_IMPERSONATEID).Value = silverWebserviceLog.ImpersonateID != null && silverWebserviceLog.ImpersonateID != Guid.Empty ? silverWebserviceLog.ImpersonateID : null;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_CLIENTADDRESS).Value = silverWebserviceLog.ClientAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_SERVERADDRESS).Value = silverWebserviceLog.ServerAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_BUSINESSCONTROLLER).Value = silverWebserviceLog.BusinessController;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_BUSINESSCONTROLLERID).Value = silverWebserviceLog.BusinessControllerID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_OPERATION).Value = silverWebserviceLog.Operation;
        // Request size, response size and error count are copied without any range checks.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_REQUESTSIZE).Value = silverWebserviceLog.RequestSize;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_RESPONSESIZE).Value = silverWebserviceLog.ResponseSize;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_WEBSERVICELOG_ERRORCOUNT).Value = silverWebserviceLog.ErrorCount;

        // Returns the base insert's success flag.
        return CreateEntity(entity);
    }
}
