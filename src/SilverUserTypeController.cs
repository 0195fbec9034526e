using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;
using Silver.BusinessEntities.PaginationStructures;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD-ish (no delete) operations for Silver.BusinessEntities.UserTypes,
  /// always operating under the System Administrator role.
  /// </summary>
  public class SilverUserTypeController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the user type configuration used by every inherited call.
    /// </summary>
    public SilverUserTypeController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USERTYPE)
    {

    }

    /// <summary>
    /// Searches for Silver.BusinessEntities.UserTypes which are relevant to the designated templateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID)
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_TEMPLATEID).Value = templateID;

      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Searches for Silver.BusinessEntities.UserTypes which are relevant to the designated templateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="hasActiveTemplatePrice"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID, bool hasActiveTemplatePrice)
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_TEMPLATEID).Value = templateID;
      // False is sent as 0, which still filters; per the doc below it excludes user types that
      // already have an active price.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_HASACTIVETEMPLATEPRICE).Value = hasActiveTemplatePrice ? 1 : 0;


      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Searches for Silver.BusinessEntities.UserTypes which are relevant to the designated templateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="accessControllerType"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID, string accessControllerType)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_TEMPLATEID).Value = templateID;
      // Adds the access controller type as a filter; a null value is still assigned.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_ACCESSCONTROLLERTYPE).Value = accessControllerType;

      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Searches for Silver.BusinessEntities.UserTypes which are relevant to the designated templateID and also are filtered against an accessControllerType.
    /// If hasActiveTemplatePrice is specified as false then the search will exclude userTypeID's that already have an active templatePrice.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="accessControllerType"></param>
    /// <param name="hasActiveTemplatePrice"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID, string accessControllerType, bool hasActiveTemplatePrice)
    {

      // Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_TEMPLATEID).Value = templateID;
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_ACCESSCONTROLLERTYPE).Value = accessControllerType;
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_HASACTIVETEMPLATEPRICE).Value = hasActiveTemplatePrice ? 1 : 0;

      return base.SearchEntities();
    
    }//SearchEntities-a

    /// <summary>
    /// Retrieves a single Silver.BusinessEntities.UserType using the designated userTypeID.
    /// </summary>
    /// <param name="userTypeID"></param>
    /// <returns></returns>
    public SilverBusinessEntity RetrieveEntity(Guid userTypeID) 
    {

      return base.RetrieveEntity(userTypeID);

    }//RetrieveEntity-a

    /// <summary>
    /// A user type can be deleted only when it is not the default and its user count reads exactly
    /// "0"; an empty or null text counts as not deletable.
    /// </summary>
    public Boolean IsDeletable(IBusinessEntity businessEntity)
    {

      return (businessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_ISDEFAULT).ValueToString == "0" &&
             businessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_USERTYPE_USERS).ValueToString == "0");

    }//IsDeletable-a

    /// <summary>
    /// Deletes the designated Silver.BusinessEntities.UserType entity.
    /// </summary>
    /// <param name="businessEntity"></param>
    /// <returns>True if the operation is a success otherwise false</returns>
    public bool DeleteEntity(IBusinessEntity businessEntity)
    {

      // The deletable check is not applied here, so callers must call IsDeletable first.
      return base.DeleteEntity(businessEntity);

    }//DeleteEntity-a

  }//SilverUserTypeController
}
