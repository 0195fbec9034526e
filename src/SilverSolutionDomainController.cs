/*
 * Looks up and creates domain records attached to a solution. The search sets all four criteria
 * (name, domain, identifier and instance id) with no emptiness checks, so a null string or
 * Guid.Empty goes to the search as a value like any other. Creation stamps a start date and runs
 * SetCreatedModified before handing the entity to the inherited create.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverSolutionDomainController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade,
		AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTIONDOMAIN)
{
	public SilverBusinessEntityList SearchEntities(string solutionName, string domain, string identifier,
		Guid instanceID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONNAME)
			.Value = solutionName;
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_DOMAIN).Value =
			domain;
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_IDENTIFIER).Value =
			identifier;
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_INSTANCEID).Value =
			instanceID;
		return SearchEntities();
	}

	public bool CreateEntity(Guid solutionID, string domain, string identifier, Guid? instanceID, string serverAddress)
	{
		var iBusinessEntity = InstantiateEntity(true);
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_SOLUTIONID).Value =
			solutionID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_DOMAIN).Value = domain;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_IDENTIFIER).Value =
			identifier;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_INSTANCEID).Value =
			instanceID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_SERVERADDRESS).Value =
			serverAddress;
		// DateTime.Now.Date keeps only the local date, so a record created at 14:30 gets a start
		// date of 00:00 on that same day.
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONDOMAIN_STARTDATE).Value =
			DateTime.Now.Date;
		SetCreatedModified(iBusinessEntity);
		return CreateEntity(iBusinessEntity);
	}
}
