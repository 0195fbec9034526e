using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD-ish (no delete) operations of Silver.BusinessEntities.TemplatePublisherItems,
  /// always operating as System Administrator.
  /// </summary>
  public class SilverTemplatePublisherItemController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the template publisher item configuration used by every inherited
    /// call.
    /// </summary>
    public SilverTemplatePublisherItemController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATEPUBLISHERITEM)
    {

    }

    /// <summary>
    /// Retrieves a Silver.BusinessEntities.TemplatePublisherItem entity with the designated TemplatePublisherItemID.
    /// </summary>
    /// <param name="templatePublisherItemID"></param>
    /// <returns></returns>
    public SilverBusinessEntity RetrieveEntity(Guid templatePublisherItemID)
    {

      return base.RetrieveEntity(templatePublisherItemID);

    }//RetrieveEntity-a

    /// <summary>
    /// Searches for Silver.BusinessEntities.TemplatePublisherItem entities based on the designated templateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID)
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      // The template ID is the only filter, so every publisher item of the template is returned.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPUBLISHERITEM_TEMPLATEID).Value = templateID;

      return base.SearchEntities();

    }//SearchEntities-a

  }//SilverTemplatePublisherItemController
}
