/*
 * Builds the special-function request that sets a user's expiration date, sending the user ID and
 * the date, each encoded by XmlEncode, as two properties.
 */
using System;
using System.Collections.Generic;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class ExpireUserWebServiceRequest : SpecialFunctionWebServiceRequest
	{
		public ExpireUserWebServiceRequest(Guid userID, DateTime expirationDate)
			: base("ExpireUser")
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			properties.Add("UserID", Utils.XmlEncode(userID, "guid"));

			properties.Add("ExpirationDate", Utils.XmlEncode(expirationDate, "date"));

			this.properties = properties;
		}
	}
}
