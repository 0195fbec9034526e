/*
 * Parses the entity part of a service reply after the base response check. It reads the
 * BusinessEntity element's name and performed operation, then reads the child element named after
 * that operation for its execution result, last ID and error messages. Derived responses call this
 * first and build on the stored fields.
 */
using System.Xml;
using Silver.BusinessEntities;
using Silver.WebServices;

namespace Silver.BusinessControllers
{
	public abstract class EntityWebServiceResponseBase : WebServiceResponseBase
	{
		protected string name = "";
		
		protected string performedOperation = "";
		
		protected bool executionResult = true;
		
		protected string lastID = null;

		public EntityWebServiceResponseBase()
		{ }

		public override bool Process(XmlDocument responseDoc)
		{
			bool businessEntityExists = false;

			if (base.Process(responseDoc))
			{
				// The name and performedOperation attributes are read without null checks, so a
				// BusinessEntity element lacking either one throws.
				XmlNode xnBusinessEntity = responseDoc.DocumentElement.SelectSingleNode("Response/Message/BusinessEntity");

				if (xnBusinessEntity != null)
				{
					name = xnBusinessEntity.Attributes["name"].Value;

					performedOperation = xnBusinessEntity.Attributes["performedOperation"].Value;

					// The operation name is used as an XPath child step: "Update" selects
					// BusinessEntity/Update.
					XmlNode xnOperationNode = xnBusinessEntity.SelectSingleNode(performedOperation);

					if (xnOperationNode != null)
					{
						// The value is lowercased before the comparison, so "True" and "TRUE" also
						// count as success.
						executionResult = xnOperationNode.Attributes["executionResult"].Value.ToLower() == "true";

						if (xnOperationNode.Attributes["lastID"] != null) lastID = xnOperationNode.Attributes["lastID"].Value;

						XmlNodeList xnlErrors = xnOperationNode.SelectNodes("Errors/Error");

						foreach (XmlNode xnError in xnlErrors)
						{
							operationErrors.Add(new Silver.Core.Error(xnError.InnerText));
						}

						businessEntityExists = true;
					}
					else
					{
						responseErrors.Add(new Silver.Core.Error(string.Format("EntityWebServiceResponseBase: Operation node '{0}' is missing.", performedOperation)));
					}
				}
				else
				{
					responseErrors.Add(new Silver.Core.Error("EntityWebServiceResponseBase: BusinessEntity node is missing."));
				}
			}

			// True means the reply had the expected structure, not that the operation succeeded;
			// ExecutionResult and OperationErrors report the outcome.
			return businessEntityExists;
		}

		public string Name { get { return this.name; } }

		public string PerformedOperation { get { return this.performedOperation; } }

		public bool ExecutionResult { get { return this.executionResult; } }

		public Silver.Core.Errors OperationErrors { get { return this.operationErrors; } }
	}
}
