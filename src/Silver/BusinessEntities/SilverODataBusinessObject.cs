/*
 * Stores and reads base entities through an OData service over HTTP with JSON bodies. Each public
 * operation builds a URL, either {set} with query options such as $filter, $orderby, $skip, $top
 * and $count, or {set}({key}) for one record. It then calls Request once and maps the JSON answer
 * back into the entity's properties through Fill. Literal, Quote and Compare turn property values
 * into OData filter literals. AccessToken adds a Bearer token to every request and may first renew
 * the token at the service's oauth2/token endpoint. That renewal changes the shared
 * SilverUserAccessToken object. Failures are recorded in Errors and reported as false, null or 0,
 * never thrown.
 */
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Stores base entities in an OData service (JSON, OData 4 conventions). The entity set of a
    /// base entity is {ServiceRootURL}{ResourcePath}{BaseEntity.Name}, from the base entity's
    /// OData domain (set by the controller, beta mode applied) or else this business object's
    /// configuration; one record is {set}({key}). Requests carry the Bearer access token of the
    /// base entity's domain and domainIdentifier from the UserAccessTokenProvider; without a token
    /// they go without one.
    /// </summary>
    public class SilverODataBusinessObject : SilverBusinessObjectBase
    {
        /// <summary>
        /// One HttpClient shared by every instance; all calls go through its synchronous Send.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The data-object cache and the facade are not used: reads are not cached, and a refresh
        /// token the service hands out is left in NewRefreshToken for the facade's
        /// SaveUserAccessToken.
        /// </summary>
        public SilverODataBusinessObject(BusinessObjectConfiguration configuration, SilverDataObjectCacheController dataObjectCacheController,
                                         IUserAccessTokenProvider userAccessTokenProvider, IWebClientExceptionHandler accessControllerFacade)
            : base(configuration)
        {
            UserAccessTokenProvider = userAccessTokenProvider;
        }

        public override IBaseEntity Retrieve(IBaseEntity baseEntity, IBusinessEntity businessEntity, BaseEntityProperties keyProperties)
        {
            string url;
            // byKey is true when no key properties are passed: the record is then read by the
            // entity's key field as {set}({key}). Otherwise every given property must match. For
            // example, Code 'A1' and Year 2020 give $filter=Code eq 'A1' and Year eq 2020 with
            // $top=1.
            bool byKey = keyProperties == null || keyProperties.Count == 0;
            if (byKey)
            {
                url = RecordUrl(baseEntity);
                if (url == null) return null;
            }
            else
            {
                url = SetUrl(baseEntity) + "?$top=1&$filter=" + Uri.EscapeDataString(string.Join(" and ", keyProperties.Select(p => Compare(p, "eq", p.Value))));
            }
            // A key read passes missingIsNoRecord, so a 404 returns null without adding an error.
            if (Request(HttpMethod.Get, url, baseEntity, null, byKey, out JsonElement result) != HttpStatusCode.OK) return null;
            // A key read answers with the record itself; a filter read answers with a collection,
            // of which the first row is taken.
            JsonElement row = byKey ? Unwrap(result) : Rows(result).FirstOrDefault();
            // An empty answer leaves result at default (Undefined), and an empty collection yields
            // default too; both give null.
            if (row.ValueKind != JsonValueKind.Object) return null;
            Fill(baseEntity, row);
            return baseEntity;
        }

        public override int Count(IBaseEntity baseEntity)
        {
            // Every property that has a value becomes an eq test, so the count is of records
            // matching the entity's filled fields.
            string filter = string.Join(" and ", baseEntity.Properties.Where(p => p.Value != null).Select(p => Compare(p, "eq", p.Value)));
            // $top=0 asks for no rows, only the count.
            string url = SetUrl(baseEntity) + "?$count=true&$top=0" + (filter.Length > 0 ? "&$filter=" + Uri.EscapeDataString(filter) : "");
            // A failed request and an answer without a count both give 0.
            return Request(HttpMethod.Get, url, baseEntity, null, false, out JsonElement result) == HttpStatusCode.OK ? SelectCount(result) ?? 0 : 0;
        }

        /// <summary>
        /// Fields without a value take no part: they cannot collide. False also when the service
        /// could not be asked (the reason is in Errors).
        /// </summary>
        public override bool Validate(IBaseEntity baseEntity, BaseEntityProperties uniqueProperties, string crudMethod)
        {
            List<string> filters = uniqueProperties == null ? new List<string>() : uniqueProperties.Where(p => p.Value != null).Select(p => Compare(p, "eq", p.Value)).ToList();
            if (filters.Count == 0) return true;
            BaseEntityProperty key = baseEntity.Properties.KeyProperty;
            // On update the record itself is excluded. For key 7 and unique field Code 'A1', the
            // filter is Code eq 'A1' and Id ne 7, so the record does not collide with itself.
            if (crudMethod == "update" && key != null && key.Value != null) filters.Add(Compare(key, "ne", key.Value));
            string url = SetUrl(baseEntity) + "?$top=1&$filter=" + Uri.EscapeDataString(string.Join(" and ", filters));
            return Request(HttpMethod.Get, url, baseEntity, null, false, out JsonElement result) == HttpStatusCode.OK && !Rows(result).Any();
        }

        public override bool RetrieveList(BusinessEntityListQuery query)
        {
            IBaseEntity baseEntity = query.BaseEntity;
            List<string> filters = new List<string>();
            foreach (BusinessEntitySearchCondition condition in query.Conditions)
            {
                string filter = Condition(condition);
                // One condition that cannot be expressed fails the whole list before any request
                // is sent.
                if (filter == null) return false;
                filters.Add(filter);
            }
            List<string> options = new List<string> { "$count=true" };
            if (filters.Count > 0) options.Add("$filter=" + Uri.EscapeDataString(string.Join(" and ", filters)));
            // Without an explicit order field the key is used, so paging with $skip sees a stable
            // order; with neither, no $orderby is sent.
            BaseEntityProperty order = query.OrderField ?? baseEntity.Properties.KeyProperty;
            if (order != null) options.Add("$orderby=" + Uri.EscapeDataString(order.Name + (query.OrderDescending ? " desc" : " asc")));
            if (query.StartRowIndex > 0) options.Add("$skip=" + query.StartRowIndex);
            if (query.PageSize > 0) options.Add("$top=" + query.PageSize);
            if (query.ExcludeProperties != null && query.ExcludeProperties.Count > 0)
            {
                // $select keeps every property not named in ExcludeProperties.
                options.Add("$select=" + string.Join(",", baseEntity.Properties.Where(p => !query.ExcludeProperties.Contains(p.Name)).Select(p => p.Name)));
            }
            // The request URL is stored in SqlStatement, the field that holds the query for this
            // list.
            query.SqlStatement = SetUrl(baseEntity) + "?" + string.Join("&", options);
            if (Request(HttpMethod.Get, query.SqlStatement, baseEntity, null, false, out JsonElement result) != HttpStatusCode.OK) return false;
            List<JsonElement> rows = Rows(result).ToList();
            // When the service sends no count, the number of rows on this page stands in for it.
            query.SelectCount = SelectCount(result) ?? rows.Count;
            foreach (JsonElement row in rows)
            {
                BaseEntity found = new BaseEntity(baseEntity.Configuration);
                // Each row entity gets the same OData domain as the query's entity, so later calls
                // on it through SetUrl reach the same service.
                found.Domains.OData = baseEntity.Domains.OData;
                Fill(found, row);
                query.Rows.Add(found);
            }
            return true;
        }

        /// <summary>
        /// Does nothing: a look-up is a table of an OleDB database (LookUpConfiguration has only
        /// an OleDB part), which an OData service does not hold, so the look-up texts are left as
        /// they are.
        /// </summary>
        public override void RetrieveLookUps(IBaseEntity baseEntity)
        {
        }

        /// <summary>
        /// POSTs the fields (a key without a value left out for the service to give); the record
        /// the service answers with is written back, its key among them.
        /// </summary>
        protected override bool CreateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            // The key is left out only when it is mapped as primary key and still has no value;
            // every other field is sent, nulls included.
            string body = Body(baseEntity.Properties.Where(p => !(p.Mapping != null && p.Mapping.PrimaryKey && p.Value == null)));
            HttpStatusCode status = Request(HttpMethod.Post, SetUrl(baseEntity), baseEntity, body, false, out JsonElement result);
            // A 204 has no body, so result stays Undefined and nothing is written back.
            if (status != HttpStatusCode.OK && status != HttpStatusCode.Created && status != HttpStatusCode.NoContent) return false;
            if (Unwrap(result).ValueKind == JsonValueKind.Object) Fill(baseEntity, Unwrap(result));
            return true;
        }

        protected override bool UpdateBaseEntity(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool calledFromMethod)
        {
            string url = RecordUrl(baseEntity);
            if (url == null) return false;
            // All non-key fields are sent, nulls included, so a null value clears that field in
            // the service.
            string body = Body(baseEntity.Properties.Where(p => p.Mapping == null || !p.Mapping.PrimaryKey));
            // A 404 adds no error here, but it still gives false because Succeeded accepts only
            // 200 and 204.
            return Succeeded(Request(HttpMethod.Patch, url, baseEntity, body, true, out JsonElement result));
        }

        protected override bool DeleteBaseEntity(IBaseEntity baseEntity)
        {
            string url = RecordUrl(baseEntity);
            return url != null && Succeeded(Request(HttpMethod.Delete, url, baseEntity, null, true, out JsonElement result));
        }

        private static bool Succeeded(HttpStatusCode status)
        {
            return status == HttpStatusCode.OK || status == HttpStatusCode.NoContent;
        }

        private string SetUrl(IBaseEntity baseEntity)
        {
            BaseEntityDomainOData domain = baseEntity.Domains.OData;
            // The entity's own domain wins only when its ServiceRootURL is set; its ResourcePath
            // is then used even when empty.
            bool own = domain != null && !string.IsNullOrEmpty(domain.ServiceRootURL);
            string root = own ? domain.ServiceRootURL : Configuration.Domains.OData.ServiceRootURL;
            string path = own ? domain.ResourcePath : Configuration.Domains.OData.ResourcePath;
            // For example, root svc/ with path /api and entity Orders gives svc/api/Orders.
            return Join(Join(root, path), baseEntity.Configuration.BaseEntity.Name);
        }

        /// <summary>
        /// {set}({key}); null when the key field has no value.
        /// </summary>
        private string RecordUrl(IBaseEntity baseEntity)
        {
            BaseEntityProperty key = baseEntity.Properties.KeyProperty;
            // The whole literal, quotes included, is percent-escaped, so a key with spaces or
            // slashes still makes a single path segment.
            return key == null || key.Value == null ? null : SetUrl(baseEntity) + "(" + Uri.EscapeDataString(Literal(key.Value, key)) + ")";
        }

        private static string Join(string left, string right)
        {
            left = left ?? "";
            right = right ?? "";
            if (right.Length == 0) return left;
            if (left.Length == 0) return right;
            // Exactly one slash is placed at the seam: a/ and /b give a/b, while an empty side
            // returns the other unchanged.
            return left.TrimEnd('/') + "/" + right.TrimStart('/');
        }

        /// <summary>
        /// The $filter part of one search condition; null (with an error) for IN from a look-up,
        /// whose values are in an OleDB table.
        /// </summary>
        private string Condition(BusinessEntitySearchCondition condition)
        {
            BaseEntityProperty field = condition.Field;
            switch (condition.Operator)
            {
                case "ISNULL":
                    return Compare(field, "eq", null);
                case "ISNOTNULL":
                    return Compare(field, "ne", null);
                case "LIKE":
                    return Like(field.Name, BaseEntityProperty.ToText(condition.Value));
                case "NOTLIKE":
                    return "not " + Like(field.Name, BaseEntityProperty.ToText(condition.Value));
                case "BETWEEN":
                    // BETWEEN is inclusive at both ends and parenthesized, so it combines safely
                    // with the other conditions joined by and.
                    return "(" + Compare(field, "ge", condition.Value) + " and " + Compare(field, "le", condition.RangeEndValue) + ")";
                case "IN":
                case "NOTIN":
                    if (condition.InValues.Count == 0)
                    {
                        Errors.Add(new Error("OData: no IN values for [" + field.Name + "]; look-up [" + condition.InLookUp + "] values are not read in an OData domain"));
                        return null;
                    }
                    // Each IN value becomes an eq test joined by or; NOTIN negates the whole
                    // group.
                    string any = "(" + string.Join(" or ", condition.InValues.Select(v => Compare(field, "eq", v))) + ")";
                    return condition.Operator == "IN" ? any : "not " + any;
                default:
                    // Any other operator is lowercased and used as the OData operator, so GT
                    // becomes gt.
                    return Compare(field, condition.Operator.ToLowerInvariant(), condition.Value);
            }
        }

        private static string Compare(BaseEntityProperty field, string op, object value)
        {
            return field.Name + " " + op + " " + Literal(value, field);
        }

        /// <summary>
        /// A pattern with % as startswith, endswith and contains of its pieces; without % as eq.
        /// </summary>
        private static string Like(string name, string pattern)
        {
            string[] pieces = pattern.Split('%');
            // Without % the pattern is an exact eq test.
            if (pieces.Length == 1) return "(" + name + " eq " + Quote(pattern) + ")";
            List<string> tests = new List<string>();
            for (int i = 0; i < pieces.Length; i++)
            {
                if (pieces[i].Length == 0) continue;
                // The first piece becomes startswith, the last becomes endswith and the middle
                // ones become contains. ab%cd%ef gives startswith(N,'ab') and contains(N,'cd') and
                // endswith(N,'ef'), while %x gives only endswith(N,'x').
                string function = i == 0 ? "startswith" : (i == pieces.Length - 1 ? "endswith" : "contains");
                tests.Add(function + "(" + name + "," + Quote(pieces[i]) + ")");
            }
            // A pattern of only % leaves no tests and becomes N ne null.
            return "(" + (tests.Count > 0 ? string.Join(" and ", tests) : name + " ne null") + ")";
        }

        private static string Literal(object value, BaseEntityProperty field)
        {
            // The value is first converted with the field's mapped data type (null without a
            // mapping); the literal form then follows the converted value's runtime type.
            object typed = BaseEntityProperty.ConvertValue(value, field != null && field.Mapping != null ? field.Mapping.DataType : null);
            switch (typed)
            {
                case null:
                    return "null";
                case bool flag:
                    return flag ? "true" : "false";
                // Guid and DateTime come before IFormattable because both are IFormattable and
                // must not fall into the number case.
                case Guid guid:
                    return guid.ToString("D");
                case DateTime date:
                    return Iso(date);
                case string text:
                    return Quote(text);
                case IFormattable number:
                    // The invariant culture keeps 1.5 as 1.5 even when the current culture writes
                    // 1,5.
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Quote(BaseEntityProperty.ToText(typed));
            }
        }

        private static string Quote(string text)
        {
            // Single quotes are doubled: O'Brien becomes 'O''Brien'.
            return "'" + text.Replace("'", "''") + "'";
        }

        private static string Iso(DateTime date)
        {
            // The round-trip format "o" keeps fractional seconds and the DateTime's kind marker.
            return date.ToString("o", CultureInfo.InvariantCulture);
        }

        private static string Body(IEnumerable<BaseEntityProperty> fields)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            foreach (BaseEntityProperty field in fields)
            {
                // DateTime values are sent as round-trip ISO text; other values are left for
                // JsonSerializer to write; a repeated name keeps its last value.
                body[field.Name] = field.Value is DateTime date ? Iso(date) : field.Value;
            }
            return JsonSerializer.Serialize(body);
        }

        private static void Fill(IBaseEntity baseEntity, JsonElement row)
        {
            foreach (BaseEntityProperty property in baseEntity.Properties)
            {
                // Properties missing from the answer keep their current values.
                if (!row.TryGetProperty(property.Name, out JsonElement value)) continue;
                switch (value.ValueKind)
                {
                    case JsonValueKind.Null:
                        property.Value = null;
                        break;
                    case JsonValueKind.String:
                        property.Value = value.GetString();
                        break;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        property.Value = value.GetBoolean();
                        break;
                    default:
                        // Numbers, objects and arrays are stored as their raw JSON text, so 12.50
                        // becomes the string "12.50".
                        property.Value = value.GetRawText();
                        break;
                }
            }
        }

        /// <summary>
        /// An answer as OData 4 gives it, or inside the "d" of older versions.
        /// </summary>
        private static JsonElement Unwrap(JsonElement result)
        {
            return result.ValueKind == JsonValueKind.Object && result.TryGetProperty("d", out JsonElement inner) ? inner : result;
        }

        private static IEnumerable<JsonElement> Rows(JsonElement result)
        {
            JsonElement answer = Unwrap(result);
            // Rows sit in "value" (OData 4) or "results" (inside "d"); an answer that is not an
            // array gives no rows.
            if (answer.ValueKind == JsonValueKind.Object && (answer.TryGetProperty("value", out JsonElement rows) || answer.TryGetProperty("results", out rows))) answer = rows;
            return answer.ValueKind == JsonValueKind.Array ? answer.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        private static int? SelectCount(JsonElement result)
        {
            JsonElement answer = Unwrap(result);
            if (answer.ValueKind != JsonValueKind.Object || !(answer.TryGetProperty("@odata.count", out JsonElement count) || answer.TryGetProperty("__count", out count))) return null;
            // The count may arrive as a string or as a number; anything unparsable gives null.
            return int.TryParse(count.ValueKind == JsonValueKind.String ? count.GetString() : count.GetRawText(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : (int?)null;
        }

        /// <summary>
        /// Sends one request and parses its JSON answer into result. A failure adds an error and
        /// gives its status (0 when nothing came back); 404 adds none when missingIsNoRecord.
        /// </summary>
        private HttpStatusCode Request(HttpMethod method, string url, IBaseEntity baseEntity, string body, bool missingIsNoRecord, out JsonElement result)
        {
            // result stays default (Undefined) whenever the answer has no body or the call fails.
            result = default;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(method, url);
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // AccessToken may send its own sign-in request; because it runs inside this try,
                // transport or JSON failures there are caught below too.
                string accessToken = AccessToken(baseEntity);
                if (!string.IsNullOrEmpty(accessToken)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = Client.Send(request))
                {
                    // The body is read before the status check so that a failure message can
                    // include the service's text.
                    string text = ReadText(response);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (!(missingIsNoRecord && response.StatusCode == HttpStatusCode.NotFound))
                        {
                            Errors.Add(new Error("OData " + method + " " + url + " failed: " + (int)response.StatusCode + " " + text));
                        }
                        // A suppressed 404 still returns NotFound, so callers that compare to OK
                        // or use Succeeded treat it as not done.
                        return response.StatusCode;
                    }
                    // Clone makes the element independent of the JsonDocument it was parsed from.
                    if (text.Trim().Length > 0) result = JsonDocument.Parse(text).RootElement.Clone();
                    return response.StatusCode;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException || e is InvalidOperationException || e is OperationCanceledException || e is UriFormatException)
            {
                Errors.Add(new Error("OData " + method + " " + url + " failed: " + e.Message));
                // 0 tells callers that no answer came back; exception types not listed here
                // propagate.
                return 0;
            }
        }

        private static string ReadText(HttpResponseMessage response)
        {
            using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The access token for the base entity's domain. One that is missing or almost expired
        /// is got anew at {BaseURL}/oauth2/token when the token names the service (BaseURL) and a
        /// client: with its refresh token when it has one, else with the client credentials.
        /// </summary>
        private string AccessToken(IBaseEntity baseEntity)
        {
            BaseEntityConfiguration stored = baseEntity.Configuration.BaseEntity;
            SilverUserAccessToken token = UserAccessTokenProvider != null ? UserAccessTokenProvider.GetUserAccessToken(stored.Domain, stored.DomainIdentifier) : null;
            // No provider or no stored token means the request goes without an Authorization
            // header.
            if (token == null) return null;
            // The token is renewed only when it is almost expired and names both a BaseURL and a
            // ClientID; otherwise the stored access token is used as it is.
            if (token.AccessTokenAlmostExpired && !string.IsNullOrEmpty(token.BaseURL) && !string.IsNullOrEmpty(token.ClientID)) SignIn(token);
            return token.AccessToken;
        }

        private void SignIn(SilverUserAccessToken token)
        {
            // NewRefreshToken, the latest one the service handed out, is preferred over the stored
            // RefreshToken.
            string refreshToken = token.NewRefreshToken ?? token.RefreshToken;
            Dictionary<string, string> form = new Dictionary<string, string> { { "client_id", token.ClientID }, { "client_secret", token.ClientSecret ?? "" } };
            // With a refresh token the grant is refresh_token; without one it is
            // client_credentials.
            form["grant_type"] = string.IsNullOrEmpty(refreshToken) ? "client_credentials" : "refresh_token";
            if (!string.IsNullOrEmpty(refreshToken)) form["refresh_token"] = refreshToken;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Join(token.BaseURL, "oauth2/token")) { Content = new FormUrlEncodedContent(form) };
            using (HttpResponseMessage response = Client.Send(request))
            {
                string text = ReadText(response);
                if (!response.IsSuccessStatusCode)
                {
                    Errors.Add(new Error("OData sign-in for [" + token.Identifier + "] failed: " + (int)response.StatusCode + " " + text));
                    // On failure the token object is left unchanged and the stored access token is
                    // still returned by AccessToken.
                    return;
                }
                JsonElement answer = JsonDocument.Parse(text).RootElement;
                // An answer without access_token sets it to null, so the request then goes without
                // a header.
                token.AccessToken = answer.TryGetProperty("access_token", out JsonElement access) ? access.GetString() : null;
                // Without a usable expires_in, the token is taken to last 600 seconds.
                int seconds = answer.TryGetProperty("expires_in", out JsonElement expires) && expires.TryGetInt32(out int n) ? n : 600;
                token.AccessTokenExpiresUtc = DateTime.UtcNow.AddSeconds(seconds);
                // The new refresh token goes into NewRefreshToken, so the next renewal uses it.
                if (answer.TryGetProperty("refresh_token", out JsonElement refresh)) token.NewRefreshToken = refresh.GetString();
            }
        }
    }
}
