using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// Prints an entity to HTML from a template, stored in a new record of the target entity and
    /// optionally mailed (PrintMethod).
    /// XML (Prints/Print of an entity configuration):
    /// &lt;Print name="" uiName="" template="" targetBusinessController="" targetBusinessEntity="" fileUploader=""
    ///   printToPDF="false" visible="true" visibleFunction="" basementDomain="" basementIdentifier=""&gt;
    ///   &lt;VisibleBasementCall .../&gt;&lt;Constraints .../&gt;&lt;PreMethods .../&gt;&lt;PostMethods .../&gt;&lt;Transformations .../&gt;
    ///   &lt;MailAction .../&gt;
    /// &lt;/Print&gt;
    /// </summary>
    public class SilverPrint : SilverTemplateActionBase
    {
        public SilverPrint(XmlNode node) : base(node)
        {
            Name = Text(node, "name");
            UiName = Text(node, "uiName", Name);
            Template = Text(node, "template");
            TargetBusinessController = Text(node, "targetBusinessController", null);
            TargetBusinessEntity = Text(node, "targetBusinessEntity", null);
            FileUploader = Text(node, "fileUploader");
            PrintToPDF = Flag(node, "printToPDF");
            Visible = Flag(node, "visible", true);
            BasementDomain = Text(node, "basementDomain");
            BasementIdentifier = Text(node, "basementIdentifier");
            MailAction = Optional(node, "MailAction", n => new SilverPrintMailAction(n));
        }

        public string Name { get; }

        public string UiName { get; }

        public string Template { get; }

        /// <summary>
        /// Null when the print creates no target record.
        /// </summary>
        public string TargetBusinessController { get; }

        public string TargetBusinessEntity { get; }

        public string FileUploader { get; }

        public bool PrintToPDF { get; }

        /// <summary>
        /// True when absent; when false, the function or basement call decides.
        /// </summary>
        public bool Visible { get; }

        public string BasementDomain { get; }

        public string BasementIdentifier { get; }

        /// <summary>
        /// Null when the print is not mailed.
        /// </summary>
        public SilverPrintMailAction MailAction { get; }

        /// <summary>
        /// The prints of an entity configuration node.
        /// </summary>
        public static List<SilverPrint> ParseAll(XmlNode parent)
        {
            return List(parent, "Prints/Print", n => new SilverPrint(n));
        }
    }

    /// <summary>
    /// The mail of a print. Each field is a basement call, an expression (basement call, entity
    /// property, security property or constant) on BasementDomain and BasementDomainIdentifier, or
    /// literal text; blank fields give the logged-in user as sender and a standard subject.
    /// XML: &lt;MailAction mailPrimaryRecipient="" mailCCRecipient="" mailBCCRecipient="" mailSender="" mailSubject=""
    ///   basementDomain="" basementDomainIdentifier=""&gt;&lt;MailPrimaryRecipientBasementCall .../&gt; (and
    ///   MailCCRecipientBasementCall, MailBCCRecipientBasementCall, MailSenderBasementCall, MailSubjectBasementCall)&lt;/MailAction&gt;
    /// </summary>
    public class SilverPrintMailAction
    {
        public SilverPrintMailAction(XmlNode node)
        {
            MailPrimaryRecipient = Text(node, "mailPrimaryRecipient");
            MailPrimaryRecipientBasementCall = BasementCallConfiguration.Parse(node, "MailPrimaryRecipientBasementCall");
            MailCCRecipient = Text(node, "mailCCRecipient");
            MailCCRecipientBasementCall = BasementCallConfiguration.Parse(node, "MailCCRecipientBasementCall");
            MailBCCRecipient = Text(node, "mailBCCRecipient");
            MailBCCRecipientBasementCall = BasementCallConfiguration.Parse(node, "MailBCCRecipientBasementCall");
            MailSender = Text(node, "mailSender");
            MailSenderBasementCall = BasementCallConfiguration.Parse(node, "MailSenderBasementCall");
            MailSubject = Text(node, "mailSubject");
            MailSubjectBasementCall = BasementCallConfiguration.Parse(node, "MailSubjectBasementCall");
            BasementDomain = Text(node, "basementDomain");
            BasementDomainIdentifier = Text(node, "basementDomainIdentifier");
        }

        public string MailPrimaryRecipient { get; }

        public BasementCallConfiguration MailPrimaryRecipientBasementCall { get; }

        public string MailCCRecipient { get; }

        public BasementCallConfiguration MailCCRecipientBasementCall { get; }

        public string MailBCCRecipient { get; }

        public BasementCallConfiguration MailBCCRecipientBasementCall { get; }

        public string MailSender { get; }

        public BasementCallConfiguration MailSenderBasementCall { get; }

        public string MailSubject { get; }

        public BasementCallConfiguration MailSubjectBasementCall { get; }

        public string BasementDomain { get; }

        public string BasementDomainIdentifier { get; }
    }
}
