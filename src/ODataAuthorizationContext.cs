/*
 * Builds an access token for an OData or ExactOnline domain from the static application
 * configuration, looked up by solution name and domain identifier. Any other domain name, an
 * unknown solution or domain, or an entry whose type is neither value gives null.
 */
using System;
using System.Linq;
using Silver.Security;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
	internal static class ODataAuthorizationContext
	{
		/// <summary>
		/// The returned token's domain is always "OData" and carries the solution ID and profile
		/// ID; ExactOnline is told apart only by the ODataType argument.
		/// </summary>
		public static SilverUserAccessToken Create(string solutionName, string domain, string identifier, string userId)
		{
			if (domain != "OData" && domain != "ExactOnline") return null;

			// retrieve current configuration bound domain information    
			var solution = SilverApplicationConfiguration.StaticApplicationConfiguration?.Solutions
				?.FirstOrDefault(item => item.Name == solutionName);
			var domainOData = solution?.Domains?.OData
				?.FirstOrDefault(item => item.Identifier == identifier
																	&& (domain != "ExactOnline" || item.ODataType == "ExactOnline"));

			if (domainOData == null || (domainOData.ODataType != "OData" && domainOData.ODataType != "ExactOnline")) return null;

			if (domain == "ExactOnline" && domainOData.ODataType != "ExactOnline") return null;

			// An ExactOnline entry without an authorization profile throws, while a plain OData
			// entry that has a client ID or secret but no profile gives null.
			if (domainOData.ODataType == "ExactOnline" && string.IsNullOrWhiteSpace(domainOData.AuthorizationProfileId))
			{
				throw new InvalidOperationException("ExactOnline domain " + identifier + " requires an authorization profile.");
			}

			if (string.IsNullOrEmpty(domainOData.AuthorizationProfileId) && (!string.IsNullOrEmpty(domainOData.ClientID) 
																																			 || !string.IsNullOrEmpty(domainOData.ClientSecret)))
			return null;

			// add authorizationContext with the collected information
			return new SilverUserAccessToken(null
																		 , userId
																		 , "OData" /* token.domain */
																		 , identifier
																		 , domainOData.ODataType
																		 , domainOData.BaseURL
																		 , null
																		 , null
																		 , null
																		 , null
																		 , solutionName
																		 , false)
			{ 
				AuthorizationProfileId = domainOData.AuthorizationProfileId,
				SolutionId = solution.ID
			};
		}
	}
}
