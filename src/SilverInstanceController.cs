/*
 * Finds instances by ID, by partner or publisher together with instance type, or by instance
 * number. Each search method gets a search entity from MakeSearchEntity and sets criteria on its
 * Data properties. It then runs a base search that takes no arguments and so depends on those
 * criteria.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.Store;

namespace Silver.BusinessControllers;

public class SilverInstanceController : SilverCentralController
{
	public SilverInstanceController(AccessControllerNewFacade accessControllerFacade)
		: base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_INSTANCE)
	{
	}

	public SilverBusinessEntity RetrieveEntity(Guid instanceID)
	{
		return base.RetrieveEntity(instanceID);
	}

	public SilverBusinessEntityList SearchEntities(Guid partnerID, Guid instanceTypeID)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_PARTNERID).Value = partnerID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_INSTANCETYPEID).Value = instanceTypeID;
		// The ISNOTNULL operator on the base URL column limits results to instances that have a
		// base URL. No value is set for that column, only the operator.
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_BASEURL).SearchOperator = "ISNOTNULL";

		return base.SearchEntities();
	}

	public SilverBusinessEntityList SearchEntitiesByPublisher(Guid publisherID, Guid instanceTypeID)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_PUBLISHERID).Value = publisherID;
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_INSTANCETYPEID).Value = instanceTypeID;
		// Uses the same base-URL filter as the partner search, so neither list includes an
		// instance without one.
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_BASEURL).SearchOperator = "ISNOTNULL";

		return base.SearchEntities();
	}

	/// <summary>
	/// Returns a single entity rather than a list. Which row comes back when several share the
	/// number is left to the base search.
	/// </summary>
	public SilverBusinessEntity SearchEntity(string instanceNumber)
	{
		SilverBusinessEntity entity = MakeSearchEntity();
		entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_INSTANCE_INSTANCENUMBER).Value = instanceNumber;

		return base.SearchEntity();
	}
}
