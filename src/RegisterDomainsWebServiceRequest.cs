/*
 * Builds the RegisterDomains special-function request. Its properties are the unregistered domains
 * the given registration reports, either all of them or only those for one solution name.
 */
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
	public class RegisterDomainsWebServiceRequest : SpecialFunctionWebServiceRequest
	{
		public RegisterDomainsWebServiceRequest(DomainRegistration domainRegistration)
			: base("RegisterDomains")
		{
			this.properties = domainRegistration.GetUnregisteredDomains();
		}

		public RegisterDomainsWebServiceRequest(DomainRegistration domainRegistration, string solutionName)
			: base("RegisterDomains")
		{
			this.properties = domainRegistration.GetUnregisteredDomains(solutionName);
		}
	}
}
