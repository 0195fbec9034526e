/*
 * Parses a create reply and copies the identifier the service returns into the caller's key
 * property, decoded to the key's mapped data type.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class CreateEntityWebServiceResponse : EntityWebServiceResponseBase
	{
		private BusinessEntityProperty keyProperty = null;

		public CreateEntityWebServiceResponse(BusinessEntityProperty keyProperty)
		{
			this.keyProperty = keyProperty;
		}

		public override bool Process(XmlDocument responseDoc)
		{
			if (base.Process(responseDoc))
			{
				// With no key property there is nowhere to store the ID, so the method returns
				// false even when the reply parsed.
				if (keyProperty != null)
				{
					// A reply without a lastID attribute clears the key value instead of keeping
					// the old one.
					if (lastID != null) keyProperty.Value = Silver.Core.Utils.XmlDecode(lastID, keyProperty.Mapping.DataType);
					else keyProperty.Value = null;

					return true;
				}
			}

			return false;
		}

		public string LastID { get { return this.lastID; } }
	}
}
