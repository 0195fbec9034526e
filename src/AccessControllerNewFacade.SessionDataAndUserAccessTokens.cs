/*
 * Fills per-session caches with partner, user and solution data, and loads, saves and restores
 * stored refresh tokens for user access tokens. Each Set method creates its session dictionary on
 * first use and fills the entry for the current partner, user or solution only when that key is
 * absent, so repeat calls do no further lookups. The token loaders copy the stored token ID, user
 * ID and refresh token onto in-memory token objects, and only do so for the "ExactOnline" and
 * "OData" domains. SaveUserAccessToken writes a changed refresh token back by editing or creating
 * a row, keeping the old value in the previous-value column. RestoreUserAccessToken puts that
 * previous value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, Silver.Security.Interfaces.IWebClientExceptionHandler
    {
        /// <summary>
        /// Caches the solution IDs linked to the current partner, keyed by that partner's Guid.
        /// Each found entity contributes the lookup value of its solution-ID property, cast to
        /// string. Once the key exists, later calls for the same partner return without searching.
        /// </summary>
        public void SetCoPartnerSolutions(SilverPartnerSession partnerSession)
        {
            if (partnerSession.CoPartnerSolutionsDictionary == null)
            {
                partnerSession.CoPartnerSolutionsDictionary = new Dictionary<Guid, List<string>>();
            }
            if (!partnerSession.CoPartnerSolutionsDictionary.ContainsKey(partnerSession.CurrentPartner))
            {
                SilverSolutionPartnerController solutionPartnerController = new SilverSolutionPartnerController(this);
                var entities = solutionPartnerController.SearchEntities(null, partnerSession.CurrentPartner);
                List<string> solutionIDs = entities.ConvertAll(e => (string)e.Data.Properties.Find(p => p.Mapping.PropertyName ==
                    COLUMNNAME_SOLUTIONPARTNER_SOLUTIONID).LookUpValue);
                partnerSession.CoPartnerSolutionsDictionary.Add(partnerSession.CurrentPartner, solutionIDs);
            }
        }

        /// <summary>
        /// Caches publisher IDs keyed by the current partner. The link search is made with the
        /// current user, not the partner, and the result is stored once per partner key.
        /// </summary>
        public void SetPartnerPublishers(SilverPartnerSession partnerSession)
        {
            if (partnerSession.PartnerPublishersDictionary == null)
            {
                partnerSession.PartnerPublishersDictionary = new Dictionary<Guid, List<Guid>>();
            }
            if (!partnerSession.PartnerPublishersDictionary.ContainsKey(partnerSession.CurrentPartner))
            {
                List<Guid> publishers = new List<Guid>();
                SilverPublisherLinkController publisherLinkController = new SilverPublisherLinkController(this);
                var entities = publisherLinkController.SearchEntities(partnerSession.CurrentUser);
                foreach (var entity in entities)
                {
                    Guid publisherID = (Guid)entity.Data.Property(COLUMNNAME_PUBLISHERLINK_PUBLISHERID).Value;
                    // The first entity is always appended, whatever its main flag. A later entity
                    // whose main-publisher flag is anything other than "0" is inserted at the
                    // front. Example: links A (main), B (not main), C (main) give [A], then [A,B],
                    // then [C,A,B]. So the last flagged link after the first one ends up at index
                    // 0.
                    if (publishers.Count > 0 && entity.Data.Property(COLUMNNAME_PUBLISHERLINK_ISMAINPUBLISHER).ValueToString != "0")
                        publishers.Insert(0, publisherID);
                    else
                        publishers.Add(publisherID);
                }
                partnerSession.PartnerPublishersDictionary.Add(partnerSession.CurrentPartner, publishers);
            }
        }

        /// <summary>
        /// Only guarantees that an empty editor-settings list exists for the current partner.
        /// Nothing is loaded into it here.
        /// </summary>
        public void SetPartnerEditorSettings(SilverPartnerSession partnerSession)
        {
            if (partnerSession.PartnerEditorSettingsDictionary == null)
            {
                partnerSession.PartnerEditorSettingsDictionary = new Dictionary<Guid, List<SilverEditorSettings>>();
            }
            if (!partnerSession.PartnerEditorSettingsDictionary.ContainsKey(partnerSession.CurrentPartner))
            {
                partnerSession.PartnerEditorSettingsDictionary.Add(partnerSession.CurrentPartner, new List<SilverEditorSettings>());
            }
        }

        /// <summary>
        /// Caches the properties of the user's own business-controller entity, keyed by the current
        /// user, and appends role claims taken from related controllers. The dictionary is created
        /// before the early returns, so it exists even when solutionConfig is null. A user already
        /// present is skipped entirely, including role loading.
        /// </summary>
        public void SetUserControllerData(SilverUserSession userSession, SilverBusinessControllerCache businessControllerCache, SilverTranslationsCache translationCache, System.Xml.XmlDocument configurationDocument, SilverSolutionConfiguration solutionConfig)
        {
            if (userSession.UserControllerDataDictionary == null)
                 userSession.UserControllerDataDictionary = new Dictionary<Guid, BusinessEntityProperties>();
            if (userSession.UserControllerDataDictionary.ContainsKey(userSession.CurrentUser)) return;
            if (solutionConfig == null) return;
            // The controller name comes from the access-controller column of the user's
            // credentials. An empty name stores nothing, so a later call will try again.
            string controllerName = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName ==
                COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER).ValueToString;
            if (controllerName.Length > 0)
            {
                var userControllerEntity = GetUserControllerData(controllerName,
                    userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERCONTROLLERID).Value,
                    businessControllerCache, configurationDocument, solutionConfig, translationCache);
                if (userControllerEntity != null)
                {
                    // The entry is added before the roles are gathered. If role loading then
                    // fails, the user is still cached, and later calls return early at the
                    // ContainsKey check without retrying the roles.
                    userSession.UserControllerDataDictionary.Add(userSession.CurrentUser, userControllerEntity.Data.Properties);
                    // add user roles
                    var controller = businessControllerCache.Controller(controllerName, configurationDocument,
                        applicationDocument, userSessionProxy, translationCache, solutionConfig, accessControllerCache,
                        currentUser);
                    if (controller.Configuration.Roles != null && controller.Configuration.Roles.Roles.Count > 0)
                    {
                        if (userSession.UserClaims == null)
                            userSession.UserClaims = new List<Claim>();
                        // Each role mapping names a sub-controller. That sub-controller is
                        // searched with one EQ filter per property mapping, each copying a value
                        // from the user's controller entity into the matching search property.
                        foreach (var roleConfigMapping in controller.Configuration.Roles.Roles)
                        {
                            var subController = businessControllerCache.Controller(roleConfigMapping.ControllerName, configurationDocument,
                                applicationDocument, userSessionProxy, translationCache, solutionConfig, accessControllerCache,
                                currentUser);
                            var subEntities = subController.InstantiateSilverBusinessEntityList(subController.Configuration.MainListConfiguration);
                            var searchEntity = subController.MainBusinessEntity.MakeSearchEntity();
                            foreach (var roleMapping in roleConfigMapping.Mappings)
                            {
                                string propValue = userControllerEntity.Data.Property(roleMapping.ControllerProperty).ValueToString;
                                // A mapping whose sub-controller property is missing from the
                                // search entity adds no filter, so the search becomes broader
                                // rather than failing.
                                var searchProp = searchEntity.Data.Property(roleMapping.SubControllerProperty);
                                if (searchProp != null)
                                {
                                    searchProp.Value = propValue;
                                    searchProp.SearchOperator = "EQ";
                                }
                            }
                            // Fetches rows from offset 0, capped at MAXIMUM_NUMBER_OF_RECORDS.
                            subEntities.GetEntities(searchEntity, subController.BusinessObjects, 0, MAXIMUM_NUMBER_OF_RECORDS);
                            if (subEntities.Count > 0)
                            {
                                foreach (var subEntity in subEntities)
                                {
                                    foreach (var roleProperty in roleConfigMapping.RoleProperties)
                                    {
                                        // Role properties that are absent on a row are skipped.
                                        var subProperty = subEntity.Data.Property(roleProperty);
                                        if (subProperty != null)
                                        {
                                            // One property can yield two Role claims: one with the
                                            // lookup value when it is not null, and one with the
                                            // display string. Issuer and original issuer are both
                                            // the role controller's name. Claims are appended to
                                            // any existing list, and duplicates are not checked.
                                            if (subProperty.LookUpValue != null)
                                                userSession.UserClaims.Add(new Claim(ClaimTypes.Role, subProperty.LookUpValue.ToString(), roleConfigMapping.ControllerName, roleConfigMapping.ControllerName));
                                            userSession.UserClaims.Add(new Claim(ClaimTypes.Role, subProperty.ValueToString, roleConfigMapping.ControllerName, roleConfigMapping.ControllerName));
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the solution data for the named solution once. This data holds the
        /// access-controller ID for each user type plus the solution's ID, template ID and
        /// publisher ID.
        /// </summary>
        public void SetSolutionData(SilverUserSession userSession, SilverSolutionConfiguration solutionConfig)
        {
            if (userSession.GetSolutionData(solutionConfig.Name) == null)
            {
                var solutionData = new BusinessEntityProperties();
                var entities = GetSilverAccessControllers(solutionConfig.Name);
                if (0 < entities.Count)
                {
                    foreach (var entity in entities)
                    {
                        // The type column decides which session property name receives the
                        // controller's ID.
                        var accessControllerTypeProperty = entity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE);
                        var accessControllerIDProperty = entity.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID);
                        string propName = "";
                        if (accessControllerTypeProperty.ValueToString == ACCESSCONTROLLERTYPE_INTERNALUSER)
                        {
                            propName = PROPERTYNAME_USERSESSION_INTERNALACCESSCONTROLLERID;
                        }
                        else if (accessControllerTypeProperty.ValueToString == ACCESSCONTROLLERTYPE_EXTERNALUSER)
                        {
                            propName = PROPERTYNAME_USERSESSION_EXTERNALACCESSCONTROLLERID;
                        }
                        else if (accessControllerTypeProperty.ValueToString == ACCESSCONTROLLERTYPE_CONSUMERUSER)
                        {
                            propName = PROPERTYNAME_USERSESSION_CONSUMERACCESSCONTROLLERID;
                        }
                        // Types other than internal, external and consumer leave propName empty
                        // and add nothing. Two controllers of the same type would both be added
                        // under the same name.
                        if (propName.Length > 0)
                        {
                            // Builds a new property that takes its data type, identifier part and
                            // base entity name from the access-controller ID property. Its name
                            // and base property name are set to the session name, and its value is
                            // the controller ID.
                            var property = new BusinessEntityProperty();
                            property.Mapping = new BusinessEntityPropertyMapping();
                            property.Mapping.PropertyName = propName;
                            property.Mapping.DataType = accessControllerIDProperty.Mapping.DataType;
                            property.Mapping.IdentifierPart = accessControllerIDProperty.Mapping.IdentifierPart;
                            property.Mapping.Base = new BaseEntityPropertyMapping();
                            property.Mapping.Base.BaseEntityName = accessControllerIDProperty.Base.Mapping.BaseEntityName;
                            property.Base = new BaseEntityProperty();
                            // property.Base.Mapping is the same object as property.Mapping.Base,
                            // so the base property name set on the next line applies to both.
                            property.Base.Mapping = property.Mapping.Base;
                            property.Base.Mapping.BaseEntityPropertyName = propName;
                            property.Name = propName;
                            property.Value = accessControllerIDProperty.Value;
                            solutionData.Add(property);
                        }
                    }
                }
                // The properties of the first matching solution row are added as they are. If no
                // row is found, these three entries are left out.
                entities = this.GetSilverSolution(solutionConfig.Name, null);
                if (entities.Count > 0)
                {
                    solutionData.Add(entities[0].Data.Property(COLUMNNAME_SOLUTIONS_SOLUTIONID));
                    solutionData.Add(entities[0].Data.Property(COLUMNNAME_SOLUTIONS_TEMPLATEID));
                    solutionData.Add(entities[0].Data.Property(COLUMNNAME_SOLUTIONS_PUBLISHERID));
                }
                // The dictionary is created only on the first store, right before the add.
                if (userSession.SolutionDataDictionary == null)
                {
                    userSession.SolutionDataDictionary = new Dictionary<string, BusinessEntityProperties>();
                }
                userSession.SolutionDataDictionary.Add(solutionConfig.Name, solutionData);
            }
        }

        /// <summary>
        /// Only tokens that have no UserID yet are looked up, one search per token by solution
        /// name, identifier, the session's host base URL and the refresh-token name. Tokens of
        /// other domains are still searched but left unchanged.
        /// </summary>
        public void LoadUserAccessTokens(SilverConsumerSession consumerSession)
        {
            if (consumerSession.ConsumerUserAccessTokens != null && consumerSession.ConsumerUserAccessTokens.Count > 0)
            {
                var accessTokenController = new SilverUserAccessTokenController(this);
                foreach (var token in consumerSession.ConsumerUserAccessTokens.FindAll(p => p.UserID == null))
                {
                    var be = accessTokenController.SearchUserAccessToken(token.SolutionName, token.Identifier, consumerSession.HostBaseURL, USERACCESSTOKENNAME_REFRESHTOKEN);
                    if (be != null)
                    {
                        var tokenID = be.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERACCESSTOKENID).ValueToString;
                        var userID = be.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERID).ValueToString;
                        var tokenValue = be.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).ValueToString;
                        // Only these two domains take over the stored token ID, user ID and
                        // refresh token.
                        switch (token.Domain)
                        {
                            case "ExactOnline":
                            case "OData":
                                token.UserAccessTokenID = tokenID;
                                token.UserID = userID;
                                token.RefreshToken = tokenValue;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the current user's stored refresh tokens. External users are skipped. The
        /// search runs only when some token lacks a UserID, or when a token of the current user is
        /// almost expired.
        /// </summary>
        public void LoadUserAccessTokens(SilverUserSession userSession)
        {
            if (userSession.GetUserAccessControllerType() == ACCESSCONTROLLERTYPE_EXTERNALUSER)
                return;
            var tokens = userSession.CurrentUserAccessTokens;
            if (tokens != null &&
                (
                    tokens.Any(p => p.UserID == null) ||
                    (
                     tokens.Any(p => new Guid(p.UserID) == userSession.CurrentUser && p.AccessTokenAlmostExpired)
                    )
                )
            )
            {
                var accessTokenController = new SilverUserAccessTokenController(this);
                // Reads every stored token of the current user for the session's host URL. Each
                // row is matched to an in-memory token by identifier and host URL, and rows with
                // no match are ignored.
                var entities = accessTokenController.SearchUserAccessTokens(userSession.CurrentUser, userSession.HostBaseURL);
                if (entities.Count > 0)
                {
                    foreach (var entity in entities)
                    {
                        var token = (Silver.Security.SilverUserAccessToken)null;
                        var tokenID = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERACCESSTOKENID).ValueToString;
                        var userID = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERID).ValueToString;
                        var identifier = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).ValueToString;
                        var hostURL = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_HOSTURL).ValueToString;
                        var tokenName = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENNAME).ValueToString;
                        var tokenValue = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).ValueToString;
                        token = tokens.Find(p => p.Identifier == identifier && p.HostURL == hostURL);
                        if (token != null)
                        {
                            switch (token.Domain)
                            {
                                case "ExactOnline":
                                case "OData":
                                    // Only refresh-token rows are applied. A matched token that
                                    // already has a UserID is overwritten with the stored values.
                                    if (tokenName == USERACCESSTOKENNAME_REFRESHTOKEN)
                                    {
                                        token.UserAccessTokenID = tokenID;
                                        token.UserID = userID;
                                        token.RefreshToken = tokenValue;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills tokens from refresh tokens shared by other users. It targets tokens that have no
        /// UserID, and tokens owned by another user that are almost expired. The null test comes
        /// first in the predicate, so new Guid never sees a null.
        /// </summary>
        public void LoadSharedUserAccessTokens(SilverUserSession userSession)
        {
            var tokens = userSession.CurrentUserAccessTokens;
            if (tokens != null)
            {
                var tokensWithoutID = tokens.FindAll(p => p.UserID == null || (new Guid(p.UserID) != userSession.CurrentUser && p.AccessTokenAlmostExpired));
                if (tokensWithoutID.Count > 0)
                {
                    Silver.BusinessEntities.SilverBusinessEntityList list = null;
                    string controllerType = userSession.GetUserAccessControllerType();
                    foreach (var token in tokensWithoutID)
                    {
                        switch (token.Domain)
                        {
                            case "ExactOnline":
                            case "OData":
                                var accessTokenController = new SilverUserAccessTokenController(this);
                                // The shared search uses the session's current solution, the
                                // token's identifier and host URL, the refresh-token name and the
                                // session's access-controller type.
                                list = accessTokenController.SharedAccessTokens(userSession.CurrentSolution, token.Identifier, token.HostURL, USERACCESSTOKENNAME_REFRESHTOKEN, controllerType);
                                break;
                            default:
                                // Other domains skip the copy below, so a list left from an
                                // earlier token is never applied to them.
                                continue;
                        }
                        if (list != null && list.Count > 0)
                        {
                            // Only the first shared row is used.
                            Silver.BusinessEntities.SilverBusinessEntity entity = list[0];
                            token.UserAccessTokenID = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERACCESSTOKENID).ValueToString;
                            token.UserID = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERID).ValueToString;
                            token.RefreshToken = entity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).ValueToString;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first session token with the given identifier. If none matches, null is passed
        /// on and nothing is saved.
        /// </summary>
        [Obsolete("Replaced with overload having parameter userAccessToken from .")]
        public void SaveUserAccessToken(SilverUserSession userSession, string identifier)
        {
            var accessToken = userSession.CurrentUserAccessTokens.Find(p => p.Identifier == identifier);
            SaveUserAccessToken(accessToken);
        }
        /// <summary>
        /// Stores a token's refresh token only when the token says it was updated and the security
        /// properties hold both a user ID and an access-controller type. The row is found in three
        /// steps: by stored token ID, then by user, identifier, host URL and refresh-token name,
        /// and finally, for internal users only, a new row is created. If none of these applies,
        /// for example an external user with no existing row, nothing is written.
        /// </summary>
        public void SaveUserAccessToken(Silver.Security.SilverUserAccessToken userAccessToken)
        {
            var userIDProperty = securityProperties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID);
            var accessControllerTypeProperty = securityProperties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_ACCESSCONTROLLERTYPE);
            if (userAccessToken != null && userAccessToken.RefreshTokenIsUpdated && userIDProperty != null && accessControllerTypeProperty != null)
            {
                userAccessToken.UpdateRefreshToken();
                var editMode = BusinessEntities.EditModes.Undefined;
                var controller = GetSilverUserAccessTokenController();
                // Errors already present on the controller's main entity are cleared before the
                // retrieve.
                controller.MainBusinessEntity.Errors.Clear();
                if (editMode == BusinessEntities.EditModes.Undefined && userAccessToken.UserAccessTokenID != null && userAccessToken.UserAccessTokenID.Length > 0)
                {
                    // A failed retrieve (no such row any more) falls through to the search by user
                    // and identifier instead of editing a row that could not be read.
                    if (RetrieveEntity(controller, userAccessToken.UserAccessTokenID))
                    {
                        editMode = BusinessEntities.EditModes.Edit;
                    }
                }
                if (editMode == BusinessEntities.EditModes.Undefined && userAccessToken.UserID != null)
                {
                    // The main entity is replaced by a search entity. On a hit, its Data becomes
                    // the found row, so the Edit branch below updates that row.
                    controller.MainBusinessEntity = controller.MainBusinessEntity.MakeSearchEntity();
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_USERID).Value = userAccessToken.UserID;
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).Value = userAccessToken.Identifier;
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = userAccessToken.HostURL;
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENNAME).Value = USERACCESSTOKENNAME_REFRESHTOKEN;
                    var entities = SearchEntities(controller, 0, 1);
                    if (entities.Count > 0)
                    {
                        controller.MainBusinessEntity.Data = entities[0].Data;
                        editMode = BusinessEntities.EditModes.Edit;
                    }
                }
                // Only internal users may get a new row. Other user types can update existing rows
                // but never create one.
                if (editMode == BusinessEntities.EditModes.Undefined && accessControllerTypeProperty.ValueToString == ACCESSCONTROLLERTYPE_INTERNALUSER)
                {
                    editMode = BusinessEntities.EditModes.Create;
                }
                switch (editMode)
                {
                    case BusinessEntities.EditModes.Edit:
                        controller.MainBusinessEntity.Data.EditMode = editMode;
                        // The stored value is copied to the previous-value column before it is
                        // overwritten. RestoreUserAccessToken reads it back from there.
                        controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_PREVIOUSVALUE).Value =
                            controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).Value;
                        controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).Value =
                            userAccessToken.RefreshToken;
                        controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_MODIFIED).Value =
                            DateTime.Now;
                        // Modified-by is the signed-in user from the security properties, not the
                        // token's own UserID. The host URL is filled in only when the stored one
                        // is blank.
                        controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_MODIFIEDBY).Value =
                            userIDProperty.ValueToString;
                        if (controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_HOSTURL).ValueToString.Length == 0)
                            controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = userAccessToken.HostURL;
                        UpdateEntity(controller, false, false);
                        break;
                    case BusinessEntities.EditModes.Create:
                        // The new row gets a fresh Guid key. Its user ID is the token's UserID
                        // when that is non-empty, otherwise the signed-in user's ID.
                        var be = controller.InstantiateBusinessEntity(controller.MainBusinessEntity.Configuration.Base, true);
                        var userID = ((userAccessToken.UserID != null && userAccessToken.UserID.Length > 0) ? userAccessToken.UserID : userIDProperty.ValueToString);
                        be.Property(COLUMNNAME_USERACCESSTOKENS_USERACCESSTOKENID).Value = Guid.NewGuid();
                        be.Property(COLUMNNAME_USERACCESSTOKENS_USERID).Value = userID;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_IDENTIFIER).Value = userAccessToken.Identifier;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_HOSTURL).Value = userAccessToken.HostURL;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_SOLUTION).Value = userAccessToken.SolutionName;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_TOKENNAME).Value = USERACCESSTOKENNAME_REFRESHTOKEN;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).Value = userAccessToken.RefreshToken;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_CREATED).Value = DateTime.Now;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_CREATEDBY).Value = userIDProperty.ValueToString;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_MODIFIED).Value = DateTime.Now;
                        be.Property(COLUMNNAME_USERACCESSTOKENS_MODIFIEDBY).Value = userIDProperty.ValueToString;
                        this.CreateEntity(controller, be);
                        // Writes the new key and user ID back onto the token, so the next save
                        // finds the row by ID and edits it.
                        userAccessToken.UserAccessTokenID = be.KeyProperty.ValueToString;
                        userAccessToken.UserID = userID;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the first session token with the given identifier. If none matches, nothing
        /// happens.
        /// </summary>
        public void RestoreUserAccessToken(SilverUserSession userSession, string identifier)
        {
            RestoreUserAccessToken(userSession.CurrentUserAccessTokens.Find(p => p.Identifier == identifier));
        }
        public void RestoreUserAccessToken(Silver.Security.SilverUserAccessToken userAccessToken)
        {

            // Only a token that has a stored row ID can be restored.
            if (userAccessToken != null && userAccessToken.UserAccessTokenID != null && userAccessToken.UserAccessTokenID.Length > 0)
            {
                var controller = GetSilverUserAccessTokenController();
                controller.MainBusinessEntity.Errors.Clear();
                controller.MainBusinessEntity.Fetch(userAccessToken.UserAccessTokenID);
                // The revert happens only if the fetch raised no errors and the stored value still
                // equals the token's refresh token. A row that has since been changed to a
                // different value is left alone.
                if (controller.MainBusinessEntity.Errors.Count == 0 &&
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).ValueToString == userAccessToken.RefreshToken)
                {
                    // Puts the previous value back into the token value column, undoing the Edit
                    // step of SaveUserAccessToken. The in-memory token's RefreshToken is not
                    // changed.
                    controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_TOKENVALUE).Value =
                        controller.MainBusinessEntity.Data.Property(COLUMNNAME_USERACCESSTOKENS_PREVIOUSVALUE).Value;
                    controller.Update(controller.MainBusinessEntity.Data, true, false);
                }
            }
        }

    }
}
