/*
 * Exercises video calling through the server's VideoHub, using either two signed-in devices or one
 * device and a HubClient that connects the way the app does. SignIn waits for the dashboard,
 * OnProviderPage brings the caller to a provider's detail page, and Ring starts a call and waits
 * until both sides have settled. BothBack checks where each side lands after a call ends, and it
 * leaves both devices ready for another Ring. Hub gets an EMR access token through the REST API
 * and opens a HubClient, which queues the events it receives so tests can read them in order with
 * Next. Several tests dispose a private server partway through a call.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Microsoft.AspNet.SignalR.Client;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>
/// Video calls through the server's VideoHub: two devices (or a device and a hub client as the app opens it). Dr. Owen
/// Walsh, who must be offline, never signs in on a device; Dr. Priya Patel signs in only for sleep.
/// </summary>
[Collection("server")]
public class VideoCallTests(ServerFixture server)
{
    const string Alice = "alice.morgan@example.com", Daniel = "daniel.chen@example.com", Priya = "priya.patel@example.com";
    /// <summary>
    /// Plain passwords for the seeded providers, keyed by email; EmrToken escapes them for the form
    /// body.
    /// </summary>
    static readonly Dictionary<string, string> Passwords = new() { [Alice] = "Provider#1", [Daniel] = "Provider#2", [Priya] = "Provider#3" };
    static readonly HttpClient Http = new();

    Device SignIn(string email, Device device = null, ServerFixture own = null)
    {
        // Passing a device signs in again on that device, as after a sign-out.
        device ??= new Device(own ?? server);
        device.Do("type txtemail " + email);
        device.Do("type txtpassword " + Passwords[email]);
        device.Do("tap Sign In");
        // The unread messages button shows only once the dashboard has loaded, so the wait ends
        // there.
        device.WaitFor("Button: Unread Messages (");
        return device;
    }

    /// <summary>Dr. Alice Morgan on a provider's page, where "Call Provider" is.</summary>
    Device OnProviderPage(string provider = "Dr. Daniel Chen", ServerFixture own = null)
    {
        var device = SignIn(Alice, own: own);
        // The caller reaches the provider book through the dashboard button.
        device.Do("tap Go to Provider book");
        device.WaitFor(provider);
        device.Do("row " + provider);
        device.WaitFor("Button#btnCallProvider: Call Provider");
        return device;
    }

    /// <summary>Alice calls Daniel (on his Dashboard) and both call pages show with their loaders gone.</summary>
    static void Ring(Device alice, Device daniel)
    {
        alice.Do("tap Call Provider");
        daniel.WaitFor("page: CallReceiving");
        // Both loaders must be off before a test taps anything, so each side waits for that.
        alice.WaitFor("loader: off");
        daniel.WaitFor("loader: off");
    }

    static void BothBack(Device alice, Device daniel)
    {
        // After a call ends, the caller is back on the provider's page and the callee on its
        // Dashboard, which is where Ring expects them.
        Assert.Equal("ProviderBookDetail", alice.WaitFor("page: ProviderBookDetail").Page);
        Assert.Equal("Dashboard", daniel.WaitFor("page: Dashboard").Page);
    }

    [Fact]
    public async Task Connect_OnTheDashboardTheUserCanBeRungAndAForeignTokenIsUnauthorized()
    {
        using var alice = SignIn(Alice);
        using var daniel = await Hub(Daniel);
        // CallUser takes the callee's email first and the caller's email last.
        await daniel.Invoke("CallUser", Alice, "", Daniel);
        Assert.True(alice.WaitFor("page: CallReceiving").Has("Label: Dr. Daniel Chen is calling you..."), alice.Screen.ToString());
        // Declining the ring returns the device to its Dashboard.
        await daniel.Invoke("Decline", Alice);
        alice.WaitFor("page: Dashboard");
        // A Dashboard built while the session names another user sends that user's e-mail with Alice's EMR token.
        alice.Do("setting UserName " + Daniel);
        // Reopening Dashboard reconnects with the swapped email, which the hub refuses.
        alice.Do("open Dashboard");
        Assert.Equal("Error | Unauthorized access! | buttons=OK", alice.WaitFor("alert: ").Alert);
    }

    [Fact]
    public void Call_RingsTheOtherUserWithBothNamesAndHidesBothLoaders()
    {
        using var alice = OnProviderPage();
        using var daniel = SignIn(Daniel);
        Ring(alice, daniel);
        Assert.Equal("Calling", alice.Screen.Page);
        Assert.True(alice.Screen.Has("Label: Calling Dr. Daniel Chen..."), alice.Screen.ToString());
        Assert.True(daniel.Screen.Has("Label: Dr. Alice Morgan is calling you..."), daniel.Screen.ToString());
    }

    [Fact]
    public void Accept_OpensOneSessionOnBothSidesAndTheCameraSwitches()
    {
        using var alice = OnProviderPage();
        using var daniel = SignIn(Daniel);
        Ring(alice, daniel);
        daniel.Do("tap btnAcceptCall");
        // Accepting opens a session whose 32-hex-digit id and camera appear in the video label.
        var session = daniel.WaitFor("Label#video: Video session").Value("video");
        Assert.Matches("^Video session [0-9a-f]{32}, front camera$", session);
        // Both sides must show the same session id.
        Assert.Equal(session, alice.WaitFor("Label#video:").Value("video"));
        Assert.True(alice.Screen.Has("Label: Video call with Dr. Daniel Chen"), alice.Screen.ToString());
        // Each tap of switch_black toggles the camera, so two taps bring back the front camera.
        Assert.Equal(session.Replace("front", "back"), alice.Do("tap switch_black").Value("video"));
        Assert.Equal(session, alice.Do("tap switch_black").Value("video"));
    }

    [Fact]
    public void ServerGoneWhileRinging_TheCallPagesKeepWaiting()
    {
        Device alice, daniel;
        using (var own = new ServerFixture())
        {
            // Both devices sign in against the private server, which is disposed once the ring has
            // reached the callee.
            alice = OnProviderPage(own: own);
            daniel = SignIn(Daniel, own: own);
            alice.Do("tap Call Provider");
            daniel.WaitFor("page: CallReceiving");
        }
        using (alice)
        using (daniel)
        {
            // Each side says Ready every two seconds while its loader shows.
            Assert.DoesNotContain(daniel.Do("wait 2500").Log, l => l.StartsWith("!! exception"));
            // The caller's short wait only collects its log, which must also be free of exceptions
            // after the failed sends.
            Assert.DoesNotContain(alice.Do("wait 100").Log, l => l.StartsWith("!! exception"));
        }
    }

    [Fact]
    public void DeclineAfterTheServerHasGone_SaysSoAndHidesTheLoader()
    {
        Device alice, daniel;
        using (var own = new ServerFixture())
        {
            alice = OnProviderPage(own: own);
            daniel = SignIn(Daniel, own: own);
            Ring(alice, daniel);
        }
        using (alice)
        using (daniel)
        {
            // Declining with no server must end in an error alert and a hidden loader rather than
            // an exception.
            var screen = daniel.Do("tap btnDeclineCall");
            Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
            Assert.StartsWith("Error | ", daniel.WaitFor("alert: ").Alert);
            Assert.False(daniel.Screen.Loader);
        }
    }

    [Fact]
    public void DeclineOrCancel_ClosesBothCallPages()
    {
        using var alice = OnProviderPage();
        using var daniel = SignIn(Daniel);
        Ring(alice, daniel);
        daniel.Do("tap btnDeclineCall");
        BothBack(alice, daniel);
        // The second ring reuses the same devices, which works only because both returned to their
        // starting pages.
        Ring(alice, daniel);
        // This time the caller cancels, which must close both call pages too.
        alice.Do("tap btnEndCall");
        BothBack(alice, daniel);
    }

    [Fact]
    public void HangUp_EndsTheVideoOnBothSides()
    {
        using var alice = OnProviderPage();
        using var daniel = SignIn(Daniel);
        Ring(alice, daniel);
        daniel.Do("tap btnAcceptCall");
        alice.WaitFor("Label#video:");
        // During the video, the callee's decline button hangs up for both sides.
        daniel.Do("tap btnDeclineCall");
        BothBack(alice, daniel);
    }

    [Fact]
    public void CalleeNotConnected_ShowsTheServersMessageAndEndCallGoesBack()
    {
        // This provider is never connected, so the server reports the callee as unavailable.
        using var alice = OnProviderPage("Dr. Owen Walsh");
        alice.Do("tap Call Provider");
        // The server's message replaces the calling text, and the loader goes away.
        Assert.Equal("Calling", alice.WaitFor("Label: Dr. Owen Walsh is not available for a video call right now. Please try again later.").Page);
        Assert.False(alice.Screen.Loader);
        alice.Do("tap btnEndCall");
        alice.WaitFor("page: ProviderBookDetail");
    }

    [Fact]
    public async Task CallNotification_OpensCallReceivingForTheCaller()
    {
        using var daniel = SignIn(Daniel);
        // The caller connects as a hub client so that the start of the video can be seen on its
        // side.
        using var alice = await Hub(Alice);
        // The back end names the caller in calleeUsername.
        daniel.Do("push {\"notificationTypeId\":9,\"calleeUsername\":\"" + Alice + "\",\"calleeUserFullName\":\"Dr. Alice Morgan\",\"message\":\"Dr. Alice Morgan called you\"}");
        // The pushed notification opens the receiving page and shows its message.
        Assert.True(daniel.WaitFor("page: CallReceiving").Has("Label: Dr. Alice Morgan called you"), daniel.Screen.ToString());
        daniel.WaitFor("loader: off");
        daniel.Do("tap btnAcceptCall");
        // Accepting sends startVideo to the caller; its first two arguments are the callee's video
        // label and email.
        Assert.StartsWith("startVideo(Video call with Dr. Daniel Chen|" + Daniel + "|", alice.Next());
        daniel.WaitFor("Label#video:");
    }

    [Fact]
    public async Task SleepAndResume_EndAndRestartTheConnection()
    {
        using var priya = SignIn(Priya);
        using var alice = await Hub(Alice);
        priya.Do("sleep");
        // The pause gives the server time to drop the sleeping connection before the call.
        await Task.Delay(500);
        await alice.Invoke("CallUser", Priya, "", Alice);
        // While the callee sleeps, the caller is told it is unavailable.
        Assert.StartsWith("showMessage(Dr. Priya Patel is not available", alice.Next());
        priya.Do("resume");
        // The test waits for the loader to go off after resuming before ringing again.
        priya.WaitFor("loader: off");
        await alice.Invoke("CallUser", Priya, "", Alice);
        // Now the call goes through: the caller gets openCallerWindow and the callee its receiving
        // page.
        Assert.StartsWith("openCallerWindow(", alice.Next());
        priya.WaitFor("page: CallReceiving");
    }

    [Fact]
    public async Task SignOut_LeavesTheLoginScreenQuietAndAfterSigningInAgainTheUserCanBeRung()
    {
        using var alice = SignIn(Alice);
        alice.Do("menu");
        alice.Do("tap Sign out");
        alice.Do("answer Yes");
        alice.WaitFor("page: LoginScreen");
        // Leaving and returning rebuilds the login screen, which must not show an alert about the
        // connection the sign-out already stopped.
        alice.Do("tap Forgot password?");
        alice.Do("back");
        // The login screen ends the connection that the sign-out already stopped: nothing to show.
        Assert.Null(alice.Do("wait 1000").Alert);
        // Signing in again on the same device must reconnect, so the hub call below reaches it.
        SignIn(Alice, alice);
        using var daniel = await Hub(Daniel);
        await daniel.Invoke("CallUser", Alice, "", Daniel);
        alice.WaitFor("page: CallReceiving");
    }

    async Task<string> EmrToken(string email)
    {
        // The password is escaped because the form body is built as a raw string.
        var login = await Http.PostAsync(server.Root + "login", new StringContent($"grant_type=password&username={email}&password={Uri.EscapeDataString(Passwords[email])}"));
        var request = new HttpRequestMessage(HttpMethod.Get, server.Root + "api/v2.2/account/getemraccesstoken");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
        // The token comes back in the Message field of the reply.
        return JsonNode.Parse(await (await Http.SendAsync(request)).Content.ReadAsStringAsync())["Message"].ToString();
    }

    async Task<HubClient> Hub(string email)
    {
        // The caller owns the returned client and must dispose it.
        var client = new HubClient(server.Root, email, await EmrToken(email));
        await client.Connect();
        return client;
    }

    /// <summary>A connection to the hub as SignalRClient opens it; each event it gets is queued as "name(arg|arg|..)".</summary>
    sealed class HubClient : IDisposable
    {
        readonly HubConnection _hub;
        readonly IHubProxy _proxy;
        /// <summary>
        /// Events arrive on SignalR threads, and the blocking queue hands them to the test thread
        /// in arrival order.
        /// </summary>
        readonly BlockingCollection<string> _events = new();

        public HubClient(string root, string email, string token)
        {
            // The connection's query values carry the email, a type value and the EMR token.
            _hub = new HubConnection(root, new Dictionary<string, string> { ["email"] = email, ["type"] = "2", ["accesstoken"] = token });
            // The proxy and its handlers are set up before Start, because the client does not
            // allow creating proxies on a started connection.
            _proxy = _hub.CreateHubProxy("VideoHub");
            foreach (var name in new[] { "openCallerWindow", "startVideo" })
                _proxy.On<string, string, string>(name, (a, b, c) => _events.Add($"{name}({a}|{b}|{c})"));
            _proxy.On<string, string>("showMessage", (a, b) => _events.Add($"showMessage({a}|{b})"));
        }

        public async Task Connect()
        {
            await _hub.Start();
            // The hub's Connect method is invoked only once the connection has started.
            await _proxy.Invoke("Connect");
        }

        public Task Invoke(string method, params object[] args) => _proxy.Invoke(method, args);

        /// <summary>
        /// Waits up to ten seconds for the next event; on a timeout it returns "nothing", so
        /// assertions fail with a readable value.
        /// </summary>
        public string Next() => _events.TryTake(out var e, 10000) ? e : "nothing";

        public void Dispose() => _hub.Dispose();
    }
}
