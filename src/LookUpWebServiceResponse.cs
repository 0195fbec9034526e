/*
 * Turns a look-up reply into a single DataTable inside a DataSet the caller supplies. Column names
 * come from the Columns/Column elements, and each Item's property values fill one row in column
 * order.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
	public class LookUpWebServiceResponse : WebServiceResponseBase
	{
		private string lookUpName;
		
		private DataSet resultSet;

		public LookUpWebServiceResponse()
		{ }

		public LookUpWebServiceResponse(string lookUpName, DataSet resultSet)
		{
			this.lookUpName = lookUpName;
			
			this.resultSet = resultSet;
		}

		/// <summary>
		/// Returns false, leaving the DataSet untouched, when the base check fails.
		/// </summary>
		public override bool Process(XmlDocument responseDoc)
		{
			if (base.Process(responseDoc))
			{
				XmlNode xnLookUp = responseDoc.DocumentElement.SelectSingleNode("Response/Message/LookUp");
				
				// Clearing first means the DataSet holds only this look-up's table. The method
				// needs the DataSet passed to the two-argument constructor.
				resultSet.Tables.Clear();

				DataTable data = new DataTable(lookUpName);
				
				resultSet.Tables.Add(data);

				List<string> columns = new List<string>();

				XmlNodeList xnColumns = xnLookUp.SelectNodes("Columns/Column");

				for (int i = 0; i < xnColumns.Count; i++)
				{
					string columnName = xnColumns[i].Attributes["name"].Value;

					columns.Add(columnName);

					data.Columns.Add(new DataColumn(columnName));
				}

				XmlNodeList xnItems = xnLookUp.SelectNodes("Items/Item");
				
				foreach (XmlNode xnItem in xnItems)
				{
					DataRow dr = data.NewRow();

					XmlNodeList xnProperties = xnItem.SelectNodes("Properties/Property/@value");
					
					// Values are matched to columns by position: with columns Code and Label, the
					// first value goes to Code and the second to Label. An item with fewer values
					// than columns gets a null node and the Value read throws; extra values are
					// ignored.
					for (int i = 0; i < columns.Count; i++)
					{
						dr[i] = xnProperties[i].Value;
					}

					data.Rows.Add(dr);
				}

				return true;
			}

			return false;
		}
	}
}
