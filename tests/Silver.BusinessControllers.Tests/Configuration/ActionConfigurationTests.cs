using System.Xml;
using Silver.Configuration;
using static Silver.BusinessControllers.Tests.Configuration.MethodsConfigurationTests;

namespace Silver.BusinessControllers.Tests.Configuration
{
    public class ActionConfigurationTests
    {
        [Fact]
        public void ExportWithoutTargetIsVisibleAndCreatesNothing()
        {
            SilverExport export = SilverExport.ParseAll(Node(
                "<SilverBusinessEntity><Exports><Export name='Xml' template='Order.xml'>" +
                "<Constraints><Constraint propertyName='Status' propertyValue='Open' operator='EQ' basementDomain='Main'/></Constraints>" +
                "<PreMethods><PreMethod name='Lock'/></PreMethods></Export></Exports></SilverBusinessEntity>")).Single();

            Assert.True(export.visible);
            Assert.Null(export.targetBusinessController);
            Assert.Null(export.targetBusinessEntity);
            Assert.Equal(("", ""), (export.visibleFunction, export.fileUploader));
            Assert.Null(export.visibleBasementCall);
            Assert.Equal(("Status", "Open", "EQ", "Main"), (export.Constraints[0].PropertyName, export.Constraints[0].PropertyValue, export.Constraints[0].Operator, export.Constraints[0].BasementDomain));
            Assert.Equal("Lock", export.PreMethods.Single().Name);
            Assert.Empty(export.PostMethods);
        }

        [Fact]
        public void PrintReadsTargetVisibilityAndMailAction()
        {
            SilverPrint print = SilverPrint.ParseAll(Node(
                "<SilverBusinessEntity><Prints><Print name='Invoice' template='Invoice.html' targetBusinessController='Docs' targetBusinessEntity='Doc' fileUploader='File' printToPDF='true' visible='false' visibleFunction='IsOpen'>" +
                "<MailAction mailPrimaryRecipient='Email' basementDomain='Main'><MailSubjectBasementCall query='SELECT Title FROM T'/></MailAction>" +
                "</Print><Print name='Plain'/></Prints></SilverBusinessEntity>"))[0];

            Assert.Equal(("Invoice", "Docs", "Doc", "File", true, false, "IsOpen"), (print.UiName, print.TargetBusinessController, print.TargetBusinessEntity, print.FileUploader, print.PrintToPDF, print.Visible, print.visibleFunction));
            Assert.Equal(("Email", "", "", "Main"), (print.MailAction.MailPrimaryRecipient, print.MailAction.MailSender, print.MailAction.MailSubject, print.MailAction.BasementDomain));
            Assert.Null(print.MailAction.MailPrimaryRecipientBasementCall);
            Assert.Equal("SELECT Title FROM T", print.MailAction.MailSubjectBasementCall.Query);
            Assert.Null(new SilverPrint(Node("<Print name='Plain'/>")).MailAction);
        }

        [Fact]
        public void CopyActionReadsItsPartsAndTransformationsDefaultToOptionalBlanks()
        {
            SilverCopyAction copyAction = SilverCopyAction.ParseAll(Node(
                "<SilverBusinessEntity><CopyActions><CopyAction name='MakeUser' target='SilverUser'>" +
                "<Security method='IsAdmin'/><VisibilityConstraints><Constraint propertyName='Active' propertyValue='true'/></VisibilityConstraints>" +
                "<Transformations><Transformation targetProperty='Email' propertyName='Mail' checkValue='true' returnProperty='UserID' userInput='required'/>" +
                "<Transformation targetProperty='Type' propertyValue='I'/></Transformations>" +
                "<PostMethods><PostMethod name='Link'/></PostMethods><UrlConstruction basePath='/user'/></CopyAction></CopyActions></SilverBusinessEntity>")).Single();

            Assert.Equal(("MakeUser", "SilverUser", "single", "IsAdmin"), (copyAction.UiName, copyAction.Target, copyAction.SourceType, copyAction.Security.Method));
            Assert.Equal("Active", copyAction.VisibilityConstraints.Single().PropertyName);
            Assert.Empty(copyAction.EnableConstraints);
            Assert.Equal(("Mail", true, "UserID", "required"), (copyAction.Transformations[0].PropertyName, copyAction.Transformations[0].CheckValue, copyAction.Transformations[0].ReturnProperty, copyAction.Transformations[0].UserInput));
            Assert.Empty(copyAction.PreMethods);
            Assert.Equal(("Link", "/user"), (copyAction.PostMethods.Single().Name, copyAction.UrlConstruction.BasePath));

            foreach (SilverCopyActionTransformation blank in new[] { copyAction.Transformations[1], new SilverCopyActionTransformation() })
            {
                Assert.Equal(("", "", "optional", false), (blank.PropertyName, blank.ReturnProperty, blank.UserInput, blank.CheckValue));
            }
        }

        [Fact]
        public void EntitySecurityAndRulesComeFromTheEntityNode()
        {
            XmlNode entity = Node(
                "<BusinessEntity name='Order'><Security useLog='true'><Delete method='IsAdmin' domain='Main'/></Security>" +
                "<BusinessRules><BusinessRule name='Positive' context='BeforeCreate' message='Amount must be positive'>" +
                "<Constraints><Constraint propertyName='Amount' operator='GT' propertyValue='0'/></Constraints>" +
                "<Actions><Action businessController='Audit' businessEntity='Entry'><Transformations><Transformation targetProperty='OrderID' propertyName='ID'/></Transformations></Action></Actions>" +
                "</BusinessRule></BusinessRules></BusinessEntity>");

            BusinessEntitySecurityConfiguration security = BusinessEntitySecurityConfiguration.Parse(entity);
            Assert.True(security.UseLog);
            Assert.Equal(("IsAdmin", "Main"), (security.Delete.Method, security.Delete.Domain));
            Assert.Null(security.Read);
            Assert.False(BusinessEntitySecurityConfiguration.Parse(Node("<BusinessEntity name='Plain'/>")).UseLog);

            BusinessRuleConfiguration rule = BusinessRuleConfiguration.ParseAll(entity).Single();
            Assert.Equal(("Order", "BeforeCreate", "Amount must be positive"), (rule.BusinessEntityName, rule.Context, rule.Message));
            Assert.Equal("GT", rule.Constraints.Single().Operator);
            BusinessRuleAction action = rule.Actions.Single();
            Assert.Equal(("create", "Audit", "Entry", "ID"), (action.Type, action.BusinessController, action.BusinessEntity, action.Transformations.Single().PropertyName));
        }
    }
}
