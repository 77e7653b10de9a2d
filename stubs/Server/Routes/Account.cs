// Stands in for the back end's account routes: sign-in (an OAuth password grant), password recovery,
// provider sign-up with its master data, device tokens, the web and EMR access tokens, and the web
// host's terms, privacy and Learn More video pages.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;

namespace Sydavex.Server.Routes;

public static class Account
{
    public static void MapAccount(this WebApplication app)
    {
        app.MapPost("/login", async (HttpRequest req, Store db) =>
        {
            var body = await new StreamReader(req.Body).ReadToEndAsync();
            // The app posts the form as one raw string; a JSON-quoted string is unquoted first.
            var form = QueryHelpers.ParseQuery(body.StartsWith('"') ? JsonNode.Parse(body).GetValue<string>() : body);
            return db.Locked(() =>
            {
                if (form["grant_type"] != "password")
                    return Store.Error("unsupported_grant_type", "The authorization grant type is not supported.");
                var user = db.Find("users", "Email", form["username"].FirstOrDefault());
                if (user == null || Store.Str(user["Password"]) != form["password"])
                    return Store.Error("invalid_grant", "The user name or password is incorrect.");
                var userId = Store.Str(user["UserId"]);
                return Store.Json(new JsonObject
                {
                    ["access_token"] = db.Issue("access", userId),
                    ["token_type"] = "bearer",
                    ["expires_in"] = 86399,
                    ["refresh_token"] = db.Issue("refresh", userId),
                    ["userType"] = Store.Str(user["UserType"]),
                    ["personId"] = Store.Str(user["PersonId"]),
                    ["userName"] = Store.Str(user["Email"]),
                    ["userVerification"] = Store.Str(user["UserVerification"])
                });
            });
        });

        var api = app.MapGroup(Store.Api);

        api.MapPost("/account/forgotpassword", async (HttpRequest req, Store db) =>
        {
            var email = Store.Str((await Store.Body(req))["Email"])?.Trim();
            return db.Locked(() =>
            {
                var user = db.Find("users", "Email", email);
                if (user == null)
                    return Store.Error("invalid_request", "No account is registered with this e-mail.");
                var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                user["ResetCode"] = code;
                Store.Mail(Store.Str(user["Email"]), "password reset code " + code);
                return Store.Json(new JsonObject { ["IsSuccess"] = true, ["Message"] = "A password reset code has been sent to " + Store.Str(user["Email"]) + "." });
            });
        });

        api.MapPost("/account/resetpassword", async (HttpRequest req, Store db) =>
        {
            var body = await Store.Body(req);
            var code = Store.Str(body["Code"])?.Trim();
            var password = Store.Str(body["Password"]);
            return db.Locked(() =>
            {
                var user = string.IsNullOrEmpty(code) ? null : db.Find("users", "ResetCode", code);
                var errors = PasswordErrors(password, Store.Str(body["ConfirmPassword"]));
                if (user == null)
                    errors.Insert(0, ("Code", "The code is invalid or has already been used."));
                if (errors.Count > 0)
                    return Store.ModelErrors(errors);
                user["Password"] = password;
                user.Remove("ResetCode");
                return Store.Json(new JsonObject { ["IsSuccess"] = true, ["Message"] = "Your password has been reset. Please sign in with your new password." });
            });
        });

        api.MapGet("/master/signupmaster", (Store db) => db.Locked(() => Store.Json(new JsonObject
        {
            ["States"] = db.List("states").DeepClone(),
            ["VerificationTypes"] = db.List("verificationTypes").DeepClone(),
            ["SpecialtyTypes"] = db.List("specialtyTypes").DeepClone()
        })));

        api.MapPost("/provider/register", async (HttpRequest req, Store db) =>
        {
            var m = await Store.Body(req);
            var address = m["Address"] as JsonObject ?? new JsonObject(Store.Options);
            string Get(JsonObject o, string key) => Store.Str(o[key])?.Trim() ?? "";
            string email = Get(m, "Email"), phone = Regex.Replace(Get(m, "Phone"), @"\D", "");
            return db.Locked(() =>
            {
                var errors = new List<(string, string)>();
                void Check(bool ok, string key, string message)
                {
                    if (!ok) errors.Add((key, message));
                }
                Check(Get(m, "ProviderName") != "", "ProviderName", "The provider name is required.");
                Check(Get(m, "FirstName") != "", "FirstName", "The first name is required.");
                Check(Get(m, "LastName") != "", "LastName", "The last name is required.");
                Check(db.Find("specialtyTypes", "SpecialtyId", Get(m, "SpecialtyTypeId")) != null, "SpecialtyTypeId", "Please select a valid specialty.");
                Check(Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), "Email", "The e-mail address is not valid.");
                Check(db.Find("users", "Email", email) == null, "Email", "This e-mail address is already registered.");
                Check(db.Find("verificationTypes", "VerificationTypeId", Get(m, "VerificationTypeId")) != null, "VerificationTypeId", "Please select a valid verification type.");
                Check(Get(m, "VerificationValue") != "", "VerificationValue", "The verification value is required.");
                Check(Get(address, "StreetAddress1") != "", "StreetAddress1", "The street address is required.");
                Check(Get(address, "City") != "", "City", "The city is required.");
                Check(db.Find("states", "StateCode", Get(address, "State")) != null, "State", "Please select a valid state.");
                Check(Regex.IsMatch(Get(address, "Zip"), @"^\d{5}$"), "Zip", "The zip code must have 5 digits.");
                Check(phone.Length == 10, "Phone", "The phone number must have 10 digits.");
                Check(Regex.IsMatch(Get(m, "NPI"), @"^\d{10}$"), "NPI", "The NPI must have 10 digits.");
                Check(db.Find("providers", "NPI", Get(m, "NPI")) == null, "NPI", "This NPI is already registered.");
                errors.AddRange(PasswordErrors(Store.Str(m["Password"]), Store.Str(m["ConfirmPassword"])));
                if (errors.Count > 0)
                    return Store.ModelErrors(errors);

                string personId = Guid.NewGuid().ToString(), userId = Guid.NewGuid().ToString();
                db.List("persons").Add(new JsonObject
                {
                    ["PersonId"] = personId, ["FirstName"] = Get(m, "FirstName"), ["LastName"] = Get(m, "LastName"), ["Email"] = email, ["Phone"] = phone,
                    ["Address"] = new JsonObject { ["StreetAddress1"] = Get(address, "StreetAddress1"), ["City"] = Get(address, "City"), ["State"] = Get(address, "State"), ["Zip"] = Get(address, "Zip") }
                });
                // A new provider must verify the e-mail before signing in.
                db.List("users").Add(new JsonObject
                {
                    ["UserId"] = userId, ["Email"] = email, ["Password"] = Store.Str(m["Password"]), ["UserType"] = "2", ["UserVerification"] = 2, ["PersonId"] = personId
                });
                db.List("providers").Add(new JsonObject
                {
                    ["ProviderId"] = db.List("providers").Max(p => (long?)p["ProviderId"]) + 1 ?? 1, ["PersonId"] = personId, ["ProviderName"] = Get(m, "ProviderName"),
                    ["SpecialtyId"] = int.Parse(Get(m, "SpecialtyTypeId")), ["NPI"] = Get(m, "NPI"),
                    ["VerificationTypeId"] = int.Parse(Get(m, "VerificationTypeId")), ["VerificationValue"] = Get(m, "VerificationValue")
                });
                Store.Mail(email, "please verify your e-mail address to complete your registration");
                return Store.Json(new JsonObject { ["IsSuccess"] = true, ["Message"] = "Thank you for signing up. Please verify your e-mail address before you sign in." });
            });
        });

        api.MapPost("/account/subscribedevicetoken", async (HttpRequest req, Store db) =>
        {
            var body = await Store.Body(req);
            var deviceToken = Store.Str(body["DeviceToken"]);
            return db.Locked(() =>
            {
                var user = db.Caller(req);
                if (user == null)
                    return Results.Unauthorized();
                if (string.IsNullOrEmpty(deviceToken))
                    return Store.ModelErrors([("DeviceToken", "The device token is required.")]);
                // A device token belongs to the one account signed in on that device.
                foreach (var other in db.List("users").OfType<JsonObject>())
                    RemoveDeviceToken(other, deviceToken);
                (user["DeviceTokens"] ??= new JsonArray()).AsArray().Add(new JsonObject
                {
                    ["DeviceToken"] = deviceToken, ["DeviceTypeId"] = body["DeviceTypeId"]?.DeepClone(), ["IsAccepted"] = body["IsAccepted"]?.DeepClone()
                });
                return Results.Ok();
            });
        });

        api.MapDelete("/account/unsubscribedevicetoken", (HttpRequest req, Store db) => db.Locked(() =>
        {
            var user = db.Caller(req);
            if (user == null)
                return Results.Unauthorized();
            return RemoveDeviceToken(user, req.Query["deviceToken"]) ? Results.Ok() : Results.NotFound();
        }));

        foreach (var (route, kind) in new[] { ("/account/getwebtoken", "web"), ("/account/getemraccesstoken", "emr") })
            api.MapGet(route, (HttpRequest req, Store db) => db.Locked(() =>
            {
                var user = db.Caller(req);
                return user == null ? Results.Unauthorized()
                    : Store.Json(new JsonObject { ["IsSuccess"] = true, ["Message"] = db.Issue(kind, Store.Str(user["UserId"])) });
            }));

        app.MapGet("/Home/{name}", (string name, Store db) => db.Locked(() =>
        {
            var page = db.Find("pages", "Path", "Home/" + name);
            return page == null ? Results.NotFound() : Results.Content(
                $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(Store.Str(page["Title"]))}</title></head><body>{Store.Str(page["Body"])}</body></html>", "text/html");
        }));

        app.MapPost("/App/Vimeo", (HttpRequest req, Store db) => db.Locked(() =>
        {
            var video = db.Find("videos", "VideoId", req.Query["videoId"].FirstOrDefault());
            return video == null ? Results.NotFound() : Results.Text($"{req.Scheme}://{req.Host}/{Store.Str(video["Path"])}");
        }));
    }

    static List<(string, string)> PasswordErrors(string password, string confirm)
    {
        var errors = new List<(string, string)>();
        if ((password ?? "").Length < 6)
            errors.Add(("Password", "The password must be at least 6 characters long."));
        if (password != confirm)
            errors.Add(("ConfirmPassword", "The password and confirmation password do not match."));
        return errors;
    }

    static bool RemoveDeviceToken(JsonObject user, string deviceToken)
    {
        var list = user["DeviceTokens"] as JsonArray;
        var row = list?.FirstOrDefault(d => Store.Str(d?["DeviceToken"]) == deviceToken);
        return row != null && list.Remove(row);
    }
}
