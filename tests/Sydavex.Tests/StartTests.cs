using Sydavex.Tests.Harness;
using Xunit;

namespace Sydavex.Tests;

[Collection("server")]
public class StartTests(ServerFixture server)
{
    [Fact]
    public void Start_ShowsLoginScreenWithVersion()
    {
        using var device = new Device(server);

        var screen = device.Screen;
        Assert.Equal("LoginScreen", screen.Page);
        Assert.True(screen.Has("Provider Sign In"), screen.ToString());
        Assert.True(screen.Has("Version 1.0 (1)"), screen.ToString());
        Assert.DoesNotContain(screen.Log, l => l.StartsWith("!! exception"));
    }
}
