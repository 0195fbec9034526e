using System.Xml;
using Silver.Security.Interfaces;

namespace Silver.Rules.Interfaces
{
    /// <summary>
    /// Hands the rules engine a controller by name, built as the controller cache builds it.
    /// </summary>
    public interface IRuleSilverBusinessControllerCache
    {
        IRuleBusinessController Controller(string controllerName, XmlDocument configurationDocument, XmlDocument applicationDocument, List<IRuleBusinessEntityProperty> securityProps,
                                           IRuleSilverTranslationsCache translationsCache, IRuleSilverSolutionConfiguration solutionConfig, IRuleAccessControllerCache accessControllerCache,
                                           IUserAccessTokenProvider currentUser);
    }
}
