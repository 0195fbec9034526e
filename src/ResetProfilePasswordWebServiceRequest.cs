/*
 * Builds the ResetProfilePassword special-function request, identifying the profile either by its
 * name or by an email address, each sent as a single encoded property.
 */
using System.Collections.Generic;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class ResetProfilePasswordWebServiceRequest : SpecialFunctionWebServiceRequest
	{
		public ResetProfilePasswordWebServiceRequest(string profileName, bool reserved)
			: base("ResetProfilePassword")
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			properties.Add("ProfileName", Utils.XmlEncode(profileName, "string"));

			this.properties = properties;
		}

		/// <summary>
		/// This overload sends EmailAddress in place of ProfileName.
		/// </summary>
		public ResetProfilePasswordWebServiceRequest(string emailAddress)
			: base("ResetProfilePassword")
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			properties.Add("EmailAddress", Utils.XmlEncode(emailAddress, "string"));

			this.properties = properties;
		}
	}
}
