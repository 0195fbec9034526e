/*
 * Runs translations, local look-ups, OData contacts and UI defaults against a SampleSolution that
 * each test creates and disposes itself. Translation tests first seed a terms table through
 * TranslationProvider using the Terms helper. They then read the terms back through a provider, a
 * translations cache or a controller built after the solution language is changed. Look-up tests
 * go from an AccessControllerCache node through LookUpConfiguration to the facade's
 * LookUpRetrieveSet, or through a controller fetch that fills look-up values. OData tests start a
 * token-requiring ODataService on a free loopback port and point the sample's service root and
 * domain base URL at it. They then create or read contacts through a Contact controller that
 * carries an anonymous session's tokens.
 */
using System.Data;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using ODataService;
using Silver.BusinessControllers.Tests.Controllers;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;

namespace Silver.BusinessControllers.Tests.Jobs
{
    /// <summary>
    /// J13 translations, J14 local look-ups, J15 OData entities and J27 UI defaults, run on the
    /// shipped application folder the way a page runs them.
    /// </summary>
    [Collection(AppFolder.Collection)]
    public class TranslationLookUpODataUiTests
    {
        // J13

        [Fact]
        public void ControllerLabelsComeFromTheTermsTableKeptThroughTheProvider()
        {
            using SampleSolution sample = new SampleSolution();
            // Terms saves terms 1 to 3, where term 3 (Status) has only an EN row and term 2's NL
            // text is "Nam".
            TranslationProvider provider = Terms(sample);
            // Term 4 is saved in both languages and its NL row is then deleted by Guid, so in NL
            // the Email label falls back to its source text (see the assert on Email below).
            provider.SaveTranslations(new List<SilverTranslation> { Term(4, "EN", "Email", "Email"), Term(4, "NL", "Email", "E-mail") });
            provider.Deletetranslation(provider.GetAllTranslations().Single(t => t.TermID == 4 && t.LanguageCode == "NL").Guid);
            // Turns term 2's NL text from "Nam" into "Naam" by upserting the existing row; the
            // label asserts below expect the upserted text.
            SilverTranslation name = provider.GetTranslations("NL").Single(t => t.TermID == 2);
            name.TranslatedTerm = "Naam";
            provider.UpsertTranslation(name);
            // Errors collects failures from the save, delete and upsert calls above, so an empty
            // list means all three took effect.
            Assert.Empty(provider.Errors);

            ((XmlElement)sample.ConfigurationDocument.SelectSingleNode("//SolutionSettings")).SetAttribute("solutionLanguage", "NL");
            SilverBusinessController controller = sample.Controller("Customer");

            // Both the controller's UI name and its main list's UI name resolve through term 1 to
            // "Klanten".
            Assert.Equal(("Klanten", "Klanten"), (controller.Configuration.UiName, controller.Configuration.MainListConfiguration.UiName));
            BusinessEntityProperties properties = controller.MainBusinessEntity.Data.Properties;
            // The Name label and its base label control both show the upserted "Naam", while Email
            // shows its source term because its NL row is gone.
            Assert.Equal(("Naam", "Naam", "Email"), (properties.Find(p => p.Name == "Name").Mapping.Label.LabelText, properties.Find(p => p.Name == "Name").Mapping.Base.LabelControl.LabelText, properties.Find(p => p.Name == "Email").Mapping.Label.LabelText));
            // For term 9, which was never saved, GetTranslation returns the fallback argument
            // "none".
            Assert.Equal(("Naam", "none"), (controller.GetTranslation("NL", 2, "none"), controller.GetTranslation("NL", 9, "none")));
        }

        /// <summary>
        /// Worked cases: with debug off the term comes back as given. With debug on, an unknown
        /// term gets the "(nt)" prefix, and an empty term gives "(nt)" alone. Lowercase "name"
        /// still finds NL "Nam" and gets the "*" mark, and showTerms adds the term id, as in
        /// "(2)*Nam". Status has no NL row yet comes back as "(3)*Status", carrying its id and EN
        /// source text.
        /// </summary>
        [Theory]
        [InlineData("Nothing", false, false, "Nothing")]
        [InlineData("Nothing", true, false, "(nt)Nothing")]
        [InlineData("", true, true, "(nt)")]
        [InlineData("name", true, false, "*Nam")]
        [InlineData("Name", true, true, "(2)*Nam")]
        [InlineData("Status", true, true, "(3)*Status")]
        public void TermsCarryTheDebugMarks(string term, bool debug, bool showTerms, string expected)
        {
            using SampleSolution sample = new SampleSolution();
            // Only the seeding matters here, so the returned provider is dropped.
            Terms(sample);
            // A second provider over sample.Translations finds what Terms saved through another
            // instance, so the terms live in the shared table rather than in a provider.
            ITranslationProvider provider = new TranslationProvider(sample.Translations, "NL", ConfigurationStore.Application);
            Assert.Equal(expected, provider.GetTranslation(term, debug, showTerms));
        }

        [Fact]
        public void UnreadableTermsGiveTheTermMarkedNotFound()
        {
            // The database path lies in a random temp folder that is never created, so the cache
            // cannot read any terms.
            SilverTranslationsCache cache = new SilverTranslationsCache("Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "none.db"));
            // When reading fails, the term itself comes back with the not-found mark, and
            // LastError holds the reason.
            Assert.Equal("(nt)Save", cache.GetTranslation("Save", "NL", ConfigurationStore.Application, true, false));
            Assert.NotEmpty(cache.LastError);
        }

        /// <summary>
        /// Seeds the base terms into the sample's translations store and returns the NL provider so
        /// callers can keep editing the same table.
        /// </summary>
        private static TranslationProvider Terms(SampleSolution sample)
        {
            TranslationProvider provider = new TranslationProvider(sample.Translations, "NL", ConfigurationStore.Application);
            provider.SaveTranslations(new List<SilverTranslation>
            {
                Term(1, "EN", "Customers", "Customers"), Term(1, "NL", "Customers", "Klanten"),
                Term(2, "EN", "Name", "Name"), Term(2, "NL", "Name", "Nam"), Term(3, "EN", "Status", "Status")
            });
            return provider;
        }

        /// <summary>
        /// Builds one translation row; rows with equal TermID are the language versions of one
        /// term.
        /// </summary>
        private static SilverTranslation Term(int id, string language, string source, string translated)
        {
            return new SilverTranslation { TermID = id, LanguageCode = language, SourceTerm = source, TranslatedTerm = translated };
        }

        // J14

        [Fact]
        public void LookUpsFillOnFetchAndComeFromTheLocalCentralStore()
        {
            using SampleSolution sample = new SampleSolution();
            // Stores a customer with status code ACTIVE; a second controller is fetched so that
            // the bound entity is read back from the store and does not come from the create call.
            IBusinessEntity customer = sample.Create(sample.Controller("Customer"), ("Name", "Ann"), ("Status", "ACTIVE"));
            SilverBusinessController controller = sample.Controller("Customer");
            // DataBind by key fetches the record, and the fetch fills the look-up description
            // "Active" next to the stored code.
            controller.DataBind(customer.KeyProperty.ValueToString);
            BusinessEntityProperty status = controller.MainBusinessEntity.Data.Property("Status");
            Assert.Equal(("Active", "ACTIVE"), (status.LookUpValue, status.Base.LookUpCodeValue));

            AccessControllerNewFacade facade = sample.Facade();
            // The result table is named after the look-up (SilverUserTypes), while the node's
            // table attribute is SilverUserType, as a later test shows.
            LookUpConfiguration userTypes = new LookUpConfiguration(sample.AccessControllerCache.GetLookUpNode("SilverUserTypes"));
            // EQ on AccessControllerType "I" leaves one row, Employee, and NE on the same value
            // leaves none.
            DataTable table = facade.LookUpRetrieveSet(userTypes, Filter("AccessControllerType", "I", "EQ")).Tables["SilverUserTypes"];
            Assert.Equal("Employee", Assert.Single(table.Rows.Cast<DataRow>())["Description"]);
            Assert.Empty(facade.LookUpRetrieveSet(userTypes, Filter("AccessControllerType", "I", "NE")).Tables[0].Rows);
            Assert.Empty(facade.Errors);
        }

        [Fact]
        public void MissingLookUpsGiveNothingAndSayWhy()
        {
            using SampleSolution sample = new SampleSolution();
            AccessControllerCache cache = sample.AccessControllerCache;
            // Unknown look-up names give null from both getters instead of throwing.
            Assert.Null(cache.GetLookUpNode("Nope"));
            Assert.Null(cache.GetLookupNodeClone("Nope"));

            // The clone is a copy: changing its table attribute leaves the cached node untouched,
            // as the next assert shows.
            XmlElement clone = (XmlElement)cache.GetLookupNodeClone("SilverUserTypes");
            clone.SetAttribute("table", "NoSuchTable");
            Assert.Equal("SilverUserType", ((XmlElement)cache.GetLookUpNode("SilverUserTypes")).GetAttribute("table"));

            AccessControllerNewFacade facade = sample.Facade();
            // A configuration from a null node and one naming a missing table both give a DataSet
            // with no tables. Both errors are checked afterwards because they pile up on the same
            // facade.
            Assert.Empty(facade.LookUpRetrieveSet(new LookUpConfiguration(cache.GetLookUpNode("Nope")), null).Tables);
            Assert.Empty(facade.LookUpRetrieveSet(new LookUpConfiguration(clone), null).Tables);
            Assert.Contains(facade.Errors, e => e.Message.Contains("an OleDB table"));
            Assert.Contains(facade.Errors, e => e.Message.Contains("NoSuchTable"));

            // GONE has no look-up entry, so after the fetch LookUpValue stays null rather than the
            // fetch failing.
            IBusinessEntity customer = sample.Create(sample.Controller("Customer"), ("Name", "Bob"), ("Status", "GONE"));
            SilverBusinessController controller = sample.Controller("Customer");
            controller.DataBind(customer.KeyProperty.ValueToString);
            Assert.Null(controller.MainBusinessEntity.Data.Property("Status").LookUpValue);
        }

        /// <summary>
        /// Wraps a single field/value/operator filter in the filter list that LookUpRetrieveSet
        /// takes.
        /// </summary>
        private static SilverLookUpFilters Filter(string field, string value, string op)
        {
            return new SilverLookUpFilters { new SilverLookUpFilter { PropertyName = field, PropertyValue = value, Operator = op } };
        }

        // J15

        [Fact]
        public async Task ContactsLiveInTheODataServiceWithTheSessionsToken()
        {
            using SampleSolution sample = new SampleSolution();
            // await using stops and disposes the service when the test ends.
            await using WebApplication service = await ODataService(sample);
            SilverUserSession session = AnonymousSession(sample, "Mozilla/5.0 (X11; Linux x86_64)");

            // The controller carries the session, so its calls to the OData business object send
            // the session's token.
            SilverBusinessController controller = Controller(sample, session);
            IBusinessEntity contact = sample.Create(controller, ("Name", "Ann"));
            // The session still holds exactly one access token, which is the one AnonymousSession
            // set for the single OData domain.
            Assert.NotNull(session.CurrentUserAccessTokens.Single().AccessToken);

            // A second controller reads the contact back by key, so the record is fetched from the
            // service rather than kept by the first controller.
            SilverBusinessController reader = Controller(sample, session);
            reader.DataBind(contact.KeyProperty.ValueToString);
            Assert.Equal("Ann", reader.MainBusinessEntity.Data.Property("Name").Value);
            Assert.Empty(reader.MainBusinessEntity.Data.Errors);
        }

        /// <summary>
        /// Four ways to lack a valid token: no session at all; a domain client secret the service
        /// does not know; a forged token with an expiry an hour ahead so it looks current; or an
        /// authorization profile set on the domain.
        /// </summary>
        [Theory]
        [InlineData("no session")]
        [InlineData("wrong secret")]
        [InlineData("forged token")]
        [InlineData("authorization profile")]
        public async Task ODataRefusesRecordsWithoutAValidToken(string token)
        {
            using SampleSolution sample = new SampleSolution();
            await using WebApplication service = await ODataService(sample);
            SilverSolutionDomainOData domain = sample.Solution.Domains.OData.Single();
            // Domain changes are made before AnonymousSession so that the token request already
            // sees them.
            if (token == "wrong secret") domain.ClientSecret = "guess";
            if (token == "authorization profile") domain.AuthorizationProfileId = "crm-profile";
            SilverUserSession session = token == "no session" ? null : AnonymousSession(sample, null);
            if (token == "forged token")
            {
                session.CurrentUserAccessTokens[0].AccessToken = "forged";
                session.CurrentUserAccessTokens[0].AccessTokenExpiresUtc = DateTime.UtcNow.AddHours(1);
            }

            SilverBusinessController controller = Controller(sample, session);
            IBusinessEntity contact = SampleSolution.New(controller, ("Name", "Ann"));
            // Creating fails in every case with a 401 on POST to Contacts; only the wrong-secret
            // case also reports that the sign-in for Crm failed.
            Assert.False(controller.Create(contact));
            string messages = SampleSolution.Messages(controller, contact);
            Assert.Contains("POST " + sample.Solution.Domains.OData[0].BaseURL + "api/v1/Contacts failed: 401", messages);
            Assert.Equal(token == "wrong secret", messages.Contains("sign-in for [Crm] failed: 401"));
        }

        /// <summary>
        /// The stand-in service on a free loopback port, wanting a token of the shipped client;
        /// the sample's service root and token address are pointed at it.
        /// </summary>
        private static async Task<WebApplication> ODataService(SampleSolution sample)
        {
            // RequireToken makes the service refuse requests without a token; the one registered
            // client is the only one that can get a token.
            ODataServiceSettings settings = new ODataServiceSettings { RequireToken = true };
            settings.EntitySets.Add(new EntitySetSettings { Name = "Contacts", Key = "ContactID" });
            settings.Clients.Add(new ClientSettings { ClientId = "silver-client", ClientSecret = "silver-secret" });
            // Port 0 lets the system choose a free port; after StartAsync, service.Urls reports
            // the address actually bound.
            WebApplication service = ODataServiceProgram.Build(new[] { "--urls", "http://127.0.0.1:0" }, settings);
            await service.StartAsync();
            string root = service.Urls.First();
            // Both the business object's serviceRootURL and the domain's BaseURL start on the
            // fixed 5080 address. Each is rewritten to the bound root, since otherwise data calls
            // and token requests would go to that fixed port.
            XmlElement businessObject = (XmlElement)sample.ConfigurationDocument.SelectSingleNode("//BusinessObject[@name='Crm']");
            businessObject.SetAttribute("serviceRootURL", businessObject.GetAttribute("serviceRootURL").Replace("http://127.0.0.1:5080", root));
            SilverSolutionDomainOData domain = sample.Solution.Domains.OData.Single();
            domain.BaseURL = domain.BaseURL.Replace("http://127.0.0.1:5080", root);
            return service;
        }

        /// <summary>
        /// An anonymous visitor of the sample solution with the tokens of its OData domains.
        /// </summary>
        private static SilverUserSession AnonymousSession(SampleSolution sample, string userAgent)
        {
            AccessControllerNewFacade facade = sample.Facade();
            // Creates an anonymous session for the given address, user agent and URL, then binds
            // it to the sample solution.
            SilverUserSession session = facade.GetAnonymousCredentials("127.0.0.1", userAgent, "http://127.0.0.1/");
            session.SolutionNameForAnonymousUser = sample.Solution.Name;
            // In the wrong-secret case this still has to return true, so a failed token sign-in
            // surfaces later in the controller's messages and not here.
            Assert.True(facade.SetUserAccessTokens(session, sample.Solution));
            return session;
        }

        private static SilverBusinessController Controller(SampleSolution sample, SilverUserSession session)
        {
            // Builds the Contact controller from the sample's shared documents and caches; a null
            // session gives a controller with no tokens to send.
            return sample.Cache.Controller("Contact", sample.ConfigurationDocument, sample.ApplicationDocument, sample.SecurityProperties, sample.Translations, sample.Solution, sample.AccessControllerCache, session);
        }

        // J27

        [Fact]
        public void SignInTakesTheUiDefaultsFromTheUserAgent()
        {
            using SampleSolution sample = new SampleSolution();
            // An iPhone agent gives SmartPhone, and the two reset calls restore its defaults:
            // priority 3 goes back to 1 and ShowOnlyMandatoryFields false goes back to true.
            UiSetting setting = sample.Facade().GetAnonymousCredentials("127.0.0.1", "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0) Mobile/15E148", "http://127.0.0.1/").UiSetting;
            setting.CurrentUiPriority = 3;
            setting.ShowOnlyMandatoryFields = false;
            setting.SetUiPriorityToDefault();
            setting.SetShowOnlyMandatoryFieldsToDefault();
            Assert.Equal((ClientDeviceType.SmartPhone, 1, true), (setting.ClientDeviceType, setting.CurrentUiPriority, setting.ShowOnlyMandatoryFields));
        }

        /// <summary>
        /// iPad gives Tablet with priority 2, an Android phone gives SmartPhone with 1, and Windows
        /// gives PC with 3 and all fields. An unrecognised or null agent gives Unknown with the
        /// same defaults as a phone (1, mandatory only).
        /// </summary>
        [Theory]
        [InlineData("Mozilla/5.0 (iPad; CPU OS 17_0 like Mac OS X) Mobile/15E148", ClientDeviceType.Tablet, 2, true)]
        [InlineData("Mozilla/5.0 (Linux; Android 14; Pixel 8) Mobile Safari/537.36", ClientDeviceType.SmartPhone, 1, true)]
        [InlineData("Mozilla/5.0 (Windows NT 10.0; Win64; x64)", ClientDeviceType.PC, 3, false)]
        [InlineData("curl/8.5.0", ClientDeviceType.Unknown, 1, true)]
        [InlineData(null, ClientDeviceType.Unknown, 1, true)]
        public void UserAgentsGiveTheirDevicesDefaults(string userAgent, ClientDeviceType device, int priority, bool onlyMandatory)
        {
            // The constructor derives the device type and both defaults from the user agent alone,
            // and null is accepted.
            UiSetting setting = new UiSetting(userAgent);
            Assert.Equal((device, priority, onlyMandatory), (setting.ClientDeviceType, setting.CurrentUiPriority, setting.ShowOnlyMandatoryFields));
        }
    }
}
