/*
 * Builds a plain retrieve request for one entity identified by its key, and always flags the
 * BusinessEntity element to suppress linked lists.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class RetrieveEntityWebServiceRequest : EntityWebServiceRequestBase
	{
		public RetrieveEntityWebServiceRequest(SilverBusinessController controller)
		{
			// Takes Name from the controller and main entity, not the Configuration names the
			// shared base constructor uses. Properties stay null, so the Retrieve element gets an
			// empty Properties list.
			controllerName = controller.Name;

			entityName = controller.MainBusinessEntity.Name;

			keyProperty = controller.MainBusinessEntity.Data.KeyProperty;
		}

		public RetrieveEntityWebServiceRequest(string controllerName, string entityName, BusinessEntityProperty keyProperty)
		{
			this.controllerName = controllerName;

			this.entityName = entityName;

			this.keyProperty = keyProperty;
		}

		public override XmlDocument RequestDocument()
		{
			XmlDocument requestDoc = base.RequestDocument();

			XmlNode xnRetrieve = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity");

			// The flag is added to BusinessEntity, not to the Retrieve element, on every call.
			XmlAttribute xaSuppressLinkedListAttribute = requestDoc.CreateAttribute("suppressLinkedList");

			xnRetrieve.Attributes.Append(xaSuppressLinkedListAttribute);
			
			xaSuppressLinkedListAttribute.InnerText = Silver.Core.Utils.XmlEncode(true, "boolean");

			return requestDoc;
		}

		public override string EntityOperation { get { return "Retrieve"; } }
	}
}
