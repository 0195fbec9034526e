/*
 * Treats an authentication reply as successful exactly when the shared base response check passes,
 * and adds no parsing of its own.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
	public class AuthenticationWebServiceResponse : WebServiceResponseBase
	{
		public AuthenticationWebServiceResponse()
		{ }

		public override bool Process(XmlDocument responseDoc)
		{
			if (base.Process(responseDoc))
			{
				return true;
			}

			return false;
		}
	}
}
