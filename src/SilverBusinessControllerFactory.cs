/*
 * Captures the arguments a controller was built with, so further controllers can later be created
 * with the same documents, security properties, translations, solution configuration and access
 * cache. Create passes them back to the cache overload that takes security properties, which
 * builds a fresh session proxy from the stored properties and user on every call.
 */
using System.Xml;

using Silver.BusinessEntities;
using Silver.Core;
using Silver.Configuration;
using Silver.Rules;
using Silver.Rules.Interfaces;
using Silver.Security.BaseAccess;
using Silver.Rules.Factory;
using Silver.Rules.Common;
using Silver.Core.BaseProvider.Exceptions;
using Silver.Core.Extensions;
using Silver.Models.BusinessEntities;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
    public class SilverBusinessControllerFactory
	{
		/// <summary>
		/// Decides the proxy type on each Create: a SilverUserSession gets a real session proxy,
		/// and anything else gets a proxy over securityProps.
		/// </summary>
		private IUserAccessTokenProvider currentUser;
        private SilverBusinessControllerCache businessControllerCache = null;
		private XmlDocument configurationDocument = null;
		private XmlDocument applicationDocument = null;
		private BusinessEntityProperties securityProps = null;
		private SilverTranslationsCache translationsCache = null;
		private SilverSolutionConfiguration solutionConfig = null;
		private AccessControllerCache accessControllerCache = null;

		public SilverBusinessControllerFactory(SilverBusinessControllerCache businessControllerCache, XmlDocument configurationDocument, XmlDocument applicationDocument, BusinessEntityProperties securityProps, SilverTranslationsCache translationsCache, SilverSolutionConfiguration solutionConfig, AccessControllerCache accessControllerCache, IUserAccessTokenProvider currentUser)
		{
			this.businessControllerCache = businessControllerCache;
			this.configurationDocument = configurationDocument;
			this.applicationDocument = applicationDocument;
			this.securityProps = securityProps;
			this.translationsCache = translationsCache;
			this.solutionConfig = solutionConfig;
			this.accessControllerCache = accessControllerCache;
			this.currentUser = currentUser;
		}

        public SilverBusinessController Create(string controllerName)
        {
            // No list name is passed, so the cache takes the first configuration stored under that
            // name, or parses a new one with a null list name.
            return businessControllerCache.Controller(controllerName, configurationDocument, applicationDocument, securityProps, translationsCache, solutionConfig, accessControllerCache, currentUser);
        }

		/// <summary>
		/// These are read-only views of the captured arguments, which cannot be changed after
		/// construction.
		/// </summary>
		public SilverBusinessControllerCache BusinessControllerCache{get{ return businessControllerCache;}}
		public XmlDocument ConfigurationDocument{get{ return configurationDocument;}}
		public XmlDocument ApplicationDocument{get{ return applicationDocument;}}
		public BusinessEntityProperties SecurityProps{get{ return securityProps;}}
		public SilverTranslationsCache TranslationCache{get{ return translationsCache;}}
		public SilverSolutionConfiguration SolutionConfig{get{ return solutionConfig;}}
		public AccessControllerCache AccessControllerCache{get{ return accessControllerCache;}}
	}
}
