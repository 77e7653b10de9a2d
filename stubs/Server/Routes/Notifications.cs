// Stands in for the back end's notifications of the signed-in user and the provider's home summary,
// kept in the seed's "notifications" (Seed/notifications.json): {NotificationId, UserId,
// Notification1 (the text), DataColumn (the linked item: EhrLabId, EhrId, EhrFileId, MessageId or a
// call; sent as JSON text), CreatedAt, ReadFlag}. Lists are newest first; reading one sets its
// ReadFlag. The summary counts unread notifications and messages and pending lab results.
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class Notifications
{
    public static void MapNotifications(this WebApplication app)
    {
        var api = app.MapGroup(Store.Api);

        api.MapGet("/notifications", (HttpRequest req, Store db, int? page, int? pageSize) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var rows = Mine(db, caller).OrderByDescending(n => Store.Str(n["CreatedAt"]), StringComparer.Ordinal)
                .ThenByDescending(n => (long)n["NotificationId"]).Select(n => (JsonNode)Row(n));
            return Store.Json(Store.Page(rows, page ?? 1, pageSize ?? 50));
        }));

        api.MapGet("/notifications/getunreadnotificationcount", (HttpRequest req, Store db) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            return caller == null ? Results.Unauthorized() : Store.Json(new JsonObject { ["UnreadNotifications"] = Unread(db, caller) });
        }));

        api.MapPut("/notification/{id:long}/read", (HttpRequest req, Store db, long id) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var notification = Mine(db, caller).FirstOrDefault(n => (long)n["NotificationId"] == id);
            if (notification == null)
                return Results.NotFound();
            notification["ReadFlag"] = true;
            return Store.Json(Row(notification));
        }));

        api.MapGet("/provider/homesummary", (HttpRequest req, Store db) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var me = Store.Str(caller["UserId"]);
            var provider = Store.Str(db.Find("providers", "PersonId", Store.Str(caller["PersonId"]))?["ProviderId"]);
            bool Has(JsonNode list) => list is JsonArray a && a.Any(u => string.Equals(Store.Str(u), me, StringComparison.OrdinalIgnoreCase));
            return Store.Json(new JsonObject
            {
                ["TotalUnreadNotifications"] = Unread(db, caller),
                // As the unread message count: to the caller, neither archived nor read by them.
                ["TotalUnreadMessages"] = db.List("messages").OfType<JsonObject>().Count(m => Has(m["ToUserIds"]) && !Has(m["ArchivedBy"]) && !Has(m["ReadBy"])),
                ["TotalPendingLabResults"] = db.List("labResults").OfType<JsonObject>()
                    .Count(l => provider != null && Store.Str(l["ProviderId"]) == provider && !((bool?)l["IsReviewed"] ?? false))
            });
        }));
    }

    static IEnumerable<JsonObject> Mine(Store db, JsonObject caller) =>
        db.List("notifications").OfType<JsonObject>().Where(n => string.Equals(Store.Str(n["UserId"]), Store.Str(caller["UserId"]), StringComparison.OrdinalIgnoreCase));

    static int Unread(Store db, JsonObject caller) => Mine(db, caller).Count(n => !((bool?)n["ReadFlag"] ?? false));

    static JsonObject Row(JsonObject n) => new()
    {
        ["NotificationId"] = n["NotificationId"]?.DeepClone(),
        ["ReadFlag"] = (bool?)n["ReadFlag"] ?? false,
        ["DataColumn"] = n["DataColumn"]?.ToJsonString(),
        ["CreatedAt"] = n["CreatedAt"]?.DeepClone(),
        ["Notification1"] = n["Notification1"]?.DeepClone()
    };
}
