/*
 * Reads and changes solution records. It looks them up by key, by name, by realm, partner or
 * template, and by active or deleted state. It also updates deployment links, config hash,
 * ownership, activation and deletion marking, and creates new records. Every search follows the
 * same order: MakeSearchEntity returns an entity whose Data receives the criteria, then the
 * parameterless inherited search runs. That entity is never passed along, so the criteria reach
 * the search only through the controller itself. Updates find the record by name or by key, mostly
 * switch it into edit mode, set columns and save through UpdateEntity.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverSolutionController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_SOLUTION)
{
	public SilverBusinessEntity RetrieveEntity(Guid solutionID)
	{
		// The cast to object selects the inherited RetrieveEntity(object) overload. Without it,
		// the call would bind to this Guid overload and recurse until the stack overflows.
		return RetrieveEntity((object)solutionID);
	}

	public SilverBusinessEntity SearchEntity(string solutionName)
	{
		var silverBusinessEntity = MakeSearchEntity();
		// Returns a single match on the name. The name is set even when null or empty, unlike the
		// list search below, which skips empty values.
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value =
			solutionName;
		return SearchEntity();
	}

	public SilverBusinessEntityList SearchEntities(string solutionName, string realm)
	{
		var silverBusinessEntity = MakeSearchEntity();
		// A criterion is added only for a non-empty string, so passing null or "" for both
		// arguments leaves the search with no filter from this method.
		if (solutionName != null && solutionName.Length > 0)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME)
				.Value = solutionName;
		}

		if (realm != null && realm.Length > 0)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_REALM).Value = realm;
		}

		return SearchEntities();
	}

	public SilverBusinessEntityList SearchEntities(Guid? partnerID, Guid? templateID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		if (partnerID.HasValue)
		{
			// This is a lifted comparison on a nullable Guid. A criterion is added only when the
			// id has a value and is not Guid.Empty, so null and the empty Guid both mean no
			// partner filter.
			if (partnerID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID)
					.Value = partnerID;
			}
		}

		if (templateID.HasValue)
		{
			if (templateID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_TEMPLATEID)
					.Value = templateID;
			}
		}

		return SearchEntities();
	}

	public SilverBusinessEntityList SearchEntities(Guid? partnerID, Guid? templateID, bool active)
	{
		var silverBusinessEntity = MakeSearchEntity();
		// Unlike the two-argument overload, this one always filters on the active column, and it
		// writes the value as the string "1" or "0".
		if (active)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).Value = "1";
		}
		else
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).Value = "0";
		}

		if (partnerID.HasValue)
		{
			if (partnerID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID)
					.Value = partnerID;
			}
		}

		if (templateID.HasValue)
		{
			if (templateID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_TEMPLATEID)
					.Value = templateID;
			}
		}

		return SearchEntities();
	}

	public SilverBusinessEntityList SearchExpired(Guid? partnerID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		if (partnerID.HasValue)
		{
			if (partnerID != Guid.Empty)
			{
				silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID)
					.Value = partnerID;
			}
		}

		// Both the active and deleted flags are fixed at 0 here, set as integers rather than the
		// strings used in the overload above. Only the partner filter is optional.
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).Value = 0;
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DELETED).Value = 0;
		return SearchEntities();
	}

	public bool UpdateConfigHash(string solutionName, string newConfigHash)
	{
		var success = false;
		// A null or empty hash skips all work and returns false. A name that matches nothing
		// returns true, so true does not prove a row was changed.
		if (!string.IsNullOrEmpty(newConfigHash))
		{
			var silverBusinessEntity = MakeSearchEntity();
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME)
				.Value = solutionName;
			var entity = SearchEntity();
			if (entity != null)
			{
				entity.Data.EditMode = EditModes.Edit;
				entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_CONFIGHASH).Value =
					newConfigHash;
				// Writing a new hash also clears the mismatch date to null in the same save.
				entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_MISMATCHDATE).Value = null;
				success = UpdateEntity(entity.Data);
			}
			else
			{
				success = true;
			}
		}

		return success;
	}

	public bool UpdateDeployment(Guid solutionID, Guid? templateID, Guid? partnerID, Guid? publisherID, Guid? ownerID)
	{
		var success = false;
		var entity = RetrieveEntity(solutionID);
		if (entity != null)
		{
			entity.Data.EditMode = EditModes.Edit;
			// All four links are overwritten exactly as given, so a null argument clears that
			// column rather than leaving it unchanged.
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_TEMPLATEID).Value = templateID;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID).Value = partnerID;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PUBLISHERID).Value = publisherID;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_OWNERID).Value = ownerID;
			success = UpdateEntity(entity.Data);
		}
		else
		{
			// A missing solution is reported as success, as in UpdateConfigHash and
			// MarkForDeletion.
			success = true;
		}

		return success;
	}

	public bool UpdateTransfer(string solutionName, Guid partnerID, Guid publisherID, string configHash)
	{
		var success = false;
		// This follows the same pattern as UpdateConfigHash: an empty configHash returns false
		// without any lookup, and an unknown name returns true.
		if (!string.IsNullOrEmpty(configHash))
		{
			var silverBusinessEntity = MakeSearchEntity();
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME)
				.Value = solutionName;
			var entity = SearchEntity();
			if (entity != null)
			{
				entity.Data.EditMode = EditModes.Edit;
				// Partner, publisher and hash are written together, and the mismatch date is
				// cleared in the same save.
				entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID).Value = partnerID;
				entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PUBLISHERID).Value =
					publisherID;
				entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_CONFIGHASH).Value = configHash;
				entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_MISMATCHDATE).Value = null;
				success = UpdateEntity(entity.Data);
			}
			else
			{
				success = true;
			}
		}

		return success;
	}

	public bool Activate(Guid solutionID, bool active)
	{
		var success = false;
		var entity = RetrieveEntity(solutionID);
		if (entity != null)
		{
			// Unlike the other updates here, this one does not set edit mode and does not treat a
			// missing record as success: an unknown id returns false.
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).Value = active ? 1 : 0;
			success = UpdateEntity(entity.Data);
		}

		return success;
	}

	public bool MarkForDeletion(string solutionName)
	{
		var success = false;
		var entity = SearchEntity(solutionName);
		if (entity != null)
		{
			entity.Data.EditMode = EditModes.Edit;
			// The record is not removed. Deleted is set to 1, active to 0 and the end date to
			// local now, all in one save; a name that matches nothing returns true.
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DELETED).Value = 1;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).Value = 0;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ENDDATE).Value = DateTime.Now;
			success = UpdateEntity(entity.Data);
		}
		else
		{
			success = true;
		}

		return success;
	}

	public bool CreateEntity(Guid solutionID, string solutionName, string realm, string baseURL, Guid? templateID,
		Guid? publisherID, Guid? partnerID, Guid? ownerID, bool active)
	{
		var iBusinessEntity = InstantiateEntity(true);
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONID).Value = solutionID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONNAME).Value =
			solutionName;
		// The description column is filled with the solution name. The template id is written to
		// both the source template and template columns, so the two start equal, and only the
		// template column is changed later by UpdateDeployment.
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DESCRIPTION).Value = solutionName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_REALM).Value = realm;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_BASEURL).Value = baseURL;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOURCETEMPLATEID).Value =
			templateID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_TEMPLATEID).Value = templateID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PUBLISHERID).Value = publisherID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_PARTNERID).Value = partnerID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_OWNERID).Value = ownerID;
		// Active is stored as the integer 1 or 0.
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_ACTIVE).Value = active ? 1 : 0;
		SetCreatedModified(iBusinessEntity);
		return CreateEntity(iBusinessEntity);
	}
}
