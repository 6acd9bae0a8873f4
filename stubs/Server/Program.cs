// Stand-in for the Cyritor server: in-memory API and sync hub for runs and tests.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
var app = builder.Build();
var hub = app.Services.GetRequiredService<IHubContext<SyncHub>>();

var baseDir = AppContext.BaseDirectory;
var db = JsonNode.Parse(File.ReadAllText(Path.Combine(baseDir, "seed.json"))).AsObject();
JsonArray All(string name) => db[name].AsArray();
JsonObject Find(string name, string id) => All(name).OfType<JsonObject>().FirstOrDefault(o => (string)o["id"] == id);
var files = new Dictionary<string, (string Name, byte[] Bytes)>();
foreach (var revision in All("models"))
{
    var file = revision["changedFile"];
    files[(string)file["fileId"]] = ((string)file["fileName"], File.ReadAllBytes(Path.Combine(baseDir, "files", (string)file["fileName"])));
}
var sessions = new Dictionary<string, Session>();
var gate = new SemaphoreSlim(1);

string NewId() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12));
string Now() => DateTime.UtcNow.ToString("o");
Session Current(HttpContext ctx) => sessions.GetValueOrDefault(ctx.Request.Headers.Authorization.ToString().Replace("Bearer ", ""));
JsonObject Collaborator(Session s) => All("collaborators").OfType<JsonObject>().FirstOrDefault(c => (string)c["userId"] == s.UserId && (string)c["projectId"] == s.ProjectId);
Task Push(string projectId, string method, params JsonNode[] items) => hub.Clients.Group(projectId).SendAsync(method, new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
IEnumerable<JsonObject> Folders(JsonArray level) => level.OfType<JsonObject>().SelectMany(f => Folders(f["childFolders"]?.AsArray() ?? new JsonArray()).Prepend(f));
int Versions(string folderId, string name) => All("documentVersions").Count(v => (string)v["folderId"] == folderId && (string)v["name"] == name);

// Answers items of a collection after the OData-like query parameters the client sends.
IEnumerable<JsonObject> Query(IEnumerable<JsonNode> items, IQueryCollection q)
{
    var filter = q["filter"].FirstOrDefault() ?? q["$filter"].FirstOrDefault();
    var result = items.OfType<JsonObject>().Where(o => filter == null || Filter.Matches(filter, o));
    // The first word names the property and the last word picks the direction, unlike OData, which
    // sorts on each key of a comma-separated list. So for name asc,date desc only name is used,
    // and in descending order.
    var orderBy = (q["orderby"].FirstOrDefault() ?? q["$orderby"].FirstOrDefault())?.Split(' ');
    if (orderBy != null)
    {
        var comparer = Comparer<string>.Create((a, b) => Filter.Compare(a, b) ?? 0);
        result = orderBy.Last() == "desc"
            ? result.OrderByDescending(o => Filter.Text(Filter.Get(o, orderBy[0])), comparer)
            : result.OrderBy(o => Filter.Text(Filter.Get(o, orderBy[0])), comparer);
    }
    // Only the bare names skip and top are read here; the $skip and $top that OData defines are
    // ignored.
    if (int.TryParse(q["skip"].FirstOrDefault(), out var skip)) result = result.Skip(skip);
    if (int.TryParse(q["top"].FirstOrDefault(), out var top)) result = result.Take(top);
    return result.ToList();
}

// API calls run one at a time on the shared store; every one but login needs a valid bearer token.
app.Use(async (ctx, next) =>
{
    if (!ctx.Request.Path.StartsWithSegments("/api"))
    {
        await next();
        return;
    }
    await gate.WaitAsync();
    try
    {
        if (ctx.Request.Path != "/api/auth/login" && Current(ctx) == null) ctx.Response.StatusCode = 401;
        else await next();
    }
    finally { gate.Release(); }
});
app.MapHub<SyncHub>("/sync");

app.MapPost("/api/auth/login", (JsonObject body) =>
{
    var login = All("logins").FirstOrDefault(l => (string)l["username"] == (string)body["username"] && (string)l["password"] == (string)body["password"]);
    if (login == null) return Results.Unauthorized();
    var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
    sessions[token] = new Session { UserId = (string)login["userId"] };
    return Results.Json(new JsonObject { ["token"] = token });
});
app.MapPost("/api/auth/logout", (HttpContext ctx) => { sessions.Remove(ctx.Request.Headers.Authorization.ToString().Replace("Bearer ", "")); });

app.MapGet("/api/user/me", (HttpContext ctx) => Find("users", Current(ctx).UserId));

// Every seeded project keeps trialExpired = true: the client's licence check stays in force.
app.MapGet("/api/project", (HttpContext ctx) => All("projects")
    .Where(p => All("collaborators").Any(c => (string)c["userId"] == Current(ctx).UserId && (string)c["projectId"] == (string)p["id"])).ToList());
app.MapPost("/api/project/{id}/login", (HttpContext ctx, string id) => { Current(ctx).ProjectId = id; });
app.MapPost("/api/project/logout", (HttpContext ctx) => { Current(ctx).ProjectId = null; });

app.MapGet("/api/collaborator/current", (HttpContext ctx) => Collaborator(Current(ctx)));
app.MapGet("/api/collaborator", (HttpContext ctx) => All("collaborators").Where(c => (string)c["projectId"] == Current(ctx).ProjectId).ToList());
app.MapGet("/api/collaborator-permissions", (HttpContext ctx) => Find("roles", (string)Collaborator(Current(ctx))["roleId"]));

app.MapGet("/api/label", (string type, string projectId) => All("labels").OfType<JsonObject>()
    .Where(l => string.Equals((string)l["type"], type, StringComparison.OrdinalIgnoreCase) && (string)l["projectId"] == projectId).ToList());

app.MapGet("/api/model", (HttpContext ctx) => All("models").OfType<JsonObject>().Where(m => (string)m["projectId"] == Current(ctx).ProjectId).Select(m =>
{
    var file = m["changedFile"];
    file["fileUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/files/{file["fileId"]}";
    return m;
}).ToList());
app.MapGet("/files/{id}", (string id) => files.TryGetValue(id, out var f) ? Results.File(f.Bytes, "application/octet-stream", f.Name) : Results.NotFound());

app.MapGet("/api/folder", (HttpContext ctx) => Query(All("folders").Where(f => (string)f["projectId"] == Current(ctx).ProjectId), ctx.Request.Query));
app.MapGet("/api/documentVersion", (HttpContext ctx) => Query(All("documentVersions").Where(v => (string)v["projectId"] == Current(ctx).ProjectId), ctx.Request.Query));
app.MapPost("/api/document/check", (string folderId, string[] names) => new JsonObject
{
    ["allSuccess"] = true,
    ["precheckResults"] = new JsonArray(names.Select(n => (JsonNode)new JsonObject
    {
        ["fileName"] = n,
        ["success"] = true,
        ["predictedVersion"] = Versions(folderId, n) + 1,
        ["namingSchemeResults"] = new JsonArray(),
    }).ToArray()),
});
app.MapPost("/api/document", async (HttpContext ctx, string projectId, string folderId) =>
{
    var created = new List<JsonObject>();
    foreach (var part in (await ctx.Request.ReadFormAsync()).Files)
    {
        var fileId = NewId();
        using var stream = new MemoryStream();
        await part.CopyToAsync(stream);
        files[fileId] = (part.FileName, stream.ToArray());
        var version = new JsonObject
        {
            ["id"] = NewId(),
            ["projectId"] = projectId,
            ["folderId"] = folderId,
            ["name"] = part.FileName,
            ["versionNumber"] = Versions(folderId, part.FileName) + 1,
            ["fileId"] = fileId,
            ["fileType"] = Path.GetExtension(part.FileName).ToLowerInvariant() switch { ".png" or ".jpg" => 1, ".pdf" => 2, ".dwg" => 3, ".dxf" => 4, _ => 0 },
            ["creationDate"] = Now(),
        };
        All("documentVersions").Add(version);
        created.Add(version);
    }
    await Push(projectId, "DocumentVersionUpdated", created.ToArray());
    await Push(projectId, "FolderUpdated", Folders(All("folders")).First(f => (string)f["id"] == folderId));
    return created;
});
app.MapPatch("/api/documentVersion/import", async (HttpContext ctx, JsonObject body) =>
{
    var version = Find("documentVersions", (string)body["id"]);
    var file = new JsonObject
    {
        ["fileId"] = (string)version["fileId"],
        ["fileUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/files/{version["fileId"]}",
        ["fileName"] = (string)version["name"],
        ["name"] = Path.GetFileNameWithoutExtension((string)version["name"]),
        ["discipline"] = (string)body["discipline"],
        ["building"] = (string)body["building"],
        ["floor"] = (string)body["floor"],
        ["creationDate"] = Now(),
        ["versionNumber"] = (int)version["versionNumber"],
    };
    All("models").Add(new JsonObject { ["projectId"] = (string)version["projectId"], ["changedFile"] = file });
    await Push((string)version["projectId"], "ModelUpdated", file);
    return version;
});

app.MapGet("/api/issue", (HttpContext ctx) => Query(All("issues").Where(i => (string)i["projectId"] == Current(ctx).ProjectId), ctx.Request.Query));
app.MapPost("/api/issue", (HttpContext ctx, JsonObject issue) =>
{
    var session = Current(ctx);
    issue["id"] = NewId();
    issue["projectId"] = session.ProjectId;
    issue["issueNumber"] = All("issues").Count(i => (string)i["projectId"] == session.ProjectId) + 1;
    issue["creationDate"] = Now();
    issue["editDate"] = Now();
    issue["createAuthorId"] = (string)Collaborator(session)["id"];
    issue["viewpoints"] = new JsonArray();
    All("issues").Add(issue);
    return issue;
});
app.MapPut("/api/issue", (HttpContext ctx, JsonObject changes) =>
{
    var issue = Find("issues", (string)changes["id"]);
    // Viewpoints change only through issue/{id}/viewpoint.
    foreach (var (key, value) in changes.Where(p => p.Key != "viewpoints").ToList()) issue[key] = value?.DeepClone();
    issue["editDate"] = Now();
    issue["editAuthorId"] = (string)Collaborator(Current(ctx))["id"];
    return issue;
});
app.MapPost("/api/issue/{id}/viewpoint", (string id, JsonObject viewpoint) =>
{
    var issue = Find("issues", id);
    viewpoint["id"] = NewId();
    issue["viewpoints"].AsArray().Add(viewpoint);
    return viewpoint;
});

app.Run();

class Session
{
    public string UserId;
    public string ProjectId;
}

class SyncHub : Hub
{
    public Task JoinProject(string projectId) => Groups.AddToGroupAsync(Context.ConnectionId, projectId);
}

// Evaluates the filter forms the client builds (ODataHelper and the document screens) on one stored item.
class Filter
{
    private const DateTimeStyles Utc = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
    private readonly List<string> m_tokens;
    private readonly JsonObject m_item;
    private readonly Dictionary<string, JsonNode> m_vars = new();
    private int m_pos;

    private Filter(string text, JsonObject item)
    {
        m_tokens = Regex.Matches(text, @"'(?:[^']|'')*'|[(),]|[^\s(),']+").Select(m => m.Value).ToList();
        m_item = item;
    }

    public static bool Matches(string text, JsonObject item) => new Filter(text, item).Or();

    public static JsonNode Get(JsonObject o, string name) => o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    public static string Text(JsonNode node) => node switch
    {
        null => null,
        JsonValue v when v.TryGetValue(out string s) => s,
        _ => node.ToJsonString(),
    };

    /// <summary>
    /// Values are compared as numbers first, then as dates, then ordinally as text, whatever their
    /// JSON type. So '5' eq 5 holds here, while OData compares only values of compatible types.
    /// </summary>
    public static int? Compare(string a, string b)
    {
        if (a == b) return 0;
        if (a == null || b == null) return null;
        if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) return x.CompareTo(y);
        if (DateTime.TryParse(a, CultureInfo.InvariantCulture, Utc, out var d) && DateTime.TryParse(b, CultureInfo.InvariantCulture, Utc, out var e)) return d.CompareTo(e);
        return string.CompareOrdinal(a, b);
    }

    private string Next() => m_tokens[m_pos++];
    private bool Peek(string token) => m_pos < m_tokens.Count && m_tokens[m_pos] == token;

    private bool Or()
    {
        var value = And();
        while (Peek("or")) { m_pos++; value |= And(); }
        return value;
    }

    private bool And()
    {
        var value = Atom();
        while (Peek("and")) { m_pos++; value &= Atom(); }
        return value;
    }

    /// <summary>
    /// Only contains, tolower and coll/any are handled as functions; other OData functions such as
    /// startswith are not, unlike OData.
    /// </summary>
    private bool Atom()
    {
        if (Peek("("))
        {
            m_pos++;
            var inner = Or();
            m_pos++;
            return inner;
        }
        if (Peek("contains"))
        {
            m_pos += 2;
            var text = Value();
            m_pos++;
            var part = Value();
            m_pos++;
            return text != null && text.Contains(part);
        }
        if (m_tokens[m_pos].EndsWith("/any"))
        {
            // coll/any(c: body) is true when body holds for one element bound to c.
            var items = Get(m_item, Next()[..^4]) as JsonArray ?? new JsonArray();
            m_pos++;
            var name = Next().TrimEnd(':');
            var start = m_pos;
            var any = false;
            foreach (var element in items.Append(null))
            {
                m_pos = start;
                m_vars[name] = element;
                any |= Or() && element != null;
            }
            m_pos++;
            return any;
        }
        var left = Value();
        var op = Next();
        if (op == "in")
        {
            m_pos++;
            var found = false;
            do { found |= Compare(left, Value()) == 0; } while (Next() == ",");
            return found;
        }
        var c = Compare(left, Value());
        // Any operator other than eq, ne, gt, ge and lt is evaluated as le, where OData would
        // reject the query.
        return op switch { "eq" => c == 0, "ne" => c != 0, "gt" => c > 0, "ge" => c >= 0, "lt" => c < 0, _ => c <= 0 };
    }

    private string Value()
    {
        var token = Next();
        if (token.StartsWith('\'')) return token[1..^1].Replace("''", "'");
        if (token == "tolower")
        {
            m_pos++;
            var inner = Value()?.ToLowerInvariant();
            m_pos++;
            return inner;
        }
        // A literal such as -5 does not start with a digit, so it is looked up as a property name,
        // unlike OData, which reads it as a number.
        if (char.IsDigit(token[0]) || token is "true" or "false" or "null") return token == "null" ? null : token;
        return Text(m_vars.TryGetValue(token, out var bound) ? bound : Get(m_item, token));
    }
}
