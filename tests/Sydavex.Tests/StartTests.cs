/*
 * Tests the app's start and account flows: the login screen, sign-in outcomes by account state,
 * remember-me across restarts, a failing gateway, password reset, sign-up, the legal pages and the
 * form validation rules. Devices start on the login screen without signing in, and SignIn fills
 * both fields, taps the button and returns the resulting screen. Reset and sign-up change
 * accounts, so these tests run on the separate server of the "account" collection. One test uses
 * its own HTTP listener in place of a server.
 */
using Sydavex.Tests.Harness;
using Sydavex.ViewModels;
using Xunit;

namespace Sydavex.Tests;

/// <summary>The start, sign in and the account screens (issue "Build, CI and start").</summary>
/// <summary>A server of their own, since sign-up and password reset change accounts other tests use.</summary>
[CollectionDefinition("account")]
public sealed class AccountCollection : ICollectionFixture<ServerFixture>
{
}

/// <summary>
/// Every test here shares the single ServerFixture that AccountCollection provides, apart from the
/// "server" collection's fixture.
/// </summary>
[Collection("account")]
public class StartTests(ServerFixture server)
{
    static Screen SignIn(Device device, string email, string password)
    {
        device.Do("type txtemail " + email);
        device.Do("type txtpassword " + password);
        // The button is tapped by its id, so the same helper also drives the empty-field case.
        return device.Do("tap btnUserLogin");
    }

    [Fact]
    public void Start_ShowsLoginScreenWithVersion()
    {
        using var device = new Device(server);

        // The screen read right after construction is the start screen, before any command has
        // run.
        var screen = device.Screen;
        Assert.Equal("LoginScreen", screen.Page);
        Assert.True(screen.Has("Provider Sign In"), screen.ToString());
        Assert.True(screen.Has("Version 1.0 (1)"), screen.ToString());
        Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
    }

    [Fact]
    public void SignIn_ProviderReachesTheShell()
    {
        using var device = new Device(server);

        var screen = SignIn(device, "daniel.chen@example.com", "Provider#2");

        // The stack line lists the pages from its eighth character on, after "stack: ", and the
        // shell must come first.
        Assert.StartsWith("BaseMasterDetailPage", screen.Lines.First(l => l.StartsWith("stack: ")).Substring(7));
    }

    /// <summary>
    /// Each row pairs an account state with the alert it must produce, and the user stays on the
    /// login screen in every case. The empty row expects a literal backslash-n between the two
    /// messages, which come in one alert.
    /// </summary>
    [Theory]
    [InlineData("daniel.chen@example.com", "wrong", "The user name or password is incorrect.")]
    [InlineData("maria.garcia@example.com", "Patient#1", "provider App")]
    [InlineData("owen.walsh@example.com", "Provider#4", "Please verify your email")]
    [InlineData("helen.brooks@example.com", "Provider#5", "Your Account has been disabled")]
    [InlineData("victor.nguyen@example.com", "Provider#6", "Your account is not approved yet")]
    [InlineData("", "", "Please enter email\\nPlease enter password")]
    public void SignIn_RefusalsByAccountState(string email, string password, string alert)
    {
        using var device = new Device(server);

        var screen = SignIn(device, email, password);

        Assert.Contains(alert, screen.Alert);
        Assert.Equal("LoginScreen", screen.Page);
    }

    [Fact]
    public void RememberMe_KeepsTheEmailAfterSignOutAndRestart()
    {
        // This device only supplies a fresh data directory; the devices below share it, so its
        // settings survive a restart.
        using var data = new Device(server);
        var dir = data.DataDir;
        using (var device = new Device(server, dir))
        {
            // Remember me is checked and a device token set before signing in, so the test can see
            // which settings the sign-out keeps.
            device.Do("check Remember me?");
            device.Do("token device-token-1");
            SignIn(device, "priya.patel@example.com", "Provider#3");
            device.Do("menu");
            device.Do("tap Sign out");
            var screen = device.Do("answer Yes");

            Assert.Equal("LoginScreen", screen.Page);
            // After sign-out the email field is already filled in.
            Assert.Equal("priya.patel@example.com", screen.Value("txtemail"));
        }
        var settings = File.ReadAllText(Path.Combine(dir, "settings.json"));
        // Sign-out empties the stored session token but keeps the device token.
        Assert.Contains("\"Token\":\"\"", settings);
        Assert.Contains("\"DeviceToken\":\"device-token-1\"", settings);

        // A new device on the same directory reads the remembered email at start.
        using var restarted = new Device(server, dir);
        Assert.Equal("priya.patel@example.com", restarted.Screen.Value("txtemail"));
    }

    [Fact]
    public void GatewayErrorPage_SignInAndRecoveryShowTheGenericMessage()
    {
        // A gateway in front of the server that answers every request with its own HTML error page.
        var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // Binding to port 0 lets the system choose a free loopback port, and the listener is
        // stopped at once so the HTTP listener can take that port.
        port.Start();
        var root = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        using var gateway = new System.Net.HttpListener();
        gateway.Prefixes.Add(root);
        gateway.Start();
        // The background loop answers every request with 502 and an HTML body while the listener
        // runs, which ends when the test disposes it.
        _ = Task.Run(async () =>
        {
            while (gateway.IsListening)
            {
                var context = await gateway.GetContextAsync();
                context.Response.StatusCode = 502;
                context.Response.ContentType = "text/html";
                await context.Response.OutputStream.WriteAsync("<html><body>Bad Gateway</body></html>"u8.ToArray());
                context.Response.Close();
            }
        });
        // The device is pointed at the listener's root URL instead of a fixture.
        using var device = new Device(root);

        var screen = SignIn(device, "alice.morgan@example.com", "Provider#1");
        Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
        // A non-JSON error page must produce the generic alert rather than an exception.
        Assert.Contains("An error has occured.Please try again later.", screen.Alert);
        device.Do("answer Ok");
        device.Do("tap Forgot password?");
        device.Do("type Enter email michael.lee@example.com");
        screen = device.Do("tap Continue");
        Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
        Assert.Contains("An error has occured.Please try again later.", screen.Alert);
        // The recovery request must also hide its loader after the failure.
        Assert.False(screen.Loader);
    }

    [Fact]
    public void ForgotPassword_ThenResetByCode()
    {
        using var device = new Device(server);
        device.Do("tap Forgot password?");
        // The field accepts any text; only Continue checks the format.
        Assert.True(device.Do("type Enter email bad").Has("Entry: bad"));
        Assert.True(device.Do("tap Continue").Has("Please enter a valid email"));
        device.Do("type Enter email nobody@example.com");
        // An unknown email gets an alert, which must be answered before the email is typed again.
        Assert.Contains("No account is registered", device.Do("tap Continue").Alert);
        device.Do("answer Continue");
        device.Do("type Enter email michael.lee@example.com");
        Assert.Contains("reset code has been sent", device.Do("tap Continue").Alert);
        Assert.Equal("ResetPassword", device.Do("answer Continue").Page);

        // The reset code is read from the server's output as the last word of the latest line that
        // announces it.
        var code = server.Output.Last(l => l.Contains("michael.lee@example.com: password reset code")).Split(' ').Last();
        device.Do("type Enter or paste code here " + code);
        device.Do("type Enter new password Fresh#Pass9");
        device.Do("type Re-enter new password Other#Pass9");
        // Mismatched new passwords are caught before any request is sent.
        Assert.True(device.Do("tap Continue").Has("Passwords do not match"));
        device.Do("type Re-enter new password Fresh#Pass9");
        Assert.Contains("Your password has been reset", device.Do("tap Continue").Alert);
        Assert.Equal("LoginScreen", device.Do("answer Ok").Page);

        // The old password no longer works.
        Assert.Contains("The user name or password is incorrect.", SignIn(device, "michael.lee@example.com", "Patient#4").Alert);
        device.Do("answer Ok");
        // The new password passes the credential check and reaches the same "provider App" alert
        // as the patient account in the refusal theory, which shows the reset took effect.
        Assert.Contains("provider App", SignIn(device, "michael.lee@example.com", "Fresh#Pass9").Alert);
    }

    [Fact]
    public void SignUp_RegistersTheProvider()
    {
        using var device = new Device(server);
        var screen = device.Do("tap Sign up");
        // The state picker must already have its items when the sign-up page opens.
        Assert.Contains("items=", screen.Lines.First(l => l.StartsWith("Picker#pickState")));

        screen = device.Do("tap btnSignUp");
        // Submitting the empty form puts the error text in the first-name field's error value.
        Assert.Equal("Please enter first name", screen.Value("FirstName"));
        device.Do("type txtZip 12");
        // A two-digit zip is rejected.
        Assert.Equal("Please enter a valid zip", device.Do("tap btnSignUp").Value("Zip"));

        // Fills every field, picker choices included, before submitting the complete form.
        foreach (var command in new[] { "type txtFullName Zed Clinic", "type txtFirstName Zed", "type txtLastName Stone", "pick pickSpecialty Cardiology",
            "type txtEmail zed.stone@example.com", "type txtPassword Zed#12345", "type txtConfirmPassword Zed#12345", "type txtStreetAddress 1 Main St",
            "type txtCity Austin", "pick pickState Texas", "type txtZip 73301", "type txtPhone 5125550199", "type txtNPI 1234567890",
            "pick pickVerificationType DEA Number", "type txtVerificationValue AB1234567" })
            device.Do(command);
        Assert.Contains("Thank you for signing up", device.Do("tap btnSignUp").Alert);
        Assert.Equal("LoginScreen", device.Do("answer OK").Page);

        // The new account cannot sign in until its email is verified.
        Assert.Contains("Please verify your email", SignIn(device, "zed.stone@example.com", "Zed#12345").Alert);
    }

    [Fact]
    public void TermsPrivacyAndLearnMore_LoadFromTheServer()
    {
        using var device = new Device(server);
        device.Do("tap Sign up");

        var screen = device.Do("tap lblTermsAndConditions");
        // Joins the browser address with the title part of the web line, so one check covers both
        // the URL and the page title.
        Assert.Contains("Home/TermsOfService | title=Terms of Service", screen.Value("Browser") + " | " + screen.Lines.First(l => l.StartsWith("Web#")).Split(" | ")[1]);
        Assert.False(screen.Loader);
        device.Do("back");
        screen = device.Do("tap lblPrivacyPolicy");
        Assert.EndsWith("Home/PrivacyPolicy", screen.Value("Browser"));
        Assert.False(screen.Loader);

        // A fresh device is used because Learn More is on the login screen, which the first device
        // has left.
        using var other = new Device(server);
        Assert.EndsWith("/media/learn-more.mp4", other.Do("tap Learn More").Value("videoPlayer"));
    }

    [Fact]
    public void Validation_RulesOfTheAccountForms()
    {
        // The view models are checked directly, with no device or server involved.
        var reset = new ResetPasswordViewModel { Code = "1", NewPassword = "a", ConfirmNewPassword = "b" };
        reset.ValidateCommand.Execute(null);
        // With a code present, the password mismatch is the only error reported.
        Assert.Equal(new[] { "ConfirmNewPassword" }, reset.ValidationErrors.Select(e => e.Target.ToString()));

        var recover = new RecoverPasswordViewModel { Email = "someone@example" };
        recover.ValidateCommand.Execute(null);
        // someone@example fails with the email message as the only error.
        Assert.Equal("Please enter a valid email", recover.ValidationErrors.Single().ErrorText);

        // A short phone, a short NPI and no chosen state each fail, while matching passwords add
        // no confirmation error.
        var signUp = new SignUpViewModel { Phone = "555-0199", NPI = "12345", Password = "x", ConfirmPassword = "x" };
        signUp.ValidateCommand.Execute(null);
        var targets = signUp.ValidationErrors.Select(e => e.Target.ToString()).ToList();
        Assert.Contains("Phone", targets);
        Assert.Contains("NPI", targets);
        Assert.Contains("States", targets);
        Assert.DoesNotContain("ConfirmPassword", targets);
    }
}
