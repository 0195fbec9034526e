/*
 * Builds a retrieve request for one entity by its key. The optional retrieval settings are written
 * as attributes on the BusinessEntity element, not on the Retrieve operation element. No
 * properties are set, so the Retrieve element carries an empty Properties list.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public class ExtendedRetrieveWebServiceRequest : EntityWebServiceRequestBase
    {
		private int limit = 0;

		private bool fullRetrieve = true;

		private string linkedListName = "";

		public ExtendedRetrieveWebServiceRequest(SilverBusinessController controller)
		{
			// Uses the Name of the controller and of the main entity, not the Configuration.Name
			// that the shared base constructor reads.
			controllerName = controller.Name;

			entityName = controller.MainBusinessEntity.Name;

			keyProperty = controller.MainBusinessEntity.Data.KeyProperty;
		}

        public ExtendedRetrieveWebServiceRequest(string controllerName, string entityName, BusinessEntityProperty keyProperty)
        {
            this.controllerName = controllerName;

            this.entityName = entityName;

            this.keyProperty = keyProperty;
        }

		public override XmlDocument RequestDocument()
		{
			XmlDocument requestDoc = base.RequestDocument();
			
			XmlNode xnRetrieve = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity");

			// A limit of zero or below leaves the attribute out.
			if (limit > 0)
			{
				XmlAttribute xaLimitAttribute = requestDoc.CreateAttribute("limit");

				xnRetrieve.Attributes.Append(xaLimitAttribute);

				xaLimitAttribute.InnerText = Silver.Core.Utils.XmlEncode(limit, "int");
			}

			if (linkedListName.Length > 0)
			{
				XmlAttribute xaLinkedListAttribute = requestDoc.CreateAttribute("linkedList");

				xnRetrieve.Attributes.Append(xaLinkedListAttribute);

				xaLinkedListAttribute.InnerText = Silver.Core.Utils.XmlEncode(linkedListName, "string");
			}

			// fullRetrieve starts as true, so the attribute is sent unless a caller sets
			// FullRetrieve to false; a false value is never written.
			if (fullRetrieve)
			{
				XmlAttribute xaFullRetrieveAttribute = requestDoc.CreateAttribute("fullRetrieve");

				xnRetrieve.Attributes.Append(xaFullRetrieveAttribute);

				xaFullRetrieveAttribute.InnerText = Silver.Core.Utils.XmlEncode(fullRetrieve, "boolean");
			}

			return requestDoc;
		}

        public override string EntityOperation { get { return "Retrieve"; } }

		public int Limit { get { return this.limit; } set { this.limit = value; } }

		public bool FullRetrieve { get { return this.fullRetrieve; } set { this.fullRetrieve = value; } }

		public string LinkedListName { get { return this.linkedListName; } set { this.linkedListName = value; } }
    }
}
