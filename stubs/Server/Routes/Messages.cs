// Stands in for the back end's messages between providers and patients: the inbox, sent and archive
// boxes of the signed-in user, a conversation (reading it marks its messages to the reader read),
// archive/unarchive (per user), sending and replying, and the unread count, kept in the seed's
// "messages" (Seed/messages.json): {MessageId, ConversationId, FromUserId, ToUserIds, Subject, Body,
// SentDate, ReadBy, ArchivedBy}.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class Messages
{
    public static void MapMessages(this WebApplication app)
    {
        var api = app.MapGroup(Store.Api);

        api.MapGet("/messages/{box}", (HttpRequest req, Store db, string box, int? page, int? pageSize, bool? fetchAll) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var me = Store.Str(caller["UserId"]);
            Func<JsonObject, bool> inBox = box switch
            {
                "inbox" => m => To(m, me) && !Has(m["ArchivedBy"], me),
                "sent" => m => From(m) == me && !Has(m["ArchivedBy"], me),
                "archive" => m => (To(m, me) || From(m) == me) && Has(m["ArchivedBy"], me),
                _ => null
            };
            if (inBox == null)
                return Results.NotFound();
            // Newest first, then by id, so the pages of one box never repeat or skip a message.
            var rows = db.List("messages").OfType<JsonObject>().Where(inBox)
                .OrderByDescending(m => Store.Str(m["SentDate"]), StringComparer.Ordinal).ThenByDescending(m => (long)m["MessageId"])
                .Select(m => (JsonNode)Row(db, m, me)).ToList();
            return Store.Json(fetchAll == true ? Store.Page(rows, 1, Math.Max(rows.Count, 1)) : Store.Page(rows, page ?? 1, pageSize ?? 50));
        }));

        api.MapGet("/messages/getunreadmessagecount", (HttpRequest req, Store db) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var me = Store.Str(caller["UserId"]);
            var count = db.List("messages").OfType<JsonObject>().Count(m => To(m, me) && !Has(m["ArchivedBy"], me) && !Has(m["ReadBy"], me));
            return Store.Json(new JsonObject { ["UnreadMessages"] = count.ToString(CultureInfo.InvariantCulture) });
        }));

        // The conversation of one of the caller's messages, oldest first; the caller has now read it.
        api.MapGet("/messages/conversations/{id:long}", (HttpRequest req, Store db, long id) => db.Locked(() =>
        {
            var caller = db.Caller(req);
            if (caller == null)
                return Results.Unauthorized();
            var me = Store.Str(caller["UserId"]);
            var message = Mine(db, id, me);
            if (message == null)
                return Results.NotFound();
            var thread = db.List("messages").OfType<JsonObject>()
                .Where(m => Store.Str(m["ConversationId"]) == Store.Str(message["ConversationId"]) && (To(m, me) || From(m) == me))
                .OrderBy(m => Store.Str(m["SentDate"]), StringComparer.Ordinal).ThenBy(m => (long)m["MessageId"]).ToList();
            foreach (var m in thread.Where(m => To(m, me) && !Has(m["ReadBy"], me)))
                ((m["ReadBy"] ??= new JsonArray()).AsArray()).Add(me);
            var other = From(message) == me ? Store.Str(message["ToUserIds"]?[0]) : From(message);
            return Store.Json(new JsonObject
            {
                ["Subject"] = Store.Str(thread[0]["Subject"]),
                ["ReplyToUserId"] = other,
                ["ReplyToName"] = Name(db, other),
                ["Messages"] = new JsonArray(thread.Select(m => (JsonNode)Row(db, m, me)).ToArray())
            });
        }));

        api.MapPost("/message/{id:long}/archive", (HttpRequest req, Store db, long id) => Archive(req, db, id, true));
        api.MapPost("/message/{id:long}/unarchive", (HttpRequest req, Store db, long id) => Archive(req, db, id, false));

        // A reply joins the conversation of the message it answers; the answer is the message as the
        // sender's Sent box shows it.
        api.MapPost("/message/send", async (HttpRequest req, Store db) =>
        {
            var body = await Store.Body(req);
            return db.Locked(() =>
            {
                var caller = db.Caller(req);
                if (caller == null)
                    return Results.Unauthorized();
                var me = Store.Str(caller["UserId"]);
                var to = db.Find("users", "UserId", Store.Str(body["ToUserId"]));
                long.TryParse(Store.Str(body["ReplyMessageId"]), out var replyTo);
                var original = replyTo > 0 ? Mine(db, replyTo, me) : null;
                var errors = new List<(string, string)>();
                if (to == null)
                    errors.Add(("ToUserId", "The recipient was not found."));
                if (string.IsNullOrWhiteSpace(Store.Str(body["Subject"])) || string.IsNullOrWhiteSpace(Store.Str(body["Body"])))
                    errors.Add(("Body", "Subject and message are required."));
                if (replyTo > 0 && original == null)
                    errors.Add(("ReplyMessageId", "The message replied to was not found."));
                if (errors.Count > 0)
                    return Store.ModelErrors(errors);
                var list = db.List("messages");
                var id = list.OfType<JsonObject>().Select(m => (long)m["MessageId"]).DefaultIfEmpty(0).Max() + 1;
                var message = new JsonObject
                {
                    ["MessageId"] = id,
                    ["ConversationId"] = original != null ? original["ConversationId"]?.DeepClone() : id,
                    ["FromUserId"] = me,
                    ["ToUserIds"] = new JsonArray(Store.Str(to["UserId"])),
                    ["Subject"] = Store.Str(body["Subject"]),
                    ["Body"] = Store.Str(body["Body"]),
                    ["SentDate"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                    ["ReadBy"] = new JsonArray(),
                    ["ArchivedBy"] = new JsonArray()
                };
                list.Add(message);
                return Store.Json(Row(db, message, me));
            });
        });
    }

    static IResult Archive(HttpRequest req, Store db, long id, bool archive) => db.Locked(() =>
    {
        var caller = db.Caller(req);
        if (caller == null)
            return Results.Unauthorized();
        var me = Store.Str(caller["UserId"]);
        var message = Mine(db, id, me);
        if (message == null)
            return Store.Json(false);
        var by = (message["ArchivedBy"] ??= new JsonArray()).AsArray();
        if (archive && !Has(by, me))
            by.Add(me);
        else if (!archive)
            foreach (var node in by.Where(n => Store.Str(n) == me).ToList())
                by.Remove(node);
        return Store.Json(true);
    });

    static string From(JsonObject m) => Store.Str(m["FromUserId"]);

    static bool To(JsonObject m, string me) => Has(m["ToUserIds"], me);

    static bool Has(JsonNode list, string userId) => list is JsonArray a && a.Any(n => string.Equals(Store.Str(n), userId, StringComparison.OrdinalIgnoreCase));

    static JsonObject Mine(Store db, long id, string me) =>
        db.Find("messages", "MessageId", id.ToString(CultureInfo.InvariantCulture)) is JsonObject m && (To(m, me) || From(m) == me) ? m : null;

    // A provider is named as in the provider book, anyone else by first and last name.
    static string Name(Store db, string userId)
    {
        var personId = Store.Str(db.Find("users", "UserId", userId)?["PersonId"]);
        var provider = db.Find("providers", "PersonId", personId);
        var person = db.Find("persons", "PersonId", personId);
        return provider != null ? Store.Str(provider["ProviderName"]) : person != null ? Store.Str(person["FirstName"]) + " " + Store.Str(person["LastName"]) : null;
    }

    // The message as the caller sees it: the sender's own messages count as read.
    static JsonObject Row(Store db, JsonObject m, string me) => new()
    {
        ["MessageId"] = m["MessageId"]?.DeepClone(),
        ["ReadFlag"] = From(m) == me || Has(m["ReadBy"], me),
        ["SourceName"] = Name(db, From(m)),
        ["RecipientNames"] = string.Join(", ", (m["ToUserIds"] as JsonArray ?? new JsonArray()).Select(n => Name(db, Store.Str(n)))),
        ["Subject"] = Store.Str(m["Subject"]),
        ["MessageContent"] = Store.Str(m["Body"]),
        ["SentDate"] = Store.Str(m["SentDate"])
    };
}
