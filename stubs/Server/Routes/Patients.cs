// Stands in for the back end's patient search of a provider: the patients linked to the signed-in
// provider in the seed's providerPatients, and with includeNetworkPatients also those of the other
// providers of the same practice (marked IsNetworkPatient), computed from persons and users.
// Also a patient's person and profile (own patients only), access requests for network patients,
// the medical records patients shared with the provider (Seed/patients.json: medicalRecords, one row
// a share; a grant past its ExpireDate reads as Expired) with their access requests, and the web
// host's EHR page, its PDF and the health-profile report PDF.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class Patients
{
    public static void MapPatients(this WebApplication app)
    {
        app.MapGet(Store.Api + "/provider/patients", (HttpRequest req, Store db, bool? fetchAll, bool? includeProfileImage, string keyword, string dob,
            bool? includeNetworkPatients, int? page, int? pageSize) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var rows = Search(db, caller, keyword, dob, includeNetworkPatients == true)
                .Select(p => Row(db, p.Person, p.Network, includeProfileImage ?? true)).ToList();
            return Store.Json(fetchAll == true ? Store.Page(rows, 1, Math.Max(rows.Count, 1)) : Store.Page(rows, page ?? 1, pageSize ?? 10));
        }));

        var api = app.MapGroup(Store.Api);

        api.MapGet("/persons/{personId}", (HttpRequest req, Store db, string personId) => db.Locked(() => Own(db, db.Caller(req), personId, person =>
        {
            var id = Store.Str(person["PersonId"]);
            return Store.Json(new JsonObject
            {
                // The app reads this string back as JSON for its menu.
                ["PersonUserId"] = new JsonObject { ["PersonId"] = id, ["UserId"] = Store.Str(db.Find("users", "PersonId", id)?["UserId"]), ["FullName"] = Name(person) }.ToJsonString(),
                ["FullName"] = Name(person),
                ["FormattedDOB"] = Dob(person)?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                ["FormattedGender"] = Store.Str(person["Gender"]),
                ["GenderCode"] = person["GenderCode"]?.DeepClone(),
                ["ProfileImage"] = Store.Str(person["ProfileImage"]),
                ["Email"] = Store.Str(person["Email"]),
                ["Phone"] = Phone(person)
            });
        })));

        api.MapGet("/provider/patient/{personId}", (HttpRequest req, Store db, string personId) => db.Locked(() => Own(db, db.Caller(req), personId, person => Store.Json(new JsonObject
        {
            ["FirstName"] = Store.Str(person["FirstName"]),
            ["LastName"] = Store.Str(person["LastName"]),
            ["Email"] = Store.Str(person["Email"]),
            ["DOB"] = Store.Str(person["DOB"]),
            ["Gender"] = Store.Str(person["Gender"]),
            ["GenderCode"] = person["GenderCode"]?.DeepClone(),
            ["ProfileImage"] = Store.Str(person["ProfileImage"]),
            ["Address"] = person["Address"]?.DeepClone(),
            ["Phone"] = Phone(person)
        }))));

        // A network patient only: the request waits for the patient, one pending request a provider.
        api.MapPost("/provider/patient/requestaccess", (HttpRequest req, Store db, string personId) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var found = Search(db, caller, null, null, true).Where(p => string.Equals(Store.Str(p.Person["PersonId"]), personId, StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0)
                return Results.NotFound();
            var provider = Store.Str(db.Find("providers", "PersonId", Store.Str(caller["PersonId"]))["ProviderId"]);
            string message = null;
            if (!found[0].Network)
                message = "You already have access to this patient.";
            else if (db.List("patientAccessRequests").Any(r => Store.Str(r["ProviderId"]) == provider && string.Equals(Store.Str(r["PersonId"]), personId, StringComparison.OrdinalIgnoreCase)))
                message = "An access request for this patient is already pending.";
            else
                db.List("patientAccessRequests").Add(new JsonObject { ["ProviderId"] = provider, ["PersonId"] = personId, ["Status"] = "Pending" });
            return Store.Json(new JsonObject { ["IsSuccess"] = message == null, ["Message"] = message ?? "Access request sent successfully." });
        }));

        api.MapGet("/provider/ehr/shared", (HttpRequest req, Store db, Guid? personId, int? page, int? pageSize) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var rows = Shares(db, caller).Where(s => personId == null || string.Equals(Store.Str(s["PersonId"]), personId.ToString(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(s => (long)s["EhrShareId"]).Select(Record);
            return Store.Json(Store.Page(rows, page ?? 1, pageSize ?? 50));
        }));

        api.MapGet("/provider/ehr/{ehrId:long}", (HttpRequest req, Store db, long ehrId) => db.Locked(() => Share(db, db.Caller(req), ehrId, s => Store.Json(Record(s)))));

        // Without access (none asked, denied or expired) the share becomes pending; otherwise it stays.
        api.MapPost("/provider/ehrs/{id:long}/requestaccess", (HttpRequest req, Store db, long id) => db.Locked(() => Share(db, db.Caller(req), id, s =>
        {
            if (Status(s) != 1 && Status(s) != 2)
                s["EhrShareStatusId"] = 1;
            return Store.Json(Record(s));
        })));

        // The web host: a record the holder of a web token may see, with its PDF link, and the PDF.
        foreach (var route in new[] { "/app/ehr", "/app/DownloadEhrAsPDF" })
            app.MapGet(route, (HttpRequest req, Store db, long? ehrId) => db.Locked(() => Share(db, db.UserFor("web", req.Query["webtoken"]), ehrId ?? 0, s =>
            {
                if (Status(s) != 2)
                    return Results.StatusCode(403);
                var person = db.Find("persons", "PersonId", Store.Str(s["PersonId"]));
                var title = Store.Str(s["EhrName"]) + " - " + Name(person);
                var fields = new[] { ("Patient", Name(person)), ("DOB", Dob(person)?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)), ("Type", Store.Str(s["EhrTypeName"])), ("Summary", Store.Str(s["Summary"])) };
                if (route.EndsWith("PDF"))
                    return Results.File(Labs.Pdf(new[] { title, "" }.Concat(fields.Select(f => f.Item1 + ": " + f.Item2))), "application/pdf", title + ".pdf");
                string H(string text) => WebUtility.HtmlEncode(text ?? "");
                var query = $"webtoken={WebUtility.UrlEncode(req.Query["webtoken"])}&ehrId={ehrId}";
                return Results.Content($"<!DOCTYPE html><html><head><title>{H(title)}</title></head><body><h1>{H(title)}</h1><table>"
                    + string.Concat(fields.Select(f => $"<tr><th>{H(f.Item1)}</th><td>{H(f.Item2)}</td></tr>"))
                    + $"</table><a href=\"DownloadEhrAsPDF?{H(query)}\">Download PDF</a></body></html>", "text/html");
            })));

        app.MapGet("/app/healthprofile/downloadreport", (HttpRequest req, Store db, string personId) => db.Locked(() => Own(db, db.UserFor("web", req.Query["webtoken"]), personId, person =>
        {
            var title = "Health Profile - " + Name(person);
            var lines = new List<string> { title, "", "DOB: " + Dob(person)?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), "Gender: " + Store.Str(person["Gender"]) };
            foreach (var (label, list, field) in new[] { ("Allergies", "ehrAllergies", "AllergyName"), ("Conditions", "ehrConditions", "ConditionName"),
                ("Medications", "ehrMedications", "MedicationName"), ("Immunizations", "ehrImmunizations", "ImmunizationName") })
            {
                var names = db.List(list).Where(r => string.Equals(Store.Str(r?["PersonId"]), Store.Str(person["PersonId"]), StringComparison.OrdinalIgnoreCase)).Select(r => Store.Str(r[field])).ToList();
                lines.Add(label + ": " + (names.Count > 0 ? string.Join(", ", names) : "None"));
            }
            return Results.File(Labs.Pdf(lines), "application/pdf", title + ".pdf");
        })));
    }

    /// <summary>The answer for one of the user's own patients: 401 without a user, 404 for no such person, 403 for another's.</summary>
    static IResult Own(Store db, JsonObject user, string personId, Func<JsonObject, IResult> answer)
    {
        if (user == null)
            return Results.Unauthorized();
        var person = db.Find("persons", "PersonId", personId);
        if (person == null)
            return Results.NotFound();
        return Search(db, user, null, null, false).Any(p => p.Person == person) ? answer(person) : Results.StatusCode(403);
    }

    static JsonObject Phone(JsonObject person) => new() { ["Phone1"] = Store.Str(person["Phone"]), ["PhoneExt"] = Store.Str(person["PhoneExt"]) };

    /// <summary>The user's provider's share of a record: 401 without a user, 404 when there is none.</summary>
    static IResult Share(Store db, JsonObject user, long ehrId, Func<JsonObject, IResult> answer)
    {
        if (user == null)
            return Results.Unauthorized();
        var share = Shares(db, user).FirstOrDefault(s => (long?)s["EhrId"] == ehrId);
        return share == null ? Results.NotFound() : answer(share);
    }

    static IEnumerable<JsonObject> Shares(Store db, JsonObject user)
    {
        var provider = Store.Str(db.Find("providers", "PersonId", Store.Str(user["PersonId"]))?["ProviderId"]);
        return db.List("medicalRecords").OfType<JsonObject>().Where(s => provider != null && Store.Str(s["ProviderId"]) == provider);
    }

    static DateTime? Expires(JsonObject share) => DateTime.TryParse(Store.Str(share["ExpireDate"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;

    /// <summary>The EhrShareStatus code: 1 pending, 2 granted, 3 denied, 4 expired (also a grant past its date), null never asked.</summary>
    static int? Status(JsonObject share) => (int?)share["EhrShareStatusId"] == 2 && Expires(share) < DateTime.Today ? 4 : (int?)share["EhrShareStatusId"];

    static JsonObject Record(JsonObject share) => new()
    {
        ["EhrId"] = share["EhrId"]?.DeepClone(),
        ["EhrShareId"] = share["EhrShareId"]?.DeepClone(),
        ["EhrShareStatusId"] = Status(share),
        ["HasAccess"] = Status(share) == 2,
        ["EhrName"] = Store.Str(share["EhrName"]),
        ["EhrTypeName"] = Store.Str(share["EhrTypeName"]),
        ["EhrExpireDateText"] = Expires(share) is DateTime d ? "Expires: " + d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : "No expiry date"
    };

    // Ordered by last and first name, then id, so the pages of one query never repeat or skip a patient.
    public static IEnumerable<(JsonObject Person, bool Network)> Search(Store db, JsonObject caller, string keyword, string dob, bool network)
    {
        var provider = db.Find("providers", "PersonId", Store.Str(caller["PersonId"]));
        if (provider == null)
            return [];
        var practice = Store.Str(provider["PracticeId"]);
        var colleagues = db.List("providers").OfType<JsonObject>()
            .Where(p => practice != null && Store.Str(p["PracticeId"]) == practice).Select(p => Store.Str(p["ProviderId"])).ToHashSet();
        var links = db.List("providerPatients").OfType<JsonObject>().ToList();
        var own = links.Where(l => Store.Str(l["ProviderId"]) == Store.Str(provider["ProviderId"])).Select(l => Store.Str(l["PersonId"])).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var others = network ? links.Where(l => colleagues.Contains(Store.Str(l["ProviderId"]))).Select(l => Store.Str(l["PersonId"])).ToHashSet(StringComparer.OrdinalIgnoreCase) : [];
        DateTime? born = DateTime.TryParseExact(dob, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        return db.List("persons").OfType<JsonObject>()
            .Where(p => own.Contains(Store.Str(p["PersonId"])) || others.Contains(Store.Str(p["PersonId"])))
            .Where(p => string.IsNullOrWhiteSpace(keyword) || Name(p).Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(p => string.IsNullOrWhiteSpace(dob) || (born.HasValue && Dob(p) == born))
            .OrderBy(p => Store.Str(p["LastName"]), StringComparer.OrdinalIgnoreCase).ThenBy(p => Store.Str(p["FirstName"]), StringComparer.OrdinalIgnoreCase)
            .ThenBy(p => Store.Str(p["PersonId"]))
            .Select(p => (p, !own.Contains(Store.Str(p["PersonId"]))));
    }

    static string Name(JsonObject person) => Store.Str(person["FirstName"]) + " " + Store.Str(person["LastName"]);

    static DateTime? Dob(JsonObject person) => DateTime.TryParse(Store.Str(person["DOB"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;

    static JsonObject Row(Store db, JsonObject person, bool network, bool image) => new()
    {
        ["PersonId"] = Store.Str(person["PersonId"]),
        ["UserId"] = Store.Str(db.Find("users", "PersonId", Store.Str(person["PersonId"]))?["UserId"]),
        ["FirstName"] = Store.Str(person["FirstName"]),
        ["LastName"] = Store.Str(person["LastName"]),
        ["FullName"] = Name(person),
        ["DobText"] = Dob(person)?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
        ["GenderText"] = Store.Str(person["Gender"]),
        ["GenderCode"] = person["GenderCode"]?.DeepClone(),
        ["IsNetworkPatient"] = network,
        ["ProfileImage"] = image ? Store.Str(person["ProfileImage"]) : null
    };
}
