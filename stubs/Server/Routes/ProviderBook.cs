// Stands in for the back end's provider book: the provider directory, a patient's provider team and
// the web host's provider page, computed from the seed's providers, practices and specialties.
using System.Net;
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class ProviderBook
{
    /// <summary>
    /// Registers the directory and team routes under the API group and the provider page on the web
    /// host; each handler reads the store inside Locked.
    /// </summary>
    public static void MapProviderBook(this WebApplication app)
    {
        var api = app.MapGroup(Store.Api + "/providerteam/providerbook");

        // Uses Book with a filter that keeps every provider. Page and pageSize default to 1 and
        // 50, so page 2 returns rows 51 to 100 of the sorted matches, while TotalNumberOfRecords
        // counts all of them.
        api.MapGet("", (HttpRequest req, Store db, string keyword, int? page, int? pageSize) => db.Locked(() =>
            db.Caller(req) == null ? Results.Unauthorized() : Store.Json(Store.Page(Book(db, keyword, p => true), page ?? 1, pageSize ?? 50))));

        // The patient's team: the providers linked to that person in providerPatients.
        api.MapGet("/bypatient/{personId}", (HttpRequest req, Store db, string personId, string keyword, int? page, int? pageSize) => db.Locked(() =>
        {
            if (db.Caller(req) == null)
                return Results.Unauthorized();
            // Collects, as text, the provider ids linked to a PersonId that matches
            // case-insensitively. A person with no links gives an empty set, and so an empty page
            // with a total of zero.
            var team = db.List("providerPatients").Where(l => string.Equals(Store.Str(l?["PersonId"]), personId, StringComparison.OrdinalIgnoreCase))
                .Select(l => Store.Str(l["ProviderId"])).ToHashSet();
            return Store.Json(Store.Page(Book(db, keyword, p => team.Contains(Store.Str(p["ProviderId"]))), page ?? 1, pageSize ?? 50));
        }));

        app.MapGet("/App/ProviderDetails", (HttpRequest req, Store db) => db.Locked(() =>
        {
            // The page is authorized by a "web" token in the query, not the Bearer header; an
            // access token here maps to no user and gives 401.
            if (db.UserFor("web", req.Query["webtoken"]) == null)
                return Results.Unauthorized();
            // With no ?id= the value is null, Find returns null, and the request ends as 404.
            var provider = db.Find("providers", "ProviderId", req.Query["id"].FirstOrDefault());
            if (provider == null)
                return Results.NotFound();
            // Reuses the directory row so the page matches the API; phone and city come from the
            // person row, which may be absent and then shows empty.
            var row = Row(db, provider);
            var person = db.Find("persons", "PersonId", Store.Str(provider["PersonId"]));
            // Encodes each value as HTML and turns null into an empty string.
            string H(JsonNode node) => WebUtility.HtmlEncode(Store.Str(node) ?? "");
            return Results.Content($"<!DOCTYPE html><html><head><title>{H(row["ProviderFullName"])}</title></head><body><h1>{H(row["ProviderFullName"])}</h1>"
                + $"<p>{H(row["Specialty"])}</p><p>{H(row["PracticeName"])}</p><p>{H(row["Email"])}</p><p>{H(person?["Phone"])}</p>"
                + $"<p>{H(person?["Address"]?["City"])}, {H(person?["Address"]?["State"])}</p></body></html>", "text/html");
        }));
    }

    // Ordered by name, then id, so the pages of one query never repeat or skip a provider.
    static IEnumerable<JsonNode> Book(Store db, string keyword, Func<JsonObject, bool> where) =>
        db.List("providers").OfType<JsonObject>().Where(where).Select(p => Row(db, p))
            .Where(r => string.IsNullOrWhiteSpace(keyword) || (Store.Str(r["ProviderFullName"]) ?? "").Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(r => Store.Str(r["ProviderFullName"]), StringComparer.OrdinalIgnoreCase).ThenBy(r => (long)r["ProviderId"]);

    /// <summary>
    /// Joins users, practices and specialtyTypes by PersonId, PracticeId and SpecialtyId; an
    /// unmatched lookup leaves that field null.
    /// </summary>
    static JsonObject Row(Store db, JsonObject provider) => new()
    {
        ["ProviderId"] = provider["ProviderId"]?.DeepClone(),
        ["Email"] = Store.Str(db.Find("users", "PersonId", Store.Str(provider["PersonId"]))?["Email"]),
        ["ProviderFullName"] = Store.Str(provider["ProviderName"]),
        ["PracticeName"] = Store.Str(db.Find("practices", "PracticeId", Store.Str(provider["PracticeId"]))?["PracticeName"]),
        ["Specialty"] = Store.Str(db.Find("specialtyTypes", "SpecialtyId", Store.Str(provider["SpecialtyId"]))?["SpecialtyName"])
    };
}
