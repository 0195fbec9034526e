/*
 * Looks up preference records for one solution. The name is set as a criterion on a fresh search
 * entity, and then the inherited parameterless search runs against the preference configuration.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverPreferenceController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PREFERENCE)
{
	public SilverBusinessEntityList SearchEntities(string solutionName)
	{
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PREFERENCES_SOLUTION).Value =
			solutionName;
		return SearchEntities();
	}
}
