/*
 * Keeps a deduplicated list of SilverUserAccessToken objects and finds cached entries for incoming
 * tokens. Adds and matching lookups go through FindMatch, which tries the token ID first and then
 * falls back to the combination of user ID, domain and identifier.
 */
using Silver.Security;
using Silver.Security.Interfaces;
using System.Collections.Generic;
using System.Linq;


namespace Silver.BusinessControllers
{
    public class SilverUserAccessTokenCache : ICachedUserAccessTokenProvider
    {
        private List<SilverUserAccessToken> cachedUserAccessTokens = new List<SilverUserAccessToken>();

        public void AddRange(SilverUserSession userSession)
        {
            userSession.CurrentUserAccessTokens.ForEach(p => Add(p));
        }

        public void AddRange(List<SilverUserAccessTokenBase> userAccessTokens)
        {
            userAccessTokens.ForEach(p => Add(p));
        }

        /// <summary>
        /// Skips any token that matches a cached entry by either rule, so the first token added for
        /// a given user, domain and identifier is the one kept. The cache stores a new
        /// SilverUserAccessToken built from the argument.
        /// </summary>
        public void Add(SilverUserAccessTokenBase userAccessTokenBase)
        {
            if (!ExistMatch(userAccessTokenBase))
            {
                cachedUserAccessTokens.Add(new SilverUserAccessToken(userAccessTokenBase));
            }
        }

        public SilverUserAccessToken FindMatch(SilverUserAccessTokenBase userAccessToken)
        {
            SilverUserAccessToken result = null;
            // An ID that is null, empty or not found in the cache moves on to the field comparison
            // below.
            if (userAccessToken.UserAccessTokenID != null && userAccessToken.UserAccessTokenID.Length > 0)
            {
                result = cachedUserAccessTokens.Find(p => p.UserAccessTokenID == userAccessToken.UserAccessTokenID);
                if (result != null) return result;
            }
            result = cachedUserAccessTokens.Find(p => p.UserID == userAccessToken.UserID && p.Domain == userAccessToken.Domain && p.Identifier == userAccessToken.Identifier);
            return result;
        }

        public bool ExistMatch(SilverUserAccessTokenBase userAccessToken)
        {
            return FindMatch(userAccessToken) != null;
        }

        public List<SilverUserAccessToken> UserAccessTokens(SilverUserSession userSession)
        {
            return UserAccessTokens(userSession.CurrentUserAccessTokens.Cast<SilverUserAccessTokenBase>().ToList());
        }

        public List<SilverUserAccessToken> UserAccessTokens(SilverWebServiceSessionBase webServiceSessionBase 
            )
        {
            return UserAccessTokens(webServiceSessionBase.UserAccessTokens.Cast<SilverUserAccessTokenBase>().ToList());
        }

        /// <summary>
        /// Tokens without a cached match are dropped, so the result can be shorter than the input,
        /// and two inputs matching one entry return it twice.
        /// </summary>
        public List<SilverUserAccessToken> UserAccessTokens(List<SilverUserAccessTokenBase> userAccessTokens)
        {
            List<SilverUserAccessToken> result = new List<SilverUserAccessToken>();
            foreach (SilverUserAccessTokenBase token in userAccessTokens)
            {
                SilverUserAccessToken match = FindMatch(token);
                if (match != null) result.Add(match);
            }
            return result;
        }

        /// <summary>
        /// Looks up by ID only, without the field fallback used by FindMatch; returns null when
        /// nothing matches.
        /// </summary>
        SilverUserAccessToken ICachedUserAccessTokenProvider.GetUserAccessToken(string userAccessTokenID)
        {
            return cachedUserAccessTokens.Find(p => p.UserAccessTokenID == userAccessTokenID);
        }
    }
}
