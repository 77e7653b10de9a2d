/*
 * Checks messaging from a signed-in device: the inbox, sent and archive tabs, paging and refresh,
 * opening a thread, replying, archiving, composing, and two font converters. Open signs one of the
 * listed accounts in and opens Messages. Api signs an account in over HTTP, to read boxes the
 * device does not show or to send as another user. Tests that create messages put a random suffix
 * in the subject or body so they find their own message among those left by earlier runs. Server
 * JSON is read by property name, such as 'Results', 'Subject', 'MessageId' and
 * 'TotalNumberOfRecords'.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>
/// Messages (issue 4): the boxes, the thread, reply, archive and compose on the device. The server is shared, so each
/// test keeps to its own account or message, or puts back what it changes.
/// </summary>
[Collection("server")]
public class MessagesTests(ServerFixture server)
{
    const string Alice = "alice.morgan@example.com", Daniel = "daniel.chen@example.com", Priya = "priya.patel@example.com";
    /// <summary>
    /// Compose is the icon name of the compose button, which the device taps by that name.
    /// </summary>
    const string Compose = "round_create_white_36";

    /// <summary>
    /// Open and Api both look an email up here, so an account missing from this table throws
    /// KeyNotFoundException.
    /// </summary>
    static readonly Dictionary<string, string> Passwords = new()
    {
        [Alice] = "Provider#1", [Daniel] = "Provider#2", [Priya] = "Provider#3", ["nina.ross@example.com"] = "Provider#7",
        ["maria.garcia@example.com"] = "Patient#1", ["james.wilson@example.com"] = "Patient#2", ["robert.brown@example.com"] = "Patient#3",
        ["michael.lee@example.com"] = "Patient#4"
    };

    /// <summary>Signs in on the device and opens Messages as the Dashboard does.</summary>
    Device Open(string email, ServerFixture own = null)
    {
        var device = new Device(own ?? server);
        device.Do("type txtemail " + email);
        device.Do("type txtpassword " + Passwords[email]);
        device.Do("tap Sign In");
        device.WaitFor("stack: BaseMasterDetailPage");
        device.Do("open Messages");
        // The test checks the page instead of waiting for rows, so accounts whose inbox is empty
        // can be opened too.
        Assert.Equal("Messages", device.WaitFor("page: Messages").Page);
        return device;
    }

    /// <summary>A signed-in client of the API, for what the device does not show (another user's boxes).</summary>
    async Task<HttpClient> Api(string email)
    {
        // BaseAddress ends with a slash, so relative paths such as 'messages/inbox' resolve under
        // the versioned API path.
        var http = new HttpClient { BaseAddress = new Uri(server.Root + "api/v2.2/") };
        var login = await http.PostAsync(server.Root + "login",
            new StringContent("username=" + email + "&password=" + Uri.EscapeDataString(Passwords[email]) + "&grant_type=password"));
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
        return http;
    }

    static async Task<JsonNode> Get(HttpClient http, string path) => JsonNode.Parse(await http.GetStringAsync(path));

    /// <summary>
    /// A new message sends replyMessageId as 0. Reply_IsStoredInTheConversationAndShowsInSent
    /// checks through the device that a reply stays linked to its conversation.
    /// </summary>
    static Task<HttpResponseMessage> Send(HttpClient http, string toUserId, string subject, string body, long replyTo = 0) =>
        http.PostAsync("message/send", new StringContent(new JsonObject { ["toUserId"] = toUserId, ["subject"] = subject, ["body"] = body, ["replyMessageId"] = replyTo }.ToJsonString(), Encoding.UTF8, "application/json"));

    /// <summary>
    /// Lists the subjects from the 'Results' array of a box response, in server order.
    /// </summary>
    static List<string> Subjects(JsonNode box) => box["Results"].AsArray().Select(m => (string)m["Subject"]).ToList();

    /// <summary>
    /// Appends n to a fixed prefix, so n must be two characters to make a full id, as in
    /// UserId("03").
    /// </summary>
    static string UserId(string n) => "20000000-0000-0000-0000-0000000000" + n;

    [Fact]
    public void Inbox_ShowsTheProvidersReceivedMessages()
    {
        using var device = Open(Alice);

        var screen = device.WaitFor("Prescription refill");
        Assert.Contains(screen.Rows, r => r.StartsWith("From: James Wilson | 20 Nov 2026 | Prescription refill | Could you renew"));
        // The inbox shows only received, unarchived messages. The excluded subjects are the ones
        // other tests find in another account's box, in Sent or in Archive.
        Assert.DoesNotContain(screen.Rows, r => r.Contains("Chest pain") || r.Contains("Knee follow-up") || r.Contains("Flu vaccination"));
    }

    [Fact]
    public void SentAndArchiveTabs_ShowTheirMessages()
    {
        using var device = Open(Alice);

        device.Do("tap Sent");
        Assert.Contains(device.WaitFor("Flu vaccination").Rows, r => r.StartsWith("To: James Wilson | 01 Oct 2026 | Flu vaccination"));
        device.Do("tap Archive");
        Assert.Contains(device.WaitFor("Knee follow-up").Rows, r => r.StartsWith("From: Robert Brown | 15 Oct 2026 | Knee follow-up"));
    }

    [Fact]
    public void Inbox_PagesOnScroll()
    {
        using var device = Open(Alice);
        // This waits for the 'row 2:' marker, which must vanish once only two rows are loaded and
        // must come back after scrolling. That makes the last wait a test of paging rather than of
        // the first load.
        device.WaitFor("row 2:");

        // The page size applies only to later loads, so the box is refreshed to reload it with two
        // rows.
        device.Do("setting PageSize 2");
        device.Do("refresh lstInboxMessages");
        device.WaitFor("lstInboxMessages: 2 rows");
        device.Do("scroll lstInboxMessages");
        device.WaitFor("row 2:");
    }

    [Fact]
    public async Task Inbox_PullToRefreshShowsNewMessages()
    {
        using var device = Open(Priya);
        // A random six-character suffix makes the subject unique across runs on the shared server.
        var subject = "Dizziness " + Guid.NewGuid().ToString("N")[..6];
        (await Send(await Api("michael.lee@example.com"), UserId("03"), subject, "Since yesterday.")).EnsureSuccessStatusCode();

        // The message was sent through the API after the box loaded, so only the refresh can bring
        // it in. The recipient id has to be the account signed in on the device.
        device.Do("refresh lstInboxMessages");
        Assert.Contains(device.WaitFor(subject).Rows, r => r.StartsWith("From: Michael Lee"));
    }

    [Fact]
    public async Task OpenMessage_ShowsTheConversationAndMarksItRead()
    {
        using var device = Open(Alice);

        device.WaitFor("Thank you, I will book");
        // The message is tapped by its body text. The thread then lists three messages,
        // alternating between the two senders.
        device.Do("tap Thank you, I will book a visit for next week.");
        var screen = device.WaitFor("To: Dr. Alice Morgan");
        Assert.StartsWith("page: MessageView | title=Question about my lab results", screen.Lines[0]);
        Assert.Equal(new[] { "From: Maria Garcia", "From: Dr. Alice Morgan", "From: Maria Garcia" }, screen.Rows.Select(r => r.Split(" | ")[0]));
        var inbox = await Get(await Api(Alice), "messages/inbox");
        // Opening the thread must set ReadFlag on message 3 on the server, which is read back
        // through the API.
        Assert.True((bool)inbox["Results"].AsArray().Single(m => (long)m["MessageId"] == 3)["ReadFlag"]);
    }

    [Fact]
    public async Task Reply_IsStoredInTheConversationAndShowsInSent()
    {
        using var device = Open(Alice);
        // The unique text is how the reply is found again in the other account's inbox.
        var text = "Renewed, pick it up on Friday " + Guid.NewGuid().ToString("N")[..6];

        device.WaitFor("Prescription refill");
        device.Do("row Prescription refill");
        device.WaitFor("To: Dr. Alice Morgan");
        device.Do("tap Reply");
        var screen = device.WaitFor("page: NewMessage");
        Assert.Contains("title=Reply Message", screen.Lines[0]);
        Assert.Equal("Re:", screen.Value("lblSubject"));
        Assert.Equal("Prescription refill", screen.Value("txtSubjectLbl"));
        // Reply prefills the form: the 'Re:' label and the subject are shown apart from the text
        // box, and the recipient is the original sender.
        Assert.Equal("James Wilson", screen.Value("pickerToUserId"));
        device.Do("type txtMessage " + text);
        device.Do("tap Send");
        // After sending, the app goes back to the thread, which now shows the reply.
        Assert.Equal("MessageView", device.WaitFor(text).Page);

        var james = await Api("james.wilson@example.com");
        var reply = (await Get(james, "messages/inbox"))["Results"].AsArray().Single(m => (string)m["MessageContent"] == text);
        Assert.Equal("Prescription refill", (string)reply["Subject"]);
        // The reply's conversation must still hold the original message's text, so the reply is
        // linked to the thread it answers.
        Assert.Contains("Could you renew", (await Get(james, "messages/conversations/" + reply["MessageId"]))["Messages"].ToJsonString());
        device.Do("back");
        device.Do("tap Sent");
        Assert.Contains(device.WaitFor(text).Rows, r => r.StartsWith("To: James Wilson"));
    }

    [Fact]
    public async Task ArchiveAndUnarchive_MoveTheMessage()
    {
        using var device = Open(Daniel);
        var daniel = await Api(Daniel);
        device.WaitFor("Chest pain follow-up");
        // Both boxes already loaded: each must show the moved message all the same.
        device.Do("tap Archive");
        device.WaitFor("You have no information to show");
        device.Do("tap Inbox");

        device.WaitFor("Chest pain follow-up");
        // action picks the row's context item. The app then asks for confirmation and moves the
        // message only once Archive is chosen.
        device.Do("action Archive Chest pain follow-up");
        Assert.Contains("Are you sure you want to archive this message?", device.Screen.Alert);
        device.Do("answer Archive");
        Assert.DoesNotContain("Chest pain", device.WaitFor("You have no information to show").ToString());
        // The server's archive box is checked through the API as well as the screen.
        Assert.Contains("Chest pain follow-up", Subjects(await Get(daniel, "messages/archive")));

        device.Do("tap Archive");
        device.WaitFor("Chest pain follow-up");
        device.Do("action Unarchive Chest pain follow-up");
        device.Do("answer Unarchive");
        Assert.DoesNotContain("Chest pain", device.WaitFor("You have no information to show").ToString());
        // Unarchiving puts the message back in the inbox, which leaves this account as it started
        // for later runs.
        Assert.Contains("Chest pain follow-up", Subjects(await Get(daniel, "messages/inbox")));
        device.Do("tap Inbox");
        device.WaitFor("Chest pain follow-up");
    }

    [Fact]
    public void Tabs_WhileOffline_ReportTheError()
    {
        Device device;
        using (var own = new ServerFixture())
        {
            device = Open(Alice, own);
            // The inbox loads before the private server is disposed, so only the tab switches
            // below need the network.
            device.WaitFor("Prescription refill");
        }
        using (device)
        {
            foreach (var tab in new[] { "Sent", "Archive" })
            {
                var screen = device.Do("tap " + tab);
                Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
                Assert.True(screen.Has("toast: An error has occured.Please try again later."), screen.ToString());
                // Each tab must handle the failure: no exception in the log, the error toast shown
                // and the loader hidden.
                Assert.False(screen.Loader);
            }
        }
    }

    [Fact]
    public void ExpiredSession_OnReturningToTheBoxOrSending_GoesToLogin()
    {
        using var device = Open(Alice);
        device.WaitFor("Prescription refill");
        device.Do("row Prescription refill");
        device.WaitFor("To: Dr. Alice Morgan");
        device.Do("setting Token Bearer expired");
        // With a bad token, returning to the box fails its call, and that failure sends the user
        // to the login screen.
        device.Do("back");
        device.WaitFor("page: LoginScreen");

        // A second device signs in fresh, because the first is now on the login screen.
        using var other = Open(Alice);
        other.Do("tap " + Compose);
        other.WaitFor("page: NewMessage");
        other.Do("pick Select Patient Robert Brown");
        other.Do("type txtSubject Not sent");
        other.Do("type txtMessage Expired.");
        // The form is filled before the token is spoiled, so the send call itself is the one that
        // fails.
        other.Do("setting Token Bearer expired");
        other.Do("tap Send");
        other.WaitFor("page: LoginScreen");
    }

    [Fact]
    public async Task Compose_ChecksTheFormThenSendsToTheChosenPatient()
    {
        using var device = Open(Alice);
        var subject = "Physio referral " + Guid.NewGuid().ToString("N")[..6];

        device.Do("tap " + Compose);
        var screen = device.WaitFor("page: NewMessage");
        // The recipient picker lists only the provider's associated patients, in this order.
        Assert.Contains("items=James Wilson;Maria Garcia;Robert Brown", screen.Lines.Single(l => l.StartsWith("Picker#pickerToUserId")));
        device.Do("pick Select Patient Robert Brown");
        device.Do("tap Send");
        Assert.Contains("Please fill out both subject and message", device.Screen.Alert);
        // Sending with a recipient but no subject or body is stopped by an alert. Answering
        // Continue leaves the form open for editing.
        device.Do("answer Continue");
        device.Do("type txtSubject " + subject);
        device.Do("type txtMessage Please book two more sessions.");
        device.Do("tap Send");
        // A successful send closes the form and returns to Messages.
        device.WaitFor("page: Messages");

        Assert.Contains(subject, Subjects(await Get(await Api("robert.brown@example.com"), "messages/inbox")));
        device.Do("tap Sent");
        Assert.Contains(device.WaitFor(subject).Rows, r => r.StartsWith("To: Robert Brown"));
    }

    [Fact]
    public void Compose_WithoutAssociatedPatients_ShowsTheAlert()
    {
        using var device = Open("nina.ross@example.com");

        device.Do("tap " + Compose);
        // This account has no associated patients, so tapping compose brings up this alert.
        Assert.Contains("You don't have associated patients in SydaVex yet", device.Screen.Alert);
    }

    [Fact]
    public async Task MessagePatient_FromTheProfile_GoesToThatPatientOnly()
    {
        using var device = Open(Alice);
        var subject = "Lab visit " + Guid.NewGuid().ToString("N")[..6];

        device.Do("setting PersonId 10000000-0000-0000-0000-000000000011");
        // PersonId selects whose profile PatientProfile shows, and so which patient the message
        // goes to.
        device.Do("open PatientProfile");
        device.WaitFor("Label: Maria Garcia");
        device.Do("row Message Patient");
        // From the profile the picker is preset to that patient and offers no one else.
        Assert.Contains("Picker#pickerToUserId: Maria Garcia | title=Select Patient | items=Maria Garcia", device.WaitFor("page: NewMessage").Lines);
        device.Do("type txtSubject " + subject);
        device.Do("type txtMessage Please come in fasting.");
        device.Do("tap Send");
        // Sending from here returns to the profile, not to Messages.
        device.WaitFor("page: PatientProfile");
        Assert.Contains(subject, Subjects(await Get(await Api("maria.garcia@example.com"), "messages/inbox")));
    }

    [Fact]
    public async Task CancelCompose_ClosesThePageAndSendsNothing()
    {
        using var device = Open(Alice);
        var alice = await Api(Alice);
        // The sent count is read first, so the test can show that cancelling adds nothing.
        var sent = (int)(await Get(alice, "messages/sent"))["TotalNumberOfRecords"];

        device.Do("tap " + Compose);
        device.WaitFor("page: NewMessage");
        device.Do("type txtSubject Not sent");
        // The back-arrow icon cancels the form even with a subject typed.
        device.Do("tap round_arrow_back_white_48");
        Assert.Equal("Messages", device.WaitFor("page: Messages").Page);
        Assert.Equal(sent, (int)(await Get(alice, "messages/sent"))["TotalNumberOfRecords"]);
    }

    [Theory]
    [InlineData(null, "sfuibold")]
    [InlineData(false, "sfuibold")]
    [InlineData(true, "sfuiregular")]
    public void UnreadMessages_GetTheUnreadFont(bool? readFlag, string font)
    {
        // Read is derived from the nullable ReadFlag: null and false both count as unread and get
        // the bold font, and only true gets the regular one.
        var read = new Sydavex.Models.Message { ReadFlag = readFlag }.Read;

        // Both converters get the same value and must agree, so the sender and the subject change
        // font together.
        Assert.Equal(font, new Sydavex.MessageUnreadFromFontFamilyConverter().Convert(read, typeof(string), null, null));
        Assert.Equal(font, new Sydavex.MessageUnreadSubjectFontFamilyConverter().Convert(read, typeof(string), null, null));
    }
}
