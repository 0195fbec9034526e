/*
 * Builds an update request for one entity. When built from a controller or an entity it sends only
 * writable properties, and it can add an allowCreate attribute to the Update element.
 */
using System.Collections.Generic;
using System.Xml;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
	public class UpdateEntityWebServiceRequest : EntityWebServiceRequestBase
	{
		private bool allowCreate = false;

		public UpdateEntityWebServiceRequest(SilverBusinessController controller)
			: base(controller)
		{
			// Read-only properties are dropped from the full list the base constructor loaded, so
			// only writable values are sent.
			this.properties = controller.MainBusinessEntity.Data.Properties.FindAll(p => !p.ReadOnly);
		}

		public UpdateEntityWebServiceRequest(string controllerName, string entityName, IBusinessEntity businessEntity)
			: base(controllerName, entityName, businessEntity)
		{
			this.properties = businessEntity.Properties.FindAll(p => !p.ReadOnly);
		}
		/// <summary>
		/// The list and name/value overloads send exactly what the caller passes, with no read-only
		/// filtering.
		/// </summary>
		public UpdateEntityWebServiceRequest(string controllerName, string entityName, BusinessEntityProperty keyProperty, List<BusinessEntityProperty> updateProperties)
			: base(controllerName, entityName, keyProperty, updateProperties)
		{ }

		public UpdateEntityWebServiceRequest(string controllerName, string entityName, string keyValue, List<string> propertyNames, List<string> propertyValues)
			: base(controllerName, entityName, keyValue, propertyNames, propertyValues)
		{ }

		public override XmlDocument RequestDocument()
		{
			XmlDocument requestDoc = base.RequestDocument();

			XmlNode xnUpdate = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity/" + EntityOperation);

			// The attribute is written only when AllowCreate is true; a false value is never sent.
			if (allowCreate)
			{
				XmlAttribute xaAllowCreate = requestDoc.CreateAttribute("allowCreate");

				xnUpdate.Attributes.Append(xaAllowCreate);
			
				xaAllowCreate.Value = Silver.Core.Utils.XmlEncode(allowCreate, "boolean");
			}

			return requestDoc;
		}

		public override string EntityOperation { get { return "Update"; } }

		public bool AllowCreate { get { return this.allowCreate; } set { this.allowCreate = value; } }
	}
}
