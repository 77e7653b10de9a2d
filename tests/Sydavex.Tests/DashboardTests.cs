/*
 * Drives the app's Dashboard through a scripted Device signed in as Dr. Alice Morgan, and checks
 * what the screens show against the server's own API answers. Api opens a separate bearer session
 * for every call, so a test can read or change the same server state the device uses without
 * touching the device's session. Tests act through Device.Do commands and block on screen text
 * with WaitFor. Several take a count or a row before an action and compare it afterwards, so the
 * order of their steps matters.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>The Dashboard in the shell, notifications, pushes, badges and device tokens (seed: Seed/notifications.json, Dr. Alice Morgan).</summary>
[Collection("server")]
public class DashboardTests(ServerFixture server)
{
    /// <summary>
    /// One client is shared by every test and every call; each request carries its own
    /// Authorization header, so no default header is set on it.
    /// </summary>
    static readonly HttpClient Http = new();

    /// <summary>
    /// Signs in through the login form, on a new device or on the one given, and returns only once
    /// the Dashboard's Unread Messages button is on screen.
    /// </summary>
    Device SignIn(Device device = null)
    {
        device ??= new Device(server);
        device.Do("type txtemail alice.morgan@example.com");
        device.Do("type txtpassword Provider#1");
        device.Do("tap Sign In");
        device.WaitFor("Button: Unread Messages (");
        return device;
    }

    /// <summary>
    /// Signs out through the side menu and confirms the prompt. It waits for the login page, so the
    /// next step starts from LoginScreen.
    /// </summary>
    static void SignOut(Device device)
    {
        device.Do("menu");
        device.Do("tap Sign out");
        device.Do("answer Yes");
        device.WaitFor("page: LoginScreen");
    }

    /// <summary>Calls the API as Dr. Alice Morgan (a session of her own) and returns the status and the JSON answer.</summary>
    async Task<(int Status, JsonNode Body)> Api(string path, HttpMethod method = null, string body = null)
    {
        // Every call logs in afresh with a form-encoded password grant. The "#" of the password is
        // sent as %23 so the form does not cut it off.
        var login = await Http.PostAsync(server.Root + "login", new StringContent("grant_type=password&username=alice.morgan@example.com&password=Provider%231"));
        // The path is appended to the api/v2.2 prefix, so callers pass it with a leading slash:
        // "/notifications" becomes Root + "api/v2.2/notifications".
        var request = new HttpRequestMessage(method ?? HttpMethod.Get, server.Root + "api/v2.2" + path);
        // The access_token of the login answer becomes the Bearer header; if the answer has no
        // such field, the indexer gives null and ToString throws, which fails the test.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
        if (body != null)
            request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
        var response = await Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body gives null rather than a parse error, so callers that read only Status,
        // such as the DELETE calls, still work.
        return ((int)response.StatusCode, text.Length > 0 ? JsonNode.Parse(text) : null);
    }

    /// <summary>
    /// Casts the server's count straight to int, so a missing field throws instead of reading as
    /// zero.
    /// </summary>
    async Task<int> UnreadNotifications() => (int)(await Api("/notifications/getunreadnotificationcount")).Body["UnreadNotifications"];

    /// <summary>
    /// Only the Results of this one answer are searched, so the notification must be among them;
    /// First throws otherwise.
    /// </summary>
    async Task<bool> IsRead(long id) =>
        (bool)(await Api("/notifications")).Body["Results"].AsArray().First(n => (long)n["NotificationId"] == id)["ReadFlag"];

    /// <summary>
    /// Returns the whole button text after "Button: " (8 characters): "Button: Pending Results (4)"
    /// gives "Pending Results (4)". A test can then tap a button whose count it does not know.
    /// </summary>
    static string Button(Screen screen, string prefix) => screen.Lines.First(l => l.StartsWith("Button: " + prefix))[8..];

    [Fact]
    public async Task SignIn_ShowsTheDashboardWithTheServersCountsAndBadges()
    {
        using var device = SignIn();
        // The counts are read from the API after sign-in, so the test holds for whatever the seed
        // and earlier tests left on the server.
        var messages = (await Api("/messages/getunreadmessagecount")).Body["UnreadMessages"].ToString();
        var pending = (await Api("/provider/labresults?groupId=1")).Body["TotalNumberOfRecords"];
        var unread = await UnreadNotifications();
        // No unread notification leaves the item without a badge.
        var screen = device.WaitFor("toolbar: Create" + (unread > 0 ? " | badge " + unread : ""));
        Assert.Equal(unread > 0, screen.Has("| badge"));
        // The second screen line is the navigation stack: the Dashboard must sit inside the
        // master-detail shell's navigation page.
        Assert.Equal("stack: BaseMasterDetailPage > ContentPage > CustomNavigationPage > Dashboard", screen.Lines[1]);
        Assert.True(screen.Has("Button: Unread Messages (" + messages + ")") && screen.Has("Button: Pending Results (" + pending + ")"), screen.ToString());
        // The side menu must show the same unread message count as the Dashboard button.
        Assert.True(device.Do("menu").Has("Label: Unread messages: " + messages), device.Screen.ToString());
    }

    [Fact]
    public void ExpiredSession_OnReturningToTheDashboard_GoesToLogin()
    {
        using var device = SignIn();
        device.Do("tap Create");
        device.WaitFor("page: Notifications");
        // The token is expired only while Notifications is open, so going back to the Dashboard is
        // the first action to meet it.
        device.Do("setting Token Bearer expired");
        device.Do("back");
        device.WaitFor("page: LoginScreen");
    }

    [Fact]
    public void PatientSearch_OpensTheProfileOrTheListOrSaysWhyNot()
    {
        using var device = SignIn();
        // An empty name is caught by a validation alert before any search is made.
        Assert.Equal("Please review.. | Please enter patient's name | buttons=OK", device.Do("tap Search").Alert);
        device.Do("answer OK");
        device.Do("type patientName Zed");
        device.Do("tap Search");
        Assert.Contains("No Patients found matching your search criteria", device.WaitFor("alert: ").Alert);
        device.Do("answer OK");
        // Emily Davis is Dr. Chen's patient, a network patient for Dr. Morgan.
        device.Do("type patientName Emily");
        device.Do("tap Search");
        device.WaitFor("page: PatientsList");
        device.Do("back");
        device.WaitFor("page: Dashboard");
        device.Do("type patientName Maria");
        // Maria with a wrong date of birth matches no one. With 1985-04-12 the search leads
        // straight to PatientProfile instead of the list that Emily's search opened.
        device.Do("date patientDob 1990-01-01");
        device.Do("tap Search");
        Assert.Contains("No Patients found", device.WaitFor("alert: ").Alert);
        device.Do("answer OK");
        device.Do("date patientDob 1985-04-12");
        device.Do("tap Search");
        device.WaitFor("page: PatientProfile");
    }

    [Fact]
    public void DashboardButtons_OpenTheirPages()
    {
        using var device = SignIn();
        foreach (var (button, page) in new[] { ("Go to Patient list", "PatientsList"), ("Pending Results", "LabResults"), ("Unread Messages", "Messages"), ("Compose", "NewMessage"), ("Go to Provider book", "ProviderBook") })
        {
            // Button supplies the full label, since the labels of some buttons end in a count.
            device.Do("tap " + Button(device.WaitFor("Button: " + button), button));
            device.WaitFor("page: " + page);
            device.Do("back");
            device.WaitFor("page: Dashboard");
        }
    }

    [Fact]
    public void Notifications_AreListedNewestFirstInPagesAndPullToRefreshReloads()
    {
        using var device = SignIn();
        // With 3 a page, the notifications arrive as 3 rows, then 6 after one scroll, then 8 after
        // two, so the last page holds only 2.
        device.Do("setting PageSize 3");
        device.Do("tap Create");
        var screen = device.WaitFor("lstNotification: 3 rows");
        Assert.StartsWith("New lab result for Maria Garcia: Chest X-Ray | Sent: ", screen.Rows[0]);
        device.Do("scroll lstNotification");
        device.WaitFor("lstNotification: 6 rows");
        device.Do("scroll lstNotification");
        Assert.StartsWith("New lab result for James Wilson: Urinalysis", device.WaitFor("lstNotification: 8 rows").Rows[7]);
        device.Do("refresh lstNotification");
        // A refresh goes back to the first page of 3, and the list's status line must no longer
        // say it is refreshing.
        Assert.DoesNotContain("refreshing", device.WaitFor("lstNotification: 3 rows").Lines.First(l => l.StartsWith("List#")));
    }

    [Fact]
    public async Task OpeningANotification_MarksItReadUpdatesTheBadgeAndOpensItsLabResult()
    {
        using var device = SignIn();
        var unread = await UnreadNotifications();
        device.Do("tap Create");
        // The row text is kept so that, after going back, the test can check that the first row is
        // still the same notification.
        var row = device.WaitFor("Chest X-Ray").Rows[0];
        device.Do("row Chest X-Ray");
        Assert.True(device.WaitFor("page: LabResultDetail").Has("Button#btnMarkReviewed: Mark as Reviewed"), device.Screen.ToString());
        // Opening the row must have marked notification 1 as read on the server; the badge then
        // shows one fewer than the count taken before.
        Assert.True(await IsRead(1));
        Assert.Equal(row, device.Do("back").Rows[0]);
        device.Do("back");
        device.WaitFor("toolbar: Create | badge " + (unread - 1));
    }

    [Fact]
    public async Task Push_OpensItsItemOrSaysItIsGoneWhenSignedInAndTheLoginWithTheMissedCallWhenSignedOut()
    {
        using var device = new Device(server);
        // This push arrives before any sign-in: a type 10 payload with a callee name gives the
        // missed-call alert on the login page.
        device.Do("push {\"notificationTypeId\":10,\"calleeUserFullName\":\"Maria Garcia\"}");
        Assert.Equal("SydaVex | You have missed call from Maria Garcia | buttons=Ok", device.WaitFor("missed call").Alert);
        device.Do("answer Ok");
        SignIn(device);
        // The number after the payload is the notification's id; IsRead(9) then checks that
        // opening the lab result marked it read.
        device.Do("push {\"EhrLabId\":102} 9");
        device.WaitFor("page: LabResultDetail");
        Assert.True(await IsRead(9));
        device.Do("back");
        // A file-share payload opens the Notifications list, not a detail page.
        device.Do("push {\"EhrFileId\":1}");
        device.WaitFor("page: Notifications");
        device.Do("back");
        // A record the server does not have: the alert, and no loader left to block the next tap.
        device.Do("push {\"EhrId\":9999}");
        Assert.Equal("SydaVex | The resource you are looking for does not exist. | buttons=Ok", device.WaitFor("alert: ").Alert);
        // Answering the alert must leave no loader, or the tap on Create that follows would be
        // blocked.
        Assert.False(device.Do("answer Ok").Loader);
        device.Do("tap Create");
        device.WaitFor("page: Notifications");
    }

    [Fact]
    public async Task DeviceToken_IsSubscribedAfterSignInAndUnsubscribedAtSignOut()
    {
        using var device = new Device(server);
        // The token is set before sign-in, so the sign-in itself must subscribe it.
        device.Do("token dash-device-1");
        SignIn(device);
        // Removing it succeeds only if the sign-in subscribed it; it is then put back for the sign-out to remove.
        Assert.Equal(200, (await Api("/account/unsubscribedevicetoken/?deviceToken=dash-device-1&deviceTypeId=1", HttpMethod.Delete)).Status);
        await Api("/account/subscribedevicetoken", HttpMethod.Post, "{\"DeviceToken\":\"dash-device-1\",\"IsAccepted\":true,\"DeviceTypeId\":1}");
        SignOut(device);
        // The sign-out must have removed the token again, so a second removal gives 404.
        Assert.Equal(404, (await Api("/account/unsubscribedevicetoken/?deviceToken=dash-device-1&deviceTypeId=1", HttpMethod.Delete)).Status);
    }

    [Fact]
    public void SignOutAndIn_LeavesNoHandlerOfTheOldSession()
    {
        using var device = SignIn();
        SignOut(device);
        SignIn(device);
        // Each Dashboard that still listened would ask about the record again.
        device.Do("push {\"EhrId\":706}");
        device.WaitFor("alert: ");
        // The extra 500 ms gives any duplicate handler time to raise a second alert; Single then
        // demands exactly one alert line.
        var screen = device.Do("wait 500");
        Assert.Single(screen.Lines, l => l.StartsWith("alert: "));
        Assert.Contains("You do not have access to this medical record", screen.Alert);
    }

    [Fact]
    public void NotificationContent_DecidesWhatOpens()
    {
        using var device = SignIn();
        device.Do("tap Create");
        device.WaitFor("Annual Physical 2024");
        device.Do("row Annual Physical 2024");
        device.WaitFor("page: MedicalRecordDetail");
        device.Do("back");
        device.Do("row Colonoscopy");
        // Without access, the app offers to request it; Cancel leaves the list as it was.
        Assert.StartsWith("SydaVex MD | You do not have access to this medical record.\\nWould you like to request access? | buttons=Request,Cancel", device.WaitFor("alert: ").Alert);
        device.Do("answer Cancel");
        device.Do("row Knee follow-up");
        device.WaitFor("page: MessageView");
        device.Do("back");
        // A file-share row opens nothing: the page stays on Notifications and no loader is left
        // running.
        var screen = device.Do("row shared a file");
        Assert.True(screen.Page == "Notifications" && !screen.Loader, screen.ToString());
        device.Do("row Thyroid Panel");
        // Unlike Chest X-Ray, which offered Mark as Reviewed, this lab result opens with the Open
        // Result button.
        Assert.True(device.WaitFor("page: LabResultDetail").Has("Button#btnMarkOpenResult: Open Result"), device.Screen.ToString());
    }
}
