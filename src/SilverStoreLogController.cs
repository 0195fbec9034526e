/*
 * Stores one store activity log record. CreateLog copies each field of a SilverStoreLog onto a new
 * entity of the store log configuration and inserts it through the base class. Unlike the page and
 * user log controllers, it normalises no ID, so empty GUIDs and nulls reach the entity exactly as
 * supplied.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.General;

namespace Silver.BusinessControllers;

public class SilverStoreLogController : SilverCentralController
{
    public SilverStoreLogController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_STORELOG)
    {
    }

    /// <summary>
    /// No ID or date is generated in this method. LogID and LogDate come from the argument, like
    /// every other column.
    /// </summary>
    public bool CreateLog(SilverStoreLog silverStoreLog)
    {
        IBusinessEntity entity = InstantiateEntity(true);

        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_LOGID).Value = silverStoreLog.LogID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_LOGDATE).Value = silverStoreLog.LogDate;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_INSTANCEID).Value = silverStoreLog.InstanceID;
        // Profile, user and store IDs are copied as given. An empty GUID is stored as it is, not
        // turned into null.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_PROFILEID).Value = silverStoreLog.ProfileID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_USERID).Value = silverStoreLog.UserID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_STOREID).Value = silverStoreLog.StoreID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_TEMPLATEID).Value = silverStoreLog.TemplateID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_ITEMID).Value = silverStoreLog.ItemID;
        // The business system, variant, line of business, category and option IDs are copied
        // without checks.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_BUSINESSSYSTEMID).Value =
            silverStoreLog.BusinessSystemID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_BUSINESSSSYTEMVARIANTID).Value =
            silverStoreLog.BusinessSystemVariantID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_LINEOFBUSINESSID).Value =
            silverStoreLog.LineOfBusinessID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_CATEGORYID).Value = silverStoreLog.CategoryID;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_OPTIONID).Value = silverStoreLog.OptionID;
        // The URL, page request and address strings pass through unchanged, with no null or length
        // handling.
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_RAWURL).Value = silverStoreLog.RawURL;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_PAGEREQUEST).Value =
            silverStoreLog.PageRequest;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_CLIENTADDRESS).Value =
            silverStoreLog.ClientAddress;
        entity.Property(AccessControllerFacadeConstants.COLUMNNAME_STORELOG_SERVERADDRESS).Value =
            silverStoreLog.ServerAddress;

        // Returns the base insert's success flag, so a failed insert reaches the caller only as
        // false.
        return CreateEntity(entity);
    }
}
