/*
 * Drives the app through the Device harness against the shared seeded server to check the patient
 * health profile and the health questionnaire, then checks a few model and view-model rules
 * directly without a device. Every device test starts from Open, which signs in, selects a patient
 * through the PersonId setting and waits until the first list has loaded. Section tests tap into
 * each list and go back, so one device visits every page in turn. The tests here only read from
 * the server, so they can share it with the rest of the collection.
 */
using System.Text;
using Sydavex.Models;
using Sydavex.Tests.Harness;
using Sydavex.ViewModels;
using Xunit;

namespace Sydavex.Tests;

/// <summary>A patient's health profile and health questionnaire (seed: Seed/healthprofile.json; Maria Garcia has records).</summary>
[Collection("server")]
public class HealthProfileTests(ServerFixture server)
{
    /// <summary>
    /// Seeded person ids. The first has records in every section. The second has none, which the
    /// empty-list test and the questionnaire's '--' answer rely on.
    /// </summary>
    const string Maria = "10000000-0000-0000-0000-000000000011", James = "10000000-0000-0000-0000-000000000012";

    /// <summary>Signs in, chooses the patient as the patient list does and opens the page as the patient profile does.</summary>
    Device Open(string page, string personId = Maria)
    {
        var device = new Device(server);
        device.Do("type txtemail alice.morgan@example.com");
        device.Do("type txtpassword Provider#1");
        device.Do("tap Sign In");
        // Settings and navigation are sent only after the master-detail stack is on screen, so
        // they act on a signed-in session.
        device.WaitFor("stack: BaseMasterDetailPage");
        // The page reads the patient from this device setting rather than from the open command,
        // so it must be set before opening.
        device.Do("setting PersonId " + personId);
        device.Do("open " + page);
        // The list status line contains ' rows' once loading finishes, so callers start from a
        // populated screen.
        device.WaitFor(" rows");
        return device;
    }

    [Fact]
    public void HealthProfile_EachSectionListsThePatientsRecords()
    {
        using var device = Open("HealthProfile");
        // The profile lists its sections in this fixed order. Only the text before the first ' | '
        // is compared, which is the section title.
        Assert.Equal(new[] { "Allergies", "Conditions", "History", "Files", "Immunizations", "Measurements", "Medications", "Procedures", "Results" },
            device.Screen.Rows.Select(r => r.Split(" | ")[0]));
        // Each tuple holds the row to tap, the page it must open, how many rows that page holds
        // and the text of one of its rows. Waiting on that text rather than the page name makes
        // sure the list has loaded before the rows are counted.
        foreach (var (section, page, count, last) in new[]
        {
            ("Allergies", "AllergyList", 2, "Peanuts | Source: Patient entered"), ("Conditions", "ConditionList", 2, "Asthma | Source: Patient entered"),
            ("History", "HistoryList", 2, "Breast cancer | Source: Patient entered"), ("Files", "FileList", 4, "scan.dcm | Added: 11/20/2023"),
            ("Immunizations", "ImmunizationList", 2, "Tdap | Lakeside Family Practice"), ("Measurements", "MeasurementList", 5, "72 bpm | Date: 03/05/2024"),
            ("Medications", "MedicationList", 2, "Albuterol | Source: Patient entered"), ("Procedures", "ProcedureList", 1, "Appendectomy | Source: Lakeside Family Practice"),
            ("Results", "ResultList", 2, "HbA1c | Source: Lakeside Family Practice")
        })
        {
            device.Do("row " + section);
            var screen = device.WaitFor(last);
            Assert.Equal(page, screen.Page);
            Assert.Equal(count, screen.Rows.Count);
            // Measurements is also refreshed, to check that reloading keeps the grouping. There
            // must be three type groups, the second row must be a weight entry and no refresh
            // indicator may be left on screen.
            if (section == "Measurements")
            {
                device.Do("refresh");
                Assert.Equal(new[] { "  group 0: Weight", "  group 1: Blood Pressure", "  group 2: Pulse" }, device.WaitFor("group 2").Lines.Where(l => l.StartsWith("  group ")));
                Assert.Equal("152 lbs | Date: 01/10/2024", device.Screen.Rows[1]);
                Assert.DoesNotContain("refreshing", device.Screen.ToString());
            }
            // Going back returns to the profile so the next tuple's row can be tapped.
            device.Do("back");
        }
    }

    [Fact]
    public void PatientWithoutRecords_SeesNoInformation()
    {
        using var device = Open("HealthProfile", James);
        device.Do("row Medications");
        // With no records the list page still opens and shows the empty-state text instead of
        // rows.
        Assert.Equal("MedicationList", device.WaitFor("You have no information to show").Page);
    }

    [Fact]
    public void Item_OpensItsDetailFromTheServer()
    {
        using var device = Open("HealthProfile");
        // Each detail is checked by a field value that the list row does not carry, so the wait
        // only succeeds once the detail itself has loaded.
        foreach (var (section, item, shown) in new[]
        {
            ("Allergies", "Penicillin", "Entry#txtReaction: Hives"), ("Conditions", "Hypertension", "Editor#txtConditionDetails: Essential hypertension"),
            ("History", "Breast cancer", "Entry: Aunt"), ("Immunizations", "Influenza", "Entry#txtStartDate: 10/02/2023"),
            ("Measurements", "Systolic: 128 | Diastolic: 82", "Entry#txtValue2: 82 | placeholder=Diastolic"), ("Medications", "Lisinopril", "Entry#txtFrequency: Once daily"),
            ("Procedures", "Appendectomy", "Entry#txtPerformingClinician: Dr. Daniel Chen"), ("Results", "Lipid panel", "Editor#txtTextResults: Total cholesterol 185 mg/dL")
        })
        {
            device.Do("row " + section);
            device.WaitFor(item);
            device.Do("row " + item);
            device.WaitFor(shown);
            device.Do("back");
            // Two backs are needed: one from the detail to the list, then one from the list to the
            // profile.
            device.Do("back");
        }
    }

    [Fact]
    public void Files_ShowInlineOpenInTheViewerAndOnTheDevice()
    {
        using var device = Open("HealthProfile");
        device.Do("row Files");
        device.WaitFor("rash.png");
        device.Do("row rash.png");
        // An image file's detail has a tappable image. Tapping it opens ImageFileView, whose index
        // label carries the file name.
        Assert.True(device.WaitFor("Name: rash.png").Has("Tap#imgFile"));
        device.Do("tap imgFile");
        Assert.Equal("rash.png", device.WaitFor("page: ImageFileView").Value("indexLabel"));
        device.Do("tap Back");
        device.Do("tap Download File");
        device.WaitFor("opened: file://");
        // The saved file must start with the PNG signature, so it holds the decoded image bytes
        // and not the base64 text.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(device.DataDir, "files", "rash.png")).Take(4));
        device.Do("back");
        device.Do("row summary.xml");
        // An XML file is shown inline as its text content, so words from neighbouring elements
        // appear joined by spaces.
        device.WaitFor("Blood pressure stable Continue lisinopril");
        device.Do("back");
        device.Do("row scan.dcm");
        device.WaitFor("Name: scan.dcm");
        device.Do("tap Download File");
        // For a type no app handles, the download ends in a toast and the file is never opened.
        Assert.DoesNotContain("opened:", device.WaitFor("toast: No apps that support this file format").ToString());
    }

    [Fact]
    public void Questionnaire_ShowsEachSectionsAnswers()
    {
        using var device = Open("HealthQuestionnaire");
        // One row per questionnaire section, matching the seven tuples below.
        Assert.Equal(7, device.Screen.Rows.Count);
        foreach (var (section, first) in new[]
        {
            ("About You", "What is your marital status? | Married"), ("Conditions", "high blood pressure? | Yes"), ("Screening & Exams", "eye exam? | Date: --"),
            ("Nutrition", "a day? | Servings: 4"), ("Tobacco & Alcohol", "Do you smoke? | No"), ("Exercise", "a week do you exercise? | Days: 3"),
            ("Emotional Health", "feel stressed? | Sometimes")
        })
        {
            device.Do("row " + section);
            // WaitFor on the answer text makes sure the section has loaded, and then only the end
            // of the first row is compared, so the long question text need not be spelled out.
            Assert.EndsWith(first, device.WaitFor(first).Rows[0]);
            device.Do("back");
        }
        device.Do("row About You");
        // Answers with several fields are joined by a newline, which the screen dump shows as a
        // literal backslash followed by n.
        Assert.Equal("How tall are you? | Feet: 5\\nInches: 6", device.WaitFor("How tall").Rows[1]);
        device.Do("back");
        // Switching PersonId on the running device makes the next section load the other patient,
        // whose unanswered question shows '--'.
        device.Do("setting PersonId " + James);
        device.Do("row Conditions");
        device.WaitFor("Have you been told you have high blood pressure? | --");
    }

    [Theory]
    [InlineData("HealthProfile", null, null, "row Allergies")]
    [InlineData("HealthProfile", "row Files", "rash.png", "row rash.png")]
    [InlineData("HealthProfile", "row Results", "HbA1c", "refresh")]
    [InlineData("HealthQuestionnaire", null, null, "row Nutrition")]
    public void ExpiredSession_GoesToLogin(string page, string before, string shown, string after)
    {
        using var device = Open(page);
        // Some cases first open a list, so the bad token hits a later call (opening a file,
        // refreshing results) rather than the page's first load.
        if (before != null)
        {
            device.Do(before);
            device.WaitFor(shown);
        }
        // Replacing the stored token makes the next API call fail, and every case must then land
        // on the login screen.
        device.Do("setting Token Bearer expired");
        device.Do(after);
        device.WaitFor("page: LoginScreen");
    }

    [Fact]
    public void AnswerFormatting_OptionTextDatesAndDashes()
    {
        // F gives options the values '0', '1', ... by position, so a field's value picks an option
        // by its index.
        static Field F(string label, string value, string type = "text", params string[] options) => new()
        {
            LabelText = label, Value = value, FieldDataType = type, Options = options.Select((t, i) => new Option { Text = t, Value = i.ToString() }).ToArray()
        };
        var question = new HealthQuestion { Fields = [F("Smoke", "1", "bool", "Yes", "No"), F("", ""), F("Date", "2024-03-05", "date"), F("Other", "9", "text", "A")] };
        // Traced: 'Smoke' with value '1' picks the second option, 'No'. The empty field becomes
        // '--'. The date is reparsed and shown as a short date in the current culture. 'Other' has
        // value '9' but only an option '0', so nothing follows its label. Lines are joined with
        // '\n'.
        Assert.Equal("Smoke: No\n--\nDate: " + new DateTime(2024, 3, 5).ToShortDateString() + "\nOther: ", question.FormattedOptionText);
        // The property also has a setter, and once it is set the getter returns that value instead
        // of formatting the fields.
        question.FormattedOptionText = "set";
        Assert.Equal("set", question.FormattedOptionText);
    }

    [Theory]
    [InlineData("SCAN.PNG", true, false, "")]
    [InlineData("photo.jpeg", false, false, "")]
    [InlineData("notes.txt", false, true, "<a><b>x</b></a>")]
    [InlineData("summary.xml", false, true, "x ")]
    [InlineData("scan.dcm", false, false, "")]
    public void FileType_DecidesTheInlineView(string name, bool image, bool text, string shown)
    {
        // Every case uses the same content, so only the file name decides the view. The image
        // check ignores case, '.jpeg' is not an image, '.txt' shows the text unchanged and '.xml'
        // shows each text node followed by a space.
        var file = new EhrFile { FileName = name, FileData = Convert.ToBase64String(Encoding.ASCII.GetBytes("<a><b>x</b></a>")) };
        Assert.Equal(image, file.IsImageViewVisible);
        Assert.Equal(image, file.FileImageSource != null);
        Assert.Equal(text, file.IsTextViewVisible);
        Assert.Equal(shown, file.FileText);
    }

    [Fact]
    public void TextFile_ListedWithoutItsContent_ShowsNoText()
    {
        // With FileData unset, a text file yields an empty string rather than failing.
        Assert.Equal("", new EhrFile { FileName = "notes.txt" }.FileText);
    }

    [Fact]
    public void Measurements_GroupByTypeInTypeOrderNewestFirst()
    {
        static Measurement M(byte type, int day) => new() { VitalSignTypeId = type, VitalSignDateTime = new DateTime(2024, 1, day) };
        // Traced: types 1, 3 and 7 become Weight, Blood Pressure and Other, in type-id order. The
        // two type-3 entries fall into one group with day 9 ahead of day 1.
        var groups = MeasurementListViewModel.Group([M(7, 1), M(3, 1), M(1, 2), M(3, 9)]);
        Assert.Equal(new[] { "Weight", "Blood Pressure", "Other" }, groups.Select(g => g.Title));
        Assert.Equal(new[] { 9, 1 }, groups[1].Select(m => m.VitalSignDateTime.Day));
    }
}
