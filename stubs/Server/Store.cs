// Stands in for the back end's database: all data in memory, seeded at start from every
// Seed/*.json beside the program.
//
// How a slice uses and extends it:
// - Data holds the seed files merged by top-level key (files in name order): a key that holds an
//   array in several files gets the rows of all of them, any other key is taken from the last file.
//   Bring a slice's data as Seed/<slice>.json with its own keys (e.g. "labResults"), or add rows to
//   a core list (e.g. more "persons"). Core keys (Seed/core.json): users, persons, practices,
//   providers, providerPatients, states, specialtyTypes, verificationTypes, videos, pages.
// - db.List("name") is the live JsonArray of a key (created empty when missing); change rows in
//   place. Property names are matched case-insensitively (Store.Options), values as written.
// - Every read and change runs under db.Sync, and an answer is serialized inside that lock: wrap a
//   handler's body in db.Locked(() => ...). Read the request body first: Store.Body(request).
// - db.Find(list, key, value) finds one row; Store.Str(node) reads any JSON value as text.
// - Tokens: db.Issue(kind, userId) hands out a token and db.UserFor(kind, token) maps it back to the
//   row in "users". Kinds: "access" (the Authorization: Bearer header, db.Caller(request); null means
//   answer 401), "refresh", "web" (the web pages' ?webtoken=), "emr" (the SignalR hub's accesstoken).
// - Answers: Store.Json(node, status), Store.Page(rows, page, pageSize) for
//   {TotalNumberOfRecords, Results}, Store.Error(error, description) and Store.ModelErrors(...) for
//   the app's Error shape; Store.Mail(to, text) prints "mail to <to>: <text>" in place of an e-mail.
// - A slice's own helpers go in its own file as `public partial class Store`.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Sydavex.Server;

public partial class Store
{
    public const string Api = "/api/v2.2";
    public static readonly JsonNodeOptions Options = new() { PropertyNameCaseInsensitive = true };
    public readonly object Sync = new();
    public readonly JsonObject Data = new(Options);
    readonly Dictionary<string, (string Kind, string UserId)> tokens = new();

    public static Store Load(string folder)
    {
        var db = new Store();
        foreach (var file in Directory.GetFiles(folder, "*.json").Order(StringComparer.Ordinal))
            foreach (var (key, value) in JsonNode.Parse(File.ReadAllText(file), Options).AsObject())
                if (db.Data[key] is JsonArray rows && value is JsonArray more)
                    foreach (var row in more) rows.Add(row?.DeepClone());
                else
                    db.Data[key] = value?.DeepClone();
        return db;
    }

    public IResult Locked(Func<IResult> handler)
    {
        lock (Sync) return handler();
    }

    public JsonArray List(string name) => (Data[name] ??= new JsonArray()).AsArray();

    public JsonObject Find(string list, string key, string value) => value == null ? null :
        List(list).OfType<JsonObject>().FirstOrDefault(r => string.Equals(Str(r[key]), value, StringComparison.OrdinalIgnoreCase));

    public static string Str(JsonNode node) =>
        node is JsonValue v && v.TryGetValue(out string s) ? s : node?.ToJsonString();

    public static async Task<JsonObject> Body(HttpRequest request)
    {
        try
        {
            return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync(), Options) as JsonObject ?? new JsonObject(Options);
        }
        catch (System.Text.Json.JsonException)
        {
            return new JsonObject(Options);
        }
    }

    public string Issue(string kind, string userId)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        tokens[token] = (kind, userId);
        return token;
    }

    public JsonObject UserFor(string kind, string token) =>
        token != null && tokens.TryGetValue(token, out var t) && t.Kind == kind ? Find("users", "UserId", t.UserId) : null;

    public JsonObject Caller(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? UserFor("access", header[7..].Trim()) : null;
    }

    public static JsonObject Page(IEnumerable<JsonNode> rows, int page, int pageSize)
    {
        var all = rows.ToList();
        return new JsonObject
        {
            ["TotalNumberOfRecords"] = all.Count,
            ["Results"] = new JsonArray(all.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize).Select(r => r?.DeepClone()).ToArray())
        };
    }

    public static IResult Json(JsonNode node, int status = 200) =>
        Results.Content(node?.ToJsonString() ?? "null", "application/json", null, status);

    public static IResult Error(string error, string description, int status = 400) =>
        Json(new JsonObject { ["error"] = error, ["error_description"] = description }, status);

    public static IResult ModelErrors(IEnumerable<(string Key, string Value)> errors) =>
        Json(new JsonObject
        {
            ["error"] = "invalid_request",
            ["error_description"] = "The request is invalid.",
            ["modelErrors"] = new JsonArray(errors.Select(e => (JsonNode)new JsonObject { ["Key"] = e.Key, ["Value"] = e.Value }).ToArray())
        }, 400);

    public static void Mail(string to, string text) => Console.WriteLine($"mail to {to}: {text}");
}
