/*
 * Static helpers that business controllers use to create a fresh instance of the currently
 * selected entity, to register domain identifiers with a DomainAuthorization, and to answer
 * partner and role questions about the current sessions. The two authorization overloads work as a
 * pair: the one without an entity name calls the named one once per entity of the controller. The
 * partner and role checks return false rather than throwing when a session or its list is null.
 */
using System;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
	/// <summary>
	/// Summary description for BusinessControllerUtils.
	/// </summary>
	public class BusinessControllerUtils
	{
		/// <summary>
		/// Looks the selected name up first among the controller's own entities and, only if none
		/// matches, among the linked lists of each entity, taking the first entity in list order
		/// whose linked lists match. A new instance is built from the matching configuration and is
		/// given the controller's BusinessObjects, so it shares them with the controller.
		/// </summary>
		public static SilverBusinessEntity GetNewSelectedBusinessEntityInstance(SilverBusinessController controller)
		{
			SilverBusinessEntity businessEntity = null;

			if (controller.BusinessEntities.Exists(delegate(SilverBusinessEntity p) { return p.Configuration.Name == controller.SelectedBusinessEntity; }))
				businessEntity = controller.InstantiateSilverBusinessEntity(controller.BusinessEntities.Find(delegate(SilverBusinessEntity entity) {return entity.Name == controller.SelectedBusinessEntity ; }).Configuration);
			else
				if (controller.BusinessEntities.Exists(delegate(SilverBusinessEntity entity) { return entity.LinkedLists.Exists(delegate(SilverBusinessEntityList ll) { return ll.EntityConfiguration.Name == controller.SelectedBusinessEntity; }); }))
				businessEntity = controller.InstantiateSilverBusinessEntity(controller.BusinessEntities.Find(delegate(SilverBusinessEntity entity) { return entity.LinkedLists.Exists(delegate(SilverBusinessEntityList ll) { return ll.EntityConfiguration.Name == controller.SelectedBusinessEntity; }); }).LinkedLists.Find(delegate(SilverBusinessEntityList ll) { return ll.EntityConfiguration.Name == controller.SelectedBusinessEntity; }).EntityConfiguration);			
			// When the selected name matches neither an entity nor a linked list, businessEntity is
			// still null here and this line throws.
			businessEntity.BusinessObjects = controller.BusinessObjects;
			return businessEntity;
		}

		public static bool AuthorizeBusinessControllerDomains(Silver.Security.DomainAuthorization domainAuthorization, SilverBusinessController silverBusinessController)
		{
			//NOTE: add domain authorization all business entities in business controller
			foreach (SilverBusinessEntity businessEntity in silverBusinessController.BusinessEntities)
			{
				// The returned value is not checked; every entity is processed and the method
				// returns true in every case.
				AuthorizeBusinessControllerDomains(domainAuthorization, silverBusinessController, businessEntity.Configuration.Name);				
			}
			return true;
			
		}
		
		/// <summary>
		/// Authorizes three sets of identifiers for one entity: base identifiers owned by
		/// Application, Solution or Session; the entity's own identifiers owned by Controller; and,
		/// for each linked list that session security does not evaluate as Hidden, its base
		/// identifiers with the first three owners. A null or empty name selects the main entity,
		/// while a null controller or an unknown name authorizes nothing. The result is true on
		/// every path.
		/// </summary>
		public static bool AuthorizeBusinessControllerDomains(Silver.Security.DomainAuthorization domainAuthorization, SilverBusinessController silverBusinessController, string requestedEntity)
		{
			if (requestedEntity == null) requestedEntity = ""; 
			
			if (silverBusinessController != null)
			{
				if (requestedEntity == "") requestedEntity = silverBusinessController.MainBusinessEntity.Configuration.Name;

				if (silverBusinessController.BusinessEntities.Find(delegate(SilverBusinessEntity p) { return p.Name == requestedEntity; }) != null)
				{
					SilverBusinessEntity businessEntity = silverBusinessController.BusinessEntities.Find(delegate(SilverBusinessEntity p) { return p.Name == requestedEntity; });
					foreach (IdentifierInfo identifierInfo in businessEntity.Configuration.Base.Identifiers.IdentifierList)
					{
						if (identifierInfo.Owner == IdentifierOwner.Application || identifierInfo.Owner == IdentifierOwner.Solution || identifierInfo.Owner == IdentifierOwner.Session    )
						{
							domainAuthorization.Authorize(identifierInfo.Identifier);
						}
					}
					foreach (IdentifierInfo identifierInfo in businessEntity.Configuration.Identifiers.IdentifierList)
					{
						if (identifierInfo.Owner == IdentifierOwner.Controller)
						{
							domainAuthorization.Authorize(identifierInfo.Identifier);
						}
					}
					BusinessEntitySecurityBase businessEntitySecurity = new BusinessEntitySecurityBase(null, silverBusinessController.SessionSecurityProperties);

					// Linked lists without an entity configuration are filtered out before
					// Evaluate runs, so Evaluate is never given a null base.
					foreach (Silver.Configuration.SilverBusinessEntityListConfiguration entityList in businessEntity.Configuration.LinkedLists.FindAll(delegate(SilverBusinessEntityListConfiguration p) { return p.EntityConfiguration != null && businessEntitySecurity.Evaluate(p.EntityConfiguration.Base) != EntityVisibility.Hidden; }))
					{
						foreach (IdentifierInfo identifierInfo in entityList.EntityConfiguration.Base.Identifiers.IdentifierList)
						{
							if (identifierInfo.Owner == IdentifierOwner.Application || identifierInfo.Owner == IdentifierOwner.Solution || identifierInfo.Owner == IdentifierOwner.Session)
							{
								domainAuthorization.Authorize(identifierInfo.Identifier);
							}
						}
					}
				}
			}
			return true;
			
		}


		[Obsolete("Use PARTNER_SESSION.CurrentPartnerSolutions")]
		public static bool IsSolutionPartner(SilverSolutionSettings solutionSettings, SilverUserSession userSession, SilverPartnerSession partnerSession)
		{
			bool solutionPartner = false;
			// An empty partner ID gives false, and a non-empty value that is not GUID text makes
			// the Guid constructor throw. Either session may supply the match; if both are null
			// the result is false.
			if (solutionSettings != null && solutionSettings.SilverPartnerID.Length > 0)
			{
				Guid solutionSilverPartnerID = new Guid(solutionSettings.SilverPartnerID);

				if (userSession != null)
				{
					if (userSession.CurrentPartnerID == solutionSilverPartnerID) solutionPartner = true;
				}
				if (partnerSession != null)
				{
					if (partnerSession.CurrentPartner == solutionSilverPartnerID) solutionPartner = true;
				}
			}
			return solutionPartner;
		}

		public static bool IsMainPartnerOfSolution(SilverPartnerSession partnerSession, string solutionName)
		{// NULLCHECK
			if (partnerSession != null && partnerSession.CurrentMainPartnerSolutions != null)
			{
				return partnerSession.CurrentMainPartnerSolutions.Contains(solutionName);
			}
			return false;
		}

		public static bool IsCoPartnerOfSolution(SilverPartnerSession partnerSession, string solutionName)
		{// NULLCHECK
			if (partnerSession != null && partnerSession.CurrentCoPartnerSolutions != null)
			{
				return partnerSession.CurrentCoPartnerSolutions.Contains(solutionName);
			}
			return false;
		}

		public static bool IsUserManager(SilverUserSession userSession)
		{
			if (userSession != null)
			{// NULLCHECK
				return userSession.IsUserInOneRole(AccessControllerFacadeConstants.SILVERROLETYPEID_USERMANAGER);
			}

			return false;
		}
	}

}
