using System;
using Silver.Core.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Core.Exceptions;
using Silver.BusinessEntities.PaginationStructures;

namespace Silver.BusinessControllers
{
  /// <summary>
  /// Controls CRUD operations for Silver.BusinessEntities.TemplateLanguage.
  /// </summary>
  public class SilverTemplateLanguageController : SilverCentralController
  {

    /// <summary>
    /// Binds this controller to the template language configuration used by every inherited call.
    /// </summary>
    public SilverTemplateLanguageController(AccessControllerNewFacade accessControllerFacade) : 
      base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATELANGUAGE)
    {

    }

    /// <summary>
    /// Retrieves a Silver.BusinessEntities.TemplateLanguage with the designated TemplateLanguageID.
    /// </summary>
    /// <param name="templateLanguageID"></param>
    /// <returns></returns>
    public SilverBusinessEntity RetrieveEntity(Guid templateLanguageID)
    {

      return base.RetrieveEntity(templateLanguageID);

    }//RetrieveEntity-a

    /// <summary>
    /// Searches for Languages relevant to a given templateID.
    /// </summary>
    /// <param name="templateID"></param>
    /// <returns></returns>
    public SilverBusinessEntityList SearchEntities(Guid templateID)
    {

      // Build the search entity.
      SilverBusinessEntity searchEntity = MakeSearchEntity();
      searchEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATELANGUAGE_TEMPLATEID).Value = templateID;

      return base.SearchEntities();

    }//SearchEntities-a

    /// <summary>
    /// Creates a Silver.BusinessEntities.TemplateLanguage entity with the designated params.
    /// </summary>
    /// <param name="templateID"></param>
    /// <param name="languageID"></param>
    /// <param name="active"></param>
    /// <returns>True if the operation is a success otherwise false.</returns>
    public bool CreateEntity(Guid templateID, Guid languageID, bool active)
    {

      // The true argument is passed through to the base instantiation; the flag's meaning is set
      // there.
      IBusinessEntity templateLanguageEntity = base.InstantiateEntity(true);
      templateLanguageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATELANGUAGE_TEMPLATEID).Value = templateID;
      templateLanguageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATELANGUAGE_LANGUAGEID).Value = languageID;
      // The flag is stored as 1 or 0 rather than as a bool, matching how other flag columns are
      // written in these controllers.
      templateLanguageEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATELANGUAGE_ACTIVE).Value = active ? 1 : 0;

      // Returns the base result directly, so false means the base create failed; no duplicate
      // check is made for the same template and language.
      return base.CreateEntity(templateLanguageEntity);

    }//CreateEntity-a

  }//SilverTemplateLanguageController
}
