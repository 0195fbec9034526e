using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// Copies a source record into a new record of the Target controller (Silver.BusinessEntities.CopyAction).
    /// XML (CopyActions/CopyAction of an entity or list configuration):
    /// &lt;CopyAction name="" uiName="" target="controller" sourceType="single"&gt;
    ///   &lt;Security .../&gt;&lt;VisibilityConstraints&gt;&lt;Constraint .../&gt;&lt;/VisibilityConstraints&gt;&lt;EnableConstraints&gt;...&lt;/EnableConstraints&gt;
    ///   &lt;Transformations&gt;&lt;Transformation .../&gt;&lt;/Transformations&gt;
    ///   &lt;PreMethods&gt;&lt;PreMethod name=""/&gt;&lt;/PreMethods&gt;&lt;PostMethods&gt;&lt;PostMethod name=""/&gt;&lt;/PostMethods&gt;
    ///   &lt;UrlConstruction basePath=""&gt;&lt;Parameter name="" value=""/&gt;&lt;/UrlConstruction&gt;
    /// &lt;/CopyAction&gt;
    /// </summary>
    public class SilverCopyAction : SilverConstrainedActionBase
    {
        public SilverCopyAction(XmlNode node) : base(node)
        {
            Target = Text(node, "target");
            SourceType = Text(node, "sourceType", "single");
            PreMethods = List(node, "PreMethods/PreMethod", n => new SilverCopyActionPreMethod(n));
            PostMethods = List(node, "PostMethods/PostMethod", n => new SilverCopyActionPostMethod(n));
            UrlConstruction = UrlConstruction.Parse(node, "UrlConstruction");
        }

        /// <summary>
        /// The name of the controller that receives the copy.
        /// </summary>
        public string Target { get; }

        /// <summary>
        /// "single" (one source record, the default) or the kind of source the action copies from.
        /// </summary>
        public string SourceType { get; }

        public List<SilverCopyActionPreMethod> PreMethods { get; }

        public List<SilverCopyActionPostMethod> PostMethods { get; }

        /// <summary>
        /// Null when the action navigates nowhere.
        /// </summary>
        public UrlConstruction UrlConstruction { get; }

        /// <summary>
        /// The copy actions of an entity or list configuration node.
        /// </summary>
        public static List<SilverCopyAction> ParseAll(XmlNode parent)
        {
            return List(parent, "CopyActions/CopyAction", n => new SilverCopyAction(n));
        }
    }

    /// <summary>
    /// What a copy action and an entity method read alike: the name, the name shown to the user
    /// (the name when absent; SetSilverTranslations translates it), the security check, the
    /// constraints that show and enable it, and the transformations it performs.
    /// </summary>
    public abstract class SilverConstrainedActionBase
    {
        protected SilverConstrainedActionBase(XmlNode node)
        {
            Name = Text(node, "name");
            UiName = Text(node, "uiName", Name);
            Security = SecurityConfiguration.Parse(node);
            VisibilityConstraints = SilverExportConstraint.ParseAll(node, "VisibilityConstraints");
            EnableConstraints = SilverExportConstraint.ParseAll(node, "EnableConstraints");
            Transformations = SilverCopyActionTransformations.Parse(node);
        }

        public string Name { get; }

        public string UiName { get; set; }

        public SecurityConfiguration Security { get; }

        public List<SilverExportConstraint> VisibilityConstraints { get; }

        public List<SilverExportConstraint> EnableConstraints { get; }

        public SilverCopyActionTransformations Transformations { get; }
    }

    /// <summary>
    /// Sets TargetProperty of the target: from the source property PropertyName when it is not
    /// blank, otherwise from PropertyValueBasementCall or PropertyValue (evaluated on Domain and
    /// Identifier, or literal). CheckValue makes it part of the duplicate search; ReturnProperty
    /// names a source property that gets the target's value back; UserInput is "optional" (the
    /// default), "required", "suppress" or "prohibited".
    /// XML: &lt;Transformation targetProperty="" propertyName="" propertyValue="" domain="" identifier=""
    ///   checkValue="false" returnProperty="" userInput="optional"&gt;&lt;PropertyValueBasementCall .../&gt;&lt;/Transformation&gt;
    /// </summary>
    public class SilverCopyActionTransformation
    {
        public SilverCopyActionTransformation()
        {
        }

        public SilverCopyActionTransformation(XmlNode node)
        {
            TargetProperty = Text(node, "targetProperty");
            PropertyName = Text(node, "propertyName");
            PropertyValue = Text(node, "propertyValue");
            PropertyValueBasementCall = BasementCallConfiguration.Parse(node, "PropertyValueBasementCall");
            Domain = Text(node, "domain");
            Identifier = Text(node, "identifier");
            CheckValue = Flag(node, "checkValue");
            ReturnProperty = Text(node, "returnProperty");
            UserInput = Text(node, "userInput", "optional");
        }

        public string TargetProperty { get; set; } = "";

        public string PropertyName { get; set; } = "";

        public string PropertyValue { get; set; } = "";

        public BasementCallConfiguration PropertyValueBasementCall { get; set; }

        public string Domain { get; set; } = "";

        public string Identifier { get; set; } = "";

        public bool CheckValue { get; set; }

        public string ReturnProperty { get; set; } = "";

        public string UserInput { get; set; } = "optional";
    }

    public class SilverCopyActionTransformations : List<SilverCopyActionTransformation>
    {
        /// <summary>
        /// The transformations in the parent's Transformations element.
        /// </summary>
        public static SilverCopyActionTransformations Parse(XmlNode parent)
        {
            SilverCopyActionTransformations result = new SilverCopyActionTransformations();
            result.AddRange(List(parent, "Transformations/Transformation", n => new SilverCopyActionTransformation(n)));
            return result;
        }
    }

    /// <summary>
    /// An entity method run on the source before the action (or export, or print).
    /// </summary>
    public class SilverCopyActionPreMethod
    {
        public SilverCopyActionPreMethod(XmlNode node)
        {
            Name = Text(node, "name");
        }

        public string Name { get; }
    }

    /// <summary>
    /// An entity method run on the source after the action (or export, or print) succeeded.
    /// </summary>
    public class SilverCopyActionPostMethod
    {
        public SilverCopyActionPostMethod(XmlNode node)
        {
            Name = Text(node, "name");
        }

        public string Name { get; }
    }
}
