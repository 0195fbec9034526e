/*
 * Builds the request that creates one business entity. The shared entity base writes the
 * controller name, entity name, key and property elements. This class names the operation element
 * "Create" and chooses which properties are sent.
 */
using System.Collections.Generic;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
	public class CreateEntityWebServiceRequest : EntityWebServiceRequestBase
	{
		public CreateEntityWebServiceRequest(SilverBusinessController controller)
			: base(controller)
		{
			// The base constructor first loads all of the entity's properties; this line replaces
			// them with the create-specific set, so only those are serialized.
			this.properties = controller.MainBusinessEntity.Data.CreateNewProperties;
		}

		public CreateEntityWebServiceRequest(string controllerName, string entityName, IBusinessEntity createEntity)
			: base(controllerName, entityName, createEntity.KeyProperty, createEntity.CreateNewProperties)
		{ }

		public CreateEntityWebServiceRequest(string controllerName, string entityName, BusinessEntityProperty keyProperty, List<BusinessEntityProperty> properties)
			: base(controllerName, entityName, keyProperty, properties)
		{ }

		public CreateEntityWebServiceRequest(string controllerName, string entityName, string keyValue, List<string> propertyNames, List<string> propertyValues)
			: base(controllerName, entityName, keyValue, propertyNames, propertyValues)
		{ }
		
		public override string EntityOperation { get { return "Create"; } }
	}
}
