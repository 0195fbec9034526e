/*
 * Builds a lookup request document. It takes the base template, sets the root's name attribute to
 * the fixed service name, and makes sure a Request/LookUp element exists. It then puts the lookup
 * name on that element's name attribute and, when there are filters, appends a Filters element
 * with one Filter child per entry.
 */
using System.Xml;
using Silver.WebServices;
using Silver.Security;
using Silver.Core;
using Silver.Core.OS;
using Silver.BusinessEntities;
using System.Collections.Generic;

namespace Silver.BusinessControllers
{
    public class LookUpWebServiceRequest : WebServiceRequestBase
    {
        /// <summary>
        /// Both fields stay null when the parameterless constructor is used.
        /// </summary>
        private string lookUpName;
        private List<SilverLookUpFilter> filters;

        public LookUpWebServiceRequest()
        {
        }

        public LookUpWebServiceRequest(string lookUpName, List<SilverLookUpFilter> filters)
        {
            this.lookUpName = lookUpName;
            this.filters = filters;
        }

        public override XmlDocument RequestDocument()
        {
            // The steps below build on top of the template returned by the base class.
            XmlDocument xDoc = base.RequestDocument();

            //Insert the service name at the root element 
            XmlNode serviceName = xDoc.DocumentElement.SelectSingleNode("@name");
            // The "@name" XPath selects the name attribute of the root element, and setting
            // InnerText on an attribute sets its value.
            serviceName.InnerText = "SilverUser";

            //Add XML to lookup request
            XmlNode xnLookUps = xDoc.DocumentElement.SelectSingleNode("Request/LookUp");
            // Creates LookUp under Request only if the template lacks it, so an existing element
            // is reused rather than duplicated.
            if (xnLookUps == null)
            {
                xnLookUps = xDoc.CreateElement("LookUp");
                xDoc.DocumentElement.SelectSingleNode("Request").AppendChild(xnLookUps);
            }

            // The name attribute is likewise reused if present, so it ends up with a single value:
            // lookUpName.
            XmlAttribute lookUpAttribute = xnLookUps.Attributes["name"];
            if (lookUpAttribute == null)
            {
                lookUpAttribute = xDoc.CreateAttribute("name");
                xnLookUps.Attributes.Append(lookUpAttribute);
            }
            lookUpAttribute.Value = lookUpName;


            //Add filters if populated

            if (filters != null && filters.Count > 0)
            {

                // Only reached when the list is non-null and non-empty, so no empty Filters
                // element is ever emitted.
                XmlElement xmlFilters = xDoc.CreateElement("Filters");
                foreach (var item in filters)
                {
                    XmlElement xmlLookUpFilter = xDoc.CreateElement("Filter");
                    //name
                    XmlAttribute xmlName = xDoc.CreateAttribute("name");
                    xmlName.Value = item.PropertyName;
                    xmlLookUpFilter.Attributes.Append(xmlName);
                    //value
                    XmlAttribute xmlValue = xDoc.CreateAttribute("value");
                    // name and value are added for every filter, even if they are empty.
                    xmlValue.Value = item.PropertyValue;
                    xmlLookUpFilter.Attributes.Append(xmlValue);
                    //operator
                    if (item.Operator.Length > 0)
                    {
                        // The operator attribute is optional; for example, a filter ("Status",
                        // "Active", "") yields only name="Status" value="Active".
                        XmlAttribute xmlOperator = xDoc.CreateAttribute("operator");
                        xmlOperator.Value = item.Operator;
                        xmlLookUpFilter.Attributes.Append(xmlOperator);
                    }
                    xmlFilters.AppendChild(xmlLookUpFilter);
                }
                // The Filters element is attached once, after all Filter children are built.
                xnLookUps.AppendChild(xmlFilters);
            }
            return xDoc;
        }
    }
}
