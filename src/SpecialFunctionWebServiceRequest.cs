/*
 * Builds special-function requests. These are extended-method requests that also fill the
 * template's consumer authentication block and mark the ExtendedMethod element with a
 * specialFunction flag. The named request classes derive from this class and set only the function
 * name and its property dictionary. Consumer values come from the field initializers, and
 * StandardAuthentication lets a caller leave the template's authentication untouched.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public class SpecialFunctionWebServiceRequest : ExtendedMethodWebServiceRequest
    {
		private bool standardAuthentication = true;

        private string consumerUserName = "SilverCentral_ConsumerUser";

        private Guid consumerUserKey = Guid.Empty;

		private string solutionName = AccessControllerFacadeConstants.SOLUTIONNAME_SILVERCENTRAL;

		private string clientIPAddress = "";

		public SpecialFunctionWebServiceRequest(string name) : base(name) { }

		public SpecialFunctionWebServiceRequest(string name, Dictionary<string, string> properties) : base(name, properties) { }

        public override XmlDocument RequestDocument()
        {
			XmlDocument requestDoc = base.RequestDocument();

			if (standardAuthentication)
			{
				// Each Consumer child node must exist in the template when its branch runs;
				// otherwise SelectSingleNode returns null and the assignment throws.
				if (consumerUserName.Length > 0)
				{
					XmlNode xnConsumerUserName = requestDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/Username");

					xnConsumerUserName.InnerText = consumerUserName;
				}

				XmlNode xnConsumerConsumerKey = requestDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/ConsumerKey");

				// The consumer key is written whenever standard authentication is on, in the
				// Guid's string form.
				xnConsumerConsumerKey.InnerText = consumerUserKey.ToString();

				if (clientIPAddress.Length > 0)
				{
					XmlNode xnClientIPAddress = requestDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/ClientIPAddress");

					xnClientIPAddress.InnerText = clientIPAddress;
				}

				if (this.solutionName.Length > 0)
				{
					XmlNode xnConsumerSolution = requestDoc.DocumentElement.SelectSingleNode("Request/Authentication/Consumer/Solution");

					xnConsumerSolution.InnerText = solutionName;
				}
			}

			XmlNode xnEntity = requestDoc.DocumentElement.SelectSingleNode("Request/BusinessEntity/" + EntityOperation);

			XmlAttribute xaSpecialFunction = requestDoc.CreateAttribute("specialFunction");

			xnEntity.Attributes.Append(xaSpecialFunction);
			
			// The flag is added on every call, so even with StandardAuthentication off the
			// operation is still marked as a special function.
			xaSpecialFunction.InnerText = Silver.Core.Utils.XmlEncode(true, "boolean");

			return requestDoc;
		}
        
        public override string EntityOperation { get { return "ExtendedMethod"; } }

		public bool StandardAuthentication { get { return this.standardAuthentication; } set { this.standardAuthentication = value; } }
    }
}
