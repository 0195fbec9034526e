using System.Xml;
using static Silver.Configuration.ConfigXml;

namespace Silver.Configuration
{
    /// <summary>
    /// The CRUD action a trigger fires on, written C, U (or Update) or D in the configuration, as
    /// the CRUD log writes them.
    /// </summary>
    public enum BusinessEntityTriggerCrudAction
    {
        C,
        U,
        D,
        Update = U
    }

    /// <summary>
    /// What runs after an entity is created or updated: mails to recipients, then extended
    /// methods of the controller. A mail links to BusinessController (the entity's own controller
    /// when blank) under BasePath (the application path when blank).
    /// XML (BusinessEntity/Triggers/Trigger):
    /// &lt;Trigger crudAction="C|U|D" businessController="" basePath=""&gt;
    ///   &lt;EmailRecipients&gt;&lt;EmailRecipient .../&gt;&lt;/EmailRecipients&gt;&lt;ExtendedMethods&gt;&lt;ExtendedMethod .../&gt;&lt;/ExtendedMethods&gt;
    /// &lt;/Trigger&gt;
    /// </summary>
    public class BusinessEntityTrigger
    {
        /// <summary>
        /// A missing or unknown crudAction throws, so that a mistyped trigger is found when the
        /// configuration is read rather than silently never fired.
        /// </summary>
        public BusinessEntityTrigger(XmlNode node)
        {
            CrudAction = System.Enum.Parse<BusinessEntityTriggerCrudAction>(Text(node, "crudAction"), true);
            BusinessController = Text(node, "businessController");
            BasePath = Text(node, "basePath");
            EmailRecipients = List(node, "EmailRecipients/EmailRecipient", n => new BusinessEntityTriggerEmailRecipient(n));
            ExtendedMethods = List(node, "ExtendedMethods/ExtendedMethod", n => new BusinessEntityTriggerExtendedMethod(n));
        }

        public BusinessEntityTriggerCrudAction CrudAction { get; }

        public string BusinessController { get; }

        public string BasePath { get; }

        public List<BusinessEntityTriggerEmailRecipient> EmailRecipients { get; }

        public List<BusinessEntityTriggerExtendedMethod> ExtendedMethods { get; }

        /// <summary>
        /// The triggers of a BusinessEntity node.
        /// </summary>
        public static List<BusinessEntityTrigger> ParseAll(XmlNode entityNode)
        {
            return List(entityNode, "Triggers/Trigger", n => new BusinessEntityTrigger(n));
        }
    }

    /// <summary>
    /// One mail of a trigger. The address (several separated by ";") comes from
    /// EmailAddressBasementCall or EmailAddress evaluated on Domain and DomainIdentifier, or is
    /// EmailAddress itself. Blank subject, body and messages give the standard texts.
    /// XML: &lt;EmailRecipient emailAddress="" domain="" domainIdentifier="" emailSubject="" emailBody=""
    ///   emailBodyIsHtml="false" showUserNotifications="false" successMessage="" showUserErrors="false"
    ///   failureMessage=""&gt;&lt;EmailAddressBasementCall .../&gt;&lt;/EmailRecipient&gt;
    /// </summary>
    public class BusinessEntityTriggerEmailRecipient : BusinessEntityTriggerActionBase
    {
        public BusinessEntityTriggerEmailRecipient(XmlNode node) : base(node)
        {
            EmailAddress = Text(node, "emailAddress");
            EmailAddressBasementCall = BasementCallConfiguration.Parse(node, "EmailAddressBasementCall");
            Domain = Text(node, "domain");
            DomainIdentifier = Text(node, "domainIdentifier");
            EmailSubject = Text(node, "emailSubject");
            EmailBody = Text(node, "emailBody");
            EmailBodyIsHtml = Flag(node, "emailBodyIsHtml");
        }

        public string EmailAddress { get; }

        public BasementCallConfiguration EmailAddressBasementCall { get; }

        public string Domain { get; }

        public string DomainIdentifier { get; }

        public string EmailSubject { get; }

        public string EmailBody { get; }

        public bool EmailBodyIsHtml { get; }
    }

    /// <summary>
    /// A controller extended method that a trigger runs, by name (matched without regard to case).
    /// XML: &lt;ExtendedMethod methodName="" showUserNotifications="false" successMessage=""
    ///   showUserErrors="false" failureMessage=""/&gt;
    /// </summary>
    public class BusinessEntityTriggerExtendedMethod : BusinessEntityTriggerActionBase
    {
        public BusinessEntityTriggerExtendedMethod(XmlNode node) : base(node)
        {
            MethodName = Text(node, "methodName");
        }

        public string MethodName { get; }
    }

    /// <summary>
    /// What a trigger's mails and methods read alike: whether the user is told of their success
    /// and of their errors, and with which messages.
    /// </summary>
    public abstract class BusinessEntityTriggerActionBase
    {
        protected BusinessEntityTriggerActionBase(XmlNode node)
        {
            ShowUserNotifications = Flag(node, "showUserNotifications");
            SuccessMessage = Text(node, "successMessage");
            ShowUserErrors = Flag(node, "showUserErrors");
            FailureMessage = Text(node, "failureMessage");
        }

        public bool ShowUserNotifications { get; }

        public string SuccessMessage { get; }

        public bool ShowUserErrors { get; }

        public string FailureMessage { get; }
    }
}
