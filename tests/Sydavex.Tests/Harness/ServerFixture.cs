using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Xunit;

// Each collection starts its own server and devices; one collection at a time keeps the two cores free for them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sydavex.Tests.Harness;

/// <summary>The stand-in server (stubs/Server) on a free port of 127.0.0.1, shared by the tests of a collection.</summary>
public sealed class ServerFixture : IDisposable
{
    readonly Process _process;

    /// <summary>What the server printed after it started (e.g. the mail it sends), one line each.</summary>
    public ConcurrentQueue<string> Output { get; } = new();

    /// <summary>The host root, e.g. http://127.0.0.1:5123/, for SYDAVEX_API_URL and SYDAVEX_WEB_URL.</summary>
    public string Root { get; private set; }

    public ServerFixture()
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        start.ArgumentList.Add(Built("ServerDll"));
        start.ArgumentList.Add("--urls");
        start.ArgumentList.Add("http://127.0.0.1:0");
        _process = Process.Start(start);
        using var started = new ManualResetEventSlim();
        DataReceivedEventHandler read = (s, e) =>
        {
            if (e.Data == null)
                return;
            var at = e.Data.IndexOf("Now listening on: ");
            if (Root == null && at >= 0)
            {
                Root = e.Data.Substring(at + 18).Trim().TrimEnd('/') + "/";
                started.Set();
            }
            else
                Output.Enqueue(e.Data);
        };
        _process.OutputDataReceived += read;
        _process.ErrorDataReceived += read;
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        if (!started.Wait(TimeSpan.FromSeconds(60)))
            throw new InvalidOperationException("The server did not start.");
    }

    /// <summary>The path of a built program named in the test assembly's metadata.</summary>
    public static string Built(string key) =>
        Path.GetFullPath(typeof(ServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value);

    public void Dispose()
    {
        try { _process.Kill(true); } catch (InvalidOperationException) { }
        _process.Dispose();
    }
}

[CollectionDefinition("server")]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>
{
}
