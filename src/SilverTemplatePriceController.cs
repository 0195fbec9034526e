using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD operations (no delete) for Silver.BusinessEntities.TemplatePrices,
  /// always performing operations as administrator.
  /// </summary>
  public class SilverTemplatePriceController:SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the template price configuration used by every inherited call.
    /// </summary>
    public SilverTemplatePriceController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATEPRICE)
    {
      
    }

    /// <summary>
    /// Retrieves a new Silver.BusinessEntities.TemplatePrice entity with the Designated TemplatePriceID.
    /// </summary>
    /// <param name="templatePriceID"></param>
    /// <returns></returns>
    public SilverBusinessEntity RetrieveEntity(Guid templatePriceID)
    {
      
      return base.RetrieveEntity(templatePriceID);

    }//RetrieveEntity-a

    /// <summary>
    /// Searches for TemplatePrices against a designated templateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID)
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPRICE_TEMPLATEID).Value = templateID;

      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Searches for template prices that are set against the key parameters.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="countryID"></param>
    /// <param name="currencyID"></param>
    /// <param name="userTypeID"></param>
    /// <param name="activeOnly"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID, Guid? countryID, Guid? currencyID, Guid? userTypeID, bool activeOnly)
    {

      //Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();

      //Prepare the search entity to find templates relating to the key parameters.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPRICE_TEMPLATEID).Value = templateID;
      // Country, currency and user type are assigned even when null, so how a null filter behaves
      // is left to the base search.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPRICE_COUNTRYID).Value = countryID;
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPRICE_CURRENCYID).Value = currencyID;
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPRICE_USERTYPEID).Value = userTypeID;

      //Determine if we only show active template prices.
      if( activeOnly)
        searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEPRICE_ACTIVE).Value = 1;

      // When activeOnly is false the active column stays unset, so both active and inactive prices
      // come back.
      return base.SearchEntities();

    }//SearchEntities-a

  }//SilverTemplatePriceController
}
