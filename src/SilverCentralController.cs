/*
 * Base for working with one controller that the access facade returns by name. Create, retrieve,
 * update, delete and search are all delegated to the facade together with that controller. The
 * controller's main business entity holds the record in hand: the public overloads taking an
 * entity put it there first, while the protected parameterless ones act on whatever was loaded
 * before, for example by RetrieveEntity. Create and update stamp the audit properties from the
 * session's user id before calling the facade. Errors merges this class's own list with the
 * facade's.
 */
using System;

using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BaseProvider.Exceptions;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
public class SilverCentralController : AccessControllerFacadeConstants
{
	protected AccessControllerNewFacade accessControllerFacade = null;
	protected SilverBusinessController controller = null;
	/// <summary>
	/// Kept apart from the facade's errors; the Errors property combines the two.
	/// </summary>
	protected Errors errors = new Errors();

	public SilverCentralController(AccessControllerNewFacade accessControllerFacade, string controllerName)
	{
		this.accessControllerFacade = accessControllerFacade;
		this.controller = accessControllerFacade.GetSilverController(controllerName);
	}

	public IBusinessEntity InstantiateEntity(bool addNew)
	{
		return controller.InstantiateBusinessEntity(controller.MainBusinessEntity.Configuration.Base, addNew);
	}

	public SilverBusinessEntity MakeSearchEntity()
	{
		return controller.MainBusinessEntity.MakeSearchEntity();
	}

	public bool CreateEntity(IBusinessEntity createEntity)
	{
		SetCreatedModified(createEntity);

		return this.accessControllerFacade.CreateEntity(this.controller, createEntity);
	}

	protected SilverBusinessEntity RetrieveEntity(object keyValue)
	{
		SilverBusinessEntity entity = controller.MainBusinessEntity;
		// The key is written into the shared main entity before the facade call, so it stays set
		// even when null is returned.
		entity.Data.KeyProperty.Value = keyValue;

		if(accessControllerFacade.RetrieveEntity(controller, keyValue))return entity;
		return null;
	}

	public bool UpdateEntity(IBusinessEntity updateEntity)
	{
		// Replaces the loaded record, so later parameterless calls act on this entity.
		controller.MainBusinessEntity.Data = updateEntity;
		SetModifiedProperties(updateEntity);

		return accessControllerFacade.UpdateEntity(controller, false, false);
	}

	protected bool UpdateEntity()
	{
		SetModifiedProperties(controller.MainBusinessEntity.Data);

		return accessControllerFacade.UpdateEntity(controller, false, false);
	}

	public bool DeleteEntity(IBusinessEntity businessEntity)
	{
        controller.MainBusinessEntity.Data = businessEntity;

		return accessControllerFacade.DeleteEntity(controller);
	}

	protected bool DeleteEntity()
	{
		return accessControllerFacade.DeleteEntity(controller);
	}

	protected SilverBusinessEntity SearchEntity()
	{
		// Asks for a page of one row starting at index 0, and returns null when nothing matches.
		SilverBusinessEntityList listEntities = accessControllerFacade.SearchEntities(controller, 0, 1);
		if(listEntities.Count > 0) return listEntities[0];
		return null;
	}

	protected SilverBusinessEntityList SearchEntities()
	{
		return accessControllerFacade.SearchEntities(controller, 0, AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);
	}

	protected SilverBusinessEntityList SearchEntities(int startRowIndex, int pageSize)
	{
		return accessControllerFacade.SearchEntities(controller, startRowIndex, pageSize);
	}

	protected BusinessEntityProperty SecurityProperty(string propertyName)
	{
		// Finds the facade's security property by its mapped property name. Returns null when the
		// facade has no properties or none match.
		if(this.accessControllerFacade.SecurityProperties != null)return this.accessControllerFacade.SecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
		return null;
	}

	protected void SetCreatedModified(IBusinessEntity businessEntity)
	{
		SetCreatedProperties(businessEntity);
		SetModifiedProperties(businessEntity);
	}

	protected void SetCreatedProperties(IBusinessEntity businessEntity)
	{
		BusinessEntityProperty createdProperty = businessEntity.Property("Created");
		// Created is filled only while empty, so a value the caller already set is kept.
		if(createdProperty != null && createdProperty.ValueToString.Length == 0)createdProperty.Value = DateTime.Now;

		createdProperty = businessEntity.Property("CreatedBy");
		if(createdProperty != null && createdProperty.ValueToString.Length == 0)
		{
			// The user id comes from the session's security properties; without it, CreatedBy is
			// left as it was.
			BusinessEntityProperty userIdProperty = this.SecurityProperty(COLUMNNAME_USERS_USERID);
			if(userIdProperty != null)createdProperty.Value = userIdProperty.Value;
		}
	}

	protected void SetModifiedProperties(IBusinessEntity businessEntity)
	{
		BusinessEntityProperty modifiedProperty = businessEntity.Property("Modified");
		// Modified and ModifiedBy are overwritten on every save, so they name the last modifier.
		if(modifiedProperty != null)modifiedProperty.Value = DateTime.Now;

		modifiedProperty = businessEntity.Property("ModifiedBy");
		if(modifiedProperty != null)
		{
			BusinessEntityProperty userIdProperty = this.SecurityProperty(COLUMNNAME_USERS_USERID);
			if(userIdProperty != null)modifiedProperty.Value = userIdProperty.Value;
		}
	}

	public SilverBusinessController Controller
	{
		get { return controller;}
	}

	public EditModes EditMode
	{
		get { return controller.MainBusinessEntity.Data.EditMode;}
		set { controller.MainBusinessEntity.Data.EditMode = value;}
	}

	public BusinessEntityProperty KeyProperty
	{
		get { return controller.MainBusinessEntity.Data.KeyProperty;}
	}

	public BusinessEntityProperties SecurityProperties
	{
		get {return accessControllerFacade.SecurityProperties; }
	}

	public Errors Errors
	{
		get
		{
			// Whichever list is non-empty is returned as it is. Only when both hold errors is a
			// new list built, with this class's own errors first. Example: one own error and two
			// facade errors give a list of three.
			if(accessControllerFacade.Errors.Count == 0)
			{
				return errors;
			}
			else if(errors.Count == 0)
			{
				return accessControllerFacade.Errors;
			}
			else
			{
				Errors errorList = new Errors();
				errorList.AddRange(errors);
				errorList.AddRange(accessControllerFacade.Errors);

				return errorList;
			}
		}
	}
}
}
