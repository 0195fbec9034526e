/*
 * Builds the ResetUserPassword special-function request from a user name and a solution name,
 * optionally with an email address as well; every value is encoded with XmlEncode as a string
 * property.
 */
using System.Collections.Generic;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class ResetUserPasswordWebServiceRequest : SpecialFunctionWebServiceRequest
	{
		public ResetUserPasswordWebServiceRequest(string userName, string solutionName)
			: base("ResetUserPassword")
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			properties.Add("UserName", Utils.XmlEncode(userName, "string"));

			properties.Add("SolutionName", Utils.XmlEncode(solutionName, "string"));

			this.properties = properties;
		}

		/// <summary>
		/// Adds EmailAddress ahead of the same UserName and SolutionName entries that the
		/// two-argument overload sends.
		/// </summary>
		public ResetUserPasswordWebServiceRequest(string emailAddress, string userName, string solutionName)
			: base("ResetUserPassword")
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			properties.Add("EmailAddress", Utils.XmlEncode(emailAddress, "string"));

			properties.Add("UserName", Utils.XmlEncode(userName, "string"));

			properties.Add("SolutionName", Utils.XmlEncode(solutionName, "string"));

			this.properties = properties;
		}
	}
}
