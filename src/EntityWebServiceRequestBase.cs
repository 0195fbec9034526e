/*
 * Serves as the shared base for entity requests. Constructors capture a controller name, an entity
 * name, a key and properties, given either as typed entity properties or as parallel name and
 * value string lists. RequestDocument takes the template from WebServiceRequestBase, fills in the
 * names and the entity id, then appends an element named by the subclass's EntityOperation that
 * holds a Properties list. Each property goes through the virtual CreateProperty overloads, which
 * subclasses can override to add attributes. Subclasses call base.RequestDocument and then
 * decorate the result, finding the operation element by the same EntityOperation name.
 */
using System.Collections.Generic;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
	public abstract class EntityWebServiceRequestBase : WebServiceRequestBase
	{
		protected string controllerName = "";
		protected string entityName = "";
		protected BusinessEntityProperty keyProperty = null;
		/// <summary>
		/// Typed properties and the name/value lists are independent sources. RequestDocument
		/// writes both when both are set, typed ones first.
		/// </summary>
		protected List<BusinessEntityProperty> properties = null;
		/// <summary>
		/// Raw key text; when it is non-empty it overrides any id written from keyProperty.
		/// </summary>
		protected string keyValue = null;
		protected List<string> propertyNames = null;
		protected List<string> propertyValues = null;

		public EntityWebServiceRequestBase() { }

		public EntityWebServiceRequestBase(SilverBusinessController controller)
		{
			this.controllerName = controller.Configuration.Name;
			
			this.entityName = controller.MainBusinessEntity.Data.Configuration.Name;
			
			this.keyProperty = controller.MainBusinessEntity.Data.KeyProperty;
			
			this.properties = controller.MainBusinessEntity.Data.Properties;
		}

		public EntityWebServiceRequestBase(string controllerName, string entityName, IBusinessEntity businessEntity)
		{
			this.controllerName = controllerName;

			this.entityName = entityName;

			this.keyProperty = businessEntity.KeyProperty;

			this.properties = businessEntity.Properties;
		}

		public EntityWebServiceRequestBase(string controllerName, string entityName, BusinessEntityProperty keyProperty, List<BusinessEntityProperty> properties)
		{
			this.controllerName = controllerName;

			this.entityName = entityName;

			this.keyProperty = keyProperty;

			this.properties = properties;
		}

		public EntityWebServiceRequestBase(string controllerName, string entityName, string keyValue, List<string> propertyNames, List<string> propertyValues)
		{
			this.controllerName = controllerName;

			this.entityName = entityName;

			this.keyValue = keyValue;

			this.propertyNames = propertyNames;

			this.propertyValues = propertyValues;
		}

		public override XmlDocument RequestDocument()
		{
			// The template must already have a name attribute on the document element and a
			// Request/BusinessEntity element with name and id attributes. If a node is missing,
			// SelectSingleNode returns null and the InnerText assignment throws.
			XmlDocument requestDoc = base.RequestDocument();

			XmlNode xnController = requestDoc.DocumentElement.SelectSingleNode("@name");
			
			xnController.InnerText = this.controllerName;

			XmlNode xnEntity = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity");
		
			XmlNode xnEntityName = xnEntity.SelectSingleNode("@name");

			xnEntityName.InnerText = entityName;


			// The key property is written only when its string form is non-empty, encoded by its
			// mapped data type.
			if (keyProperty != null && keyProperty.ValueToString.Length > 0)
			{
				XmlNode xnKey = xnEntity.SelectSingleNode("@id");

				xnKey.InnerText = Utils.XmlEncode(keyProperty.Value, keyProperty.Mapping.DataType);
			}

			// This runs after the keyProperty branch, so when both keys are present the raw
			// keyValue replaces the encoded id.
			if (keyValue != null && keyValue.Length > 0)
			{
				XmlNode xnKeyValue = xnEntity.SelectSingleNode("@id");

				xnKeyValue.InnerText = keyValue;
			}

			// Produces, for example, BusinessEntity/Create/Properties; subclasses locate this
			// element again through the EntityOperation path.
			XmlElement xeEntityOperation = requestDoc.CreateElement(this.EntityOperation);

			xnEntity.AppendChild(xeEntityOperation);

			XmlElement xeProperties = requestDoc.CreateElement("Properties");

			xeEntityOperation.AppendChild(xeProperties);

			if (this.properties != null)
			{
				foreach (BusinessEntityProperty bep in this.properties)
				{
					xeProperties.AppendChild(CreateProperty(requestDoc, bep));
				}
			}

			if (this.propertyNames != null && this.propertyValues != null)
			{
				// The loop runs over the name count, so propertyValues needs at least as many
				// entries as propertyNames or the indexer throws.
				for (int i = 0; i < this.propertyNames.Count; i++)
				{
					xeProperties.AppendChild(CreateProperty(requestDoc, this.propertyNames[i], this.propertyValues[i]));
				}
			}
			
			return requestDoc;
		}
        
		public virtual XmlNode CreateProperty(XmlDocument requestDoc, BusinessEntityProperty bep)
        {
            XmlNode xnProperty = requestDoc.CreateElement("Property");

            XmlAttribute xaPropertyName = requestDoc.CreateAttribute("propertyName");

            // Qualifies the name with the mapping's base entity: base entity Order and property
            // Total give "Order.Total".
            xaPropertyName.Value = bep.Mapping.Base.BaseEntityName + "." + bep.Mapping.PropertyName;

            xnProperty.Attributes.Append(xaPropertyName);

            XmlAttribute xaPropertyValue = requestDoc.CreateAttribute("propertyValue");

			xaPropertyValue.Value = Silver.Core.Utils.XmlEncode(bep.Value, bep.Mapping.DataType);

            xnProperty.Attributes.Append(xaPropertyValue);

            return xnProperty;
        }

        /// <summary>
        /// Writes the name and value strings unchanged, with none of the qualification or type
        /// encoding that the typed overload applies.
        /// </summary>
        public virtual XmlNode CreateProperty(XmlDocument requestDoc, string propertyName, string propertyValue)
        {
            XmlNode xnProperty = requestDoc.CreateElement("Property");

            XmlAttribute xaPropertyName = requestDoc.CreateAttribute("propertyName");

            xaPropertyName.Value = propertyName;

            xnProperty.Attributes.Append(xaPropertyName);

            XmlAttribute xaPropertyValue = requestDoc.CreateAttribute("propertyValue");

            xaPropertyValue.Value = propertyValue;

            xnProperty.Attributes.Append(xaPropertyValue);

            return xnProperty;
        }

		public abstract string EntityOperation { get; }
	}
}
