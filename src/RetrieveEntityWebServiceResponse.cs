/*
 * Copies the properties returned in a retrieve reply back into local entity properties. Process
 * runs the shared entity parsing, then for each returned Property element finds the matching local
 * property and decodes the value by its mapped data type. It also updates the label text and the
 * look-up value when the reply supplies them. Matching goes through the whole business entity when
 * the response was built from a controller, and through the given property list otherwise.
 */
using System.Collections.Generic;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class RetrieveEntityWebServiceResponse : EntityWebServiceResponseBase
	{
		private IBusinessEntity businessEntity = null;

		private List<BusinessEntityProperty> properties = null;

		public RetrieveEntityWebServiceResponse(SilverBusinessController controller)
		{
			this.businessEntity = controller.MainBusinessEntity.Data;

			this.properties = controller.MainBusinessEntity.Data.Properties;
		}

		public RetrieveEntityWebServiceResponse(List<BusinessEntityProperty> properties)
		{
			this.properties = properties;
		}

		public override bool Process(XmlDocument responseDoc)
		{
			if (base.Process(responseDoc))
			{
				XmlNodeList xnlProperties = responseDoc.DocumentElement.SelectNodes("Response/Message/BusinessEntity/Retrieve/Properties/Property");

				// A reply with no Property elements returns false even though the base parsing
				// succeeded.
				if (xnlProperties != null && xnlProperties.Count > 0)
				{
					foreach (XmlNode xnProperty in xnlProperties)
					{
						BusinessEntityProperty bep = this.Property(xnProperty.Attributes["name"].Value);
						
						// Returned names with no local match are skipped without any error.
						if (bep != null)
						{
							bep.Value = Silver.Core.Utils.XmlDecode(xnProperty.Attributes["value"].Value, bep.Mapping.DataType);
							
							if (xnProperty.Attributes["labelText"] != null && bep.Mapping.Label != null ) bep.Mapping.Label.LabelText = xnProperty.Attributes["labelText"].Value;

							if (xnProperty.Attributes["lookUpValue"] != null) bep.LookUpValue = xnProperty.Attributes["lookUpValue"].Value;
						}
					}

					return true;
				}
			}

			return false;
		}

		private BusinessEntityProperty Property(string propertyName)
		{
			if (businessEntity != null) return businessEntity.Property(propertyName);
			else if (propertyName.Contains("."))
			{
				// A qualified name like "Order.Total" is split into base entity Order and property
				// Total, and both parts must match. Any parts after the second are ignored.
				string[] propertyNameParts = propertyName.Split('.');

				List<BusinessEntityProperty> propertyParts = this.properties.FindAll(p => p.Mapping.PropertyName == propertyNameParts[1]);

				return propertyParts.Find(p => p.Mapping.Base.BaseEntityName == propertyNameParts[0]);
			}
			
			return this.properties.Find(p => p.Mapping.PropertyName == propertyName);
		}
	}
}
