/*
 * Handles a delete reply purely through the shared entity response parsing.
 */
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
	public class DeleteEntityWebServiceResponse : EntityWebServiceResponseBase
	{
		public DeleteEntityWebServiceResponse()
		{ }
	}
}
