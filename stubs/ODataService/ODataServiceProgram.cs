// Stand-in for an outside OData service and its sign-in, for the OData business object
// (Silver.BusinessEntities.SilverODataBusinessObject). It keeps the configured entity sets in
// memory and answers the requests that business object sends; its sign-in part is a plain
// stand-in that issues opaque tokens. Not a real OData implementation.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ODataService
{
    public class ODataServiceSettings
    {
        /// <summary>
        /// The path entity sets are under; a set is the last segment of the rest of the path, so
        /// a resource path such as "crm/" before it is allowed.
        /// </summary>
        public string RootPath { get; set; } = "/api/v1/";

        /// <summary>
        /// Entity requests without a valid Bearer access token are answered 401.
        /// </summary>
        public bool RequireToken { get; set; }

        public int TokenLifetimeSeconds { get; set; } = 600;

        public List<EntitySetSettings> EntitySets { get; set; } = new List<EntitySetSettings>();

        public List<ClientSettings> Clients { get; set; } = new List<ClientSettings>();
    }

    public class EntitySetSettings
    {
        public string Name { get; set; }

        public string Key { get; set; } = "ID";
    }

    public class ClientSettings
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }

    public static class ODataServiceProgram
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The service, not started; settings null reads them from the "ODataService" section
        /// (appsettings.json next to the program, or --ODataService:... arguments).
        /// </summary>
        public static WebApplication Build(string[] args, ODataServiceSettings settings = null)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            settings = settings ?? builder.Configuration.GetSection("ODataService").Get<ODataServiceSettings>() ?? new ODataServiceSettings();
            WebApplication app = builder.Build();
            ODataStore store = new ODataStore(settings);
            app.MapPost("/oauth2/token", store.Token);
            app.Map("/{**path}", (Func<HttpContext, Task<IResult>>)store.Handle);
            return app;
        }
    }

    /// <summary>
    /// The entity sets (rows are JSON objects) and the tokens issued.
    /// </summary>
    internal class ODataStore
    {
        private readonly ODataServiceSettings settings;
        private readonly Dictionary<string, List<JsonObject>> sets = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();

        public ODataStore(ODataServiceSettings settings)
        {
            this.settings = settings;
            foreach (EntitySetSettings set in settings.EntitySets) sets[set.Name] = new List<JsonObject>();
        }

        /// <summary>
        /// grant_type client_credentials, or refresh_token (the refresh token is replaced by a
        /// new one); both need the client's id and secret.
        /// </summary>
        public async Task<IResult> Token(HttpRequest request)
        {
            IFormCollection form = await request.ReadFormAsync();
            string clientId = form["client_id"];
            ClientSettings client = settings.Clients.Find(c => c.ClientId == clientId && c.ClientSecret == form["client_secret"]);
            // The client is read only from the client_id and client_secret form fields; an HTTP
            // Basic Authorization header, which OAuth 2.0 token endpoints must support for client
            // passwords, is ignored here, so such a request gets invalid_client.
            if (client == null) return Results.Json(new { error = "invalid_client" }, statusCode: 401);
            lock (this)
            {
                if (form["grant_type"] == "refresh_token")
                {
                    string refreshToken = form["refresh_token"];
                    if (refreshToken == null || !refreshTokens.TryGetValue(refreshToken, out string owner) || owner != clientId) return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                    refreshTokens.Remove(refreshToken);
                }
                else if (form["grant_type"] != "client_credentials")
                {
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                }
                string accessToken = Guid.NewGuid().ToString("N");
                string newRefreshToken = Guid.NewGuid().ToString("N");
                accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(settings.TokenLifetimeSeconds);
                refreshTokens[newRefreshToken] = clientId;
                return Results.Json(new { access_token = accessToken, token_type = "bearer", expires_in = settings.TokenLifetimeSeconds, refresh_token = newRefreshToken });
            }
        }

        /// <summary>
        /// {RootPath}[...]/{set} and {RootPath}[...]/{set}({key}): GET one or a list ($filter,
        /// $orderby, $skip, $top, $count=true, $select), POST, PATCH, DELETE.
        /// </summary>
        public async Task<IResult> Handle(HttpContext context)
        {
            HttpRequest request = context.Request;
            string root = "/" + settings.RootPath.Trim('/') + "/";
            string path = Uri.UnescapeDataString(request.Path.Value ?? "");
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return Error(404, "No such resource");
            if (settings.RequireToken && !Authorized(request)) return Error(401, "A valid Bearer access token is required");

            // Only the last path segment is read, so a navigation path such as Orders(1)/Lines is
            // handled as the entity set Lines, not as the lines of one order as in OData.
            string segment = path.TrimEnd('/').Split('/').Last();
            int open = segment.IndexOf('(');
            string setName = open < 0 ? segment : segment.Substring(0, open);
            string key = open < 0 ? null : KeyText(segment.Substring(open + 1).TrimEnd(')'));
            if (!sets.TryGetValue(setName, out List<JsonObject> rows)) return Error(404, "No entity set " + setName);
            EntitySetSettings set = settings.EntitySets.Find(s => string.Equals(s.Name, setName, StringComparison.OrdinalIgnoreCase));
            string text = await new StreamReader(request.Body).ReadToEndAsync();
            JsonObject body;
            try
            {
                body = text.Trim().Length > 0 ? JsonNode.Parse(text) as JsonObject : null;
            }
            catch (JsonException)
            {
                return Error(400, "The body is no JSON");
            }

            lock (rows)
            {
                JsonObject row = key == null ? null : rows.Find(r => Matches(r[set.Key], key));
                switch (request.Method)
                {
                    case "GET":
                        if (key == null)
                        {
                            try
                            {
                                // The list answer carries only value and, when asked,
                                // @odata.count; unlike an OData service it has no @odata.context
                                // and never pages with @odata.nextLink, so every match left after
                                // $skip and $top comes back at once.
                                return Results.Json(Query(rows, request.Query));
                            }
                            catch (FormatException e)
                            {
                                return Error(400, e.Message);
                            }
                        }
                        return row != null ? Results.Json(row) : Error(404, "No record " + key);
                    case "POST":
                        if (key != null || body == null) return Error(400, "POST a JSON object to the entity set");
                        if (body[set.Key] == null) body[set.Key] = Guid.NewGuid().ToString();
                        if (rows.Exists(r => Matches(r[set.Key], ODataFilter.Text(body[set.Key])))) return Error(409, "Key exists");
                        rows.Add(body);
                        return Results.Json(body, statusCode: 201);
                    case "PATCH":
                        if (row == null) return Error(404, "No record " + key);
                        if (body == null) return Error(400, "Send a JSON object");
                        foreach (KeyValuePair<string, JsonNode> field in body.ToList().Where(p => p.Key != set.Key)) row[field.Key] = field.Value?.DeepClone();
                        return Results.NoContent();
                    case "DELETE":
                        if (row == null) return Error(404, "No record " + key);
                        rows.Remove(row);
                        return Results.NoContent();
                }
            }
            // PUT and every other method fall through to 405, while OData also defines PUT for
            // replacing an entity.
            return Error(405, "Method not allowed");
        }

        private bool Authorized(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return false;
            lock (this)
            {
                return accessTokens.TryGetValue(header.Substring(7).Trim(), out DateTime expires) && expires > DateTime.UtcNow;
            }
        }

        private static JsonObject Query(List<JsonObject> rows, IQueryCollection query)
        {
            IEnumerable<JsonObject> found = rows;
            if (!string.IsNullOrEmpty(query["$filter"])) found = found.Where(ODataFilter.Parse(query["$filter"]));
            IOrderedEnumerable<JsonObject> ordered = null;
            IComparer<JsonNode> comparer = Comparer<JsonNode>.Create(ODataFilter.Compare);
            foreach (string order in ((string)query["$orderby"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] parts = order.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool descending = parts.Length > 1 && parts[1] == "desc";
                Func<JsonObject, JsonNode> field = r => r[parts[0]];
                if (ordered == null) ordered = descending ? found.OrderByDescending(field, comparer) : found.OrderBy(field, comparer);
                else ordered = descending ? ordered.ThenByDescending(field, comparer) : ordered.ThenBy(field, comparer);
            }
            if (ordered != null) found = ordered;
            List<JsonObject> matched = found.ToList();
            // A $skip or $top that is not an integer is silently ignored, and a negative $top
            // gives an empty page, where OData requires a non-negative integer for both.
            IEnumerable<JsonObject> page = matched.Skip(int.TryParse(query["$skip"], out int skip) ? skip : 0);
            if (int.TryParse(query["$top"], out int top)) page = page.Take(top);
            string[] select = ((string)query["$select"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            JsonArray value = new JsonArray(page.Select(r => (JsonNode)Select(r, select)).ToArray());
            JsonObject answer = new JsonObject();
            if (query["$count"] == "true") answer["@odata.count"] = matched.Count;
            answer["value"] = value;
            return answer;
        }

        private static JsonObject Select(JsonObject row, string[] select)
        {
            JsonObject copy = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> field in row.Where(p => select.Length == 0 || select.Contains(p.Key))) copy[field.Key] = field.Value?.DeepClone();
            return copy;
        }

        /// <summary>
        /// A key as 'text' (with '' for ') or bare.
        /// </summary>
        private static string KeyText(string literal)
        {
            return literal.Length > 1 && literal.StartsWith("'") && literal.EndsWith("'") ? literal.Substring(1, literal.Length - 2).Replace("''", "'") : literal;
        }

        private static bool Matches(JsonNode value, string key)
        {
            return string.Equals(ODataFilter.Text(value), key, StringComparison.OrdinalIgnoreCase);
        }

        private static IResult Error(int status, string message)
        {
            return Results.Json(new { error = new { code = status.ToString(), message } }, statusCode: status);
        }
    }
}
