/*
 * Tests drive a SilverODataBusinessObject over HTTP against an OData service that is built and
 * started in process for each test, with one Contacts entity set keyed by ContactID and one
 * registered client. InitializeAsync must run first, because it fixes the root URL that every
 * business object later points at. BusinessObject builds a fresh token for each call and keeps it
 * in the token field, so the refresh test inspects the token of the last object it built. Contact
 * builds an entity whose properties sit at fixed indexes: 0 is the key, 1 is Name and 2 is Age.
 */
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using ODataService;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers.Tests.BusinessEntities
{
    /// <summary>
    /// The OData business object against the OData stand-in (stubs/ODataService), started in
    /// process on a free loopback port; the service wants a Bearer token got with the client's
    /// credentials.
    /// </summary>
    public class ODataBusinessObjectTests : IAsyncLifetime
    {
        private WebApplication service;
        private string root;
        private SilverUserAccessToken token;

        public async Task InitializeAsync()
        {
            // RequireToken makes the service reject unauthenticated calls, which is why the wrong
            // secret in the sign-in test ends in 401 errors.
            ODataServiceSettings settings = new ODataServiceSettings { RequireToken = true };
            settings.EntitySets.Add(new EntitySetSettings { Name = "Contacts", Key = "ContactID" });
            settings.Clients.Add(new ClientSettings { ClientId = "silver", ClientSecret = "s3cret" });
            // Port 0 lets the operating system pick a free port, so parallel runs do not collide.
            service = ODataServiceProgram.Build(new[] { "--urls", "http://127.0.0.1:0" }, settings);
            await service.StartAsync();
            // The real bound URL is only known after StartAsync, so this read must follow it.
            root = service.Urls.First();
        }

        public async Task DisposeAsync()
        {
            // The host is stopped before it is disposed so that in-flight requests end first.
            await service.StopAsync();
            await service.DisposeAsync();
        }

        [Fact]
        public void CreateRetrieveUpdateDeleteThroughTheService()
        {
            SilverODataBusinessObject businessObject = BusinessObject("s3cret");
            BaseEntity created = Contact("Ann", 30);
            Assert.True(businessObject.Create(created, null));
            // Create writes the key generated for the record back into property 0, and later steps
            // use it to find the record again.
            Guid id = Assert.IsType<Guid>(created.Properties[0].Value);

            BaseEntity read = Contact(null, null);
            read.Properties[0].Value = id;
            // Retrieve fills and returns the same instance it was given, rather than a new one.
            Assert.Same(read, businessObject.Retrieve(read, null, null));
            Assert.Equal(new object[] { "Ann", 30 }, new[] { read.Properties[1].Value, read.Properties[2].Value });
            Assert.True(businessObject.Create(Contact("Bob", null), null));
            BaseEntity other = Contact("Ann", null);
            // Validate in create mode fails because a record named Ann already exists and Name is
            // passed as the field to keep unique.
            Assert.False(businessObject.Validate(other, new BaseEntityProperties { other.Properties[1] }, "create"));
            // A blank unique field collides with no other blank one, as in an OleDB domain.
            Assert.True(businessObject.Validate(other, new BaseEntityProperties { other.Properties[2] }, "create"));
            // In update mode the only Ann is the record being checked, so it does not count as a
            // collision.
            Assert.True(businessObject.Validate(read, new BaseEntityProperties { read.Properties[1] }, "update"));

            read.Properties[2].Value = 31;
            Assert.True(businessObject.Update(read, null, false));
            // Both Name and Age are set, so only the updated record (Ann, 31) matches the count.
            Assert.Equal(1, businessObject.Count(Contact("Ann", 31)));
            Assert.True(businessObject.Delete(read));

            // The record is gone: not found, nothing to delete, and no error for either.
            Assert.Null(businessObject.Retrieve(read, null, null));
            Assert.False(businessObject.Delete(read));
            Assert.Empty(businessObject.Errors);
        }

        /// <summary>
        /// Field 1 is Name and field 2 is Age; matches come back ordered by Age ascending. GE 30
        /// keeps 30, 40 and 50. Dan, whose Age is null, sorts first. LIKE %a% also matches Ann, so
        /// the match ignores case. NOTLIKE A* shows that * works as a wildcard. The IN list
        /// tolerates spaces. EQ with no value matches the null Age. The apostrophe in O'Hara checks
        /// that filter literals are quoted.
        /// </summary>
        [Theory]
        [InlineData(2, "GE", "30", null, "Ann,Cy,Eve O'Hara")]
        [InlineData(1, "LIKE", "%a%", null, "Dan,Ann,Eve O'Hara")]
        [InlineData(1, "NOTLIKE", "A*", null, "Dan,Bob,Cy,Eve O'Hara")]
        [InlineData(1, "EQ", "Eve O'Hara", null, "Eve O'Hara")]
        [InlineData(2, "IN", null, "20, 40", "Bob,Cy")]
        [InlineData(2, "NOTIN", null, "20,40", "Dan,Ann,Eve O'Hara")]
        [InlineData(2, "EQ", null, null, "Dan")]
        public void ListsTheRecordsThatMeetTheCondition(int field, string op, string value, string inValues, string expected)
        {
            SilverODataBusinessObject businessObject = Seeded();
            BusinessEntityListQuery query = Query(Contact(null, null));
            // The condition is built on a property of the query's own BaseEntity, so the filter
            // applies to the entity set that the query lists.
            query.Conditions.Add(BusinessEntitySearchCondition.Create(query.BaseEntity.Properties[field], op, value, null, inValues, null));
            // The error list is passed as the assertion message so that a failed call shows why it
            // failed.
            Assert.True(businessObject.RetrieveList(query), string.Join("; ", businessObject.Errors));
            Assert.Equal(expected, Names(query));
        }

        [Fact]
        public void PagesInOrderAndCountsAllMatches()
        {
            SilverODataBusinessObject businessObject = Seeded();
            BusinessEntityListQuery query = Query(Contact(null, null));
            // Sorted descending by Age the rows are Eve 50, Cy 40, Ann 30, Bob 20 and Dan null.
            // Skipping 1 and taking 2 gives Cy and Ann, while SelectCount still reports all 5
            // matches.
            query.OrderDescending = true;
            query.StartRowIndex = 1;
            query.PageSize = 2;
            Assert.True(businessObject.RetrieveList(query));
            Assert.Equal("Cy,Ann", Names(query));
            Assert.Equal(5, query.SelectCount);
            // For this business object SqlStatement holds the request URL, which shows how the
            // order, skip, top and count options map to query parameters.
            Assert.Equal(root + "/api/v1/crm/Contacts?$count=true&$orderby=Age%20desc&$skip=1&$top=2", query.SqlStatement);
        }

        [Fact]
        public void SignsInWithTheClientAndRefreshesAnExpiredToken()
        {
            SilverODataBusinessObject refused = BusinessObject("wrong");
            // With the wrong secret the sign-in fails, and the POST that follows is then also
            // refused; each failure leaves its own error with status 401.
            Assert.False(refused.Create(Contact("Ann", 30), null));
            Assert.Contains(refused.Errors, e => e.Message.Contains("sign-in") && e.Message.Contains("401"));
            Assert.Contains(refused.Errors, e => e.Message.Contains("POST") && e.Message.Contains("401"));

            SilverODataBusinessObject businessObject = BusinessObject("s3cret");
            Assert.True(businessObject.Create(Contact("Ann", 30), null));
            string first = token.AccessToken, refresh = token.NewRefreshToken;
            // Setting the expiry to now makes the token count as expired, so the next call must
            // sign in again before it sends its request.
            token.AccessTokenExpiresUtc = DateTime.UtcNow;
            Assert.Equal(1, businessObject.Count(Contact("Ann", null)));
            // A successful refresh replaces both the access token and the refresh token on the
            // same shared object.
            Assert.NotEqual(first, token.AccessToken);
            Assert.NotEqual(refresh, token.NewRefreshToken);
            Assert.Empty(businessObject.Errors);
        }

        private SilverODataBusinessObject BusinessObject(string secret)
        {
            XmlDocument document = new XmlDocument();
            // The service root plus the resource path gives request URLs of the form
            // root/api/v1/crm/Contacts, as the paging test shows.
            document.LoadXml("<BusinessObject name='crm' domain='OData' serviceRootURL='" + root + "/api/v1/' resourcePath='crm/'/>");
            // The token carries the client id silver and the given secret, which the service
            // checks against the client registered in InitializeAsync.
            token = new SilverUserAccessToken(null, null, "OData", "crm", "OData", root, null, "silver", secret, null, "Shop", false);
            return new SilverODataBusinessObject(new BusinessObjectConfiguration(document.DocumentElement), null, new TokenProvider(token), null);
        }

        private SilverODataBusinessObject Seeded()
        {
            SilverODataBusinessObject businessObject = BusinessObject("s3cret");
            // Ages are 30, 20, 40, null and 50, so each condition in the theory splits them
            // differently.
            foreach (BaseEntity contact in new[] { Contact("Ann", 30), Contact("Bob", 20), Contact("Cy", 40), Contact("Dan", null), Contact("Eve O'Hara", 50) })
            {
                Assert.True(businessObject.Create(contact, null));
            }
            return businessObject;
        }

        private static BaseEntity Contact(string name, int? age)
        {
            XmlDocument document = new XmlDocument();
            // A new document is parsed on every call, so entities share no configuration or
            // values.
            document.LoadXml("<BaseEntity name='Contacts' businessObject='crm' domain='OData' domainIdentifier='crm'>" +
                             "<Property name='ContactID' dataType='guid' primaryKey='true'/><Property name='Name'/><Property name='Age' dataType='int'/></BaseEntity>");
            BaseEntity contact = new BaseEntity(new BaseEntityConfigurationMapping(document.DocumentElement));
            contact.Properties[1].Value = name;
            contact.Properties[2].Value = age;
            return contact;
        }

        private static BusinessEntityListQuery Query(BaseEntity baseEntity)
        {
            // Rows are ordered by Age unless the test sets OrderDescending.
            return new BusinessEntityListQuery { BaseEntity = baseEntity, OrderField = baseEntity.Properties[2] };
        }

        private static string Names(BusinessEntityListQuery query)
        {
            return string.Join(",", query.Rows.Select(r => r.Properties[1].ValueToString));
        }

        private class TokenProvider : IUserAccessTokenProvider
        {
            private readonly SilverUserAccessToken token;

            public TokenProvider(SilverUserAccessToken token)
            {
                this.token = token;
            }

            public SilverUserAccessToken GetUserAccessToken(string domain, string identifier)
            {
                // The token is only handed out for domain OData and identifier crm, the values
                // that Contact's mapping declares; any other pair gets null.
                return domain == "OData" && identifier == "crm" ? token : null;
            }
        }
    }
}
