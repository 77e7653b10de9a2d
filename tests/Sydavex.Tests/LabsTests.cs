/*
 * Exercises the provider's lab results on a device: the pending and reviewed tabs, paging, the
 * lab-type filter, patient search, refresh, the detail with its report download, and the handling
 * of an offline server or a bad token. Labs signs in and can send one setup command before the
 * page opens, because settings such as page size have to be in place before the first load. Tests
 * reduces each row to its test name so that order and membership can be compared. Api signs in
 * separately over HTTP to change server state behind the device, and any test that does so puts
 * the state back.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>Lab results: the list, its filters and the detail (seed: Seed/labs.json, main provider Dr. Alice Morgan).</summary>
[Collection("server")]
public class LabsTests(ServerFixture server)
{
    const string Maria = "10000000-0000-0000-0000-000000000011";
    /// <summary>
    /// One client is shared by all tests. Each Api call logs in again and puts the token on its own
    /// request, so no header is left on the client.
    /// </summary>
    static readonly HttpClient Http = new();

    /// <summary>Signs in as the main provider and opens LabResults as its caller does.</summary>
    Device Labs(string open = "LabResults PendingReview", string setup = null, ServerFixture own = null)
    {
        // A caller may pass its own fixture, so it can dispose that server while the device stays
        // open.
        var device = new Device(own ?? server);
        device.Do("type txtemail alice.morgan@example.com");
        device.Do("type txtpassword Provider#1");
        device.Do("tap Sign In");
        device.WaitFor("stack: BaseMasterDetailPage");
        // Setup runs after sign-in but before the page opens, so a setting such as page size
        // already applies to the first load.
        if (setup != null)
            device.Do(setup);
        device.Do("open " + open);
        device.WaitFor(" rows");
        return device;
    }

    /// <summary>
    /// Rows alternate label and value, so the value is the element right after 'Test:'. A row
    /// without that label yields null.
    /// </summary>
    static List<string> Tests(Screen screen) =>
        screen.Rows.Select(r => r.Split(" | ").SkipWhile(t => t != "Test:").ElementAtOrDefault(1)).ToList();

    /// <summary>Calls the API as the main provider, in a session of its own.</summary>
    async Task Api(string path, HttpMethod method)
    {
        var login = await Http.PostAsync(server.Root + "login", new StringContent("grant_type=password&username=alice.morgan@example.com&password=Provider%231"));
        var request = new HttpRequestMessage(method, server.Root + "api/v2.2" + path);
        // The login response's access_token becomes the bearer header of this one request.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
        await Http.SendAsync(request);
    }

    [Fact]
    public void PendingList_ShowsTheProvidersPendingResultsNewestFirst()
    {
        using var device = Labs();
        var screen = device.WaitFor("Chest X-Ray");
        // The first screen line carries the page title as its second ' | ' part.
        Assert.Equal("title=Lab and Reports", screen.Lines[0].Split(" | ")[1]);
        Assert.Equal(new[] { "Chest X-Ray", "Urinalysis", "Complete Blood Count", "Lipid Panel", "Basic Metabolic Panel", "Hemoglobin A1c" }, Tests(screen));
        // The full first row shows the label-value layout that Tests depends on.
        Assert.Equal("Patient: | Maria Garcia | DOB: | 04/12/1985 | Status: | Final | Test: | Chest X-Ray | Type: | Imaging | Date of Service: | 03/10/2024 | Facility: | Phoenix Imaging Center | Doctor: | Dr. Alice Morgan", screen.Rows[0]);
    }

    [Fact]
    public void SearchAndTabs_WhileOffline_ReportTheError()
    {
        Device device;
        // The private server is disposed when this using ends, so every later call fails as if the
        // device were offline, while the device keeps its session.
        using (var own = new ServerFixture())
            device = Labs(own: own);
        using (device)
        {
            device.Do("type searchPatientName garcia");
            foreach (var command in new[] { "enter searchPatientName", "tap btnTabReviewedP" })
            {
                var screen = device.Do(command);
                // The failure must be handled: no exception line in the log, the error toast shown
                // and the loader hidden again.
                Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
                Assert.True(screen.Has("toast: An error has occured.Please try again later."), screen.ToString());
                Assert.False(screen.Loader);
            }
        }
    }

    [Fact]
    public void ReviewedTab_ShowsReviewedResults()
    {
        using var device = Labs();
        device.Do("tap btnTabReviewedP");
        Assert.Equal(new[] { "Urine Culture", "Thyroid Panel" }, Tests(device.WaitFor("ReviewedLabResultView: 2 rows")));
    }

    [Fact]
    public void Paging_LastRowLoadsTheNextPage()
    {
        // With a page size of 4, the first load shows four of the six pending results, and
        // scrolling to the end fetches the other two.
        using var device = Labs(setup: "setting PageSize 4");
        device.WaitFor("PendingLabResultView: 4 rows");
        device.Do("scroll PendingLabResultView");
        device.WaitFor("PendingLabResultView: 6 rows");
    }

    [Fact]
    public void FilterByLabType_ReloadsBothTabsAndAllClearsIt()
    {
        using var device = Labs();
        var screen = device.Do("tap Filter");
        // The filter picker offers All plus each lab type.
        Assert.True(screen.Has("items=All;Blood;Urine;Imaging"), screen.ToString());
        device.Do("pick itemsPicker Urine");
        Assert.Equal(new[] { "Urinalysis" }, Tests(device.WaitFor("PendingLabResultView: 1 rows")));
        device.Do("tap btnTabReviewedP");
        // The reviewed tab is filtered too without picking again, because a pick reloads both
        // tabs.
        Assert.Equal(new[] { "Urine Culture" }, Tests(device.WaitFor("Urine Culture")));
        device.Do("tap Filter");
        // All clears the filter, which brings the reviewed tab back to both of its results.
        device.Do("pick itemsPicker All");
        device.WaitFor("ReviewedLabResultView: 2 rows");
    }

    [Fact]
    public void SearchByPatient_FiltersAndClearingShowsAll()
    {
        using var device = Labs();
        device.Do("type searchPatientName garcia");
        device.Do("enter searchPatientName");
        Assert.Equal(new[] { "Chest X-Ray", "Complete Blood Count" }, Tests(device.WaitFor("PendingLabResultView: 2 rows")));
        // Typing with no text empties the box, and that alone brings back all six rows without
        // pressing enter.
        device.Do("type searchPatientName");
        device.WaitFor("PendingLabResultView: 6 rows");
    }

    [Fact]
    public async Task PullToRefresh_ReloadsTheTab()
    {
        using var device = Labs();
        device.WaitFor("PendingLabResultView: 6 rows");
        // The review is done through the API, so the device shows the change only after the
        // refresh below.
        await Api("/provider/labresult/105/review", HttpMethod.Put);
        try
        {
            device.Do("refresh PendingLabResultView");
            Assert.DoesNotContain("Hemoglobin A1c", Tests(device.WaitFor("PendingLabResultView: 5 rows")));
        }
        finally
        {
            // The result is reopened in finally, so the shared seed is restored even when the
            // assertion fails.
            await Api("/provider/labresult/105/open", HttpMethod.Put);
        }
    }

    [Fact]
    public void OpenResult_LoadsTheLabReportWithAWebToken()
    {
        using var device = Labs();
        device.Do("row Chest X-Ray");
        var screen = device.WaitFor("title=Chest X-Ray - Maria Garcia");
        Assert.Equal("LabResultDetail", screen.Page);
        // The report is shown in a web view whose address carries a webtoken query value.
        Assert.True(screen.Has("app/labs?webtoken="), screen.ToString());
        Assert.True(screen.Has("Button#btnMarkReviewed: Mark as Reviewed"), screen.ToString());
    }

    [Fact]
    public void MarkReviewedThenOpenResult_MoveTheResultBetweenTabs()
    {
        using var device = Labs();
        device.Do("row Lipid Panel");
        device.WaitFor("title=Lipid Panel - Linda Johnson");
        device.Do("tap Mark as Reviewed");
        Assert.DoesNotContain("Lipid Panel", Tests(device.WaitFor("PendingLabResultView: 5 rows")));
        device.Do("tap btnTabReviewedP");
        device.Do("row Lipid Panel");
        device.WaitFor("title=Lipid Panel - Linda Johnson");
        // Open Result on the reviewed tab moves the result back, so the test ends with both tabs
        // as they were seeded.
        device.Do("tap Open Result");
        Assert.DoesNotContain("Lipid Panel", Tests(device.WaitFor("ReviewedLabResultView: 2 rows")));
        device.Do("tap btnTabPendingR");
        Assert.Contains("Lipid Panel", Tests(device.WaitFor("PendingLabResultView: 6 rows")));
    }

    [Fact]
    public void PatientLabs_ShowOnlyThatPatientsOutpatientResults()
    {
        // Opened with a person id and a further argument, the page shows the outpatient title,
        // only that patient's results and no search box.
        using var device = Labs("LabResults " + Maria + " 2");
        var screen = device.WaitFor("Complete Blood Count");
        Assert.Contains("title=Outpatient Lab and Reports", screen.Lines[0]);
        Assert.Equal(new[] { "Complete Blood Count" }, Tests(screen));
        Assert.Null(screen.Value("searchPatientName"));
    }

    [Fact]
    public void ReportLink_IsDownloadedAsThePageTitleAndOpened()
    {
        using var device = Labs();
        device.Do("row Urinalysis");
        device.WaitFor("title=Urinalysis - James Wilson");
        device.Do("tap Download Report");
        var screen = device.WaitFor("opened: ");
        // The report is saved under Downloads, named after the page title with a .pdf extension,
        // and that path is the one opened. %PDF is the PDF file header.
        var file = Path.Combine(device.DataDir, "Downloads", "Urinalysis - James Wilson.pdf");
        Assert.True(screen.Has(file), screen.ToString());
        Assert.StartsWith("%PDF", File.ReadAllText(file));
    }

    [Fact]
    public void WrongToken_GoesToTheLoginScreen()
    {
        // Signs in by hand instead of through Labs, because Labs waits for rows that never appear
        // when the load is rejected.
        using var device = new Device(server);
        device.Do("type txtemail alice.morgan@example.com");
        device.Do("type txtpassword Provider#1");
        device.Do("tap Sign In");
        device.WaitFor("stack: BaseMasterDetailPage");
        device.Do("setting Token Bearer expired");
        device.Do("open LabResults PendingReview");
        Assert.Equal("LoginScreen", device.WaitFor("page: LoginScreen").Page);
    }
}
