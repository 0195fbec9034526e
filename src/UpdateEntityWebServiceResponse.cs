/*
 * Handles an update reply through the shared entity parsing alone and returns that result
 * unchanged.
 */
namespace Silver.BusinessControllers
{
	public class UpdateEntityWebServiceResponse : EntityWebServiceResponseBase
	{
		private SilverBusinessController controller = null;

		public UpdateEntityWebServiceResponse(SilverBusinessController controller)
		{
			this.controller = controller;
		}

		public override bool Process(System.Xml.XmlDocument responseDoc)
		{
			if (base.Process(responseDoc))
			{
				return true;
			}

			return false;
		}
	}
}
