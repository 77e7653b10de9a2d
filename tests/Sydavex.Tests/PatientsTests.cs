/*
 * Drives a simulated app device through a signed-in provider's patient screens and checks what it
 * shows against the server's seeded data, often fetched a second time straight from the REST API.
 * Each test builds its device with Open, which signs in, runs an optional setting command, sets
 * the PersonId setting when given, opens a page and waits for it. Names, Token, Api and Search
 * supply the expected values. The shared fixture of the "server" collection serves every test
 * except the offline one, which builds a private ServerFixture and disposes it before using the
 * device.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

/// <summary>
/// Patients: the list, the profile and its menu, details, access requests and medical records (seed: core persons and
/// providerPatients, Seed/patients.json; Dr. Alice Morgan's patients, Emily Davis a network patient of her practice).
/// </summary>
[Collection("server")]
public class PatientsTests(ServerFixture server)
{
    /// <summary>
    /// Seeded person ids, used as PersonId settings, page arguments and API query values so the
    /// same person is looked up on both sides.
    /// </summary>
    const string Maria = "10000000-0000-0000-0000-000000000011", James = "10000000-0000-0000-0000-000000000012", Robert = "10000000-0000-0000-0000-000000000014",
        Nora = "10000000-0000-0000-0000-000000000019";
    /// <summary>
    /// One static client serves every API call in the class and carries no default headers, so each
    /// request sets its own bearer token.
    /// </summary>
    static readonly HttpClient Http = new();

    /// <summary>Signs in and opens a page as its caller does (PatientsList with the searched name and DOB, else Settings.PersonId first).</summary>
    Device Open(string open, string person = null, string setup = null, string user = "alice.morgan@example.com", string password = "Provider#1", string until = null,
        ServerFixture own = null)
    {
        // When own is given it replaces the shared fixture, so a test can sign in against a server
        // it later shuts down.
        var device = new Device(own ?? server);
        device.Do("type txtemail " + user);
        device.Do("type txtpassword " + password);
        device.Do("tap Sign In");
        // Waiting for the shell first means setup and PersonId are applied to the signed-in
        // session before the page that reads them is opened.
        device.WaitFor("stack: BaseMasterDetailPage");
        if (setup != null)
            device.Do(setup);
        if (person != null)
            device.Do("setting PersonId " + person);
        // The page name and its arguments go in one command, and the default wait uses only the
        // first word: "PatientsList null null" waits for "page: PatientsList".
        device.Do("open " + open);
        device.WaitFor(until ?? "page: " + open.Split(' ')[0]);
        return device;
    }

    /// <summary>
    /// Keeps the first " | " field of each row ("A | B | C" gives "A"), so rows are compared by
    /// name only.
    /// </summary>
    static List<string> Names(Screen screen) => screen.Rows.Select(r => r.Split(" | ")[0]).ToList();

    /// <summary>
    /// The default password is percent-encoded because it goes into a hand-built form body, and
    /// callers must pass theirs encoded the same way.
    /// </summary>
    async Task<string> Token(string user = "alice.morgan@example.com", string password = "Provider%231")
    {
        var login = await Http.PostAsync(server.Root + "login", new StringContent($"grant_type=password&username={user}&password={password}"));
        return JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString();
    }

    async Task<JsonNode> Api(string path, string token, HttpMethod method = null)
    {
        // path is appended after the versioned API prefix, so it must start with a slash.
        var request = new HttpRequestMessage(method ?? HttpMethod.Get, server.Root + "api/v2.2" + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // Returns the parsed body whatever the status code, so tests can assert on refusal
        // messages as well as results.
        return JsonNode.Parse(await (await Http.SendAsync(request)).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Lists full names in API order and tags network patients with " (network)"; the list test
    /// strips the tag again.
    /// </summary>
    async Task<List<string>> Search(string query) =>
        (await Api("/provider/patients?" + query, await Token()))["Results"].AsArray().Select(r => r["FullName"] + (r["IsNetworkPatient"].GetValue<bool>() ? " (network)" : "")).ToList();

    [Fact]
    public async Task List_PagesThePatientsWithNetworkFlagAndSearchNarrowsIt()
    {
        // PageSize 3 is set before the page opens, so the list loads three rows per page.
        using var device = Open("PatientsList null null", setup: "setting PageSize 3");
        Assert.Equal(3, device.WaitFor("AssociatedPatient: 3 rows").Rows.Count);
        // Each scroll to the end loads one more page, giving 3, then 6, then 7 rows, so the last
        // page holds the one remaining patient.
        device.Do("scroll AssociatedPatient");
        device.WaitFor("AssociatedPatient: 6 rows");
        device.Do("scroll AssociatedPatient");
        var screen = device.WaitFor("AssociatedPatient: 7 rows");
        // fetchAll returns every patient in one reply, and once the network tag is removed it must
        // match the paged list in order.
        Assert.Equal((await Search("includeNetworkPatients=true&fetchAll=true")).Select(n => n.Replace(" (network)", "")), Names(screen));
        Assert.Contains("Emily Davis | 07/17/2001 | Female | Network Patient", screen.Rows);
        Assert.Contains("Robert Brown | 11/05/1958 | Male", screen.Rows);

        // Reopening with a name fragment and a date of birth searches the list and leaves one
        // match.
        device.Do("open PatientsList garcia 04/12/1985");
        Assert.Equal(new[] { "Maria Garcia" }, Names(device.WaitFor("AssociatedPatient: 1 rows")));
    }

    [Fact]
    public void OpenPatient_SetsPersonIdAndShowsTheServersPersonAndMenu()
    {
        // The wait is for the row text itself, because the tap needs the row loaded.
        using var device = Open("PatientsList null null", until: "Robert Brown");
        device.Do("row Robert Brown");
        var screen = device.WaitFor("Label: Robert Brown");
        Assert.Equal("PatientProfile", screen.Page);
        Assert.True(screen.Has("Label: 11/05/1958") && screen.Has("Label: Male"), screen.ToString());
        Assert.Equal(new[] { "Outpatient Lab and Reports", "Inpatient Records and Reports", "Patient Medical Records", "Patient Details", "Call Patient",
            "Message Patient", "Video Call Patient", "Provider Team", "Health Profile", "Download health Profile", "Health Questionaire" }, screen.Rows);
        // Opening the profile must also persist the chosen id to settings.json in the device's
        // data directory.
        Assert.Contains(Robert, File.ReadAllText(Path.Combine(device.DataDir, "settings.json")));
    }

    [Fact]
    public async Task NetworkPatient_RequestAccessRecordsItAndCancelDoesNot()
    {
        // Dr. Daniel Chen: Dr. Morgan's patients are his network patients.
        using var device = Open("PatientsList null null", user: "daniel.chen@example.com", password: "Provider#2");
        // For this second provider, the rows are network patients, so tapping one opens the access
        // request page instead of the profile.
        device.WaitFor("Linda Johnson");
        device.Do("row Linda Johnson");
        var screen = device.WaitFor("page: PatientDetailRequest");
        Assert.True(screen.Has("You are not authorize to view this patient") && screen.Has("Label: Linda Johnson") && screen.Has("Label: 01/22/1990"), screen.ToString());
        // Cancel must return to the list without sending a request, which the API calls below
        // confirm.
        device.Do("tap Cancel");
        device.WaitFor("page: PatientsList");
        device.Do("row James Wilson");
        device.WaitFor("page: PatientDetailRequest");
        device.Do("tap Request Access");
        device.WaitFor("page: PatientsList");

        var token = await Token("daniel.chen@example.com", "Provider%232");
        // The tapped request is now pending, so a second one sent through the API is refused with
        // this message.
        Assert.Equal("An access request for this patient is already pending.", (await Api("/provider/patient/requestaccess?personId=" + James, token, HttpMethod.Post))["Message"].ToString());
        // A person with no earlier request still succeeds, so the refusal above comes from the
        // tap.
        Assert.True((bool)(await Api("/provider/patient/requestaccess?personId=10000000-0000-0000-0000-000000000013", token, HttpMethod.Post))["IsSuccess"]);
    }

    [Fact]
    public void ProfileMenu_OpensEachPageAndCallsTheNumber()
    {
        using var device = Open("PatientProfile", Robert);
        device.WaitFor("Label: Robert Brown");
        // Call Patient only opens a tel: link, so the device stays on the profile.
        Assert.True(device.Do("row Call Patient").Has("opened: tel:6025550114"), device.Screen.ToString());
        foreach (var (row, page) in new[] { ("Outpatient Lab and Reports", "LabResults"), ("Inpatient Records and Reports", "LabResults"), ("Patient Medical Records", "MedicalRecords"),
            ("Patient Details", "PatientDetail"), ("Message Patient", "NewMessage"), ("Provider Team", "ProviderBook"), ("Health Profile", "HealthProfile"), ("Health Questionaire", "HealthQuestionnaire") })
        {
            // Each menu row must open its page, and back must land on the profile again before the
            // next row is tried.
            device.Do("row " + row);
            device.WaitFor("page: " + page);
            device.Do("back");
            device.WaitFor("page: PatientProfile");
        }
    }

    [Fact]
    public void ProfileMenu_WithoutPhoneOrAccount_ShowsTheAlerts()
    {
        // This seeded person has no phone and no account, so both rows answer with alerts instead
        // of opening pages.
        using var device = Open("PatientProfile", Nora);
        device.WaitFor("Label: Nora Quinn");
        Assert.Contains("Phone number is not available", device.Do("row Call Patient").Alert);
        // The first alert must be dismissed before the next row can be tapped.
        device.Do("answer OK");
        Assert.Contains("This patient is not registered with SydaVex", device.Do("row Message Patient").Alert);
    }

    [Fact]
    public void Details_ShowTheServersRecordFormatted()
    {
        using var device = Open("PatientProfile", Robert);
        device.Do("row Patient Details");
        var screen = device.WaitFor("txtFirstName: Robert");
        // Reads the shown field values in this order: city, state and zip are joined into one
        // field, and the phone is formatted with the extension kept separate.
        var values = new[] { "txtLastName", "txtDob", "txtGender", "txtEmail", "txtStreetAddress", "txtAddress", "txtPhone", "txtExt" }.Select(screen.Value);
        Assert.Equal(new[] { "Brown", "11/05/1958", "Male", "robert.brown@example.com", "310 Central Ave", "Phoenix, AZ - 85012", "(602) 555-0114", "204" }, values);
    }

    [Fact]
    public void Details_WithoutZipOrPhone_KeepTheSeparatorAndLeaveThePhoneEmpty()
    {
        using var device = Open("PatientDetail " + Nora);
        var screen = device.WaitFor("txtFirstName: Nora");
        // With no zip the " - " separator stays at the end, and the missing phone leaves both the
        // phone and extension fields empty.
        Assert.Equal(new[] { "Glendale, AZ - ", "", "" }, new[] { "txtAddress", "txtPhone", "txtExt" }.Select(screen.Value));
    }

    [Fact]
    public async Task Records_PageRefreshAndShowTheEmptyState()
    {
        // PageSize 2 splits the four shared records into two pages.
        using var device = Open("MedicalRecords " + Maria, setup: "setting PageSize 2");
        var screen = device.WaitFor("SharedMedicalRecords: 2 rows");
        // Row columns are record name, type, expiry and access state.
        Assert.Equal("Annual Physical 2024 | Clinical Summary | Expires: 12/31/2030 | Granted", screen.Rows[0]);
        device.Do("scroll SharedMedicalRecords");
        screen = device.WaitFor("SharedMedicalRecords: 4 rows");
        // This local shadows the fixture and holds the API's own record list, which the paged list
        // must match in order.
        var server = (await Api($"/provider/ehr/shared?personId={Maria}", await Token()))["Results"].AsArray();
        Assert.Equal(server.Select(r => r["EhrName"].ToString()), Names(screen));
        // A record whose expiry has passed shows as Expired.
        Assert.Equal("Knee MRI | Imaging Report | Expires: 01/31/2023 | Expired", screen.Rows[3]);
        // Refresh reloads only the first page and must finish with the refreshing indicator gone.
        screen = device.Do("refresh SharedMedicalRecords");
        Assert.True(screen.Has("SharedMedicalRecords: 2 rows") && !screen.Has("refreshing"), screen.ToString());

        // A person with no shared records shows zero rows and the empty-state text.
        device.Do("open MedicalRecords " + James);
        Assert.True(device.WaitFor("SharedMedicalRecords: 0 rows").Has("You have no information to show"), device.Screen.ToString());
    }

    [Fact]
    public void RecordWithAccess_LoadsTheEhrPageAndDownloadsItsPdf()
    {
        using var device = Open("MedicalRecords " + Maria);
        device.Do("row Annual Physical 2024");
        var screen = device.WaitFor("title=Annual Physical 2024 - Maria Garcia");
        // Dropping the first six characters of the top line leaves only the page name and its
        // title.
        Assert.Equal("MedicalRecordDetail | title=Clinical Summary", screen.Lines[0][6..]);
        // The record loads in a web view from the local server, with a hexadecimal web token and
        // the record id in the URL.
        Assert.Matches(@"^Web#Browser: http://127\.0\.0\.1:\d+/app/ehr\?webtoken=[0-9a-f]+&ehrId=701 \|", screen.Lines.First(l => l.StartsWith("Web#")));
        device.Do("tap Download PDF");
        // The PDF is saved in the device's Downloads folder under the page title and then opened
        // by file URL.
        var pdf = Path.Combine(device.DataDir, "Downloads", "Annual Physical 2024 - Maria Garcia.pdf");
        device.WaitFor("opened: file://" + pdf);
        // %PDF is the signature every PDF file starts with.
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));
    }

    [Fact]
    public void RecordWithoutAccess_RequestsItAndThenShowsPending()
    {
        using var device = Open("MedicalRecords " + Maria);
        // A record with a pending request only informs, while a record without access offers a
        // Request answer.
        Assert.Contains("pending, waiting for Patient's approval", device.Do("row Cardiology Consult").Alert);
        device.Do("answer Continue");
        Assert.Contains("You do not have access to this medical record", device.Do("row Hospital Discharge").Alert);
        device.Do("answer Request");
        var screen = device.WaitFor("Access request sent successfully");
        // Once the request is sent, the third row changes to Pending Access in place, and tapping
        // it again gives the pending alert.
        Assert.Equal("Hospital Discharge | Discharge Summary | No expiry date | Pending Access", screen.Rows[2]);
        device.Do("answer Continue");
        Assert.Contains("pending, waiting for Patient's approval", device.Do("row Hospital Discharge").Alert);
    }

    [Fact]
    public void DownloadHealthProfile_DownloadsThePatientsReportAndOpensIt()
    {
        using var device = Open("PatientProfile", Maria);
        device.Do("row Download health Profile");
        // The health profile is saved under the person id rather than under a name.
        var pdf = Path.Combine(device.DataDir, "Downloads", Maria + ".pdf");
        Assert.Equal("PatientProfile", device.WaitFor("opened: file://" + pdf).Page);
        var text = File.ReadAllText(pdf);
        // PDF text operands are written in parentheses, so the checks look for those literal
        // strings in the raw file.
        Assert.Contains("(Health Profile - Maria Garcia)", text);
        Assert.Contains("(Allergies: Penicillin, Peanuts)", text);
    }

    [Theory]
    [InlineData("MedicalRecords " + Maria)]
    [InlineData("PatientsList null null")]
    public void ExpiredToken_GoesToLogin(string page)
    {
        // The bad token is set before the page opens, so its first request is refused and the app
        // falls back to the login screen; until waits for that screen instead of the page.
        using var device = Open(page, setup: "setting Token Bearer expired", until: "page: LoginScreen");
        Assert.Equal("LoginScreen", device.Screen.Page);
    }

    [Fact]
    public void NetworkPatient_RequestWhileOffline_ReportsTheError()
    {
        Device device;
        // The private server is disposed when this block ends, which leaves the device on the
        // request page with no server to reach.
        using (var own = new ServerFixture())
        {
            device = Open("PatientsList null null", user: "daniel.chen@example.com", password: "Provider#2", own: own);
            device.WaitFor("Linda Johnson");
            device.Do("row Linda Johnson");
            device.WaitFor("page: PatientDetailRequest");
        }
        using (device)
        {
            var screen = device.Do("tap Request Access");
            // The failed request must end in a toast with the loader hidden again.
            Assert.True(screen.Has("toast: An error has occured.Please try again later."), screen.ToString());
            Assert.False(screen.Loader);
        }
    }
}
