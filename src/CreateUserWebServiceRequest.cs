/*
 * Builds the special-function request that creates a user. Each argument is encoded with XmlEncode
 * under its type tag (guid, string or date) and stored in a name/value dictionary, which the
 * extended-method base writes as Property elements.
 */
using System;
using System.Collections.Generic;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class CreateUserWebServiceRequest : SpecialFunctionWebServiceRequest
	{
		public CreateUserWebServiceRequest(Guid userID, string solution, string userName, string password, string email, Guid userTypeID, DateTime expirationDate, string userControllerID)
			: base("CreateUser")
		{
			// The keys become propertyName attributes, and Dictionary.Add throws on a repeated
			// key, so each name must stay distinct.
			Dictionary<string, string> properties = new Dictionary<string, string>();

			properties.Add("SilverUserID", Utils.XmlEncode(userID, "guid"));

			properties.Add("Solution", Utils.XmlEncode(solution, "string"));

			properties.Add("UserName", Utils.XmlEncode(userName, "string"));

			properties.Add("Password", Utils.XmlEncode(password, "string"));

			properties.Add("Email", Utils.XmlEncode(email, "string"));

			properties.Add("UserTypeID", Utils.XmlEncode(userTypeID, "guid"));

			properties.Add("ExpirationDate", Utils.XmlEncode(expirationDate, "date"));

			properties.Add("UserControllerID", Utils.XmlEncode(userControllerID, "string"));

			this.properties = properties;
		}
	}
}
