using System.Net;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>Provider book: the directory, a patient's provider team and the provider page (seed: core providers).</summary>
[Collection("server")]
public class ProviderBookTests(ServerFixture server)
{
    const string Robert = "10000000-0000-0000-0000-000000000014", Sophia = "10000000-0000-0000-0000-000000000017";
    static readonly HttpClient Http = new();

    /// <summary>Signs in as Dr. Alice Morgan and opens ProviderBook as its caller does.</summary>
    Device Book(string open = "ProviderBook", string setup = null, string until = " rows")
    {
        var device = new Device(server);
        device.Do("type txtemail alice.morgan@example.com");
        device.Do("type txtpassword Provider#1");
        device.Do("tap Sign In");
        device.WaitFor("stack: BaseMasterDetailPage");
        if (setup != null)
            device.Do(setup);
        device.Do("open " + open);
        device.WaitFor(until);
        return device;
    }

    static List<string> Names(Screen screen) => screen.Rows.Select(r => r.Split(" | ")[0]).ToList();

    async Task<string> Token()
    {
        var login = await Http.PostAsync(server.Root + "login", new StringContent("grant_type=password&username=alice.morgan@example.com&password=Provider%231"));
        return JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString();
    }

    async Task<HttpResponseMessage> Get(string url, string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, server.Root + url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await Http.SendAsync(request);
    }

    async Task<List<string>> BookNames(string query, string token = null)
    {
        var response = await Get("api/v2.2/providerteam/providerbook" + query, token ?? await Token());
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())["Results"].AsArray().Select(r => r["ProviderFullName"].ToString()).ToList();
    }

    [Fact]
    public async Task Book_ShowsTheServersDirectoryWithPracticeAndSpecialty()
    {
        using var device = Book();
        var screen = device.WaitFor("Dr. Alice Morgan");
        Assert.Equal("ProviderBook | title=Provider Book", screen.Lines[0][6..]);
        Assert.Equal(await BookNames(""), Names(screen));
        Assert.Contains("Dr. Daniel Chen | Lakeside Family Practice | Cardiology", screen.Rows);
    }

    [Fact]
    public void Search_NarrowsByNameAndClearingShowsAllAgain()
    {
        using var device = Book();
        var all = Names(device.WaitFor("Dr. Alice Morgan"));
        Assert.Equal(new[] { "Dr. Daniel Chen" }, Names(device.Do("type searchPatientName chen")));
        var screen = device.Do("type searchPatientName nobody");
        Assert.Empty(screen.Rows);
        Assert.True(screen.Has("You have no information to show"), screen.ToString());
        screen = device.Do("type searchPatientName");
        Assert.Equal(all, Names(screen));
        Assert.False(screen.Has("You have no information to show"), screen.ToString());
    }

    [Fact]
    public void Paging_LastRowLoadsTheNextPageAndPullToRefreshReloadsTheFirst()
    {
        using var device = Book(setup: "setting PageSize 4");
        device.WaitFor("ProviderBookListLabResultView: 4 rows");
        device.Do("scroll ProviderBookListLabResultView");
        var names = Names(device.WaitFor("ProviderBookListLabResultView: 6 rows"));
        Assert.Equal(names.Distinct(), names);
        var screen = device.Do("refresh ProviderBookListLabResultView");
        Assert.True(screen.Has("ProviderBookListLabResultView: 4 rows") && !screen.Has("refreshing"), screen.ToString());
    }

    [Fact]
    public void PatientTeam_ShowsOnlyThatPatientsProviders()
    {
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
        Assert.Matches(@"^Web#Browser: http://127\.0\.0\.1:\d+/app/ProviderDetails\?webtoken=[0-9a-f]+&id=5 \|", screen.Lines.First(l => l.StartsWith("Web#")));
        Assert.True(screen.Has("Button#btnCallProvider: Call Provider"), screen.ToString());
    }

    [Fact]
    public void ExpiredToken_GoesToLogin()
    {
        using var device = Book(setup: "setting Token Bearer expired", until: "page: LoginScreen");
        Assert.Equal("LoginScreen", device.Screen.Page);
    }

    [Fact]
    public async Task KeywordFilter_MatchesNamesOnlyIgnoringCase()
    {
        Assert.Equal(new[] { "Dr. Alice Morgan" }, await BookNames("?keyword=MORGAN"));
        Assert.Empty(await BookNames("?keyword=Cardiology"));
    }

    [Fact]
    public async Task Paging_PagesCoverTheBookWithoutRepeats()
    {
        var token = await Token();
        var all = await BookNames("", token);
        var pages = new List<string>();
        for (var page = 1; page <= (all.Count + 3) / 4 + 1; page++)
            pages.AddRange(await BookNames($"?page={page}&pageSize=4", token));
        Assert.Equal(all, pages);
    }

    [Fact]
    public async Task PatientTeam_ComesFromTheProviderPatientLinks()
    {
        var token = await Token();
        async Task<List<string>> Team(string person) =>
            JsonNode.Parse(await (await Get("api/v2.2/providerteam/providerbook/bypatient/" + person + "?keyword=dr", token)).Content.ReadAsStringAsync())["Results"].AsArray().Select(r => r["ProviderFullName"].ToString()).ToList();
        Assert.Equal(new[] { "Dr. Alice Morgan", "Dr. Daniel Chen" }, await Team(Robert));
        Assert.Empty(await Team(Sophia));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("api/v2.2/providerteam/providerbook/bypatient/" + Robert, "expired")).StatusCode);
    }

    [Fact]
    public async Task ProviderPage_NeedsAWebTokenAndAKnownProvider()
    {
        var token = await Token();
        var web = JsonNode.Parse(await (await Get("api/v2.2/account/getwebtoken", token)).Content.ReadAsStringAsync())["Message"].ToString();
        Assert.Contains("<title>Dr. Priya Patel</title>", await Http.GetStringAsync(server.Root + "app/ProviderDetails?webtoken=" + web + "&id=3"));
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync(server.Root + "app/ProviderDetails?webtoken=" + web + "&id=99")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Http.GetAsync(server.Root + "app/ProviderDetails?webtoken=" + token + "&id=3")).StatusCode);
    }
}
