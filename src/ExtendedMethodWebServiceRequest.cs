/*
 * Builds an extended-method request: a named server method plus string properties. It runs the
 * shared entity request build, marks the ExtendedMethod operation element with the method name,
 * and appends one Property element per dictionary entry. Special-function requests derive from
 * this class and fill the dictionary in their constructors.
 */
using System.Collections.Generic;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public class ExtendedMethodWebServiceRequest : EntityWebServiceRequestBase
    {
        protected string name;

		/// <summary>
		/// This field hides the base class's properties list. The base RequestDocument still reads
		/// its own list, which these constructors leave null, so no typed properties are written.
		/// </summary>
		protected Dictionary<string, string> properties = new Dictionary<string, string>();

		public ExtendedMethodWebServiceRequest(string name)
		{
			this.name = name;
		}

		public ExtendedMethodWebServiceRequest(string name, Dictionary<string, string> properties)
		{
			this.name = name;

			this.properties = properties;
		}

        public override XmlDocument RequestDocument()
        {
			XmlDocument requestDoc =  base.RequestDocument();

			XmlNode xnEntityOperation = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity/" + EntityOperation);

			XmlAttribute xaName = requestDoc.CreateAttribute("name");

			xnEntityOperation.Attributes.Append(xaName);

			xaName.InnerText = Silver.Core.Utils.XmlEncode(name, "string");

			// A null or empty dictionary adds nothing, leaving the empty Properties element the
			// base created.
			if (properties != null && properties.Count > 0)
			{
				XmlNode xnProperties = xnEntityOperation.SelectSingleNode("Properties");

				if (xnProperties == null)
				{
					xnProperties = requestDoc.CreateElement("Properties");

					xnEntityOperation.AppendChild(xnProperties);
				}

				foreach (KeyValuePair<string, string> kvp in this.properties)
				{
					XmlElement xeProperty = requestDoc.CreateElement("Property");

					xnProperties.AppendChild(xeProperty);

					XmlAttribute xaPropertyName = requestDoc.CreateAttribute("propertyName");

					xaPropertyName.Value = kvp.Key;

					xeProperty.Attributes.Append(xaPropertyName);
                        
					XmlAttribute xaPropertyValue = requestDoc.CreateAttribute("propertyValue");

					xaPropertyValue.Value = kvp.Value;

					xeProperty.Attributes.Append(xaPropertyValue);
				}
			}

            return requestDoc;
        }

        public override string EntityOperation { get { return "ExtendedMethod"; } }
    }
}
