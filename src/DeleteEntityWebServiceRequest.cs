/*
 * Builds a delete request that carries only the entity's identity: controller name, entity name
 * and key. No properties are set, so the base writes an empty Properties element under Delete.
 */
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class DeleteEntityWebServiceRequest : EntityWebServiceRequestBase
	{
		public DeleteEntityWebServiceRequest(SilverBusinessController controller)
		{
			controllerName = controller.Configuration.Name;

			entityName = controller.MainBusinessEntity.Data.Configuration.Name;

			keyProperty = controller.MainBusinessEntity.Data.KeyProperty;
		}

		public DeleteEntityWebServiceRequest(string controllerName, string entityName, string keyValue)
		{
			this.controllerName = controllerName;

			this.entityName = entityName;

			// The base writes a non-empty keyValue to the id attribute as given, without type
			// encoding.
			this.keyValue = keyValue;
		}

		public override string EntityOperation { get { return "Delete"; } }
	}
}
