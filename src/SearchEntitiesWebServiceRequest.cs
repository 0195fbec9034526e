/*
 * Builds a search request. Properties act as criteria, each optionally carrying a comparison
 * operator and a range end value, and paging options go as attributes on the Search operation
 * element. The shared base writes the property list through the overridden CreateProperty, so
 * every criterion picks up its operator and range attributes.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Security;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
	public class SearchEntitiesWebServiceRequest : EntityWebServiceRequestBase
	{
		private int startRowIndex = 0;
		/// <summary>
		/// Defaults to the access controller's maximum record count; PageSize can change it.
		/// </summary>
		private int pageSize = AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS;
		private bool allProperties = false;

		public SearchEntitiesWebServiceRequest(SilverBusinessController controller)
			: base(controller)
		{
			// Replaces the full list from the base constructor with only the properties that have
			// a value or a search operator, so blank fields are not sent as criteria.
			this.properties = controller.MainBusinessEntity.Data.Properties.FindAll(p => p.ValueToString.Length > 0 || p.SearchOperator.Length > 0);
		}

		/// <summary>
		/// This overload keeps every property the base constructor loaded, with no filtering.
		/// </summary>
		public SearchEntitiesWebServiceRequest(SilverBusinessController controller, int startRowIndex, int pageSize, bool allProperties)
			: base(controller)
		{
			this.startRowIndex = startRowIndex;

			this.pageSize = pageSize;

			this.allProperties = allProperties;
		}

		public override XmlDocument RequestDocument()
		{
			XmlDocument requestDoc = base.RequestDocument();

			XmlNode xnSearch = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity/" + EntityOperation);

			// A start index of zero and a page size of zero or below are left out; allProperties
			// is written only when true.
			if (startRowIndex > 0)
			{
				XmlAttribute xaStartRowIndex = requestDoc.CreateAttribute("startRowIndex");

				xnSearch.Attributes.Append(xaStartRowIndex);

				xaStartRowIndex.Value = Utils.XmlEncode(startRowIndex, "int");
			}

			if (pageSize > 0)
			{
				XmlAttribute xaPageSize = requestDoc.CreateAttribute("pageSize");

				xnSearch.Attributes.Append(xaPageSize);

				xaPageSize.Value = Utils.XmlEncode(pageSize, "int");
			}

			if (allProperties)
			{
				XmlAttribute xaAllProperties = requestDoc.CreateAttribute("allProperties");

				xnSearch.Attributes.Append(xaAllProperties);

				xaAllProperties.Value = Utils.XmlEncode(allProperties, "boolean");
			}

			return requestDoc;
		}
		
		public override XmlNode CreateProperty(XmlDocument requestDoc, BusinessEntityProperty bep)
        {
			XmlNode xnProperty = base.CreateProperty(requestDoc, bep);
			
			// Adds an operator attribute only when SearchOperator differs from the empty string.
			if (bep.SearchOperator != "")
			{
				XmlAttribute xaOperator = requestDoc.CreateAttribute("operator");

				xaOperator.Value = bep.SearchOperator;

				xnProperty.Attributes.Append(xaOperator);
			}

			// The range end is encoded with the same mapped data type as the property's own value.
			if (bep.SearchRangeEndValue != null )
			{
				XmlAttribute xaPropertyRangeEndValue = requestDoc.CreateAttribute("propertyRangeEndValue");

				xaPropertyRangeEndValue.Value = Utils.XmlEncode(bep.SearchRangeEndValue, bep.Mapping.DataType);

				xnProperty.Attributes.Append(xaPropertyRangeEndValue);
			}

			return xnProperty;
		}

		public override string EntityOperation { get { return "Search"; } }

		public int StartRowIndex { get { return this.startRowIndex; } set { this.startRowIndex = value; } }

		public int PageSize { get { return this.pageSize; } set { this.pageSize = value; } }

		public bool AllProperties { get { return this.allProperties; } set { this.allProperties = value; } }
	}
}
