// Stands in for the back end's SignalR 2 hub "VideoHub" at <web root>/signalr: the part of the wire protocol that
// Microsoft.AspNet.SignalR.Client 2.4.2 uses (negotiate, the serverSentEvents transport, start, send, abort, ping)
// and the hub's video calls between two users, routed by the `email` each connection gives once Connect has checked
// its `accesstoken` against the EMR access tokens the server issued.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class VideoHub
{
    // What the client needs from negotiate; a connection whose stream stays closed longer than DisconnectTimeout
    // (plus a margin) has gone away without /abort.
    const int KeepAliveTimeout = 20, DisconnectTimeout = 30;

    sealed class Connection
    {
        public string Email, AccessToken;
        // The signed-in user, set by Connect when the access token is the one issued to that e-mail.
        public JsonObject User;
        // Messages not yet acknowledged by a reconnect's messageId, with their message ids.
        public readonly List<(long Id, string Json)> Queue = new();
        public long LastId;
        public readonly SemaphoreSlim Wake = new(0);
        public CancellationTokenSource Stream;
        public DateTime StreamEnded = DateTime.UtcNow;
    }

    public static void MapVideoHub(this WebApplication app)
    {
        var db = app.Services.GetRequiredService<Store>();
        var connections = new Dictionary<string, Connection>();
        // Who has said Ready to whom since the call began: (sender, other).
        var ready = new HashSet<(string, string)>();
        var hub = app.MapGroup("/signalr");

        IEnumerable<Connection> Live()
        {
            foreach (var gone in connections.Where(c => c.Value.Stream == null && c.Value.StreamEnded < DateTime.UtcNow.AddSeconds(-DisconnectTimeout - 5)).ToList())
                connections.Remove(gone.Key);
            return connections.Values;
        }
        bool Online(string email) => Live().Any(c => c.User != null && c.Email == email);
        void Push(Connection c, string method, string[] args)
        {
            c.Queue.Add((++c.LastId, new JsonObject { ["H"] = "VideoHub", ["M"] = method, ["A"] = new JsonArray(args.Select(a => (JsonNode)a).ToArray()) }.ToJsonString()));
            c.Wake.Release();
        }
        void Send(string email, string method, params string[] args)
        {
            foreach (var c in Live().Where(c => c.User != null && c.Email == email))
                Push(c, method, args);
        }
        // A provider's name as the provider book shows it, anyone else's first and last name; null for an unknown e-mail.
        string Name(string email)
        {
            var person = db.Find("persons", "Email", email);
            return person == null ? null
                : Store.Str(db.Find("providers", "PersonId", Store.Str(person["PersonId"]))?["ProviderName"]) ?? Store.Str(person["FirstName"]) + " " + Store.Str(person["LastName"]);
        }
        void Forget(string a, string b)
        {
            ready.Remove((a, b));
            ready.Remove((b, a));
        }
        Connection Find(HttpRequest req) =>
            connections.GetValueOrDefault(req.Query["connectionToken"].ToString());

        // The hub's methods; each answer is the invocation result for the send request.
        JsonObject Invoke(Connection c, string name, string[] a)
        {
            var me = c.Email;
            var method = name?.ToLowerInvariant();
            if (method == "connect")
            {
                var user = db.UserFor("emr", c.AccessToken);
                c.User = string.Equals(Store.Str(user?["Email"]), me, StringComparison.OrdinalIgnoreCase) ? user : null;
                if (c.User == null)
                    Push(c, "showUnAuthorizedError", []);
                return new JsonObject();
            }
            if (method == "disconnect")
            {
                c.User = null;
                return new JsonObject();
            }
            if (c.User == null)
            {
                // Only a connection that Connect has let in may call.
                Push(c, "showUnAuthorizedError", []);
                return new JsonObject();
            }
            var other = a.FirstOrDefault()?.ToLowerInvariant() ?? "";
            switch (method)
            {
                case "calluser":
                    Forget(me, other);
                    var calleeName = Name(other);
                    if (calleeName == null || other == me || !Online(other))
                    {
                        Send(me, "showMessage", (calleeName ?? other) + " is not available for a video call right now. Please try again later.", other);
                        break;
                    }
                    Send(me, "openCallerWindow", "Calling " + calleeName + "...", other, calleeName);
                    Send(other, "openCalleeWindow", Name(me) + " is calling you...", me, Name(me));
                    break;
                case "ready":
                    // The loaders of both hide once both call pages show (or the other has gone).
                    ready.Add((me, other));
                    if (ready.Contains((other, me)) || !Online(other))
                    {
                        Forget(me, other);
                        Send(me, "hideLoader");
                        Send(other, "hideLoader");
                    }
                    break;
                case "startvideo":
                    Forget(me, other);
                    var sessionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                    Send(other, "startVideo", "Video call with " + Name(me), me, sessionId);
                    Send(me, "startVideo", "Video call with " + Name(other), other, sessionId);
                    break;
                case "decline":
                    Forget(me, other);
                    Send(me, "closePopup");
                    Send(other, "closePopup");
                    break;
                case "endvideo":
                    Send(me, "endVideo");
                    Send(other, "endVideo");
                    break;
                default:
                    return new JsonObject { ["E"] = $"'{name}' method could not be resolved." };
            }
            return new JsonObject();
        }

        hub.MapGet("/negotiate", (HttpRequest req) => db.Locked(() =>
        {
            var c = new Connection { Email = req.Query["email"].ToString().ToLowerInvariant(), AccessToken = req.Query["accesstoken"] };
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            connections[token] = c;
            return Store.Json(new JsonObject
            {
                ["Url"] = "/signalr", ["ConnectionToken"] = token, ["ConnectionId"] = Guid.NewGuid().ToString(),
                ["KeepAliveTimeout"] = KeepAliveTimeout, ["DisconnectTimeout"] = DisconnectTimeout, ["ConnectionTimeout"] = 110,
                ["TryWebSockets"] = false, ["ProtocolVersion"] = req.Query["clientProtocol"].FirstOrDefault() ?? "1.5",
                ["TransportConnectTimeout"] = 5, ["LongPollDelay"] = 0
            });
        }));

        // The transport: one open event stream per connection; a new connect or reconnect replaces the one before and
        // sends again whatever came after the client's last messageId.
        foreach (var route in new[] { "/connect", "/reconnect" })
            hub.MapGet(route, async (HttpContext ctx) =>
            {
                var req = ctx.Request;
                CancellationTokenSource stream;
                Connection c;
                long sent = 0;
                lock (db.Sync)
                {
                    c = Find(req);
                    if (c == null || req.Query["transport"] != "serverSentEvents")
                        return Results.StatusCode(c == null ? 403 : 400);
                    c.Stream?.Cancel();
                    stream = c.Stream = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, app.Lifetime.ApplicationStopping);
                    if (route == "/reconnect" && long.TryParse(req.Query["messageId"], out sent))
                        c.Queue.RemoveAll(m => m.Id <= sent);
                }
                ctx.Response.ContentType = "text/event-stream";
                ctx.Response.Headers.CacheControl = "no-cache";
                try
                {
                    if (route == "/connect")
                        await ctx.Response.WriteAsync("data: {\"C\":\"0\",\"S\":1,\"M\":[]}\n\n", stream.Token);
                    while (true)
                    {
                        string batch;
                        lock (db.Sync)
                        {
                            var messages = c.Queue.Where(m => m.Id > sent).ToList();
                            sent = messages.Count > 0 ? messages[^1].Id : sent;
                            batch = messages.Count > 0 ? $"{{\"C\":\"{sent}\",\"M\":[{string.Join(",", messages.Select(m => m.Json))}]}}" : "{}";
                        }
                        await ctx.Response.WriteAsync("data: " + batch + "\n\n", stream.Token);
                        await ctx.Response.Body.FlushAsync(stream.Token);
                        await c.Wake.WaitAsync(TimeSpan.FromSeconds(KeepAliveTimeout / 3), stream.Token);
                    }
                }
                catch (Exception e) when (e is OperationCanceledException || e is IOException)
                {
                }
                finally
                {
                    lock (db.Sync)
                        if (c.Stream == stream)
                        {
                            c.Stream = null;
                            c.StreamEnded = DateTime.UtcNow;
                        }
                }
                return Results.Empty;
            });

        hub.MapGet("/start", (HttpRequest req) => db.Locked(() =>
            Find(req) == null ? Results.StatusCode(403) : Store.Json(new JsonObject { ["Response"] = "started" })));

        hub.MapGet("/ping", () => Store.Json(new JsonObject { ["Response"] = "pong" }));

        hub.MapPost("/abort", (HttpRequest req) => db.Locked(() =>
        {
            var c = Find(req);
            if (c != null)
            {
                c.Stream?.Cancel();
                connections.Remove(req.Query["connectionToken"]);
            }
            return Results.Ok();
        }));

        // The body is data=<form-encoded JSON> without a Content-Type: {"I":"0","H":"VideoHub","M":"CallUser","A":[..]}.
        hub.MapPost("/send", async (HttpRequest req) =>
        {
            var body = await new StreamReader(req.Body).ReadToEndAsync();
            var message = JsonNode.Parse(WebUtility.UrlDecode(body.StartsWith("data=") ? body[5..] : body));
            return db.Locked(() =>
            {
                var c = Find(req);
                if (c == null)
                    return Results.StatusCode(403);
                var result = !string.Equals(Store.Str(message["H"]), "VideoHub", StringComparison.OrdinalIgnoreCase)
                    ? new JsonObject { ["E"] = $"'{Store.Str(message["H"])}' Hub could not be resolved." }
                    : Invoke(c, Store.Str(message["M"]), (message["A"] as JsonArray ?? new JsonArray()).Select(Store.Str).ToArray());
                result["I"] = Store.Str(message["I"]);
                return Store.Json(result);
            });
        });
    }
}
