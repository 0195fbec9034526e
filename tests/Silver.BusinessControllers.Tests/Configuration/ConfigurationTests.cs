/*
 * Reads the configuration classes from two inline XML documents. The first is an application with
 * one SQLite-backed solution, Demo. The second is a solution document with one controller,
 * Customers, over a Customer entity split across two base entities plus an injected property.
 * Controller builds a BusinessControllerConfiguration from fresh copies of both documents on each
 * call, and the tests check defaults, look-ups and parse failures.
 */
using System.Xml;
using Silver.Configuration;

namespace Silver.BusinessControllers.Tests.Configuration
{
    public class ConfigurationTests
    {
        const string Application = @"<SilverApplication useSilverCentralWebService='true' silverCentralWebserviceURL='http://127.0.0.1:5000/' instanceID='i1' silverTranslationsDatabase='Terms'>
  <Solution name='Demo' id='d1' businessControllersConfigurationFile='Demo.xml' smtpServerAddress='127.0.0.1' defaultUI='ui'>
    <OleDB identifier='main' oleDBType='SQLite' connectionString='Data Source=demo.db' />
  </Solution>
</SilverApplication>";

        /// <summary>
        /// Customers is the main base entity on business object db, and Addresses is synched to it
        /// through its Id, exposed as AddressId; Note belongs to the entity itself.
        /// </summary>
        const string Document = @"<Configuration>
  <SolutionSettings solutionName='Demo' solutionLanguage='NL' />
  <BusinessObjects>
    <BusinessObject name='db' domain='OleDB' />
  </BusinessObjects>
  <LookUps><LookUp name='Countries' domainIdentifier='main' table='Countries' valueField='Code' textField='Name' /></LookUps>
  <BusinessEntities>
    <BusinessEntity name='Customer' version='1' uiName='Customer' composition='SynchedEntity'>
      <BaseEntity name='Customers' businessObject='db' domainIdentifier='main' addNewMode='synched'>
        <Property name='Id' dataType='guid' primaryKey='true' />
        <Property name='Country' lookUp='Countries' labelText='Country' listColumnField='true' orderField='true' />
      </BaseEntity>
      <BaseEntity name='Addresses' behaviour='Synched' addNewOrder='1' deleteMode='NotAllowed'>
        <Property name='Id' propertyName='AddressId' isForeignKeySegment='true' synchMasterPropertyName='Id' showInService='false' />
      </BaseEntity>
      <Property name='Note' ordinalPosition='2' />
    </BusinessEntity>
  </BusinessEntities>
  <BusinessEntityLists>
    <BusinessEntityList name='Customers' version='1' businessEntityName='Customer' uiName='All customers' />
  </BusinessEntityLists>
  <BusinessControllers>
    <BusinessController name='Customers' isPublic='true'>
      <MainList baseList='Customers' />
      <Entity businessEntity='Customer' />
    </BusinessController>
  </BusinessControllers>
</Configuration>";

        static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        static BusinessControllerConfiguration Controller(string name, string listName = null)
        {
            return new BusinessControllerConfiguration(name, "/app", Load(Document), "Demo", Load(Application), listName);
        }

        [Fact]
        public void MissingControllerLeavesNameNull()
        {
            BusinessControllerConfiguration controller = Controller("Orders");

            // An unknown controller name is not an error: Name stays null and Entities stays
            // empty, while the solution settings are still read from the document.
            Assert.Null(controller.Name);
            Assert.Empty(controller.Entities);
            Assert.Equal("Demo", controller.SolutionSettings.SolutionName);
        }

        [Fact]
        public void ListNameReplacesTheMainList()
        {
            SilverBusinessEntityListConfiguration list = Controller("Customers", "Unknown").MainListConfiguration;

            // Both names take the given list name; with no BusinessEntityList of that name, Base
            // is null.
            Assert.Equal(("Unknown", "Unknown"), (list.BaseListName, list.Name));
            Assert.Null(list.Base);
        }

        [Fact]
        public void EntityPropertiesComeFromTheirBaseEntities()
        {
            BusinessEntityConfiguration entity = Controller("Customers").Entities[0].SilverBusinessEntityConfiguration.Base;
            BaseEntityConfigurationMapping customers = entity.BaseEntityMappings[0], addresses = entity.BaseEntityMappings[1];

            Assert.Equal("SynchedEntity", entity.Composition);
            // The lower-case addNewMode still gives AddNewModes.Synched, DeleteMode defaults to
            // Allowed, and the domain comes from business object db.
            Assert.Equal((AddNewModes.Synched, DeleteModes.Allowed, false, "OleDB"), (customers.AddNewMode, customers.DeleteMode, customers.BehaviourIsSynced, customers.BaseEntity.Domain));
            Assert.Equal((AddNewModes.Default, DeleteModes.NotAllowed, true, 1), (addresses.AddNewMode, addresses.DeleteMode, addresses.BehaviourIsSynced, addresses.AddNewOrder));
            // The order is the first base entity's properties, then the second's, then the
            // entity's own; the Addresses Id is listed under its propertyName.
            Assert.Equal(new[] { "Id", "Country", "AddressId", "Note" }, entity.PropertyMappings.Select(p => p.PropertyName));

            BusinessEntityPropertyMapping id = entity.PropertyMappings[0], country = entity.PropertyMappings[1], address = entity.PropertyMappings[2], note = entity.PropertyMappings[3];
            Assert.Equal(("guid", true, true, "PROPERTY", "BaseEntity:Customers.Id"), (id.DataType, id.Base.PrimaryKey, id.IdentifierPart, id.Type, id.Source.Identifier));
            Assert.Equal(("Countries", "main"), (country.Input.LookUp.Name, country.Base.InputControl.LookUp.DomainIdentifier));
            // The input and label controls share one LookUp instance rather than two copies.
            Assert.Same(country.Base.InputControl.LookUp, country.Base.LabelControl.LookUp);
            // orderField='true' still leaves OrderDirection at None, and ShowInServiceSet is false
            // because no showInService attribute is given.
            Assert.Equal(("Country", true, OrderDirectionEnum.None, false), (country.Label.LabelText, country.List.ListColumnField, country.Order.OrderDirection, country.List.ShowInServiceSet));
            // showInService='false' makes ShowInServiceSet true, because it records that the
            // attribute was given, not its value.
            Assert.Equal(("Addresses", "Id", true, "Id", true), (address.Base.BaseEntityName, address.Base.BaseEntityPropertyName, address.IsForeignKeySegment, address.SynchMasterPropertyName, address.List.ShowInServiceSet));
            // An injected property has an empty source identifier and takes the defaults string
            // for its data type and 1 for its boolean true value.
            Assert.Equal(("Injection", 2, "", "string", "1"), (note.Type, note.OrdinalPosition, note.Source.Identifier, note.DataType, note.Base.BooleanTrueValue));
        }

        [Theory]
        [InlineData("<SolutionSettings solutionName='S' />", "S", "EN")]
        [InlineData("", "", "EN")]
        public void SolutionSettingsDefaultTheLanguage(string xml, string name, string language)
        {
            // The empty row stands for no element at all and is passed as null.
            SilverSolutionSettings settings = new SilverSolutionSettings(xml.Length == 0 ? null : Load(xml).DocumentElement);

            // The language defaults to EN both when the attribute is missing and when there is no
            // element; a missing name or partner ID is an empty string.
            Assert.Equal((name, language, ""), (settings.SolutionName, settings.SolutionLanguage, settings.SilverPartnerID));
        }

        [Fact]
        public void AMistypedFlagIsAnError()
        {
            // Flags are parsed strictly, so yes is not read as true.
            Assert.Throws<FormatException>(() => new SilverApplicationConfiguration(Load("<SilverApplication useSilverCentralWebService='yes' />"), ""));
        }

        [Theory]
        [InlineData("Update", BusinessEntityTriggerCrudAction.Update)]
        [InlineData("u", BusinessEntityTriggerCrudAction.Update)]
        public void CrudActionAcceptsLetterOrWord(string text, BusinessEntityTriggerCrudAction expected)
        {
            // The full word and its lower-case first letter name the same action.
            Assert.Equal(expected, new BusinessEntityTrigger(Load($"<Trigger crudAction='{text}'/>").DocumentElement).CrudAction);
        }

        [Fact]
        public void AnUnknownCrudActionIsRejected()
        {
            // Insert is not among the accepted values; ThrowsAny lets any ArgumentException
            // subclass pass.
            Assert.ThrowsAny<ArgumentException>(() => new BusinessEntityTrigger(Load("<Trigger crudAction='Insert'/>").DocumentElement));
        }
    }
}
