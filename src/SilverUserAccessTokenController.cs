/*
 * Reads and deletes user access tokens. Searches follow one pattern: MakeSearchEntity supplies the
 * search entity, criteria go onto its Data properties, then a parameterless base SearchEntities or
 * SearchEntity runs against them. SharedAccessTokens adds a sharing flag chosen by the caller's
 * access-controller type. DeleteEntity retrieves by ID first because the base delete takes no ID.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BusinessEntities.BusinessSolution;

namespace Silver.BusinessControllers;

public class SilverUserAccessTokenController : SilverCentralController
{
    
    public SilverUserAccessTokenController(AccessControllerNewFacade accessControllerFacade)
        : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_USERACCESSTOKEN)
    {
    }

    public SilverBusinessEntityList SharedAccessTokens(string solutionName, string identifier, string hostURL, 
        string tokenName, string accessControllerType)
    {
        // Stays null unless accessControllerType matches the internal or external user constant.
        // Any other type therefore gets null rather than a list, and no search runs.
        SilverBusinessEntityList retval = null;
        var entity = MakeSearchEntity();
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_SOLUTION).Value = solutionName;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).Value = identifier;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = hostURL;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_TOKENNAME).Value = tokenName;

        // Internal users get only tokens whose share-with-internal-users flag is 1, on top of the
        // solution, identifier, host and token name criteria set above.
        if(accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER)
        {
            entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_SHAREINTERNALUSERS).Value = 1;
            retval = base.SearchEntities();
        }

        // External users get the same four criteria with the share-with-external-users flag
        // instead.
        if(accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER)
        {
            entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_SHAREEXTERNALUSERS).Value = 1;
            retval = base.SearchEntities();
        }

        return retval;
    }

    /// <summary>
    /// Filters by user ID and host URL only, returning every token that user holds for that host.
    /// </summary>
    public SilverBusinessEntityList SearchUserAccessTokens(Guid userID, string hostUrl)
    {
        var entity = MakeSearchEntity();
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_USERID).Value = userID;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = hostUrl;
        return SearchEntities();
    }

    /// <summary>
    /// Filters by solution and identifier only, so tokens for every host and token name come back.
    /// </summary>
    public SilverBusinessEntityList SearchUserAccessTokens(string solutionName, string identifier)
    {
        var entity = MakeSearchEntity();
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_SOLUTION).Value = solutionName;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).Value = identifier;
        return SearchEntities();
    }
    /// <summary>
    /// Uses the same four criteria as SharedAccessTokens but no sharing flag, and returns a single
    /// entity.
    /// </summary>
    public SilverBusinessEntity SearchUserAccessToken(string solutionName, string identifier, string hostUrl, string tokenName)
    {
        var entity = MakeSearchEntity();
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_SOLUTION).Value = solutionName;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).Value = identifier;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = hostUrl;
        entity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERACCESSTOKENS_TOKENNAME).Value = tokenName;
        return SearchEntity();
    }

    public SilverBusinessEntity RetrieveEntity(Guid userAccessTokenID)
    {
        return base.RetrieveEntity(userAccessTokenID);
    }


    /// <summary>
    /// base.DeleteEntity takes no ID, so it depends on the retrieval just made. An ID that
    /// retrieves nothing leads to no delete call and no error.
    /// </summary>
    public void DeleteEntity(Guid userAccessTokenID)
    {
        if (RetrieveEntity(userAccessTokenID) != null)
        {
            base.DeleteEntity();
        }
    }
}
