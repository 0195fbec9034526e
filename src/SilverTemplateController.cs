/*
 * Reads and changes template records. It offers a filtered list search, a single search by name,
 * retrieval by key, creation, and updates to config hash, default user type, partner and
 * publisher. Searches set criteria on the entity from MakeSearchEntity and then run the
 * parameterless inherited search. Updates by key go through RetrieveEntity and save with the
 * parameterless UpdateEntity, while updates by name pass the found entity's Data explicitly. Every
 * update returns false when no template is found.
 */
using Silver.BusinessEntities;
using Silver.Core.ClientProxy.ApplicationService;

namespace Silver.BusinessControllers;

public class SilverTemplateController(AccessControllerNewFacade accessControllerFacade)
	: SilverCentralController(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_TEMPLATE)
{
	public SilverBusinessEntityList SearchEntities(string templateID, string templateName, string partnerID)
	{
		var silverBusinessEntity = MakeSearchEntity();
		// Each argument is a string and becomes a criterion only when non-empty, so passing all
		// three as null or empty leaves the search with no filter from this method.
		if (templateID != null && templateID.Length > 0)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATEID).Value =
				templateID;
		}

		if (templateName != null && templateName.Length > 0)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATENAME)
				.Value = templateName;
		}

		if (partnerID != null && partnerID.Length > 0)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_PARTNERID).Value =
				partnerID;
		}

		return SearchEntities();
	}

	public SilverBusinessEntity SearchEntity(string templateName)
	{
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATENAME).Value =
			templateName;
		return SearchEntity();
	}

	public bool CreateEntity(Guid templateID, string templateName, string description, Guid partnerID,
		Guid? publisherID, string configHash)
	{
		var iBusinessEntity = InstantiateEntity(true);
		// Guid.Empty means a new id is generated. The method returns only the create result, so a
		// caller who needs the generated id must look the template up again, for example by name.
		if (templateID == Guid.Empty)
		{
			templateID = Guid.NewGuid();
		}

		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATEID).Value = templateID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATENAME).Value =
			templateName;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_DESCRIPTION).Value = description;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_PARTNERID).Value = partnerID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_PUBLISHERID).Value = publisherID;
		iBusinessEntity.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_CONFIGHASH).Value = configHash;
		return CreateEntity(iBusinessEntity);
	}

	public SilverBusinessEntity RetrieveEntity(Guid templateID)
	{
		// Casting to object routes the call to the inherited overload instead of recursing into
		// this one.
		return RetrieveEntity((object)templateID);
	}

	public bool UpdateConfigHash(Guid templateID, string configHash)
	{
		var silverBusinessEntity = RetrieveEntity(templateID);
		if (silverBusinessEntity != null)
		{
			silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_CONFIGHASH).Value =
				configHash;
			// UpdateEntity gets no argument, so it can save this change only through state the
			// controller keeps from RetrieveEntity. The two calls must stay in this order, and
			// edit mode is not set here as it is in UpdateTransfer.
			return UpdateEntity();
		}

		return false;
	}

	public bool UpdateDefaultUserType(Guid templateID, Guid defaultUserTypeID)
	{
		var silverBusinessEntity = RetrieveEntity(templateID);
		if (silverBusinessEntity != null)
		{
			silverBusinessEntity.Data.Property(
				AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_DEFAULTUSERTYPEID).Value = defaultUserTypeID;
			return UpdateEntity();
		}

		return false;
	}

	public bool UpdateDefaultUserType(string templateName, Guid defaultUserTypeID)
	{
		var silverBusinessEntity = SearchEntity(templateName);
		if (silverBusinessEntity != null)
		{
			silverBusinessEntity.Data.Property(
				AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_DEFAULTUSERTYPEID).Value = defaultUserTypeID;
			// This name-based overload passes the found entity's Data to UpdateEntity explicitly,
			// unlike the key-based overload above.
			return UpdateEntity(silverBusinessEntity.Data);
		}

		return false;
	}

	public bool UpdateTransfer(string templateName, Guid partnerID, Guid publisherID)
	{
		var success = false;
		var silverBusinessEntity = MakeSearchEntity();
		silverBusinessEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_TEMPLATENAME)
			.Value = templateName;
		var entity = SearchEntity();
		if (entity != null)
		{
			entity.Data.EditMode = EditModes.Edit;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_PARTNERID).Value = partnerID;
			entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_TEMPLATES_PUBLISHERID).Value = publisherID;
			success = UpdateEntity(entity.Data);
		}
		else
		{
			// Unlike UpdateTransfer in the solution controller, an unknown template name is
			// reported as failure.
			success = false;
		}

		return success;
	}
}
