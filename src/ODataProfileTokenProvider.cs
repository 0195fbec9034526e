/*
 * Wraps another token provider so that OData and ExactOnline domains get profile-based tokens.
 * Other requests go to the wrapped source, or to the current user session when there is no source.
 */
using System;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
	internal sealed class ODataProfileTokenProvider : IUserAccessTokenProvider
	{
		private readonly string solutionName;
		private readonly IUserAccessTokenProvider source;

		public ODataProfileTokenProvider(string solutionName, IUserAccessTokenProvider source)
		{
			this.solutionName = solutionName;
			this.source = source;
		}

		public SilverUserAccessToken GetUserAccessToken(string domain, string identifier)
		{
			var profileToken = ODataAuthorizationContext.Create(solutionName, domain, identifier, null);
			if (profileToken != null)
			{
				// The user ID comes from the source's token, requested with domain "OData" when
				// the request was for ExactOnline. If it is blank, the session's current user GUID
				// is used when one is set.
				var tokenDomain = domain == "ExactOnline" ? "OData" : domain;
				var userToken = source?.GetUserAccessToken(tokenDomain, identifier);

				profileToken.UserID = userToken?.UserID;

				if (string.IsNullOrWhiteSpace(profileToken.UserID) &&
					SilverUserSession.Instance != null &&
					SilverUserSession.Instance.CurrentUser != Guid.Empty)
				{
					profileToken.UserID = SilverUserSession.Instance.CurrentUser.ToString();
				}

				return profileToken;
			}

			// Existing behavior: first try explicit source (XML / Silver).
			var sourceToken = source?.GetUserAccessToken(domain, identifier);
			if (source == null)
			{
				// If no source exists, fallback to direct session retrieval.
				return SilverUserSession.Instance?.GetUserAccessToken(domain, identifier);
			}

			return sourceToken;
		}
	}
}
