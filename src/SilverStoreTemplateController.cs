/*
 * Lists store templates that match a store, a business system and a line of business through the
 * base search.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverStoreTemplateController : SilverCentralController
{
	public SilverStoreTemplateController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_STORETEMPLATE)
	{
	}

	public SilverBusinessEntityList SearchTemplates(Guid? storeID, Guid? businessSystemID, Guid? lineOfBusinessID)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		// All three nullable criteria are set even when null. Whether a null criterion narrows or
		// widens the result is up to the base search.
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_STORETEMPLATE_SILVERSTOREID).Value = storeID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_STORETEMPLATE_BUSINESSSYSTEMID).Value = businessSystemID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_STORETEMPLATE_LINEOFBUSINESSID).Value = lineOfBusinessID;

		return base.SearchEntities();
	}
}
