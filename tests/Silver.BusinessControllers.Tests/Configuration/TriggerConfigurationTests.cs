using Silver.Configuration;
using static Silver.BusinessControllers.Tests.Configuration.MethodsConfigurationTests;

namespace Silver.BusinessControllers.Tests.Configuration
{
    public class TriggerConfigurationTests
    {
        [Theory]
        [InlineData("Update", BusinessEntityTriggerCrudAction.Update)]
        [InlineData("u", BusinessEntityTriggerCrudAction.Update)]
        public void CrudActionAcceptsLetterOrWord(string text, BusinessEntityTriggerCrudAction expected)
        {
            Assert.Equal(expected, new BusinessEntityTrigger(Node($"<Trigger crudAction='{text}'/>")).CrudAction);
        }

        [Fact]
        public void AnUnknownCrudActionIsRejected()
        {
            Assert.ThrowsAny<ArgumentException>(() => new BusinessEntityTrigger(Node("<Trigger crudAction='Insert'/>")));
        }

        [Fact]
        public void TriggerReadsRecipientsAndMethodsWithBlankDefaults()
        {
            BusinessEntityTrigger trigger = BusinessEntityTrigger.ParseAll(Node(
                "<BusinessEntity name='Order'><Triggers><Trigger crudAction='C' basePath='http://host'>" +
                "<EmailRecipients><EmailRecipient emailAddress='a@b.c;d@e.f' emailBodyIsHtml='true' showUserErrors='1'/>" +
                "<EmailRecipient domain='Main' domainIdentifier='db'><EmailAddressBasementCall query='SELECT Email FROM Users'/></EmailRecipient></EmailRecipients>" +
                "<ExtendedMethods><ExtendedMethod methodName='Close' showUserNotifications='true' successMessage='Closed'/></ExtendedMethods>" +
                "</Trigger></Triggers></BusinessEntity>")).Single();

            Assert.Equal(("", "http://host"), (trigger.BusinessController, trigger.BasePath));
            BusinessEntityTriggerEmailRecipient first = trigger.EmailRecipients[0], second = trigger.EmailRecipients[1];
            Assert.Equal(("a@b.c;d@e.f", true, true, false), (first.EmailAddress, first.EmailBodyIsHtml, first.ShowUserErrors, first.ShowUserNotifications));
            Assert.Equal(("", "", "", ""), (first.EmailSubject, first.EmailBody, first.SuccessMessage, first.FailureMessage));
            Assert.Null(first.EmailAddressBasementCall);
            Assert.Equal(("", "SELECT Email FROM Users", "string"), (second.EmailAddress, second.EmailAddressBasementCall.Query, second.EmailAddressBasementCall.DataType));
            BusinessEntityTriggerExtendedMethod method = trigger.ExtendedMethods.Single();
            Assert.Equal(("Close", true, "Closed", false, ""), (method.MethodName, method.ShowUserNotifications, method.SuccessMessage, method.ShowUserErrors, method.FailureMessage));
        }
    }
}
