/*
 * Builds business controllers by controller name and solution, and keeps each parsed configuration
 * so later requests reuse it instead of reparsing. The overloads taking security properties turn
 * them into a session proxy and pass on to the main overload. That overload picks one of three
 * sources: the facade's synthesized user controllers, its central controllers, or an ordinary
 * controller built from a cached or newly parsed configuration. Only ordinary controllers get a
 * factory that calls back into this cache. Every path ends by attaching the language, documents,
 * session and facade.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Transactions;
using System.Xml;

using Silver.BusinessEntities;
using Silver.Core;
using Silver.Configuration;
using Silver.Rules;
using Silver.Rules.Common;
using Silver.Rules.Interfaces;
using System.Linq;
using Silver.Core.Enumerations;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
public class SilverBusinessControllerCache : IRuleSilverBusinessControllerCache
{
	private string applicationDirectory = "";
	/// <summary>
	/// Lives as long as this cache. This class only adds entries: one per controller name, solution
	/// and list first requested.
	/// </summary>
	private BusinessControllerConfigurations configurations = new BusinessControllerConfigurations();

	public SilverBusinessControllerCache(string applicationDirectory)
	{
		this.applicationDirectory = applicationDirectory;
	}

	public SilverBusinessController Controller(string controllerName, XmlDocument configurationDocument, XmlDocument applicationDocument, BusinessEntityProperties securityProps, SilverTranslationsCache translationsCache, SilverSolutionConfiguration solutionConfig, AccessControllerCache accessControllerCache, IUserAccessTokenProvider currentUser, string listName = null)
	{
		SilverSolutionSettings silverSolutionSettings = new SilverSolutionSettings(configurationDocument.DocumentElement.SelectSingleNode("SolutionSettings"));

		// The language from the SolutionSettings node is used only by the fallback proxy, built
		// when the user is not a SilverUserSession.
		return Controller(controllerName, configurationDocument, applicationDocument, this.GetSilverUserSessionProxy(securityProps, silverSolutionSettings.SolutionLanguage, currentUser), translationsCache, solutionConfig, accessControllerCache, currentUser, listName);
	}
	public SilverBusinessController Controller(string controllerName, XmlDocument configurationDocument, XmlDocument applicationDocument, BusinessEntityProperties securityProps, SilverTranslationsCache translationsCache, SilverSolutionConfiguration solutionConfig, AccessControllerCache accessControllerCache, AccessControllerNewFacade accessControllerFacade, IUserAccessTokenProvider currentUser)
	{
		SilverSolutionSettings silverSolutionSettings = new SilverSolutionSettings(configurationDocument.DocumentElement.SelectSingleNode("SolutionSettings"));

		return Controller(controllerName, configurationDocument, applicationDocument, this.GetSilverUserSessionProxy(securityProps, silverSolutionSettings.SolutionLanguage, currentUser), translationsCache, solutionConfig, accessControllerCache, currentUser);
	}

	public SilverBusinessController Controller(string controllerName, XmlDocument configurationDocument, XmlDocument applicationDocument, ISilverUserSessionProxy userSessionProxy, SilverTranslationsCache translationsCache, SilverSolutionConfiguration solutionConfig, AccessControllerCache accessControllerCache, IUserAccessTokenProvider currentUser, string listName = null)
	{
		if(configurations == null) configurations = new BusinessControllerConfigurations();

		SilverBusinessController controller;

		XmlNode settings = configurationDocument.DocumentElement.SelectSingleNode("SolutionSettings");
		SilverSolutionSettings silverSolutionSettings = new SilverSolutionSettings(settings);

		AccessControllerNewFacade accessControllerFacade = new AccessControllerNewFacade(accessControllerCache, applicationDocument, applicationDirectory, userSessionProxy);

		BusinessEntityProperties securityProperties = userSessionProxy?.SecurityProperties;

		if (accessControllerFacade.IsSynthesizedSilverUserController(controllerName))
		{
			// For the solutions named silvercentral or essencecore, compared case-insensitively,
			// the facade's central controller is used instead of a synthesized one.
			if (solutionConfig.Name.ToLower() == "silvercentral" || solutionConfig.Name.ToLower() == "essencecore")
			{
				controller = accessControllerFacade.GetSilverController(controllerName, solutionConfig, securityProperties);
			}
			else
			{
				controller = accessControllerFacade.GetSynthesizedSilverUserController(this, translationsCache, controllerName, configurationDocument, solutionConfig, securityProperties);
			}
		}
		else if(accessControllerFacade.IsSilverCentralController(controllerName))
		{
			controller = accessControllerFacade.GetSilverController(controllerName, solutionConfig, securityProperties);
		}
		else
		{
			BusinessControllerConfiguration cached = null;
			// Controller names match case-insensitively, solution names exactly. Example: a
			// request for Orders in solution A finds a stored orders entry of solution A, but not
			// one of solution B.
			var cachedConfigurations = configurations.Where(p => p.Name.ToLower() == controllerName.ToLower() && p.SolutionSettings.SolutionName == solutionConfig.Name).ToList();

			if(cachedConfigurations.Count > 0)
			{
				if(listName != null)
				{
					// Both sides are trimmed and lowercased, so " Main " matches a base list named
					// main. If nothing matches, a new configuration is built below and stored
					// beside the others of that name.
					cached = cachedConfigurations.FirstOrDefault(x => x.MainListConfiguration.BaseListName.Trim().ToLower() == listName.Trim().ToLower());
				}
				else
				{
					// Without a list name, the first stored configuration of that name is taken,
					// whatever list it was built for.
					cached = cachedConfigurations.FirstOrDefault();
				}
			}

			if(cached != null)
			{
				// A new controller object is made on each call; only the configuration is shared
				// between them.
				controller = new SilverBusinessController(cached, silverSolutionSettings.SolutionLanguage, applicationDocument, userSessionProxy, solutionConfig);
			}
			else
			{
				var newConfiguration = new BusinessControllerConfiguration(controllerName, applicationDirectory, configurationDocument, silverSolutionSettings.SolutionName, applicationDocument, listName);
				// A configuration whose Name stays null counts as unknown, and null is returned
				// before anything is cached.
				if(newConfiguration.Name == null) return null;

				controller = new SilverBusinessController(newConfiguration, silverSolutionSettings.SolutionLanguage, applicationDocument, userSessionProxy, solutionConfig);
				controller.TranslationCache = translationsCache;
				controller.SetSilverTranslations();

				// The configuration is stored and its rules are registered under the solution name
				// only on this first build, so later cache hits do not register them again.
				configurations.Add(controller.Configuration);
				controller.Configuration.Entities.ForEach(entityMapping => entityMapping.SilverBusinessEntityConfiguration.Base.BusinessRules.ForEach(r => SilverBusinessRulesCache.Instance.AddRule(solutionConfig.Name, r)));
			}
			// Built from this call's arguments, so lookups a rule makes through GetController come
			// back through this same cache.
			controller.BusinessControllerFactory = new SilverBusinessControllerFactory(this, configurationDocument, applicationDocument, securityProperties, translationsCache, solutionConfig, accessControllerCache, currentUser);
		}

		controller.SelectedTranslationLanguageCode = silverSolutionSettings.SolutionLanguage;
		// Every source must give a non-null MainBusinessEntity, or this line throws.
		controller.SelectedBusinessEntity = controller.MainBusinessEntity.Configuration.Name;
		controller.SettingsDocument = applicationDocument;
		controller.UserSessionProxy = userSessionProxy;
		// The same proxy serves as both the session and the access token provider.
		controller.UserAccessTokenProvider = userSessionProxy;
		controller.SessionSecurityProperties = securityProperties;
		controller.TranslationCache = translationsCache;
		controller.AccessControllerFacade = accessControllerFacade;

		return controller;
	}

	IRuleBusinessController IRuleSilverBusinessControllerCache.Controller(string controllerName, XmlDocument configurationDocument, XmlDocument applicationDocument, List<IRuleBusinessEntityProperty> securityProps, IRuleSilverTranslationsCache translationsCache, IRuleSilverSolutionConfiguration solutionConfig, IRuleAccessControllerCache accessControllerCache, IUserAccessTokenProvider currentUser)
	{
		// The interface arguments are cast to the concrete classes, so any other implementation
		// throws InvalidCastException.
		return this.Controller(controllerName, configurationDocument, applicationDocument, BusinessEntityProperties.GetProperties(securityProps), (SilverTranslationsCache)translationsCache, (SilverSolutionConfiguration)solutionConfig, (AccessControllerCache)accessControllerCache, currentUser);
	}

	public BusinessControllerConfigurations Configurations
	{
		get
		{
			return configurations;
		}
	}

	private ISilverUserSessionProxy GetSilverUserSessionProxy(BusinessEntityProperties securityProperties, string languageCode, IUserAccessTokenProvider user)
	{
		// A SilverUserSession is wrapped in a real session proxy. Any other user, null included,
		// gets a DummySessionProxy built from the given properties and language.
		if (user is SilverUserSession)
			return new SilverUserSessionProxy((SilverUserSession)user);

		return new DummySessionProxy(securityProperties, languageCode);
	}
}
}
