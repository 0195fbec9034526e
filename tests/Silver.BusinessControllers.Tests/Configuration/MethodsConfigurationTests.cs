using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.Configuration
{
    public class MethodsConfigurationTests
    {
        internal static XmlNode Node(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        [Fact]
        public void ExtendedMethodReadsReferencesSecurityAndUrls()
        {
            List<Silver.Configuration.BusinessControllerExtendedMethod> methods = Silver.Configuration.BusinessControllerExtendedMethod.ParseAll(Node(
                "<BusinessController name='Orders'><ExtendedMethods>" +
                "<ExtendedMethod name='Close' uiName='Close order' updatePermissionsRequired='true'>" +
                "<MethodReferences><MethodReference origin='Order' name='Close'/><MethodReference type='export' origin='Order' name='Xml'/></MethodReferences>" +
                "<Security domain='Main' identifier='db'><MethodBasementCall name='CanClose' query='SELECT 1 WHERE ? = 1' dataType='boolean'><Parameter value='Open'/></MethodBasementCall></Security>" +
                "<SuccessUrl basePath='/done'><Parameter name='id' value='BusinessEntity:Order.ID'/></SuccessUrl>" +
                "</ExtendedMethod><ExtendedMethod name='Plain'/></ExtendedMethods></BusinessController>"));

            Silver.Configuration.BusinessControllerExtendedMethod close = methods[0];
            Assert.Equal(new[] { "method", "export" }, close.MethodReferences.Select(r => r.Type));
            Assert.True(close.UpdatePermissionsRequired);
            Assert.Equal("", close.Security.Method);
            Assert.Equal(("CanClose", "boolean", "Open"), (close.Security.MethodBasementCall.Name, close.Security.MethodBasementCall.DataType, close.Security.MethodBasementCall.Parameters.Single()));
            Assert.Equal(("/done", "id", "BusinessEntity:Order.ID"), (close.SuccessUrl.BasePath, close.SuccessUrl.Parameters[0].Name, close.SuccessUrl.Parameters[0].Value));
            Assert.Null(close.FailureUrl);

            Silver.Configuration.BusinessControllerExtendedMethod plain = methods[1];
            Assert.Equal(("Plain", "", false), (plain.UiName, plain.ButtonState, plain.UpdatePermissionsRequired));
            Assert.Null(plain.Security);
            Assert.Empty(plain.MethodReferences);
        }

        [Fact]
        public void EntityMethodReadsItsChecksAndAssignmentsForTheRuntimeMethod()
        {
            List<BusinessEntityMethod> methods = BusinessEntityMethod.ParseAll(Node(
                "<BusinessEntity name='Order'><Methods><Method name='Approve'>" +
                "<EnableConstraints><Constraint propertyName='Status' propertyValue='Open'/></EnableConstraints>" +
                "<Transformations><Transformation targetProperty='Status' propertyValue='Approved'/></Transformations>" +
                "</Method></Methods></BusinessEntity>"));

            BusinessEntityRuntimeMethod runtime = new BusinessEntityRuntimeMethod(methods.Single());
            Assert.Equal(("Approve", "Approve"), (runtime.Name, runtime.Configuration.UiName));
            Assert.Equal("Open", runtime.Configuration.EnableConstraints.Single().PropertyValue);
            Assert.Empty(runtime.Configuration.VisibilityConstraints);
            Assert.Equal(("Status", "Approved", ""), (runtime.Configuration.Transformations[0].TargetProperty, runtime.Configuration.Transformations[0].PropertyValue, runtime.Configuration.Transformations[0].PropertyName));
            Assert.False(runtime.PreValidationResult || runtime.GuiButtonStateHide || runtime.GuiButtonStateDisabled);
        }
    }
}
