/*
 * Checks the provider directory screen against the server: the full book, search, paging and
 * refresh, a patient's provider team and a provider's web detail page. Book signs in with the
 * first seeded provider, runs an optional setup command, opens the page and waits until a list row
 * count appears. BookNames fetches the same directory straight from the API for comparison. One
 * test points the device at a private server and disposes it to see how search behaves once the
 * server is gone.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>Provider book: the directory, a patient's provider team and the provider page (seed: core providers).</summary>
[Collection("server")]
public class ProviderBookTests(ServerFixture server)
{
    const string Robert = "10000000-0000-0000-0000-000000000014";
    static readonly HttpClient Http = new();

    /// <summary>Signs in as Dr. Alice Morgan and opens ProviderBook as its caller does.</summary>
    Device Book(string open = "ProviderBook", string setup = null, string until = " rows", ServerFixture own = null)
    {
        // own lets a test point the device at a server it later disposes.
        var device = new Device(own ?? server);
        device.Do("type txtemail alice.morgan@example.com");
        device.Do("type txtpassword Provider#1");
        device.Do("tap Sign In");
        device.WaitFor("stack: BaseMasterDetailPage");
        if (setup != null)
            device.Do(setup);
        device.Do("open " + open);
        // The default " rows" matches the first row-count line of any list, which means the first
        // page has loaded.
        device.WaitFor(until);
        return device;
    }

    static List<string> Names(Screen screen) => screen.Rows.Select(r => r.Split(" | ")[0]).ToList();

    async Task<List<string>> BookNames()
    {
        // The password is percent-encoded because the form body is written by hand.
        var login = await Http.PostAsync(server.Root + "login", new StringContent("grant_type=password&username=alice.morgan@example.com&password=Provider%231"));
        var request = new HttpRequestMessage(HttpMethod.Get, server.Root + "api/v2.2/providerteam/providerbook");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
        var response = await Http.SendAsync(request);
        // Only ProviderFullName is kept from each result, in API order.
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())["Results"].AsArray().Select(r => r["ProviderFullName"].ToString()).ToList();
    }

    [Fact]
    public async Task Book_ShowsTheServersDirectoryWithPracticeAndSpecialty()
    {
        using var device = Book();
        var screen = device.WaitFor("Dr. Alice Morgan");
        Assert.Equal("ProviderBook | title=Provider Book", screen.Lines[0][6..]);
        // The screen must list the same names as the API, in the same order.
        Assert.Equal(await BookNames(), Names(screen));
        Assert.Contains("Dr. Daniel Chen | Lakeside Family Practice | Cardiology", screen.Rows);
    }

    [Fact]
    public void Search_NarrowsByNameAndClearingShowsAllAgain()
    {
        using var device = Book();
        var all = Names(device.WaitFor("Dr. Alice Morgan"));
        // Typing filters the list at once; a query with no match empties it and shows the
        // empty-state text.
        Assert.Equal(new[] { "Dr. Daniel Chen" }, Names(device.Do("type searchPatientName chen")));
        var screen = device.Do("type searchPatientName nobody");
        Assert.Empty(screen.Rows);
        Assert.True(screen.Has("You have no information to show"), screen.ToString());
        // Typing nothing clears the field, which must bring back the full list and hide the
        // empty-state text.
        screen = device.Do("type searchPatientName");
        Assert.Equal(all, Names(screen));
        Assert.False(screen.Has("You have no information to show"), screen.ToString());
    }

    [Fact]
    public void SearchButton_WhileOffline_ReportsTheError()
    {
        Device device;
        // The private server is gone once this statement ends, so the search below cannot reach
        // it.
        using (var own = new ServerFixture())
            device = Book(own: own);
        using (device)
        {
            device.Do("type searchPatientName chen");
            // enter submits the search, and the failed call must end in a toast, with no logged
            // exception and the loader hidden.
            var screen = device.Do("enter searchPatientName");
            Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
            Assert.True(screen.Has("toast: An error has occured.Please try again later."), screen.ToString());
            Assert.False(screen.Loader);
        }
    }

    [Fact]
    public void Paging_LastRowLoadsTheNextPageAndPullToRefreshReloadsTheFirst()
    {
        // PageSize 4 makes the first page four rows long, and one scroll loads the rest, six rows
        // in all.
        using var device = Book(setup: "setting PageSize 4");
        device.WaitFor("ProviderBookListLabResultView: 4 rows");
        device.Do("scroll ProviderBookListLabResultView");
        var names = Names(device.WaitFor("ProviderBookListLabResultView: 6 rows"));
        // No name may repeat, so the appended page must not bring back rows already shown.
        Assert.Equal(names.Distinct(), names);
        var screen = device.Do("refresh ProviderBookListLabResultView");
        // Pull to refresh drops back to the first four rows and must leave no refreshing
        // indicator.
        Assert.True(screen.Has("ProviderBookListLabResultView: 4 rows") && !screen.Has("refreshing"), screen.ToString());
    }

    [Fact]
    public void PatientTeam_ShowsOnlyThatPatientsProviders()
    {
        // A patient id argument switches the page to that patient's provider team, with its own
        // title.
        using var device = Book("ProviderBook " + Robert);
        var screen = device.WaitFor("Dr. Alice Morgan");
        Assert.Equal("ProviderBook | title=Provider Team", screen.Lines[0][6..]);
        Assert.Equal(new[] { "Dr. Alice Morgan", "Dr. Daniel Chen" }, Names(screen));
    }

    [Fact]
    public void Detail_LoadsTheProvidersPageWithAWebToken()
    {
        using var device = Book();
        device.WaitFor("Dr. Helen Brooks");
        device.Do("row Dr. Helen Brooks");
        var screen = device.WaitFor("title=Dr. Helen Brooks");
        Assert.Equal("ProviderBookDetail", screen.Page);
        // The detail page loads in a web view with a hexadecimal web token and the provider's id,
        // and the native call button sits beside it.
        Assert.Matches(@"^Web#Browser: http://127\.0\.0\.1:\d+/app/ProviderDetails\?webtoken=[0-9a-f]+&id=5 \|", screen.Lines.First(l => l.StartsWith("Web#")));
        Assert.True(screen.Has("Button#btnCallProvider: Call Provider"), screen.ToString());
    }

    [Fact]
    public void ExpiredToken_GoesToLogin()
    {
        // The expired token makes the first load fail and sends the app back to the login screen.
        using var device = Book(setup: "setting Token Bearer expired", until: "page: LoginScreen");
        Assert.Equal("LoginScreen", device.Screen.Page);
    }
}
