using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// SilverTemplateDetailController controls the CRUD-ish aspects (no delete) of Silver.BusinessEntities.TemplateDetail,
  /// while always operating under the System Administrator role.
  /// </summary>
  public class SilverTemplateDetailController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the template detail configuration, so every base call here reads
    /// and writes template detail rows.
    /// </summary>
    public SilverTemplateDetailController(AccessControllerNewFacade accessControllerFacade) :
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATEDETAIL)
    {

    }

    /// <summary>
    /// Retrieves a new Silver.BusinessEntities.TemplateDetail entity with the designated TemplateDetailID.
    /// </summary>
    /// <param name="templateDetailID"></param>
    /// <returns></returns>
    public SilverBusinessEntity RetrieveEntity(Guid templateDetailID)
    {

      return base.RetrieveEntity(templateDetailID);

    }//RetrieveEntity-a

    /// <summary>
    /// Search for TemplateDetails matching the designated TemplateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID)
    {

      // Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      // Filters set on the search entity are picked up by the base search, so this assignment must
      // come before the call below.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEDETAIL_TEMPLATEID).Value = templateID;

      // The base search takes no arguments and reads the search entity built by MakeSearchEntity;
      // the local variable is kept only for setting filters.
      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Searches for Silver.BusinessEntities.TemplateDetails which are relevant to designated TemplateID
    /// and also follow the designated LanguageID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="languageID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID, Guid? languageID)
    {

      //Build the search entity
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEDETAIL_TEMPLATEID).Value = templateID;
      // A null languageID is still assigned, so the base search decides whether null means no
      // filter or a match on an empty language.
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATEDETAIL_LANGUAGEID).Value = languageID;

      return base.SearchEntities();

    }//SearchEntities-a

  }//SilverTemplateDetailController
}
