// Stands in for the back end's lab results: the order types, a provider's pending and reviewed lab
// results (filtered, paged, newest first), review and open, and the web host's lab report page with
// its PDF download, computed from Seed/labs.json and the core seed's persons and providers.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class Labs
{
    public static void MapLabs(this WebApplication app)
    {
        var api = app.MapGroup(Store.Api);

        api.MapGet("/master/orderstypes", (HttpRequest req, Store db) => db.Locked(() =>
            db.Caller(req) == null ? Results.Unauthorized() : Store.Json(db.List("ordersTypes").DeepClone())));

        // groupId 2 is the reviewed group, any other the pending one; inpatientStatus 1 inpatient,
        // 2 outpatient, 0 both.
        api.MapGet("/provider/labresults", (HttpRequest req, Store db, int? groupId, Guid? personId, int? ordersTypeId, string keyword,
            int? page, int? pageSize, int? inpatientStatus) => db.Locked(() =>
        {
            var user = db.Caller(req);
            if (user == null)
                return Results.Unauthorized();
            var rows = Mine(db, user)
                .Where(l => ((bool?)l["IsReviewed"] ?? false) == (groupId == 2))
                .Where(l => personId == null || string.Equals(Store.Str(l["PersonId"]), personId.ToString(), StringComparison.OrdinalIgnoreCase))
                .Where(l => ordersTypeId == null || (int?)l["OrdersTypeId"] == ordersTypeId)
                .Where(l => (inpatientStatus ?? 0) == 0 || (int?)l["InpatientStatus"] == inpatientStatus)
                .Select(l => Row(db, l))
                .Where(r => string.IsNullOrWhiteSpace(keyword) || Store.Str(r["PatientName"]).Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => Store.Str(r["ObrDate"]), StringComparer.Ordinal).ThenByDescending(r => (long)r["EhrLabId"]);
            return Store.Json(Store.Page(rows, page ?? 1, pageSize ?? 50));
        }));

        api.MapGet("/provider/labresult/{id}", (HttpRequest req, Store db, long id) => db.Locked(() =>
        {
            var user = db.Caller(req);
            if (user == null)
                return Results.Unauthorized();
            var lab = Mine(db, user).FirstOrDefault(l => (long?)l["EhrLabId"] == id);
            return lab == null ? Results.NotFound() : Store.Json(Row(db, lab));
        }));

        foreach (var (action, reviewed) in new[] { ("review", true), ("open", false) })
            api.MapPut("/provider/labresult/{id}/" + action, (HttpRequest req, Store db, long id) => db.Locked(() =>
            {
                var user = db.Caller(req);
                if (user == null)
                    return Results.Unauthorized();
                var lab = Mine(db, user).FirstOrDefault(l => (long?)l["EhrLabId"] == id);
                if (lab == null)
                    return Results.NotFound();
                if (((bool?)lab["IsReviewed"] ?? false) == reviewed)
                    return Store.Json(new JsonObject { ["IsSuccess"] = false, ["Message"] = "The lab result is already " + (reviewed ? "reviewed." : "open.") });
                lab["IsReviewed"] = reviewed;
                return Store.Json(new JsonObject { ["IsSuccess"] = true, ["Message"] = reviewed ? "The lab result is marked as reviewed." : "The lab result is open again." });
            }));

        // The web host: the report of one result for the holder of a web token, and its PDF.
        foreach (var route in new[] { "/app/labs", "/app/DownloadReport" })
            app.MapGet(route, (HttpRequest req, Store db) => db.Locked(() =>
            {
                var user = db.UserFor("web", req.Query["webtoken"]);
                if (user == null)
                    return Results.Unauthorized();
                var lab = Mine(db, user).FirstOrDefault(l => Store.Str(l["EhrLabId"]) == req.Query["ehrlabid"]);
                if (lab == null)
                    return Results.NotFound();
                var row = Row(db, lab);
                var title = Store.Str(row["TestName"]) + " - " + Store.Str(row["PatientName"]);
                var fields = new[] { ("Patient", "PatientName"), ("DOB", "PatientDobText"), ("Gender", "PatientGender"), ("Test", "TestName"), ("Type", "OrdersTypeName"),
                    ("Date of Service", "ObrDateText"), ("Facility", "FacilityName"), ("Doctor", "DoctorNameText"), ("Status", "StatusName") }
                    .Select(f => (f.Item1, Store.Str(row[f.Item2]))).ToList();
                var values = (lab["Values"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                    .Select(v => new[] { "Name", "Value", "Unit", "Range" }.Select(k => Store.Str(v[k]) ?? "").ToArray()).ToList();
                if (route.EndsWith("DownloadReport"))
                    return Results.File(Pdf(new[] { title, "" }.Concat(fields.Select(f => f.Item1 + ": " + f.Item2)).Concat(values.Select(v => string.Join("  ", v)))),
                        "application/pdf", title + ".pdf");
                string H(string s) => WebUtility.HtmlEncode(s ?? "");
                var html = new StringBuilder($"<!DOCTYPE html><html><head><title>{H(title)}</title></head><body><h1>{H(title)}</h1><table>");
                foreach (var (key, value) in fields)
                    html.Append($"<tr><th>{H(key)}</th><td>{H(value)}</td></tr>");
                html.Append("</table><table><tr><th>Test</th><th>Result</th><th>Unit</th><th>Range</th></tr>");
                foreach (var v in values)
                    html.Append("<tr>" + string.Concat(v.Select(c => $"<td>{H(c)}</td>")) + "</tr>");
                var query = $"webtoken={WebUtility.UrlEncode(req.Query["webtoken"])}&ehrlabid={Store.Str(lab["EhrLabId"])}";
                return Results.Content(html.Append($"</table><a href=\"DownloadReport?{H(query)}\">Download Report</a></body></html>").ToString(), "text/html");
            }));
    }

    /// <summary>The results ordered by the caller's provider.</summary>
    static IEnumerable<JsonObject> Mine(Store db, JsonObject user)
    {
        var provider = Store.Str(db.Find("providers", "PersonId", Store.Str(user["PersonId"]))?["ProviderId"]);
        return db.List("labResults").OfType<JsonObject>().Where(l => provider != null && Store.Str(l["ProviderId"]) == provider);
    }

    /// <summary>A result as the app reads it, both as a list row and as the result itself.</summary>
    static JsonObject Row(Store db, JsonObject lab)
    {
        var person = db.Find("persons", "PersonId", Store.Str(lab["PersonId"]));
        var type = Store.Str(db.Find("ordersTypes", "OrdersTypeId", Store.Str(lab["OrdersTypeId"]))?["OrdersTypeName"]);
        string Date(JsonNode node) => DateTime.TryParse(Store.Str(node), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : null;
        return new JsonObject
        {
            ["EhrLabId"] = lab["EhrLabId"]?.DeepClone(),
            ["EhrId"] = lab["EhrId"]?.DeepClone(),
            ["IsReviewed"] = (bool?)lab["IsReviewed"] ?? false,
            ["PatientName"] = Store.Str(person?["FirstName"]) + " " + Store.Str(person?["LastName"]),
            ["PatientDob"] = Store.Str(person?["DOB"]),
            ["PatientDobText"] = Date(person?["DOB"]),
            ["PatientGender"] = Store.Str(person?["Gender"]),
            ["StatusName"] = Store.Str(lab["StatusName"]),
            ["TestName"] = Store.Str(lab["TestName"]),
            ["LabTypeId"] = lab["OrdersTypeId"]?.DeepClone(),
            ["OrdersTypeName"] = type,
            ["OrderTypeName"] = type,
            ["LabTypeName"] = type,
            ["OrderDateTime"] = Store.Str(lab["OrderDateTime"]),
            ["ObrDate"] = Store.Str(lab["ObrDate"]),
            ["ObrDateText"] = Date(lab["ObrDate"]),
            ["FacilityName"] = Store.Str(lab["FacilityName"]),
            ["DoctorNameText"] = Store.Str(db.Find("providers", "ProviderId", Store.Str(lab["ProviderId"]))?["ProviderName"])
        };
    }

    /// <summary>A one-page PDF with the lines in Helvetica.</summary>
    public static byte[] Pdf(IEnumerable<string> lines)
    {
        var text = string.Concat(lines.Select(l => "(" + string.Concat((l ?? "").Select(c => c > 126 ? "?" : c == '(' || c == ')' || c == '\\' ? "\\" + c : c.ToString())) + ") Tj T* "));
        var content = "BT /F1 11 Tf 50 750 Td 15 TL " + text + "ET";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
