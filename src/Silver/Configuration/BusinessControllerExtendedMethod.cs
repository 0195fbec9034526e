using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// A controller method: entity methods and exports run in the order of its references, after
    /// its security check, with the URLs to navigate to on success and on failure.
    /// XML (BusinessController/ExtendedMethods/ExtendedMethod):
    /// &lt;ExtendedMethod name="" uiName="" updatePermissionsRequired="false" validationResult="false" buttonState=""&gt;
    ///   &lt;MethodReferences&gt;&lt;MethodReference type="method|export" origin="entity" name=""/&gt;&lt;/MethodReferences&gt;
    ///   &lt;Security .../&gt;&lt;SuccessUrl .../&gt;&lt;FailureUrl .../&gt;
    /// &lt;/ExtendedMethod&gt;
    /// </summary>
    [System.Xml.Serialization.XmlType("BusinessControllerExtendedMethodConfiguration")]
    public class BusinessControllerExtendedMethod
    {
        private BusinessControllerExtendedMethod()
        {
        }

        public BusinessControllerExtendedMethod(XmlNode node)
        {
            Name = Text(node, "name");
            UiName = Text(node, "uiName", Name);
            UpdatePermissionsRequired = Flag(node, "updatePermissionsRequired");
            ValidationResult = Flag(node, "validationResult");
            ButtonState = Text(node, "buttonState");
            MethodReferences = List(node, "MethodReferences/MethodReference", n => new BusinessControllerExtendedMethodReference(n));
            Security = SecurityConfiguration.Parse(node);
            SuccessUrl = UrlConstruction.Parse(node, "SuccessUrl");
            FailureUrl = UrlConstruction.Parse(node, "FailureUrl");
        }

        public string Name { get; }

        /// <summary>
        /// The name shown to the user; the name when absent. SetSilverTranslations translates it.
        /// </summary>
        public string UiName { get; set; }

        public bool UpdatePermissionsRequired { get; }

        /// <summary>
        /// The initial validation result and button state of the runtime method.
        /// </summary>
        public bool ValidationResult { get; }

        public string ButtonState { get; }

        public List<BusinessControllerExtendedMethodReference> MethodReferences { get; }

        /// <summary>
        /// Null when the method has no security check.
        /// </summary>
        public SecurityConfiguration Security { get; }

        public UrlConstruction SuccessUrl { get; }

        public UrlConstruction FailureUrl { get; }

        /// <summary>
        /// The extended methods of a BusinessController node.
        /// </summary>
        public static List<BusinessControllerExtendedMethod> ParseAll(XmlNode controllerNode)
        {
            return List(controllerNode, "ExtendedMethods/ExtendedMethod", n => new BusinessControllerExtendedMethod(n));
        }
    }

    /// <summary>
    /// One step of a controller method: the entity method (Type "method") or export (Type
    /// "export") named Name on the entity named Origin. Type is "method" when absent.
    /// </summary>
    public class BusinessControllerExtendedMethodReference
    {
        private BusinessControllerExtendedMethodReference()
        {
        }

        public BusinessControllerExtendedMethodReference(XmlNode node)
        {
            Type = Text(node, "type", "method");
            Origin = Text(node, "origin");
            Name = Text(node, "name");
        }

        public string Type { get; }

        public string Origin { get; }

        public string Name { get; }
    }
}
